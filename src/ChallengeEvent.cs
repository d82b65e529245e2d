using System.Collections.Generic;
using System.Linq;
using Core;
using Newtonsoft.Json;

/// <summary>
/// A challenge event bound to one schedule entry; GSSchedule.GetSchedulable makes it by reflection
/// through IDExists and FromStatic.
/// </summary>
public class ChallengeEvent : GSChallengeEvent, ISchedulable
{
	private const string SEEN_PREFKEY = "ChallengeEventSeen";

	public GSSchedule schedule { get; set; }

	/// <summary>
	/// The challenge events whose schedule is in its main phase.
	/// </summary>
	public static List<ChallengeEvent> currentEvents
	{
		get { return GSSchedule.GetPhaseAll<ChallengeEvent>(ScheduleState.MainPhase); }
	}

	/// <summary>
	/// A copy of the static row (through JSON, so the row stays untouched) tied to the schedule.
	/// </summary>
	public static ChallengeEvent FromStatic(string id, GSSchedule schedule)
	{
		GSChallengeEvent row = GSStaticData<GSChallengeEvent>.ByID(id);
		ChallengeEvent result = JsonConvert.DeserializeObject<ChallengeEvent>(JsonConvert.SerializeObject(row));
		result.schedule = schedule;
		return result;
	}

	/// <summary>
	/// The event's checkpoint battles in ladder order.
	/// </summary>
	public List<GSChallengeEventBattle> GetBattles()
	{
		return GSStaticData<GSChallengeEventBattle>.data.Values.Where(b => b.challengeEventID == id).OrderBy(b => b.battleIndex).ToList();
	}

	/// <summary>
	/// True once every checkpoint battle has been won and its reward collected.
	/// </summary>
	public bool IsComplete()
	{
		ChallengeEventProgress progress = BlitzHelper.currentUser.GetChallengeEventProgress(id);
		return progress != null && GetBattles().All(b => progress.IsCompleted(b.id) && progress.IsCollected(b.id));
	}

	/// <summary>
	/// True within 86400 seconds of the last MarkSeen.
	/// </summary>
	public bool SeenToday
	{
		get { return DBTimeHelper.GetCurrentDBTimestamp() - BlitzPlayerPrefs.GetInt(SEEN_PREFKEY + id, 0) < 86400L; }
	}

	public void MarkSeen()
	{
		BlitzPlayerPrefs.SetInt(SEEN_PREFKEY + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}

	/// <summary>
	/// The challenge menu opens in the pre, main and post phases; it shows what each phase allows.
	/// </summary>
	public void BadgeClicked()
	{
		switch (schedule.state)
		{
			case ScheduleState.PrePhase:
			case ScheduleState.MainPhase:
			case ScheduleState.PostPhase:
				VillageManager.Instance.OpenMenu<menu_EventChallenge>(VillageManager.MenuType.Menu_EventChallenge, menu => menu.Setup(this));
				break;
		}
	}

	public bool BadgeVisible()
	{
		return schedule.showsHudBadge == 1 && !IsComplete();
	}

	public void UpdateNotifications()
	{
	}

	public void CreatePhaseMessage()
	{
	}

	string ISchedulable.Title { get { return Title; } }
	string ISchedulable.Desc { get { return Desc; } }
	string ISchedulable.ActionButtonImage { get { return ActionButtonImage; } }
	string ISchedulable.InfoTooltipID { get { return InfoTooltipID; } }
	string ISchedulable.RulesTitleText { get { return RulesTitleText; } }
	string ISchedulable.RulesTooltipHeaderText { get { return RulesTooltipHeaderText; } }
	string ISchedulable.RulesTooltipInfoText { get { return RulesTooltipInfoText; } }
}
