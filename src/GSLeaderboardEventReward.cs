/*
 * Looks up leaderboard event reward rows from the shared static table by event ID, reward type and
 * rank. ByEventIdAndType groups every row once into a cache. The rank lookup and ByEventId scan
 * the whole table on each call. OnClearStaticCache empties the cache so the next grouped lookup
 * rebuilds it.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;

[System.Serializable]
public class GSLeaderboardEventReward : GSStaticData<GSLeaderboardEventReward>
{
    public string leaderboardEventID;
    public string type;
    public int startRank;
    public int endRank;
    public int itemID;

    /// <summary>
    /// The key is leaderboardEventID + "|" + type, so event "e1" with type "guild" gives
    /// "e1|guild". Each list keeps table order.
    /// </summary>
    static Dictionary<string, List<GSLeaderboardEventReward>> s_ByEventIdAndType = new Dictionary<string, List<GSLeaderboardEventReward>>();

    public static List<GSLeaderboardEventReward> ByEventIdAndType(string eventId, string rewardType)
    {
        if (data != null)
        {
            // An empty cache counts as unbuilt, so an empty table is regrouped on every call.
            if (s_ByEventIdAndType.Count <= 0)
            {
                foreach (GSLeaderboardEventReward gsBit in data.Values)
                {
                    string key = gsBit.leaderboardEventID + "|" + gsBit.type;
                    if (s_ByEventIdAndType.ContainsKey(key))
                    {
                        s_ByEventIdAndType[key].Add(gsBit);
                    }
                    else
                    {
                        s_ByEventIdAndType.Add(key, new List<GSLeaderboardEventReward>());
                        s_ByEventIdAndType[key].Add(gsBit);
                    }
                }
            }
            string requestedKey = eventId + "|" + rewardType;
            if (s_ByEventIdAndType.ContainsKey(requestedKey))
            {
                return s_ByEventIdAndType[requestedKey];
            }
            else
            {
                Debug.LogError("event ID " + eventId + " was not found!");
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first row in table order whose inclusive startRank..endRank range holds the
    /// rank. Rows 1..10 and 11..50 give the second row for rank 11. Returns null when no row
    /// matches.
    /// </summary>
    public static GSLeaderboardEventReward ByEventIdTypeAndRank(string eventID, string rewardType, int rank)
    {
        foreach (GSLeaderboardEventReward gsBit in data.Values)
        {
            if (gsBit.leaderboardEventID == eventID &&
                gsBit.type == rewardType &&
                gsBit.startRank <= rank &&
                gsBit.endRank >= rank)
            {
                return gsBit;
            }
        }
        return null;
    }
    
    public static IEnumerable<GSLeaderboardEventReward> ByEventId(string eventID)
    {
        if (data != null && !string.IsNullOrEmpty(eventID))
        {
            foreach (var eventReward in data.Values)
            {
                if (eventReward.leaderboardEventID == eventID)
                {
                    yield return eventReward;
                }
            }
        }
    }
    
    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_ByEventIdAndType.Clear();
    }
}
