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
		Chonker.theChonker.velocity.y = Chonker.theChonker.velocity.y - Settings.gravity * Settings.gameSpeed * Time.deltaTime * 12f;
		Chonker.theChonker.gameObject.transform.position += Chonker.theChonker.velocity * Time.deltaTime;
		Chonker.NoChonkerWhatAreYouDoing();
		if (Chonker.theChonker.gameObject.transform.position.y < -20f)
		{
			Chonker.theChonker.gameObject.SetActive(false);
		}
	}

	public static void Initialize()
	{
		Chonker.theChonker = UnityEngine.Object.Instantiate<Chonker>(PrefabManager.GetPrefab<Chonker>("Chonker"));
		Chonker.theChonker.gameObject.SetActive(false);
		Chonker.theChonker.colliders = Chonker.theChonker.gameObject.GetComponents<BoxCollider2D>();
		Chonker.theChonker.velocity = Vector2.zero;
	}

	public static bool CanWeSummonTheChonkerNow()
	{
		return !Chonker.theChonker.gameObject.activeSelf;
	}

	public static void SummonTheChonkerNowPlease()
	{
		Chonker.theChonker.gameObject.transform.position = new Vector3(Paddle.pool[0].gameObject.transform.position.x, 6f, 0f);
		Chonker.theChonker.velocity.y = 0f;
		Chonker.theChonker.gameObject.SetActive(true);
	}

	private static void NoChonkerWhatAreYouDoing()
	{
		if (Ball.activeCount == 0)
		{
			return;
		}
		foreach (Brick brick in Brick.pool)
		{
			try
			{
				if (brick.gameObject.activeSelf && Chonker.theChonker.colliders[0].bounds.Intersects(brick.workingBounds))
				{
					brick.isExplosive = true;
					brick.TakeHit(-1);
					Chonker.theChonker.velocity.y = Chonker.bounceAmount;
					AudioManager.Play(Utility.ChooseRandomFromArray<string>(Chonker.chonkerHonks));
					AudioManager.Play(Utility.ChooseRandomFromArray<string>(Chonker.chonkerHonks));
					AudioManager.Play(Utility.ChooseRandomFromArray<string>(Chonker.chonkerHonks));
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
