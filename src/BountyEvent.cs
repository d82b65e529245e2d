using System;
using Newtonsoft.Json;

/// <summary>
/// The schedule's bounty event: the world's kills of its targets counted toward shared goals
/// (bountyAddedObj). Its static row (Resources/json/BountyEvent.json) holds the event's display
/// fields; GSSchedule.GetSchedulable makes it through IDExists and FromStatic. It has no menu, so
/// it shows no badge.
/// </summary>
[Serializable]
public class BountyEvent : GSEvent<BountyEvent>, ISchedulable
{
	[JsonIgnore]
	public GSSchedule schedule { get; set; }

	/// <summary>
	/// A copy of the static row (through JSON, so the row stays untouched) tied to the schedule.
	/// </summary>
	public static BountyEvent FromStatic(string id, GSSchedule schedule)
	{
		BountyEvent result = JsonConvert.DeserializeObject<BountyEvent>(JsonConvert.SerializeObject(ByID(id)));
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
