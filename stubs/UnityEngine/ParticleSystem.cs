// Stand-in for Unity's ParticleSystem: holds its timing values (the old properties the game uses); Play starts it and it
// counts as playing until startDelay + duration + startLifetime have passed (Time.time), unless it loops. No particles.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] float m_Duration = 1f;
        [SerializeField] float m_StartDelay;
        [SerializeField] float m_StartLifetime = 1f;
        [SerializeField] float m_StartRotation;
        [SerializeField] float m_StartSpeed = 5f;
        [SerializeField] float m_StartSize = 1f;
        [SerializeField] Color m_StartColor = Color.white;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_PlayOnAwake;
        [SerializeField] float m_PlaybackSpeed = 1f;
        [NonSerialized] bool m_Playing;
        [NonSerialized] bool m_Paused;
        [NonSerialized] float m_StartTime;
        [NonSerialized] float m_SimulatedTime;

        public float duration { get { return m_Duration; } set { m_Duration = value; } }
        public float startDelay { get { return m_StartDelay; } set { m_StartDelay = value; } }
        public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
        /// <summary>Radians.</summary>
        public float startRotation { get { return m_StartRotation; } set { m_StartRotation = value; } }
        public float startSpeed { get { return m_StartSpeed; } set { m_StartSpeed = value; } }
        public float startSize { get { return m_StartSize; } set { m_StartSize = value; } }
        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public float playbackSpeed { get { return m_PlaybackSpeed; } set { m_PlaybackSpeed = value; } }

        float Elapsed => m_SimulatedTime + (Time.time - m_StartTime) * m_PlaybackSpeed;

        public bool isPlaying => m_Playing && !m_Paused && (m_Loop || Elapsed < m_StartDelay + m_Duration + m_StartLifetime);
        public bool isStopped => !m_Playing;
        public bool isPaused => m_Paused;
        public bool isEmitting => isPlaying && (m_Loop || Elapsed < m_StartDelay + m_Duration);
        public float time => m_Playing ? (m_Loop && m_Duration > 0f ? Elapsed % m_Duration : Math.Min(Elapsed, m_Duration)) : 0f;
        /// <summary>
        /// Always 0, as no particles exist here; Unity counts the live particles.
        /// </summary>
        public int particleCount => 0;

        ParticleSystem[] Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.m_Playing && !ps.m_Paused && ps.isPlaying) continue;
                if (!ps.m_Paused) ps.m_SimulatedTime = 0f;
                ps.m_Playing = true;
                ps.m_Paused = false;
                ps.m_StartTime = Time.time;
            }
        }

        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        /// <summary>
        /// stopBehavior is ignored and the system stops at once in both cases, unlike Unity, where
        /// StopEmitting lets live particles finish their lifetime.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) { ps.m_Playing = false; ps.m_Paused = false; }
        }

        public void Pause() => Pause(true);

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (!ps.m_Playing) continue;
                ps.m_SimulatedTime = ps.Elapsed;
                ps.m_Paused = true;
            }
        }

        public void Clear() => Clear(true);
        /// <summary>
        /// Does nothing, as there are no particles; Unity removes the live ones.
        /// </summary>
        public void Clear(bool withChildren) { }

        public void Simulate(float t) => Simulate(t, true, true);
        public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true);
        public void Simulate(float t, bool withChildren, bool restart) => Simulate(t, withChildren, restart, true);

        /// <summary>Moves the system to time t (from 0 when restart) and leaves it paused there, as Unity does.</summary>
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                float from = restart ? 0f : (ps.m_Playing ? ps.Elapsed : 0f);
                ps.m_SimulatedTime = from + t;
                ps.m_Playing = true;
                ps.m_Paused = true;
                ps.m_StartTime = Time.time;
            }
        }

        /// <summary>
        /// Adds nothing and does not change particleCount, unlike Unity, which emits count
        /// particles at once.
        /// </summary>
        public void Emit(int count) { }
    }
}
