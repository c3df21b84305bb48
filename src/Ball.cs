/*
 * Runs pooled balls for a brick-breaking game: Initialize fills a static pool of inactive
 * instances, StartNewBall and ActivateBallFromGameObject bring slots to life by copying settings
 * from named templates, and ReturnBallToPool parks them again. Each live ball drives itself in
 * Update through a fixed order of steps: deferred trail work, warp-back and teleport stalls,
 * movement, ray and box tests against bricks, teleport, pending warps, speed easing, bounce
 * resolution and expiry. Brick hits never change velocity directly. EightSliceBounce adds signed
 * votes to per-ball state, and PerformAnyRepositioningFromReflection turns them into sign changes
 * on the velocity components at the end of the frame. Balls with survivalCount -1 are counted in
 * activeCount, while the others lose a survival per strike and fade out through ttl.
 */
using System;
using UnityEngine;
using TMPro;

using Random = UnityEngine.Random;

public class Ball : MonoBehaviour {
	/// <summary>
	/// Counts live balls whose survivalCount is -1. MakeLive adds one and ReturnBallToPool removes
	/// one for such balls only. Initialize subtracts one per created ball, and ResetPool and
	/// StartNewBall force the count back to 0.
	/// </summary>
	public static int activeCount = 0;
	/// <summary>
	/// Created by Initialize, where each entry's index equals its ballId. GetRandomBall scans only
	/// the first Main.ballMax entries, and ActivateBallFromGameObject raises that limit as higher
	/// slots come into use.
	/// </summary>
	public static Ball[] pool = null;
	/// <summary>
	/// Searched by ballName in ActivateBallFromGameObject; StartNewBall always clones entry 0.
	/// </summary>
	public static Ball[] templates = null;
	/// <summary>
	/// Looked up by the name "ballMaterial" in Main.allMaterials during Initialize; it stays null
	/// when no material has that name.
	/// </summary>
	private static Material mainBallMaterial = null;
	// What is the original name of this type of ball?
	public string ballName;
	// When we initialize a pool, we assign each ball an id
	private int ballId;
	// Ball parameters
	public float maxSpeed;
	/// <summary>
	/// Lower and upper limits for the velocity magnitude. SetSpeed, AccelerateInternal and
	/// PerformExpiration clamp against them, and StartNewBall scales both by Settings.gameSpeed.
	/// </summary>
	public float minSpeed;
	/// <summary>
	/// Size multiplier copied from the template. The ball's transform uses scale times
	/// Settings.ballSize, while trails use scale alone.
	/// </summary>
	public float scale;
	/// <summary>
	/// Measured in world units per second. PerformBallMovement caps the time step at 0.04 s, so on
	/// a slow frame the ball moves less than velocity times frame time.
	/// </summary>
	public Vector2 velocity = new Vector2(0f, 0f);
	/// <summary>
	/// Pending offset that Update applies once, measured from lastPosition, and then clears back to
	/// zero.
	/// </summary>
	private Vector3 warpBy = Vector3.zero;
	/// <summary>
	/// Set by Teleport and consumed by PerformTeleportationIfScheduled, which moves the ball onto
	/// this brick's position.
	/// </summary>
	private Brick teleportTarget = null;
	// What happens when we collide with too many bricks in too short a time?
	public readonly static int MAX_BRICK_COLLISION_BEFORE_RECOVERY = 30;
	/// <summary>
	/// Child renderers cached once in Initialize. ActivateRenderers shows at most the ones named
	/// "Standard" or "Brickplow".
	/// </summary>
	Renderer[] activeRenderers = null;
	// Trail particle system
	private ParticleSystem activeTrail = null;
	/// <summary>
	/// Previous trail, left to finish emitting after being stopped; at most one exists at a time.
	/// PerformExpiration waits until both this and activeTrail have no particles before counting
	/// ttl down.
	/// </summary>
	private ParticleSystem closingTrail = null;
	// Set reflection countdown impacts
	private const float cornerReboundThreshold = -1f;
	/// <summary>
	/// Signed bounce votes, x then y, summed over every brick hit this frame. A negative x vote
	/// makes velocity.x negative and a positive one makes it positive; the totals are cleared after
	/// each resolution.
	/// </summary>
	private Vector2 reflectionFactors = new Vector2(0f, 0f);
	/// <summary>
	/// Union of the bricks bounced off since reflectionCount was last 0. It is read only by the
	/// fallback that runs when reflectionCount exceeds 1000.
	/// </summary>
	private Bounds reflectionBounds = new Bounds();
	/// <summary>
	/// Incremented once per EightSliceBounce call that is not skipped; reset to 0 by each
	/// resolution and by MakeLive.
	/// </summary>
	private int reflectionCount = 0;
	private bool hasReflected = false;
	/// <summary>
	/// Ball center at the start of the current frame's move. It is the origin of the collision ray
	/// and the approach point in EightSliceBounce.
	/// </summary>
	private Vector3 lastPosition = Vector3.zero;
	/// <summary>
	/// Collision box, with half size 0.075 after SetDefaults. Update keeps its center on the
	/// transform while the ball is live.
	/// </summary>
	public Bounds workingBounds = new Bounds();
	/// <summary>
	/// Smaller box (half size 0.045) that Update recenters on workingBounds before querying bricks.
	/// </summary>
	public Bounds invincibleBounds = new Bounds();
	// How many reflections do we survive before disappearing?
	public int survivalCount;
	// Should we split off a child ball?
	public bool toBeSplit = false;
	// Perks
	public int isBrickplow = 0;
	public int ballDamage;
	/// <summary>
	/// Speed that Update eases the ball toward, closing 3% of the remaining gap per frame.
	/// </summary>
	public float targetSpeed = 0f;
	/// <summary>
	/// Perk flags are ints. In a template, -1 clears the perk and 1 sets it; any other value leaves
	/// the ball's flag as it was when CloneFromTemplate runs.
	/// </summary>
	public int isExplosive = 0;
	public int isFrozen = 0;
	public int isShock = 0;
	/// <summary>
	/// Set by RegisterBrickCollision when isExplosive is 1, and cleared by SetBallSpeeds.
	/// </summary>
	public bool explodeNow = false;
	// We'll want to change the light color/intensity when we activate/deactivate perks
	public string ballLightColor;
	public float ballLightI;
	/// <summary>
	/// Holds -1 while live and a positive value while fading out after EndBall. When it reaches
	/// exactly 0, PerformExpiration returns the ball to the pool on that frame.
	/// </summary>
	public float ttl;
	/// <summary>
	/// Set by MakeLive and by the deferred trail reset, cleared by ReturnBallToPool. GetRandomBall
	/// and ResetAllBrickCollisionCounts consider only live balls.
	/// </summary>
	public bool isLive = false;
	// Temporary trail
	public string trailName;
	private string activeTrailName;
	/// <summary>
	/// Set by MakeLive. The next Update rebuilds the trail and returns before moving the ball.
	/// </summary>
	private bool resetTrailOnUpdate = false;
	/// <summary>
	/// ResetBallTrail creates the trail stopped and sets this flag, so the trail starts on the
	/// following Update, after it has been parented and positioned.
	/// </summary>
	private bool playTrailOnUpdate = false;
	// Sticky paddle
	public bool isStuck = false;
	/// <summary>
	/// Horizontal offset for a stuck ball. BallHasStruckSomething sets it to the source's x minus
	/// the ball's x; StartNewBall sets it from the difficulty level.
	/// </summary>
	public float stuckXOffset = 0f;
	/// <summary>
	/// Holds eight slots. Update clears each entry once that brick's box stops overlapping
	/// workingBounds.
	/// </summary>
	private Brick[] collidingWithBricks = null;
	/// <summary>
	/// Seconds of recharge, counted down each frame. While positive it tints the ball toward
	/// ballWarpRechargeColor and emits occasional warp particles.
	/// </summary>
	public float teleportRecharge = 0f;
	/// <summary>
	/// While positive, Update returns right after counting it down, so the ball neither moves nor
	/// collides, and EightSliceBounce ignores bounces.
	/// </summary>
	public float teleportStall = 0f;
	/// <summary>
	/// Copied into teleportRecharge by Teleport; reset to 1 by SetDefaults and ReturnBallToPool.
	/// </summary>
	public float teleportRecovery;
	// Wiggle counter
	public float wiggleFactor = 0f;
	/// <summary>
	/// Template value. When above 0 it pins wiggleFactor to ballWiggle + 10 every frame, giving
	/// random turns of up to ballWiggle degrees.
	/// </summary>
	public float ballWiggle = 0f;
	/// <summary>
	/// Set when a ball is caught bouncing on the same bricks, and handled at the start of the next
	/// Update.
	/// </summary>
	private bool warpBackToPaddle = false;
	private readonly static Color ballWarpRechargeColor = new Color(0f, 1f, 1f);
	public bool followMouse = false;

