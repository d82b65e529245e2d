/*
 * Holds a guild's boost level for a raid event and the time it was last raised, and works out the
 * level after time-based decay. Each level decays once the DecayPeriod of the tier for that level
 * has passed. That tier is looked up level by level through GSRaidEventBoostTier. Both getters
 * therefore walk down from the stored level, adding periods to the last-level time until it passes
 * now. LastLevelDateTime is rebuilt from the stored timestamp after deserialization, or set
 * directly by GetEmpty.
 */
using System.Runtime.Serialization;

using Newtonsoft.Json;

using UnityEngine;

[System.Serializable]
public class RaidEventBoostData
{
    [JsonProperty("eventID")]
    private string m_EventID = string.Empty;
    [JsonProperty("currentLevel")]
    private int m_CurrentLevel = 0;
    [JsonProperty("lastLevelTSAsUnixTimestamp")]
    private int m_LastLevelTimestamp = 0;

    public static RaidEventBoostData GetEmpty(string eventID)
    {
        return new RaidEventBoostData()
        {
            m_EventID = eventID,
            m_CurrentLevel = 0,
            m_LastLevelTimestamp = 0,
            LastLevelDateTime = DBTimeHelper.ConvertToDateTime(0),
        };
    }

    public int LastLevelTimestamp
    {
        get { return m_LastLevelTimestamp; }
    }

    public System.DateTime LastLevelDateTime { get; private set; }

    /// <summary>
    /// Example: the stored level is 3, it was last raised at T, every period is 3600 s, and now is
    /// T+5000. At level 3 the decay time becomes T+3600, which is not past now, so the level drops.
    /// At level 2 it becomes T+7200, which is past now, so the method returns 2.
    /// </summary>
    public int GetCurrentLevel()
    {
        if (m_CurrentLevel == 0)
        {
            return 0;
        }

        int reducedLevelCount = m_CurrentLevel;

        System.DateTime now = DBTimeHelper.GetCurrentDBDateTime();
        System.DateTime decayTime = LastLevelDateTime;

        while (reducedLevelCount > 0 && decayTime < now)
        {
            var boostTier = GSRaidEventBoostTier.GetTierForLevel(m_EventID, reducedLevelCount);
            if (boostTier == null)
            {
                Debug.LogWarningFormat("Could not find boost tier for event {0} at level {1}", m_EventID, reducedLevelCount);
                // A missing tier ends the walk with no boost at all rather than a partial level.
                return 0;
            }

            decayTime = decayTime.AddSeconds(boostTier.DecayPeriod);
            if (decayTime > now)
            {
                return reducedLevelCount;
            }

            reducedLevelCount--;
        }

        // Reached when every level has decayed, giving 0, or when LastLevelDateTime is not before
        // now, giving the full stored level.
        return reducedLevelCount;
    }

    /// <summary>
    /// Makes the same walk as GetCurrentLevel but returns the time left in the surviving level's
    /// period. In the example above that is T+7200 − (T+5000) = 2200. It returns −1 when there is
    /// no level or everything has decayed, and 0 when a tier is missing.
    /// </summary>
    public int GetSecondsUntilNextDecay()
    {
        if (m_CurrentLevel == 0)
        {
            return -1;
        }

        int reducedLevelCount = m_CurrentLevel;

        System.DateTime now = DBTimeHelper.GetCurrentDBDateTime();
        System.DateTime decayTime = LastLevelDateTime;

        while (reducedLevelCount > 0 && decayTime <= now)
        {
            var boostTier = GSRaidEventBoostTier.GetTierForLevel(m_EventID, reducedLevelCount);
            if (boostTier == null)
            {
                Debug.LogWarningFormat("Could not find boost tier for event {0} at level {1}", m_EventID, reducedLevelCount);
                return 0;
            }

            decayTime = decayTime.AddSeconds(boostTier.DecayPeriod);
            if (decayTime > now)
            {
                // The cast truncates, so 2200.9 s reports as 2200.
                return (int)(decayTime - now).TotalSeconds;
            }

            reducedLevelCount--;
        }

        return -1;
    }

    /// <summary>
    /// Example: the current level is 5 in a tier with MinLevel 3 and a period of 3600, and the next
    /// decay is in 2200 s. Then levelsUntilClear is 2, and the method returns 2200 + 7200 = 9400.
    /// </summary>
    public int GetSecondsUntilMultiplierDecay()
    {
        int decayTime = GetSecondsUntilNextDecay();
        int currentLevel = GetCurrentLevel();
        var boostTier = GSRaidEventBoostTier.GetTierForLevel(m_EventID, currentLevel);
        if (boostTier != null)
        {
            // Adds the full periods of the levels left after the next decay until the tier is left:
            // below its MinLevel, or level 0 (no boost) in a tier that starts at 0. This assumes
            // every level in the tier has the same DecayPeriod.
            int levelsUntilClear = currentLevel - Mathf.Max(boostTier.MinLevel, 1);
            if (levelsUntilClear > 0)
                decayTime += boostTier.DecayPeriod * levelsUntilClear;
        }
        return decayTime;
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        LastLevelDateTime = DBTimeHelper.ConvertToDateTime(m_LastLevelTimestamp);
    }
}
