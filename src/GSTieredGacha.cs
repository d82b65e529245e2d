/*
 * Tiered gacha event rows, looked up by event ID or by store ID through two dictionaries that are
 * filled on first use. IsTiered tells whether a store ID belongs to any row. OnClearStaticCache
 * empties both indexes, so they refill from the current data on the next lookup.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GSTieredGacha : GSStaticData<GSTieredGacha>
{
    public string event_id;
    public int store_id;
    public string title;
    public string desc;
    public string infoTooltipID;
	
    static Dictionary<string, GSTieredGacha> s_ByEventId = new Dictionary<string, GSTieredGacha>();
    static Dictionary<int, GSTieredGacha> s_ByStoreId = new Dictionary<int, GSTieredGacha>();

    public static GSTieredGacha ByEventId(string eventId)
    {
        if (GSStaticData<GSTieredGacha>.data != null)
        {
            if (s_ByEventId.Count <= 0)
            {
                foreach (GSTieredGacha data in GSStaticData<GSTieredGacha>.data.Values)
                {
                    // The first row for each event_id wins. Later duplicates are skipped, so Add
                    // never throws.
                    if (!s_ByEventId.ContainsKey(data.event_id))
                        s_ByEventId.Add(data.event_id, data);
                }
            }

            if (s_ByEventId.ContainsKey(eventId))
                return s_ByEventId[eventId];
            Debug.LogError("eventID " + eventId + " was not found!");
        }

        return null;
    }

    public static GSTieredGacha ByStoreId(int storeId)
    {
        if (GSStaticData<GSTieredGacha>.data != null)
        {
            if (s_ByStoreId.Count <= 0)
            {
                foreach (GSTieredGacha data in GSStaticData<GSTieredGacha>.data.Values)
                {
                    // As with event IDs, the first row for each store_id is kept.
                    if (!s_ByStoreId.ContainsKey(data.store_id))
                        s_ByStoreId.Add(data.store_id, data);
                }
            }

            // Unlike ByEventId, an unknown store ID returns null without logging, so IsTiered can
            // test any ID quietly.
            if (s_ByStoreId.ContainsKey(storeId))
                return s_ByStoreId[storeId];
        }
        return null;
    }

    public static bool IsTiered(int id)
    {
        return !(ByStoreId(id) == null);
    }

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_ByEventId.Clear();
        s_ByStoreId.Clear();
    }
}
