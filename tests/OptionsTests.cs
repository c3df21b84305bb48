/*
 * Sets options through the menus, then checks them on screen, in the static fields they feed, and
 * in play. It often uses GameDriver.Start(keepData: true) to show that a setting was saved. It
 * also covers the stats text, help paging and the credits effects, and how the menus and the HUD
 * follow a window resize. Some checks read AudioManager's private static pools by reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Options, statistics, help, language and screen size, as the player reaches them from the main menu.
public class OptionsTests
{
    /// <summary>
    /// The long final wait lets the level finish starting before a test steps or inspects it.
    /// </summary>
    static readonly string[] playDaisyLevel1 = { "click Play", "wait 60", "click packButton(Clone)", "wait 60", "click levelButton", "wait 500" };

    // Settings persist and apply

    [Fact]
    public void ExtraLivesSetInTheOptionsSurviveARestartAndGiveANewGameThatManyLives()
    {
        GameDriver.Start();
        // The last one-frame wait lets the slider change be handled before the restart.
        GameDriver.Run("click Options", "wait 60", "click Difficulty", "wait 60", "slide extraLives 5", "wait 1");

        GameDriver.Start(keepData: true);
        GameDriver.Run("click Options", "wait 60", "click Difficulty", "wait 60");
        Assert.Contains("slider extraLives = 5", GameDriver.Screen());
        GameDriver.Run("click Back", "wait 60", "click Back", "wait 60");
        GameDriver.Run(playDaisyLevel1);
        // Five extra lives give five paddles and five hearts.
        Assert.Equal(5, Main.paddlesRemaining);
        Assert.Contains("livesText \"❤❤❤❤❤\"", GameDriver.Screen());
    }

    [Fact]
    public void SpeedBallSizeShakeAndVolumeSlidersChangeTheGame()
    {
        GameDriver.Start();
        GameDriver.Run("click Options", "wait 60", "click Difficulty", "wait 60", "slide gameSpeed 1.5", "click Back", "wait 60",
            "click Accessibility", "wait 60", "slide ballSize 2", "slide screenshake 0", "click Back", "wait 60",
            "click Audio", "wait 60", "slide musicVolume 0.25", "slide effectsVolume 0.5", "wait 1");
        // Gathers the volume of every source in both private pools; after Distinct and sorting,
        // exactly the music and effects values must be left.
        var volumes = new[] { "musicTracks", "audioSources" }
            .SelectMany(pool => (AudioSourceAdvanced[])typeof(AudioManager).GetField(pool, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
            .Select(a => a.coreAudioSource.volume).Distinct().OrderBy(v => v);
        Assert.Equal(new[] { 0.25f, 0.5f }, volumes);

        GameDriver.Run("click Back", "wait 60", "click Back", "wait 60");
        GameDriver.Run(playDaisyLevel1);
        Ball ball = Ball.pool[0];
        // A ball size of 2 doubles the ball's own scale, checked to three decimals.
        Assert.Equal(ball.scale * 2f, ball.transform.localScale.x, 3);
        // The expected speed is 3.87 × 1.5 × √2, about 8.21, checked to two decimals. The 1.5 is
        // the gameSpeed set above.
        Assert.Equal(3.87f * 1.5f * Mathf.Sqrt(2f), ball.velocity.magnitude, 2);
        Vector3 still = Camera.main.transform.position;
        // With screenshake at 0, a shake request leaves the camera where it was.
        Main.globalMain.AddShake(1.5f, 1.2f);
        GameDriver.Run("wait 5");
        Assert.Equal(still, Camera.main.transform.position);
    }

    [Fact]
    public void ResetPutsTheDifficultySlidersBackToTheirDefaults()
    {
        GameDriver.Start();
        GameDriver.Run("click Options", "wait 60", "click Difficulty", "wait 60",
            "slide difficultyLevel 2", "slide gameSpeed 0.5", "slide extraLives 6", "click Reset", "wait 5");
        string screen = GameDriver.Screen();
        // The trailing space marks the end of the value, so "1 " cannot match "1.5".
        Assert.Contains("slider difficultyLevel = 1 ", screen);
        Assert.Contains("slider gameSpeed = 1 ", screen);
        Assert.Contains("slider extraLives = 3 ", screen);
        // Reset writes the defaults into Settings as well as onto the sliders.
        Assert.Equal(3, Settings.extraLives);
    }

    [Fact]
    public void TheLanguageChosenTranslatesEveryMenuAndIsKept()
    {
        GameDriver.Start();
        // Picks the second language in the list; the checks below expect French text.
        GameDriver.Run("click Options", "wait 60", "choose currentLanguage 1", "wait 60");
        Assert.Contains("button Back \"Retour\"", GameDriver.Screen());
        // After a restart the chosen language is still applied, including in the stats menu.
        GameDriver.Start(keepData: true);
        Assert.Contains("button Play \"Jouer\"", GameDriver.Screen());
        GameDriver.Run("click Stats", "wait 60");
        Assert.Contains("text Label \"Vies perdues\"", GameDriver.Screen());
    }

    // Stats reflect play

    [Fact]
    public void StatsShowWhatWasSavedWhilePlayingEvenAfterARestart()
    {
        GameDriver.Start();
        GameDriver.Run(playDaisyLevel1);
        // This play is expected to lose one life and score some points. The stats below are then
        // read back from saved data after the restart.
        GameDriver.Run("press Fire", "wait 30", "release Fire", "wait 450");
        GameDriver.Start(keepData: true);
        GameDriver.Run("click Stats", "wait 60");
        string screen = GameDriver.Screen();
        Assert.DoesNotContain("timeForeverLost \"00:00:00\"", screen);
        Assert.Matches("allTimeScore \"[1-9]", screen);
        Assert.Contains("livesLost \"1\"", screen);
    }

    [Fact]
    public void TimeForeverLostIsShownAsDaysHoursMinutesSeconds()
    {
        GameDriver.Start();
        // 90060 seconds is 86400 + 3600 + 60, so it shows as 1 day, 1 hour and 1 minute:
        // "1.01:01:00".
        Main.timeForeverLost = 90060f;
        GameDriver.Run("click Stats", "wait 60");
        Assert.Contains("timeForeverLost \"1.01:01:00\"", GameDriver.Screen());
    }

    // Help paging

    [Fact]
    public void HelpPagesForwardAndBackWithTheEndsDisabled()
    {
        GameDriver.Start();
        GameDriver.Run("click Help", "wait 60");
        Assert.Contains("HelpPageLeft \"<\" [disabled]", GameDriver.Screen());
        // HelpLink prints the URL to Console. The output is captured, then restored in finally so
        // later console output still goes to its usual place.
        var console = Console.Out;
        var printed = new StringWriter();
        Console.SetOut(printed);
        try { GameDriver.Run("click HelpLink"); } finally { Console.SetOut(console); }
        Assert.Contains("Open URL: http", printed.ToString());

        int pages = GameUI.helpSprites.Length;
        // pages − 1 clicks go from the first page to the last.
        for (int i = 1; i < pages; i++) GameDriver.Run("click HelpPageRight", "wait 5");
        string screen = GameDriver.Screen();
        Assert.Contains("HelpPageRight \">\" [disabled]", screen);
        Assert.Contains("HelpLink \"Online Help\" [disabled]", screen);
        // On the last page the right arrow is disabled, and the host refuses to click it.
        Assert.Contains("error: no button HelpPageRight", GameDriver.Run("click HelpPageRight"));
        for (int i = 1; i < pages; i++) GameDriver.Run("click HelpPageLeft", "wait 5");
        screen = GameDriver.Screen();
        Assert.Contains("HelpPageLeft \"<\" [disabled]", screen);
        // The line ending right after ">" shows the right arrow no longer has a [disabled] tag.
        Assert.Contains("HelpPageRight \">\"\n", screen);
    }

    [Fact]
    public void TheCreditsPagesStartTheirOwnEffectsAndLeavingThemStopsThem()
    {
        GameDriver.Start();
        GameDriver.Run("click Help", "wait 60");
        // The page count to click through is found from the sprite name, so the check still works
        // if pages are added before it.
        int credits = Array.FindIndex(GameUI.helpSprites, s => s.name == "help33");
        for (int i = 0; i < credits; i++) GameDriver.Run("click HelpPageRight", "wait 5");
        Assert.Equal("CreditsEffectNains(Clone)", GameUI.creditsEffect.name);
        GameDriver.Run("click HelpPageRight", "wait 5");
        Assert.Equal("CreditsEffectLeaves(Clone)", GameUI.creditsEffect.name);
        Assert.Null(GameObject.Find("CreditsEffectNains(Clone)"));
        // Two steps back land on a page without an effect, so creditsEffect is null there.
        GameDriver.Run("click HelpPageLeft", "click HelpPageLeft", "wait 5");
        Assert.Null(GameUI.creditsEffect);
    }

    // Resize keeps the menu

    [Fact]
    public void ResizingKeepsTheOpenMenuAndSwapsToThePortraitMenus()
    {
        GameDriver.Start();
        // A portrait window keeps the open menu and loads it from the vertical bundle; going back
        // to landscape loads it from the horizontal bundle.
        GameDriver.Run("click Options", "wait 60", "resize 720 1280", "wait 60");
        Assert.Contains("menu mainOptions", GameDriver.Screen());
        Assert.Contains(GameUI.menuObjectGameObjects[0], GameUI.bundleCoreUIDesktopVertical.LoadAllAssets<GameObject>());
        GameDriver.Run("click Back", "wait 60", "resize 1280 720", "wait 60");
        Assert.Contains("menu mainMenu", GameDriver.Screen());
        Assert.Contains(GameUI.menuObjectGameObjects[0], GameUI.bundleCoreUIDesktopHorizontal.LoadAllAssets<GameObject>());
    }

    [Fact]
    public void TheHudFollowsTheScreenShapeInPlay()
    {
        GameDriver.Start();
        GameDriver.Run(playDaisyLevel1);
        // The HUD variant follows the window shape: side HUD in wide landscape, top HUD in
        // portrait, plain HUD at 1280×1024.
        Assert.Contains("GameStatsSide x1", GameDriver.Screen());
        GameDriver.Run("resize 720 1280", "wait 10");
        Assert.Contains("GameStatsTop x1", GameDriver.Screen());
        GameDriver.Run("resize 1280 1024", "wait 10");
        Assert.Contains("GameStats x1", GameDriver.Screen());
    }

    [Fact]
    public void AModalMessageIsKeptAcrossAResizeAndOkGoesBack()
    {
        GameDriver.Start();
        // The long wait lets the Bad License Code message open before the resize, so the test
        // checks that the resize keeps it.
        GameDriver.Run("click Options", "wait 60", "click License", "wait 60", "type licenseKeyLicenseMenu abc",
            "click validateButtonLicenseMenu", "wait 120", "resize 720 1280", "wait 60");
        string screen = GameDriver.Screen();
        Assert.Contains("titleText \"Bad License Code\"", screen);
        Assert.Contains("messageText \"This is not a valid license code.", screen);
        GameDriver.Run("click OK", "wait 60");
        Assert.Contains("menu licenseOptionsMenu", GameDriver.Screen());
    }

    [Fact]
    public void AfterPauseAndLevelSelectTheMenusStillGoBackWhereTheyCameFrom()
    {
        GameDriver.Start();
        GameDriver.Run(playDaisyLevel1);
        // After going through pause and level select, OK on the modal must still return to the
        // licence menu and not to a menu from the earlier path.
        GameDriver.Run("tap Pause", "wait 60", "click LevelSelect", "wait 120");
        Assert.Contains("menu levelSelectMenu", GameDriver.Screen());
        GameDriver.Run("click GoBackPack", "wait 60", "click Options", "wait 60", "click License", "wait 60", "type licenseKeyLicenseMenu abc",
            "click validateButtonLicenseMenu", "wait 60", "click OK", "wait 60");
        Assert.Contains("menu licenseOptionsMenu", GameDriver.Screen());
    }
}