	/// <summary>
	/// Per-frame rotation steps in degrees. PerformBallMovement applies them before recomputing
	/// them, so each frame uses the previous frame's step.
	/// </summary>
	private float xRotation = 0.0f;
	private float yRotation = 0.0f;
	private float zRotation = 0.0f;

	/// <summary>
	/// One hit counter per entry in Brick.pool, indexed by the brick's poolIndex.
	/// </summary>
	private int[] brickCollisionCount = null;

	/// <summary>
	/// Rebuilds the pool. It destroys every object tagged "Ball", instantiates newSize copies of
	/// the "Ball" prefab, applies defaults and the shared material, and leaves every copy inactive
	/// below the play area. Brick.pool must already exist, because each ball sizes its hit counters
	/// from Brick.pool.Length; a rebuilt brick pool of another size needs this to run again.
	/// </summary>
	public static void Initialize(int newSize) {
		GameObject[] allBalls = GameObject.FindGameObjectsWithTag("Ball");
		foreach(GameObject someBall in allBalls) {
			UnityEngine.Object.Destroy(someBall);
		}
		Ball source = PrefabManager.GetPrefab<Ball>("Ball");
		Ball[] initializedPool = new Ball[newSize];
		mainBallMaterial = null;
		foreach(Material someMaterial in Main.allMaterials) {
			if(someMaterial.name == "ballMaterial") {
				mainBallMaterial = someMaterial;
				break;
			}
		}
		for(int i = 0; i < newSize; i++) {
			initializedPool[i] = Instantiate(source, new Vector3(0f, -20f, 0f), Quaternion.identity);
			initializedPool[i].workingBounds.center = initializedPool[i].transform.position;
			initializedPool[i].ballId = i;
			initializedPool[i].activeRenderers = initializedPool[i].GetComponentsInChildren<Renderer>();
			Vector3 bottomPosition = initializedPool[i].gameObject.transform.position;
			// Parks the new ball at the recovery zone height, keeping its x and z.
			bottomPosition.y = Main.bottomGameboundRecoveryZone;
			initializedPool[i].gameObject.transform.SetPositionAndRotation(bottomPosition, initializedPool[i].gameObject.transform.rotation);
			initializedPool[i].SetDefaults();
			// Each created ball subtracts one here; StartNewBall later sets activeCount back to 0
			// before the first ball goes live.
			activeCount--;
			initializedPool[i].gameObject.SetActive(false);
			initializedPool[i].collidingWithBricks = new Brick[8];
			initializedPool[i].brickCollisionCount = new int[Brick.pool.Length];
			initializedPool[i].ResetBrickCollisionCount();
			foreach(Renderer childRenderer in initializedPool[i].activeRenderers) {
				childRenderer.material = mainBallMaterial;
			}
		}
		pool = initializedPool;
	}

	/// <summary>
	/// Reapplies scale times Settings.ballSize to every pooled ball; for example, scale 1.5 with
	/// ballSize 0.8 gives 1.2 on each axis. Trail scales are left alone.
	/// </summary>
	public static void UpdateBallScale() {
		if(pool != null) {
			for(int i = 0; i < pool.Length; i++) {
				pool[i].gameObject.transform.localScale = new Vector3(pool[i].scale * Settings.ballSize, pool[i].scale * Settings.ballSize, pool[i].scale * Settings.ballSize);
			}
		}
	}

	public static GameObject GetRandomBallGameObject() {
		Ball resultingBall = GetRandomBall();
		if(resultingBall != null) {
			return resultingBall.gameObject;
		} else {
			return null;
		}
	}

	/// <summary>
	/// Makes two passes over the first Main.ballMax slots. The first counts live balls; then a
	/// random index k below that count is drawn, and the second pass returns the k-th live ball.
	/// With live balls in slots 0, 2 and 5 and k = 1, the second pass skips slot 0 and returns slot
	/// 2.
	/// </summary>
	private static Ball GetRandomBall() {
		int i;
		int ballCount = 0;
		for(i = 0; i < Main.ballMax; i++) {
			if(pool[i].isLive) {
				ballCount++;
			}
		}
		if(ballCount == 0) {
			return null;
		} else {
			// The integer overload of Random.Range excludes its upper limit, so k lies in
			// 0..count-1.
			ballCount = Mathf.FloorToInt(Random.Range(0, ballCount));
			for(i = 0; i < Main.ballMax; i++) {
				if(pool[i].isLive) {
					if(ballCount == 0) {
						return pool[i];
					} else {
						ballCount--;
					}
				}
			}
		}
		return null;
	}

	private static void ResetPool() {
		for(int i = 0; i < pool.Length; i++) {
			pool[i].ReturnBallToPool();
		}
		// ReturnBallToPool has already removed one per counted ball; this forces the total to 0
		// regardless.
		activeCount = 0;
	}

