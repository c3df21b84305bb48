/*
 * Drives a single falling object that drops from above the first paddle and destroys bricks it
 * touches. Initialize must run before anything else, since every static member dereferences the
 * one shared instance it creates. Summoning places and activates it. Each frame, Update applies
 * gravity, moves it and checks brick overlaps. Touching an active brick while balls are in play
 * makes that brick explosive, hits it, bounces the object up, plays sounds and shakes the screen.
 * Falling off screen deactivates it, which lets it be summoned again.
 */
using System;
using UnityEngine;

public class Chonker : MonoBehaviour
{
	private static readonly float bounceAmount = 3f;

	private static Chonker theChonker;

	private Vector3 velocity;

	private BoxCollider2D[] colliders;

	private static readonly string[] chonkerHonks = new string[]
	{
		"chonker1",
		"chonker2",
		"chonker3",
		"chonker4",
		"chonker5",
		"chonker6",
		"chonker7",
		"chonker8",
		"chonker9",
		"chonker10",
		"chonker11",
		"chonker12"
	};

	private void Start()
	{
	}

	private void Update()
	{
		// Velocity drops by gravity × gameSpeed × deltaTime × 12 each frame and is then added to
		// position.
		theChonker.velocity.y = theChonker.velocity.y - Settings.gravity * Settings.gameSpeed * Time.deltaTime * 12f;
		theChonker.gameObject.transform.position += theChonker.velocity * Time.deltaTime;
		NoChonkerWhatAreYouDoing();
		// Once deactivated, CanWeSummonTheChonkerNow returns true again.
		if (theChonker.gameObject.transform.position.y < -20f)
		{
			theChonker.gameObject.SetActive(false);
		}
	}

	public static void Initialize()
	{
		theChonker = UnityEngine.Object.Instantiate<Chonker>(PrefabManager.GetPrefab<Chonker>("Chonker"));
		theChonker.gameObject.SetActive(false);
		// Only colliders[0] is used in the brick overlap test.
		theChonker.colliders = theChonker.gameObject.GetComponents<BoxCollider2D>();
		theChonker.velocity = Vector2.zero;
	}

	public static bool CanWeSummonTheChonkerNow()
	{
		return !theChonker.gameObject.activeSelf;
	}

	public static void SummonTheChonkerNowPlease()
	{
		// Only the vertical velocity is reset here.
		theChonker.gameObject.transform.position = new Vector3(Paddle.pool[0].gameObject.transform.position.x, 6f, 0f);
		theChonker.velocity.y = 0f;
		theChonker.gameObject.SetActive(true);
	}

	private static void NoChonkerWhatAreYouDoing()
	{
		// While no ball is active, bricks are not checked and it simply falls through them.
		if (Ball.activeCount == 0)
		{
			return;
		}
		foreach (Brick brick in Brick.pool)
		{
			try
			{
				// An exception on one brick is logged, and the loop carries on with the next
				// brick.
				if (brick.gameObject.activeSelf && theChonker.colliders[0].bounds.Intersects(brick.workingBounds))
				{
					brick.isExplosive = true;
					brick.TakeHit(-1);
					// The velocity is set rather than added, so every hit gives the same upward
					// speed however fast it was falling.
					theChonker.velocity.y = bounceAmount;
					AudioManager.Play(Utility.ChooseRandomFromArray<string>(chonkerHonks));
					AudioManager.Play(Utility.ChooseRandomFromArray<string>(chonkerHonks));
					AudioManager.Play(Utility.ChooseRandomFromArray<string>(chonkerHonks));
					Main.globalMain.AddShake(1f, 0.5f);
				}
			}
			catch (Exception e)
			{
				Debug.Log("Safely handled: exception in Chonker hitting a brick: " + e.ToString());
			}
		}
	}
}
