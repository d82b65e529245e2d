/*
 * Invasion phase rows, each an hour window relative to an event's schedule start, with its battle,
 * wave, difficulty cap and note settings. Phases are grouped by event id on the first lookup.
 * GetCurrentPhase and TimeLeft turn the hour offsets into clock times against the current database
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Newtonsoft.Json;

///
///   {"id":"1",
///      "invasion_event_id":1,
///      "start_hour":0.000278,
///      "end_hour":9.5,
///      "battle_id":"1",
///      "battle_name":"Forest Testing A1W1",
///      "wave":1,
///      "max_difficulty":1,
///      "note_id":"first_day",
///      "note_chance":0}
[Serializable]
public class GSInvasionEventPhase : GSStaticData<GSInvasionEventPhase>
{
    public string invasion_event_id;
    public float start_hour;
    public float end_hour;
    public int battle_id;
    public string battle_name;
    public int wave;
    public int max_difficulty;
    public string note_id;
    public float note_chance;
    public bool on_easy;
    public bool on_hard;
    public bool on_doom;

    private static Dictionary<string, List<GSInvasionEventPhase>> s_ByInvasionId = new Dictionary<string, List<GSInvasionEventPhase>>();
    public static List<GSInvasionEventPhase> ByInvasionId(string invasionId)
    {
        if(data != null)
        {
            // The index is built once from all rows, and each group keeps the data's enumeration
            // order, which GetCurrentPhase relies on.
            if(s_ByInvasionId.Count <= 0)
            {
                foreach(GSInvasionEventPhase entry in data.Values)
                {
                    if(s_ByInvasionId.ContainsKey(entry.invasion_event_id))
                    {
                        s_ByInvasionId[entry.invasion_event_id].Add(entry);
                    }
                    else
                    {
                        s_ByInvasionId.Add(entry.invasion_event_id, new List<GSInvasionEventPhase>());
                        s_ByInvasionId[entry.invasion_event_id].Add(entry);
                    }
                }
            }

            if(s_ByInvasionId.ContainsKey(invasionId))
            {
                return s_ByInvasionId[invasionId];
            }
            else
            {
                Debug.LogError("noteId " + invasionId + " was not found!");
            }
        }

        return null;
    }

    #region event info
    /// <summary>
    /// Returns the seconds until the current phase ends. For example, a schedule start of 10:00
    /// with end_hour 9.5 ends at 19:30, so at 19:00 this returns 1800. With no current phase it
    /// returns 0.
    /// </summary>
    public static int TimeLeft(InvasionEvent invasion)
    {
        var phase = GetCurrentPhase(invasion);

        if(phase == null)
            return 0;

        var curTime = DBTimeHelper.GetCurrentDBDateTime();
        var endTime = invasion.schedule.start.AddHours(phase.end_hour);
        return (int)(endTime - curTime).TotalSeconds;
    }

	/// <summary>
	/// Returns the first phase whose window contains now, with both bounds included; when windows
	/// overlap, list order decides. A time between or after all windows, or an event without
	/// phases, gives null.
	/// </summary>
	public static GSInvasionEventPhase GetCurrentPhase(InvasionEvent invasion)
	{
		DateTime now = DBTimeHelper.GetCurrentDBDateTime();
        List<GSInvasionEventPhase> phases = GSInvasionEventPhase.ByInvasionId(invasion.id);

        if(phases == null)
            return null;

        for(int i = 0; i < phases.Count; i++)
		{
            DateTime phaseStart = invasion.schedule.start.AddHours(phases[i].start_hour);
            DateTime phaseEnd = invasion.schedule.start.AddHours(phases[i].end_hour);
			if ( now >= phaseStart &&  now <= phaseEnd)
			{
				return phases[i];
			}
		}
       return null;
	}
    
    #endregion
    /// <summary>
    /// Clearing the group index forces a rebuild from the reloaded rows.
    /// </summary>
    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_ByInvasionId.Clear();
    }

}
