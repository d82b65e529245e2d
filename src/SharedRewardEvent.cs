using System;
using Newtonsoft.Json;

/// <summary>
/// The schedule's shared reward event: a reward that a guild earns together. Its static row
/// (Resources/json/SharedRewardEvent.json) holds the event's display fields;
/// GSSchedule.GetSchedulable makes it through IDExists and FromStatic. It has no menu, so it shows
/// no badge.
/// </summary>
[Serializable]
public class SharedRewardEvent : GSEvent<SharedRewardEvent>, ISchedulable
{
	[JsonIgnore]
	public GSSchedule schedule { get; set; }

	/// <summary>
	/// A copy of the static row (through JSON, so the row stays untouched) tied to the schedule.
	/// </summary>
	public static SharedRewardEvent FromStatic(string id, GSSchedule schedule)
	{
		SharedRewardEvent result = JsonConvert.DeserializeObject<SharedRewardEvent>(JsonConvert.SerializeObject(ByID(id)));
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
