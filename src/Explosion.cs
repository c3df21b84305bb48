using TMPro;
using UnityEngine;
using UnityEngine.Purchasing.MiniJSON;

/// <summary>Emitter for fire particles.</summary>
public class Explosion : MonoBehaviour {
  /// <summary>
  /// Three pools of equal size, filled by Initialize. ResetPool and any lookup into them need
  /// Initialize to have run first.
  /// </summary>
  public static Explosion[] firePool;
  public static Explosion[] icePool;
  public static Explosion[] shockPool;
  private ParticleSystem workingParticleSystem;
  private CircleCollider2D workingCollider;
  private Bounds workingBounds;
  float blastForce = 0;
  public float isExploding = 0;
  public float blastRadius = 0;
  public bool isFire = false;
  public bool isIce = false;
  bool isShock = false;
  private AudioSourceAdvanced explosionSound;

  /// <summary>Reference to initialize reference variables.</summary>
  void Start() {
    workingParticleSystem = GetComponent<ParticleSystem>();
  }

  /// <summary>Test each frame for further exploded objects.</summary>
  void Update() {
    // Blast phase. StartExplosion sets blastForce to 3 and it drops by 50 per second, so the phase
    // lasts about 0.04 s, two or three frames at 60 fps.
    if (blastForce >= 1) {
      foreach (Brick brickToHit in Brick.pool) {
        if (brickToHit.gameObject.activeSelf) {
          if (TestCollision(brickToHit.workingBounds)) {
            // Nearer bricks get a smaller ttl: the distance divided by 10. A brick 2 units away
            // gets 0.2, and one whose bounds hold the centre gets 0.
            brickToHit.ttl = Mathf.Sqrt(brickToHit.workingBounds.SqrDistance(workingBounds.center)) / 10f;
          }
        }
      }
      foreach (Nain nainToHit in Nain.pool) {
        if (nainToHit.gameObject.activeSelf) {
          if (TestCollision(nainToHit.workingBounds)) {
            ExplodeNain(nainToHit);
          }
        }
      }
      // The radius grows by a factor of 1 + 50 * deltaTime each frame. At 60 fps that is about
      // 1.83, so 0.9 becomes roughly 1.65 and then 3.0.
      blastRadius += blastRadius * Time.deltaTime * 50;
      workingBounds.extents = Vector3.one * blastRadius;
      blastForce -= 50 * Time.deltaTime;
    } else {
      // After the blast the object stays active until its last particle dies, then it goes back to
      // the pool.
      if (workingParticleSystem.particleCount == 0) {
        blastForce = 0;
        gameObject.SetActive(false);
      }
    }
  }
  /// <summary>Check to see if bounds are within the blast radius.</summary>
  /// <param name="boundsToTest">The bounds to check.</param>
  private bool TestCollision(Bounds boundsToTest) {
    // Squared distances avoid a square root. Bounds that contain the centre give 0 and are always
    // hit while the radius is above zero.
    if (boundsToTest.SqrDistance(workingBounds.center) < blastRadius * blastRadius) {
      return true;
    }
    return false;
  }

  /// <summary>Sets SpriteRenderer color for Freeze.</summary>
  /// <param name= "rendererToAdjust">SpriteRenderer to change.</param>
  public static void SetFreezeColor(SpriteRenderer rendererToAdjust) {
    Color freezeColor = rendererToAdjust.material.GetColor("_Color");
    // Rec. 709 luminance weights. The colour is read from the material rather than the renderer,
    // so repeated calls do not compound. A white material gives red and green of about 0.33 with
    // full blue, keeping its alpha.
    float luminance = 0.2126f * freezeColor.r + 0.7152f * freezeColor.g + 0.0722f * freezeColor.b;
    freezeColor.g = luminance / 3f;
    freezeColor.r = luminance / 3f;
    freezeColor.b = 1f;
    rendererToAdjust.color = freezeColor;
  }

