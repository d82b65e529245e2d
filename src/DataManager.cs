/*
 * Replaces the runtime schedule data with the event's schedule, or with an empty schedule when
 * either is null.
 */
using System.Collections.Generic;

public class DataManager
{
    public static void OverrideEventData(ServerObjects.EventData eventData)
    {
        GSStaticData<GSSchedule>.RuntimeFill(eventData != null && eventData.schedule != null ? eventData.schedule : new Dictionary<string, GSSchedule>());
    }
}
