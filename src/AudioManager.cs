/*
 * Plays sound effects through a fixed ring of pooled players and music through a small set of
 * dedicated tracks, all of them AudioSourceAdvanced clones of one prefab. Initialize must run
 * before any play call, because every method indexes the arrays it creates. Effects are looked up
 * by name in Main.allAudioClips and music in Main.allMusic.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Number of dedicated music players; PlayMusic uses track 0.
    /// </summary>
    private readonly static int totalMusicTracks = 2;

    private static AudioSourceAdvanced[] audioSources;
    private static AudioSourceAdvanced[] musicTracks;
    private static float[] musicFader;
    /// <summary>
    /// Index of the most recently used effect player; Play advances it before use, so with 4
    /// players successive plays use 1, 2, 3, 0, 1.
    /// </summary>
    private static int sourceIndex;

    public static AudioClip[] GetClipsFromNames(string clipNames)
    {
        return GetClipsFromNames(clipNames, Main.allAudioClips);
    }

    /// <summary>
    /// The result has one slot per requested name, filled from the front in the order clips appear
    /// in the source array, not the order of the names; slots beyond the matches stay null.
    /// </summary>
    public static AudioClip[] GetClipsFromNames(string clipNames, AudioClip[] audioClipSources)
    {
        string[] names = clipNames.Split( new char[]{','} );
        AudioClip[] workArray = new AudioClip[names.Length];

        int workArrayIndex = 0;

        foreach (AudioClip clip in audioClipSources)
        {
            if (Utility.ArrayContains (names, clip.name) == true)
            {
                workArray[workArrayIndex] = clip;
                workArrayIndex ++;
            }
        }

        return workArray;
    }

    // pitchbend only applies to next played audio clip
    static float nextPitchbend = 0;
    /// <summary>
    /// The value is added to 1 to form the pitch multiplier, so 0.25 plays at 1.25 times pitch; the
    /// next Play consumes it and resets it to 0.
    /// </summary>
    public static void SetNextPitchbend(float bendToSet)
    {
        nextPitchbend = bendToSet;
    }

    public static void PlayUI(string nameOfAudioToPlay)
    {
        Play(nameOfAudioToPlay);
        // sourceIndex still points at the player Play just used, so this keeps that sound's pitch
        // independent of Time.timeScale.
        audioSources[sourceIndex].ignoreDeltaTime = true;
    }

    public static void Play(string nameOfAudioToPlay)
    {
        Play(GetClipsFromNames(nameOfAudioToPlay));
    }

    public static void Play(AudioClip[] audioClips)
    {
        Play(audioClips, null);
    }

    public static void Play(AudioClip[] audioClips, GameObject workingGameObject)
    {
        if (audioClips == null)
        {
            return;
        }

        Play(Utility.ChooseRandomFromArray(audioClips), workingGameObject);
    }

    public static void Play(AudioSource workingAudioSource)
    {
        Play (workingAudioSource.clip, workingAudioSource.gameObject);
    }

    public static void Play(AudioClip workingAudioClip)
    {
        Play(workingAudioClip, null);
    }

    /// <summary>
    /// Takes over the next player in the ring, cutting off its sound if it is still playing; a
    /// linked GameObject positions the player at that object.
    /// </summary>
    public static void Play(AudioClip workingAudioClip, GameObject workingGameObject)
    {
        sourceIndex++;

        if (sourceIndex >= audioSources.Length)
        {
            sourceIndex = 0;
        }

        audioSources[sourceIndex].SetLink(workingGameObject);
        audioSources[sourceIndex].SetClip(workingAudioClip);
        audioSources[sourceIndex].PitchBend = nextPitchbend;
        audioSources[sourceIndex].ignoreDeltaTime = false;
        audioSources[sourceIndex].Play();

        nextPitchbend = 0;
    }

    /// <summary>
    /// An unknown name does nothing, and the current music keeps playing because StopAllMusic runs
    /// only after a match.
    /// </summary>
    public static void PlayMusic(string songName)
    {
        foreach (AudioClip song in Main.allMusic)
        {
            if (song.name == songName)
            {
                PlayMusic (song);
                return;
            }
        }
        return;
    }

    public static void PlayMusic(AudioClip workingAudioClip)
    {
        PlayMusic(workingAudioClip, 0);
    }

    public static void PlayMusic(AudioClip workingAudioClip, float delayInSeconds)
    {
        StopAllMusic();
        AddMusic(workingAudioClip, 0);
        if (delayInSeconds > 0)
        {
            musicTracks[0].PlayDelayed(delayInSeconds);
        }
        else
        {
            musicTracks[0].Play();
        }
        // Must come after Play or PlayDelayed, which reset the loop count to 0, so that the track
        // repeats indefinitely.
        musicTracks[0].Loop();
    }

    public static void AddMusic(AudioClip workingAudioClip, int targetTrack)
    {
        musicTracks[targetTrack].SetClip(workingAudioClip);
    }

    public static void StopAllMusic()
    {
        for (int i = 0 ; i < musicTracks.Length ; i++)
        {
            musicTracks[i].Stop();
        }
    }

    /// <summary>
    /// Each track moves toward targetSpeed by targetRate per frame; SetSpeedAllMusic below jumps at
    /// once.
    /// </summary>
    public static void ChangeSpeedAllMusic(float targetSpeed, float targetRate)
    {
        for (int i = 0 ; i < musicTracks.Length ; i++)
        {
            musicTracks[i].ChangeSpeed(targetSpeed, targetRate);
        }
    }

    public static void SetSpeedAllMusic(float targetSpeed)
    {
        for (int i = 0 ; i < musicTracks.Length ; i++)
        {
            musicTracks[i].SetSpeed(targetSpeed);
        }
    }

    public static void Initialize(int numberOfAudioSources)
    {
        audioSources = new AudioSourceAdvanced[numberOfAudioSources];
        musicTracks = new AudioSourceAdvanced[totalMusicTracks];
        musicFader = new float[totalMusicTracks];
        AudioSourceAdvanced templateAudioSource = PrefabManager.GetPrefab<AudioSourceAdvanced>("AudioSourceAdvanced");
        for (int i = 0; i < totalMusicTracks; i++)
        {
            musicTracks[i] = GameObject.Instantiate<AudioSourceAdvanced>(templateAudioSource);
            musicTracks[i].name = "audioSourceMusic" + i;
            musicFader[i] = 0f;
            musicTracks[i].SetMusicFlag(true);
        }
        for (int i = 0; i < numberOfAudioSources; i++)
        {
            audioSources[i] = GameObject.Instantiate<AudioSourceAdvanced>(templateAudioSource);
            audioSources[i].name = "audioSourceSfx" + i;
        }
    }
}
