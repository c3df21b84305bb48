/*
 * Drives the tutorial pack and the endless pack through GameDriver's text commands, then checks
 * the menus, the saved prefs and the brick layouts that result. Layouts are compared as the
 * strings Bricks builds, so two levels count as equal when the same bricks are active at the same
 * coordinates. StartEndless writes the seed and the saved lives after the statics are reset and
 * before the pack is opened, so the generated level reads them. The tests then inspect
 * ProceduralLevel, Level, Main and SecurePrefs directly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The tutorial pack and the endless ("procedural") mode.
public class EndlessTutorialTests
{
    /// <summary>
    /// The "x,y" pairs are sorted, so the string does not depend on pool order. An empty string
    /// means no brick is active.
    /// </summary>
    static string Bricks() => string.Join(" ", Brick.pool.Where(b => b.gameObject.activeSelf).Select(b => b.x + "," + b.y).OrderBy(p => p));

    /// <summary>
    /// GameDriver.Start puts every static back to its start-up value, so the seed and the purchase
    /// flag have to be set after it. They also have to be set before the pack button is clicked,
    /// because that click builds the level.
    /// </summary>
    static void StartEndless(int seed, int lives = 3)
    {
        GameDriver.Start();
        Purchasing.isFreeVersion = false;  // the only way to unlock the endless pack
        ProceduralLevel.nextSeed = seed;
        SecurePrefs.SetInt("proceduralLives", lives);
        // The trailing 1 picks the second button named packButton(Clone). The long final wait lets
        // the generated level finish appearing.
        GameDriver.Run("click Play", "wait 60", "click packButton(Clone) 1", "wait 580");
    }

    [Fact]
    public void TutorialLevelOneShowsItsOverlayThenDropsItsPowerupAndSkipAndNextLeadOn()
    {
        GameDriver.Start();
        GameDriver.Run("click Play", "wait 60", "click packButton", "wait 60", "click levelButton", "wait 300");
        Assert.Contains("menu tutorial1", GameDriver.Screen());
        Assert.Contains("keyControls", GameDriver.Screen());

        GameDriver.Run("click Continue", "wait 400", "tap Fire", "wait 10", "tap Fire", "wait 200");
        Assert.Contains("Powerup Points", GameDriver.Screen());

        GameDriver.Run("tap Pause", "wait 60", "click SkipLevel", "wait 400");
        Assert.Contains("menu levelClearNoStatsMenu", GameDriver.Screen());
        GameDriver.Run("click Next", "wait 200");
        string screen = GameDriver.Screen();
        Assert.Contains("menu levelSelectMenu", screen);
        // After Next, the tutorial's level select is expected to list exactly four level buttons.
        Assert.Equal(4, screen.Split('\n').Count(l => l.Contains("button levelButton")));
        // Skipping still records the level as complete. "points" here is the level name passed
        // alongside the pack name.
        Assert.Equal(1, Level.GetLevelComplete("tutorial", "points"));
    }

    [Fact]
    public void ATutorialLevelStartsWithNoLevelEnergyLeft()
    {
        GameDriver.Start();
        // The zero is saved and the game restarted with its data kept, so start-up reads no energy
        // left; the tutorial level opens anyway.
        SecurePrefs.SetInt("levelEnergyRemaining", 0);
        SecurePrefs.Save();
        GameDriver.Start(keepData: true);
        GameDriver.Run("click Play", "wait 60", "click packButton", "wait 60", "click levelButton", "wait 300");
        Assert.Contains("menu tutorial1", GameDriver.Screen());
    }

    [Fact]
    public void AnEndlessLevelIsGeneratedAndAClearedOneSavesItsScoreAndCount()
    {
        StartEndless(7);
        Assert.Equal("procedural", Level.currentLevelPackName);
        string first = Bricks();
        Assert.NotEqual("", first);

        // The score is set just before the skip, so the saved string and the level count can be
        // checked against a known value.
        Main.currentScore = 4321;
        GameDriver.Run("tap Pause", "wait 60", "click SkipLevel", "wait 400");
        Assert.Contains("menu levelClearNoStatsMenu", GameDriver.Screen());
        Assert.Equal("4321", SecurePrefs.GetString("proceduralScore", ""));
        Assert.Equal(1, SecurePrefs.GetInt("proceduralLevels", 0));

        GameDriver.Run("click Next", "wait 120");
        // Next generates a new layout but carries the running score over unchanged.
        Assert.NotEqual(first, Bricks());
        Assert.Equal(4321, Main.currentScore);

        GameDriver.Start(keepData: true);
        Purchasing.isFreeVersion = false;
        // After a restart, the main menu shows the one saved endless level as "1/???".
        Assert.Contains("Endless / 1/???", GameDriver.Run("click Play", "wait 60", "screen"));
    }

    [Fact]
    public void TheSameSeedBuildsTheSameLevelAndRestartRebuildsItFromTheLastSeed()
    {
        StartEndless(9);
        string first = Bricks();
        GameDriver.Run("tap Fire", "wait 10", "tap Fire", "wait 120");
        Assert.NotEqual(first, Bricks());  // the ball broke one
        // Restart rebuilds the level from ProceduralLevel.lastSeed, so the broken brick comes
        // back.
        GameDriver.Run("tap Pause", "wait 60", "click Restart", "wait 300");
        Assert.Equal(first, Bricks());

        // A fresh start with the same seed reproduces the same layout.
        StartEndless(9);
        Assert.Equal(first, Bricks());
    }

    [Fact]
    public void TheFreeVersionWalksTheFixedSeedsOneToFifty()
    {
        GameDriver.Start();
        // Purchasing.isFreeVersion is left as it is at start-up. GenerateLevel is then called
        // directly, so lastSeed can be read after each build.
        GameDriver.Run("click Play", "wait 60", "click packButton(Clone)", "wait 60", "click levelButton", "wait 300");
        ProceduralLevel.GenerateLevel();
        Assert.Equal(1, ProceduralLevel.lastSeed);
        string one = Bricks();
        // The seeds run from 1 to 50: after seed 50, the next build goes back to seed 1 and gives
        // the same bricks as the first one.
        ProceduralLevel.nextSeed = 50;
        ProceduralLevel.GenerateLevel();
        Assert.Equal(50, ProceduralLevel.lastSeed);
        ProceduralLevel.GenerateLevel();
        Assert.Equal(1, ProceduralLevel.lastSeed);
        Assert.Equal(one, Bricks());
    }

    [Fact]
    public void GameOverInEndlessClearsTheSavedLivesAndKeepsTheScore()
    {
        // With zero saved lives, the first lost ball ends the game. The axis push moves the paddle
        // aside so the ball misses it.
        StartEndless(7, lives: 0);
        GameDriver.Run("tap Fire", "wait 10", "tap Fire", "wait 30", "axis Horizontal 1", "wait 400");
        Assert.Contains("menu gameOverMenu", GameDriver.Screen());
        Assert.Equal(-1, SecurePrefs.GetInt("proceduralLives", -1));
        Assert.Equal(Main.currentScore.ToString(), SecurePrefs.GetString("proceduralScore", ""));
    }
}
