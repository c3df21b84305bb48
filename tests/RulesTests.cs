/*
 * Checks rules kept by the game's settings, save and paddle classes. A save whose stored content
 * was edited is rejected, and float settings read the same in any culture. The paddle's left edge
 * sends a ball left at unchanged speed, and text with no translation passes through as it is.
 */
using System.Globalization;
using UnityEngine;
using Xunit;

// The rules the game's own classes carry that the jobs rest on.
public class RulesTests
{
    [Fact]
    public void ATamperedSaveIsDropped()
    {
        GameDriver.Start();
        Settings.SetParameter("difficultyLevel", "2");
        // One frame lets the new setting be written to the stored prefs before they are read back.
        GameDriver.Run("wait 1");
        string saved = PlayerPrefs.GetString("SecurePrefs", "");
        PlayerPrefs.SetString("SecurePrefs", saved.Replace(":Mg==", ":NQ=="));  // "2" edited to "5"
        // Reloading the edited save must drop it, so the setting reads 1 rather than either
        // written value.
        SecurePrefs.Load();
        Assert.Equal(1f, Settings.GetParameterFloat("difficultyLevel"));
    }

    [Fact]
    public void ASliderValueInAnotherCultureComesBackAsTheSameFloat()
    {
        GameDriver.Start();
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // Under German culture 0.75 is written with a comma separator, yet it must read back
            // as 0.75 after the culture is restored.
            Settings.SetParameter("gravity", 0.75f.ToString());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal(0.75f, Settings.gravity);
        Assert.Equal(0.75f, Settings.GetParameterFloat("gravity"));
    }

    [Fact]
    public void ThePaddleSendsABallHittingItsLeftEdgeToTheLeft()
    {
        GameDriver.Start();
        GameDriver.Run("click Play", "wait 60", "click packButton(Clone)", "wait 60", "click levelButton", "wait 400");
        Paddle paddle = Paddle.pool[0];
        Ball ball = Ball.pool[0];
        ball.isStuck = false;
        ball.velocity = new Vector2(0f, -5f);
        // Placed 0.75 left of the paddle's centre and just above it, while falling.
        ball.Reposition(paddle.transform.position.x - 0.75f, paddle.transform.position.y + 0.2f);
        paddle.TestSpeedyBallCollision(ball);
        Assert.True(ball.velocity.x < 0f && ball.velocity.y > 0f);
        // The bounce changes direction only: the speed stays 5.
        Assert.Equal(5f, ball.velocity.magnitude, 3);
    }

    [Fact]
    public void UnknownTextStaysAsItIsInAnotherLanguage()
    {
        GameDriver.Start();
        Settings.SetParameter("currentLanguage", "1");
        Assert.Equal("no such text", Settings.GetTranslation("no such text"));
    }
}
