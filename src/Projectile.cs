/*
 * Objects that nains hold and throw at the paddle. AssignToNain clones a random template from the
 * nain's valid list and links the nain and the projectile both ways. While held, Update keeps the
 * projectile in the grabbing hand and counts holdTime. After a second, ConsiderThrow may launch it
 * through ThrowProjectile on an arc towards the paddle; ReleaseProjectile drops it if the nain
 * dies or is hidden. In flight, Update applies gravity and tests the first pooled paddle: a hit
 * while falling shakes the paddle and ends the projectile. Below the recovery zone it is removed
 * quietly.
 */
using UnityEngine;

public class Projectile : MonoBehaviour {
	public static Projectile[] pool = null;
	public static Projectile[] templates = null;
	public static Sprite[] projectileTopSprites;
	public static Sprite[] projectileLinkSprites;
	public static Sprite[] projectileBaseSprites;
	/// <summary>
	/// Cap on the jitterLevel a paddle can reach from hits.
	/// </summary>
	private static readonly float maxJitter = 60f;
	// Template parameters (config/projectiles.txt)
	public string projectileName = "";
	/// <summary>
	/// Comma-separated source of validAimMoves, split in SetFromJson.
	/// </summary>
	public string validAimMoveString = "0";
	public string[] validAimMoves = new string[] {"0"};
	/// <summary>
	/// -1, or any out-of-range index, makes AssignSprite pick a random sprite.
	/// </summary>
	public int topSprite = -1;
	public int linkSprite = -1;
	public int baseSprite = -1;
	public float flightTime = 1.25f;
	public float inaccuracy = 0.5f;
	public float spin = 360f;
	public float jitterAmount = 45f;
	public string throwSound = "";
	public string hitSound = "";
	// The nain holding it; null once thrown or dropped
	public Nain activeNain = null;
	public Collider2D workingCollider;
	// The nain whose activeProjectile this still is while it flies
	private Nain thrower = null;
	private bool isFlying = false;
	private Vector3 velocity = Vector3.zero;
	private float angularVelocity = 0f;
	/// <summary>
	/// Seconds held; ConsiderThrow waits until this reaches 1.
	/// </summary>
	private float holdTime = 0f;
	private Bounds workingBounds = new Bounds();

	public static void Initialize(int newSize) {
		Utility.DestroyPool(pool);
		Projectile source = PrefabManager.GetPrefab<Projectile>("Projectile");
		Projectile[] initializedPool = new Projectile[newSize];
		for(int i = 0; i < newSize; i++) {
			initializedPool[i] = Instantiate(source, new Vector3(0f, -20f, 0f), Quaternion.identity);
			initializedPool[i].workingCollider = initializedPool[i].GetComponent<Collider2D>();
			initializedPool[i].gameObject.SetActive(false);
		}
		pool = initializedPool;
	}

	public static void ResetPool() {
		if(pool == null) {
			return;
		}
		for(int i = 0; i < pool.Length; i++) {
			pool[i].DestroyProjectile(true);
		}
	}

	private static float Gravity() {
		// At the defaults (0.5 and 1) projectiles fall at 10 units/s², five times the powerup
		// rate.
		return Settings.gravity * Settings.gameSpeed * 20f;
	}

	public void SetFromJson(string incomingJson) {
		projectileName = "";
		validAimMoveString = "0";
		topSprite = -1;
		linkSprite = -1;
		baseSprite = -1;
		flightTime = 1.25f;
		inaccuracy = 0.5f;
		spin = 360f;
		jitterAmount = 45f;
		throwSound = "";
		hitSound = "";
		JsonUtility.FromJsonOverwrite(incomingJson, this);
		// Splits on ',', so "0,2" gives {"0", "2"}.
		validAimMoves = validAimMoveString.Split(","[0]);
		gameObject.SetActive(false);
	}

	public void CloneFromTemplate(Projectile template) {
		projectileName = template.projectileName;
		validAimMoveString = template.validAimMoveString;
		// The array is shared with the template, not copied.
		validAimMoves = template.validAimMoves;
		topSprite = template.topSprite;
		linkSprite = template.linkSprite;
		baseSprite = template.baseSprite;
		flightTime = template.flightTime;
		inaccuracy = template.inaccuracy;
		spin = template.spin;
		jitterAmount = template.jitterAmount;
		throwSound = template.throwSound;
		hitSound = template.hitSound;
		// Sprites are chosen on every clone, so random picks can differ between copies.
		AssignSprite("projectileTop", projectileTopSprites, topSprite);
		AssignSprite("projectileLink", projectileLinkSprites, linkSprite);
		AssignSprite("projectileBase", projectileBaseSprites, baseSprite);
	}

	private void AssignSprite(string childName, Sprite[] sprites, int spriteIndex) {
		Transform child = transform.Find(childName);
		if(child == null || sprites == null || sprites.Length == 0) {
			return;
		}
		if(spriteIndex < 0 || spriteIndex >= sprites.Length) {
			spriteIndex = Random.Range(0, sprites.Length);
		}
		SpriteRenderer childRenderer = child.GetComponent<SpriteRenderer>();
		if(childRenderer != null) {
			childRenderer.sprite = sprites[spriteIndex];
		}
	}

