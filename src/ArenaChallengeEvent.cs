using System;
using Newtonsoft.Json;

/// <summary>
/// The schedule's arena challenge event: a timed PvP challenge. Its static row
/// (Resources/json/ArenaChallengeEvent.json) holds the event's display fields;
/// GSSchedule.GetSchedulable makes it through IDExists and FromStatic. It has no menu, so it shows
/// no badge.
/// </summary>
[Serializable]
public class ArenaChallengeEvent : GSEvent<ArenaChallengeEvent>, ISchedulable
{
	[JsonIgnore]
	public GSSchedule schedule { get; set; }

	/// <summary>
	/// A copy of the static row (through JSON, so the row stays untouched) tied to the schedule.
	/// </summary>
	public static ArenaChallengeEvent FromStatic(string id, GSSchedule schedule)
	{
		ArenaChallengeEvent result = JsonConvert.DeserializeObject<ArenaChallengeEvent>(JsonConvert.SerializeObject(ByID(id)));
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
