// Stand-in for Unity's legacy Animation component, AnimationClip and AnimationEvent: clips are held by name; a played
// clip counts as playing until its length has passed (Time.time), unless it loops.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public sealed class AnimationClip : Motion
    {
        [SerializeField] float m_Length = 1f;
        [SerializeField] float m_FrameRate = 60f;
        [SerializeField] WrapMode m_WrapMode = WrapMode.Default;
        [SerializeField] bool m_Legacy;

        public AnimationClip() { }

        /// <summary>Seconds; a blank clip lasts 1 s.</summary>
        public float length { get { return m_Length; } set { m_Length = value; } }
        public float frameRate { get { return m_FrameRate; } set { m_FrameRate = value; } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
        public bool legacy { get { return m_Legacy; } set { m_Legacy = value; } }
        public bool isLooping => m_WrapMode == WrapMode.Loop || m_WrapMode == WrapMode.PingPong;
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public float time { get; set; }
        public string stringParameter { get; set; } = "";
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
    }

    public sealed class Animation : Behaviour, System.Collections.IEnumerable
    {
        [SerializeField] AnimationClip m_Clip;
        [SerializeField] bool m_PlayAutomatically = true;
        [SerializeField] WrapMode m_WrapMode = WrapMode.Default;
        [NonSerialized] Dictionary<string, AnimationClip> m_Clips;
        [NonSerialized] AnimationClip m_Playing;
        [NonSerialized] float m_StartTime;

        Dictionary<string, AnimationClip> Clips => m_Clips ?? (m_Clips = new Dictionary<string, AnimationClip>());

        /// <summary>The default clip.</summary>
        public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public bool playAutomatically { get { return m_PlayAutomatically; } set { m_PlayAutomatically = value; } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }

        public int GetClipCount() => Clips.Count;

        public AnimationClip GetClip(string name)
        {
            AnimationClip c;
            return name != null && Clips.TryGetValue(name, out c) ? c : null;
        }

        /// <summary>Adds the clip under that name, replacing one of the same name.</summary>
        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null || newName == null) return;
            Clips[newName] = clip;
        }

        public void RemoveClip(string clipName) { if (clipName != null) Clips.Remove(clipName); }

        public void RemoveClip(AnimationClip clip)
        {
            foreach (var key in new List<string>(Clips.Keys)) if (Clips[key] == clip) Clips.Remove(key);
        }

        public bool Play() => Play(PlayMode.StopSameLayer);

        public bool Play(PlayMode mode)
        {
            // The clip plays here whether or not it is marked legacy, while Unity refuses a clip
            // that is not marked legacy on an Animation component and logs an error.
            if (m_Clip == null) return false;
            m_Playing = m_Clip;
            m_StartTime = Time.time;
            return true;
        }

        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);

        public bool Play(string animation, PlayMode mode)
        {
            AnimationClip c = GetClip(animation);
            if (c == null) return false;
            m_Playing = c;
            m_StartTime = Time.time;
            return true;
        }

        public void Stop() { m_Playing = null; }
        public void Stop(string name) { if (m_Playing != null && GetClip(name) == m_Playing) m_Playing = null; }

        bool Loops(AnimationClip c) =>
            (m_WrapMode == WrapMode.Loop || m_WrapMode == WrapMode.PingPong) || (m_WrapMode == WrapMode.Default && c.isLooping);

        /// <summary>True while a played clip has not reached its length (a looping one plays until stopped).</summary>
        public bool isPlaying
        {
            get
            {
                if (m_Playing == null || !isActiveAndEnabled) return false;
                if (Loops(m_Playing)) return true;
                return Time.time - m_StartTime < m_Playing.length;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationClip c = GetClip(name);
            return c != null && c == m_Playing && isPlaying;
        }

        public System.Collections.IEnumerator GetEnumerator() => Clips.Values.GetEnumerator();
    }
}
