/*
 * Wraps one AudioSource and recomputes its pitch and volume every frame from several inputs: a
 * speed that ramps toward a target, a one-shot pitch bend, time scale, the volume settings and,
 * for a linked Nain, a doppler shift with distance falloff. Update also drives delayed starts and
 * repeat playback: when the source stops, a pending delay counts down first, and otherwise a
 * nonzero loop count restarts the same clip.
 */
using UnityEngine;

public class AudioSourceAdvanced : MonoBehaviour
{
    public GameObject linkedGameObject;
    public AudioSource coreAudioSource;

    private float volume = 1f;
    private float pitchBend;
    private float speed = 1f;
    private float speedTarget = 1f;
    private float speedRate;
    private bool isMusic;
    public bool ignoreDeltaTime;

    /// <summary>
    /// Remaining automatic restarts: -1 repeats forever, 0 stops after the current play, and a
    /// positive count restarts that many more times.
    /// </summary>
    private int loopCount;

    private AudioClip[] audioClips;
    /// <summary>
    /// Seconds left before a delayed start; negative means none is pending.
    /// </summary>
    private float ttPlay = -1f;

    private Nain dopplerNain;
    private static Vector2 dopplerAngleCheckA = new Vector2();
    private static Vector2 dopplerAngleCheckB = new Vector2();
    /// <summary>
    /// Doppler constants in world units: speedOfSound scales the shift, and volume fades linearly
    /// from full at minRangeOfSound to silent at maxRangeOfSound.
    /// </summary>
    private static readonly float speedOfSound = 500f;
    private static readonly float minRangeOfSound = 10f;
    private static readonly float maxRangeOfSound = 25f;

    // Start is called before the first frame update
    void Start()
    {
        linkedGameObject = null;
        coreAudioSource = this.gameObject.GetComponent<AudioSource>();
    }

    private void ApplyAdjustments()
    {
        // adjust speed to speedTarget
        if (Mathf.Abs (speed - speedTarget) < 0.001f)
        {
            // Snapping within 0.001 makes the ramp end exactly on the target despite float steps.
            speed = speedTarget;
        }
        else if (speed < speedTarget)
        {
            speed += speedRate;
            if (speed > speedTarget)
            {
                speed = speedTarget;
            }
        }
        else
        {
            // Speed moves by speedRate per call, not per second, and is clamped so it never passes
            // the target; speed 1, target 0.5 and rate 0.1 give 0.9, 0.8, 0.7, 0.6, 0.5 over five
            // frames.
            speed -= speedRate;
            if (speed < speedTarget)
            {
                speed = speedTarget;
            }
        }

        if (this.ignoreDeltaTime == true)
        {
            // Pitch is (1 + pitchBend) * speed, so a bend of 0.2 at speed 0.5 gives 0.6; sounds
            // flagged by AudioManager.PlayUI skip Time.timeScale.
            coreAudioSource.pitch = ((1f + pitchBend) * speed);
        }
        else
        {
            coreAudioSource.pitch = ((1f + pitchBend) * Time.timeScale * speed);
        }

        if (this.dopplerNain != null)
        {
            if (this.dopplerNain.isScreaming == false)
            {
                // Returning here also skips the volume update, so a silent nain's source keeps its
                // previous volume.
                return; // no doppler adjustments for silent nains
            }

            dopplerAngleCheckA = dopplerNain.velocity;
            dopplerAngleCheckB = Main.audioListenerPosition - dopplerNain.transform.position;
            // Doppler factor c / (c - v cos θ), where θ is the angle between the nain's velocity
            // and the direction from it to the listener; heading straight at the listener at speed
            // 100 gives 500 / 400 = 1.25. This path always applies Time.timeScale.
            coreAudioSource.pitch = (((1f + pitchBend) * Time.timeScale * speed) * (speedOfSound / (speedOfSound - dopplerNain.velocity.magnitude * Mathf.Cos(Mathf.Deg2Rad * Vector2.Angle(dopplerAngleCheckA, dopplerAngleCheckB)))));

            float distance = Mathf.Abs ((dopplerNain.transform.position - Main.audioListenerPosition).magnitude);

            // InverseLerp(25, 10, d) gives 1 at distance 10 or closer, 0.5 at 17.5 and 0 at 25 or
            // beyond.
            coreAudioSource.volume = (volume * Settings.effectsVolumeFactored) * Mathf.InverseLerp (maxRangeOfSound, minRangeOfSound, distance);
        }
        else
        {
            if (isMusic == true)
            {
                coreAudioSource.volume = volume * Settings.musicVolumeFactored;
            }
            else
            {
                coreAudioSource.volume = volume * Settings.effectsVolumeFactored;
            }
        }
    }

