using System;
using Newtonsoft.Json;

/// <summary>
/// A store event bound to one schedule entry; GSSchedule.GetSchedulable makes it by reflection
/// through IDExists and FromStatic, as it makes the other events.
/// </summary>
public class StoreEvent : GSStoreEvent, ISchedulable
{
	public GSSchedule schedule { get; set; }

	/// <summary>
	/// A copy of the static row (through JSON, so the row stays untouched) tied to the schedule. The
	/// copy is of the schedule's event type when that is a kind of store event (TieredGacha), so
	/// that a search for that type finds it.
	/// </summary>
	public static StoreEvent FromStatic(string id, GSSchedule schedule)
	{
		GSStoreEvent storeEvent = GSStaticData<GSStoreEvent>.ByID(id);
		Type type = schedule == null ? null : Type.GetType(schedule.event_type.ToString());
		if (type == null || !typeof(StoreEvent).IsAssignableFrom(type))
		{
			type = typeof(StoreEvent);
		}
		StoreEvent result = (StoreEvent)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(storeEvent), type);
		result.schedule = schedule;
		return result;
	}

	public void MarkSeen()
	{
	}

	public void BadgeClicked()
	{
	}

	public bool BadgeVisible()
	{
		return false;
	}

	public void UpdateNotifications()
	{
	}

	public void CreatePhaseMessage()
	{
	}
}
