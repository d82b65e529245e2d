/*
 * Describes personal events that start on a trigger condition, and groups them by that condition.
 * The condition arrives in JSON as a phrase, which the nested converter maps to and from the
 * ConditionTrigger enum. The other settings are private JSON fields behind read-only properties.
 * ByCondition builds the per-condition map on first use, and OnClearStaticCache drops it so the
 * next call rebuilds from the current table.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSPersonalEvent : GSStaticData<GSPersonalEvent>
{
    private class ConditionConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof(ConditionTrigger);
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Any other phrase reads as None rather than
        /// failing.
        /// </summary>
        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.Value.ToString())
            {
                case ConditionCreation: return ConditionTrigger.Creation;
                case ConditionCompleteBattle: return ConditionTrigger.CompleteBattle;
                case ConditionCollectHero: return ConditionTrigger.CollectHero;
                case ConditionPurchasePack: return ConditionTrigger.PurchasePack;
            }
            return ConditionTrigger.None;
        }

        /// <summary>
        /// None, values outside the enum and values that fail the cast are all written as an empty
        /// string. This lets None round-trip, because an empty string reads back as None.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            try
            {
                switch ((ConditionTrigger)value)
                {
                    case ConditionTrigger.Creation: writer.WriteValue(ConditionCreation); break;
                    case ConditionTrigger.CompleteBattle: writer.WriteValue(ConditionCompleteBattle); break;
                    case ConditionTrigger.CollectHero: writer.WriteValue(ConditionCollectHero); break;
                    case ConditionTrigger.PurchasePack: writer.WriteValue(ConditionPurchasePack); break;
                    default: writer.WriteValue(string.Empty); break;
                }
            }
            catch
            {
                writer.WriteValue(string.Empty);
            }
        }
    }
#region Condition Mapping
    [JsonIgnore]
    private static Dictionary<ConditionTrigger, List<GSPersonalEvent>> s_ByCondition;

    private static void CreateConditionMap()
    {
        if (s_ByCondition != null) return;
        // Every enum value, None included, gets a list first, so the per-row add and ByCondition
        // never miss a key.
        s_ByCondition = new Dictionary<ConditionTrigger, List<GSPersonalEvent>>();
        var values = System.Enum.GetValues(typeof(ConditionTrigger));
        foreach (var v in values)
        {
            var list = new List<GSPersonalEvent>();
            s_ByCondition.Add((ConditionTrigger)v, list);
        }

        foreach (var datum in data.Values)
        {
            s_ByCondition[datum.m_Condition].Add(datum);
        }
    }

    /// <summary>
    /// Returns a new array copy, which is empty for a condition no row uses, so callers cannot
    /// change the cached lists.
    /// </summary>
    public static GSPersonalEvent[] ByCondition(ConditionTrigger condition)
    {
        CreateConditionMap();
        return s_ByCondition[condition].ToArray();
    }

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_ByCondition = null;
    }
#endregion
    public enum ConditionTrigger
    {
        None, Creation, CompleteBattle, CollectHero, PurchasePack
    };

    /// <summary>
    /// These phrases are the exact JSON values the converter accepts and writes.
    /// </summary>
    private const string ConditionCreation = "creation";
    private const string ConditionCompleteBattle = "completing a battle";
    private const string ConditionCollectHero = "collecting a hero";
    private const string ConditionPurchasePack = "purchasing a pack";

    /// <summary>
    /// A row without a condition keeps the enum default, None.
    /// </summary>
    [JsonProperty("condition"), JsonConverter(typeof(ConditionConverter))]
    private ConditionTrigger m_Condition;
    [JsonProperty("durationHrs")]
    private int m_DurationHours;
    [JsonProperty("standbyMins")]
    private int m_StandbyMinutes;
    [JsonProperty("scheduleID")]
    private string m_ScheduleID = string.Empty;

    [JsonProperty("classID")]
    private int m_ClassID;
    [JsonProperty("keyID")]
    private int m_KeyID;
    [JsonProperty("craftingID")]
    private int m_CraftingID;

    [JsonIgnore]
    public ConditionTrigger Condition
    {
        get { return m_Condition; }
    }

    [JsonIgnore]
    public string ScheduleID
    {
        get { return m_ScheduleID; }
    }

    /// <summary>
    /// Looks the schedule up by ID on every read rather than caching it.
    /// </summary>
    [JsonIgnore]
    public GSSchedule Schedule
    {
        get { return GSSchedule.ByScheduleItemID(m_ScheduleID); }
    }

    [JsonIgnore]
    public int DurationHours
    {
        get { return m_DurationHours; }
    }

    [JsonIgnore]
    public int StandbyMinutes
    {
        get { return m_StandbyMinutes; }
    }

    [JsonIgnore]
    public int ClassID
    {
        get { return m_ClassID; }
    }

    [JsonIgnore]
    public int KeyID
    {
        get { return m_KeyID; }
    }

    [JsonIgnore]
    public int CraftingID
    {
        get { return m_CraftingID; }
    }
}
