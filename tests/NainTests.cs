/*
 * Puts a nain on a brick in Daisy level 1 and checks how it reacts to the ball, to its brick
 * breaking, to explosions, and to its projectiles hitting or missing the paddle.
 * StartLevelWithNain calls Main's private AddNainAttempt by reflection until a nain is live. Each
 * test then sets positions, velocities and chances on the nain, ball and paddle directly, and
 * steps the game a frame or a few frames at a time, reading private fields by reflection where
 * needed.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class NainTests
{
    // Daisy level 1 once its ball is on the paddle, with a nain put on a brick by Main's own AddNainAttempt.
    static Nain StartLevelWithNain()
    {
        GameDriver.Start();
        GameDriver.Run("click Play", "wait 60", "click Daisy", "wait 60", "click 1");
        while (Ball.pool == null || !Ball.pool[0].gameObject.activeSelf) GameDriver.Run("wait 10");
        MethodInfo addNain = typeof(Main).GetMethod("AddNainAttempt", BindingFlags.Instance | BindingFlags.NonPublic);
        while (!Nain.pool.Any(n => n.isLive)) addNain.Invoke(Main.globalMain, null);
        GameDriver.Run("wait 30");
        return Nain.pool.First(n => n.isLive);
    }

    /// <summary>
    /// Stops at the first frame where done() is true, or after maxFrames. It does not fail by
    /// itself, so each caller asserts afterwards.
    /// </summary>
    static void WaitUntil(System.Func<bool> done, int maxFrames)
    {
        for (int frame = 0; frame < maxFrames && !done(); frame++) GameDriver.Run("wait 1");
    }

    [Fact]
    public void AKnockedNainBouncesOnThePaddleForPointsAndPopsIntoAPowerup()
    {
        Nain nain = StartLevelWithNain();
        Assert.Contains("Nain x", GameDriver.Screen());
        Ball ball = Ball.pool[0];
        // The ball is freed from the paddle and placed on the nain moving upward, so the next
        // frame counts as a hit that knocks the nain down.
        ball.isStuck = false;
        ball.Reposition(nain.transform.position.x, nain.transform.position.y);
        ball.velocity = new Vector2(0f, 5f);
        GameDriver.Run("wait 1");
        Assert.True(nain.isFalling);

        int popped = Main.nainsPopped;
        bool digitsShown = false;
        Paddle paddle = Paddle.pool[0];
        // Runs until the nain is gone, with 1200 frames as the limit.
        for (int frame = 0; frame < 1200 && nain.isLive; frame++)
        {
            // Play: keep the paddle under whatever comes down lowest, the nain or the ball.
            Transform target = nain.transform;
            // The ball becomes the target only while it is falling and is lower than the nain.
            if (ball.gameObject.activeSelf && ball.velocity.y < 0f && ball.transform.position.y < target.position.y) target = ball.transform;
            paddle.transform.position = paddle.transform.position.SetVectorX(target.position.x);
            int bounces = nain.bounceCount;
            long score = Main.currentScore, allTimeScore = Main.allTimeScore;
            GameDriver.Run("wait 1");
            // Only the first bounce is checked. It must add exactly bounceValue to both the
            // current score and the all-time score, and show that value's first digit.
            if (bounces == 0 && nain.bounceCount == 1)
            {
                Assert.Equal(nain.bounceValue, Main.currentScore - score);
                Assert.Equal(nain.bounceValue, Main.allTimeScore - allTimeScore);
                digitsShown = GameDriver.Screen().Contains("text digit0 \"" + nain.bounceValue.ToString()[0] + "\"");
            }
        }
        Assert.True(digitsShown);
        Assert.False(nain.isLive);
        // A nain bounced until it pops counts once in Main.nainsPopped.
        Assert.Equal(popped + 1, Main.nainsPopped);
        // The powerup swoops in from above to where the nain popped.
        WaitUntil(() => GameDriver.Screen().Contains("Powerup "), 60);
        Assert.Contains("Powerup ", GameDriver.Screen());
    }

    [Fact]
    public void AProjectileThatHitsThePaddleJittersItAndOneThatMissesIsGone()
    {
        Nain nain = StartLevelWithNain();
        Paddle paddle = Paddle.pool[0];
        Ball ball = Ball.pool[0];
        // A near-zero emerge time and chances of one make the nain create and throw a projectile
        // straight away.
        nain.ttEmerge = 0.0001f;
        nain.projectileCreateChance = 1f;
        nain.projectileThrowChance = 1f;

        // The first one is thrown at the paddle, which then moves away: it falls off the bottom.
        WaitUntil(() => nain.activeProjectile != null && nain.activeProjectile.activeNain == null, 200);
        Projectile missed = nain.activeProjectile;
        // Moving the paddle to x = 4 takes it out of the projectile's path.
        paddle.transform.position = paddle.transform.position.SetVectorX(4f);
        WaitUntil(() => !missed.gameObject.activeSelf, 300);
        Assert.False(missed.gameObject.activeSelf);
        Assert.Equal(0f, paddle.jitterLevel);
        // A miss leaves no jitter and keeps the ball stuck on the paddle.
        Assert.True(ball.isStuck);

        // The next one hits: the paddle shakes, the stuck ball drops and the nain laughs.
        paddle.transform.position = paddle.transform.position.SetVectorX(0f);
        WaitUntil(() => nain.activeProjectile != null && nain.activeProjectile.activeNain == null, 200);
        Projectile thrown = nain.activeProjectile;
        WaitUntil(() => !thrown.gameObject.activeSelf, 300);
        Assert.True(paddle.jitterLevel > 0f);
        // One more frame passes before the stuck ball is checked as released.
        GameDriver.Run("wait 1");
        Assert.False(ball.isStuck);
        Assert.True(ball.velocity.y < 0f);
        WaitUntil(() => nain.activeAnimation == "nainLaugh0", 120);
        Assert.Equal("nainLaugh0", nain.activeAnimation);
    }

    [Fact]
    public void ANainWhoseBrickBreaksFallsAndIsGoneBelowTheBottom()
    {
        Nain nain = StartLevelWithNain();
        Brick brick = Brick.pool.First(b => b.activeNain == nain);
        // The paddle goes to the side away from the nain, for example x = -4 when the nain is at a
        // positive x, so it cannot catch the falling nain.
        Paddle.pool[0].transform.position = Paddle.pool[0].transform.position.SetVectorX(nain.transform.position.x > 0f ? -4f : 4f);
        int popped = Main.nainsPopped;
        brick.TakeHit(-1);
        GameDriver.Run("wait 2");
        Assert.True(nain.isFalling);
        WaitUntil(() => !nain.gameObject.activeSelf, 400);
        Assert.False(nain.gameObject.activeSelf);
        // Falling off the bottom does not count as popped.
        Assert.Equal(popped, Main.nainsPopped);
    }

    [Fact]
    public void AScreamingNainFlyingAwaySoundsLower()
    {
        Nain nain = StartLevelWithNain();
        // Blasts beside the nain until one sends it flying up, screaming.
        for (int blast = 0; blast < 50 && !nain.isScreaming; blast++)
        {
            // Uses the first inactive fire explosion, centred on the nain, and repeats for up to
            // 50 blasts until one makes it scream.
            Explosion.firePool.First(e => !e.gameObject.activeSelf).StartExplosion(nain.transform, 40);
            GameDriver.Run("wait 5");
        }
        // Near the top of its flight: far above the listener and still rising away from it.
        WaitUntil(() => nain.velocity.y < 5f, 300);
        Assert.True(nain.isScreaming && nain.velocity.y > 0f);
        var scream = (AudioSourceAdvanced)typeof(Nain).GetField("nainAudio", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(nain);
        Assert.True(scream.IsPlaying());
        // The scream's pitch must come out below 1 + PitchBend.
        Assert.True(scream.coreAudioSource.pitch < 1f + scream.PitchBend, $"pitch {scream.coreAudioSource.pitch} vs un-bent {1f + scream.PitchBend}");
    }
}
