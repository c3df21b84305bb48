/*
 * The player paddle, kept in a pool. StartNewPaddle resets every copy and shows only the first one
 * at its start position. TestSpeedyBallCollision bounces balls off workingBounds, whose width
 * follows the x scale and whose centre Update keeps on the transform. Projectile hits raise
 * jitterLevel, and Update counts it down while shaking the paddle's rotation. ResetPaddle restores
 * rotation, scale, colour and flags and hides the paddle; EndPaddle does the same after its smoke,
 * stars and sound.
 */
using UnityEngine;

public class Paddle : MonoBehaviour {
	public static Paddle[] pool = null;
	// Paddle size in units at scale 1 (the "paddle" sprite is 160x30 px)
	private static readonly float paddleWidth = 1.6f;
	private static readonly float paddleHeight = 0.3f;
	private static readonly float startY = -4.5f;
	private static readonly float minScale = 0.5f;
	private static readonly float maxScale = 2.5f;
	// How far from straight up a ball hitting the very edge leaves
	private static readonly float maxBounceAngle = 65f;
	/// <summary>
	/// jitterLevel units lost per second, so a level of 30 wears off in one second.
	/// </summary>
	private static readonly float jitterDecay = 30f;
	private static readonly string hitSound = "paddleHit";
	private static readonly string endSound = "explosion";
	/// <summary>
	/// Collision box read by balls and projectiles.
	/// </summary>
	public Bounds workingBounds = new Bounds();
	public float lastX = 0f;
	// Set by projectile hits: > 0 shaky, >= 30 frozen (Main reads it)
	public float jitterLevel = 0f;
	public bool isSticky = false;
	private SpriteRenderer[] activeRenderers = null;

	public static void Initialize(int newSize) {
		Utility.DestroyPool(pool);
		Paddle source = PrefabManager.GetPrefab<Paddle>("Paddle");
		Paddle[] initializedPool = new Paddle[newSize];
		for(int i = 0; i < newSize; i++) {
			initializedPool[i] = Instantiate(source, new Vector3(0f, startY, 0f), Quaternion.identity);
			initializedPool[i].activeRenderers = initializedPool[i].GetComponentsInChildren<SpriteRenderer>(true);
			initializedPool[i].ResetPaddle();
		}
		pool = initializedPool;
	}

	public static void ResetPool() {
		if(pool == null) {
			return;
		}
		for(int i = 0; i < pool.Length; i++) {
			pool[i].ResetPaddle();
		}
	}

	public static void StartNewPaddle() {
		ResetPool();
		// Only the first pool entry is made active; ResetPool has just hidden every copy.
		Paddle paddle = pool[0];
		paddle.gameObject.SetActive(true);
		paddle.transform.position = new Vector3(0f, startY, 0f);
		// Moves the box with the paddle at once, before the next Update.
		paddle.workingBounds.center = paddle.transform.position;
		paddle.lastX = 0f;
		ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.smoke, paddle.transform, 30, 1f);
	}

	public static void SetColor(Color newColor) {
		if(pool == null) {
			return;
		}
		foreach(Paddle paddle in pool) {
			// Colours every child renderer of every pooled paddle, whether shown or not.
			foreach(SpriteRenderer childRenderer in paddle.activeRenderers) {
				childRenderer.color = newColor;
			}
		}
	}

	// Returns a vector of the same length pointing newAngle degrees from straight up (positive = to the right)
	public static Vector2 VectorSetAngle(Vector2 vectorToRotate, float newAngle) {
		float magnitude = vectorToRotate.magnitude;
		// The angle is measured from +y, so 0 gives (0, m) and 90 gives (m, 0).
		float radians = newAngle * Mathf.Deg2Rad;
		return new Vector2(Mathf.Sin(radians) * magnitude, Mathf.Cos(radians) * magnitude);
	}

	private void ResetPaddle() {
		isSticky = false;
		jitterLevel = 0f;
		transform.rotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		// Runs after the scale reset so the box width goes back to 1.6 units.
		UpdateBounds();
		foreach(SpriteRenderer childRenderer in activeRenderers) {
			childRenderer.color = Color.white;
		}
		gameObject.SetActive(false);
	}

	private void UpdateBounds() {
		workingBounds.center = transform.position;
		// These are half extents: at scale 2 the box is 3.2 units wide and 0.3 tall, with a depth
		// of 1 either side of centre.
		workingBounds.extents = new Vector3(paddleWidth * transform.localScale.x / 2f, paddleHeight / 2f, 1f);
	}

	private void Update() {
		// Keeps the box on the transform, whatever moved the paddle this frame.
		workingBounds.center = transform.position;
		if(jitterLevel > 0f) {
			jitterLevel -= jitterDecay * Time.deltaTime;
			if(jitterLevel <= 0f) {
				jitterLevel = 0f;
				transform.rotation = Quaternion.identity;
			} else {
				// Random tilt capped at ±6 degrees (30 × 0.2) that narrows as the level decays.
				transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(-1f, 1f) * Mathf.Min(jitterLevel, 30f) * 0.2f);
			}
		}
	}

	public void ResizePaddle(float deltaScale) {
		// Example: a scale of 2.3 plus 0.5 clamps to 2.5.
		float newScale = Mathf.Clamp(transform.localScale.x + deltaScale, minScale, maxScale);
		transform.localScale = transform.localScale.SetVectorX(newScale);
		UpdateBounds();
		ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.smoke, transform, 20, newScale);
	}

	public void TestSpeedyBallCollision(Ball ball) {
		// Skips a hidden paddle, balls flagged isStuck and balls already moving up.
		if(!gameObject.activeSelf || ball.isStuck || ball.velocity.y > 0f) {
			return;
		}
		// Swept test so fast balls cannot pass through; only balls coming from above bounce
		if(!ball.GetMovementBounds().Intersects(workingBounds) || ball.GetLastPosition().y < workingBounds.center.y) {
			return;
		}
		// Gives -1 at the left edge and 1 at the right. A ball halfway to the right edge gives
		// 0.5, so it leaves 32.5 degrees right of straight up.
		float hitOffset = Mathf.Clamp((ball.transform.position.x - transform.position.x) / workingBounds.extents.x, -1f, 1f);
		// Lifts the ball just above the top face so the bounce starts clear of the box.
		ball.transform.position = ball.transform.position.SetVectorY(workingBounds.max.y + ball.workingBounds.extents.y + 0.01f);
		ball.workingBounds.center = ball.transform.position;
		ball.SetBallAngle(hitOffset * maxBounceAngle);
		ball.BallHasStruckSomething(0f, isSticky, transform);
		AudioManager.Play(hitSound);
	}

	public void EndPaddle() {
		ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.smoke, transform, 60, transform.localScale.x);
		ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.star, transform, 30, transform.localScale.x);
		AudioManager.Play(endSound);
		ResetPaddle();
	}
}
