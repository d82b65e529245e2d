using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class ScheduleManager : MonoBehaviour
{
    private static ScheduleManager s_Instance;

    /// <summary>
    /// Creates the manager on first access on a persistent object; only this getter sets the static
    /// field.
    /// </summary>
    public static ScheduleManager Instance {
        get {
            if (s_Instance == null) {
                GameObject container = new GameObject("ScheduleManager");
                DontDestroyOnLoad(container);
                s_Instance = container.AddComponent<ScheduleManager>();
            }
            return s_Instance;
        }
    }

    private float m_Timer;
    private List<ISchedulable> m_NextStartingSchedulables;
    private List<ISchedulable> m_NextEndingSchedulables;

    private ScheduleManager() {
        m_Timer = 0;
        m_NextStartingSchedulables = new List<ISchedulable>();
        m_NextEndingSchedulables = new List<ISchedulable>();
    }

    private IEnumerator Start() {
        // Waits for a signed-in user before the first scan; until then both lists stay empty and
        // Update fires nothing.
        yield return new WaitUntil(() => BlitzHelper.currentUser != null);
        yield return new WaitForEndOfFrame();

        FindNextStartingSchedulables();
        FindNextEndingSchedulables();
    }

    private void Update()
    {
        // check every second
        m_Timer += Time.unscaledDeltaTime;
        // Accumulates unscaled time so the check keeps running when the time scale is zero;
        // leftover time past one second is dropped.
        if (m_Timer < 1f) {
            return;
        }
        m_Timer = 0f;

        // Uses the current time so an event fires only once its time has passed, up to a second
        // late.
        DateTime now = DBTimeHelper.GetCurrentDBDateTime();

        // check for events that can start
        if (m_NextStartingSchedulables.Count > 0 && now >= m_NextStartingSchedulables[0].schedule.start) {
            if (OnEventsStarted != null) {
                try { 
                    // Passes a copy, so the rescan below can clear the list without changing what
                    // listeners hold.
                    OnEventsStarted(m_NextStartingSchedulables.ToArray()); 
                } catch { }
            }

            // Rescans only after listeners ran; a throwing listener is swallowed above so the
            // rescan still happens and the same group is not fired again.
            FindNextStartingSchedulables();
        }

        // check for events that can end
        if (m_NextEndingSchedulables.Count > 0 && now >= m_NextEndingSchedulables[0].schedule.end) {
            if (OnEventsEnded != null) {
                try {
                    OnEventsEnded(m_NextEndingSchedulables.ToArray());
                } catch { }
            }

            FindNextEndingSchedulables();
        }
    }

    private void FindNextStartingSchedulables() {
        // clear old data
        m_NextStartingSchedulables.Clear();
        List<ISchedulable> all = GSSchedule.GetSchedulablesForCurrentDate();
        DateTime now = DBTimeHelper.GetCurrentDBDateTime();

        // look for the schedulables that have the next soonest start time
        for (int i = 0; i < all.Count; i++) {
            // we don't care about events that already started
            if (all[i].schedule.start <= now) {
                continue;
            }

            // add to list if it's empty or the time is the same
            if (m_NextStartingSchedulables.Count == 0 || all[i].schedule.start == m_NextStartingSchedulables[0].schedule.start) {
                m_NextStartingSchedulables.Add(all[i]);
            }
            // clear the list when we find a sooner event
            else if (all[i].schedule.start < m_NextStartingSchedulables[0].schedule.start) {
                m_NextStartingSchedulables.Clear();
                m_NextStartingSchedulables.Add(all[i]);
            }
        }
    }

    private void FindNextEndingSchedulables() {
        // clear old data
        m_NextEndingSchedulables.Clear();
        List<ISchedulable> all = GSSchedule.GetSchedulablesForCurrentDate();
        DateTime now = DBTimeHelper.GetCurrentDBDateTime();

        // look for the schedulables that have the next soonest end time
        for (int i = 0; i < all.Count; i++) {
            // we don't care about events that already ended
            if (all[i].schedule.end <= now) {
                continue;
            }

            // add to list if it's empty or the time is the same
            if (m_NextEndingSchedulables.Count == 0 || all[i].schedule.end == m_NextEndingSchedulables[0].schedule.end) {
                m_NextEndingSchedulables.Add(all[i]);
            }
            // clear the list when we find a sooner event
            else if (all[i].schedule.end < m_NextEndingSchedulables[0].schedule.end) {
                m_NextEndingSchedulables.Clear();
                m_NextEndingSchedulables.Add(all[i]);
            }
        }
    }

    /// <summary>
    /// Invoked when schedulables have just started. Represents the soonest event(s) possible.
    /// </summary>
    public event Action<ISchedulable[]> OnEventsStarted;

    /// <summary>
    /// Invoked when schedulables have just ended. Represents the soonest event(s) possible.
    /// </summary>
    public event Action<ISchedulable[]> OnEventsEnded;
}
