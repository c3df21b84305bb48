/*
 * Runs the free version's pack lock, purchase and licence-key paths and checks that each ends on
 * the expected menu, with Purchasing.isFreeVersion still true afterwards. The per-level energy
 * limit is checked as well. Instead of playing nine levels or waiting five minutes, the test
 * writes the stored energy and Main.levelEnergyNextRefreshTime directly, then restarts or steps
 * frames so the game picks the values up.
 */
using System;
using Xunit;

// The free version's limits, buying and the licence key; the store and licence server refuses every request.
public class FullVersionTests
{
    [Fact]
    public void ALockedPackLeadsToTheBuyMenuAndAFreeOneOpens()
    {
        GameDriver.Start();
        // Endless is locked in the free version, so clicking it opens the buy menu instead of
        // level select.
        GameDriver.Run("click Play", "wait 60", "click Endless", "wait 60");
        string screen = GameDriver.Screen();
        Assert.Contains("menu buyFullVersionMenu", screen);
        Assert.Contains("button buyButton \"Buy\"", screen);  // the store gave no price

        // NoThanks leads back to pack select, where the free Daisy pack still opens its levels.
        GameDriver.Run("click NoThanks", "wait 60", "click Daisy", "wait 60");
        Assert.Contains("menu levelSelectMenu", GameDriver.Screen());
    }

    [Fact]
    public void BuyingIsRefusedWithStoreUnavailableAndTheGameStaysFree()
    {
        GameDriver.Start();
        Assert.False(Purchasing.purchasingReady);  // the start-up store check was refused
        // The click first shows purchasingMenu while the request is pending. The later 120-frame
        // wait is what lets the refusal turn into the message.
        GameDriver.Run("click Play", "wait 60", "click Endless", "wait 60", "click buyButton", "wait 10");
        Assert.Contains("menu purchasingMenu", GameDriver.Screen());

        GameDriver.Run("wait 120");
        string screen = GameDriver.Screen();
        Assert.Contains("menu modalMessageMenu", screen);
        Assert.Contains("\"Store Unavailable\"", screen);
        GameDriver.Run("click OK", "wait 60");
        Assert.Contains("menu buyFullVersionMenu", GameDriver.Screen());
        Assert.True(Purchasing.isFreeVersion);
    }

    [Fact]
    public void ABadLicenceKeyIsRejectedAndAWellFormedOneIsRefusedByTheServer()
    {
        GameDriver.Start();
        // The key is shown upper-cased as typed. With a key entered, validate is offered and buy
        // is hidden.
        GameDriver.Run("click Options", "wait 60", "click License", "wait 60", "type licenseKeyLicenseMenu abc", "wait 5");
        string screen = GameDriver.Screen();
        // The three-letter key fails the format check here, before any server request, so the
        // message comes straight back.
        Assert.Contains("input licenseKeyLicenseMenu = \"ABC\"", screen);
        Assert.Contains("button validateButtonLicenseMenu", screen);
        Assert.DoesNotContain("button buyButtonLicenseMenu", screen);
        GameDriver.Run("click validateButtonLicenseMenu", "wait 60");
        Assert.Contains("\"Bad License Code\"", GameDriver.Screen());

        // Four groups of four characters pass the format check, so this key is sent to the server
        // and purchasingMenu appears.
        GameDriver.Run("click OK", "wait 60", "type licenseKeyLicenseMenu abcd-efgh-ijkl-mnop", "wait 5",
            "click validateButtonLicenseMenu", "wait 10");
        Assert.Contains("menu purchasingMenu", GameDriver.Screen());
        GameDriver.Run("wait 120");
        Assert.Contains("menu mainOptions", GameDriver.Screen());  // the refusal goes back past the licence menu
        Assert.True(Purchasing.isFreeVersion);

        GameDriver.Start(keepData: true);  // the stored key is validated at start-up and refused
        GameDriver.Run("click Options", "wait 60", "click License", "wait 60");
        // The saved key is shown again at start-up, with spaces around each dash.
        Assert.Contains("input licenseKeyLicenseMenu = \"ABCD - EFGH - IJKL - MNOP\"", GameDriver.Screen());
        // Start-up validation of the stored key was refused, so Endless is still locked.
        GameDriver.Run("click Back", "wait 60", "click Back", "wait 60", "click Play", "wait 60", "click Endless", "wait 60");
        Assert.Contains("menu buyFullVersionMenu", GameDriver.Screen());
    }

    [Fact]
    public void EachLevelStartSpendsEnergyAndWithNoneLeftItComesBackWithTime()
    {
        GameDriver.Start();
        GameDriver.Run("click Play", "wait 60", "click Daisy", "wait 60");
        Assert.Contains("text energyCounter \"⚡10\"", GameDriver.Screen());
        // Opening one level costs one energy, taking the counter from 10 to 9.
        GameDriver.Run("click 1", "wait 70");
        Assert.Equal(9, Main.levelEnergyRemaining);

        SecurePrefs.SetInt("levelEnergyRemaining", 0);  // nine more levels played, then the program restarted
        SecurePrefs.Save();
        GameDriver.Start(keepData: true);
        GameDriver.Run("click Play", "wait 60", "click Daisy", "wait 60");
        string screen = GameDriver.Screen();
        Assert.Contains("text energyCounter \"⚡0\"", screen);
        // The timer starts with "04:", so a little under five minutes remain until the next
        // energy.
        Assert.Contains("text energyTimer \"04:", screen);
        GameDriver.Run("click 1", "wait 60");
        Assert.Contains("menu outOfEnergyMenu", GameDriver.Screen());

        // Moving the refresh time into the past makes the next frames add one energy while
        // outOfEnergyMenu is still open.
        Main.levelEnergyNextRefreshTime = DateTime.Now.AddSeconds(-1);  // five minutes have passed
        GameDriver.Run("wait 70");
        Assert.Contains("text energyCounter \"⚡1\"", GameDriver.Screen());
        GameDriver.Run("click OK", "wait 60");
        Assert.Contains("menu levelSelectMenu", GameDriver.Screen());
    }
}
