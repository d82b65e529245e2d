using Core;
using UnityEngine;

public class TimeScaleFX : MonoBehaviour
{
    
    /// <summary>
    /// When the fx goes from normal timescale to m_TimeScale
    /// </summary>
    public float m_Delay;
    float m_Timer;
    /// <summary>
    /// Will audio also slow down to match timescale
    /// </summary>
    public bool m_affectAudio;
    /// <summary>
    /// A curve which to control how the timescale should evolve over [m_Delay..m_Delay + m_Duration]
    /// </summary>
    public AnimationCurve m_TimeScaleCurve = new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 1.0f),
                                                                    new Keyframe(1.0f, 1.0f), });

    /// <summary>
    /// The timescale the effect will use
    /// </summary>
    public float m_TimeScale = 1.0f;

    /// <summary>
    /// The duration of the effect (before and after this duration has elapsed the timescale will be unchanged).
    /// </summary>
    public float m_Duration = 1.0f;

    /// <summary>
    /// A reference to the timescale event we started
    /// </summary>
    int m_TimeEventHandle = TimeScaleManager.INVALID_HANDLE;

    /// <summary>
    /// Spawns a TimeScaleFX behaviour on a new object with the specified variables.
    /// </summary>
    public static void SpawnTimeScaleFX(float timeScale, float duration, bool affectAudio = false)
    {
        // Spawned effects start with no delay. The object is destroyed after the duration, which
        // also triggers CleanUp through OnDestroy.
        GameObject fxObject = new GameObject(string.Format("TimeScaleFX({0:0.0#} for {1:0.0#})", timeScale, duration));
        TimeScaleFX fx = fxObject.AddComponent<TimeScaleFX>();
        fx.m_TimeScale = timeScale;
        fx.m_Duration = duration;
        fx.m_affectAudio = affectAudio; 

        Destroy(fx.gameObject, duration);
    }

    // Use this for initialization
    void Start()
    {
        // The event is registered at scale 1, so nothing changes until the delay has passed.
        m_TimeEventHandle = TimeScaleManager.StartTimeEvent(1.0f, m_affectAudio);
    }

    void OnDestroy()
    {
        CleanUp();
    }

    // Update is called once per frame
    void Update()
    {
        m_Timer += Time.deltaTime;

        // Example: delay 0, duration 2, the default flat curve and m_TimeScale 0.5. The scale
        // stays at 0.5 for the whole two seconds.
        if (m_Timer > m_Delay)
        {
            // Evaluate the timescale curve to see how much we should influence the result of the timewarp
            float lerpAmount = CalculateLerpDelta();
            // Use Unity3D:s Mathf.Lerp to calculate a new timescale
            float timeScale = Mathf.Lerp(1.0f, m_TimeScale, lerpAmount);
            // Clamp in negative timescale to 0.05f to avoid scripts not updating due to zero timescale and lost time
            timeScale = Mathf.Max(timeScale, 0.05f);

            // Update the time event with the new timescale
            TimeScaleManager.UpdateTimeEvent(m_TimeEventHandle, timeScale, m_affectAudio);
        }

        // Waited delay + duration should end effect?
        if ((m_Timer > m_Delay + m_Duration))
        {
            CleanUp();
        }
    }

    /// <summary>
    /// Calculate how much our curve tells us how much we should influence the timewarp.
    /// </summary>
    float CalculateLerpDelta()
    {
        // The curve is sampled at the fraction of the duration elapsed since the delay, from 0 to
        // 1. Its output is clamped to the 0 to 1 range.
        return Mathf.Clamp01(m_TimeScaleCurve.Evaluate((m_Timer - m_Delay) / m_Duration));
    }

    /// <summary>
    /// Cleanup.
    /// </summary>
    void CleanUp()
    {
        // The event is only ended while the manager still exists, which can stop being true during
        // teardown.
        if (TimeScaleManager.Get() != null)
        {
            TimeScaleManager.EndTimeEvent(m_TimeEventHandle);
        }

        // Disable the behaviour to make sure we stop run.
        enabled = false;
    }
}
