/*
 * Pooled weapon objects placed beside the paddle, with their settings filled from JSON. Initialize
 * fills the pool with inactive copies of the Weapon prefab and destroys the copies made by any
 * earlier call. SetFromJson fills an instance from one JSON entry and looks up its ball in
 * Ball.templates. A pool copy takes a template's values through CloneFromTemplate, and StartWeapon
 * then places it relative to the first paddle. FireWeapon only adds smoke and a sound, and nothing
 * here decreases cooldown. Ball.templates must be loaded before SetFromJson, and Paddle.pool
 * before StartWeapon.
 */
using UnityEngine;

public class Weapon : MonoBehaviour {
	public static Weapon[] pool = null;
	public static Weapon[] templates = null;
	// Main replaces pool before Initialize, so the previous weapons are remembered here
	private static Weapon[] createdPool = null;
	// Template parameters (config/weapons.txt)
	public string weaponName = "";
	public string ballName = "";
	public float rateOfFire = 0.4f;
	public int ballsPerShot = 1;
	public float spread = 3f;
	public float fireAngle = 0f;
	public float spriteAngle = 0f;
	public float paddleOffsetX = 0.6f;
	public float paddleOffsetY = 0.1f;
	public float paddleOffsetZ = 0f;
	public string fireSound = "";
	// Runtime
	public Ball ballTemplate = null;
	public bool firingWeapon = false;
	public float cooldown = 0f;

	public static void Initialize(int newSize) {
		// On the first call createdPool is null, so this does nothing.
		Utility.DestroyPool(createdPool);
		Weapon source = PrefabManager.GetPrefab<Weapon>("Weapon");
		Weapon[] initializedPool = new Weapon[newSize];
		// A newSize of 0 gives an empty pool; a negative one makes the array creation throw.
		for(int i = 0; i < newSize; i++) {
			initializedPool[i] = Instantiate(source, new Vector3(0f, -20f, 0f), Quaternion.identity);
			initializedPool[i].gameObject.SetActive(false);
		}
		pool = initializedPool;
		createdPool = initializedPool;
	}

	public static void ResetPool() {
		if(pool == null) {
			return;
		}
		// Every entry must be non-null. Each copy loses its firing state and cooldown and is
		// hidden.
		for(int i = 0; i < pool.Length; i++) {
			pool[i].firingWeapon = false;
			pool[i].cooldown = 0f;
			pool[i].gameObject.SetActive(false);
		}
	}

	public void SetFromJson(string incomingJson) {
		// Defaults are restored first because FromJsonOverwrite sets only the fields present in
		// the JSON. A key missing from the entry therefore takes the default, not the value from
		// this object's previous load.
		weaponName = "";
		ballName = "";
		rateOfFire = 0.4f;
		ballsPerShot = 1;
		spread = 3f;
		fireAngle = 0f;
		spriteAngle = 0f;
		paddleOffsetX = 0.6f;
		paddleOffsetY = 0.1f;
		paddleOffsetZ = 0f;
		fireSound = "";
		JsonUtility.FromJsonOverwrite(incomingJson, this);
		// Fire the named ball; failing that the first ball template
		ballTemplate = Ball.templates[0];
		foreach(Ball template in Ball.templates) {
			if(template.ballName == ballName) {
				ballTemplate = template;
				break;
			}
		}
		gameObject.SetActive(false);
	}

	public void CloneFromTemplate(Weapon template, float side) {
		weaponName = template.weaponName;
		ballName = template.ballName;
		rateOfFire = template.rateOfFire;
		ballsPerShot = template.ballsPerShot;
		spread = template.spread;
		fireAngle = template.fireAngle;
		spriteAngle = template.spriteAngle;
		// Only the X offset is mirrored: a template offset of 0.6 with side -1 gives -0.6.
		paddleOffsetX = template.paddleOffsetX * side;
		paddleOffsetY = template.paddleOffsetY;
		paddleOffsetZ = template.paddleOffsetZ;
		fireSound = template.fireSound;
		ballTemplate = template.ballTemplate;
		firingWeapon = false;
		cooldown = 0f;
		foreach(SpriteRenderer childRenderer in GetComponentsInChildren<SpriteRenderer>(true)) {
			// Inactive children are included. A negative side flips every child sprite; a side of
			// 0 flips none and zeroes the X offset.
			childRenderer.flipX = side < 0f;
		}
	}

	public void StartWeapon(bool firesFirst) {
		firingWeapon = firesFirst;
		cooldown = rateOfFire;
		Transform paddleTransform = Paddle.pool[0].transform;
		// Only the X offset is scaled, by the paddle's X scale. A paddle at x 2 with scale 1.5 and
		// offset -0.6 puts the weapon at x 1.1.
		transform.position = new Vector3(paddleTransform.position.x + paddleOffsetX * paddleTransform.localScale.x, paddleTransform.position.y + paddleOffsetY, paddleTransform.position.z + paddleOffsetZ);
		// The burst on appearing has 20 particles, against 6 for each shot.
		ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.smoke, transform, 20, transform.localScale.x);
	}

	public void FireWeapon() {
		ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.smoke, transform, 6, 0.4f);
		// An empty fireSound means the shot makes no sound.
		if(fireSound != "") {
			AudioManager.Play(fireSound);
		}
	}
}
