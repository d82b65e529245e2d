/*
 * Turns a static leaderboard event into a schedulable instance and keeps the points reported for
 * users and guilds in each event. FromStatic copies a static row into a new LeaderboardEvent
 * through a JSON round trip and attaches its schedule. UpdateEntries merges server responses into
 * two static maps keyed by event ID, and the point getters read those maps. SeenToday reads a
 * per-event seen time kept in player prefs.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Core;
using Newtonsoft.Json;


public class LeaderboardEvent : GSLeaderboardEvent, ISchedulable
{
    // track leaderboard entries per event
    private static Dictionary<string, Dictionary<int,int>> s_UserLeaderboardEntries = new Dictionary<string, Dictionary<int, int>>();
    private static Dictionary<string, Dictionary<int,int>> s_GuildLeaderboardEntries = new Dictionary<string, Dictionary<int, int>>();
    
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
#endregion

    public static GSLeaderboardEvent currentEvent
    {
        get
        {
            return GSSchedule.GetPhase<LeaderboardEvent>(ScheduleState.MainPhase);
        }
    }

    /// <summary>
    /// Serializing the static row and deserializing it as LeaderboardEvent gives a new subclass
    /// instance with the same JSON fields. It is separate from the shared row, so setting its
    /// schedule leaves the static table untouched.
    /// </summary>
    public static GSLeaderboardEvent FromStatic(string id, GSSchedule schedule)
    {
        GSLeaderboardEvent gsBit = GSStaticData<GSLeaderboardEvent>.ByID(id);
	    var json = JsonConvert.SerializeObject(gsBit);
	    var currentBit = JsonConvert.DeserializeObject<LeaderboardEvent>(json);

		currentBit.schedule = schedule;
        return currentBit;
    }

    public bool SeenToday
    {
        get
        {
            var seentime = BlitzPlayerPrefs.GetInt("LeaderboardEvent seen" + id);
            var currentTime = DBTimeHelper.GetCurrentDBTimestamp();
            // This is a rolling window of 60*60*24 = 86400 timestamp units from the stored mark,
            // not a calendar day.
            return currentTime - seentime < 60 * 60 * 24;
        }
    }

    public void MarkSeen()
    {
        // The timestamp is cast to int to fit the int player pref.
        BlitzPlayerPrefs.SetInt("LeaderboardEvent seen" + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
    }

    public void BadgeClicked()
    {
        switch(schedule.state) {
        case ScheduleState.PrePhase:
            break;

        case ScheduleState.MainPhase:
			break;

        case ScheduleState.PostPhase:
            break;
        }
    }

    public bool BadgeVisible()
    {
        return schedule.showsHudBadge == 1;
    }

    public void UpdateNotifications()
    {
    }

    /// <summary>
    /// Merges rather than replaces: listed IDs get their new points, and IDs missing from the
    /// response keep their old values. A null or empty users or guilds list leaves that map
    /// untouched.
    /// </summary>
    public static void UpdateEntries(string eventID, ServerObjects.ServerObj_Response response)
    {
        if (response.users != null && response.users.Count > 0)
        {
            // get the existing entries
            Dictionary<int, int> userEntries;
            if (!s_UserLeaderboardEntries.TryGetValue(eventID, out userEntries))
            {
                userEntries = new Dictionary<int, int>();
                s_UserLeaderboardEntries[eventID] = userEntries;
            }
            foreach (ServerObjects.LeaderboardUser user in response.users)
            {
                userEntries[user.userID] = user.points;
            }
        }

        if (response.guilds != null && response.guilds.Count > 0)
        {
            Dictionary<int, int> guildEntries;
            if (!s_GuildLeaderboardEntries.TryGetValue(eventID, out guildEntries))
            {
                guildEntries = new Dictionary<int, int>();
                s_GuildLeaderboardEntries[eventID] = guildEntries;
            }
            foreach (ServerObjects.LeaderboardGuild guild in response.guilds)
            {
                guildEntries[guild.guildID] = guild.points;
            }
        }
    }

    /// <summary>
    /// Returns 0 when no event is in its main phase.
    /// </summary>
    public static int GetCurrentEventPointsForUser(int userID)
    {
        if (currentEvent != null)
        {
            return GetEventPointsForUser(currentEvent.id, userID);
        }
        return 0;
    }

    /// <summary>
    /// Returns 0 when the event has no stored entries or the user isn't among them, because a miss
    /// leaves TryGetValue's out value at 0.
    /// </summary>
    public static int GetEventPointsForUser(string eventID, int userID)
    {
        Dictionary<int, int> userEntries;
        if (s_UserLeaderboardEntries.TryGetValue(eventID, out userEntries))
        {
            int points = 0;
            userEntries.TryGetValue(userID, out points);
            return points;
        }
        return 0;
    }

    public static int GetCurrentEventPointsForGuild(int guildID)
    {
        if (currentEvent != null)
        {
            return GetEventPointsForGuild(currentEvent.id, guildID);
        }
        return 0;
    }

    /// <summary>
    /// Same lookup as the user version, run against the guild map.
    /// </summary>
    public static int GetEventPointsForGuild(string eventID, int guildID)
    {
        Dictionary<int, int> guildEntries;
        if (s_GuildLeaderboardEntries.TryGetValue(eventID, out guildEntries))
        {
            int points = 0;
            guildEntries.TryGetValue(guildID, out points);
            return points;
        }
        return 0;
    }


    public void CreatePhaseMessage()
    {
    }
}
