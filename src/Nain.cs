/*
 * Runs a pooled sprite character that stands on bricks, is knocked off by balls, clicks or
 * explosions, falls under gravity and is bounced upward by the paddle for doubling score. Static
 * members hold the shared pool, the templates, the sprite list and a shared sorting-order counter.
 * Initialize builds the pool, CloneFromTemplate copies a template's comma-separated configuration
 * strings and SetFromJson turns them into arrays, clips and sprites. Each frame Update integrates
 * motion, tests overlaps, advances the emergence, blink and reaction timers, and steps a
 * string-keyed state machine that drives the Animator. A duplicate "judder" hierarchy shakes after
 * hits, and EndNain hands the instance back to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Purchasing;
using System.Globalization;

public class Nain: MonoBehaviour
{
	public int endDay = 366;
	public float scale = 0.85f;
	/// <summary>
	/// Collision box used for ball, paddle and click tests. Update moves its center onto the
	/// transform every frame, and Start resizes its extents by scale: at 0.85 the half-size becomes
	/// 0.2125 by 0.2975.
	/// </summary>
	public Bounds workingBounds = new Bounds(Vector3.zero, new Vector3(0.5f, 0.7f, 1f));
	/// <summary>
	/// Fixed-size set of reusable instances, filled by Initialize and walked by NainsFalling,
	/// AllNainsDoSomething and ResetPool.
	/// </summary>
	public static Nain[] pool;
	/// <summary>
	/// Configuration prototypes, looked up by classification in GetNainsForProceduralLevel and by
	/// nainName in CloneFromTemplate.
	/// </summary>
	public static Nain[] templates;
	/// <summary>
	/// Shared sprite list that UpdateSprites searches by name, where each name is a category
	/// prefix, an underscore and the chosen value.
	/// </summary>
	public static Sprite[] nainSprites;
	/// <summary>
	/// Shared across every instance: each SetSortingOrder call claims 17 consecutive orders
	/// starting here and then advances the counter by 17.
	/// </summary>
	static int layerOrder;
	/// <summary>
	/// Height of the feet above a target, multiplied by scale; at 0.85 the character stands about
	/// 0.301 units above the target's position.
	/// </summary>
	private static readonly float standHeight = 0.354f;
	/// <summary>
	/// Indexed by the trigger number in EndAnimation, so trigger 0 yields "idle" and trigger 4
	/// yields "afraid".
	/// </summary>
	public static string[] animationStates = new string[] {"idle", "falling", "aiming", "dancing", "afraid"};
	public static string[] spriteChanges = new string[] {"eyesOpen", "eyesClosed", "resetAll", "maybeCloseEyes", "leftHandOpen", "rightHandOpen", "leftHandClosed", "bothHandsOpen", "bothHandsClosed", "watchProjectile"};
	/// <summary>
	/// Every SpriteRenderer under this object, inactive ones included, gathered once in
	/// InstantiateGameObject. It covers both the normal and the judder body parts, and
	/// SetFrozenStatus skips the emergence mask's own object.
	/// </summary>
	public SpriteRenderer [] activeRenderers;
	/// <summary>
	/// One helper GameObject per entry of activeRenderers, at the same index, holding a snapshot of
	/// that part's local position, rotation and scale.
	/// </summary>
	GameObject [] originalPositions;
	GameObject emergenceMask;
	/// <summary>
	/// A value of -1 means no baseline has been captured yet. SetFromJson records the
	/// pre-difficulty bounce limit here once, and on later calls restores it before adjusting
	/// again, so the difficulty changes do not pile up.
	/// </summary>
	int bounceCountMaxBaseline = -1;

	public bool shouldRecycle = false;
	public int startDay = 0; //when can it appear
	public string nainName = ""; //for status and serialization
	/// <summary>
	/// The brick this character stands on. Update launches a fall when that brick's object is
	/// deactivated, and every hit or end clears the link on both sides.
	/// </summary>
	public Brick activeBrick = null;
	public Projectile activeProjectile;
	public float projectileCreateChance = 0.0f;
	public float projectileThrowChance = 0.0f;
	public int classification = 1; //0: common, 1: uncommon, 2: rare
	/// <summary>
	/// World units per second, added to the position in Update; gravity lowers the y component only
	/// while gravityScale is non-zero.
	/// </summary>
	public Vector3 velocity = Vector3.zero;
	public float angularVelocity = 0.0f;
	/// <summary>
	/// Kept at 0 while standing so gravity has no effect; hits and explosions set it to 1 to start
	/// the fall.
	/// </summary>
	public float gravityScale = 0.0f;
	/// <summary>
	/// Position before this frame's move. GetMovementBounds stretches the box back to it so that
	/// fast motion still overlaps whatever it passed through.
	/// </summary>
	Vector3 lastPosition = Vector3.zero;
	public bool canClick = false;
	public string powerupOverrideNames = "";
	public string powerupOverrideOdds = "";
	public string [] powerupOverrideNamesArray = null;
	/// <summary>
	/// Running totals of the parsed odds, not the raw values: the odds "0.2,0.3" become [0.2, 0.5].
	/// </summary>
	public float [] powerupOverrideOddsArray = null;
	/// <summary>
	/// Particle trail parented to this object. It plays on explosive hits when the screenshake
	/// setting is above 0.25, and stops on freezing or when the character ends.
	/// </summary>
	ParticleSystem workingBurningTrail;

	/// <summary>
	/// Set by hits and explosions. While true, Animate ignores requests that do not pass
	/// overrideFalling.
	/// </summary>
	public bool isFalling = false;
	/// <summary>
	/// Set when the launch speed squared exceeds 256, i.e. the speed is above 16. While it stays
	/// true the "falling" state keeps the scream clip looping.
	/// </summary>
	public bool isScreaming = false;
	/// <summary>
	/// While true, the Animator is disabled, Animate does nothing, retina tracking stops, and both
	/// judder and the babble loop are held off.
	/// </summary>
	bool isFrozen = false;
	/// <summary>
	/// Paddle bounces during the current fall. It is the exponent of the 2^n score multiplier, and
	/// EndNain sets it to -1.
	/// </summary>
	public int bounceCount = 0;
	public bool isLive = false;
	public bool popNow = false;

	//animation states
	float ttl = 0.0f;
	/// <summary>
	/// Eyes are drawn open while this is positive. Once it reaches zero the blink sprites show
	/// until Update rolls a new open period.
	/// </summary>
	float ttBlink = 0.0f;
	/// <summary>
	/// Seconds left in the emergence phase. While it is zero or above, Update makes the retinas
	/// glance left, right or center at random.
	/// </summary>
	public float ttEmerge = 0.0f;
	bool eyesClosed = false;
	/// <summary>
	/// -1 means no reaction is waiting. Otherwise it counts down, and at zero upcomingReaction
	/// becomes animationState.
	/// </summary>
	float ttReaction = -1.0f;
	string upcomingReaction = "";

	AudioSourceAdvanced nainAudio;
	private Animator workingAnimator;
	/// <summary>
	/// Key for the switch in Update. Most handled keys act for one frame and then move on to a
	/// follow-up key such as "none", which no case matches, so the character rests there.
	/// </summary>
	public string animationState = "";
	/// <summary>
	/// Name of the Animator state passed to the last successful Animate call; EndAnimation trigger
	/// 1 replays it.
	/// </summary>
	public string activeAnimation = "";
	/// <summary>
	/// Hand picked in InstantiateGameObject: the right hand when southpaw is -1, otherwise the left
	/// hand.
	/// </summary>
	public GameObject grabbingHand;
	public int southpaw = 1; //for the right-handed nain, this is 1, and for the left-handed Nain, this is -1
	public float southpawChance = 0.1f; //chance to create a southpaw nain

	GameObject [] activeItems;
	GameObject [] shakingItems;

	/// <summary>
	/// Root "nainObject" of the visible body; its local position is zeroed on hits and when
	/// freezing so the body snaps back under the transform.
	/// </summary>
	GameObject fullNain;
	GameObject leftEye , rightEye, leftEyebrow, rightEyebrow, leftHand, rightHand, head, leftRetina, rightRetina, leftBlink, rightBlink, torso, belt  ,pants, beard, hat, nose, leftFoot, rightFoot;
	/// <summary>
	/// Root of the duplicate body used for shaking; UpdateJudder keeps it active only while
	/// judderDistance is positive.
	/// </summary>
	GameObject fullJudder;
	GameObject leftEyeJudder, rightEyeJudder, leftEyebrowJudder, rightEyebrowJudder, leftHandJudder, rightHandJudder, headJudder, leftRetinaJudder, rightRetinaJudder, leftBlinkJudder, rightBlinkJudder, torsoJudder, beltJudder, pantsJudder, beardJudder, hatJudder, noseJudder, leftFootJudder, rightFootJudder;
	/// <summary>
	/// Twenty random offsets: slots 0 to 18 each belong to one judder body part, and slot 19 shakes
	/// the whole object once its bounces are used up.
	/// </summary>
	Vector3 [] judderShifts;
	/// <summary>
	/// Seconds between fresh random offsets in UpdateJudder; the ratio judderStep / judderSpeed
	/// also serves as the lerp fraction.
	/// </summary>
	static readonly float judderSpeed = 0.015f;
	float judderStep = 0f;
	/// <summary>
	/// Largest offset radius at full judderDistance: 1.0 × 0.2 gives 0.2 units.
	/// </summary>
	static readonly float judderIntensity = 0.2f;
	/// <summary>
	/// judderDistance falls by 1.25 per second, so a shake that starts at 1.0 fades out after about
	/// 0.8 seconds unless something sets it again.
	/// </summary>
	static readonly float judderDecayFactor = 1.25f;
	float judderDistance = 0.0f;
	float hitDelay = 0.0f; //prevent repeated hits from the same collision

	/// <summary>
	/// Once bounceCount reaches this limit, Update starts the babble loop and holds the shake at
	/// full strength on every frame.
	/// </summary>
	public int bounceCountMax = 0; //this value is given a minimum of 1
	/// <summary>
	/// Base points per paddle bounce; PaddleHit multiplies it by 2^bounceCount.
	/// </summary>
	public int bounceValue = 0;

	/// <summary>
	/// Built in SetFromJson by matching each name in validProjectileString to a Projectile
	/// template; a name with no matching template leaves a null slot.
	/// </summary>
	public Projectile [] validProjectiles;
	/// <summary>
	/// This block and the arrays below are split from the matching comma-separated strings in
	/// SetFromJson. The move arrays also get a prefix added, so that fear value "2" becomes
	/// "nainFear2".
	/// </summary>
	public string [] validTorsos;
	public string [] validBelts;
	public string [] validPants;
	public string [] validShoes;
	public string [] validBeards;
	public string [] validActiveSkintone;
	public string [] validSkintones;
	public string [] validEyeballs;
	public string [] validEyebrows;
	public string [] validRetinas;
	public string [] validHats;
	public string [] validNoses;
	public string [] validDanceMoves;
	public string [] validAimMoves;
	public string [] validFearMoves;
	public string [] validIdleMoves;
	public string [] validLaughMoves;
	public string [] validFallMoves;
	/// <summary>
	/// Object the retinas point toward; Update clears it as soon as that object goes inactive.
	/// </summary>
	GameObject trackingObject;

	/// <summary>
	/// When true, the character switches to the "afraid" state once the tracked object comes within
	/// range.
	/// </summary>
	bool afraidOfTrackedObject = false;

	public string validProjectileString = "";
	/// <summary>
	/// Each default "0" splits into a single entry "0", which UpdateSprites turns into names such
	/// as "nainTorsos_0".
	/// </summary>
	public string validTorsoString = "0";
	public string validBeltString = "0";
	public string validPantString = "0";
	public string validShoeString = "0";
	public string validBeardString = "0";
	public string validSkintoneString = "0";
	public string validEyeballString = "0";
	public string validEyebrowString = "0";
	public string validRetinaString = "0";
	public string validHatString = "0";
	public string validNoseString = "0";
	public string validDanceMoveString = "0";
	public string validAimMoveString = "0";
	public string validFearMoveString = "0";
	public string validIdleMoveString = "0";
	public string validLaughMoveString = "0";
	public string validFallMoveString = "0";

	/// <summary>
	/// Comma-separated clip names that SetFromJson resolves into the clip arrays below through
	/// AudioManager.GetClipsFromNames.
	/// </summary>
	public string validAudioStringHello = "hello";
	public string validAudioStringIdle = "dodedoo1";
	public string validAudioStringHit = "aah";
	public string validAudioStringFall = "whoa1";
	public string validAudioStringScream = "loopYell";
	public string validAudioStringBounce = "boink1";
	public string validAudioStringFreezeBounce = "boink1";
	public string validAudioStringLaugh = "heehee";
	public string validAudioStringBabble = "loopBabble1";
	public string validAudioStringPop = "loopBabble1";

	AudioClip [] validAudioHello;
	AudioClip [] validAudioIdle;
	AudioClip [] validAudioHit;
	AudioClip [] validAudioFall;
	AudioClip [] validAudioScream;
	AudioClip [] validAudioBounce;
	AudioClip [] validAudioFreezeBounce;
	AudioClip [] validAudioLaugh;
	AudioClip [] validAudioBabble;

	/// <summary>
	/// Makes the "hello" line play at most once until StartNain or EndNain clears it.
	/// </summary>
	bool hasGreetedYou = false;

	public static int GetNainTemplateForBuyMenu ()
	{
		int returnValue = 0;
		int overflow = 100;
		while (overflow > 100 && returnValue == 1) {
			returnValue = UnityEngine.Random.Range (1, templates.Length);
			if (templates [returnValue].classification == 0) {
				returnValue = 1;
			}
		}
		return returnValue;
	}

	public static void GetNainsForProceduralLevel ()
	{
		Level.nainNames = "";
		// Overall spawn chance for the level, drawn between 0.04 and 0.08.
		Level.nainOdds = UnityEngine.Random.Range (0.04f, 0.08f);

		Level.nainRarity = "";
		foreach (Nain template in templates) {
			//changed v1.7: levels will now generate both kinds of Nains

			//common
			if (template.classification == 0) {
				Level.nainNames += template.nainName + ",";
				Level.nainRarity += UnityEngine.Random.Range (8, 24) + ",";
			}

			//uncommon
			else if (UnityEngine.Random.value < 0.3f && 
					 template.classification == 1)
			{
				if (Purchasing.isFreeVersion == false || Purchasing.purchasingModeAddedFeatures == true) {
					Level.nainNames += template.nainName + ",";
					Level.nainRarity += UnityEngine.Random.Range (2, 8) + ",";
				}
			}

			//rare
			else if (UnityEngine.Random.value < 0.05f && 
					 template.classification == 2)
			{
				if (Purchasing.isFreeVersion == false || Purchasing.purchasingModeAddedFeatures == true) {
					Level.nainNames += template.nainName + ",";
					Level.nainRarity += UnityEngine.Random.Range (1, 2) + ",";
				}
			}
		}
		// ","[0] is the comma character; trimming removes the trailing separator. If nothing was
		// added, both strings end up empty.
		Level.nainNames = Level.nainNames.Trim (","[0]);
		Level.nainRarity = Level.nainRarity.Trim (","[0]);
		Debug.Log (DateTime.Now.ToString ("T") + ": Nains for proc level: " + Level.nainNames + ", rarity " + Level.nainRarity);
	}

	// Start is called before the first frame update
	void Start()
    {
		activeBrick = null;
		// Applies scale to the transform and then sizes the collision box by the same factor.
		transform.localScale = new Vector3 (scale, scale, scale);
		workingBounds.extents = new Vector3 (0.25f * scale, 0.35f * scale, 1.0f);
    }

	void Update ()
	{
		//once active, automatically deactivate after a set time
		if (ttl > 0.0f) {
			ttl -= Time.deltaTime;
			if (ttl <= 0f) {
				ttl = -1f;
				EndNain (0f);
				nainAudio.gameObject.SetActive (false);
				gameObject.SetActive (false);
			}
		}

		//if your brick gets destroyed, you fly
		if (activeBrick != null && activeBrick.gameObject.activeSelf == false)
		{
			if (isFalling == false) {
				SmackedByObject ();
			}
		}

		if (hitDelay > 0f) {
			hitDelay -= Time.deltaTime;
		}

        //okay, physics time
        lastPosition = gameObject.transform.position;
        gameObject.transform.position += velocity * Time.deltaTime;
        gameObject.transform.Rotate(0f, 0f, angularVelocity * Time.deltaTime * 25f);

        velocity.y -= Settings.gravity * Settings.gameSpeed * Time.deltaTime * 20f * gravityScale;

        workingBounds.center = gameObject.transform.position;

		//is it colliding with any balls or bullets
		if (Ball.pool != null) {
			// Only active balls whose ttl is below zero count. Status effects are applied before
			// SmackedByObject, so a freezing ball sets isFrozen first and the smack then skips the
			// judder.
			for (int i = 0; i < Ball.pool.Length; i++)
			{
				if (Ball.pool[i].ttl < 0.0f && Ball.pool[i].gameObject.activeSelf == true)
				{
					if (Ball.pool[i].GetMovementBounds().Intersects(GetMovementBounds()))
					{
						SetStatusFromBall (Ball.pool [i]);

						SmackedByObject();
						Ball.pool[i].ResetBrickCollisionCount();

						Ball.pool [i].BallHasStruckSomething (0f);
					}
				}
			}

			// Only the first paddle is tested, and only inside the Ball.pool check; PaddleHit
			// ignores the overlap unless the character is moving down.
			if (GetMovementBounds ().Intersects (Paddle.pool [0].workingBounds) &&
			    Paddle.pool [0].gameObject.activeSelf == true) {
				PaddleHit ();
			}
		}
			
		//if it's supposed to emerge, scale up
		if (ttEmerge >= 0f) {
			ttEmerge -= Time.deltaTime;

			// Each frame has about a 1.2 × deltaTime chance of a glance, roughly once a second.
			// About 33% go left, half of the remaining rolls go right (about 34% overall), and the
			// rest recenter.
			if (UnityEngine.Random.value < Time.deltaTime * 1.2f) {
				if (UnityEngine.Random.value < 0.33) {
					rightRetina.transform.position = Utility.SetVectorX (rightRetina.transform.position, rightEye.transform.position.x - 0.02f);
					leftRetina.transform.position = Utility.SetVectorX (leftRetina.transform.position, leftEye.transform.position.x -  0.02f);

				}
				else if (UnityEngine.Random.value < 0.5) {
					rightRetina.transform.position = Utility.SetVectorX (rightRetina.transform.position, rightEye.transform.position.x + 0.02f);
					leftRetina.transform.position = Utility.SetVectorX (leftRetina.transform.position, leftEye.transform.position.x +  0.02f);

				}
				else {
					rightRetina.transform.position = Utility.SetVectorX (rightRetina.transform.position, rightEye.transform.position.x);
					leftRetina.transform.position = Utility.SetVectorX (leftRetina.transform.position, leftEye.transform.position.x);

				}
			}
			// End of emergence: stop watching anything, hide the mask and hand control to the idle
			// behaviour.
			if (ttEmerge <= 0f) {
				ttEmerge = -1f;
				SetWatchTarget(null, false);
				ShowEmergenceMask (false);
				animationState = "idle";
			}
		}

		//if eyes are not closed, do the eye thing
		if (eyesClosed == false) {
			// Blink cycle. After at least 0.2 seconds closed, the roll value × deltaTime < 0.05
			// always passes at 60 fps, because 1 × 0.0167 is under 0.05. Eyes then reopen for 0.5
			// to 10.5 seconds, so blinks last about 0.2 seconds; at frame times above 0.05 s the
			// chance falls to 0.05 / deltaTime.
			ttBlink -= Time.deltaTime;
			if (ttBlink >  0f) {
				leftBlink.SetActive (false);
				rightBlink.SetActive (false);
				leftEye.SetActive (true);
				rightEye.SetActive (true);

				leftBlinkJudder.SetActive (false);
				rightBlinkJudder.SetActive (false);
				leftEyeJudder.SetActive (true);
				rightEyeJudder.SetActive (true);
			}
			else {
				leftBlink.SetActive (true);
				rightBlink.SetActive (true);
				leftEye.SetActive (false);
				rightEye.SetActive (false);

				leftBlinkJudder.SetActive (true);
				rightBlinkJudder.SetActive (true);
				leftEyeJudder.SetActive (false);
				rightEyeJudder.SetActive (false);
				if (ttBlink < -0.2f) {
					if (UnityEngine.Random.value * Time.deltaTime < 0.05f) {
						ttBlink = 0.5f + UnityEngine.Random.value * 10f;
					}
				}
			}
		}

		//if eyes are closed, do that thing
		else {
			leftBlink.SetActive (true);
			rightBlink.SetActive (true);
			leftEye.SetActive (false);
			rightEye.SetActive (false);

			leftBlinkJudder.SetActive (true);
			rightBlinkJudder.SetActive (true);
			leftEyeJudder.SetActive (false);
			rightEyeJudder.SetActive (false);
		}

		if (ttReaction >= 0f) {
			ttReaction -= Time.deltaTime;
			// A reaction is not applied while the reset animation is still running.
			if (ttReaction <= 0f && animationState != "resetting...") {
				animationState = upcomingReaction;
				upcomingReaction = "";
				ttReaction = -1f;
			}
		}

		//animation stuff
		switch (animationState) {
			case "emerge":
				ShowEmergenceMask (true);
				Animate ("nainEmerge");
				SetRenderState (true);
				animationState = "none";
				// Replaces the 2-second value set by StartNain, so the glancing phase runs six
				// seconds from the first frame the character is shown.
				ttEmerge = 6.0f;
				break;

			case "reset":
				Animate ("nainResetAnimation");
				animationState = "resetting...";
				break;

			case "smacked":
				// overrideFalling is needed here because SmackedByObject has already set
				// isFalling, which would otherwise block the clip.
				Animate (Utility.ChooseRandomFromArray (validFallMoves), true);
				SetRenderState (true);
				ShowEmergenceMask (false);
				animationState = "falling";
				break;

			case "falling":
				if (UnityEngine.Random.value < 0.15f * Time.deltaTime) {
					Animate (Utility.ChooseRandomFromArray (validFallMoves), true);
				}

				//if falling really fast, yell and close eyes
				if (velocity.sqrMagnitude > 16f * 2f) {
					eyesClosed = true;
				}

				if (isScreaming == true) {
					if (nainAudio.IsPlaying () == false) {
						nainAudio.Play (validAudioScream);
						nainAudio.Loop ();
					}
				}
				else {
					eyesClosed = false;
				}
				break;

			case "heft":
				if (activeProjectile != null) {
					// Animator state names join a prefix with the aim move chosen from the
					// projectile's own list.
					Animate ("nainHeft" + Utility.ChooseRandomFromArray (activeProjectile.validAimMoves));
					animationState = "aiming";
				} else {
					animationState = "none";
				}
				break;

			case "afraid":
				Animate (Utility.ChooseRandomFromArray (validFearMoves));
				animationState = "keepBeingAfraid";
				break;

			case "dancing":
				Animate ("nainDance0");
				animationState = "none";
				break;

			case "aiming":
				// Keeps the eyes on the first paddle for as long as the aim lasts.
				trackingObject = Paddle.pool [0].gameObject;
				break;

			case "throwing":
				if (activeProjectile != null) {
					SetWatchTarget (activeProjectile.gameObject, false);
					Animate ("nainThrow" + Utility.ChooseRandomFromArray (activeProjectile.validAimMoves));
					animationState = "idle";
				} else {
					animationState = "idle";
				}
				break;
			case "laugh":
				Animate (Utility.ChooseRandomFromArray (validLaughMoves));
				animationState = "none";
				break;

			case "idle":
				// Each roll is a per-second rate times deltaTime: 0.2 gives about one idle move
				// every five seconds. The wave sets "none", which ends these idle rolls until
				// something sets another state.
				if (UnityEngine.Random.value < 0.2f * Time.deltaTime) {
					Animate (Utility.ChooseRandomFromArray (validIdleMoves));
				}
				if (UnityEngine.Random.value < 0.05f * Time.deltaTime) {
					animationState = "none";
					Animate ("nainWave");
				}
				if (UnityEngine.Random.value < 0.05f * Time.deltaTime) {
					animationState = "dancing";
				}
				if (UnityEngine.Random.value < 0.05f * Time.deltaTime) {
					if (canClick == true) {
						// The one-argument overload also marks the target as frightening, so a
						// nearby cursor or ball can switch the state to "afraid".
						SetWatchTarget(Main.mouseTrackingObject);
					}
					else {
						SetWatchTarget (Ball.GetRandomBallGameObject ());
					}
				}

				if (UnityEngine.Random.value < 0.05f * Time.deltaTime) {
					SetWatchTarget(null, false);
				}
				break;
		}

		if (trackingObject != null && trackingObject.activeSelf == false) {
			SetWatchTarget (null, false);
		}
		if (trackingObject != null && !isFrozen) {
			// Each retina sits scale / 40 units from its eye centre toward the target; at scale
			// 0.85 that offset is about 0.021 units.
			leftRetina.transform.position = leftEye.transform.position - (leftEye.transform.position - trackingObject.transform.position).normalized / (40f / scale);
			rightRetina.transform.position = rightEye.transform.position - (rightEye.transform.position - trackingObject.transform.position).normalized / (40f / scale);
			// SqrDistance below 3 means the target is within about 1.73 units of the collision
			// box; "keepBeingAfraid" stops the fear clip from restarting every frame.
			if (workingBounds.SqrDistance(trackingObject.transform.position) < 3f && animationState != "keepBeingAfraid" && afraidOfTrackedObject == true)
			{
				animationState = "afraid";
			}
		}

		// With bounces used up, the shake is held at full strength every frame and the babble clip
		// loops whenever no other clip is playing.
		if (bounceCount >= bounceCountMax && !isFrozen) {
			judderDistance = 1.0f;
			if (nainAudio.IsPlaying () == false) {
				nainAudio.Play (validAudioBabble);
				nainAudio.Loop ();
			}
		}

		UpdateJudder ();

		if (Main.clicking == true && canClick == true) {
			// Converts the mouse through the fourth camera in Camera.allCameras and flattens z so
			// the point can be compared with the collision box.
			Vector3 worldPos = Camera.allCameras [3].ScreenToWorldPoint (Input.mousePosition);
			worldPos.z = 0;
			bool shouldSmack = workingBounds.Contains (worldPos);

			// A 0.6-unit radius around the transform also counts as a click. canClick is cleared
			// afterwards, so only one click can knock the character down.
			if ((worldPos - transform.position).magnitude < 0.6f) {
				shouldSmack = true;
			}

			if (shouldSmack == true)
			{
				SmackedByObject ();
				canClick = false;
			}
		}
    }


    //helper functions
    public void SetAllLayers(string newLayer)
	{
		int intLayer = LayerMask.NameToLayer(newLayer);

		foreach (Transform child in GetComponentsInChildren<Transform>())
		{
			child.gameObject.layer = intLayer;
		}
	}

	public void SetAllSortingLayers (string newSortingLayer)
	{
		// Sets the layer on every renderer, moves both mask bounds onto the same layer, and then
		// claims a fresh block of 17 orders from the shared counter.
		foreach (SpriteRenderer child in activeRenderers) {
			child.sortingLayerID = SortingLayer.NameToID (newSortingLayer);
		}
		SpriteMask mask = emergenceMask.GetComponent<SpriteMask> ();
		mask.backSortingLayerID = SortingLayer.NameToID (newSortingLayer);
		mask.frontSortingLayerID = SortingLayer.NameToID (newSortingLayer);
		SetSortingOrder ();
	}

	/// <summary>
	/// Numeric sprite and eye commands. Case 2 restores the closed-hand sprites and open eyes;
	/// cases 8 and 9 reuse the single-hand cases. Each hand change is applied to the normal part
	/// and its judder copy together.
	/// </summary>
	public void ChangeSprite(int newState)
	{
		switch (newState) {
			case 0:
				//eyes open
				eyesClosed = false;
				break;

			case 1:
				//eyes closed
				eyesClosed = true;
				break;

			case 2:
				//reset every sprite
				eyesClosed = false;
				Utility.AssignRandomSprite (leftHand, validActiveSkintone, nainSprites, "nainHands");
				Utility.AssignRandomSprite (rightHand, validActiveSkintone, nainSprites, "nainHands");
				Utility.AssignRandomSprite (leftHandJudder, validActiveSkintone, nainSprites, "nainHands");
				Utility.AssignRandomSprite (rightHandJudder, validActiveSkintone, nainSprites, "nainHands");
				break;

			case 3:
				if (UnityEngine.Random.value < 0.15f) {
					eyesClosed = true;
				}
				break;

			//hand sprite changes
			case 4:
				//left hand open
				Utility.AssignRandomSprite (leftHand, validActiveSkintone, nainSprites, "nainHandsOpen");
				Utility.AssignRandomSprite (leftHandJudder, validActiveSkintone, nainSprites, "nainHandsOpen");
				break;

			case 5:
				//right hand open
				Utility.AssignRandomSprite (rightHand, validActiveSkintone, nainSprites, "nainHandsOpen");
				Utility.AssignRandomSprite (rightHandJudder, validActiveSkintone, nainSprites, "nainHandsOpen");
				break;

			case 6:
				//left hand closed
				Utility.AssignRandomSprite (leftHand, validActiveSkintone, nainSprites, "nainHands");
				Utility.AssignRandomSprite (leftHandJudder, validActiveSkintone, nainSprites, "nainHands");
				break;

			case 7:
				//right hand closed
				Utility.AssignRandomSprite (rightHand, validActiveSkintone, nainSprites, "nainHands");
				Utility.AssignRandomSprite (rightHandJudder, validActiveSkintone, nainSprites, "nainHands");
				break;

			case 8:
				//both hands open
				ChangeSprite (4);
				ChangeSprite (5);
				break;

			case 9:
				//both hands closed
				ChangeSprite (6);
				ChangeSprite (7);
				break;

			case 10:
				if (activeProjectile != null) {
					SetWatchTarget (activeProjectile.gameObject, false);
				}
				break;


			default:
				break;
		}
	}


	/// <summary>
	/// Calls the one-argument overload first, then replaces the fear flag that overload sets to
	/// true.
	/// </summary>
	void SetWatchTarget (GameObject otherObject, bool shouldTheNainBeTerrifiedOfThisThing)
	{
		SetWatchTarget (otherObject);
		afraidOfTrackedObject = shouldTheNainBeTerrifiedOfThisThing;
	}

	void SetWatchTarget (GameObject otherObject)
	{
		// A null target puts the retinas back at their eye centres so they look straight ahead.
		trackingObject = otherObject;
		afraidOfTrackedObject = true;
		if (otherObject == null) {
			leftRetina.transform.position = leftEye.transform.position;
			rightRetina.transform.position = rightEye.transform.position;
		}
	}

	public void Animate (string animationToPlay)
	{
		Animate (animationToPlay, false);
	}

	/// <summary>
	/// Requests are dropped while the object is inactive, while frozen, or while falling without
	/// overrideFalling. Before each clip, ChangeSprite(2) resets the eyes and hands so sprites from
	/// an earlier clip do not linger.
	/// </summary>
	void Animate (string animationToPlay, bool overrideFalling)
	{
		if (gameObject.activeSelf == false) {
			return;
		}

		if (isFrozen == true) {
			return;
		}

		if (isFalling == true && overrideFalling == false) {
			return;
		}

		if (workingAnimator.gameObject.activeSelf == true) {
			ChangeSprite (2);
			activeAnimation = animationToPlay;
			workingAnimator.Play (animationToPlay);
		}
	}

	public Bounds GetMovementBounds ()
	{
		// Swept box: if this frame moved from y 1.0 to 0.9, the returned box reaches from the
		// current box up to the old point.
		Bounds returnBounds = workingBounds;
		returnBounds.Encapsulate (lastPosition);
		return returnBounds;
	}


	void PaddleHit()
	{
		// Bounces only count while moving down and while the game is playing or its level timer
		// has run out. Rising through the paddle does nothing.
		if (velocity.y > 0f || (Main.globalMain.gameState != Main.GameStates.playing && Main.globalMain.gameState != Main.GameStates.levelTimerOver)) {
			return;
		}

		//reset any other object's brick collision count
		for (int i = 0; i < Ball.pool.Length; i++) {
			// Clears the stuck flag on every ball in the pool.
			Ball.pool [i].isStuck = false;
		}

		//bounce it up again
		velocity = Utility.SetVectorY(velocity, Mathf.Abs(velocity.y));

		if (isFrozen == true) {
			//add some spin and skitter, but also slow it down a little			
			velocity *= 0.85f;
			judderDistance = 0.0f;
		}
		else {
			//add some spin and skitter
			judderDistance = 1.0f;
		}

		// Spin follows how far the paddle moved since lastX, times 50, plus a random nudge between
		// -0.5 and 0.5.
		angularVelocity += 50f * (Paddle.pool [0].gameObject.transform.position.x - Paddle.pool [0].lastX) + (UnityEngine.Random.value - 0.5f);

		//accelerate it
		if (velocity.y < 6f * Settings.gameSpeed) {
			velocity = Utility.SetVectorY (velocity, 6f * Settings.gameSpeed);
		}

		//more reward on successive bounces
		Main.ModifyScore ((long)Mathf.Pow (2, (bounceCount)) * bounceValue);

		//spawn a "free" reward number centered on the Nain
		for (int i = 0; i < NumberCounter.pool.Length; i++)
		{
			if (NumberCounter.pool[i].gameObject.activeSelf == false)
			{
				// The number color shows bounces left: yellow on the last one, which also
				// multiplies upward speed by 1.2 when it is below 10, then green on the one
				// before, and blue otherwise. Only the first free counter is used; with none free,
				// the score still counts.
				if (bounceCountMax - bounceCount == 1) {
					if (velocity.y < 10f) {
						velocity = Utility.SetVectorY (velocity, velocity.y * 1.2f);
					}

					NumberCounter.pool[i].SetText(gameObject.transform, Mathf.Pow (2, (bounceCount)) * bounceValue, "bounce", new Color(1.0f, 1.0f, 0.5f),
					                              new Color(1.0f, 1.0f, 0.7f));
				}
				else if (bounceCountMax - bounceCount == 2) {
					NumberCounter.pool[i].SetText(gameObject.transform, Mathf.Pow (2, (bounceCount)) * bounceValue, "bounce", new Color(0.5f, 1.0f, 0.5f),
						new Color(0.7f, 1.0f, 0.7f));
				}
				else {
					NumberCounter.pool[i].SetText(gameObject.transform, Mathf.Pow (2, (bounceCount)) * bounceValue, "bounce", new Color(0.5f, 0.5f, 1.0f),
						new Color(0.7f, 0.7f, 1.0f));
				}
				
				break;
			}
		}

		ParticleBurst.FireNextParticleBurst (ParticleBurst.BurstTypes.smackUp, gameObject.transform, 8, scale * 0.5f);
		bounceCount++;

		if (isFrozen == true) {
			AudioManager.Play (validAudioFreezeBounce);
		}
		else {
			nainAudio.Play (validAudioHit);
			AudioManager.Play (validAudioBounce);
		}
	}

	//helpers
	void SetRenderState (bool newState)
	{
		foreach (SpriteRenderer renderer in activeRenderers) {
			renderer.enabled = newState;
		}
		if (newState == true) {
			lastPosition = gameObject.transform.position;
		}
	}

	void ShowEmergenceMask (bool newValue)
	{
		emergenceMask.SetActive (newValue);
	}

	public void SmackedByObject ()
	{
		SmackedByObject ("hit");
	}

	/// <summary>
	/// The 0.5-second hitDelay absorbs repeat hits from the same contact. The launch velocity is
	/// then x in [-0.5, 0.5] and y in [0, 1], with a spin between -10 and 10.
	/// </summary>
	public void SmackedByObject (string thingToSay) {
		if (hitDelay > 0f) {
			return;
		}
		// Resets the brick collision counts on every ball.
		Ball.ResetAllBrickCollisionCounts ();

		hitDelay = 0.5f;
		gravityScale = 1.0f;
		isFalling = true;
		SetAllSortingLayers ("sortNainsFalling");
		animationState = "smacked";
		ParticleBurst.FireNextParticleBurst (ParticleBurst.BurstTypes.smack, gameObject.transform, 8, scale * 0.5f);
		SaySomething (thingToSay);

		fullNain.transform.localPosition = Vector3.zero;
		// A frozen body gets no shake, so it falls as one rigid piece.
		if (isFrozen == true) {
			judderDistance = 0.0f;
		}
		else {
			judderDistance = 1.0f;
		}

		velocity = Utility.SetVectorXY (velocity, (UnityEngine.Random.value - 0.5f), UnityEngine.Random.value);

		angularVelocity = UnityEngine.Random.value * 20f - 10f;

		if (velocity.sqrMagnitude > 16f * 16f) {
			isScreaming = true;
		} else {
			isScreaming = false;
		}

		if (activeBrick != null) {
			activeBrick.activeNain = null;
			// The 2-second nainDelay is set on the freed brick.
			activeBrick.nainDelay = 2.0f;
			activeBrick = null;
		}
		if (activeProjectile != null) {
			activeProjectile.ReleaseProjectile ();
		}
	}

	public void SetStatusFromBall (Ball ballInQuestion)
	{
		// Explosive balls thaw and may light the trail, and freezing balls stop the trail and
		// freeze. Because freezing is checked second, a ball with both flags leaves the character
		// frozen.
		if (ballInQuestion.isExplosive != 0) {
			if (Settings.screenshake > 0.25f) {
				workingBurningTrail.Play ();
			}
			SetFrozenStatus (false);
		}
		if (ballInQuestion.isFrozen != 0) {
			workingBurningTrail.Stop ();
			SetFrozenStatus (true);
		}
		if (ballInQuestion.isShock != 0) {
			ShockNain ();
		}
	}

	void SetFrozenStatus (bool newStatus)
	{
		if (newStatus == true) {
			// The cyan tint skips the emergence mask. Disabling the Animator holds the current
			// pose, and zeroing fullNain undoes any offset the pose left behind.
			foreach (SpriteRenderer child in activeRenderers) {
				if (child.gameObject != emergenceMask) {
					child.color = new Color (0.6f, 1.0f, 1.0f);
				}
			}

			fullNain.transform.localPosition = Vector3.zero;
			workingAnimator.enabled = false;
			isFrozen = true;

		} else {
			foreach (SpriteRenderer child in activeRenderers) {
				if (child.gameObject != emergenceMask) {
					child.color = new Color (1.0f, 1.0f, 1.0f);
				}
				// Switching to "smacked" on thaw restarts a fall clip, now that the Animator is
				// running again.
				animationState = "smacked";
			}

			isFrozen = false; 
			workingAnimator.enabled = true;
		}
	}

	public void CaughtInExplosion (Transform workingTransform)
	{
		// hitDelay is zeroed first so an explosion lands even just after another hit. The fall
		// settings are then applied again after SmackedByObject has set them.
		hitDelay = 0.0f;
		SmackedByObject ();
		
		Animate (Utility.ChooseRandomFromArray(validFallMoves), true);

		hitDelay = 0.5f;
		gravityScale = 1.0f;
		isFalling = true;
		SetAllSortingLayers ("sortNainsFalling");

		fullNain.transform.localPosition = Vector3.zero;
		// Guarantees at least 0.5 units per second of upward speed before the push is added.
		if (velocity.y < 0.5f) {
			velocity = Utility.SetVectorY (velocity, 0.5f);
		}

		if (Settings.screenshake > 0.25f) {
			workingBurningTrail.Play ();
		}

		//send him flying in the opposite direction
		if (UnityEngine.Random.value < 0.15f) {
			velocity = Utility.ShiftVectorXY (velocity, (transform.position.x - workingTransform.position.x) * 3.0f, (UnityEngine.Random.value + 0.5f) * 20f);
			angularVelocity = UnityEngine.Random.value * 60f - 30f;
		}
		else {
			velocity = Utility.ShiftVectorXY (velocity, transform.position.x - workingTransform.position.x, UnityEngine.Random.value + 0.5f);

			angularVelocity = UnityEngine.Random.value * 20f - 10f;
		}

		// Unlike SmackedByObject, this only ever turns screaming on and never clears it.
		if (velocity.sqrMagnitude > 16f * 16f) {
			isScreaming = true;
		}

		if (activeBrick != null) {
			activeBrick.activeNain = null;
			activeBrick.nainDelay = 2.0f;
			activeBrick = null;
		}
		if (activeProjectile != null) {
			activeProjectile.ReleaseProjectile ();
		}
	}

	public void PutOnTopOf (Transform targetTransform, float targetHeight)
	{
		PutOnTopOf (targetTransform, 0f, targetHeight);
	}

	public void PutOnTopOf (Transform targetTransform, float targetHorizontalShift, float targetHeight)
	{
		// x is uniform in [target.x - shift, target.x + shift], and y is target.y + 0.354 × scale
		// + targetHeight. At scale 0.85 with height 0.2 it stands about 0.501 above.
		transform.position = Utility.SetVectorXY (transform.position, UnityEngine.Random.value * 2f * targetHorizontalShift + targetTransform.position.x - targetHorizontalShift, targetTransform.position.y + standHeight * scale + targetHeight);
	}

	public void PutOnTopOf (Vector3 [] corners)
	{
		// Only acts when exactly four corners are given; any other count leaves the position
		// unchanged.
		if (corners.Length == 4) {
			transform.position = Utility.SetVectorXY (transform.position, corners [1].x + workingBounds.extents.x + UnityEngine.Random.value * 2f * (corners [2].x - workingBounds.extents.x), corners [1].y + standHeight * scale);
		}
	}

	public void PutOnTopOf (Transform targetTransform, Vector3 [] corners)
	{
		if (corners.Length == 4) {
			// Shift is half the corner span minus the full width of this character's box, and
			// height is half the y of corners[1].
			PutOnTopOf (targetTransform, (corners [3].x - corners [0].x) / 2f - workingBounds.extents.x * 2f, corners [1].y / 2f);
		}
	}

	public void PutOnTopOf (Transform targetTransform, Bounds targetBounds)
	{
		// Using half-width minus this box's half-width keeps the random x inside the target's
		// width.
		PutOnTopOf (targetTransform, targetBounds.extents.x - workingBounds.extents.x, targetBounds.extents.y);
	}

	public static bool NainsFalling ()
	{
		// Counts only live instances; a pooled, inactive instance with a stale isFalling is
		// ignored.
		foreach (Nain nainInQuestion in Nain.pool) {
			if (nainInQuestion.isFalling == true && nainInQuestion.isLive == true) {
				return true;
			}
		}
		return false;
	}

	//Pool controlling functions
	public static void Initialize (int newSize)
	{

		// Destroys every object tagged "Nain", including any earlier pool, before building the new
		// one.
		GameObject[] objectsToRemove = GameObject.FindGameObjectsWithTag ("Nain");
		foreach (GameObject objectToRemove in objectsToRemove) {
			Destroy (objectToRemove);
		}

		pool = new Nain[newSize];

		Nain templateNain = PrefabManager.GetPrefab<Nain> ("Nain");

		for (int i = 0; i < newSize; i++) {
			// New instances start parked at y -20. InstantiateGameObject finds their parts and
			// deactivates them until they are needed.
			pool [i] = Instantiate (templateNain, new Vector3 (0f, -20f, 0f), Quaternion.identity);
			pool [i].InstantiateGameObject ();
		}

	}

	public static void AllNainsDoSomething (string newBehavior, float startingDelay, float endingDelay)
	{
		AllNainsDoSomething (newBehavior, startingDelay, endingDelay, true);
	}

	public static void AllNainsDoSomething (string newBehavior, float startingDelay, float endingDelay, bool dropEverything)
	{
		// Only live, standing instances take part. The behaviour is queued through ttReaction
		// rather than applied at once, so each one reacts after its own delay.
		for (int i = 0; i < Nain.pool.Length; i++)
		{
			if (Nain.pool[i].isLive == true && Nain.pool[i].isFalling == false) {
				Nain.pool [i].animationState = "none";

				// Shortening emergence to 0.0001 ends it on the next Update, which would set
				// "idle"; the queued reaction replaces that once its delay runs out.
				if (Nain.pool [i].ttEmerge > 0) {
					Nain.pool [i].ttEmerge = 0.0001f;
					Nain.pool [i].Animate ("nainIdleStill");
				}

				if (dropEverything == true) {
					if (Nain.pool [i].activeProjectile != null) {
						Nain.pool [i].activeProjectile.ThrowProjectile (Paddle.pool [0]);
					}
				}
				// Delay is startingDelay plus a random share of endingDelay: with 1 and 2, each
				// reaction fires between 1 and 3 seconds later.
				Nain.pool [i].ttReaction = startingDelay + UnityEngine.Random.value * endingDelay;
				Nain.pool [i].upcomingReaction = newBehavior;
			}
		}
	}

	public void SetSortingOrder ()
	{
		// Wrapping past 30000 keeps the orders within the 16-bit range Unity uses for sorting
		// order.
		if (layerOrder > 30000) {
			layerOrder = 0;

		}
		SpriteMask emergenceMaskSpriteMask = emergenceMask.GetComponent<SpriteMask> ();
		// The mask's back bound is the base order and its front bound is base + 17, so it clips
		// exactly this instance's block.
		emergenceMaskSpriteMask.backSortingOrder = layerOrder;

		fullNain.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder;
		torso.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 1;
		pants.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 2;
		belt.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 3;
		leftFoot.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 4;
		rightFoot.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 4;
		head.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 5;
		leftEyebrow.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 12;
		rightEyebrow.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 13;
		beard.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 6;
		hat.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 7;
		leftBlink.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 9;
		rightBlink.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 9;
		leftEye.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 8;
		rightEye.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 9;
		leftRetina.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 10;
		rightRetina.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 11;
		nose.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 14;
		leftHand.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 15;
		rightHand.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 16;

		// The judder copies use the same offsets as the visible parts they mirror.
		fullJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder;
		torsoJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 1;
		pantsJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 2;
		beltJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 3;
		leftFootJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 4;
		rightFootJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 4;
		headJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 5;
		leftEyebrowJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 12;
		rightEyebrowJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 13;
		beardJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 6;
		hatJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 7;
		leftBlinkJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 9;
		rightBlinkJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 9;
		leftEyeJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 8;
		rightEyeJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 9;
		leftRetinaJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 10;
		rightRetinaJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 11;
		noseJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 14;
		leftHandJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 15;
		rightHandJudder.GetComponent<SpriteRenderer> ().sortingOrder = layerOrder + 16;
		layerOrder += 17;

		emergenceMaskSpriteMask.frontSortingOrder = layerOrder;
	}

	public void InstantiateGameObject ()
	{
		// The audio source is created only once per instance and kept across reuse; each call
		// rolls a new pitch bend between -0.15 and +0.15.
		if (nainAudio == null) {
			nainAudio = Instantiate (PrefabManager.GetPrefab<AudioSourceAdvanced> ("AudioSourceAdvanced"), Vector3.zero, Quaternion.identity);
			nainAudio.name = "audioSourceNain";
			nainAudio.SetDopplerNain (this);
			nainAudio.gameObject.SetActive (false);
		}
		nainAudio.PitchBend = UnityEngine.Random.value * 0.3f - 0.15f;

		shouldRecycle = true;
		activeRenderers = gameObject.GetComponentsInChildren<SpriteRenderer> (true);
		// These child paths must exist in the prefab; if Find returns null, reading .gameObject
		// throws.
		emergenceMask = gameObject.transform.Find ("nainObject/emergenceMask").gameObject;
		isLive = false;
		gameObject.SetActive (false);
		workingAnimator = transform.GetChild (0).gameObject.GetComponent<Animator> ();
		// Keeps the Animator's state when the object is disabled, so a pooled instance comes back
		// in the pose it left.
		workingAnimator.keepAnimatorControllerStateOnDisable = true;

		if (UnityEngine.Random.value < southpawChance) {
			southpaw = -1;
			grabbingHand = gameObject.transform.Find ("nainObject/nainRightHand").gameObject;
		} else {
			southpaw = 1;
			grabbingHand = gameObject.transform.Find ("nainObject/nainLeftHand").gameObject;
		}

		fullNain = transform.Find ("nainObject").gameObject;
		leftEye = transform.Find ("nainObject/nainFace/nainLeftEye").gameObject;
		rightEye = transform.Find ("nainObject/nainFace/nainRightEye").gameObject;
		leftEyebrow = transform.Find ("nainObject/nainFace/nainLeftEyebrow").gameObject;
		rightEyebrow = transform.Find ("nainObject/nainFace/nainRightEyebrow").gameObject;
		leftRetina = transform.Find ("nainObject/nainFace/nainLeftEye/nainRetina").gameObject;
		rightRetina = transform.Find ("nainObject/nainFace/nainRightEye/nainRetina").gameObject;
		leftBlink = transform.Find ("nainObject/nainFace/nainLeftBlink").gameObject;
		leftHand = transform.Find ("nainObject/nainLeftHand").gameObject;
		rightBlink = transform.Find ("nainObject/nainFace/nainRightBlink").gameObject;
		rightHand = transform.Find ("nainObject/nainRightHand").gameObject;
		head = transform.Find ("nainObject/nainFace").gameObject;
		torso = transform.Find ("nainObject/nainTorso").gameObject;
		pants = transform.Find ("nainObject/nainPants").gameObject;
		belt = transform.Find ("nainObject/nainBelt").gameObject;
		beard = transform.Find ("nainObject/nainFace/nainBeard").gameObject;
		hat = transform.Find ("nainObject/nainFace/nainHat").gameObject;
		nose = transform.Find ("nainObject/nainFace/nainNose").gameObject;
		leftFoot = transform.Find ("nainObject/nainLeftFoot").gameObject;
		rightFoot = transform.Find ("nainObject/nainRightFoot").gameObject;

		fullJudder = transform.Find ("nainObjectJudder").gameObject;
		leftEyeJudder = transform.Find ("nainObjectJudder/nainFace/nainLeftEye").gameObject;
		rightEyeJudder = transform.Find ("nainObjectJudder/nainFace/nainRightEye").gameObject;
		leftEyebrowJudder = transform.Find ("nainObjectJudder/nainFace/nainLeftEyebrow").gameObject;
		rightEyebrowJudder = transform.Find ("nainObjectJudder/nainFace/nainRightEyebrow").gameObject;
		leftRetinaJudder = transform.Find ("nainObjectJudder/nainFace/nainLeftEye/nainRetina").gameObject;
		rightRetinaJudder = transform.Find ("nainObjectJudder/nainFace/nainRightEye/nainRetina").gameObject;
		leftBlinkJudder = transform.Find ("nainObjectJudder/nainFace/nainLeftBlink").gameObject;
		leftHandJudder = transform.Find ("nainObjectJudder/nainLeftHand").gameObject;
		rightBlinkJudder = transform.Find ("nainObjectJudder/nainFace/nainRightBlink").gameObject;
		rightHandJudder = transform.Find ("nainObjectJudder/nainRightHand").gameObject;
		headJudder = transform.Find ("nainObjectJudder/nainFace").gameObject;
		torsoJudder = transform.Find ("nainObjectJudder/nainTorso").gameObject;
		pantsJudder = transform.Find ("nainObjectJudder/nainPants").gameObject;
		beltJudder = transform.Find ("nainObjectJudder/nainBelt").gameObject;
		beardJudder = transform.Find ("nainObjectJudder/nainFace/nainBeard").gameObject;
		hatJudder = transform.Find ("nainObjectJudder/nainFace/nainHat").gameObject;
		noseJudder = transform.Find ("nainObjectJudder/nainFace/nainNose").gameObject;
		leftFootJudder = transform.Find ("nainObjectJudder/nainLeftFoot").gameObject;
		rightFootJudder = transform.Find ("nainObjectJudder/nainRightFoot").gameObject;

		// Nineteen slots for the judder parts plus one for shaking the whole body.
		judderShifts = new Vector3[20];
		for (int j = 0; j < judderShifts.Length; j++) {
			judderShifts [j] = Vector3.zero;
		}

		SetAllSortingLayers ("sortNains");
		SetSortingOrder ();

		transform.localScale = new Vector3 (scale, scale, scale);

		if (workingBurningTrail == null) {
			// The trail is created once, then re-parented and moved onto this object on every
			// call.
			workingBurningTrail = Instantiate (PrefabManager.GetPrefab ("BurningTrail"), new Vector3 (0.0f, 0.0f, 0.0f), Quaternion.identity).GetComponent<ParticleSystem> ();
		}
		workingBurningTrail.transform.parent = gameObject.transform;
		workingBurningTrail.transform.position = Utility.SetVectorXY(workingBurningTrail.transform.position, gameObject.transform.position.x, gameObject.transform.position.y);
		workingBurningTrail.Stop ();

		// Ends by resetting motion and state. StartNain makes the character live, though the
		// object itself stays inactive here.
		StartNain ();
	}

	private void SaveOriginalTransforms()
	{
		// Creates new scene objects on every call. RestoreOriginalTransforms depends on this
		// snapshot and on activeRenderers keeping the same length and order.
		originalPositions = new GameObject[activeRenderers.Length];
		for (int j = 0; j < activeRenderers.Length; j++) {
			originalPositions [j] = new GameObject ();
			originalPositions [j].transform.localPosition = Utility.ShiftVector (activeRenderers [j].gameObject.transform.localPosition, 0, 0, 0);
			originalPositions [j].transform.rotation = new Quaternion (activeRenderers [j].gameObject.transform.rotation.x, activeRenderers [j].gameObject.transform.rotation.y, activeRenderers [j].gameObject.transform.rotation.z, activeRenderers [j].gameObject.transform.rotation.w);
			originalPositions [j].transform.localScale = Utility.ShiftVector (activeRenderers [j].gameObject.transform.localScale, 0, 0, 0);
		}
	}

	private void RestoreOriginalTransforms()
	{
		for (int j = 0; j < activeRenderers.Length; j++) {
			activeRenderers [j].transform.localPosition = Utility.ShiftVector (originalPositions [j].gameObject.transform.localPosition, 0, 0, 0);
			activeRenderers [j].transform.rotation = new Quaternion (originalPositions [j].gameObject.transform.rotation.x, originalPositions [j].gameObject.transform.rotation.y, originalPositions [j].gameObject.transform.rotation.z, originalPositions [j].gameObject.transform.rotation.w);
			activeRenderers [j].transform.localScale = Utility.ShiftVector (originalPositions [j].gameObject.transform.localScale, 0, 0, 0);
		}
	}

	/// <summary>
	/// Updates only the stored scale and the transform; the collision box extents keep the values
	/// set in Start.
	/// </summary>
	public void Rescale (float newScale)
	{
		scale = newScale;
		Rescale ();
	}

	public void Rescale()
	{
		transform.localScale = new Vector3 (scale, scale, scale);
	}

	public void StartNain ()
	{
		// Prepares a pooled instance for reuse. It stops all motion, lets go of any projectile and
		// brick, picks a new look, and queues "emerge"; the sprites stay hidden until that state
		// shows them on the next Update.
		isLive = true;
		nainAudio.gameObject.SetActive (true);
		velocity.Set (0f, 0f, 0f);
		gameObject.transform.rotation = Quaternion.identity;

		angularVelocity = 0.0f;
		gravityScale = 0.0f;
		hitDelay = 0.0f;
		if (activeProjectile != null) {
			activeProjectile.ReleaseProjectile ();
		}
		if (activeBrick != null) {
			activeBrick.activeNain = null;
			activeBrick = null;
		}

		UpdateSprites ();
		SetAllSortingLayers ("sortNains");

		hasGreetedYou = false;
		isFalling = false;
		isScreaming = false;
		projectileCreateChance = 0.001f;
		projectileThrowChance = 0.001f;
		bounceCount = 0;
		ttBlink = UnityEngine.Random.value * 6f;

		eyesClosed = false;
		animationState = "emerge"; 
		ttEmerge = 2.0f;
		ttReaction = -1f;
		upcomingReaction = "";

		SetRenderState (false);
	}


	/// <summary>
	/// Finds the parts first, then overwrites serialized fields from JSON, then rebuilds every
	/// derived array. CloneFromTemplate passes "{}", which leaves the copied fields untouched and
	/// only rebuilds.
	/// </summary>
	public void SetFromJson (string incomingJson)
	{
		InstantiateGameObject ();

		JsonUtility.FromJsonOverwrite (incomingJson, this);

		string [] projectileNames = validProjectileString.Split (","[0]);
		validProjectiles = new Projectile [projectileNames.Length];

		//bounceCountMax stuff
		if (bounceCountMaxBaseline < 0) {
			bounceCountMaxBaseline = bounceCountMax;
		}
		else {
			bounceCountMax = bounceCountMaxBaseline;
		}

		// Difficulty changes the bounce limit: from a baseline of 3, difficulty 0.4 takes two away
		// (below 0.5 and below 0.75), giving 1, while 1.6 adds two, giving 5. The result never
		// drops below 1.
		if (Settings.difficultyLevel < 0.25f) {
			bounceCountMax--;
		}
		if (Settings.difficultyLevel < 0.5f) {
			bounceCountMax--;
		}
		if (Settings.difficultyLevel < 0.75f) {
			bounceCountMax--;
		}
		
		if (Settings.difficultyLevel > 1.25f) {
			bounceCountMax++;
		}
		if (Settings.difficultyLevel > 1.5f) {
			bounceCountMax++;
		}
		if (Settings.difficultyLevel > 1.75f) {
			bounceCountMax++;
		}
		if (bounceCountMax < 1) {
			bounceCountMax = 1;
		}


		//assign valid projectiles
		for (int i = 0; i < projectileNames.Length; i++) {
			for (int j = 0; j < Projectile.templates.Length; j++) {
				if (projectileNames [i] == Projectile.templates [j].projectileName) {
					validProjectiles [i] = Projectile.templates [j];
				}
			}
		}

		//clothing
		validTorsos = validTorsoString.Split (","[0]);
		validBelts = validBeltString.Split (","[0]);
		validPants = validPantString.Split (","[0]);
		validShoes = validShoeString.Split (","[0]);
		validBeards = validBeardString.Split (","[0]);
		validSkintones = validSkintoneString.Split (","[0]);
		validEyeballs = validEyeballString.Split (","[0]);
		validEyebrows = validEyebrowString.Split (","[0]);
		validRetinas = validRetinaString.Split (","[0]);
		validHats = validHatString.Split (","[0]);
		validNoses = validNoseString.Split (","[0]);

		//behaviors
		validDanceMoves = validDanceMoveString.Split (","[0]);
		for (int i = 0; i < validDanceMoves.Length; i++) {
			validDanceMoves [i] = "nainDance" + validDanceMoves [i];
		}
		validAimMoves = validAimMoveString.Split (","[0]);
		for (int i = 0; i < validAimMoves.Length; i++) {
			validAimMoves [i] = "nainAim" + validAimMoves [i];
		}
		validFearMoves = validFearMoveString.Split (","[0]);
		for (int i = 0; i < validFearMoves.Length; i++) {
			validFearMoves [i] = "nainFear" + validFearMoves [i];
		}
		validLaughMoves = validLaughMoveString.Split (","[0]);
		for (int i = 0; i < validLaughMoves.Length; i++) {
			validLaughMoves [i] = "nainLaugh" + validLaughMoves [i];
		}
		validFallMoves = validFallMoveString.Split (","[0]);
		for (int i = 0; i < validFallMoves.Length; i++) {
			validFallMoves [i] = "nainFalling" + validFallMoves [i];
		}

		validIdleMoves = validIdleMoveString.Split (","[0]);
		for (int i = 0; i < validIdleMoves.Length; i++) {
			validIdleMoves [i] = "nainIdle" + validIdleMoves [i];
		}

		//deal with powerup overrides, which are limited by how we store information in the resulting json file
		//each powerup survival chance is stored in a completely different place than any of the other nain creation info to make room for picking them from a list
		if (powerupOverrideNames != "") {
			powerupOverrideNamesArray = powerupOverrideNames.Split (","[0]);
			string [] tmpFloats = powerupOverrideOdds.Split (","[0]);
			powerupOverrideOddsArray = new float [tmpFloats.Length];
			float tmpFloat = 0f;
			for (int i = 0; i < tmpFloats.Length; i++) {
				tmpFloat += float.Parse (tmpFloats [i], CultureInfo.InvariantCulture.NumberFormat);
				powerupOverrideOddsArray [i] = tmpFloat;
			}
		} else {
			powerupOverrideNamesArray = null;
			powerupOverrideOddsArray = null;
		}

		//audio
		validAudioHit = AudioManager.GetClipsFromNames (validAudioStringHit);
		validAudioFall = AudioManager.GetClipsFromNames (validAudioStringFall);
		validAudioScream = AudioManager.GetClipsFromNames (validAudioStringScream);
		validAudioLaugh = AudioManager.GetClipsFromNames (validAudioStringLaugh);
		validAudioBabble = AudioManager.GetClipsFromNames (validAudioStringBabble);
		validAudioIdle = AudioManager.GetClipsFromNames (validAudioStringIdle);
		validAudioBounce = AudioManager.GetClipsFromNames (validAudioStringBounce);
		validAudioFreezeBounce = AudioManager.GetClipsFromNames (validAudioStringFreezeBounce);
		validAudioHello = AudioManager.GetClipsFromNames (validAudioStringHello);
		// Leaves the instance inactive and not live; StartNain brings it into play later.
		nainAudio.gameObject.SetActive (false);

		//boringness
		UpdateSprites ();
		isLive = false;
		gameObject.SetActive (false);
	}

	//when we serialize and store a Nain, some of its machinery is dumped, including information on what sprites it's using. This function restores that functionality
	void UpdateSprites ()
	{
		//if our torso is null, we didn't unserialize this correctly
		if (validTorsos == null || validTorsos.Length == 0) {
			return;
		}

		string newSprite = validTorsos [(int)Mathf.Floor (UnityEngine.Random.value * (validTorsos.Length - 0.000001f))];
		for (int i = 0; i < Nain.nainSprites.Length; i++) {
			if (Nain.nainSprites [i].name == ("nainTorsos_" + newSprite)) {
				torso.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				torsoJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				break;
			}
		}

		//if our belt is null, we didn't unserialize it correctly
		if (validBelts == null) {
			return;
		}
		newSprite = validBelts [(int)Mathf.Floor (UnityEngine.Random.value * (validBelts.Length - 0.000001f))];
		for (int i = 0; i < Nain.nainSprites.Length; i++) {
			if (Nain.nainSprites [i].name == ("nainBelts_" + newSprite)) {
				belt.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				beltJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				break;
			}
		}

		//if our pants are null, we didn't unserialize it correctly
		if (validPants == null) {
			return;
		}
		newSprite = validPants [(int)Mathf.Floor (UnityEngine.Random.value * (validPants.Length - 0.000001f))];
		for (int i = 0; i < Nain.nainSprites.Length; i++) {
			if (Nain.nainSprites [i].name == ("nainPants_" + newSprite)) {
				pants.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				pantsJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				break;
			}
		}


		//if our beard is null, we didn't unserialize it correctly
		if (validBeards == null) {
			return;
		}
		newSprite = validBeards [(int)Mathf.Floor (UnityEngine.Random.value * (validBeards.Length - 0.000001f))];
		for (int i = 0; i < Nain.nainSprites.Length; i++) {
			if (Nain.nainSprites [i].name == ("nainBeards_" + newSprite)) {
				beard.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				beardJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				break;
			}
		}


		//if our hats are null, we didn't unserialize it correctly
		if (validHats == null) {
			return;
		}
		newSprite = validHats [(int)Mathf.Floor (UnityEngine.Random.value * (validHats.Length - 0.000001f))];
		for (int i = 0; i < Nain.nainSprites.Length; i++) {
			if (Nain.nainSprites [i].name == ("nainHats_" + newSprite)) {
				hat.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				hatJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				break;
			}
		}


		//if our nose is null, we didn't unserialize it correctly
		if (validNoses == null) {
			return;
		}
		newSprite = validNoses [(int)Mathf.Floor (UnityEngine.Random.value * (validNoses.Length - 0.000001f))];
		for (int i = 0; i < Nain.nainSprites.Length; i++) {
			if (Nain.nainSprites [i].name == ("nainNoses_" + newSprite)) {
				nose.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				noseJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				break;
			}
		}

		//if our shoes are null, we didn't unserialize it correctly
		if (validShoes == null) {
			return;
		}
		newSprite = validShoes [(int)Mathf.Floor (UnityEngine.Random.value * (validShoes.Length - 0.000001f))];
		for (int i = 0; i < Nain.nainSprites.Length; i++) {
			if (Nain.nainSprites [i].name == ("nainShoes_" + newSprite)) {
				leftFoot.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				rightFoot.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				// One sprite is shared by both feet and flipped on the right side; the hands below
				// do the same.
				rightFoot.GetComponent<SpriteRenderer> ().flipX = true;
				leftFootJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				rightFootJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				rightFootJudder.GetComponent<SpriteRenderer> ().flipX = true;
				break;
			}
		}


		//if our skintone is null, we didn't unserialize it correctly
		if (validSkintones == null) {
			return;
		}
		validActiveSkintone = new string[1];
		validActiveSkintone [0] = validSkintones [(int)Mathf.Floor (UnityEngine.Random.value * (validSkintones.Length - 0.000001f))];
		// No break in this loop, because it must find both the hand and the head sprite for the
		// same skintone.
		for (int i = 0; i < Nain.nainSprites.Length; i++) {
			if (Nain.nainSprites [i].name == "nainHands_" + validActiveSkintone [0]) {
				leftHand.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				rightHand.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				rightHand.GetComponent<SpriteRenderer> ().flipX = true;
				leftHandJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				rightHandJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				rightHandJudder.GetComponent<SpriteRenderer> ().flipX = true;
			} else if (Nain.nainSprites [i].name == "nainHeads_" + validActiveSkintone [0]) {
				head.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				headJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
			}
		}


		//if our eyeballs are null, we didn't unserialize it correctly
		if (validEyeballs == null) {
			return;
		}
		newSprite = validEyeballs [(int)Mathf.Floor (UnityEngine.Random.value * (validEyeballs.Length - 0.000001f))];
		for (int i = 0; i < Nain.nainSprites.Length; i++) {
			if (Nain.nainSprites [i].name == "nainEyeballs_" + newSprite) {
				leftEye.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				rightEye.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				leftEyeJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				rightEyeJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				break;
			}
		}


		//if our eyebrows are null, we didn't unserialize it correctly
		if (validEyebrows == null) {
			return;
		}
		newSprite = validEyebrows [(int)Mathf.Floor (UnityEngine.Random.value * (validEyebrows.Length - 0.000001f))];
		for (int i = 0; i < Nain.nainSprites.Length; i++) {
			if (Nain.nainSprites [i].name == "nainEyebrows_" + newSprite) {
				leftEyebrow.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				rightEyebrow.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				leftEyebrowJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				rightEyebrowJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				break;
			}
		}


		//if our retinas are null, we didn't unserialize it correctly
		if (validRetinas == null) {
			return;
		}
		newSprite = validRetinas [(int)Mathf.Floor (UnityEngine.Random.value * (validRetinas.Length - 0.000001f))];
		for (int i = 0; i < Nain.nainSprites.Length; i++) {
			if (Nain.nainSprites [i].name == "nainRetinas_" + newSprite) {
				leftRetina.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				rightRetina.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				leftRetinaJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				rightRetinaJudder.GetComponent<SpriteRenderer> ().sprite = Nain.nainSprites [i];
				return;
			}
		}
	}

	/// <summary>
	/// judderStep gains about two frames' worth of time per Update; at 60 fps it passes 0.015 every
	/// frame, so new offsets are drawn each frame. Each judder part then lerps toward its real part
	/// plus its offset by judderStep / judderSpeed, about 0.22 in that case.
	/// </summary>
	private void UpdateJudder()
	{
		//animate the spring
		if (judderDistance > 0f) {
			fullJudder.SetActive (true);
			judderStep = Mathf.Repeat (judderStep + Time.deltaTime, 0.1f);
			judderStep += Time.deltaTime;
			if (judderStep > judderSpeed) {
				judderStep = Mathf.Repeat (judderStep, judderSpeed);
				for (int i = 0; i < judderShifts.Length - 1; i++) {
					judderShifts [i] = UnityEngine.Random.insideUnitSphere * judderDistance * judderIntensity;
				}
				judderShifts [19] = UnityEngine.Random.insideUnitSphere * judderDistance * judderIntensity / 2f;
			}

			leftEyeJudder.transform.position = Vector3.Lerp (leftEyeJudder.transform.position, leftEye.transform.position + judderShifts [0], judderStep / judderSpeed);
			rightEyeJudder.transform.position = Vector3.Lerp (rightEyeJudder.transform.position, rightEye.transform.position + judderShifts [1], judderStep / judderSpeed);

			leftEyebrowJudder.transform.position = Vector3.Lerp (leftEyebrowJudder.transform.position, leftEyebrow.transform.position + judderShifts [2], judderStep / judderSpeed);
			rightEyebrowJudder.transform.position = Vector3.Lerp (rightEyebrowJudder.transform.position, rightEyebrow.transform.position + judderShifts [3], judderStep / judderSpeed);

			leftHandJudder.transform.position = Vector3.Lerp (leftHandJudder.transform.position, leftHand.transform.position + judderShifts [4], judderStep / judderSpeed);
			rightHandJudder.transform.position = Vector3.Lerp (rightHandJudder.transform.position, rightHand.transform.position + judderShifts [5], judderStep / judderSpeed);

			headJudder.transform.position = Vector3.Lerp (headJudder.transform.position, head.transform.position + judderShifts [6], judderStep / judderSpeed);

			leftRetinaJudder.transform.position = Vector3.Lerp (leftRetinaJudder.transform.position, leftRetina.transform.position + judderShifts [7], judderStep / judderSpeed);
			rightRetinaJudder.transform.position = Vector3.Lerp (rightRetinaJudder.transform.position, rightRetina.transform.position + judderShifts [8], judderStep / judderSpeed);

			leftBlinkJudder.transform.position = Vector3.Lerp (leftBlinkJudder.transform.position, leftBlink.transform.position + judderShifts [9], judderStep / judderSpeed);
			rightBlinkJudder.transform.position = Vector3.Lerp (rightBlinkJudder.transform.position, rightBlink.transform.position + judderShifts [10], judderStep / judderSpeed);

			torsoJudder.transform.position = Vector3.Lerp (torsoJudder.transform.position, torso.transform.position + judderShifts [11], judderStep / judderSpeed);
			beltJudder.transform.position = Vector3.Lerp (beltJudder.transform.position, belt.transform.position + judderShifts [12], judderStep / judderSpeed);
			pantsJudder.transform.position = Vector3.Lerp (pantsJudder.transform.position, pants.transform.position + judderShifts [13], judderStep / judderSpeed);
			beardJudder.transform.position = Vector3.Lerp (beardJudder.transform.position, beard.transform.position + judderShifts [14], judderStep / judderSpeed);
			hatJudder.transform.position = Vector3.Lerp (hatJudder.transform.position, hat.transform.position + judderShifts [15], judderStep / judderSpeed);
			noseJudder.transform.position = Vector3.Lerp (noseJudder.transform.position, nose.transform.position + judderShifts [16], judderStep / judderSpeed);
			leftFootJudder.transform.position = Vector3.Lerp (leftFootJudder.transform.position, leftFoot.transform.position + judderShifts [17], judderStep / judderSpeed);
			rightFootJudder.transform.position = Vector3.Lerp (rightFootJudder.transform.position, rightFoot.transform.position + judderShifts [18], judderStep / judderSpeed);

			// Whole-body shaking uses the half-size slot 19. It runs only with bounces used up and
			// time running, scaled by Time.timeScale.
			if (bounceCount >= bounceCountMax && Time.deltaTime > 0f) {
				gameObject.transform.position = Vector3.Lerp(gameObject.transform.position, gameObject.transform.position + Time.timeScale * judderShifts [19], judderStep / judderSpeed);
			}

			judderDistance -= judderDecayFactor * Time.deltaTime;
			if (judderDistance < 0.001f) {
				judderDistance = 0f;
			}
		} else {
			fullJudder.SetActive (false);
			judderDistance = 0f;
		}
	}

	public bool CloneFromTemplate ()
	{
		string selectedNain = "";
		// Weighted pick: with weights [10, 3, 1] and a maximum of 14, a roll of 11 becomes 1 after
		// the first weight and -2 after the second, so the second name is chosen. If the roll
		// never goes negative, the last name stays selected.
		int rarityRoll = (int)Mathf.Floor (UnityEngine.Random.value * (Level.nainMaxRarity - 0.000001f));
		for (int i = 0; i < Level.nainRarityArray.Length; i++) {
			rarityRoll -= Level.nainRarityArray [i];
			selectedNain = Level.nainNameArray [i];
			if (rarityRoll < 0) {
				break;
			}
		}

			// Returns false when the chosen name matches no template. On success the
			// difficulty-adjusted limit becomes the baseline that a later SetFromJson restores
			// before adjusting again.
			for (int i = 0; i < templates.Length; i++) {
				if (templates [i].nainName == selectedNain) {
					CloneFromTemplate (templates [i]);
					bounceCountMaxBaseline = bounceCountMax;
					return true;
				}
			}
			return false;
	}

	public void CloneFromTemplate(Nain incomingNain)
	{
		//this is a list to show which ones we are copying over
		validProjectileString = incomingNain.validProjectileString;
		validTorsoString = incomingNain.validTorsoString;
		validBeltString = incomingNain.validBeltString;
		validPantString = incomingNain.validPantString;
		validShoeString = incomingNain.validShoeString;
		validBeardString = incomingNain.validBeardString;
		validSkintoneString = incomingNain.validSkintoneString;
		validEyeballString = incomingNain.validEyeballString;
		validEyebrowString = incomingNain.validEyebrowString;
		validRetinaString = incomingNain.validRetinaString;
		validHatString = incomingNain.validHatString;
		validNoseString = incomingNain.validNoseString;
		validDanceMoveString = incomingNain.validDanceMoveString;
		validIdleMoveString = incomingNain.validIdleMoveString;
		validLaughMoveString = incomingNain.validLaughMoveString;
		validFallMoveString = incomingNain.validFallMoveString;
		validAimMoveString = incomingNain.validFearMoveString; //INTENTIONAL
		validFearMoveString = incomingNain.validAimMoveString; //INTENTIONAL
		validAudioStringHello = incomingNain.validAudioStringHello;
		validAudioStringIdle = incomingNain.validAudioStringIdle;
		validAudioStringHit = incomingNain.validAudioStringHit;
		validAudioStringFall = incomingNain.validAudioStringFall;
		validAudioStringScream = incomingNain.validAudioStringScream;
		validAudioStringBounce = incomingNain.validAudioStringBounce;
		validAudioStringFreezeBounce = incomingNain.validAudioStringFreezeBounce;
		validAudioStringLaugh = incomingNain.validAudioStringLaugh;
		validAudioStringBabble = incomingNain.validAudioStringBabble;
		scale = incomingNain.scale;
		canClick = incomingNain.canClick;
		powerupOverrideNames = incomingNain.powerupOverrideNames;
		powerupOverrideOdds = incomingNain.powerupOverrideOdds;
		southpawChance = incomingNain.southpawChance;
		bounceCountMax = incomingNain.bounceCountMax;
		bounceValue = incomingNain.bounceValue;
		nainName = incomingNain.nainName;


		bounceCountMaxBaseline = -1;
		SetFromJson ("{}");
	}

	//end nain pool controllers
	public static void ResetPool ()
	{
		// Restarts the shared sorting counter at the bottom of its range, so each pooled instance
		// claims a fresh block in pool order.
		layerOrder = -30000;
		for (int i = 0; i < pool.Length; i++) {
			// If a delayed end is pending, EndNain only drops the object to y -40. Setting ttl to
			// -1 afterwards cancels that countdown.
			pool[i].EndNain(0.0f);
			pool [i].ttl = -1f;
			pool [i].ttReaction = -1f;
			pool [i].canClick = false;
			pool [i].SetSortingOrder ();
		}
	}

	public void ShockNain ()
	{
		// popNow is set even if every shock explosion is busy; when one is free, only the first
		// free one starts, at this transform with the value 600.
		popNow = true;
		for (int i = 0; i < Explosion.shockPool.Length; i++) {
			if (Explosion.shockPool [i].gameObject.activeSelf == false) {
				Explosion.shockPool [i].StartExplosion (gameObject.transform, 600);
				break;
			}
		}
	}

	public void HitPaddleWithProjectile ()
	{
		if (isFalling == true) {
			return;
		}

		//after a delay
		upcomingReaction = "laugh";
		// Queues a laugh 0.75 to 1.25 seconds later. Falling characters do not react.
		ttReaction = UnityEngine.Random.value * 0.5f + 0.75f;
		animationState = "idle";
	}

	public void SaySomething (string speechTrigger)
	{
		// Does nothing before an audio source exists, and ignores unknown triggers.
		if (nainAudio == null) {
			return;
		}
		switch (speechTrigger) {
		case "hello":
			if (hasGreetedYou == false) {
				nainAudio.SetClips (validAudioHello);
				nainAudio.Play ();
			}
			hasGreetedYou = true;
			break;

		case "laugh":
			nainAudio.SetClips (validAudioLaugh);
			nainAudio.Play ();
			break;

		case "idle":
			nainAudio.SetClips (validAudioIdle);
			nainAudio.Play ();
			break;

		case "fall":
			nainAudio.SetClips (validAudioFall);
			nainAudio.Play ();
			break;

		case "hit":
			nainAudio.SetClips (validAudioHit);
			nainAudio.Play ();
			break;

		default:
			break;
		}
	}

	public void EndAnimation (int animationTrigger)
	{
		switch (animationTrigger) {
			//return to nothing
			case 0:
				// Trigger 0 indexes animationStates and yields "idle"; the default branch uses the
				// trigger as the index the same way.
				animationState = Nain.animationStates [animationTrigger];
				Animate ("nainIdleStill");
				break;

			//go back to animating what we're wanting to animate
			case 1:
				Animate(activeAnimation);
				break;

			//heft the projectile (if there is one, or else just switch to idle animations
			case 2:
				if (activeProjectile != null) {
					Animate ("nainAiming" + Utility.ChooseRandomFromArray(activeProjectile.validAimMoves));
				} else {
					Animate ("nainIdleStill");
				}
				break;

			//boogie the dance
			case 3:
				// 15% of the time the dance stops and idle takes over. Otherwise a random dance
				// plays, and because Animate records what it plays, the final call replays the
				// clip just chosen.
				if (UnityEngine.Random.value < 0.15f) {
					animationState = "idle";
					Animate ("nainIdleStill");
				}
				else {
					Animate (Utility.ChooseRandomFromArray (validDanceMoves));
				}
				Animate (activeAnimation);
				break;

			default:
				animationState = Nain.animationStates [animationTrigger];
				break;
		}
	}


	public void EndNain ()
	{
		EndNain (3.0f);
	}

	public void EndNain(float delayTime)
	{
		// A pending delayed end only sinks the object to y -40; Update's ttl expiry later calls
		// back in with ttl already at -1.
		if (ttl > 0) {
			transform.position = Utility.SetVectorY (transform.position, -40f);
			return;
		}

		bounceCount = -1;

		if (nainAudio != null) {
			nainAudio.Stop ();
			nainAudio.gameObject.SetActive (false);
		} else {
			nainAudio = Instantiate (PrefabManager.GetPrefab<AudioSourceAdvanced> ("AudioSourceAdvanced"), Vector3.zero, Quaternion.identity);
			nainAudio.SetDopplerNain (this);
			nainAudio.gameObject.SetActive (false);
		}
		workingBurningTrail.Stop ();
		velocity = Utility.SetVectorXY (velocity, 0f, 0f);
		gravityScale = 0f;
		transform.position = Utility.SetVectorY (transform.position, Main.bottomGameboundRecoveryZone);

		shouldRecycle = true;

		if (activeProjectile != null) {
			activeProjectile.ReleaseProjectile ();
		}
		if (activeBrick != null) {
			activeBrick.activeNain = null;
			activeBrick = null;
		}
		// Thawing, and clearing isFalling below, must happen before the reset clip, because
		// Animate ignores requests while frozen or falling.
		SetFrozenStatus (false);

		isLive = false;
		popNow = false;
		isFalling = false;
		hasGreetedYou = false;
		animationState = "reset";

		foreach (SpriteRenderer child in activeRenderers) {
			child.enabled = false;
		}

		Animate ("nainResetAnimation");

		// With a positive delay the object stays active and Update finishes the shutdown when ttl
		// runs out; otherwise it is deactivated at once.
		if (delayTime > 0.0f) {
			ttl = delayTime;
		}
		else {
			isLive = false;
			gameObject.SetActive (false);
		}
	}
}
