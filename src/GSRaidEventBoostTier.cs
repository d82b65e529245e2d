/*
 * Boost tiers are stored per raid event and found by level. A lazily built index groups tiers by
 * eventID and sorts each group by Index. ByEventID walks that order, and GetTierForLevel and
 * GetMaxLevelForEvent scan it. ClearStaticCache drops the index so the next query rebuilds it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

[Serializable]
public class GSRaidEventBoostTier : GSStaticData<GSRaidEventBoostTier>
{
    /// <summary>
    /// Built once by InitByEventID and reset to null by ClearStaticCache.
    /// </summary>
    static Dictionary<string, List<GSRaidEventBoostTier>> s_ByEventID;

    [JsonProperty("eventID")] private string m_EventID = string.Empty;
    [JsonProperty("type")] [JsonConverter(typeof(EnumJsonConverter<BoostType>))] private BoostType m_Type;
    [JsonProperty("index")] private int m_Index;
    [JsonProperty("minLevel")] private int m_MinLevel;
    [JsonProperty("maxLevel")] private int m_MaxLevel;
    [JsonProperty("decayPeriod")] private int m_DecayPeriod;
    [JsonProperty("multiplier")] private float m_Multiplier;
    [JsonProperty("boostSkillID")] private string m_BoostSkillID;

    /// <summary>
    /// An unknown eventID yields an empty sequence. Because this is an iterator, InitByEventID runs
    /// on the first MoveNext, not when ByEventID is called.
    /// </summary>
    public static IEnumerable<GSRaidEventBoostTier> ByEventID(string eventID)
    {
        InitByEventID();

        List<GSRaidEventBoostTier> orderedByIndex = null;
        if (s_ByEventID.TryGetValue(eventID, out orderedByIndex))
        {
            for (int i = 0; i < orderedByIndex.Count; i++)
            {
                yield return orderedByIndex[i];
            }
        }
    }

    /// <summary>
    /// Returns the first tier in Index order whose inclusive range holds level, or null. Example:
    /// with tiers 0–4 and 5–9, level 5 returns the second.
    /// </summary>
    public static GSRaidEventBoostTier GetTierForLevel(string eventID, int level)
    {
        foreach (GSRaidEventBoostTier tier in ByEventID(eventID))
        {
            if (level >= tier.MinLevel && level <= tier.MaxLevel)
                return tier;
        }
        return null;
    }

    /// <summary>
    /// Returns 0 when the event has no tiers or no positive MaxLevel.
    /// </summary>
    public static int GetMaxLevelForEvent(string eventID)
    {
        int maxLevel = 0;
        foreach(GSRaidEventBoostTier tier in ByEventID(eventID))
        {
            if (tier.MaxLevel > maxLevel)
                maxLevel = tier.MaxLevel;
        }
        return maxLevel;
    }

    static void InitByEventID()
    {
        if (s_ByEventID != null)
            return;

        s_ByEventID = new Dictionary<string, List<GSRaidEventBoostTier>>();
        foreach(GSRaidEventBoostTier tier in GSStaticData<GSRaidEventBoostTier>.data.Values)
        {
            List<GSRaidEventBoostTier> eventTiers = null;
            if(!s_ByEventID.TryGetValue(tier.EventID, out eventTiers))
            {
                eventTiers = new List<GSRaidEventBoostTier>();
                s_ByEventID.Add(tier.EventID, eventTiers);
            }

            eventTiers.Add(tier);
        }

        foreach(List<GSRaidEventBoostTier> eventTiers in s_ByEventID.Values)
        {
            // Sorting here fixes the scan order for both lookups.
            eventTiers.Sort((x, y) => x.Index.CompareTo(y.Index));
        }
    }

    public override void ClearStaticCache()
    {
        base.ClearStaticCache();
        s_ByEventID = null;
    }

    public string EventID { get { return m_EventID; } }
    public BoostType Type { get { return m_Type; } }
    public int Index { get { return m_Index; } }
    public int MinLevel { get { return m_MinLevel; } }
    public int MaxLevel { get { return m_MaxLevel; } }
    public int DecayPeriod { get { return m_DecayPeriod; } }
    public float Multiplier { get { return m_Multiplier;  } }
    public GSSkill BoostStaticSkill { get { return GSStaticData<GSSkill>.ByID(m_BoostSkillID); } }
    public GSRaidEvent Event { get { return GSStaticData<GSRaidEvent>.ByID(m_EventID); } }

    [Serializable]
    public enum BoostType
    {
        invalid = 0,
        damage = 1,
    }
}
