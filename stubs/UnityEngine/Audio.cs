// Stand-in for Unity's AudioClip, AudioSource and UnityEngine.Audio (AudioMixer, AudioMixerSnapshot, AudioMixerGroup,
// AudioMixerUpdateMode): they hold volumes, clips and mixer values; nothing is heard. A source plays for its clip's length.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
    public enum AudioMixerUpdateMode
    {
        Normal = 0,
        UnscaledTime = 1
    }

    public class AudioMixer : Object
    {
        [NonSerialized] Dictionary<string, float> m_Floats;
        [NonSerialized] Dictionary<string, AudioMixerSnapshot> m_Snapshots;

        public AudioMixer() { }

        public AudioMixerUpdateMode updateMode { get; set; } = AudioMixerUpdateMode.Normal;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>The snapshot last transitioned to, or null.</summary>
        public AudioMixerSnapshot currentSnapshot { get; internal set; }

        /// <summary>Keeps the value of an exposed parameter.</summary>
        public bool SetFloat(string name, float value)
        {
            if (m_Floats == null) m_Floats = new Dictionary<string, float>();
            // Any name is kept, so this always returns true; Unity returns false for a name that
            // is not an exposed parameter.
            m_Floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            value = 0f;
            return m_Floats != null && m_Floats.TryGetValue(name, out value);
        }

        public bool ClearFloat(string name) => m_Floats != null && m_Floats.Remove(name);

        /// <summary>The snapshot of that name (made on first request, one per name).</summary>
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (m_Snapshots == null) m_Snapshots = new Dictionary<string, AudioMixerSnapshot>();
            AudioMixerSnapshot s;
            // An unknown name gets a new snapshot here; Unity returns null when the mixer has no
            // snapshot of that name.
            if (!m_Snapshots.TryGetValue(name, out s))
            {
                s = new AudioMixerSnapshot();
                s.name = name;
                s.audioMixer = this;
                m_Snapshots[name] = s;
            }
            return s;
        }

        public AudioMixerGroup[] FindMatchingGroups(string subPath) => new AudioMixerGroup[0];
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixerSnapshot() { }

        public AudioMixer audioMixer { get; internal set; }

        public void TransitionTo(float timeToReach)
        {
            // The switch happens at once and timeToReach is ignored; Unity blends to the snapshot
            // over that time.
            if (audioMixer != null) audioMixer.currentSnapshot = this;
        }
    }

    public class AudioMixerGroup : Object
    {
        [NonSerialized] AudioMixer m_Mixer;

        public AudioMixerGroup() { }

        /// <summary>The mixer this group belongs to; a blank group gets a blank mixer of its own on first use.</summary>
        public AudioMixer audioMixer
        {
            get
            {
                if (m_Mixer == null) { m_Mixer = new AudioMixer(); m_Mixer.name = name; }
                return m_Mixer;
            }
            set { m_Mixer = value; }
        }
    }
}

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] float m_Length = 1f;

        public AudioClip() { }

        public float length { get { return m_Length; } set { m_Length = value; } }
        public int frequency => 44100;
        public int channels => 2;
        public int samples => (int)(m_Length * 44100);
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;
    }

    public class AudioBehaviour : Behaviour { }

    public class AudioSource : AudioBehaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_Mute;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] AudioMixerGroup m_Output;
        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_StartTime;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public AudioMixerGroup outputAudioMixerGroup { get { return m_Output; } set { m_Output = value; } }

        float Elapsed => (Time.time - m_StartTime) * Math.Abs(m_Pitch);

        /// <summary>True from Play until Stop, or until the clip's length has passed (a looping source keeps playing).</summary>
        public bool isPlaying
        {
            get
            {
                if (!m_Playing) return false;
                if (m_Loop) return true;
                return m_Clip != null && Elapsed < m_Clip.length;
            }
        }

        public float time
        {
            get
            {
                if (!m_Playing || m_Clip == null || m_Clip.length <= 0f) return 0f;
                return m_Loop ? Elapsed % m_Clip.length : Math.Min(Elapsed, m_Clip.length);
            }
            set { m_StartTime = Time.time - value / Math.Max(Math.Abs(m_Pitch), 1e-6f); }
        }

        public void Play()
        {
            m_Playing = true;
            m_StartTime = Time.time;
        }

        public void Play(ulong delay) => Play();
        public void Stop() { m_Playing = false; }
        public void Pause() { m_Playing = false; }
        /// <summary>
        /// The start time is not moved, so the paused span counts as played; Unity resumes where
        /// Pause stopped.
        /// </summary>
        public void UnPause() { m_Playing = true; }
        /// <summary>
        /// Both overloads play nothing and leave isPlaying unchanged; Unity plays the clip once on
        /// this source.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
