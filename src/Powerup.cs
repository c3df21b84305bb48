/*
 * Falling pickups. Templates hold each powerup's parameters, loaded by SetFromJson, and pooled
 * copies take them on through CloneFromTemplate or CloneFromName. An enabled pickup first swoops
 * for 0.6 seconds from where it was placed to positionToMoveTo, easing its angle from currentAngle
 * to targetAngle. It then falls under gravity up to a top speed while spinning. Every frame ends
 * by refreshing workingBounds from the collider. PowerupsFalling reports whether any copy is
 * active, while EndPowerup and ResetPool hide copies and clear awardPowerup.
 */
using UnityEngine;

public class Powerup : MonoBehaviour {
	public static Powerup[] pool = null;
	public static Powerup[] templates = null;
	private static readonly float swoopDuration = 0.6f;
	/// <summary>
	/// Fall acceleration is Settings.gravity × gameSpeed × 4, which is 2 units/s² at the defaults
	/// of 0.5 and 1.
	/// </summary>
	private static readonly float fallGravity = 4f;
	/// <summary>
	/// Top falling speed, scaled by gameSpeed: 3 units/s at normal speed.
	/// </summary>
	private static readonly float maxFallSpeed = 3f;
	// Template parameters (config/powerups.txt)
	public string powerupName = "";
	public float powerupOdds = 0f;
	public float difficultyModifier = 0f;
	public float postPlayOdds = 0f;
	public bool fullVersionOnly = false;
	public string appearSound = "";
	public string awardSound = "";
	// Effects (read by Main.AwardPowerup)
	public int splitBalls = 0;
	public float mouseControl = 1f;
	public float timescale = 1f;
	public float timescaleDuration = 0f;
	public float ballSpeedDelta = 0f;
	public float ballWiggleDelta = 0f;
	public bool knockNains = false;
	public float resizePaddle = 0f;
	public string ballType = "";
	public int stickyPaddle = 0;
	public int unleashTheChonker = 0;
	public int extraLife = 0;
	public int shield = 0;
	public bool skipLevel = false;
	public float awardPoints = 0f;
	public int isBrickplow = 0;
	public int isExplosive = 0;
	public string createWeapon = "";
	public bool pairedWeapon = false;
	// Motion (set by Main.GeneratePowerup)
	public Collider2D workingCollider;
	public Bounds workingBounds = new Bounds();
	public Vector3 velocity = Vector3.zero;
	public Vector3 positionToMoveTo = Vector3.zero;
	public float angularVelocity = 0f;
	public float targetAngle = 0f;
	public float currentAngle = 0f;
	public bool awardPowerup = false;
	/// <summary>
	/// Below 0 means the swoop has not begun; OnEnable sets it, so every activation swoops again.
	/// </summary>
	private float swoopTime = -1f;
	private Vector3 swoopStart = Vector3.zero;