  /// <summary>Instantiates a number of pooled particle objects.</summary>
  /// <param name="newSize">The number of pooled objects.</param>
  public static void Initialize(int newSize) {
    // Fire objects.
    Explosion explosionPrefab = PrefabManager.GetPrefab<Explosion>("Explosion");
    AudioSourceAdvanced explosionSoundPrefab = PrefabManager.GetPrefab<AudioSourceAdvanced>("AudioSourceAdvanced");
    firePool = new Explosion[newSize];
    for (var i = 0; i < newSize; i++) {
      firePool[i] = Instantiate(explosionPrefab, new Vector3(0, -20, 0), Quaternion.identity);
      firePool[i].workingBounds = new Bounds();
      firePool[i].isFire = true;
      firePool[i].gameObject.SetActive(false);
      // Only fire explosions get a sound; StartExplosion skips playback when it is null.
      firePool[i].explosionSound = Instantiate(explosionSoundPrefab, Vector3.zero, Quaternion.identity);
      firePool[i].explosionSound.SetClip(AudioManager.GetClipsFromNames("explosion")[0]);
      firePool[i].explosionSound.SetLink(firePool[i].gameObject);
    }
    // Ice objects.
    explosionPrefab = PrefabManager.GetPrefab<Explosion>("FreezeExplosion");
    icePool = new Explosion[newSize];
    for (var i = 0; i < newSize; i++) {
      icePool[i] = Instantiate(explosionPrefab, new Vector3(0, -20, 0), Quaternion.identity);
      icePool[i].workingBounds = new Bounds();
      icePool[i].isIce = true;
      icePool[i].gameObject.SetActive(false);
    }
    // Shock objects.
    shockPool = new Explosion[newSize];
    explosionPrefab = PrefabManager.GetPrefab<Explosion>("ShockExplosion");
    for (var i = 0; i < newSize; i++) {
      shockPool[i] = Instantiate(explosionPrefab, new Vector3(0, -20, 0), Quaternion.identity);
      shockPool[i].workingBounds = new Bounds();
      shockPool[i].isShock = true;
      shockPool[i].gameObject.SetActive(false);
    }
  }

  /// <summary>Prepares the pool for being restarted.</summary>
  public static void ResetPool() {
    for (int i = 0; i < firePool.Length; i++) {
      firePool[i].gameObject.SetActive(false);
    }
    for (int i = 0; i < icePool.Length; i++) {
      icePool[i].gameObject.SetActive(false);
    }
    for (int i = 0; i < shockPool.Length; i++) {
      shockPool[i].gameObject.SetActive(false);
    }
  }

  /// <summary>Sets the position of the explosion and emits particles</summary>
  /// <param name="targetTransform">The target of the explosion.</param>
  /// <param name="particlesToEmit">The number of particles to emit.</param>
  public void StartExplosion(Transform targetTransform, int particlesToEmit) {
    // Pooled objects are deactivated right after Instantiate, so Start may not have run yet. That
    // is why the particle system is looked up lazily below.
    gameObject.SetActive(true);
    blastRadius = 0.9f;
    blastForce = 3;
    if (workingParticleSystem == null) {
      workingParticleSystem = GetComponent<ParticleSystem>();
    }
    transform.position = Utility.SetVectorXY(transform.position, targetTransform.position.x, targetTransform.position.y);
    // The particle count scales with Settings.screenshake and is truncated. At 0 nothing is
    // emitted, and the object deactivates as soon as the blast phase ends.
    workingParticleSystem.Emit((int)(particlesToEmit * Settings.screenshake));
    workingBounds.extents = Vector3.one * blastRadius;
    workingBounds.center = targetTransform.position;
    if (explosionSound != null) {
      explosionSound.Play();
    }
  }

  /// <summary>Causes bricks to takeHits and blow up.</summary>
  /// <param name="brickToHit">The brick to take hits.</param>
  void ExplodeBrick(Brick brickToHit) {
    if (isFire) {
      if (blastForce > 2.5f) {
        brickToHit.TakeHit(-1);
        return;
      }
      if (blastForce >= 1) {
        brickToHit.TakeHit((int)blastForce);
      }
    }
  }

  /// <summary>Causes nain to scream and run away.</summary>
  /// <param name="nainToHit">The Nain to react to.</param>
  void ExplodeNain(Nain nainToHit) {
    // Fire and shock explosions act on Nains; ice explosions leave them untouched.
    if (isFire) {
      nainToHit.CaughtInExplosion(transform);
    }
    if (isShock) {
      nainToHit.ShockNain();
    }
  }
}
