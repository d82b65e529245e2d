/*
 * Schedulable news item built from a static news row, with a lookup of the newest news running on
 * the current date. Clicking its badge during the main phase opens the news menu set up with this
 * item.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

public class News : GSNews, ISchedulable
{
    public static News latestNews
    {
        get
        {
            // Among the news scheduled for the current date, the one with the latest schedule
            // start wins. Returns null when there is none.
            List<News> newsList = GSSchedule.GetSchedulablesForCurrentDate<News>();
            if (newsList == null || newsList.Count == 0)
                return null;
            return newsList.OrderByDescending(x => x.schedule.start).First();
        }
    }
    
    /// <summary>
    /// The JSON round trip gives a new News instance that copies the static row's fields, so the
    /// schedule set on it stays off the shared row.
    /// </summary>
    public static News FromStatic(string id, GSSchedule schedule)
    {
        GSNews gsBit = GSStaticData<GSNews>.ByID(id);
	    var json = JsonConvert.SerializeObject(gsBit);
	    var currentBit = JsonConvert.DeserializeObject<News>(json);

		currentBit.schedule = schedule;
        return currentBit;
    }

	#region ISchedulable Methods

	public GSSchedule schedule { get; set; }
	
    string ISchedulable.Title
    {
        get { return Title; }
    }

    string ISchedulable.Desc
    {
        get { return Desc; }
    }

    string ISchedulable.ActionButtonImage
    {
        get { return ActionButtonImage; }
    }

    string ISchedulable.InfoTooltipID
    {
        get { return InfoTooltipID; }
    }

    string ISchedulable.RulesTitleText
    {
        get { return RulesTitleText; }
    }

    string ISchedulable.RulesTooltipHeaderText
    {
        get { return RulesTooltipHeaderText; }
    }

    string ISchedulable.RulesTooltipInfoText
    {
        get { return RulesTooltipInfoText; }
    }

	public void BadgeClicked()
	{
		switch(schedule.state) {
		case ScheduleState.PrePhase:
			break;

		case ScheduleState.MainPhase:
            // The menu opens with a callback that passes this item to the menu's Setup.
            VillageManager.Instance.OpenMenu<menu_News>(VillageManager.MenuType.Menu_EventNews, delegate ( menu_News aMenu )
            {
                aMenu.Setup((News)this);
			});

			break;

		case ScheduleState.PostPhase:
			break;
		}
	}

	public bool BadgeVisible()
	{
        // Always true, unlike LeaderboardEvent, which reads the schedule's HUD badge flag.
        return true;
	}

	public void UpdateNotifications()
	{
	}

	#endregion

    public void CreatePhaseMessage()
    {
    }
}
