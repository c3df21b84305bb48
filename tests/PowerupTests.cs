/*
 * Drives the game through GameDriver's scripted clicks, taps and frame waits to check how powerups
 * fall, are caught or lost, and what each one does once collected. Every test first loads the same
 * level with StartDaisyLevel. Drop makes Main's private spawner create a chosen powerup at a
 * point, and Collect drops one just above the paddle and steps frames until it is gone. Send
 * places a ball and sets its speed so a hit can be staged. Checks read the Ball, Paddle, Weapon
 * and Powerup pools, static level state and the text GameDriver.Screen reports.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class PowerupTests
{
    // Daisy level 1: four bricks in a row at y 3 (x -1.5, -0.5, 0.5, 1.5), the ball launched with Fire.
    static void StartDaisyLevel(bool paid = false)
    {
        GameDriver.Start();
        // Only a paid run touches the flag, and it is cleared after Start but before the level is
        // opened.
        if (paid) Purchasing.isFreeVersion = false;
        // Each wait lets the previous screen finish loading before the next click looks for its
        // button.
        GameDriver.Run("click Play", "wait 60", "click packButton(Clone)", "wait 120", "click levelButton", "wait 460", "tap Fire", "wait 5");
    }

    // Main makes the named powerup where `at` is (as the tutorial's forced powerup does); it swoops in from above.
    static Powerup Drop(string powerupName, Vector3 at)
    {
        // A throwaway transform serves as the spawn point, since GeneratePowerup takes a Transform
        // rather than a position.
        Transform spot = new GameObject("spot").transform;
        spot.position = at;
        // The forced name is lower-cased, while the pool is searched below by the name exactly as
        // passed.
        Level.tutorialForcePowerup = powerupName.ToLower();
        // GeneratePowerup is private, so it is found by reflection with its one-Transform
        // signature and run on the global Main.
        typeof(Main).GetMethod("GeneratePowerup", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Transform) }, null)
            .Invoke(Main.globalMain, new object[] { spot });
        // Cleared at once so later drops are not forced too.
        Level.tutorialForcePowerup = "";
        // First throws if no active powerup of that name exists, which fails the test when the
        // spawn did not happen.
        return Powerup.pool.First(p => p.gameObject.activeSelf && p.powerupName == powerupName);
    }

    // Dropped just above the paddle and left for Main's update to collect.
    static void Collect(string powerupName)
    {
        Powerup powerup = Drop(powerupName, Paddle.pool[0].transform.position + new Vector3(0f, 0.3f, 0f));
        // Steps one frame at a time, up to 120, and stops as soon as the powerup is deactivated by
        // being caught.
        for (int i = 0; i < 120 && powerup.gameObject.activeSelf; i++) GameDriver.Run("wait 1");
        Assert.False(powerup.gameObject.activeSelf);
    }

    /// <summary>
    /// Spent balls stay in the pool, so only ones flagged live and of the given kind are counted.
    /// </summary>
    static Ball[] LiveBalls(string ballName) => Ball.pool.Where(b => b.isLive && b.ballName == ballName).ToArray();

    /// <summary>
    /// The speed is purely vertical, so a test can aim a ball straight at a brick, the shield or
    /// the paddle.
    /// </summary>
    static void Send(Ball ball, float x, float y, float vy)
    {
        ball.transform.position = new Vector3(x, y, 0f);
        ball.velocity = new Vector2(0f, vy);
    }

    [Fact]
    public void AMultiballThatFallsOntoThePaddleMakesThreeBalls()
    {
        StartDaisyLevel();
        Powerup powerup = Drop("Multiball", Paddle.pool[0].transform.position + new Vector3(0f, 0.3f, 0f));
        GameDriver.Run("wait 25");
        Assert.Contains("Powerup Multiball x1", GameDriver.Screen());
        // Twenty-five frames after the drop, the swoop still holds it more than a unit above the
        // paddle. It is caught only by frame 70.
        Assert.True(powerup.transform.position.y > Paddle.pool[0].transform.position.y + 1f);

        GameDriver.Run("wait 45");

        Assert.DoesNotContain("Powerup", GameDriver.Screen());
        // The one ball in play plus two from the multiball gives three.
        Assert.Contains("Ball x3", GameDriver.Screen());
    }

    [Fact]
    public void APowerupThePaddleMissesIsLostBelowAndDoesNothing()
    {
        StartDaisyLevel();
        Collect("Points");
        // Dropped at x 3.5, away from the paddle, so it should fall past.
        Powerup powerup = Drop("Reverse", new Vector3(3.5f, 0f, 0f));
        for (int i = 0; i < 400 && powerup.gameObject.activeSelf; i++) GameDriver.Run("wait 1");

        Assert.False(powerup.gameObject.activeSelf);
        Assert.True(powerup.transform.position.y < Paddle.pool[0].transform.position.y);
        // A control factor still at 1 shows the missed Reverse had no effect.
        Assert.Equal(1f, Level.mouseControlFactor);
    }

    [Fact]
    public void FullVersionPowerupsHaveNoOddsInTheFreeVersionOnly()
    {
        StartDaisyLevel();
        // In the free version every full-version-only template has zero odds, while some other
        // template can still drop.
        Assert.All(Powerup.templates.Where(p => p.fullVersionOnly), p => Assert.Equal(0f, p.powerupOdds));
        Assert.Contains(Powerup.templates, p => !p.fullVersionOnly && p.powerupOdds > 0f);

        StartDaisyLevel(paid: true);
        Assert.Contains(Powerup.templates, p => p.fullVersionOnly && p.powerupOdds > 0f);
    }

    [Fact]
    public void SplitCopiesOnlyBallsThatCountAsLives()
    {
        StartDaisyLevel();
        Collect("Cannons");
        GameDriver.Run("tap Fire", "wait 2");
        Assert.Single(LiveBalls("Cannonball"));

        Collect("Multiball");

        // Multiball triples the one normal ball, while the cannonball stays single, so it is not
        // copied.
        Assert.Equal(3, LiveBalls("Normal").Length);
        Assert.Single(LiveBalls("Cannonball"));
    }

    [Fact]
    public void CannonsFireTheirBallInTurnAtTheirRateWhileFireIsHeld()
    {
        StartDaisyLevel();
        Collect("Cannons");
        Weapon[] cannons = Weapon.pool.Where(w => w.gameObject.activeSelf).ToArray();
        Assert.Equal(2, cannons.Length);
        // The two cannons sit the same distance either side of the paddle's centre, to three
        // decimal places.
        Assert.Equal(cannons[0].transform.position.x - Paddle.pool[0].transform.position.x, Paddle.pool[0].transform.position.x - cannons[1].transform.position.x, 3);
        GameDriver.Run("wait 30");
        // Nothing fires without Fire held, even over 30 frames.
        Assert.Empty(LiveBalls("Cannonball"));

        GameDriver.Run("press Fire", "wait 2");
        Ball first = Assert.Single(LiveBalls("Cannonball"));
        Assert.True(first.velocity.x > 0f);
        // For the next 15 frames no second shot appears. By frame 27 the other cannon has fired
        // one leftward.
        GameDriver.Run("wait 15");
        Assert.Single(LiveBalls("Cannonball"));
        GameDriver.Run("wait 12");
        Ball second = Assert.Single(LiveBalls("Cannonball"), b => b != first);
        Assert.True(second.velocity.x < 0f);

        GameDriver.Run("release Fire");
        // For 40 frames after release, no cannonball is below the paddle or within half a unit
        // above it.
        for (int i = 0; i < 40; i++)
        {
            GameDriver.Run("wait 1");
            Assert.DoesNotContain(LiveBalls("Cannonball"), b => b.transform.position.y < Paddle.pool[0].transform.position.y + 0.5f);
        }
    }

    [Fact]
    public void TheShieldSendsAFallingBallBackOncePerPickupUpToThree()
    {
        StartDaisyLevel();
        // Four pickups, yet only three bounces follow, because the shield count stops at three.
        for (int i = 0; i < 4; i++) Collect("Shield");
        Ball ball = LiveBalls("Normal")[0];

        for (int hit = 0; hit < 3; hit++)
        {
            // Sent straight down at x 3, low in the field, so the shield and not a hit on the
            // brick row decides its fate.
            Send(ball, 3f, -3.5f, -6f);
            GameDriver.Run("wait 20");
            Assert.True(ball.isLive && ball.velocity.y > 0f);
        }
        Send(ball, 3f, -3.5f, -6f);
        GameDriver.Run("wait 60");
        // The fourth fall finds no shield left, and the ball is lost.
        Assert.False(ball.isLive);
    }

    [Fact]
    public void AFireballBlowsUpTheBricksNextToTheOneItHits()
    {
        StartDaisyLevel();
        Collect("Fireball");
        Ball ball = Assert.Single(LiveBalls("Fireball"));

        // Aimed up at the brick at x -0.5, whose neighbours are at -1.5 and 0.5, with 1.5 two
        // away.
        Send(ball, -0.5f, 1.5f, 6f);
        GameDriver.Run("wait 30");

        Assert.DoesNotContain("Brick x", GameDriver.Screen());  // the blast grows: the brick two away goes too
    }

    [Fact]
    public void AStickyPaddleHoldsTheBallUntilFire()
    {
        StartDaisyLevel();
        Collect("Sticky");
        Ball ball = LiveBalls("Normal")[0];
        // Sent down 0.2 right of the paddle's centre, so it sticks with that offset.
        Send(ball, 0.2f, -3f, -6f);
        // The paddle is then steered right for 10 frames to check that the ball rides along.
        GameDriver.Run("wait 20", "axis Horizontal 1", "wait 10", "axis Horizontal 0", "wait 30");

        Assert.True(ball.isStuck);
        // The 0.2 offset is kept, to two places, after the move.
        Assert.Equal(Paddle.pool[0].transform.position.x + 0.2f, ball.transform.position.x, 2);
        Assert.True(Paddle.pool[0].transform.position.x > 1f);

        GameDriver.Run("tap Fire", "wait 10");
        Assert.False(ball.isStuck);
        Assert.True(ball.transform.position.y > Paddle.pool[0].transform.position.y + 0.5f);
    }
}