	public static void Initialize(int newSize) {
		Utility.DestroyPool(pool);
		Powerup source = PrefabManager.GetPrefab<Powerup>("Powerup");
		Powerup[] initializedPool = new Powerup[newSize];
		for(int i = 0; i < newSize; i++) {
			initializedPool[i] = Instantiate(source, new Vector3(0f, -20f, 0f), Quaternion.identity);
			// Cached so Update can read the collider's extents each frame.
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
			pool[i].awardPowerup = false;
			pool[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// True while any pooled copy is active, including copies still swooping.
	/// </summary>
	public static bool PowerupsFalling() {
		if(pool == null) {
			return false;
		}
		foreach(Powerup powerup in pool) {
			if(powerup.gameObject.activeSelf) {
				return true;
			}
		}
		return false;
	}

	public void SetFromJson(string incomingJson) {
		// Every field is reset first because FromJsonOverwrite only sets the fields the JSON
		// names, so a template keeps nothing from an earlier load.
		powerupName = "";
		powerupOdds = 0f;
		difficultyModifier = 0f;
		postPlayOdds = 0f;
		fullVersionOnly = false;
		appearSound = "";
		awardSound = "";
		splitBalls = 0;
		mouseControl = 1f;
		timescale = 1f;
		timescaleDuration = 0f;
		ballSpeedDelta = 0f;
		ballWiggleDelta = 0f;
		knockNains = false;
		resizePaddle = 0f;
		ballType = "";
		stickyPaddle = 0;
		unleashTheChonker = 0;
		extraLife = 0;
		shield = 0;
		skipLevel = false;
		awardPoints = 0f;
		isBrickplow = 0;
		isExplosive = 0;
		createWeapon = "";
		pairedWeapon = false;
		awardPowerup = false;
		JsonUtility.FromJsonOverwrite(incomingJson, this);
		// Looks the sprite up by powerupName, so it has to run after the JSON is applied.
		Utility.AssignSprite(gameObject, powerupName, Main.allSprites, "powerup");
		// Templates stay hidden; only pooled clones are shown.
		gameObject.SetActive(false);
	}

	public void CloneFromTemplate(Powerup template) {
		powerupName = template.powerupName;
		powerupOdds = template.powerupOdds;
		difficultyModifier = template.difficultyModifier;
		postPlayOdds = template.postPlayOdds;
		fullVersionOnly = template.fullVersionOnly;
		appearSound = template.appearSound;
		awardSound = template.awardSound;
		splitBalls = template.splitBalls;
		mouseControl = template.mouseControl;
		timescale = template.timescale;
		timescaleDuration = template.timescaleDuration;
		ballSpeedDelta = template.ballSpeedDelta;
		ballWiggleDelta = template.ballWiggleDelta;
		knockNains = template.knockNains;
		resizePaddle = template.resizePaddle;
		ballType = template.ballType;
		stickyPaddle = template.stickyPaddle;
		unleashTheChonker = template.unleashTheChonker;
		extraLife = template.extraLife;
		shield = template.shield;
		skipLevel = template.skipLevel;
		awardPoints = template.awardPoints;
		isBrickplow = template.isBrickplow;
		isExplosive = template.isExplosive;
		createWeapon = template.createWeapon;
		pairedWeapon = template.pairedWeapon;
		// A fresh clone never carries a pending award.
		awardPowerup = false;
		// Renames the GameObject so the clone shows its powerup type.
		name = "Powerup " + powerupName;
		SpriteRenderer iconRenderer = GetComponent<SpriteRenderer>();
		if(iconRenderer != null) {
			// Takes the icon straight from the template's renderer.
			iconRenderer.sprite = template.GetComponent<SpriteRenderer>().sprite;
		}
	}

	// An unknown name gets the first template (Points)
	public void CloneFromName(string nameToClone) {
		foreach(Powerup template in templates) {
			if(template.powerupName == nameToClone) {
				CloneFromTemplate(template);
				return;
			}
		}
		CloneFromTemplate(templates[0]);
	}

	public void EndPowerup() {
		ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.star, transform, 20, 1f);
		awardPowerup = false;
		gameObject.SetActive(false);
	}

	private void OnEnable() {
		swoopTime = -1f;
		// Main tests these bounds before this Update places them; forget where the last pickup was caught
		workingBounds = new Bounds();
	}

	private void Update() {
		if(swoopTime < swoopDuration) {
			// Swoop in from where Main put it (above the screen) to where it was made, settling its spin
			if(swoopTime < 0f) {
				swoopTime = 0f;
				swoopStart = transform.position;
			}
			swoopTime += Time.deltaTime;
			float progress = Mathf.Clamp01(swoopTime / swoopDuration);
			// Ease-out: progress 0.5 gives 0.75, so most of the distance is covered early.
			float eased = 1f - (1f - progress) * (1f - progress);
			// Keeps the starting z, so only x and y travel.
			transform.position = Vector3.Lerp(swoopStart, new Vector3(positionToMoveTo.x, positionToMoveTo.y, swoopStart.z), eased);
			transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(currentAngle, targetAngle, eased));
		} else {
			// velocity.y drops by the scaled gravity each second but never goes below -3 ×
			// gameSpeed.
			velocity.y = Mathf.Max(velocity.y - Settings.gravity * Settings.gameSpeed * fallGravity * Time.deltaTime, -maxFallSpeed * Settings.gameSpeed);
			transform.position += velocity * Time.deltaTime;
			transform.Rotate(0f, 0f, angularVelocity * Time.deltaTime);
		}
		workingBounds.center = transform.position;
		// Depth extent 1 matches the paddle box, so depth never keeps the two apart.
		workingBounds.extents = new Vector3(workingCollider.bounds.extents.x, workingCollider.bounds.extents.y, 1f);
	}
}
