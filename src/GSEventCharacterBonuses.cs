/*
 * Groups the obsolete per-class multiplier rows by event id on first lookup and returns the group
 * for a requested event.
 */
using System;
using System.Collections.Generic;

/// Runtime representation of static data defined for a "GSEventCharacterBonuses".
///
/// This class is deprecated and only exists temporarily for old data.
[Obsolete("This class is obsolete and has been replaced by GSEventPointRules", false)]
[Serializable]
public class GSEventCharacterBonuses : GSStaticData<GSEventCharacterBonuses>
{
    /// <summary>
    /// An empty map stands for "not built", so grouping is retried on each call while the map stays
    /// empty.
    /// </summary>
    static Dictionary<string, List<GSEventCharacterBonuses>> s_ByEventID = new Dictionary<string, List<GSEventCharacterBonuses>>();

    // Data

    public int classID;
    public float multiplier;
    public string event_id;

    // Access

    public static List<GSEventCharacterBonuses> ByEventID(string eventID)
    {
        // Null data or a null or empty id skips the lookup and returns an empty list without a
        // warning.
        if (data != null
            && !string.IsNullOrEmpty(eventID))
        {
            if (s_ByEventID.Count <= 0)
            {
                foreach (var gs in data.Values)
                {
                    if (s_ByEventID.ContainsKey(gs.event_id))
                    {
                        s_ByEventID[gs.event_id].Add(gs);
                    }
                    else
                    {
                        s_ByEventID.Add(gs.event_id, new List<GSEventCharacterBonuses>());
                        s_ByEventID[gs.event_id].Add(gs);
                    }
                }
            }

            if (s_ByEventID.ContainsKey(eventID))
            {
                // Hands back the cached list itself, so any change a caller makes to it persists
                // in the cache.
                return s_ByEventID[eventID];
            }
            else
            {
                // An unknown id logs a warning and falls through to a new empty list.
                UnityEngine.Debug.LogWarning("eventID " + eventID + " was not found!");
            }
        }
        return new List<GSEventCharacterBonuses>();
    }

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        // Emptying the map lets the next ByEventID regroup the reloaded rows.
        s_ByEventID.Clear();
    }
}
