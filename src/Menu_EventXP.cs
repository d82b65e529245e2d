/*
 * Shows an experience event menu with a countdown for its periods, which are given as second
 * offsets from the schedule start. OnUpdate refreshes the countdown when the database timestamp
 * changes. The fight button is greyed outside a running period, and ToMap closes the menu to open
 * the map only while a period runs.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Core;
using I2.Loc;

public class Menu_EventXP : EventMenu<ExpEvent>
{
    [SerializeField]
    private Text m_PhaseTimer;
    private bool m_ToMap;
    long m_timeSeconds = 0;

    public GameObject m_FightButton;

    protected override void OnUpdate()
    {
        if (m_Event != null)
        {
            // Redraws only when the timestamp moves, not every frame; the field starts at 0, so
            // the first update draws.
            if (m_timeSeconds != DBTimeHelper.GetCurrentDBTimestamp())
            {
                m_timeSeconds = DBTimeHelper.GetCurrentDBTimestamp();
                UpdatePeriodTimer();
            }
        }
    }

    void UpdatePeriodTimer()
    {
        int numSecs = Mathf.FloorToInt((float)m_Event.schedule.TimeElapsed.TotalSeconds);

        if (m_Event != null)
        {
            GSExpEventPeriod running = m_Event.CurrentlyRunningPeriod();
            if (running != null)
            {
                DateTime current = DBTimeHelper.GetCurrentDBDateTime();
                TimeSpan timeFromStart = current.Subtract(m_Event.schedule.start);

                // Example: timeOff 7200 with 3600 seconds elapsed since the schedule start leaves
                // 3600 seconds.
                int secondsLeft = running.timeOff - (int)timeFromStart.TotalSeconds;
                m_PhaseTimer.text = LocUtil.Localize("TXT_SCRIPTS_ExpEvent_RunningTimer", TimeStringConverter.SecToString(secondsLeft, TimeStringConverter.timeFormat.dayHourMinSec_Letters));

                UIDesaturater.SetDesaturated(m_FightButton, false);
            }
            else
            {
                GSExpEventPeriod next = m_Event.NextPeriod();
                if (next != null)
                {
                    DateTime current = DBTimeHelper.GetCurrentDBDateTime();
                    TimeSpan timeFromStart = current.Subtract(m_Event.schedule.start);

                    int secondsLeft = next.timeOn - (int)timeFromStart.TotalSeconds;
                    m_PhaseTimer.text = LocUtil.Localize("TXT_SCRIPTS_ExpEvent_NextRunningPeriod", TimeStringConverter.SecToString(secondsLeft, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
                }
                else
                {
                    m_PhaseTimer.text = LocUtil.Localize("TXT_SCRIPTS_ExpEvent_NoRunningPeriod");
                }

                UIDesaturater.SetDesaturated(m_FightButton, true);
            }
        }
    }

    protected override void OnDisable()
    {
        // The map opens only after ToMap has closed the menu and it has been disabled.
        if (m_ToMap)
        {
            VillageManager.Instance.ButtonMap();
        }
        base.OnDisable();
    }

    public void ToMap()
    {
        var running = m_Event.CurrentlyRunningPeriod();
        if (running != null)
        {
            m_ToMap = true;
            CloseMenu();
        }
        else
        {
            // Outside a running period this tooltip opens and the menu stays open.
            Tooltip.Get().OpenTooltip("XPEvent_DisabledFight");
        }
    }
}