	/// <summary>
	/// Serves a fresh ball: it returns every ball to the pool, builds slot 0 from templates[0],
	/// sets its speed, parks it stuck above the paddle and makes it live. Order matters here.
	/// CloneFromTemplate sets the template's speed limits before they are scaled by
	/// Settings.gameSpeed, and survivalCount is forced to -1 before MakeLive so the ball is
	/// counted.
	/// </summary>
	public static void StartNewBall() {
		ResetPool();
		pool[0].gameObject.SetActive(true);
		pool[0].CloneFromTemplate(templates[0]);
		// Each component is 3.87 times the game speed, so the ball leaves up and to the left at 45
		// degrees, at about 5.47 times the game speed before SetSpeed clamps it.
		pool[0].velocity = new Vector2(-3.87f * Settings.gameSpeed, 3.87f * Settings.gameSpeed);
		pool[0].minSpeed = pool[0].minSpeed * Settings.gameSpeed;
		pool[0].maxSpeed = pool[0].maxSpeed * Settings.gameSpeed;
		pool[0].SetSpeed(pool[0].velocity.magnitude);
		pool[0].targetSpeed = pool[0].velocity.magnitude;
		pool[0].gameObject.transform.position = pool[0].gameObject.transform.position.SetVectorXY(0f, -5.5f);
		// Places the ball half the paddle's x extent left of the paddle's center. Vertically it
		// sits above the paddle by half the paddle's y extent, plus half the ball's y extent, plus
		// 0.1.
		pool[0].gameObject.transform.position = pool[0].gameObject.transform.position.SetVectorXY(Paddle.pool[0].transform.position.x - (Paddle.pool[0].workingBounds.extents.x / 2f), Paddle.pool[0].transform.position.y + (Paddle.pool[0].workingBounds.extents.y / 2f) + (pool[0].workingBounds.extents.y / 2f) + 0.1f);
		pool[0].workingBounds.center = pool[0].gameObject.transform.position;
		pool[0].lastPosition = pool[0].transform.position;
		ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.smokeUI, pool[0].gameObject.transform, 20, pool[0].gameObject.transform.localScale.x);
		pool[0].ActivateRenderers();
		pool[0].wiggleFactor = 0f;
		// Difficulty level 1 gives 0.6 - 0.2 = 0.4, and level 2 gives 0.2.
		pool[0].stuckXOffset = 0.6f - (0.2f * Settings.difficultyLevel);
		pool[0].isStuck = true;
        pool[0].survivalCount = -1;
		// Reset to 0 so that MakeLive's increment leaves exactly one counted ball.
		activeCount = 0;
		pool[0].MakeLive();
	}

	/// <summary>
	/// Activates the first inactive pooled ball with the template whose ballName equals
	/// sourceTemplate, places it at the given object's x and y, and launches it with newVelocity.
	/// Returns null when no template has that name or every pooled ball is active.
	/// </summary>
	public static Ball ActivateBallFromGameObject(GameObject incomingGameObject, Vector2 newVelocity, string sourceTemplate) {
		Ball template = null;
		for(int i = 0; i < templates.Length; i++) {
			if(sourceTemplate == templates[i].ballName) {
				template = templates[i];
				break;
			}
		}
		if(template == null) {
			return null;
		}
		for(int i = 0; i < pool.Length; i++) {
			if(pool[i].gameObject.activeSelf == false) {
				pool[i].CloneFromTemplate(template);
				pool[i].Reposition(incomingGameObject.transform.position.x, incomingGameObject.transform.position.y);
				pool[i].velocity = newVelocity;
				// SetSpeed keeps the direction but clamps the magnitude to the template's limits;
				// a requested speed of 25 with limits 2 and 20 becomes 20.
				pool[i].SetSpeed(newVelocity.magnitude);
				pool[i].MakeLive();
				// Raises Main.ballMax so that GetRandomBall's scan includes this slot.
				if(Main.ballMax < i + 1) {
					Main.ballMax = i + 1;
				}
				return pool[i];
			}
		}
		return null;
	}

	public Bounds GetMovementBounds() {
		return GetMovementBounds(0f);
	}

	/// <summary>
	/// Returns a box covering the ball's current collision box and its start-of-frame center, which
	/// is the area it swept this frame. Bounds.Expand grows the size by growBy on each axis, half
	/// on each side.
	/// </summary>
	public Bounds GetMovementBounds(float growBy) {
		Bounds returnBounds = workingBounds;
		returnBounds.Encapsulate(lastPosition);
		returnBounds.Expand(growBy);
		return returnBounds;
	}

	public Vector3 GetLastPosition() {
		return lastPosition;
	}

	public void ActivateRenderers() {
		ActivateRenderers(true);
	}

	/// <summary>
	/// Hides every child renderer. With setActive true it then shows only the one named "Standard"
	/// for a normal ball, or the one named "Brickplow" when isBrickplow is 1; renderers with other
	/// names stay hidden.
	/// </summary>
	private void ActivateRenderers(bool setActive) {
		foreach(Renderer childRenderer in activeRenderers) {
			childRenderer.enabled = false;
			if(childRenderer.name == "Standard" && setActive == true) {
				childRenderer.enabled = (isBrickplow == 0);
			}
			if(childRenderer.name == "Brickplow" && setActive == true) {
				childRenderer.enabled = (isBrickplow == 1);
			}

		}
	}

    /// <summary>
    /// Only bricks with negative hp that are not teleporters are counted. Hitting any other brick
    /// clears every counter, so the loop check fires only for uninterrupted runs of hits on such
    /// bricks.
    /// </summary>
    private bool AddToBrickCollisionCount(Brick brickToAdd) {
        if (brickToAdd.isTeleporter || brickToAdd.hp >= 0) {
			ResetBrickCollisionCount();
			return false;
		}
		return AddToBrickCollisionCount(brickToAdd.poolIndex);
	}

    private bool AddToBrickCollisionCount(int indexToAddTo) {
        brickCollisionCount[indexToAddTo]++;
		// True on the 31st increment for this brick and on every later one until the counters are
		// cleared.
		return brickCollisionCount[indexToAddTo] > MAX_BRICK_COLLISION_BEFORE_RECOVERY;
	}

	public void ResetBrickCollisionCount() {
		Array.Clear(brickCollisionCount, 0, brickCollisionCount.Length);
	}

	/// <summary>
	/// Clears the hit counters of live balls only, and does nothing before Initialize has created
	/// the pool.
	/// </summary>
	public static void ResetAllBrickCollisionCounts() {
		if(pool!=null) {
			for(int i = 0; i < pool.Length; i++) {
				if(pool[i].isLive) {
					pool[i].ResetBrickCollisionCount();
				}
			}
		}
    }
        
    /// <summary>
    /// Per-frame step whose order matters: trail bookkeeping, then three early exits (deferred
    /// trail reset, warp-back, teleport stall), then movement, brick collision, teleport, pending
    /// warp, speed easing, bounce resolution and expiry. Collisions only add votes; the velocity
    /// change and the move back to the start-of-frame point happen afterward in
    /// PerformAnyRepositioningFromReflection.
    /// </summary>
    private void Update() {
        if (PerformResetTrailIfScheduled()) {
            return;
        }
		PerformPlayTrailIfScheduled();
		// Once the fading trail is empty, dropping the reference lets the next ResetBallTrail hand
		// the current trail over as the new closing trail instead of destroying it at once.
		if(this.closingTrail != null && this.closingTrail.particleCount <= 0) {
			this.closingTrail = null;
		}
        if (PerformWarpBackIfNeeded()) {
            return;
        }
        AdjustWiggleFactorAndPerformWiggle(); 
        if (PerformWarpBackToPaddleIfAvailable()) {
            return;
        }
        Vector2 rotationStartPoint = PerformBallMovement();
        // Collision runs only while the ball is live, with ttl at -1; a fading ball does not test
        // against bricks.
        if(this.ttl < 0f) {
			Bounds ballPathTestBounds = new Bounds(new Vector3(this.workingBounds.center.x, this.workingBounds.center.y, 0f), Vector3.zero); // where the ball's been
			ballPathTestBounds.Encapsulate(this.workingBounds);
			// The test box spans the old and new collision boxes, covering the whole path of this
			// step.
			this.workingBounds.center = this.gameObject.transform.position;
			ballPathTestBounds.Encapsulate(this.workingBounds); // where the ball's going according to its updated position
			// Unity's Ray normalizes its direction, so distMeasured is a distance in world units
			// from the start-of-frame point.
			Ray ballPath = new Ray(lastPosition, velocity);
			if(Brick.TestRayCollision(ballPath, ballPathTestBounds, out float distMeasured)) {
				// The ball needs to be positioned as close to the brick as possible
				// We achieve this "closeness" by colliding the ray with the volume containing its path
				// and its updated position
				// Because we know the minimum distance for valid ray collisions, we can push it outwards
				// by that amount
				if(distMeasured < 1e-05f) {
					distMeasured = 1e-05f;
				}
				this.workingBounds.center = ballPath.GetPoint(distMeasured);
				this.transform.position = this.workingBounds.center;
			}
			// Both boxes must share a center before FindCollidedBricks runs. The list it builds
			// starts at Brick.firstCollision and is read again by the reflection step later this
			// frame.
			this.invincibleBounds.center = this.workingBounds.center;
			Brick.FindCollidedBricks(this.workingBounds, this.invincibleBounds);
			if(Brick.firstCollision != null) {
				Brick.FindCollidedBricks(this.workingBounds, this.invincibleBounds);
				// Each brick in the linked list registers one strike, which may add bounce votes,
				// damage the brick or end the ball.
				for(Brick currentBrick = Brick.firstCollision; currentBrick != null; currentBrick = currentBrick.nextCollision) {
					RegisterBrickCollision(currentBrick);
				}
			}
	    }
        // Teleport if instructed to do so
        PerformTeleportationIfScheduled(ref rotationStartPoint);
		// Apply any pending warp offset
		if(!warpBy.Equals(Vector3.zero)) {
			// The offset is applied from lastPosition, so this frame's movement is discarded.
			// lastPosition is shifted too, so the next frame's ray starts at the warped spot.
			gameObject.transform.position = gameObject.transform.position.SetVectorXY(lastPosition.x, lastPosition.y);
			gameObject.transform.position = gameObject.transform.position.ShiftVectorXY(warpBy.x, warpBy.y);
			lastPosition = lastPosition.ShiftVectorXY(warpBy.x, warpBy.y);
			workingBounds.center = gameObject.transform.position;
			warpBy = Vector3.zero;
		}
        // Speed up due to energy drinks or what have you
		if(!Utility.FloatEqual(velocity.magnitude, targetSpeed)) {
			// AccelerateInternal moves the speed 3% of the way to targetSpeed and clamps it to
			// minSpeed..maxSpeed; going from 5 toward 6, the speed becomes 5.03. If targetSpeed
			// lies outside that range, the clamp holds the speed at the limit and this block runs
			// every frame.
			AccelerateInternal((targetSpeed - velocity.magnitude) * 0.03f);
			velocity = velocity.normalized * (velocity.magnitude + ((velocity.magnitude - velocity.magnitude) * 0.03f));
			// Snaps to targetSpeed once within 0.01, so the easing ends.
			if(Mathf.Abs(velocity.magnitude - targetSpeed) < 0.01f) {
				velocity = velocity.normalized * targetSpeed;
			}
		}
        // Update colliding bricks if we collided with one
		for(int i = 0; i < collidingWithBricks.Length; i++) {
			// A brick is dropped from the list as soon as its box stops overlapping the ball's.
			if(collidingWithBricks[i] != null && collidingWithBricks[i].workingBounds.Intersects(workingBounds) == false) {
				collidingWithBricks[i] = null;
			}
		}
        // Reposition after collision
        PerformAnyRepositioningFromReflection(rotationStartPoint);
        // Expire
        PerformExpiration();
    } 

    /// <summary>
    /// Deferred second half of MakeLive: shows the renderers, builds a fresh trail and marks the
    /// ball live. It then returns true, so Update skips movement on the activation frame.
    /// </summary>
    private bool PerformResetTrailIfScheduled() {
        if (resetTrailOnUpdate) {
            ActivateRenderers();
            ResetBallTrail();
            resetTrailOnUpdate = false;
            isLive = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts the trail that ResetBallTrail created stopped on the previous frame.
    /// </summary>
    private void PerformPlayTrailIfScheduled() {
        if (playTrailOnUpdate) {
            if (activeTrail != null) {
                activeTrail.Play();
            }
            playTrailOnUpdate = false;
        }
    }

    /// <summary>
    /// Handles the loop detected in RegisterBrickCollision: fires a warp burst, marks the ball
    /// stuck, clears the hit counters and ends the frame early. While stuck, PerformBallMovement
    /// neither moves nor rotates the ball.
    /// </summary>
    private bool PerformWarpBackIfNeeded() {
        if (warpBackToPaddle) {
            ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.warp, this.transform, 200, 1.0f);
            isStuck = true;
            warpBackToPaddle = false;
            ResetBrickCollisionCount();
            return true;
		}
        return false;
    }

    /// <summary>
    /// Decays the wiggle by 10% per frame; negative values become 0. A ball within 5 degrees of
    /// horizontal gains 3 per frame, so the wiggle settles toward 30, where 0.9 × 30 + 3 = 30. That
    /// means random turns of up to 20 degrees until the path tilts away from horizontal. A positive
    /// ballWiggle overrides all of this.
    /// </summary>
    private void AdjustWiggleFactorAndPerformWiggle() {
        wiggleFactor = Mathf.Clamp(wiggleFactor * 0.9f, 0f, wiggleFactor);
        if (Vector2.Angle(Vector2.up, velocity) > 85f && Vector2.Angle(Vector2.up, velocity) < 95f) {
            wiggleFactor += 3;
        }
        if (ballWiggle > 0f) {
            wiggleFactor = ballWiggle + 10f;
        }
    }

    /// <summary>
    /// Runs the teleport recharge and stall. It counts teleportRecharge down, emits a warp particle
    /// with probability equal to the remaining recharge, and blends every child renderer's color
    /// from ballLightColor toward cyan. Returns true while teleportStall is positive, so Update
    /// stops the ball for that frame.
    /// </summary>
    private bool PerformWarpBackToPaddleIfAvailable() {
        if (teleportRecharge > 0f || teleportStall > 0f) {
            teleportRecharge -= Time.deltaTime;
            if (UnityEngine.Random.value < teleportRecharge) {
                ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.warp, this.transform, 1, 1.0f);
            }
            Color startingBallColor = Utility.ParseHTMLColor(ballLightColor);
            // Color.Lerp clamps t to 0..1. The ball therefore stays fully cyan until less than
            // 0.25 s of recharge is left, then fades back, and with no stall running it returns to
            // its base color on the frame the recharge drops to zero or below. A stall forces full
            // cyan.
            float rechargeFactor = teleportRecharge * 4;
            if (teleportStall > 0) {
                rechargeFactor = 1f;
            }
            // Reading Renderer.material gives each renderer its own material instance, so the tint
            // affects this ball only.
            foreach (Renderer childRenderer in GetComponentsInChildren<Renderer>()) {
                childRenderer.material.color = Color.Lerp(startingBallColor, ballWarpRechargeColor, rechargeFactor);
            }
        }
        if (teleportStall > 0f) {
            teleportStall -= Time.deltaTime;
            ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.warp, this.transform, 2, 1.0f);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Records the start point, then moves the ball along velocity unless it is stuck. The start
    /// point is returned so the reflection step and the teleport can restore it. workingBounds is
    /// updated in Update's collision block, not here.
    /// </summary>
    private Vector2 PerformBallMovement() {
        Vector2 rotationStartPoint = workingBounds.center;
        lastPosition.x = workingBounds.center.x;
        lastPosition.y = workingBounds.center.y;
        // Rotation Implementation 
        if (!isStuck) {
            this.transform.Rotate(xRotation, yRotation, zRotation);
            // Degrees per second for each axis, scaled by Main.gameTimeScale.
            xRotation = (54 * Time.deltaTime) * Main.gameTimeScale;
            yRotation = (67 * Time.deltaTime) * Main.gameTimeScale;
            zRotation = (81 * Time.deltaTime) * Main.gameTimeScale;
            // Clamp the movement step to 0.04 seconds (25fps)
            if(Time.deltaTime < 0.04f) {
                // Frames longer than 0.04 s use a 0.04 s step. At 20 fps, a ball moving at 5 units
                // per second advances 0.2 instead of 0.25.
                gameObject.transform.position = gameObject.transform.position + new Vector3(velocity.x * Time.deltaTime, velocity.y * Time.deltaTime, 0);
            }
            else {
                gameObject.transform.position = gameObject.transform.position + new Vector3(velocity.x * 0.04f, velocity.y * 0.04f, 0);
            }
            if(wiggleFactor > 10) {
                // Rotates velocity about z by a random angle within ±(wiggleFactor − 10) degrees,
                // keeping its length; with wiggleFactor 12 that is ±2 degrees.
                velocity = Quaternion.Euler(0, 0, Random.Range(-(wiggleFactor - 10f), wiggleFactor - 10f)) * velocity;
            }
        }
        return rotationStartPoint;
    }

    /// <summary>
    /// Jumps to the target brick's position only while the ball still has survivals (survivalCount
    /// -1 or positive). The ref start point and lastPosition are reset to the new spot, so a
    /// reflection later this frame returns the ball there, not to where it came from. A warp burst
    /// fires on both sides of the jump.
    /// </summary>
    private void PerformTeleportationIfScheduled(ref Vector2 rotationStartPoint) {
        if (teleportTarget != null && survivalCount != 0) {
            ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.warp, this.transform, 200, 1.0f);
            gameObject.transform.position = teleportTarget.transform.position;
            workingBounds.center = gameObject.transform.position;
            lastPosition = workingBounds.center;
            wiggleFactor = 12f;
            teleportTarget = null;
            lastPosition = new Vector3(transform.position.x, transform.position.y, 0f);
            rotationStartPoint = lastPosition;
            ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.warp, this.transform, 200, 1.0f);
            // This stall replaces the one set by Teleport: 0.5 s for balls with unlimited
            // survivals, 0.1 s for the others.
            if (survivalCount == -1) {
                teleportStall = 0.5f;
            }
            else {
                teleportStall = 0.1f;
            }
        }
    }

    /// <summary>
    /// Resolves this frame's bounce votes once, after all bricks have been registered, then clears
    /// them. The checks on the bricks' block links run only for balls without the shock, explosive
    /// or brickplow perks. The final step sets the sign of a velocity component rather than
    /// negating it, so a ball already moving away keeps its direction, and the ball is moved back
    /// to its start-of-frame point.
    /// </summary>
    private void PerformAnyRepositioningFromReflection(Vector2 rotationStartPoint) {
        if (hasReflected) {
            hasReflected = false;
            wiggleFactor += 1;
            Vector2 rebounceBumpAmount = Vector2.zero;
            if (Brick.firstCollision != null && isShock == 0 && isExplosive == 0 && isBrickplow == 0) {
                bool xLeftNotFlush = true;
                bool xRightNotFlush = true;
                bool yDownNotFlush = true;
                bool yUpNotFlush = true;
                Brick currentBrick = Brick.firstCollision;
                while (currentBrick != null) {
                    if (currentBrick.isEthereal) {
                        currentBrick = currentBrick.nextCollision;
                        continue;
                    }
                    // A vote toward a side is dropped when the collided brick's link for that side
                    // is an active object and a different brick. Up cancels a positive y vote,
                    // down a negative y vote, left a negative x vote and right a positive x vote.
                    if (currentBrick.blockUpReflection.gameObject.activeSelf && currentBrick.blockUpReflection != currentBrick) {
                        yUpNotFlush = false;
                        if (reflectionFactors[1] > 0) {
                            reflectionFactors[1] = 0;
                        }
                    }
                    if (currentBrick.blockDownReflection.gameObject.activeSelf && currentBrick.blockDownReflection != currentBrick) {
                        yDownNotFlush = false;
                        if (reflectionFactors[1] < 0) {
                            reflectionFactors[1] = 0;
                        }
                    }
                    if (currentBrick.blockLeftReflection.gameObject.activeSelf && currentBrick.blockLeftReflection != currentBrick) {
                        xLeftNotFlush = false;
                        if (reflectionFactors[0] < 0) {
                            reflectionFactors[0] = 0;
                        }
                    }
                    if (currentBrick.blockRightReflection.gameObject.activeSelf && currentBrick.blockRightReflection != currentBrick) {
                        xRightNotFlush = false;
                        if (reflectionFactors[0] > 0) {
                            reflectionFactors[0] = 0;
                        }
                    }
                    currentBrick = currentBrick.nextCollision;
                }
                // With every side blocked, the ball escapes diagonally, away from the average
                // position of the solid bricks hit. At least one solid brick cleared the flags, so
                // nChecks is at least 1. A ball at (1, 1) with average (2, 0) gets votes (-1, 1),
                // and since they tie, both components are set.
                if (yUpNotFlush == false && yDownNotFlush == false && xLeftNotFlush == false && xRightNotFlush == false) {
                    Vector2 brokenBrickAverage = Vector2.zero;
                    int nChecks = 0;
                    currentBrick = Brick.firstCollision;
                    while (currentBrick != null) {
                        if (currentBrick.isEthereal) {
                            currentBrick = currentBrick.nextCollision;
                            continue; // skip this iteration
                        }
                        brokenBrickAverage += (Vector2)currentBrick.transform.position;
                        currentBrick = currentBrick.nextCollision;
                        nChecks++;
                    }
                    brokenBrickAverage /= nChecks;
                    if (transform.position.x < brokenBrickAverage.x) {
                        reflectionFactors[0] = -1;
                    }
                    else {
                        reflectionFactors[0] = 1;
                    }
                    if (transform.position.y < brokenBrickAverage.y) {
                        reflectionFactors[1] = -1;
                    }
                    else {
                        reflectionFactors[1] = 1;
                    }
                }
                else if (reflectionFactors[0] == 0 && reflectionFactors[1] == 0) {
                    // When the votes cancelled out to zero, they are recounted from brick
                    // positions along the open sides only. A solid brick above the ball votes
                    // down, one below votes up, one to the right votes left and one to the left
                    // votes right.
                    currentBrick = Brick.firstCollision;
                    while (currentBrick != null) {
                        if (currentBrick.isEthereal) {
                            currentBrick = currentBrick.nextCollision;
                            continue;
                        }
                        if (yUpNotFlush && transform.position.y < currentBrick.transform.position.y) {
                            reflectionFactors[1]--;
                        }
                        if (yDownNotFlush && transform.position.y > currentBrick.transform.position.y) {
                            reflectionFactors[1]++;
                        }
                        if (xLeftNotFlush && transform.position.x < currentBrick.transform.position.x) {
                            reflectionFactors[0]--;
                        }
                        if (xRightNotFlush && transform.position.x > currentBrick.transform.position.x) {
                            reflectionFactors[0]++;
                        }
                        currentBrick = currentBrick.nextCollision;
                    }
                }
            }
            // Fallback used only when more than 1000 bounces were counted before a resolution. It
            // rebuilds the votes by comparing the start point and current box against the union of
            // bricks hit, in the same way EightSliceBounce compares them against one brick.
            if (reflectionCount > 1000) {
                if (rotationStartPoint.x - workingBounds.extents.x < reflectionBounds.min.x)
                    rebounceBumpAmount[0]--;
                else if (rotationStartPoint.x + workingBounds.extents.x > reflectionBounds.max.x)
                    rebounceBumpAmount[0]++;
                if (rotationStartPoint.y - workingBounds.extents.y < reflectionBounds.min.y)
                    rebounceBumpAmount[1]--;
                else if (rotationStartPoint.y + workingBounds.extents.y > reflectionBounds.max.y)
                    rebounceBumpAmount[1]++;
                if (workingBounds.center.x - workingBounds.extents.x < reflectionBounds.min.x)
                    rebounceBumpAmount[0]--;
                else if (workingBounds.center.x + workingBounds.extents.x > reflectionBounds.max.x)
                    rebounceBumpAmount[0]++;
                if (workingBounds.center.y - workingBounds.extents.y < reflectionBounds.min.y)
                    rebounceBumpAmount[1]--;
                else if (workingBounds.center.y + workingBounds.extents.y > reflectionBounds.max.y)
                    rebounceBumpAmount[1]++;
                if (rotationStartPoint.x < reflectionBounds.min.x)
                    rebounceBumpAmount[0]--;
                else if (rotationStartPoint.x > reflectionBounds.max.x)
                    rebounceBumpAmount[0]++;
                if (rotationStartPoint.y < reflectionBounds.min.y)
                    rebounceBumpAmount[1]--;
                else if (rotationStartPoint.y > reflectionBounds.max.y)
                    rebounceBumpAmount[1]++;
                if (workingBounds.center.x < reflectionBounds.min.x)
                    rebounceBumpAmount[0]--;
                else if (workingBounds.center.x > reflectionBounds.max.x)
                    rebounceBumpAmount[0]++;
                if (workingBounds.center.y < reflectionBounds.min.y)
                    rebounceBumpAmount[1]--;
                else if (workingBounds.center.y > reflectionBounds.max.y)
                    rebounceBumpAmount[1]++;
                // The summed differences between consecutive collided bricks telescope to the
                // first minus the last center. An axis therefore counts as flat when the first and
                // last bricks share that coordinate, including when only one brick was hit, and a
                // flat axis gets its vote multiplied by 20.
                float xEndpointsDist = 0f;
                float yEndpointsDist = 0f;
                for (Brick curEndpoint = Brick.firstCollision; curEndpoint != null; curEndpoint = curEndpoint.nextCollision) {
                    if (curEndpoint.nextCollision != null) {
                        xEndpointsDist += curEndpoint.workingBounds.center.x - curEndpoint.nextCollision.workingBounds.center.x;
                        yEndpointsDist += curEndpoint.workingBounds.center.y - curEndpoint.nextCollision.workingBounds.center.y;
                    }
                }
                // All of the collision points are on a straight line
                if (Utility.FloatEqual(xEndpointsDist, 0f))
                    rebounceBumpAmount[0] *= 20f;
                if (Utility.FloatEqual(yEndpointsDist, 0f))
                    rebounceBumpAmount[1] *= 20f;
                // The rebuilt votes replace the current ones only if their magnitudes differ; on a
                // tie the earlier votes stand.
                if (!Utility.FloatEqual(Mathf.Abs(rebounceBumpAmount[0]), Mathf.Abs(rebounceBumpAmount[1])))
                    reflectionFactors = rebounceBumpAmount;
            }
            // Only reflect along the dominant axis
            if (Mathf.Abs(reflectionFactors[0]) > Mathf.Abs(reflectionFactors[1]))
                reflectionFactors[1] = 0f;
            else if (Mathf.Abs(reflectionFactors[0]) < Mathf.Abs(reflectionFactors[1]))
                reflectionFactors[0] = 0f;
            // With the dominant-axis rule above, votes (-3, 1) clear the y vote, so velocity (2,
            // 4) becomes (-2, 4). Tied votes such as (2, 2) keep both axes, giving a corner
            // bounce.
            if (reflectionFactors[0] < 0) {
                velocity = ((Vector3)velocity).SetVectorX(-Mathf.Abs(velocity.x));
                transform.position = transform.position.SetVectorXY(rotationStartPoint.x, rotationStartPoint.y);
            }
            else if (reflectionFactors[0] > 0) {
                velocity = ((Vector3)velocity).SetVectorX(Mathf.Abs(velocity.x));
                transform.position = transform.position.SetVectorXY(rotationStartPoint.x, rotationStartPoint.y);
            }
            if (reflectionFactors[1] < 0) {
                velocity = ((Vector3)velocity).SetVectorY(-Mathf.Abs(velocity.y));
                transform.position = transform.position.SetVectorXY(rotationStartPoint.x, rotationStartPoint.y);
            }
            else if (reflectionFactors[1] > 0) {
                velocity = ((Vector3)velocity).SetVectorY(Mathf.Abs(velocity.y));
                transform.position = transform.position.SetVectorXY(rotationStartPoint.x, rotationStartPoint.y);
            }
            reflectionFactors.Set(0f, 0f);
            reflectionCount = 0;
        }
    }

    /// <summary>
    /// Counts a fading ball's ttl down only once both trails have no particles left. It clamps ttl
    /// to exactly 0 and returns the ball to the pool when it gets there. Otherwise it enforces
    /// minSpeed, also while fading, so EndBall's zeroed velocity becomes minSpeed straight up.
    /// </summary>
    private void PerformExpiration() {
        // Check for particle system decay, if due to time-to-life
        if (this.ttl > 0) {
            int numberOfParticles = 0;
            if (activeTrail != null) {
                numberOfParticles += activeTrail.particleCount;
            }
            if (closingTrail != null) {
                numberOfParticles += closingTrail.particleCount;
            }
            if (numberOfParticles == 0) {
                this.ttl -= Time.deltaTime;
            }
            if (this.ttl < 0) {
                this.ttl = 0;
            }
        }
        if (Utility.FloatEqual(ttl, 0f)) {
            ReturnBallToPool();
            return;
        }
        if (velocity.magnitude < minSpeed) {
            // A zero velocity has no direction to scale, so it is replaced by straight up first.
            if (velocity.x == 0 && velocity.y == 0) {
                velocity = Vector2.up;
            }
            velocity = velocity.normalized * minSpeed;
        }
    }

    private Ray2D ballProgress = new Ray2D(Vector2.zero, Vector2.zero);

    /// <summary>
    /// One-time defaults used by Initialize: the standard trail, unlimited survivals and no perks.
    /// It also sets a collision box with half size 0.075 and an inner box with half size 0.045
    /// sharing its center.
    /// </summary>
    private void SetDefaults() {
		trailName = "BallTrail";
		activeTrailName = "BallTrail";
		ResetBallTrail();
		survivalCount = -1;
		ballDamage = 1;
		isStuck = false;
		stuckXOffset = 0f;
		toBeSplit = false;
		isBrickplow = 0;
		isExplosive = 0;
		isFrozen = 0;
		isShock = 0;
		scale = 1.0f;
		ballWiggle = 0f;
		teleportRecovery = 1f;
		workingBounds = new Bounds();
		workingBounds.extents = new Vector3(0.075f, 0.075f, 0.075f);
		invincibleBounds = workingBounds;
		invincibleBounds.extents = new Vector3(0.045f, 0.045f, 0.045f);
		warpBy = Vector3.zero;
	}

	/// <summary>
	/// Schedules a jump to targetBrick, ignoring a null target or one at y −5 or below. The
	/// recharge starts from teleportRecovery. When this is called outside Update, the stall it sets
	/// makes later Updates return early, so the jump happens on the first Update after the stall
	/// runs out.
	/// </summary>
	public void Teleport(Brick targetBrick) {
		if (targetBrick == null) {
			Debug.Log("target brick for teleport is null!");
			return;
		}
		if (targetBrick.transform.position.y <= -5f) {
			return;
		}
		teleportTarget = targetBrick;
		teleportRecharge = teleportRecovery;
		if(survivalCount != -1)
			teleportStall = 0.2f;
		else
			teleportStall = 0.5f;
	}

	/// <summary>
	/// Moves the ball without sweeping: lastPosition is reset to the new spot, so the next
	/// collision ray starts here. The old closing trail is destroyed at once, so ResetBallTrail can
	/// leave the stopped current trail fading at the old spot while it builds a new one.
	/// </summary>
	public void Reposition(float newX, float newY) {
		if (activeTrail != null) {
			activeTrail.Stop();
		}
		transform.position = transform.position.SetVectorXY(newX, newY);
		workingBounds.center = transform.position;
		lastPosition = workingBounds.center;
		if (closingTrail != null) {
			UnityEngine.Object.Destroy(closingTrail.gameObject);
			closingTrail = null;
		}
		ResetBallTrail();
	}

	public void SetBallAngle(float newAngle) {
		this.velocity = Paddle.VectorSetAngle(velocity, newAngle);
	}

	/// <summary>
	/// Clamps newSpeed into the new limits; (25, 2, 20) gives 20. A zero velocity, or
	/// forceNewVelocity, first points the ball straight up, because SetSpeed would keep a zero
	/// vector at zero. The limits are stored before SetSpeed, so it clamps against the new range;
	/// the trail is rebuilt as well.
	/// </summary>
	public void SetBallSpeeds(float newSpeed, float newMinSpeed, float newMaxSpeed, bool forceNewVelocity) {
		if (newSpeed < newMinSpeed) {
			newSpeed = newMinSpeed;
		} else if (newSpeed > newMaxSpeed) {
			newSpeed = newMaxSpeed;
		}
		if (Utility.FloatEqual(velocity.magnitude, 0f) || forceNewVelocity) {
			velocity = new Vector2(0f, newSpeed); // Ignore current angle, start moving straight ahead
		}
		maxSpeed = newMaxSpeed;
		minSpeed = newMinSpeed;
		targetSpeed = newSpeed;
		SetSpeed(newSpeed);
		explodeNow = false;
		ResetBallTrail();
	}
	
	/// <summary>
	/// Activates the ball and marks it live with ttl -1, deferring the trail reset to the next
	/// Update. survivalCount must already hold its final value, because this increment of
	/// activeCount and the decrement in ReturnBallToPool both depend on it being -1.
	/// </summary>
	public void MakeLive() {
		gameObject.SetActive(true);
		hasReflected = false;
		reflectionCount = 0;
		ResetBrickCollisionCount();
		ttl = -1;
		isLive = true;
		if(survivalCount == -1)
			activeCount++;
		resetTrailOnUpdate = true;
	}
	
	/// <summary>
	/// Retires the current trail and builds a new one from the prefab named trailName. Only one
	/// fading trail is kept: if one still exists, the current trail is destroyed at once instead of
	/// being left to fade for up to 10 s. When ttl is 0, no new trail is built.
	/// </summary>
	private void ResetBallTrail() {
		if (closingTrail == null) {
			closingTrail = activeTrail;
			activeTrail = null;
			if (closingTrail != null) {
				closingTrail.Stop();
				UnityEngine.Object.Destroy(this.closingTrail.gameObject, 10f);
			}
		}
		if (activeTrail != null) {
			activeTrail.Stop();
			UnityEngine.Object.Destroy(activeTrail.gameObject);
			activeTrail = null;
		}
		if (Utility.FloatEqual(ttl, 0f)) {
			return;
		}
		activeTrail = PrefabManager.InstantiatePrefab<ParticleSystem>(trailName);
		activeTrail.Stop();
		activeTrail.transform.parent = this.gameObject.transform;
		activeTrail.transform.localScale = new Vector3(scale, scale, scale);
		ParticleSystem.MainModule activeTrailMainModule = activeTrail.main;
		// The particle start size follows the ball's scale; scale 2 gives 1.6.
		activeTrailMainModule.startSize = scale * 0.8f;
		activeTrail.transform.position = activeTrail.transform.position.SetVectorXY(this.gameObject.transform.position.x, this.gameObject.transform.position.y);
		
		activeTrailName = trailName;
		playTrailOnUpdate = true;
	}
	
	public void CloneFromTemplate(Ball incomingTemplate) {
        CloneFromTemplate(incomingTemplate, false);
    }

    /// <summary>
    /// Copies a template onto this ball and clears any pending teleport. Unless preserveSpeed is
    /// set, SetBallSpeeds applies the template's speed and limits, keeping the current direction
    /// and rebuilding the trail. The renderers are then tinted with ballLightColor and shown
    /// according to the perk.
    /// </summary>
    public void CloneFromTemplate(Ball incomingTemplate, bool preserveSpeed) {
		teleportStall = 0f;
		teleportRecharge = 0f;
		teleportTarget = null;
		warpBackToPaddle = false;
		gameObject.SetActive(true);
		toBeSplit = false;
		// -1 is signal to reset the value to 0
		if(incomingTemplate.isBrickplow == -1) {
			isBrickplow = 0;
		}
		else if(incomingTemplate.isBrickplow == 1) {
			isBrickplow = 1;
		}
		if(incomingTemplate.isExplosive == -1) {
			isExplosive = 0;
		}
		else if(incomingTemplate.isExplosive == 1) {
			isExplosive = 1;
		}
		if(incomingTemplate.isFrozen == -1) {
			isFrozen = 0;
		}
		else if(incomingTemplate.isFrozen == 1) {
			isFrozen = 1;
		}
		if(incomingTemplate.isShock == -1) {
			isShock = 0;
		}
		else if(incomingTemplate.isShock == 1) {
			isShock = 1;
		}
		ballWiggle = incomingTemplate.ballWiggle;
		teleportRecovery = incomingTemplate.teleportRecovery;
		scale = incomingTemplate.scale;
		ballName = incomingTemplate.ballName;
		ballDamage = incomingTemplate.ballDamage;
		survivalCount = incomingTemplate.survivalCount;
		ballLightColor = incomingTemplate.ballLightColor;
		ballLightI = incomingTemplate.ballLightI;
		trailName = incomingTemplate.trailName;
		isStuck = incomingTemplate.isStuck;
		stuckXOffset = incomingTemplate.stuckXOffset;
		if(preserveSpeed == false)
			SetBallSpeeds(incomingTemplate.velocity.magnitude, incomingTemplate.minSpeed, incomingTemplate.maxSpeed, false);
		gameObject.transform.localScale = new Vector3(scale * Settings.ballSize, scale * Settings.ballSize, scale * Settings.ballSize);
		if(activeTrail != null)
			activeTrail.gameObject.transform.localScale = new Vector3(scale, scale, scale);
		if(closingTrail != null)
			closingTrail.gameObject.transform.localScale = new Vector3(scale, scale, scale);
		foreach(Renderer childRenderer in GetComponentsInChildren<Renderer>()) {
			childRenderer.material.color = Utility.ParseHTMLColor(ballLightColor);
		}
		ActivateRenderers();
	}

	/// <summary>
	/// Only raises the target speed; Update then eases the actual speed toward it, clamped to
	/// minSpeed..maxSpeed.
	/// </summary>
	public void Accelerate(float accelerateAmount) {
		targetSpeed += accelerateAmount;
	}

	/// <summary>
	/// Changes the speed at once while keeping the direction. It also sets targetSpeed, so Update
	/// does not ease the speed back. A zero velocity stays zero, since normalizing it gives zero.
	/// </summary>
	public void SetSpeed(float newSpeed) {
		if(newSpeed > maxSpeed) {
			newSpeed = maxSpeed;
		} else if(newSpeed < minSpeed) {
			newSpeed = minSpeed;
		}
		velocity = velocity.normalized * newSpeed;
		targetSpeed = newSpeed;
	}

	/// <summary>
	/// Adds to the current speed. A result below zero becomes 0.01, and the speed is then clamped
	/// to minSpeed..maxSpeed.
	/// </summary>
	public void AccelerateInternal(float accelerateAmount) {
		accelerateAmount += velocity.magnitude;
		if(accelerateAmount < 0f) {
			accelerateAmount = 0.01f;
		}
		velocity = velocity.normalized * accelerateAmount;
		if(velocity.magnitude > maxSpeed) {
			velocity = velocity.normalized * maxSpeed;
		} else if(velocity.magnitude < minSpeed) {
			velocity = velocity.normalized * minSpeed;
		}
	}
	
	/// <summary>
	/// Handles one strike on one brick, in order: loop detection for unlimited balls, survival
	/// accounting (which may end the ball), perk effects, a bounce vote unless the brick is
	/// ethereal, an extra TakeHit(-1) for brickplow or shock balls, and finally the normal damage.
	/// </summary>
	private void RegisterBrickCollision(Brick brickHit) {
		if(survivalCount == -1 && AddToBrickCollisionCount(brickHit)) {
			// Ball is stuck in a loop
			// Send back to paddle or the game will hang!
			this.warpBackToPaddle = true;
		}
		// Also clears isStuck, since the one-argument overload passes makeStuck as false.
		BallHasStruckSomething(0f);
		if(this.isExplosive == 1) {
			this.explodeNow = true;
		}
		if(this.isFrozen == 1) {
			brickHit.FreezeBrick(true);
		}
		if(this.isShock == 1) {
			brickHit.ShockBrick();
		}
		
		if(!brickHit.isEthereal) {
			EightSliceBounce(brickHit);
		}
		if(this.isBrickplow > 0 || this.isShock > 0) {
			brickHit.TakeHit(-1, this);
		}
		brickHit.TakeHit(this.ballDamage, this);
	}

	/// <summary>
	/// Elastic collision between equal masses: the velocity components along the line between the
	/// centers are swapped, and the tangential parts are kept. A ball at x 0 moving at (2, 0) that
	/// hits a resting ball at x 1 ends at (0, 0), and the other ball ends at (2, 0). Both balls are
	/// updated, so calling this again for the same pair would swap the components back.
	/// </summary>
	public void CollideWithOtherBall(Ball otherBall) {
		Vector2 normal = this.transform.position - otherBall.transform.position;
		float distance = normal.magnitude;
		// Coincident centers have no direction, so the x axis is used instead.
		if(Utility.FloatEqual(distance, 0f)) {
			normal.x = 1;
			normal.y = 0f;
			distance = 1f;
		}
		normal /= distance;
		float speedAlongNormal = Vector2.Dot(this.velocity, normal);
		float otherSpeedAlongNormal = Vector2.Dot(otherBall.velocity, normal);
		this.velocity += (otherSpeedAlongNormal - speedAlongNormal) * normal;
    	otherBall.velocity += (speedAlongNormal - otherSpeedAlongNormal) * normal;
	}

	// This is the math that causes collisions to work the way they work
	private void EightSliceBounce(Brick testBrick) {
		// Adds bounce votes for one brick from three checks: ball-box edges against brick edges at
		// the start and current positions, the ball center outside each brick edge, and a weight-2
		// vote from the nearest corner. With a brick from (0, 0) to (1, 0.5), a ball moving down
		// from (0.5, 0.6) to (0.5, 0.55) gets +4 on y from the first two checks. The y velocity is
		// then made positive, whatever the corner check adds. Brickplow or stalled balls add
		// nothing.
		float bounceAngle;
		float relativeAngle;
		bool enableOldQuadrantBouncing = true;
		bool enableOctantBouncing = true;
		bool enableEuclideanBouncing = true;
		if(isBrickplow == 1 || teleportStall > 0f) {
			return;
		}
		// Rectangular Collision "boxish" checks
		// One check is not enough because colliding with a brick on its "long" side (large x-extent)
		// can hit the corner or the short side (small y-extent) and cause an INVALID bounce
		if(enableOldQuadrantBouncing) {
			if(lastPosition.x - workingBounds.extents.x < testBrick.workingBounds.min.x) {
				reflectionFactors[0] -= 1;
			}
			if(lastPosition.x + workingBounds.extents.x > testBrick.workingBounds.max.x) {
				reflectionFactors[0] += 1;
			}
			if(lastPosition.y - workingBounds.extents.y < testBrick.workingBounds.min.y) {
				reflectionFactors[1] -= 1;
			}
			if(lastPosition.y + workingBounds.extents.y > testBrick.workingBounds.max.y) {
				reflectionFactors[1] += 1;
			}
			if(workingBounds.center.x - workingBounds.extents.x < testBrick.workingBounds.min.x) {
				reflectionFactors[0] -= 1;
			}
			if(workingBounds.center.x + workingBounds.extents.x > testBrick.workingBounds.max.x) {
				reflectionFactors[0] += 1;
			}
			if(workingBounds.center.y - workingBounds.extents.y < testBrick.workingBounds.min.y) {
				reflectionFactors[1] -= 1;
			}
			if(workingBounds.center.y + workingBounds.extents.y > testBrick.workingBounds.max.y) {
				reflectionFactors[1] += 1;
			}
		}
		if(enableOctantBouncing) {
			if(lastPosition.x < testBrick.workingBounds.min.x) {
				reflectionFactors[0] -= 1f;
			} else if(lastPosition.x > testBrick.workingBounds.max.x) {
				reflectionFactors[0] += 1f;
			}
			if(lastPosition.y < testBrick.workingBounds.min.y) {
				reflectionFactors[1] -= 1f;
			} else if(lastPosition.y > testBrick.workingBounds.max.y) {
				reflectionFactors[1] += 1f;
			}
			if(workingBounds.center.x < testBrick.workingBounds.min.x) {
				reflectionFactors[0] -= 1f;
			} else if(workingBounds.center.x > testBrick.workingBounds.max.x) {
				reflectionFactors[0] += 1f;
			}
			if(workingBounds.center.y < testBrick.workingBounds.min.y) {
				reflectionFactors[1] -= 1f;
			} else if(workingBounds.center.y > testBrick.workingBounds.max.y) {
				reflectionFactors[1] += 1f;
			}
		}
		if(enableEuclideanBouncing) {
			// Find the corner the ball is closest to
			int closestCornerIndex = 0;
			// Assumes cornerPoints has at least one entry.
			for(int i = 1; i < testBrick.cornerPoints.Length; i++) {
				if((workingBounds.center - testBrick.cornerPoints[i]).sqrMagnitude < (workingBounds.center - testBrick.cornerPoints[closestCornerIndex]).sqrMagnitude) {
					closestCornerIndex = i;
				}
			}
			// Compute bounce angle
			// Measure the ball's angle of approach relative to the brick's center
			float movementAngle = Mathf.Repeat(Mathf.Atan2(testBrick.workingBounds.center.y - lastPosition.y, testBrick.workingBounds.center.x - lastPosition.x) * Mathf.Rad2Deg, 360f);
			// Measure the angle from the brick's closest corner to its center
			bounceAngle = Mathf.Repeat(Mathf.Atan2(testBrick.workingBounds.center.y - testBrick.cornerPoints[closestCornerIndex].y, testBrick.workingBounds.center.x - testBrick.cornerPoints[closestCornerIndex].x) * Mathf.Rad2Deg, 360f);
			// Determine the angle between the ball's approach and the corner-to-center direction
			relativeAngle = Mathf.Repeat(movementAngle - bounceAngle, 360f);

			// The index branches push toward -x/-y for corner 0, -x/+y for 1, +x/-y for 2 and
			// +x/+y for 3. A relativeAngle below 180 means the direction from the start point to
			// the brick center lies less than a half turn counterclockwise from the
			// corner-to-center direction. The sign of the velocity then picks which axis gets the
			// vote.
			if(closestCornerIndex == 0) {
				if(Mathf.Abs(relativeAngle) < cornerReboundThreshold) {
					reflectionFactors[0] -= 1f;
					reflectionFactors[1] -= 1f;
				} else if(relativeAngle < 180f) {
					if(velocity.y > 0)
						reflectionFactors[1] -= 2f;
					else
						reflectionFactors[0] -= 2f;
				} else {
					if(velocity.x > 0)
						reflectionFactors[0] -= 2f;
					else
						reflectionFactors[1] -= 2f;
				}
			} else if(closestCornerIndex == 1) {
				if(Mathf.Abs(relativeAngle) < cornerReboundThreshold) {
					reflectionFactors[0] -= 1f;
					reflectionFactors[1] += 1f;
				} else if(relativeAngle < 180f) {
					if(velocity.x > 0)
						reflectionFactors[0] -= 2f;
					else
						reflectionFactors[1] += 2f;
				} else {
					if(velocity.y < 0)
						reflectionFactors[1] += 2f;
					else
						reflectionFactors[0] -= 2f;
				}
			} else if(closestCornerIndex == 2) {
				if(Mathf.Abs(relativeAngle) < cornerReboundThreshold) {
					reflectionFactors[0] += 1f;
					reflectionFactors[1] -= 1f;
				} else if(relativeAngle < 180f) {
					if(velocity.x < 0)
						reflectionFactors[0] += 2f;
					else 
						reflectionFactors[1] -= 2f;
				} else {
					if(velocity.y > 0)
						reflectionFactors[1] -= 2f;
					else
						reflectionFactors[0] += 2f;
				}
			} else if(closestCornerIndex == 3) {
				if(Mathf.Abs(relativeAngle) < cornerReboundThreshold) {
					reflectionFactors[0] += 1f;
					reflectionFactors[1] += 1f;
				} else if(relativeAngle < 180f) {
					if(velocity.y < 0)
						reflectionFactors[1] += 2f;
					else
						reflectionFactors[0] += 2f;
				} else {
					if(velocity.x < 0)
						reflectionFactors[0] += 2f;
					else
						reflectionFactors[1] += 2f;
				}
			}
			// This represents the first bounce off of the collider
			if(reflectionCount == 0) {
				// The first bounce since the last resolution starts reflectionBounds at this
				// brick; later ones grow it.
				reflectionBounds.SetMinMax(testBrick.workingBounds.min, testBrick.workingBounds.max);
			} else {
				reflectionBounds.Encapsulate(testBrick.workingBounds);
			}
		}
		reflectionCount++;
		hasReflected = true;
	}

	public void BallHasStruckSomething(float timeToYield) {
		BallHasStruckSomething(timeToYield, false, this.gameObject.transform);
	}

	/// <summary>
	/// Sets isStuck from makeStuck, and when stuck records the source's x minus the ball's x. Balls
	/// with limited survivals lose one per call and end at 0, so survivalCount 3 ends on the third
	/// call. Balls with -1 are unlimited.
	/// </summary>
	public void BallHasStruckSomething(float timeToYield, bool makeStuck, Transform sourceTransform) {
		isStuck = makeStuck;
		if(isStuck)
			stuckXOffset = sourceTransform.transform.position.x - gameObject.transform.position.x;
		// When we are stuck, offset the ball by the relative position of the source
		if(survivalCount != -1) {
			survivalCount--;
			if(survivalCount <= 0) {
				survivalCount = 0;
				EndBall(false);
			}
		}
	}

	/// <summary>
	/// Starts the fade-out of a live ball: smoke, stopped trails, hidden renderers, zero velocity,
	/// a dimmed light and a 0.1 s ttl that PerformExpiration counts down. Once ttl is no longer
	/// negative, further calls do nothing.
	/// </summary>
	public void EndBall(bool ignoreWait) {
		if (ttl < 0) {
			ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.smoke, this.gameObject.transform, 20, this.gameObject.transform.localScale.x / 2f);
			if (activeTrail != null) {
				activeTrail.Stop();
			}
			if (closingTrail != null) {
				closingTrail.Stop();
			}
			ActivateRenderers(false);
			velocity = ((Vector3)velocity).SetVectorXY(0, 0);
			ballLightColor = "#FFF";
			ballLightI = 0.001f;
			teleportStall = 0f;
			teleportRecharge = 0f;
			teleportTarget = null;
			ttl = 0.1f;
		}
	}

    /// <summary>
    /// Resets a ball to its pooled state. It uncounts the ball if it had unlimited survivals,
    /// destroys every child particle system including both trails, and clears perks, teleport and
    /// stuck state. It then parks the ball at y −20, hides it and deactivates it. survivalCount
    /// keeps its value.
    /// </summary>
    private void ReturnBallToPool() {
		if(survivalCount == -1)
			activeCount--;
		foreach(ParticleSystem trail in GetComponentsInChildren<ParticleSystem>()) {
			Destroy(trail.gameObject);
		}
		if (activeTrail != null) {
			UnityEngine.Object.Destroy(activeTrail.gameObject);
			activeTrail = null;
		}
		if(closingTrail != null) {
			UnityEngine.Object.Destroy(closingTrail.gameObject);
			closingTrail = null;
		}
		activeTrail = null;
		closingTrail = null;
		ttl = -1;
		isBrickplow = 0;
		isExplosive = 0;
		isShock = 0;
		isFrozen = 0;
		ballWiggle = 0;
		teleportStall = 0f;
		teleportRecharge = 0f;
		teleportTarget = null;
		teleportRecovery = 1f;
		isStuck = false;
		stuckXOffset = 0f;
		isLive = false;
		transform.position = Vector3.down * 20;
		lastPosition = transform.position;
		ActivateRenderers(false);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Sets fallback values, then lets JsonUtility.FromJsonOverwrite replace whichever serializable
	/// fields the JSON names, so missing keys keep these defaults. The object is left inactive and
	/// rescaled to the resulting scale.
	/// </summary>
	public void SetFromJson(string incomingJson) {
		ballName = "";
		maxSpeed = 20;
		minSpeed = 2;
		survivalCount = -1;
		ballDamage = 1;
		targetSpeed = 0f;
		isExplosive = 0;
		scale = 1.0f;
		isBrickplow = 0;
		ballLightColor = "#FFF";
		ballLightI = 0.003f;
		trailName = "BallTrail";
		activeTrailName = "BallTrail";
		resetTrailOnUpdate = false;
		playTrailOnUpdate = false;
		hasReflected = false;
		reflectionBounds = new Bounds();
		reflectionCount = 0;
		ttl = -1;
		isStuck = false;
		stuckXOffset = 0f;
		teleportRecharge = 0f;
		teleportStall = 0f;
		JsonUtility.FromJsonOverwrite(incomingJson, this);
		gameObject.SetActive(false);
		gameObject.transform.localScale = new Vector3(scale * Settings.ballSize, scale * Settings.ballSize, scale * Settings.ballSize);
		if(activeTrail != null)
			activeTrail.gameObject.transform.localScale = new Vector3(scale, scale, scale);
		if(closingTrail != null)
			closingTrail.gameObject.transform.localScale = new Vector3(scale, scale, scale);
	}
}