	public void AssignToNain(Nain nain) {
		Projectile template = Utility.ChooseRandomFromArray(nain.validProjectiles);
		// With no template chosen, the nain gets nothing and no state changes.
		if(template == null) {
			return;
		}
		CloneFromTemplate(template);
		activeNain = nain;
		// thrower outlives the throw, so a hit can be credited and the nain's link cleared later.
		thrower = nain;
		nain.activeProjectile = this;
		isFlying = false;
		velocity = Vector3.zero;
		holdTime = 0f;
		gameObject.SetActive(true);
		// Puts the projectile in the hand at once rather than on the next Update.
		FollowNain();
		nain.animationState = "heft";
	}

	private void FollowNain() {
		transform.position = activeNain.grabbingHand.transform.position;
		transform.rotation = activeNain.transform.rotation;
		// The x scale mirrors the projectile by the nain's southpaw value.
		transform.localScale = new Vector3(activeNain.southpaw, 1f, 1f);
	}

	public void ConsiderThrow(Paddle paddle) {
		if(activeNain == null || !paddle.gameObject.activeSelf || holdTime < 1f) {
			return;
		}
		// A chance per frame, scaled by timeScale, so slowed time means fewer throws.
		if(Random.value < activeNain.projectileThrowChance * Time.timeScale) {
			ThrowProjectile(paddle);
		}
	}

	public void ThrowProjectile(Paddle paddle) {
		if(activeNain == null) {
			return;
		}
		Nain nain = activeNain;
		activeNain = null;
		isFlying = true;
		// A ballistic arc that reaches the paddle's height after flightTime, give or take the aim
		float timeToTarget = flightTime / Mathf.Max(Settings.gameSpeed, 0.1f);
		Vector3 target = paddle.transform.position.ShiftVectorX(Random.Range(-inaccuracy, inaccuracy));
		velocity.x = (target.x - transform.position.x) / timeToTarget;
		// Adds ½·g·t so that gravity brings the projectile back to the target height at time t.
		// With t = 1.25 and g = 10, that is an extra 6.25 units/s upward.
		velocity.y = (target.y - transform.position.y) / timeToTarget + 0.5f * Gravity() * timeToTarget;
		velocity.z = 0f;
		angularVelocity = Random.Range(-spin, spin);
		nain.animationState = "throwing";
		if(throwSound != "") {
			AudioManager.Play(throwSound);
		}
	}

	public void ReleaseProjectile() {
		if(activeNain != null) {
			// Dropped rather than thrown: a small random sideways drift and no upward speed.
			velocity = new Vector3(Random.Range(-0.5f, 0.5f), 0f, 0f);
			angularVelocity = Random.Range(-spin, spin);
			isFlying = true;
		}
		Unlink();
	}

	private void Unlink() {
		// Each side is cleared only if it still points at this projectile, so a nain already
		// holding another one keeps it.
		if(activeNain != null && activeNain.activeProjectile == this) {
			activeNain.activeProjectile = null;
		}
		if(thrower != null && thrower.activeProjectile == this) {
			thrower.activeProjectile = null;
		}
		activeNain = null;
		thrower = null;
	}

	public void DestroyProjectile(bool quietly) {
		if(!quietly) {
			ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.smack, transform, 12, 0.5f);
			if(hitSound != "") {
				AudioManager.Play(hitSound);
			}
		}
		Unlink();
		isFlying = false;
		velocity = Vector3.zero;
		// Parked at y -20, like freshly pooled copies.
		transform.position = new Vector3(0f, -20f, 0f);
		gameObject.SetActive(false);
	}

	private void HitPaddle(Paddle paddle) {
		// Example: a level of 40 plus 45 is capped at 60.
		paddle.jitterLevel = Mathf.Min(paddle.jitterLevel + jitterAmount, maxJitter);
		Main.globalMain.AddShake(0.3f, 0.3f);
		// Only a living thrower is credited with the hit.
		if(thrower != null && thrower.isLive) {
			thrower.HitPaddleWithProjectile();
		}
		DestroyProjectile(false);
	}

	private void Update() {
		if(activeNain != null) {
			// A dead or hidden holder drops the projectile.
			if(!activeNain.isLive || !activeNain.gameObject.activeSelf) {
				ReleaseProjectile();
				return;
			}
			holdTime += Time.deltaTime;
			FollowNain();
			return;
		}
		if(!isFlying) {
			return;
		}
		velocity.y -= Gravity() * Time.deltaTime;
		transform.position += velocity * Time.deltaTime;
		transform.Rotate(0f, 0f, angularVelocity * Time.deltaTime);
		workingBounds.center = transform.position;
		workingBounds.extents = new Vector3(workingCollider.bounds.extents.x, workingCollider.bounds.extents.y, 1f);
		// Only the first paddle is tested, the same one StartNewPaddle activates.
		Paddle paddle = Paddle.pool[0];
		// Hits count only while falling, so the rising part of the arc passes through the paddle.
		if(velocity.y <= 0f && paddle != null && paddle.gameObject.activeSelf && workingBounds.Intersects(paddle.workingBounds)) {
			HitPaddle(paddle);
			return;
		}
		if(transform.position.y < Main.bottomGameboundRecoveryZone) {
			DestroyProjectile(true);
		}
	}
}
