// Stand-in for Unity's AudioSource and AudioClip (Unity is not available here): silent; a clip "plays" for its length.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float m_Length;
        public float length => m_Length;

        /// <summary>
        /// Unlike Unity's public AudioClip.Create, which takes a sample count, channel count and
        /// frequency, this internal helper takes a length in seconds and holds no sample data.
        /// </summary>
        internal static AudioClip Create(string name, float seconds) => new AudioClip { name = name, m_Length = seconds };
    }

    public sealed class AudioSource : Behaviour
    {
        internal static readonly List<AudioSource> playing = new List<AudioSource>();

        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f, m_Pitch = 1f, m_PanStereo;
        [SerializeField] bool m_PlayOnAwake = true;
        bool isOn;
        float position;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Math.Clamp(value, 0f, 1f); }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public float panStereo { get => m_PanStereo; set => m_PanStereo = value; }

        // True from Play until the clip's length has played (at the pitch's speed).
        public bool isPlaying => isOn && isActiveAndEnabled;

        public void Play() => PlayDelayed(0f);
        public void PlayDelayed(float delay)
        {
            if (m_Clip == null) return;
            position = -delay;
            isOn = true;
            if (!playing.Contains(this)) playing.Add(this);
        }
        public void Stop() { isOn = false; position = 0f; }

        internal override void OnEngineEnable() { if (m_PlayOnAwake) Play(); }
        internal override void OnEngineDisable() => Stop();

        internal static void Tick(float dt)
        {
            playing.RemoveAll(s => s.destroyed || !s.isOn || s.m_Clip == null);
            foreach (var s in playing)
            {
                if (!s.isActiveAndEnabled) continue;
                s.position += dt * Math.Abs(s.m_Pitch);
                if (s.position < s.m_Clip.length) continue;
                s.Stop();
            }
        }
    }
}
