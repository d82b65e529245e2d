/*
 * Maps each schedule event type to the village menus that belong to it, built lazily from all
 * bundle rows. Several rows with the same event type add several menus, in data order.
 */
using System;
using System.Collections.Generic;
using Core;

/// Runtime representation of static data defined for a "GSEventBundle".
[Serializable]
public class GSEventBundle : GSStaticData<GSEventBundle>
{
    /// <summary>
    /// Null until the first lookup; ClearStaticCache resets it to null so it is rebuilt.
    /// </summary>
    static Dictionary<GSSchedule.EventType, List<VillageManager.MenuType>> s_ByEventType;
    // Data

    public GSSchedule.EventType        eventType;
    public VillageManager.MenuType menuType;

    // Access

    public static bool EventTypeExists(GSSchedule.EventType eventType)
    {
        InitByEventType();

        return s_ByEventType.ContainsKey(eventType);
    }

    public static VillageManager.MenuType[] ByEventType(GSSchedule.EventType eventType)
    {
        InitByEventType();
        List<VillageManager.MenuType> menus = null;
        s_ByEventType.TryGetValue(eventType, out menus);
        // Returns a fresh array on each call, and an empty one for an event type with no rows.
        return menus != null ? menus.ToArray() : new VillageManager.MenuType[0];
    }

    private static void InitByEventType()
    {
        // The null check, not an empty dictionary, marks the map as built, so it is built only
        // once even when data is empty.
        if (s_ByEventType != null)
        {
            return;
        }

        s_ByEventType = new Dictionary<GSSchedule.EventType, List<VillageManager.MenuType>>();

        foreach (var pair in data)
        {
            List<VillageManager.MenuType> menus = null;
            if (!s_ByEventType.TryGetValue(pair.Value.eventType, out menus))
            {
                menus = new List<VillageManager.MenuType>();
                s_ByEventType.Add(pair.Value.eventType, menus);
            }
            menus.Add(pair.Value.menuType);
        }
    }

    public override void ClearStaticCache()
    {
        base.ClearStaticCache();
        s_ByEventType = null;
    }
}
