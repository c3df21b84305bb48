/*
 * Plays Daisy level 1 through the host and checks bricks, score, lives, saved progress, and the
 * clear and game-over menus. Some tests steer the paddle frame by frame with axis commands. Others
 * place the ball directly or call Level.FinishLevel to reach a state quickly. PlayDaisyLevel1 ends
 * with a tap of Fire, and the tests continue from that point.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Playing a level pack: pack select, level select, a level to its clear or to game over.
public class PlayTests
{
    static void PlayDaisyLevel1()
    {
        GameDriver.Run("click Play", "wait 60", "click Daisy", "wait 60", "click levelButton", "wait 500", "tap Fire");
    }

    [Fact]
    public void ALevelPlayedUntilItsBricksAreGoneShowsTheClearMenu()
    {
        GameDriver.Start();
        PlayDaisyLevel1();
        Assert.Contains("Brick x4", GameDriver.Screen());
        Assert.Contains("scoreText \"◆0\"", GameDriver.Screen());
        // Stops as soon as any menu opens, or after 1500 frames.
        for (int f = 0; f < 1500 && GameUI.activeMenuObject == null; f++)
        {
            // Steer the paddle under the ball, a little to the side that sends it toward the next brick.
            float ballX = Ball.pool[0].transform.position.x, brickX = 0;
            foreach (Brick brick in Brick.pool)
                if (brick.gameObject.activeSelf) { brickX = brick.transform.position.x; break; }
            // Aims 0.3 to the side of the ball away from the brick, so the ball meets the paddle
            // off-centre. For example, a ball at 1 with a brick at -2 gives a target of 1.3.
            float target = ballX + (ballX > brickX ? 0.3f : -0.3f);
            // The axis is the remaining distance, clamped to ±1. For example, a paddle at 0.5 with
            // a target of 1.3 gives 0.8.
            float axis = Mathf.Clamp(target - Paddle.pool[0].transform.position.x, -1f, 1f);
            // Invariant culture keeps "." as the decimal mark in the command text.
            GameDriver.Run("axis Horizontal " + axis.ToString("0.###", CultureInfo.InvariantCulture), "wait 1");
        }
        string screen = GameDriver.Screen();
        Assert.Contains("menu levelClearMenu", screen);
        Assert.DoesNotContain("Brick x", screen);
        Assert.DoesNotContain("scoreText \"◆0\"", screen);
        // The clear menu is expected to hold exactly three progress bars.
        Assert.Equal(3, GameUI.activeMenuObject.GetComponentsInChildren<GameUI>().Count(g => g.isProgressBar));
        foreach (string button in new[] { "Next", "Replay", "LevelSelect", "MainMenu" })
            Assert.Contains("button " + button, screen);
    }

    [Fact]
    public void ABricksHitSoundPlaysWhereThatBrickIs()
    {
        GameDriver.Start();
        PlayDaisyLevel1();
        Brick hit = null;
        for (int f = 0; f < 300 && hit == null; f++)
        {
            GameDriver.Run("wait 1");
            // A brick with ttHit above zero has just been hit; the first one found is used.
            hit = Brick.pool.FirstOrDefault(b => b.ttHit > 0);
        }
        var sources = (AudioSourceAdvanced[])typeof(AudioManager).GetField("audioSources", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        // Exactly one playing source must use one of that brick's hit clips, and it must sit at
        // the brick's position.
        AudioSourceAdvanced playing = Assert.Single(sources, s => s.coreAudioSource.isPlaying && hit.hitSounds.Contains(s.coreAudioSource.clip));
        Assert.Equal(hit.transform.position, playing.transform.position);
    }

    [Fact]
    public void LosingTheLastBallCostsALifeAndNoLifeLeftEndsInGameOver()
    {
        GameDriver.Start();
        // With one extra life, the HUD shows one heart.
        Settings.SetParameter("extraLives", "1");
        PlayDaisyLevel1();
        Assert.Contains("livesText \"❤\"", GameDriver.Screen());
        GameDriver.Run("wait 30");
        // The ball is placed low and moving down, so it leaves the bottom of the screen without
        // reaching the paddle.
        Ball.pool[0].Reposition(0f, -6.9f);
        Ball.pool[0].velocity = Vector2.down;
        GameDriver.Run("wait 480");
        string screen = GameDriver.Screen();
        // The lost life shows as a broken heart, and a new paddle and ball are already in play.
        Assert.Contains("livesText \"💔!\"", screen);
        Assert.Contains("Paddle x1", screen);
        Assert.Contains("Ball x1", screen);

        GameDriver.Run("tap Fire", "wait 30");
        Ball.pool[0].Reposition(0f, -6.9f);
        Ball.pool[0].velocity = Vector2.down;
        GameDriver.Run("wait 120");
        // Game over must appear between 120 and 240 frames after the last ball is lost, not
        // straight away.
        Assert.DoesNotContain("gameOverMenu", GameDriver.Screen());
        GameDriver.Run("wait 120");
        Assert.Contains("menu gameOverMenu", GameDriver.Screen());
        GameDriver.Run("click TryAgain", "wait 120");
        Assert.Contains("livesText \"❤\"", GameDriver.Screen());
        // TryAgain restores the lives and the four bricks of the level.
        Assert.Contains("Brick x4", GameDriver.Screen());
    }

    [Fact]
    public void AfterRestartFromThePauseMenuThePaddleMovesAndPauseShowsTheMenu()
    {
        GameDriver.Start();
        PlayDaisyLevel1();
        // The long wait lets the restarted level finish starting before the paddle is pushed left
        // for 30 frames.
        GameDriver.Run("wait 30", "tap Pause", "wait 60", "click Restart", "wait 600", "axis Horizontal -1", "wait 30", "axis Horizontal 0");
        Assert.True(Paddle.pool[0].transform.position.x < -1f);
        GameDriver.Run("tap Pause", "wait 60");
        Assert.Contains("menu pauseMenu", GameDriver.Screen());
    }

    [Fact]
    public void ABallGoingUpIntoABricksTopRightCornerBouncesBackSideways()
    {
        GameDriver.Start();
        PlayDaisyLevel1();
        GameDriver.Run("wait 30");
        Ball ball = Ball.pool[0];
        // Just above-right of the right-hand brick's top-right corner (2, 3.25), going up and to the left.
        ball.Reposition(2.08f, 3.3f);
        ball.velocity = new Vector2(-3f, 1f);
        GameDriver.Run("wait 10");
        Assert.Contains("Brick x3", GameDriver.Screen());
        // The brick breaks, and only the horizontal direction flips: the ball moves right and
        // still rises, ending right of where it started.
        Assert.True(ball.velocity.x > 0f && ball.velocity.y > 0f);
        Assert.True(ball.transform.position.x > 2.08f);
    }

    [Fact]
    public void FinishLevelSavesTheLevelAndTheGoalsMetAndOpensTheNextOne()
    {
        GameDriver.Start();
        PlayDaisyLevel1();
        long scoreGoal = Level.cashForAward;
        Main.currentScore = scoreGoal;
        Level.FinishLevel();
        // The second call is expected to leave currentLevelIndex at 1, having moved it only once
        // from 0.
        Level.FinishLevel();  // once a level: the index moves on only one
        Assert.Equal(1, Level.currentLevelIndex);

        GameDriver.Run("tap Pause", "wait 60", "click LevelSelect", "wait 120", "click levelButton 1", "wait 500", "tap Fire");
        Level.lostLives = 1;
        // One lost life and a time past the award limit should leave level 2 with only the
        // completion tick.
        Level.elapsedTime = Level.timeForAward + 1;
        Level.FinishLevel();
        // One frame lets the finish be handled before the restart reads the saved data back.
        GameDriver.Run("wait 1");

        GameDriver.Start(keepData: true);
        // Level 1 met every goal, so it shows the tick, the heart, the diamond and the timer; its
        // best cash is the score goal set above.
        Assert.Equal("✔❤◆⌛", Level.GetLevelGlyphs("daisy", "level01"));
        Assert.Equal("✔", Level.GetLevelGlyphs("daisy", "level02"));
        Assert.Equal(scoreGoal, Level.GetLevelBestCash("daisy", "level01"));
    }

    [Fact]
    public void ALevelStaysLockedUntilTheOneBeforeIsCleared()
    {
        GameDriver.Start();
        GameDriver.Run("click Play", "wait 60", "click Daisy", "wait 60");
        Assert.Contains("button levelButton \"2\" [disabled]", GameDriver.Screen());
        // A disabled button cannot be clicked, and the host reports it as missing.
        Assert.Contains("error: no button levelButton 1", GameDriver.Run("click levelButton 1"));

        // Marking level 1 complete unlocks level 2. The pack is reopened so its buttons are
        // rebuilt.
        Level.SetLevelComplete("daisy", "level01");
        GameDriver.Run("click GoBackPack", "wait 60", "click Daisy", "wait 60");
        string screen = GameDriver.Screen();
        Assert.Contains("button levelButton \"1\" {badges", screen);
        // The line ending right after "2" shows that level 2 has no badges and no [disabled] tag.
        Assert.Contains("button levelButton \"2\"\n", screen);
        Assert.Contains("button levelButton \"3\" [disabled]", screen);
        GameDriver.Run("click levelButton 1", "wait 400");
        Assert.Equal(1, Level.currentLevelIndex);
        // Index 1 is the second level, which starts with ten bricks.
        Assert.Contains("Brick x10", GameDriver.Screen());
    }
}
