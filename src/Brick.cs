/*
 * Runs every brick in the level from one static pool. Initialize creates the pool once.
 * SetFromJson or CloneFromTemplate configures a slot, ActivateByBounds switches slots on or off by
 * position, and StartLevel links each active brick to its neighbours and rebuilds the teleporter
 * list. BuildCollisionArrays threads the active bricks into a linked list through
 * firstActive/nextActive, which the collision queries walk; their results come back as a second
 * linked list through firstCollision/nextCollision. Each frame a brick counts down its timers,
 * scrolls, flashes, colour-cycles and shakes its sprite layers. Hits go through TakeHit; removal
 * goes through DestroyBrick and EndBrick, which keep activeCount and activeKeys current.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Globalization;

public class Brick : MonoBehaviour {
	/// <summary>
	/// Size of activeKeys; every keyIndex in use must be below this value, or ActivateByBounds and
	/// EndBrick index past the array.
	/// </summary>
	public static readonly int maxKeyTypes = 3;
	/// <summary>
	/// Gradient styles SetAllColors picks from when asked for "random"; each one matches a case in
	/// its switch.
	/// </summary>
	private static readonly string[] colorOptions = {"solid", "vertical", "horizontal", "diagonalRight", "diagonalLeft", "radial"};
	public static readonly string edgeFlashSpriteID = "23";
	public static readonly string centerFlashSpriteID = "24";
	public static readonly string freezeOverlaySpriteID = "25";
	/// <summary>
	/// SetMaterials gives each damage renderer a random number in the range 0 to 15 and looks up
	/// the sprite named "damage_" plus that number.
	/// </summary>
	private static readonly int damageSpriteCount = 16;
	/// <summary>
	/// Count of active bricks with mustClear set. ActivateByBounds recounts it from scratch,
	/// EndBrick decrements it and ResetPool zeroes it; BricksLiving reads it.
	/// </summary>
	public static int activeCount = 0;
	/// <summary>
	/// Per-key-type count of active bricks carrying that keyIndex. When EndBrick drops a count to
	/// zero or below, every active brick whose lockIndex equals that key is scheduled for
	/// destruction.
	/// </summary>
	public static int[] activeKeys;
	/// <summary>
	/// Brick prototypes matched by brickName in SetFromJson and ForceTemplateColor; the first match
	/// wins.
	/// </summary>
	public static Brick[] templates = null;
	/// <summary>
	/// Fixed-size array created by Initialize; slots are reused, never destroyed. GetMax can
	/// reorder entries.
	/// </summary>
	public static Brick[] pool = null;
	/// <summary>
	/// Active teleporters above y = -5, rebuilt by BuildTeleporterArray; TakeHit picks teleport
	/// destinations from it.
	/// </summary>
	public static Brick[] teleporters = null;
	/// <summary>
	/// Set by Initialize to the slot the brick was created in.
	/// </summary>
	public int poolIndex = 0;
	//Working arrays and counters to find collisions
	static Brick[] xMin;
	/// <summary>
	/// BuildCollisionArrays sizes these four arrays to the active count and sorts each by one
	/// bounds edge, so TestCollision2 can binary-search them.
	/// </summary>
	static Brick[] yMin;
	static Brick[] xMax;
	static Brick[] yMax;
	/// <summary>
	/// Tallied by TestCollision2, once for each axis test a brick passes; a brick that reaches 3 is
	/// a candidate.
	/// </summary>
	int collisionTestCount = 0;
	/// <summary>
	/// Link to the next brick in the list the collision queries build; it is cleared for every
	/// active brick at the start of each query.
	/// </summary>
	public Brick nextCollision = null;
	/// <summary>
	/// Head of the collision result list; null means no brick was hit.
	/// </summary>
	static public Brick firstCollision = null;
	/// <summary>
	/// Link in the active-brick list; it is only valid after BuildCollisionArrays runs.
	/// </summary>
	public Brick nextActive = null;
	static public Brick firstActive = null;
	/// <summary>
	/// All brick-related sprites, found by name in SetMaterials. While this is null, SetMaterials
	/// only records the sprite IDs.
	/// </summary>
	public static Sprite[] brickSprites = null;
	/// <summary>
	/// Axis-aligned box used by every collision test. SetPosition and SetScale set its centre;
	/// SetScale, SetBoundsExtents and CloneFromTemplate set its extents.
	/// </summary>
	public Bounds workingBounds = new Bounds();
	public ParticleSystem damageParticles;
	public ParticleSystem damageParticlesPersistent;
	/// <summary>
	/// Bricks whose bounds come within 0.05 of this one, filled by StartLevel and walked by
	/// SpreadFreeze.
	/// </summary>
	private Brick[] neighboringBricks;

	/// <summary>
	/// StartLevel points each of these at a neighbour aligned directly below, above, left or right;
	/// otherwise it points at the brick itself.
	/// </summary>
	public Brick blockDownReflection;
	public Brick blockUpReflection;
	public Brick blockLeftReflection;
	public Brick blockRightReflection;

	public string brickName = "";
	public int hp = 1;
	public float scaleX;
	public float scaleY;
	public float x;
	public float y;
	public bool isExplosive = false;
	public bool isTeleporter = false;
	public bool isEthereal = false;
	/// <summary>
	/// -1 flips the inner sprite, 1 leaves it unflipped, and any other value picks at random in
	/// SetMaterials.
	/// </summary>
	public int innerFlipX = 1;
	public int innerFlipY = 1;
	/// <summary>
	/// Update releases this reference once the referenced object goes inactive or reports
	/// isFalling.
	/// </summary>
	public Nain activeNain = null;
	/// <summary>
	/// Counts down in Update and parks at -1 once it runs out; TakeHit resets it to 2.
	/// </summary>
	public float nainDelay = 1.0f;
	public int pointValue = 100;
	/// <summary>
	/// -1 means the brick is not a key. lockIndex follows the same rule for locks.
	/// </summary>
	public int keyIndex = -1;
	public int lockIndex = -1;
	public float powerupOdds = 0.1f;

	/// <summary>
	/// HTML-style colour strings; SetColors adds a leading "#" when one is missing.
	/// </summary>
	public string innerColor = "#F003";
	public string middleColor = "#F903";
	public string borderColor = "#90F3";
	public string innerSpriteID = "0";
	public string middleSpriteID = "0";
	public string borderSpriteID = "0";
	public bool shouldFlash = false;
	public Color shatterColorInstance;
	public Color innerColorInstance;
	public Color middleColorInstance;
	public Color borderColorInstance;
	private SpriteRenderer innerSprite;
	private SpriteRenderer middleSprite;
	private SpriteRenderer borderSprite;
	private SpriteRenderer selectedSprite;
	private SpriteRenderer edgeFlashSprite;
	private SpriteRenderer centerFlashSprite;
	private SpriteRenderer freezeOverlaySprite;
	/// <summary>
	/// Countdown that drives the flash phases in Update. SetPosition seeds it to 10 + x - y, so
	/// bricks at different spots flash at different moments.
	/// </summary>
	private float flashTime = 10f;

	public SpriteRenderer[] damageSprites;
	private int[] damageSpriteID;
	private float brickShakeAmplitude = 0f;
	private float brickShakeDecay = 0.84f;
	private float brickShakeDuration = 0.0f;
	private Vector3 innerShapeDefaultPosition;
    private Vector3 middleShapeDefaultPosition;
    private Vector3 borderShapeDefaultPosition;
    private Vector3 damageShapeDefaultPosition;

	public Vector3 innerOffset = Vector3.zero;
	public Vector3 middleOffset = Vector3.zero; 
	public Vector3 borderOffset = Vector3.zero;
	public float innerMotionX = 0;
	public float innerMotionY = 0;
	public float middleMotionX = 0;
	public float middleMotionY = 0;
	public float borderMotionX = 0;
	public float borderMotionY = 0;
	/// <summary>
	/// Comma-separated colours, each paired with a comma-separated list of times. SetColorCycles
	/// turns a pair into arrays and drops the pair unless both lists have the same length.
	/// </summary>
	public string innerColorCycle = "";
	public string innerColorsPeriod = "";
	public string middleColorCycle = "";
	public string middleColorsPeriod = "";
	public string borderColorCycle = "";
	public string borderColorsPeriod = "";
	private Color32[] innerColorsCycleArray = null;
	private Color32[] middleColorsCycleArray = null;
	private Color32[] borderColorsCycleArray = null;
	private float[] innerColorsPeriodArray = null;
	private float[] middleColorsPeriodArray = null;
	private float[] borderColorsPeriodArray = null;
	private float innerColorLerpPoint = 0;
	private float middleColorLerpPoint = 0;
	private float borderColorLerpPoint = 0;
	private int innerColorCycleIndex = 0;
	private int middleColorCycleIndex = 0;
	private int borderColorCycleIndex = 0;

	public bool isFrozen = false;
	/// <summary>
	/// -1 means no freeze is pending. A positive value counts down in Update and then calls
	/// FreezeBrick(false).
	/// </summary>
	public float freezeDelay = -1f;
	public bool mustClear = true;
	/// <summary>
	/// -1 means no timer. Any value of zero or more counts down in Update, and the brick is
	/// destroyed when it reaches zero.
	/// </summary>
	public float ttl = -1;
	/// <summary>
	/// For 0.1 seconds after a hit, TakeHit ignores further hits unless the damage is -1.
	/// </summary>
	public float ttHit = -1;
	float teleportRecharge = 0;
	/// <summary>
	/// Corners in the order (minX,minY), (minX,maxY), (maxX,minY), (maxX,maxY).
	/// </summary>
	public Vector3[] cornerPoints;

	/// <summary>
	/// When set, SetColors draws that layer white, whatever its colour string says.
	/// </summary>
	public bool overrideMiddleColors = false;
	public bool overrideBorderColors = false;
	public bool overrideEditorColors = false;
	public bool editorClicked = false;
	public bool editorSelected = false;
	public bool editorIsSelectable = false;

	public string hitSoundString;
	public string freezeSoundString;
	public string unlockSoundString;
	public AudioClip[] hitSounds = null;
	public AudioClip[] freezeSounds = null;
	public AudioClip[] unlockSounds = null;

	/// <summary>
	/// -1 means the brick is not being unlocked. DestroyLocks assigns rising values, and
	/// DestroyBrick passes them to the unlock sound.
	/// </summary>
	public float unlockPitchbend = -1f;

    void Update() {
		// Timers run on scaled deltaTime, so they pause with the game; a ttl reaching zero
		// destroys the brick and parks it at -1 so this runs only once.
		if (ttl >= 0) {
			ttl -= Time.deltaTime;
			if (ttl <= 0) {
				ttl = -1;
				DestroyBrick();
			}
		}
		if (ttHit > 0) {
			ttHit -= Time.deltaTime;
			if (ttHit < 0) {
				ttHit = -1;
			}
		}
		// Delayed freeze set by SpreadFreeze. It calls with propagate false, so an already frozen
		// brick shatters here without spreading further.
		if (freezeDelay > 0) {
			freezeDelay -= Time.deltaTime;
			if (freezeDelay <= 0) {
				freezeDelay = -1;
				FreezeBrick(false);
			}
		}

		// Child renderers are only found in SetFromJson, so a brick that has not been set up skips
		// all visual work.
		if (innerSprite == null){
			return;
		}
		// Offsets are added once per frame, scaled by timeScale rather than deltaTime, so the
		// scroll speed depends on frame rate and stops when timeScale is 0.
		innerSprite.transform.localPosition += innerOffset * Time.timeScale;
		middleSprite.transform.localPosition += middleOffset * Time.timeScale;
		borderSprite.transform.localPosition += borderOffset * Time.timeScale;
		// Keeps scrolling layers within one unit of the brick centre so a tiling texture appears
		// to scroll forever.
		BindTileMovement(innerSprite);
		BindTileMovement(middleSprite);
		BindTileMovement(borderSprite);
		// The flash cycle at 15 units per second: above 1.5 nothing shows. From 1.5 to 1.0 the
		// edge sprite fades in to 0.5 alpha. From 1.0 to 0.5 the centre sprite peaks at 0.75 alpha
		// at flashTime 0.75. From 0.5 to 0 a flipped edge sprite fades out. Below 0, both are
		// hidden and 150 is added, so the next flash comes about 10 seconds later.
		if (shouldFlash && Settings.screenshake > 0.9f) {
			flashTime -= Time.deltaTime * 15f;
		    if (flashTime < 0){
				edgeFlashSprite.enabled = false;
				centerFlashSprite.enabled = false;
				var colorLocal = edgeFlashSprite.color;
			    colorLocal.a = 0;
			    edgeFlashSprite.color = colorLocal;
				flashTime += 150f;
			} else if (flashTime < 0.5f){
				edgeFlashSprite.enabled = true;
			    edgeFlashSprite.flipX = true;
		        edgeFlashSprite.flipY = true;
			    var colorLocal = edgeFlashSprite.color;
			    colorLocal.a = flashTime;
			    edgeFlashSprite.color = colorLocal;
			    centerFlashSprite.enabled = false;
			} else if (flashTime < 1.0f){
				edgeFlashSprite.enabled = false;
				centerFlashSprite.enabled = true;
				var colorLocal = centerFlashSprite.color;
				if(flashTime < 0.75f){
					colorLocal.a = flashTime;
				} else {
					colorLocal.a = 1.5f - flashTime;
				}
				centerFlashSprite.color = colorLocal;
				
			} else if (flashTime < 1.5f) {
				edgeFlashSprite.enabled = true;
			    edgeFlashSprite.flipX = false;
		        edgeFlashSprite.flipY = false;
			    var colorLocal = edgeFlashSprite.color;
			    colorLocal.a = 1.5f - flashTime;
			    edgeFlashSprite.color = colorLocal;
			    centerFlashSprite.enabled = false;		        	        
	        }
		}

        // With screenshake below 0.5, colour cycles freeze at time 0 and show their starting
        // colour instead of animating.
        float cycleTime;
        if (Settings.screenshake < 0.5f) {
        	cycleTime = 0f;
        } else {
        	cycleTime = Time.time;
        }

		// Example with periods "0,1,3" and colours A,B,C: the loop is 3 s long. At Time.time 4.5,
		// Repeat gives 1.5. Index 1 has period 1, not above 1.5; index 2 has period 3, above 1.5,
		// so the search stops. The colour is 25% of the way from B to C, since
		// InverseLerp(1,3,1.5) is 0.25. At the end of the loop it jumps from C back to A.
		var i = 0;
		if (innerColorsCycleArray != null) {
			i = 1;
			while (i < innerColorsPeriodArray.Length) {
				innerColorCycleIndex = i;
				// Finds the first period entry later than the current point in the loop; entries
				// must ascend, and the last one sets the loop length.
				if (innerColorsPeriodArray[innerColorCycleIndex] > Mathf.Repeat(cycleTime, innerColorsPeriodArray[innerColorsPeriodArray.Length - 1])) {
					break;
				}
				i++;
			}
			innerSprite.color = Color32.Lerp(innerColorsCycleArray[innerColorCycleIndex - 1], innerColorsCycleArray[innerColorCycleIndex], Mathf.InverseLerp(innerColorsPeriodArray[innerColorCycleIndex - 1], innerColorsPeriodArray[innerColorCycleIndex], Mathf.Repeat(cycleTime, innerColorsPeriodArray[innerColorsPeriodArray.Length - 1])));
		}
		if (middleColorsCycleArray != null) {
			i = 1;
			while (i < middleColorsPeriodArray.Length) {
				middleColorCycleIndex = i;
				if (middleColorsPeriodArray[middleColorCycleIndex] > Mathf.Repeat(cycleTime, middleColorsPeriodArray[middleColorsPeriodArray.Length - 1])) {
					break;
				}
				i++;
			}
			middleSprite.color = Color32.Lerp(middleColorsCycleArray[middleColorCycleIndex - 1], middleColorsCycleArray[middleColorCycleIndex], Mathf.InverseLerp(middleColorsPeriodArray[middleColorCycleIndex - 1], middleColorsPeriodArray[middleColorCycleIndex], Mathf.Repeat(cycleTime, middleColorsPeriodArray[middleColorsPeriodArray.Length - 1])));
		}
		if (borderColorsCycleArray != null) {
			i = 1;
			while (i < borderColorsPeriodArray.Length) {
				borderColorCycleIndex = i;
				if (borderColorsPeriodArray[borderColorCycleIndex] > Mathf.Repeat(cycleTime, borderColorsPeriodArray[borderColorsPeriodArray.Length - 1])) {
					break;
				}
				i++;
			}
			borderSprite.color = Color32.Lerp(borderColorsCycleArray[borderColorCycleIndex - 1], borderColorsCycleArray[borderColorCycleIndex], Mathf.InverseLerp(borderColorsPeriodArray[borderColorCycleIndex - 1], borderColorsPeriodArray[borderColorCycleIndex], Mathf.Repeat(cycleTime, borderColorsPeriodArray[borderColorsPeriodArray.Length - 1])));
		}

		if (nainDelay > 0) {
			nainDelay -= Time.deltaTime;
		} else {
			nainDelay = -1;
		}

		// Drops the link both ways once the linked object is gone or falling, so neither side
		// keeps pointing at the other.
		if(activeNain != null) {
			if (!activeNain.gameObject.activeSelf || activeNain.isFalling) {
				if (activeNain.activeBrick == this) {
					activeNain.activeBrick = null;
				} 
				activeNain = null;
			}
		}
		// Runs last so the shake offsets are applied after this frame's scroll.
		BrickShakeUpdate();
    }

	/// <summary>
	/// Moves one unit back per axis per call, so a local position of 1.02 becomes 0.02. That keeps
	/// the position in [-1,1] as long as an offset never exceeds one unit per frame.
	/// </summary>
	void BindTileMovement (SpriteRenderer spriteToBind){
		if (spriteToBind.transform.localPosition.x > 1f) {
			spriteToBind.transform.localPosition = Utility.SetVectorX(spriteToBind.transform.localPosition , spriteToBind.transform.localPosition.x -1);
		} else if (spriteToBind.transform.localPosition.x < -1f) {
			spriteToBind.transform.localPosition = Utility.SetVectorX(spriteToBind.transform.localPosition , spriteToBind.transform.localPosition.x +1);
		}
		if (spriteToBind.transform.localPosition.y > 1f) {
			spriteToBind.transform.localPosition = Utility.SetVectorY(spriteToBind.transform.localPosition , spriteToBind.transform.localPosition.y -1);
		} else if (spriteToBind.transform.localPosition.y < -1f) {
			spriteToBind.transform.localPosition = Utility.SetVectorY(spriteToBind.transform.localPosition , spriteToBind.transform.localPosition.y +1);
		}
	}
	
	/// <summary>
	/// Gives pool slot i a block of 12 sorting orders starting at 12*i on layer "sortBricks", so
	/// one brick's layers never interleave with another's. Within a block: middle +1, inner +4,
	/// border +7, flash/damage/selected +10, freeze overlay +11. SetFromJson and CloneFromTemplate
	/// write layer "sortBrick", so this must run after them to restore the ordering.
	/// </summary>
	public static void SetSpriteMasks() {
		int z = 0;
		for(int i = 0; i < pool.Length; i++) {
			for(int j = 0; j < pool[i].damageSprites.Length; j++) {
				pool[i].damageSprites[j].sortingOrder = z + 10;
				pool[i].damageSprites[j].sortingLayerName = "sortBricks";
			}
			
			pool[i].centerFlashSprite.sortingOrder = z + 10;
			pool[i].centerFlashSprite.sortingLayerName = "sortBricks";
			pool[i].freezeOverlaySprite.sortingOrder = z + 11;
			pool[i].freezeOverlaySprite.sortingLayerName = "sortBricks";
			pool[i].edgeFlashSprite.sortingOrder = z + 10;
			pool[i].edgeFlashSprite.sortingLayerName = "sortBricks";
			pool[i].innerSprite.sortingOrder = z + 4;
			pool[i].innerSprite.sortingLayerName = "sortBricks";
			pool[i].middleSprite.sortingOrder = z + 1;
			pool[i].middleSprite.sortingLayerName = "sortBricks";
			pool[i].borderSprite.sortingOrder = z + 7;
			pool[i].borderSprite.sortingLayerName = "sortBricks";
			pool[i].selectedSprite.sortingOrder = z + 10;
			pool[i].selectedSprite.sortingLayerName = "sortBricks";
			z = z + 12;
		}
		// The editor cursor brick gets the block just past the last pool slot so it draws above
		// every brick.
		if(Editor.cursorBrick != null) {
			Editor.cursorBrick.innerSprite.sortingOrder = z + 4;
			Editor.cursorBrick.innerSprite.sortingLayerName = "sortBricks";
			Editor.cursorBrick.middleSprite.sortingOrder = z + 1;
			Editor.cursorBrick.middleSprite.sortingLayerName = "sortBricks";
			Editor.cursorBrick.borderSprite.sortingOrder = z + 7;
			Editor.cursorBrick.borderSprite.sortingLayerName = "sortBricks";
			Editor.cursorBrick.selectedSprite.sortingOrder = z + 10;
			Editor.cursorBrick.selectedSprite.sortingLayerName = "sortBricks";
		}
	}
	
	/// <summary>
	/// Copies active bricks into the following slots with x negated, producing a left-right mirror.
	/// Example: pool of 10 with bricks active in slots 0 to 2; the copies go to slots 3 to 5.
	/// </summary>
	public static void MirrorHorizontal() {
		int startPoint = 0;
		for(int i = 0; i < pool.Length; i++) {
			if (pool[i].gameObject.activeSelf) {
				startPoint = i;
			}
		}
		// Clamping startPoint below half the pool length keeps the copy slots inside the array.
		if (startPoint >= pool.Length / 2) {
			startPoint = (pool.Length / 2) - 1;
		}
		int mirrorIndex = startPoint + 1;
		for(int i = 0; i <= startPoint; i++) {
			if (pool[i].gameObject.activeSelf) {
				pool[mirrorIndex].CloneFromTemplate(pool[i]);
				pool[mirrorIndex].gameObject.SetActive(true);
				pool[mirrorIndex].x = -pool[mirrorIndex].x;
				pool[mirrorIndex].UpdateTransform();
				mirrorIndex++;
			}
		}
	}
	
	/// <summary>
	/// Earlier slots win: a later active brick overlapping an earlier one is parked at (0,-20) and
	/// ended, and ActivateByBounds then turns it off because it lies outside the board.
	/// </summary>
	public static void CullOverlaps() {
		//Shrink all bounds just a touch to discount tiny overlaps set by grid offsets
		for(int i = 0; i < pool.Length; i++) {
			if(pool[i].gameObject.activeSelf) {
				// Expand(-0.05) shrinks the box's size by 0.05, 0.025 per side, so bricks that
				// only touch edge-to-edge are not culled. The matching Expand restores the box
				// afterwards.
				pool[i].workingBounds.Expand(-0.05f);
				for(int j = i + 1; j < pool.Length; j++) {
					if (pool[j].gameObject.activeSelf && pool[i].workingBounds.Intersects(pool[j].workingBounds)){
						pool[j].x = 0f;
						pool[j].y = -20f;
						pool[j].UpdateTransform();
						pool[j].EndBrick();
					}
				}
				pool[i].workingBounds.Expand(0.05f);
			}
		}
		ActivateByBounds();
	}

	/// <summary>
	/// True while any must-clear brick remains, or while an optional brick still has its ttl
	/// running; false otherwise.
	/// </summary>
	public static bool BricksLiving() {
		if (activeCount > 0) {
			return true;
		}
		foreach (Brick currentBrick in pool) {
			if (currentBrick.gameObject.activeSelf && !currentBrick.mustClear && currentBrick.ttl >= 0) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Decides which bricks are active purely by position: anything beyond 5.05 on either axis,
	/// including bricks parked at y = -20, is switched off. activeCount and activeKeys are then
	/// rebuilt from the bricks that remain.
	/// </summary>
	public static void ActivateByBounds() {
		activeCount = 0;
		int activeBricksFound = 0;
		for (int j = 0; j < activeKeys.Length; j++) {
			activeKeys[j] = 0;
		}
		for(int i = 0; i < pool.Length; i++) {
			if(System.Math.Abs(pool[i].x) > 5.05 || System.Math.Abs(pool[i].y) > 5.05){
				pool[i].gameObject.SetActive(false);
			} else {
				pool[i].gameObject.SetActive(true);
				activeBricksFound++;
				if (pool[i].mustClear) {
					activeCount++;
				}
				if (pool[i].keyIndex > -1){
					activeKeys[pool[i].keyIndex]++;
				}
			}
		}
	}
	
	/// <summary>
	/// Must run again whenever bricks activate or move, because both the list and the sorted arrays
	/// are snapshots.
	/// </summary>
	public static void BuildCollisionArrays() {
		//First clear the active list
		int activeBrickCount = 0;
		firstActive = null;
		for(int i = 0; i < pool.Length; i++) {
			pool[i].nextActive = null;
			if(pool[i].gameObject.activeSelf) {
				activeBrickCount++;
				// Bricks are pushed onto the head of the list, so it runs in reverse pool order.
				pool[i].nextActive = firstActive;
				firstActive = pool[i];
			}
		}
		//Instantiate and size the collision arrays to only the number necessary
		xMin = new Brick[activeBrickCount];
		yMin = new Brick[activeBrickCount];
		xMax = new Brick[activeBrickCount];
		yMax = new Brick[activeBrickCount];
		activeBrickCount = 0;
		for(int i = 0; i < pool.Length; i++) {
			if(pool[i].gameObject.activeSelf) {
				if (activeBrickCount < xMin.Length) {
					xMin[activeBrickCount] = pool[i];
					xMax[activeBrickCount] = pool[i];
					yMin[activeBrickCount] = pool[i];
					yMax[activeBrickCount] = pool[i];
				}
				activeBrickCount++;
			}
		}
		//Sort them based on min/max bounds so they can be binary searched later
		Array.Sort<Brick>(xMin, delegate(Brick a, Brick b) { return a.workingBounds.min.x.CompareTo(b.workingBounds.min.x); });
		// Each array is sorted by one bounds edge so TestCollision2 can binary-search it.
		Array.Sort<Brick>(yMin, delegate(Brick a, Brick b) { return a.workingBounds.min.y.CompareTo(b.workingBounds.min.y); });
		Array.Sort<Brick>(xMax, delegate(Brick a, Brick b) { return a.workingBounds.max.x.CompareTo(b.workingBounds.max.x); });
		Array.Sort<Brick>(yMax, delegate(Brick a, Brick b) { return a.workingBounds.max.y.CompareTo(b.workingBounds.max.y); });
	}

	/// <summary>
	/// Checks only active bricks whose bounds touch boundsToTest, and keeps the smallest
	/// non-negative distance along the ray. With no hit it returns false and reports positive
	/// infinity.
	/// </summary>
	public static bool TestRayCollision(Ray testTrajectory, Bounds boundsToTest, out float finalDistance) {
		Brick candidate;
		bool foundBrickDistance = false;
		float finalDistanceTemp = float.PositiveInfinity;
		float testDistance;
		for(candidate = firstActive; candidate != null; candidate = candidate.nextActive) {
			if (candidate.gameObject.activeSelf && boundsToTest.Intersects(candidate.workingBounds)) {
				if (candidate.workingBounds.IntersectRay(testTrajectory, out testDistance) && testDistance >= 0 && testDistance < finalDistanceTemp) {
					foundBrickDistance = true;
					finalDistanceTemp = testDistance;
				}
			};
		}
		finalDistance = finalDistanceTemp;
		return foundBrickDistance;
	}
	
	/// <summary>
	/// Uses the same box for breakable and indestructible bricks.
	/// </summary>
	public static void FindCollidedBricks(Bounds boundsToTest) {
		FindCollidedBricks(boundsToTest, boundsToTest);
	}
	/// <summary>
	/// The first pass only decides whether anything is hit. Bricks with negative hp that are not
	/// ethereal are tested against invincibleBoundsToTest; all others against boundsToTest. If
	/// anything is hit, the result list is rebuilt against boundsToTest grown by 0.02, this time
	/// for all active bricks whatever their hp.
	/// </summary>
	public static void FindCollidedBricks(Bounds boundsToTest, Bounds invincibleBoundsToTest) {
		Brick candidate;
		candidate = firstActive;
		firstCollision = null;
		for(; candidate != null; candidate = candidate.nextActive) {
			candidate.nextCollision = null;
			if (candidate.gameObject.activeSelf) {
				if (candidate.hp < 0 && !candidate.isEthereal) {
					if (invincibleBoundsToTest.Intersects(candidate.workingBounds)) {
						candidate.nextCollision = firstCollision;
						firstCollision = candidate;
					}
				} else {
					if (boundsToTest.Intersects(candidate.workingBounds)) {
						candidate.nextCollision = firstCollision;
						firstCollision = candidate;
					}
				}
			}
		}
		if (firstCollision != null) {
			// boundsToTest is a struct passed by value, so this growth only changes the local
			// copy.
			boundsToTest.Expand(0.02f);
			candidate = firstActive;
			firstCollision = null;
			for(; candidate != null; candidate = candidate.nextActive) {
				candidate.nextCollision = null;
				if (candidate.gameObject.activeSelf && boundsToTest.Intersects(candidate.workingBounds)) {
					candidate.nextCollision = firstCollision;
					firstCollision = candidate;
				}
			}
		}
	}

	/// <summary>
	/// Requires BuildCollisionArrays first. Each binary search narrows to the boundary where a
	/// brick's sorted edge stops overlapping the box, and the bricks on the overlapping side get a
	/// tally. Candidates with three tallies that also lie on the overlapping side of the yMax
	/// boundary form the result list. Empty arrays leave every loop idle and return null.
	/// </summary>
	public static Brick TestCollision2(Bounds boundsToTest) {
		int min, max, mid;
		string log = "TestCollision: ";
		// Clears earlier tallies and links so each query starts fresh.
		firstCollision = null;
		for(int i = 0; i < xMin.Length; i++) {
			xMin[i].nextCollision = null;
			xMin[i].collisionTestCount = 0;
		}


		//Check intersection range on X
		mid = xMin.Length / 2;
		// Narrows towards the last brick whose left edge is at or left of the box's right edge.
		min = 0;
		max = xMin.Length;
		while (min < mid && mid < max) {
			if (xMin[mid].workingBounds.min.x > boundsToTest.max.x) {
				log = log + "H[" + xMin[mid].workingBounds.min.x  + ", " + boundsToTest.max.x + 
					": " + min + "/" + mid + "/" + max + "] ";
				max = mid;
			} else {
				log = log + "L[" + xMin[mid].workingBounds.min.x  + ", " + boundsToTest.max.x + 
					": " + min + "/" + mid + "/" + max + "] ";
				min = mid;
			}
			mid = min + ((max - min) / 2);
		}
		log = log + "boundCount (" + xMin.Length + "): (" + mid + ",";
		// Tallies bricks from that boundary downwards.
		for(; mid > 0; mid--) {
			xMin[mid].collisionTestCount += 1;
		}
		mid = xMax.Length / 2;
		min = 0;
		max = xMax.Length;
		while (min < mid && mid < max) {
			if (xMax[mid].workingBounds.max.x > boundsToTest.min.x) {
				max = mid;
			} else {
				min = mid;
			}
			mid = min + ((max - min) / 2);
		}
		log = log + mid + ",";
		for(; mid < xMax.Length; mid++) {
			xMax[mid].collisionTestCount += 1;
		}

		//Check intersection range on Y
		mid = yMin.Length / 2;
		// Same search on the Y axis, using the bottom edges against the box's top.
		min = 0;
		max = yMin.Length;
		while (min < mid && mid < max) {
			if (yMin[mid].workingBounds.min.y > boundsToTest.max.y) {
				max = mid;
			} else {
				min = mid;
			}
			mid = min + ((max - min) / 2);
		}
		log = log + mid + ",";
		for(; mid > 0; mid--) {
			yMin[mid].collisionTestCount++;
		}
		mid = yMax.Length / 2;
		min = 0;
		max = yMax.Length;
		while (min < mid && mid < max) {
			if (yMax[mid].workingBounds.max.y > boundsToTest.min.y) {
				max = mid;
			} else {
				min = mid;
			}
			mid = min + ((max - min) / 2);
		}
		log = log + mid + ")";
		//Go through all the intersecting bricks and only add the ones that intersect the bounds on all axes
		int count = 0;
		// The final yMax range is not tallied; it is only checked against the three tallies
		// already made.
		for(; mid < yMax.Length; mid++) {
			if (yMax[mid].collisionTestCount == 3 && yMax[mid].gameObject.activeSelf) {
				count++;
				yMax[mid].nextCollision = firstCollision;
				firstCollision = yMax[mid];
			}
		}
		return firstCollision;
	}

	/// <summary>
	/// Re-applies the colours of the first template with this name to every active pool brick with
	/// the same name; with no matching template nothing changes.
	/// </summary>
	public static void ForceTemplateColor(string brickType) {
		Brick foundTemplate = null;
		for(int i = 0; i < templates.Length; i++) {
			if (templates[i].brickName == brickType) {
				foundTemplate = templates[i];
				break;
			}
		}
		if (foundTemplate == null) {
			return;
		}
		for(int i = 0; i < pool.Length; i++) {
			if(pool[i].gameObject.activeSelf && pool[i].brickName == brickType) {
				pool[i].SetColors(foundTemplate.innerColor, foundTemplate.middleColor, foundTemplate.borderColor);
			}
		}
	}

	public static void SetAllColors() {
		SetAllColors("random");
	}
	/// <summary>
	/// Default Color32 values have alpha 0, which the full overload treats as "pick a random
	/// colour".
	/// </summary>
	public static void SetAllColors(string colorStyle) {
		SetAllColors(new Color32(), new Color32(), new Color32(), new Color32(), new Color32(), new Color32(), colorStyle);
	}
	/// <summary>
	/// Any colour passed with alpha 0 is replaced by a random opaque one, so callers can fix some
	/// ends of the gradient and randomise the rest.
	/// </summary>
	public static void SetAllColors(Color32 startColorOuter, Color32 startColorMiddle, Color32 startColorInner, Color32 endColorOuter, Color32 endColorMiddle, Color32 endColorInner, string colorStyle) {
		float gradientPoint;
		var levelBounds = GetBounds();
		gradientPoint = 1f;
		if (colorStyle == "random") {
			colorStyle = colorOptions[UnityEngine.Random.Range(0, colorOptions.Length)];
		}
		if (startColorOuter.a == 0) {
			startColorOuter = Utility.AssignRandomColor(0, 50);
			startColorOuter.a = 255;
		}
		if (startColorMiddle.a == 0) {
			startColorMiddle = Utility.AssignRandomColor(200, 255, 0);
			startColorMiddle.a = 255;
		}
		if (startColorInner.a == 0) {
			startColorInner = Utility.AssignRandomColor(0, 200);
			startColorInner.a = 255;
		}
		if (endColorOuter.a == 0) {
			endColorOuter = Utility.AssignRandomColor(0, 50);
			endColorOuter.a = 255;
		}
		if (endColorMiddle.a == 0) {
			endColorMiddle = Utility.AssignRandomColor(200, 255, 0);
			endColorMiddle.a = 255;
		}
		if (endColorInner.a == 0) {
			endColorInner = Utility.AssignRandomColor(0, 200);
			endColorInner.a = 255;
		}
		// Bricks with overrideEditorColors keep their own colours.
		for(int i = 0; i < pool.Length; i++) {
			if(pool[i].gameObject.activeSelf && !pool[i].overrideEditorColors) {
				//Assign a gradient point based on the type of gradient we use
				switch (colorStyle) {
					case "solid" :
						gradientPoint = 1f;
					break;
					case "vertical" : 
						// Example: level bounds from y -4 to 4 and a brick at y = 2 give (4 - 2) /
						// 8 = 0.25. Top bricks lean to the start colour, bottom bricks to the end
						// colour.
						gradientPoint = (levelBounds.max.y - pool[i].y) / (levelBounds.max.y - levelBounds.min.y);
					break;
					case "horizontal" : 
						gradientPoint = (levelBounds.max.x - pool[i].x) / (levelBounds.max.x - levelBounds.min.x);
					break;
					case "diagonalRight" : 
						gradientPoint = (((levelBounds.max.x - pool[i].x) / (levelBounds.max.x - levelBounds.min.x)) + ((levelBounds.max.y - pool[i].y) / (levelBounds.max.y - levelBounds.min.y))) / 2f;
					break;
					case "diagonalLeft" : 
						// This sum can go negative; Color32.Lerp clamps its factor to [0,1], so
						// those bricks take the start colour.
						gradientPoint = ((- ((levelBounds.max.x - pool[i].x) / (levelBounds.max.x - levelBounds.min.x)) + ((levelBounds.max.y - pool[i].y) / (levelBounds.max.y - levelBounds.min.y))) / 2f);
					break;
					case "radial" :
						// A fixed 0 gives every brick the start colours; "solid" uses 1, the end
						// colours.
						gradientPoint = 0f;
					break;
					default : 
						gradientPoint = 1f;
					break;
				}
				// Bricks named "Crystal" get a fixed near-white, slightly translucent inner layer,
				// and both their middle and border layers take the outer gradient.
				if (pool[i].brickName == "Crystal") {
					pool[i].SetColors(new Color32(255, 255, 255, 240), Color32.Lerp(startColorOuter, endColorOuter, gradientPoint), Color32.Lerp(startColorOuter, endColorOuter, gradientPoint));
				} else {
					pool[i].SetColors(Color32.Lerp(startColorInner, endColorInner, gradientPoint), Color32.Lerp(startColorMiddle, endColorMiddle, gradientPoint), Color32.Lerp(startColorOuter, endColorOuter, gradientPoint));
				}
			}
		}
	}

	/// <summary>
	/// Builds the pool from scratch. Every object tagged "Brick" is destroyed, then newSize bricks
	/// are created parked at (0,-20), each with its own pair of particle systems, reset to defaults
	/// and inactive.
	/// </summary>
	public static void Initialize(int newSize) {
		foreach (var brickToDestroy in GameObject.FindGameObjectsWithTag("Brick")) {
			Destroy (brickToDestroy);
		}
		
		Brick[] newPool = new Brick[newSize];
		xMin = new Brick[newSize];
		xMax = new Brick[newSize];
		yMin = new Brick[newSize];
		yMax = new Brick[newSize];
		Brick prefabToUse = PrefabManager.GetPrefab<Brick>("Brick2D");
		var damageParticlesPrefab = PrefabManager.GetPrefab<ParticleSystem>("BrickDamage");
		var damageParticlesPersistentPrefab = PrefabManager.GetPrefab<ParticleSystem>("BrickDamagePersistent");
		for (int i = 0; i < newSize; i++){
			// Each slot gets its own copies of the particle systems, so bursts on one brick never
			// move another's.
			newPool[i] = Instantiate(prefabToUse, new Vector3(0, -20, 0), Quaternion.identity);
			newPool[i].damageParticles = Instantiate<ParticleSystem>(damageParticlesPrefab);
			newPool[i].damageParticlesPersistent = Instantiate<ParticleSystem>(damageParticlesPersistentPrefab);
			newPool[i].name = "Brick " + i;
			newPool[i].poolIndex = i;
			newPool[i].SetFromJson("");
			newPool[i].gameObject.SetActive(false);
		}
		// The pool is published only after every slot is built.
		pool = newPool;
		
		//Initialize arrays for working collisions
		activeKeys = new int[maxKeyTypes];
		// Also seeds the first entries of the working arrays from the pool, which needs newSize to
		// be at least maxKeyTypes.
		for (int i = 0; i < activeKeys.Length; i++) {
			activeKeys[i] = 0;
			xMin[i] = pool[i];
			xMax[i] = pool[i];
			yMin[i] = pool[i];
			yMax[i] = pool[i];
		}

		// Sprite ordering runs after SetFromJson, because SetFromJson resets sort settings.
		BuildTeleporterArray();

		//Initialize sprite masks
		SetSpriteMasks();
	}
	
	/// <summary>
	/// Compacts active bricks to the front by swapping each one after the first gap into that gap,
	/// then returns the last active index. Example: pattern A,-,B,-,C becomes A,B,C,-,- and returns
	/// 2. No active bricks gives -1; a full pool gives Length - 1.
	/// </summary>
	public static int GetMax() {
		int firstInactive = -1;
		for (int i = 0; i < pool.Length; i++) {
			if(pool[i].gameObject.activeSelf && firstInactive != -1) {
				Brick tempBrick;
				tempBrick = pool[i];
				pool[i] = pool[firstInactive];
				pool[firstInactive] = tempBrick;
				firstInactive++;
			}
			if(!pool[i].gameObject.activeSelf && firstInactive == -1) {
				firstInactive = i;
			}
		}
		for (int i = 0; i < pool.Length; i++) {
			if(!pool[i].gameObject.activeSelf) {
				return i - 1;
			}
		}
		return pool.Length - 1;
	}

	/// <summary>
	/// The first active brick replaces the empty starting box, so the result does not stretch to
	/// the origin. With no active bricks a zero box at the origin is returned.
	/// </summary>
	public static Bounds GetBounds() {
		var newBounds = new Bounds();
		for (int i = 0; i < pool.Length; i++) {
			if(pool[i].gameObject.activeSelf) {
				if (newBounds.size == Vector3.zero) {
					newBounds = pool[i].workingBounds;
				}
				newBounds.Encapsulate(pool[i].workingBounds);
			}
		}
		return newBounds;
	}

    /// <summary>
    /// Call after bricks are placed for a level; it refreshes bounds and neighbour links and
    /// rebuilds the teleporter list.
    /// </summary>
    public static void StartLevel() {
    	for (int i = 0; i < pool.Length; i++) {
			pool[i].SetBoundsExtents();
    	}
    	//Populate neighboring brick arrays
    	int j;
    	int brickTeleporterCount = 0;
    	for (int i = 0; i < pool.Length; i++) {
    		if (pool[i].gameObject.activeSelf) {
    			j = 0;
   				// The Bounds constructor takes a size, so this box matches the brick; the Expand
   				// below grows it by 0.05 per side, and any brick within that gap counts as a
   				// neighbour.
   				Bounds expandedBounds = new Bounds(pool[i].workingBounds.center, pool[i].workingBounds.extents * 2);
   				expandedBounds.Expand(new Vector3(0.1f, 0.1f, 0f));
				// Counts neighbours first so the array can be allocated at its exact size before
				// the second pass fills it.
				for (int k = 0; k < pool.Length; k++) {
					if (i != k && pool[k].gameObject.activeSelf && expandedBounds.Intersects(pool[k].workingBounds)) {
						j++;
					}
				}
				pool[i].neighboringBricks = new Brick[j];
				pool[i].blockDownReflection = pool[i];
				pool[i].blockUpReflection = pool[i];
				pool[i].blockLeftReflection = pool[i];
				pool[i].blockRightReflection = pool[i];
				j = 0;
				for (int k = 0; k < pool.Length; k++) {
					if (i != k && pool[k].gameObject.activeSelf && expandedBounds.Intersects(pool[k].workingBounds)) {
						pool[i].neighboringBricks[j] = pool[k];
						if(!pool[i].isEthereal && !pool[k].isEthereal) {
							// Ethereal bricks take no part in reflection links. If several
							// neighbours line up on one side, the last one in pool order wins.
							if (Utility.FloatEqual(pool[i].transform.position.x, pool[k].transform.position.x) && pool[i].transform.position.y > pool[k].transform.position.y) {
								pool[i].blockDownReflection = pool[k];
							}
							if (Utility.FloatEqual(pool[i].transform.position.x, pool[k].transform.position.x) && pool[i].transform.position.y < pool[k].transform.position.y) {
								pool[i].blockUpReflection = pool[k];
							}
							if (Utility.FloatEqual(pool[i].transform.position.y, pool[k].transform.position.y) && pool[i].transform.position.x > pool[k].transform.position.x) {
								pool[i].blockLeftReflection = pool[k];
							}
							if (Utility.FloatEqual(pool[i].transform.position.y, pool[k].transform.position.y) && pool[i].transform.position.x < pool[k].transform.position.x) {
								pool[i].blockRightReflection = pool[k];
							}
						}
						j++;
					}
				}
				if (pool[i].isTeleporter) {
					brickTeleporterCount++;
				}
    		}
    	}
    	BuildTeleporterArray();
    }

    /// <summary>
    /// Counts first, then fills an array of exactly that size. Only active teleporters above y = -5
    /// count, which leaves out parked bricks.
    /// </summary>
    private static void BuildTeleporterArray() {
    	if (pool == null) {
    		return;
    	}
    	int teleporterCount = 0;
    	for(int i = 0; i < pool.Length; i++) {
    		if (pool[i].isTeleporter && pool[i].gameObject.activeSelf && pool[i].transform.position.y > -5){
    			teleporterCount++;
    		}
    	}
    	teleporters = new Brick[teleporterCount];
    	teleporterCount = 0;
    	for(int i = 0; i < pool.Length; i++) {
    		if (pool[i].gameObject.activeSelf && pool[i].transform.position.y > -5 && pool[i].isTeleporter){
    			teleporters[teleporterCount] = pool[i];
    			teleporterCount++;
    		}
    	}
    }

    public void FreezeBrick() {
    	FreezeBrick(true);
    }
    /// <summary>
    /// Inactive bricks and bricks at 0 hp are ignored. The first call freezes: flash, overlay,
    /// damage effect, freeze tint and stopped scrolling, but no hp loss. A call on an already
    /// frozen brick optionally spreads the freeze, then shatters the brick through TakeHit(-1).
    /// </summary>
    public void FreezeBrick(bool propagate) {
    	if (!gameObject.activeSelf || hp == 0) {
    		return;
    	}
    	if (!isFrozen) {
    		isFrozen = true;
    		shouldFlash = true;
    		freezeOverlaySprite.enabled = true;
    		ApplyDamageEffect();
    		Explosion.SetFreezeColor(innerSprite);
    		Explosion.SetFreezeColor(middleSprite);
    		Explosion.SetFreezeColor(borderSprite);
    		innerOffset = Vector3.zero;
    		middleOffset = Vector3.zero;
    		borderOffset = Vector3.zero;
    		return;
    	}
    	if (propagate) {
    		SpreadFreeze(0.05f);
    	}
    	TakeHit(-1);
    }

    public void ShockBrick() {
    }

    /// <summary>
    /// Only a frozen brick spreads, and the chain only continues through neighbours that are
    /// already frozen. Unscheduled neighbours get currentDelay; later-scheduled ones are pulled
    /// earlier. Each hop adds 0.05 s, so with frozen A next to B, B waits 0.05 s, B's other
    /// neighbours wait 0.1 s, and so on. The recursion ends because a brick is only entered while
    /// its delay is still negative.
    /// </summary>
    public void SpreadFreeze(float currentDelay) {
    	if (isFrozen) {
    		for(int i = 0; i < neighboringBricks.Length; i++) {
    			if (neighboringBricks[i].gameObject.activeSelf) {
    				if (neighboringBricks[i].freezeDelay < 0) {
    					neighboringBricks[i].freezeDelay = currentDelay;
    					neighboringBricks[i].SpreadFreeze(currentDelay + 0.05f);
    				}
    				if (neighboringBricks[i].freezeDelay > currentDelay) {
    					neighboringBricks[i].freezeDelay = currentDelay;
    				}
    			}
    		}
    	}
    }

    /// <summary>
    /// Returns every slot to its parked, inactive, unselected state with damage marks hidden,
    /// zeroes the counters, and leaves the teleporter list empty.
    /// </summary>
    public static void ResetPool() {
    	if (pool == null) {
    		return;
    	}
    	for (int i = 0; i < pool.Length; i++) {
    		pool[i].x = 0;
 	        pool[i].y = -20;
 	        pool[i].ttl = -1;
		    pool[i].UpdateTransform();
		    pool[i].ToggleEditorSelected(false);
		    pool[i].gameObject.SetActive(false);
			for(int j = 0; j < pool[i].damageSprites.Length; j++) {
				pool[i].damageSprites[j].enabled = false;
			}
    	}
    	activeCount = 0;
		for (int j = 0; j < activeKeys.Length; j++) {
			activeKeys[j] = 0;
		}
		BuildTeleporterArray();
    }

	void OnEnable() {
    }

    void OnDisable() {
    }
    
    /// <summary>
    /// During play, active bricks without a timer get a ttl of distance-from-origin/15 plus up to
    /// 0.05 s, so they pop outward in a wave. A brick at (3,4) goes after about 0.33 s. Outside
    /// play they end at once.
    /// </summary>
    public static void BurstAllBricks() {
		for (int i = 0; i < pool.Length; i++) {
			if(pool[i].gameObject.activeSelf && pool[i].ttl < 0) {
				if (Main.gameRunning) {
					pool[i].ttl = (pool[i].transform.position.magnitude / 15f) + UnityEngine.Random.Range(0f, 0.05f);
				} else {
					pool[i].EndBrick();
				}
			}
		}
    }

	/// <summary>
	/// During play, matching locks are staggered: the first fuses after 0.5 s and each next one
	/// 0.04 s later, with pitchbend 0, 0.15, 0.3 and so on, so the unlock sounds rise. Order
	/// follows the pool.
	/// </summary>
	private static void DestroyLocks(int indexToDestroy) {
		float fuseTime = 0.5f;
		float pitchbend = 0;
		for (int i = 0; i < pool.Length; i++) {
			if(pool[i].gameObject.activeSelf && pool[i].lockIndex == indexToDestroy) {
				if (Main.gameRunning) {
					pool[i].ttl = fuseTime;
					fuseTime += 0.04f;
					pool[i].unlockPitchbend = pitchbend;
					pitchbend += 0.15f;
				} else {
					pool[i].EndBrick();
				}
			}
		}
	}

    /// <summary>
    /// During play this scores, sets hp to 0, plays effects and sounds and dislodges any attached
    /// object, but leaves the brick active; outside play it goes straight to EndBrick.
    /// </summary>
    public void DestroyBrick() {
    	if (Main.gameRunning) {
    		Main.ModifyScore(pointValue);
    		hp = 0;
			if (unlockPitchbend >= 0) {
				AudioManager.SetNextPitchbend(unlockPitchbend);
				AudioManager.Play(unlockSounds);
			}
			if (isExplosive) {
				// Uses the first idle explosion in the pool; if none is idle, no explosion is
				// started.
				for (int i = 0; i < Explosion.firePool.Length; i++) {
					if (!Explosion.firePool[i].gameObject.activeSelf) {
						Explosion.firePool[i].StartExplosion(gameObject.transform, 40);
						break;
					}
				}
			}
    		ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.star, gameObject.transform, 10, gameObject.transform.localScale.x / 1.6f, gameObject.transform.localScale.x / 1.6f);
    		ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.smoke, gameObject.transform, 30, gameObject.transform.localScale.x / 1.6f, gameObject.transform.localScale.x / 1.6f);
    		if (activeNain != null) {
    			activeNain.SmackedByObject("fall");
    			// Checked again so the reference is only cleared through when it is still set
    			// after SmackedByObject returns.
    			if (activeNain != null) {
	    			activeNain.activeBrick = null;
	    		}
    			activeNain = null;
    		}
    	} else {
    		EndBrick();
    	}
    }
    
    /// <summary>
    /// Updates the counters before deactivating. A brick with a keyIndex that takes its key count
    /// to zero schedules that key's locks.
    /// </summary>
    public void EndBrick() {
		if (mustClear) {
			activeCount--;
		}
		if (keyIndex != -1 && activeKeys != null){
			activeKeys[keyIndex]--;
			if (activeKeys[keyIndex] <= 0) {
				DestroyLocks(keyIndex);
			}
		}
		gameObject.SetActive(false);
		// A teleporter leaving play rebuilds the list so no ball is sent to it.
		if (isTeleporter) {
			BuildTeleporterArray();
		}
    }

    public void ToggleEditorSelected() {
    	ToggleEditorSelected(!editorSelected);
    }
	
	public void ToggleEditorSelected(bool newState) {
		// Does nothing unless the brick is marked selectable and has a selection renderer;
		// SetFromJson clears selectability.
		if (!editorIsSelectable) {
			return;
		}
		if (selectedSprite == null) {
			return;
		}
		if (newState) {
			selectedSprite.enabled = true;
		} else {
			selectedSprite.enabled = false;
		}
		editorSelected = newState;
	}

	/// <summary>
	/// Unity calls this when the mouse button is released over the brick's collider.
	/// </summary>
	private void OnMouseUp() {
    	editorClicked = false;
	}
    
    void BrickShakeUpdate() {
		// Each layer sits at a fresh random point within the amplitude every frame, scaled by
		// timeScale so nothing shakes while paused. Example: damage sets amplitude 0.25, and 0.82
		// per frame takes it under 0.001 in about 28 frames at timeScale 1.
		if (brickShakeAmplitude > 0.001) {
	 		innerSprite.transform.position = gameObject.transform.position + innerShapeDefaultPosition + UnityEngine.Random.insideUnitSphere * brickShakeAmplitude * Time.timeScale;
	 		middleSprite.transform.position = gameObject.transform.position + middleShapeDefaultPosition + UnityEngine.Random.insideUnitSphere * brickShakeAmplitude * Time.timeScale;
	 		borderSprite.transform.position = gameObject.transform.position + borderShapeDefaultPosition + UnityEngine.Random.insideUnitSphere * brickShakeAmplitude * Time.timeScale;
	 		for(int i = 0; i < damageSprites.Length; i++) {
	 			damageSprites[i].transform.position = gameObject.transform.position + damageShapeDefaultPosition + UnityEngine.Random.insideUnitSphere * brickShakeAmplitude * Time.timeScale;
	 		}
	 		brickShakeDuration -= Time.deltaTime * brickShakeDecay * Time.timeScale;
	 		// Amplitude only decays once the duration falls below 1. For small amplitudes below
	 		// normal speed the decay is also scaled by timeScale, so slow motion makes the shake
	 		// fade faster.
	 		if (brickShakeDuration < 1) {
	 			if (brickShakeAmplitude > 1) {
	 				brickShakeAmplitude *= 0.82f;
	 			} else if (Time.timeScale <= 1) {
		 			brickShakeAmplitude *= 0.82f * Time.timeScale;
	 			} else {
		 			brickShakeAmplitude *= 0.82f;
	 			}
	 		}
		} else {
			// When the shake ends, every layer snaps back to its rest position.
			brickShakeDuration = 0;
			brickShakeAmplitude = 0;
	 		innerSprite.transform.position = gameObject.transform.position + innerShapeDefaultPosition;
	 		middleSprite.transform.position = gameObject.transform.position + middleShapeDefaultPosition;
	 		borderSprite.transform.position = gameObject.transform.position + borderShapeDefaultPosition;
	 		for(int i = 0; i < damageSprites.Length; i++) {
	 			damageSprites[i].transform.position = gameObject.transform.position + damageShapeDefaultPosition;
	 		}
		}
    }
    
    public void TakeHit(int damageTaken) {
    	TakeHit(damageTaken, null);
    }

    /// <summary>
    /// A damage of -1 always reduces hp to 0 and gets past the 0.1 s hit cooldown.
    /// </summary>
    public void TakeHit(int damageTaken, Ball hitByBall) {
		if (ttHit > 0 && damageTaken != -1) {
			return;
		}
		ttHit = 0.1f;
		// Frozen bricks play the freeze sound; a ball passing through a teleporter with recharge
		// or stall left plays nothing. Pitch varies by ±0.125.
		if (isFrozen) {
			AudioManager.SetNextPitchbend((UnityEngine.Random.value - 0.5f) * 0.25f);
			AudioManager.Play(freezeSounds, gameObject);
		} else if (isTeleporter && hitByBall != null && (hitByBall.teleportRecharge > 0 || hitByBall.teleportStall > 0))  {
			//Don't play a hit when passing through a teleporter
		} else {
			AudioManager.SetNextPitchbend((UnityEngine.Random.value - 0.5f) * 0.25f);
			AudioManager.Play(hitSounds, gameObject);
		}
		// An hp of exactly -1 marks a brick that only shakes. Other bricks lose damageTaken, clamp
		// at 0, and if they survive show a damage effect.
		if(damageTaken == -1) {
			hp = 0;
		} else if (hp != -1){
			hp = hp - damageTaken;
			if (hp <= 0) {
				hp = 0;
			} else {
				ApplyDamageEffect();
			}
		} else {
			IndestructibleBrickHit();
		}
		if (activeNain != null) {
			activeNain.SmackedByObject("fall");
			activeNain = null;
			nainDelay = 2;
		}
		// Needs at least two teleporters and a ball with no recharge left. If the random pick
		// lands on this brick it moves to the next entry, wrapping round, so the ball never lands
		// back here. With three teleporters and this one at index 2, a roll of 2 gives 0.
		if (isTeleporter && teleporters.Length >= 2 && hitByBall != null && hitByBall.teleportRecharge <= 0) {
			//This was the one "sure" way I found to avoid always jumping the ball to the same teleporter.
			//I want more randomness when it comes to which one the ball jumps to.
			int teleporterToHit = UnityEngine.Random.Range(0, teleporters.Length);
			if (teleporters[teleporterToHit] == this) {
				teleporterToHit++;
				if (teleporterToHit >= teleporters.Length) {
					teleporterToHit = 0;
				}
			}
			hitByBall.Teleport(teleporters[teleporterToHit]);
		}
    }

	/// <summary>
	/// Same shake as damage, but with a fixed 60 particles and no crack sprite.
	/// </summary>
	public void EditorBrickClicked() {
		brickShakeAmplitude = 0.25f;
		brickShakeDuration = 1;
		damageParticles.Emit(60);
	}

	private void IndestructibleBrickHit() {
		brickShakeAmplitude = 0.1f;
		brickShakeDuration = 0.5f;
	}

	/// <summary>
	/// Particle count scales with the screenshake setting, so 0.5 emits 30. Persistent particles
	/// start only above 0.5.
	/// </summary>
	private void ApplyDamageEffect() {
		brickShakeAmplitude = 0.25f;
		brickShakeDuration = 1;
		damageParticles.Emit((int)(60 * Settings.screenshake));
		if(Settings.screenshake > 0.5f){
			damageParticlesPersistent.Play();
		}
		// Up to ten random tries to reveal a hidden crack sprite, so when most are showing a hit
		// may reveal none.
		for(int i = 0; i < 10; i++){
			int randomDamageOn = UnityEngine.Random.Range(0, damageSprites.Length);
			if (!damageSprites[randomDamageOn].enabled){
				damageSprites[randomDamageOn].enabled = true;
				break;
			}
		}
	}

	/// <summary>
	/// Call after editing x, y, scaleX or scaleY directly; it pushes them to the transform, the
	/// sprites and the bounds.
	/// </summary>
	public void UpdateTransform() {
		SetPosition(x, y);
		SetScale(scaleX, scaleY);
	}

	public void SetColors() {
		SetColors(innerColor, middleColor, borderColor);
	}
	/// <summary>
	/// ToHtmlStringRGB drops alpha, so the layers come out with whatever alpha ParseHTMLColor gives
	/// a six-digit colour.
	/// </summary>
	public void SetColors(Color32 newInnerColor, Color32 newMiddleColor, Color32 newBorderColor) {
		SetColors("#" + ColorUtility.ToHtmlStringRGB(newInnerColor), "#" + ColorUtility.ToHtmlStringRGB(newMiddleColor), "#" + ColorUtility.ToHtmlStringRGB(newBorderColor));
	}
	public void SetColors(string newInnerColor, string newMiddleColor, string newBorderColor) {
		// Substring needs non-empty strings, so an empty colour string throws here.
		if (newInnerColor.Substring(0, 1) != "#") {
			newInnerColor = "#" + newInnerColor;
		}
		if (newMiddleColor.Substring(0, 1) != "#") {
			newMiddleColor = "#" + newMiddleColor;
		}
		if (newBorderColor.Substring(0, 1) != "#") {
			newBorderColor = "#" + newBorderColor;
		}
		innerColor = newInnerColor;
		middleColor = newMiddleColor;
		borderColor = newBorderColor;
		innerColorInstance = Utility.ParseHTMLColor(newInnerColor);
		middleColorInstance = Utility.ParseHTMLColor(newMiddleColor);
		borderColorInstance = Utility.ParseHTMLColor(newBorderColor);
		// Damage particles take the inner colour; SetPosition applies it to them, so SetColors
		// must run before SetPosition.
		shatterColorInstance = Utility.ParseHTMLColor(newInnerColor);
		if (overrideBorderColors) {
			borderColorInstance = Color.white;
		}
		if (overrideMiddleColors) {
			middleColorInstance = Color.white;
		}
		innerSprite.color = innerColorInstance;
		middleSprite.color = middleColorInstance;
		borderSprite.color = borderColorInstance;
		SetColorCycles();
	}
	private void SetColorCycles() {
		// When all three cycle strings are empty the existing arrays are left as they are;
		// SetFromJson and CloneFromTemplate clear them beforehand.
		if(innerColorCycle + middleColorCycle + borderColorCycle == "") {
			return;
		}
		innerColorsCycleArray = BuildColorCycleArray(innerColorCycle);
		middleColorsCycleArray = BuildColorCycleArray(middleColorCycle);
		borderColorsCycleArray = BuildColorCycleArray(borderColorCycle);
		innerColorsPeriodArray = BuildColorPeriodArray(innerColorsPeriod);
		middleColorsPeriodArray = BuildColorPeriodArray(middleColorsPeriod);
		borderColorsPeriodArray = BuildColorPeriodArray(borderColorsPeriod);
		// A layer keeps its cycle only when both lists parsed and their lengths match; otherwise
		// Update leaves its static colour alone.
		if (innerColorsCycleArray == null || innerColorsPeriodArray == null) {
			innerColorsCycleArray = null;
			innerColorsPeriodArray = null;
		} else if (innerColorsCycleArray.Length != innerColorsPeriodArray.Length) {
			innerColorsCycleArray = null;
			innerColorsPeriodArray = null;
		}
		if (middleColorsCycleArray == null || middleColorsPeriodArray == null) {
			middleColorsCycleArray = null;
			middleColorsPeriodArray = null;
		} else if (middleColorsCycleArray.Length != middleColorsPeriodArray.Length) {
			middleColorsCycleArray = null;
			middleColorsPeriodArray = null;
		}
		if (borderColorsCycleArray == null || borderColorsPeriodArray == null) {
			borderColorsCycleArray = null;
			borderColorsPeriodArray = null;
		} else if (borderColorsCycleArray.Length != borderColorsPeriodArray.Length) {
			borderColorsCycleArray = null;
			borderColorsPeriodArray = null;
		}
	}
	/// <summary>
	/// Example: "0,1.5,3" gives {0, 1.5, 3}. Invariant culture makes "." the decimal point in any
	/// locale. An empty string gives null, and a malformed number makes float.Parse throw.
	/// </summary>
	private float[] BuildColorPeriodArray(string incomingPeriodString) {
		if (incomingPeriodString == "") {
			return null;
		}
		float[] returnPeriodList;
		string[] periodStrings = incomingPeriodString.Split(',');
		returnPeriodList = new float[periodStrings.Length];
		for(int i = 0; i < periodStrings.Length; i++) {
			returnPeriodList[i] = float.Parse(periodStrings[i], CultureInfo.InvariantCulture);
		}
		return returnPeriodList;
	}
	/// <summary>
	/// Splits on commas and parses each entry as an HTML colour; an empty string gives null.
	/// </summary>
	private Color32[] BuildColorCycleArray(string incomingColorString) {
		if (incomingColorString == "") {
			return null;
		}
		Color32[] returnColorCycle;
		string[] colorStrings = incomingColorString.Split(',');
		returnColorCycle = new Color32[colorStrings.Length];
		for(int i = 0; i < colorStrings.Length; i++) {
			returnColorCycle[i] = Utility.ParseHTMLColor(colorStrings[i]);
		}
		return returnColorCycle;
	}
	
    void SetMaterials(string newInnerMaterial, string newMiddleMaterial, string newBorderMaterial) {
		innerSpriteID = newInnerMaterial;
    	middleSpriteID = newMiddleMaterial;
    	borderSpriteID = newBorderMaterial;

    	//Dependencies don't always load in the stated order, break out if we need this later to reassign
    	if (brickSprites == null) {
    		return;
    	}
		// Default sprites when no named material matches.
		innerSprite.sprite = brickSprites[1];
		middleSprite.sprite = brickSprites[0];
		borderSprite.sprite = brickSprites[0];
		string spriteSuffix;

		// The aspect ratio picks the sprite family. A 2 by 1 brick has a ratio of 2, at least
		// 0.75, so it looks for "brickMaterialFixedWide_" plus its ID; ratios of 0.333 or less use
		// "FixedTall", and anything in between uses no suffix.
		if (scaleX / scaleY >= 0.75f){
			spriteSuffix = "FixedWide";
		} else if (scaleX / scaleY <= 0.333f){
			spriteSuffix = "FixedTall";
		} else {
			spriteSuffix = "";
		}
		for(int i = 0; i < brickSprites.Length; i++) {
			if ("brickMaterial" + spriteSuffix + "_" + innerSpriteID == brickSprites[i].name) {
				innerSprite.sprite = brickSprites[i];
			}
			if ("brickMaterial" + spriteSuffix + "_" + middleSpriteID == brickSprites[i].name) {
				middleSprite.sprite = brickSprites[i];
			}
			if ("brickMaterial" + spriteSuffix + "_" + borderSpriteID == brickSprites[i].name) {
				borderSprite.sprite = brickSprites[i];
			}
		}
		if (innerSprite.sprite.border.magnitude > 0) {
			innerSprite.drawMode = SpriteDrawMode.Sliced; 
		} else {
			innerSprite.drawMode = SpriteDrawMode.Sliced; 
		}
		if (middleSprite.sprite.border.magnitude > 0) {
			middleSprite.drawMode = SpriteDrawMode.Sliced; 
		} else {
			middleSprite.drawMode = SpriteDrawMode.Sliced; 
		}
		if (borderSprite.sprite.border.magnitude > 0) {
			borderSprite.drawMode = SpriteDrawMode.Sliced; 
		} else {
			borderSprite.drawMode = SpriteDrawMode.Sliced; 
		}

		// Drawn height is half of scaleY, matching the y extent of scaleY/4 that SetScale gives
		// the bounds.
		edgeFlashSprite.size = new Vector2(scaleX, 0.5f * scaleY);
		centerFlashSprite.size = new Vector2(scaleX, 0.5f * scaleY);
		freezeOverlaySprite.size = new Vector2(scaleX, 0.5f * scaleY);
		innerSprite.size = new Vector2(scaleX, 0.5f * scaleY);
		middleSprite.size = new Vector2(scaleX, 0.5f * scaleY);
		borderSprite.size = new Vector2(scaleX, 0.5f * scaleY);
		selectedSprite.size = new Vector2(scaleX, 0.5f * scaleY);
		if (innerFlipX == -1) {
			innerSprite.flipX = true;
		} else if (innerFlipX == 1) {
			innerSprite.flipX = false;
		} else if (UnityEngine.Random.value < 0.5f) {
			innerSprite.flipX = true;
		} else {
			innerSprite.flipX = false;
		}
		if (innerFlipY == -1) {
			innerSprite.flipY = true;
		} else if (innerFlipY == 1) {
			innerSprite.flipY = false;
		} else if (UnityEngine.Random.value < 0.5f) {
			innerSprite.flipY = true;
		} else {
			innerSprite.flipY = false;
		}

    	//Damage sprites
    	damageSpriteID = new int[damageSprites.Length];
    	// Each damage renderer gets a random crack and random flips, so repeated hits look
    	// different.
    	for (int i = 0; i < damageSprites.Length; i++) {
			damageSprites[i].transform.position = new Vector3(0, 0, 0);
			damageSprites[i].size = new Vector2(scaleX, scaleY * 0.5f);
			damageSprites[i].transform.Rotate (0, 0, 0);
			damageSpriteID[i] = UnityEngine.Random.Range(0, damageSpriteCount);
		}
		for(int i = 0; i < brickSprites.Length; i++) {
			for(int j = 0; j < damageSprites.Length; j++) {
				if ("damage_" + damageSpriteID[j] == brickSprites[i].name) {
					damageSprites[j].sprite = brickSprites[i];
					if (UnityEngine.Random.value < 0.5f) {
						damageSprites[j].flipX = true;
					} else {
						damageSprites[j].flipX = false;
					}
					if (UnityEngine.Random.value < 0.5f) {
						damageSprites[j].flipY = true;
					} else {
						damageSprites[j].flipY = false;
					}
				}
			}
			innerShapeDefaultPosition = Vector3.zero;
			middleShapeDefaultPosition = Vector3.zero;
			borderShapeDefaultPosition = Vector3.zero;
			damageShapeDefaultPosition = Vector3.zero;
		}
    }
    
    /// <summary>
    /// Resolves the sound-name strings into clips; CloneFromTemplate calls it after copying the
    /// strings.
    /// </summary>
    void SetSounds() {
		hitSounds = AudioManager.GetClipsFromNames(hitSoundString);
		freezeSounds = AudioManager.GetClipsFromNames(freezeSoundString);
		unlockSounds = AudioManager.GetClipsFromNames(unlockSoundString);
    }
    
    /// <summary>
    /// Resets every field to defaults and finds the child renderers by name. It then overlays the
    /// JSON; if brickName matches a template it copies the template and overlays the JSON again, so
    /// explicit JSON values beat the template. Finally it applies offsets, materials, colours,
    /// transform, sorting and bounds. An empty string only resets.
    /// </summary>
    public void SetFromJson(string incomingJson) {
    	brickName = "";
		hp = 1;
		isExplosive = false;
		isTeleporter = false;
		isEthereal = false;
		shouldFlash = false;
		innerOffset = Vector3.zero;
		middleOffset = Vector3.zero; 
		borderOffset = Vector3.zero;
		overrideEditorColors = false;
		overrideBorderColors = false;
		overrideMiddleColors = false;
		activeNain = null;
		nainDelay = 1;
		pointValue = 100;
		powerupOdds = 0.1f;
		innerColorInstance = new Color(255, 0, 0);
		middleColorInstance = new Color(255, 128, 0);
		borderColorInstance = new Color(128, 0, 225);
		innerColor = "#F003";
		middleColor = "#F903";
		borderColor = "#90F3";
		innerColorCycle = "";
		innerColorsPeriod = "";
		middleColorCycle = "";
		middleColorsPeriod = "";
		borderColorCycle = "";
		borderColorsPeriod = "";
		innerColorsCycleArray = null;
		innerColorsPeriodArray = null;
		middleColorsCycleArray = null;
		middleColorsPeriodArray = null;
		borderColorsCycleArray = null;
		borderColorsPeriodArray = null;
		innerSpriteID = "0";
		middleSpriteID = "0";
		borderSpriteID = "0";
		brickShakeAmplitude = 0f;
		brickShakeDecay = 0.84f;
		brickShakeDuration = 0f;
		editorSelected = false;
		editorIsSelectable = false;
		scaleX = 1;
		scaleY = 1;
		x = -100;
		y = -100;
		isFrozen = false;
    	mustClear = true;
    	keyIndex = -1;
    	lockIndex = -1;
    	freezeDelay = -1;
    	ttl = -1;
    	ttHit = -1;
		unlockPitchbend = -1;
    	//Get all child sprite renderers, cast them into their proper channel;
    	short numDamageSprites = 0;
		// First pass assigns the named layers and counts the damage children.
		foreach (Transform child in transform) {
			switch(child.name){
				case "edgeFlash" : 
					edgeFlashSprite = child.gameObject.GetComponent<SpriteRenderer>();
				break;
				case "centerFlash" : 
					centerFlashSprite = child.gameObject.GetComponent<SpriteRenderer>();
				break;
				case "freezeOverlay" : 
					freezeOverlaySprite = child.gameObject.GetComponent<SpriteRenderer>();
				break;
				case "innerBlock" : 
					innerSprite = child.gameObject.GetComponent<SpriteRenderer>();
				break;
				case "middleBlock" : 
					middleSprite = child.gameObject.GetComponent<SpriteRenderer>();
				break;
				case "borderBlock" : 
					borderSprite = child.gameObject.GetComponent<SpriteRenderer>();
				break;
				case "selectedSprite" : 
					selectedSprite = child.gameObject.GetComponent<SpriteRenderer>();
					selectedSprite.enabled = false;
				break;
				case "damageBlock" : 
					numDamageSprites++;
				break;
			}
		}
		// The array is allocated only when empty, so an array already assigned in the prefab is
		// kept; it must hold every damage child the second pass fills.
		if (damageSprites.Length == 0) {
			damageSprites = new SpriteRenderer[numDamageSprites];
		}
		int count = 0;
		foreach (Transform child in transform) {
			if (child.name == "damageBlock") {
	 			damageSprites[count] = child.gameObject.GetComponent<SpriteRenderer>();
	 			damageSprites[count].enabled = false;
				count++;
			}
		}
    	// This first overwrite exists to read brickName for the template lookup.
    	JsonUtility.FromJsonOverwrite(incomingJson, this);
    	if (templates != null) {
	    	for(int i = 0; i < templates.Length; i++) {
	    		if (brickName == templates[i].brickName) {
	    			CloneFromTemplate(templates[i]);
	    			break;
	    		}
	    	}
	    }
    	// Example: template hp 3 with JSON hp 1 gives hp 1, because this overwrite follows the
    	// clone.
    	JsonUtility.FromJsonOverwrite(incomingJson, this);
    	// The motion fields from JSON become per-frame scroll offsets.
    	innerOffset.x = innerMotionX;
    	innerOffset.y = innerMotionY;
    	middleOffset.x = middleMotionX;
    	middleOffset.y = middleMotionY;
    	borderOffset.x = borderMotionX;
    	borderOffset.y = borderMotionY;
    	// Materials come before colours and position because SetPosition tints the particles with
    	// the colour that SetColors computes.
    	SetMaterials(innerSpriteID, middleSpriteID, borderSpriteID);
    	SetColors(innerColor, middleColor, borderColor);
		SetPosition(x, y);
		SetScale(scaleX, scaleY);
		// Resets sort settings; SetSpriteMasks assigns the per-brick order afterwards.
		foreach (Renderer rendererInChildren in GetComponentsInChildren<Renderer>()) {
			rendererInChildren.sortingLayerName = "sortBrick";
			rendererInChildren.sortingOrder = 0;
		}
		foreach (Renderer rendererInScript in GetComponents<Renderer>()) {
			rendererInScript.sortingLayerName = "sortBrick";
			rendererInScript.sortingOrder = 0;
		}

		SetBoundsExtents();
    }

    /// <summary>
    /// Sets extents to the union of the three layers' rendered bounds; the centre is left
    /// unchanged.
    /// </summary>
    public void SetBoundsExtents() {
		Bounds combinedBounds = innerSprite.bounds;
		combinedBounds.Encapsulate(middleSprite.bounds);
		combinedBounds.Encapsulate(borderSprite.bounds);
		workingBounds.extents = combinedBounds.extents;
		SetCornerPoints();
    }

    /// <summary>
    /// Moves the brick in x and y only, keeping z. The particle systems are re-parented and moved
    /// along with it, and burst particles are stopped and cleared so old ones don't appear at the
    /// new spot.
    /// </summary>
    public void SetPosition(float newX, float newY) {
		x = newX;
		y = newY;
		transform.position = Utility.SetVectorXY(gameObject.transform.position, x, y);
		if (damageParticles != null) {
			damageParticles.Stop();
			damageParticles.Clear();
			damageParticles.transform.parent = gameObject.transform;
			damageParticles.transform.position = Utility.SetVectorXY(damageParticles.transform.position, x, y);
		}
		if (damageParticlesPersistent != null) {
			damageParticlesPersistent.transform.parent = gameObject.transform;
			damageParticlesPersistent.transform.position = Utility.SetVectorXY(damageParticlesPersistent.transform.position, x, y);
			// Tints both particle systems with the current shatter colour.
			damageParticles.GetComponent<Renderer>().material.color = shatterColorInstance;
			damageParticlesPersistent.GetComponent<Renderer>().material.color = shatterColorInstance;
		}
		workingBounds.center = gameObject.transform.position;
		SetCornerPoints();
		// Also hides every overlay, including the freeze overlay, which is why CloneFromTemplate
		// turns it back on afterwards.
		flashTime = 10f + newX - newY;
		edgeFlashSprite.enabled = false;
		centerFlashSprite.enabled = false;
		freezeOverlaySprite.enabled = false;
    }

    private void SetCornerPoints() {
		// A serialized empty array is replaced by four zero points before filling.
		if (cornerPoints.Length == 0) {
			cornerPoints = new Vector3[4];
			for (int i = 0; i < cornerPoints.Length; i++) {
				cornerPoints[i] = Vector3.zero;
			}
		}
		cornerPoints[0].x = workingBounds.min.x;
		cornerPoints[0].y = workingBounds.min.y;
		cornerPoints[1].x = workingBounds.min.x;
		cornerPoints[1].y = workingBounds.max.y;
		cornerPoints[2].x = workingBounds.max.x;
		cornerPoints[2].y = workingBounds.min.y;
		cornerPoints[3].x = workingBounds.max.x;
		cornerPoints[3].y = workingBounds.max.y;
    }

	/// <summary>
	/// Sprites get width scaleX and height scaleY/2, and bounds extents are half of that size.
	/// Example: scale 2 by 1 gives sprites 2 by 0.5 and extents (1, 0.25, 1). Sprites are only
	/// resized once SetFromJson has found the renderers.
	/// </summary>
	public void SetScale(float newX, float newY) {
		scaleX = newX;
		scaleY = newY;
		if (innerSprite != null) {
			Utility.workingVector2.Set(scaleX, scaleY * 0.5f);
			edgeFlashSprite.size = Utility.workingVector2;
			centerFlashSprite.size = Utility.workingVector2;
			freezeOverlaySprite.size = Utility.workingVector2;
			innerSprite.size = Utility.workingVector2;
			middleSprite.size = Utility.workingVector2;
			borderSprite.size = Utility.workingVector2;
			selectedSprite.size = Utility.workingVector2;
	    	for (int i = 0; i < damageSprites.Length; i++) {
				damageSprites[i].transform.position.Set(0,0,0);
				damageSprites[i].size = Utility.workingVector2;
				damageSprites[i].transform.Rotate (0, 0, 0);
			}
		}
	    workingBounds.center = gameObject.transform.position;
	    workingBounds.extents = new Vector3(newX/2, newY/4, 1);
		SetCornerPoints();
	}
	
	/// <summary>
	/// Copies visual and gameplay state, position, timers and frozen state included, then
	/// re-applies sounds, materials, colours, transform and bounds. MirrorHorizontal uses it with a
	/// pool brick and negates x afterwards.
	/// </summary>
	public void CloneFromTemplate(Brick incomingBrick) {
		//reset our local timed attributes
		edgeFlashSprite.transform.localPosition = Vector3.zero;
		centerFlashSprite.transform.localPosition = Vector3.zero;
		freezeOverlaySprite.transform.localPosition = Vector3.zero;
		innerSprite.transform.localPosition = Vector3.zero;
		middleSprite.transform.localPosition = Vector3.zero;
		borderSprite.transform.localPosition = Vector3.zero;
		edgeFlashSprite.size.Set(scaleX, scaleY * 0.5f);
		centerFlashSprite.size.Set(scaleX, scaleY * 0.5f);
		freezeOverlaySprite.size.Set(scaleX, scaleY * 0.5f);
		innerSprite.size.Set(scaleX, scaleY * 0.5f);
		middleSprite.size.Set(scaleX, scaleY * 0.5f);
		borderSprite.size.Set(scaleX, scaleY * 0.5f);
		selectedSprite.size.Set(scaleX, scaleY * 0.5f);
		innerColorsCycleArray =  null;
		innerColorsPeriodArray =  null;
		middleColorsCycleArray =  null;
		middleColorsPeriodArray =  null;
		borderColorsCycleArray =  null;
		borderColorsPeriodArray =  null;
		for(int i = 0; i < damageSprites.Length; i++) {
			damageSprites[i].transform.position.Set(0,0,0);
			damageSprites[i].size.Set(scaleX, scaleY * 0.5f);
			damageSprites[i].transform.Rotate (0, 0, 0);
		}

		//assign our non-timing atts
		innerSpriteID = incomingBrick.innerSpriteID;
		middleSpriteID = incomingBrick.middleSpriteID;
		borderSpriteID = incomingBrick.borderSpriteID;
		innerColor = incomingBrick.innerColor;
		middleColor = incomingBrick.middleColor;
		borderColor = incomingBrick.borderColor;
		innerColorCycle = incomingBrick.innerColorCycle;
		innerColorsPeriod = incomingBrick.innerColorsPeriod;
		middleColorCycle = incomingBrick.middleColorCycle;
		middleColorsPeriod = incomingBrick.middleColorsPeriod;
		borderColorCycle = incomingBrick.borderColorCycle;
		borderColorsPeriod = incomingBrick.borderColorsPeriod;
		x = incomingBrick.x;
		y = incomingBrick.y;
		scaleX = incomingBrick.scaleX;
		scaleY = incomingBrick.scaleY;
		hp = incomingBrick.hp;
		pointValue = incomingBrick.pointValue;
		isExplosive = incomingBrick.isExplosive;
		isTeleporter = incomingBrick.isTeleporter;
		isEthereal = incomingBrick.isEthereal;
		shouldFlash = incomingBrick.shouldFlash;
		innerOffset = incomingBrick.innerOffset;
		middleOffset = incomingBrick.middleOffset; 
		borderOffset = incomingBrick.borderOffset;
		overrideEditorColors = incomingBrick.overrideEditorColors;
		overrideBorderColors = incomingBrick.overrideBorderColors;
		overrideMiddleColors = incomingBrick.overrideMiddleColors;
		powerupOdds = incomingBrick.powerupOdds;
		brickName = incomingBrick.brickName;
		brickShakeAmplitude = incomingBrick.brickShakeAmplitude;
		brickShakeDecay = incomingBrick.brickShakeDecay;
		brickShakeDuration = incomingBrick.brickShakeDuration;
		isFrozen = incomingBrick.isFrozen;
		mustClear = incomingBrick.mustClear;
		keyIndex = incomingBrick.keyIndex;
		lockIndex = incomingBrick.lockIndex;
    	ttl = incomingBrick.ttl;
    	ttHit = incomingBrick.ttHit;
    	freezeDelay = incomingBrick.freezeDelay;
		hitSoundString = incomingBrick.hitSoundString;
		freezeSoundString = incomingBrick.freezeSoundString;
		unlockSoundString = incomingBrick.unlockSoundString;
		unlockPitchbend = incomingBrick.unlockPitchbend;
		innerFlipX = incomingBrick.innerFlipX;
		innerFlipY = incomingBrick.innerFlipY;
		SetSounds();
		SetMaterials(innerSpriteID, middleSpriteID, borderSpriteID);
		SetColors(innerColor, middleColor, borderColor);
		SetPosition(x, y);
		SetScale(scaleX, scaleY);
		// Restores the freeze overlay after SetPosition has hidden it.
		freezeOverlaySprite.enabled = isFrozen;

		// Extents are then taken from the rendered layers, replacing the ones SetScale just
		// computed.
		Bounds combinedBounds = innerSprite.bounds;
		combinedBounds.Encapsulate(middleSprite.bounds);
		combinedBounds.Encapsulate(borderSprite.bounds);
		workingBounds.extents = combinedBounds.extents;
		SetCornerPoints();
		foreach (Renderer rendererInChildren in GetComponentsInChildren<Renderer>()) {
			rendererInChildren.sortingLayerName = "sortBrick";
		}
	}
	
	/// <summary>
	/// Writes brickName, position and scale; colours are included only when extendedData is true.
	/// </summary>
	public string DataForEditorSave(bool extendedData) {
    	string dataString = "{";
    	dataString += JsonHelper.JsonSerialize ("brickName", brickName, "String");
    	// Invariant culture keeps "1.5" from being written as "1,5" in some locales, so it parses
    	// back through JsonUtility.
    	dataString += JsonHelper.JsonSerialize ("x", x.ToString(CultureInfo.InvariantCulture), "float");
    	dataString += JsonHelper.JsonSerialize ("y", y.ToString(CultureInfo.InvariantCulture), "float");
    	dataString += JsonHelper.JsonSerialize ("scaleX", scaleX.ToString(CultureInfo.InvariantCulture), "float");
    	dataString += JsonHelper.JsonSerialize ("scaleY", scaleY.ToString(CultureInfo.InvariantCulture), "float");
    	if (extendedData) {
	    	dataString += JsonHelper.JsonSerialize ("innerColor", innerColor, "String");
	    	dataString += JsonHelper.JsonSerialize ("middleColor", middleColor, "String");
	    	dataString += JsonHelper.JsonSerialize ("borderColor", borderColor, "String", "");
	    }
    	dataString += "}";
    	return dataString;
    }
}