    private void Update()
    {
        // Volume and pan are reset every frame before adjustment, so values set elsewhere last
        // only until the next Update.
        volume = 1f;
		Pan(0f);
        ApplyAdjustments();

		if (coreAudioSource.isPlaying == false)
		{
			if (ttPlay >= 0)
			{
				ttPlay -= Time.deltaTime;
				if (ttPlay <= 0)
				{
					ttPlay = -1;
					coreAudioSource.Play();
				}
			}
			else if (loopCount != 0)
			{
                // Restarts the clip already assigned, with no new random pick.
                coreAudioSource.Play();
			    if (loopCount > 0)
			    {
				    loopCount --;
			    }
			}
		}
    }

    public void SetMusicFlag (bool newValue)
    {
        this.isMusic = newValue;
    }

    public float PitchBend
    {
        get
        {
            return (pitchBend);
        }
        set
        {
            pitchBend = value;

            // Clamping at -1 keeps 1 + pitchBend from going negative.
            if (pitchBend < -1f)
            {
                pitchBend = -1f;
            }
        }
    }

    public void Loop()
    {
		Loop(-1);
    }

	public void Loop(int newLoopCount)
	{
		loopCount = newLoopCount;
	}

    public void Play(AudioClip[] newClips)
    {
        SetClips(newClips);
        Play();
    }

    public void Play()
    {
        // The GameObject is activated even when there is no clip to play.
        this.gameObject.SetActive(true);

        if (audioClips == null || audioClips.Length == 0)
        {
            return;
        }

        speed = 1f;
        speedTarget = 1f;

        volume = 1f;
		Pan(0f);

        loopCount = 0;

        try
        {
            coreAudioSource.clip = Utility.ChooseRandomFromArray(audioClips);
            if (isMusic == true)
            {
                coreAudioSource.volume = volume * Settings.musicVolumeFactored;
            }
            else
            {
                coreAudioSource.volume = volume * Settings.effectsVolumeFactored;
            }
            // Stop clears any loop count and halts the previous sound before the new clip starts.
            Stop();
            ApplyAdjustments();
            coreAudioSource.Play();
        }
        catch (UnassignedReferenceException e)
        {
            Debug.Log ("Safely handled: exception in AudioSourceAdvanced.Play(): could not play core audio! " + audioClips.ToString());
            Debug.Log ("Safely handled: AudioSourceAdvanced.Play() error details: " + e.ToString());
        }
    }

    public void PlayDelayed(float delaySeconds)
    {
        if (audioClips == null || audioClips.Length == 0)
        {
            return;
        }

        speed = 1f;
        speedTarget = 1f;

        loopCount = 0;

        coreAudioSource.clip = Utility.ChooseRandomFromArray(audioClips);
        // Unlike Play, this neither stops the current sound nor activates the object; Update
        // starts the clip once the source is idle and the delay has elapsed.
        ttPlay = delaySeconds;
    }

    public void Pan()
    {
		if (this.linkedGameObject != null && this.linkedGameObject.activeSelf)
		{
			// Pan is x / 5, so a source at x = 2.5 pans halfway right.
			Pan (linkedGameObject.transform.position.x / 5f);
		}
		else
		{
        	Pan(this.gameObject.transform.position.x / 5f);
		}
    }

    public void Pan (float value)
    {
		if (this.coreAudioSource != null)
		{
	        this.coreAudioSource.panStereo = value;
		}
    }

    public void SetClips(AudioClip[] newClips)
    {
        audioClips = newClips;
    }

    public void SetClip(AudioClip newClip)
    {
        audioClips = new AudioClip[1];
        audioClips[0] = newClip;
    }

    public void SetDopplerNain(Nain newDopplerNain)
    {
        this.dopplerNain = newDopplerNain;
    }

    public void SetLink()
    {
		SetLink(null);
    }

    /// <summary>
    /// The position is copied once, not followed afterwards; a null link moves the player back to
    /// the origin.
    /// </summary>
    public void SetLink(GameObject objectToLink)
    {
        linkedGameObject = objectToLink;

        if (objectToLink == null)
        {
            this.gameObject.transform.position = Vector3.zero;
        }
        else if (objectToLink.transform != null)
        {
            this.gameObject.transform.position = linkedGameObject.transform.position;
        }
        else
        {
            this.gameObject.transform.position = Vector3.zero;
        }

        Pan();
    }

    public void ChangeSpeed(float newTargetSpeed)
    {
        ChangeSpeed(newTargetSpeed, this.speedRate);
    }

    public void ChangeSpeed(float newTargetSpeed, float newTargetRate)
    {
        this.speedTarget = newTargetSpeed;
        this.speedRate = newTargetRate;
    }

    public void SetSpeed(float newSpeed)
    {
        speed = newSpeed;
        speedTarget = newSpeed;
    }

    public bool IsPlaying()
    {
        return(coreAudioSource.isPlaying);
    }

    public void Stop()
    {
        if (this.coreAudioSource != null)
        {
			Loop(0);
            this.coreAudioSource.Stop();
        }
    }
}
