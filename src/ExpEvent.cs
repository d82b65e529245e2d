/*
 * Wraps an experience-event static row as a schedulable event. FromStatic copies the row's XP
 * multipliers and display fields, attaches a GSSchedule and loads every GSExpEventPeriod that
 * shares its periodID. CurrentlyRunningPeriod and NextPeriod measure the seconds elapsed since
 * schedule.start against those periods' second offsets. The badge handlers open the event menu
 * only while the schedule is in its main phase.
 */
using System.Collections.Generic;
using Core.Extensions;
using Newtonsoft.Json;
using UnityEngine;
using Core;

public class ExpEvent : GSExpEvent, ISchedulable
{
	public List<GSExpEventPeriod> timePeriods;

	public GSSchedule schedule { get; set; }

	public static ExpEvent currentEvent
	{
		get
		{
			// Asks the schedule for the ExpEvent that is currently in its main phase.
			return GSSchedule.GetPhase<ExpEvent>(ScheduleState.MainPhase);
		}
	}

	public static ExpEvent FromStatic(string id, GSSchedule schedule)
	{
		var info = GSStaticData<GSExpEvent>.ByID(id);
		var result = new ExpEvent();
		result.id = info.id;
		result.BattleXP = info.BattleXP;
		result.PotionXP = info.PotionXP;
		result.QuestXP = info.QuestXP;
		result.title = info.title;
		result.desc = info.desc;
		result.mainBackgroundImage = info.mainBackgroundImage;
		result.infoTooltipID = info.infoTooltipID;

		result.schedule = schedule;
		result.periodID = info.periodID;
		// Loaded after periodID is copied, because the period lookup is keyed by it.
		result.timePeriods = GSExpEventPeriod.GetAllOfPeriodID(result.periodID);
		return result;
	}

	public GSExpEventPeriod CurrentlyRunningPeriod()
	{
		var time = DBTimeHelper.GetCurrentDBDateTime();
		// Offsets are seconds since schedule.start: a start of 10:00 and a current time of 10:05
		// give 300, which falls inside a period with timeOn 0 and timeOff 600.
		var diff = time.Subtract(schedule.start);

		foreach (var period in timePeriods)
		{
			// Both bounds are exclusive, so exactly timeOn or timeOff seconds matches no period.
			// The first matching period in list order wins, and null means the time falls in a
			// gap.
			if (diff.TotalSeconds > period.timeOn && diff.TotalSeconds < period.timeOff)
			{
				return period;
			}
		}

		return null;
	}

	public GSExpEventPeriod NextPeriod()
	{
		var time = DBTimeHelper.GetCurrentDBDateTime();
		var diff = time.Subtract(schedule.start);

		// Only adjacent pairs in list order are compared, so the list must be in time order. With
		// periods [0,600] and [900,1500], 700 seconds returns the second period, while a time
		// before the first period, inside a period, or after the last yields null.
		for (int i = 0; i < timePeriods.Count-1; i++)
		{
			var period = timePeriods[i];
			var next = timePeriods[i+1];

			if (diff.TotalSeconds > period.timeOff && diff.TotalSeconds < next.timeOn)
			{
				return next;
			}
		}

		return null;
	}

	// ----------------------- ISchedulable -----------------------

	public void BadgeClicked()
	{
		switch (schedule.state)
		{
			case ScheduleState.PrePhase:
				break;
			// Only the main phase opens the XP event menu, and this instance is handed to Setup
			// once the menu exists.
			case ScheduleState.MainPhase:
				VillageManager.Instance.OpenMenu<Menu_EventXP>(VillageManager.MenuType.Menu_EventXP, 
					delegate(Menu_EventXP aMenu)
					{
                        aMenu.Setup(this);
                    });
				break;
			case ScheduleState.PostPhase:
				break;
		}
	}

	public bool BadgeVisible()
	{
		return true;
	}

	public void UpdateNotifications()
	{

	}

	public void MarkSeen()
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
