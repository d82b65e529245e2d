// Part of the game server stand-in: the timed events. The schedule is the game's GSSchedule table
// (src/Resources/json/GSSchedule.json, one event of each kind running), on the stand-in's clock
// (Scheduled: a running event began an hour before the server, MoveEventClock moves them all on), sent
// with the login answer as eventData.schedule; each answer below is computed from the request, the user and the event
// tables (GSProgressionEvent/Goal, GSRaidEvent, GSRaidEventBoostTier, GSLeaderboardEvent(Reward),
// GSChallengeEventBattle, GSPersonalEvent, GSNews, GSItem).
//   progression  personal progress: an "item" event counts the user's items of its progressionId,
//                an "xp" event the user's exp, any other kind what was reported to it (the raid's
//                damage); shared progress is the sum over the user's guild (Messages.Guild.cs), his
//                own without one. A goal is collected once, only when its progress is reached (a
//                shared one by a guild's member of a day or more); its reward item is added.
//   raid         the user's team (UpdateRaidEventTeam), the boost (UseRaidEventBoostItem: one boost
//                item spent, the level raised by the item's val0 up to the last tier) and the
//                boss damage of a raid battle's end (battleOver: one raid ticket spent, topped up each day to
//                the linked progression event's maxDailyActions), which is the
//                linked progression event's progress and the linked leaderboard's points.
//   leaderboard  points: the linked tournament's trophies, else the linked progression event's
//                personal progress; a guild's, its members' sum; ranks among all players and
//                guilds; a rank's reward is collected once, after the main phase.
//   news         the running GSNews rows as the news feed; NewsRead marks them read. Their images
//                are served at GET /news/<name>.png (NewsImage).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class Messages
{
	// refused event messages
	public const int EVENT_NOT_RUNNING = 20;
	public const int GOAL_NOT_REACHED = 21;
	public const int ALREADY_COLLECTED = 22;
	public const int NOT_ENOUGH_ITEMS = 23;
	public const int MAX_LEVEL = 24;

	private partial class User
	{
		public Dictionary<string, int> reportedProgress = new Dictionary<string, int>();
		public Dictionary<string, HashSet<string>> collectedGoals = new Dictionary<string, HashSet<string>>();
		public Dictionary<string, int> dailyActionsUsed = new Dictionary<string, int>();
		public Dictionary<string, long> dailyActionsReset = new Dictionary<string, long>();
		public Dictionary<string, int[]> raidTeams = new Dictionary<string, int[]>();
		public Dictionary<string, int> raidBoostLevel = new Dictionary<string, int>();
		public Dictionary<string, long> raidBoostTimestamp = new Dictionary<string, long>();
		public HashSet<string> leaderboardCollected = new HashSet<string>();
		public Dictionary<string, HashSet<string>> challengeCompleted = new Dictionary<string, HashSet<string>>();
		public Dictionary<string, HashSet<string>> challengeCollected = new Dictionary<string, HashSet<string>>();
		public HashSet<string> newsRead = new HashSet<string>();
		public HashSet<string> invasionPhasesDone = new HashSet<string>();
	}

	// ---- the login answer's session data ----

	// The schedule, the raid events' data, and the user's event progress (LocalUser reads
	// "allProgressionEventProgress" and "eventProgress" from the user).
	private void Login_Events(User user, JObject answer)
	{
		JObject schedule = new JObject();
		foreach (JObject row in m_Data.Table("GSSchedule").OfType<JObject>())
		{
			schedule[(string)row["id"]] = Scheduled(row);
		}
		answer["eventData"] = new JObject { ["schedule"] = schedule };
		answer["raidEventData"] = new JObject(RunningRaids().Select(raid => new JProperty(raid, RaidEventData(user, raid, true, true))));
		JObject userJson = answer["user"] as JObject;
		if (userJson == null)
		{
			answer["user"] = userJson = new JObject();
		}
		userJson["allProgressionEventProgress"] = new JObject(m_Data.Table("GSProgressionEvent").OfType<JObject>()
			.Select(e => new JProperty((string)e["id"], ProgressionProgress(user, (string)e["id"]))));
		userJson["items"] = JObject.FromObject(user.items);
		userJson["eventProgress"] = new JObject { ["challengeEventProgress"] = ChallengeProgressList(user), ["invasionEventProgress"] = InvasionProgress(user, 0) };
	}

	// ---- the schedule ----

	// How far the events' calendar runs ahead of the clock, in seconds (moves the events into their next
	// phase; the client reads the schedule at its next login); kept across server starts (and in the device
	// folder's file), as the arena's PvpClockOffset, so whoever moves it puts it back.
	public static long EventClockOffset;

	// The host's way to move it: call Messages.MoveEventClock <seconds>.
	public static void MoveEventClock(long seconds)
	{
		EventClockOffset += seconds;
	}

	// How long an event running at the server's start lasts.
	private const int EVENT_DAYS = 7;
	// The server's start; with a device folder, its first start's (kept with the users).
	private long m_EventsStart = Now();

	// A GSSchedule row on the stand-in's clock: one whose dates hold the server's start began an hour
	// before it and runs EVENT_DAYS days, another keeps its dates; both move back by the event clock's offset.
	private JObject Scheduled(JObject row)
	{
		JObject mine = (JObject)row.DeepClone();
		DateTime started = DateTimeOffset.FromUnixTimeSeconds(m_EventsStart).UtcDateTime;
		DateTime start = Date(row["start"]), end = Date(row["end"]);
		if (start <= started && started < end)
		{
			start = started.AddHours(-1);
			end = start.AddDays(EVENT_DAYS);
		}
		mine["start"] = start.AddSeconds(-EventClockOffset);
		mine["end"] = end.AddSeconds(-EventClockOffset);
		return mine;
	}

	private static DateTime Date(JToken value)
	{
		return value.Type == JTokenType.Date ? ((DateTime)value).ToUniversalTime() : DateTime.Parse((string)value, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
	}

	private static DateTime UtcNow()
	{
		return DateTimeOffset.FromUnixTimeSeconds(Now()).UtcDateTime;
	}

	// "pre", "main", "post", or null outside the schedule row's window, as GSSchedule.state reads it.
	private static string Phase(JObject row)
	{
		DateTime now = UtcNow();
		DateTime start = Date(row["start"]), end = Date(row["end"]);
		if (now < start.AddHours(-((double?)row["prePhaseHours"] ?? 0))) return null;
		if (now < start) return "pre";
		if (now < end) return "main";
		if (now < end.AddHours((double?)row["postPhaseHours"] ?? 0)) return "post";
		return null;
	}

	private IEnumerable<JObject> ScheduleRows(string eventType)
	{
		return m_Data.Table("GSSchedule").OfType<JObject>().Where(row => (string)row["event_type"] == eventType).Select(Scheduled);
	}

	private JObject ScheduleOf(string eventType, string itemID)
	{
		return ScheduleRows(eventType).FirstOrDefault(row => (string)row["scheduleItemID"] == itemID);
	}

	// The item id of the event of that type linked to the schedule row (same linkingId), or null.
	private string Linked(JObject row, string eventType)
	{
		string link = row == null ? null : (string)row["linkingId"];
		if (string.IsNullOrEmpty(link)) return null;
		JObject linked = ScheduleRows(eventType).FirstOrDefault(r => (string)r["linkingId"] == link);
		return linked == null ? null : (string)linked["scheduleItemID"];
	}

	private IEnumerable<string> RunningRaids()
	{
		return ScheduleRows("RaidEvent").Where(row => Phase(row) != null).Select(row => (string)row["scheduleItemID"]).Distinct();
	}

	// ---- progression events ----

	// A progression event's id, or the linking id of a schedule row that links one.
	private string ProgressionEventID(string id)
	{
		if (id == null) return null;
		if (m_Data.Row("GSProgressionEvent", id) != null) return id;
		JObject linked = ScheduleRows("ProgressionEvent").FirstOrDefault(row => (string)row["linkingId"] == id);
		return linked == null ? null : (string)linked["scheduleItemID"];
	}

	private int PersonalProgress(User user, string eventID)
	{
		JObject e = m_Data.Row("GSProgressionEvent", eventID);
		switch ((string)e["progressionType"])
		{
			case "item":
				return user.items.TryGetValue((int)e["progressionId"], out int held) ? held : 0;
			case "xp":
				return (int)user.exp;
			default:
				return user.reportedProgress.TryGetValue(eventID, out int reported) ? reported : 0;
		}
	}

	private int SharedProgress(User user, string eventID)
	{
		return GuildOf(user) == null ? PersonalProgress(user, eventID) : m_Users.Values.Where(u => u.guildID == user.guildID).Sum(u => PersonalProgress(u, eventID));
	}

	private IEnumerable<JObject> Goals(string eventID)
	{
		return m_Data.Table("GSProgressionEventGoal").OfType<JObject>().Where(g => (string)g["progressionEventID"] == eventID);
	}

	// The daily actions reset at the next UTC midnight; the count starts again after it, and an event whose
	// actions are an item (the raid's tickets) has it topped up to the day's actions, as the tournament's tickets.
	private int DailyActionsUsed(User user, string eventID)
	{
		long now = Now();
		if (!user.dailyActionsReset.TryGetValue(eventID, out long reset) || reset <= now)
		{
			user.dailyActionsReset[eventID] = (now / 86400 + 1) * 86400;
			user.dailyActionsUsed[eventID] = 0;
			JObject e = m_Data.Row("GSProgressionEvent", eventID);
			int item = (int?)e?["dailyActionItemID"] ?? 0;
			if (item > 0) user.items[item] = Math.Max(ItemsHeld(user, item), (int?)e["maxDailyActions"] ?? 0);
		}
		return user.dailyActionsUsed[eventID];
	}

	private JObject ProgressionProgress(User user, string eventID)
	{
		JObject e = m_Data.Row("GSProgressionEvent", eventID);
		HashSet<string> collected = user.collectedGoals.TryGetValue(eventID, out HashSet<string> c) ? c : new HashSet<string>();
		return new JObject
		{
			["eventID"] = eventID,
			["personalProgress"] = PersonalProgress(user, eventID),
			["sharedProgress"] = SharedProgress(user, eventID),
			["goals"] = new JObject(Goals(eventID).Select(g => new JProperty((string)g["id"], new JObject { ["collected"] = collected.Contains((string)g["id"]) }))),
			["dailyActions"] = new JObject
			{
				["actions"] = DailyActionsUsed(user, eventID),
				["resetTimestamp"] = user.dailyActionsReset[eventID],
				["maxDailyActions"] = (int?)e["maxDailyActions"] ?? 0,
			},
		};
	}

	private JObject Msg_eventGetProgressionEventProgress(User user, JObject data)
	{
		string eventID = ProgressionEventID((string)data["eventID"]);
		if (eventID == null) return Error(UNKNOWN_ID, "no progression event " + data["eventID"]);
		JObject answer = Ok();
		answer["progressionEventProgress"] = ProgressionProgress(user, eventID);
		return answer;
	}

	// A goal's reward, once its personal (or shared) progress reaches the goal's count, while the
	// event is shown (pre, main or post phase).
	private JObject Msg_eventCollectProgressionReward(User user, JObject data)
	{
		string eventID = ProgressionEventID((string)data["eventID"]);
		string goalID = (string)data["goalID"];
		JObject goal = eventID == null ? null : Goals(eventID).FirstOrDefault(g => (string)g["id"] == goalID);
		if (goal == null) return Error(UNKNOWN_ID, "no goal " + goalID + " in event " + data["eventID"]);
		JObject row = ScheduleOf("ProgressionEvent", eventID);
		if (row == null || Phase(row) == null) return Error(EVENT_NOT_RUNNING, "event " + eventID + " is not running");
		bool shared = (string)goal["goalType"] == "shared";
		if (shared)
		{
			// A shared goal's reward goes to the members of a guild, after their first day in it.
			GuildState guild = GuildOf(user);
			if (guild == null) return Error(NOT_IN_A_GUILD, "a shared goal needs a guild");
			if (Now() - guild.members[user.id].joined < m_Data.PropertyInt("minimum guild seconds for shared progression event goal collect"))
				return Error(GOAL_NOT_REACHED, "too new in the guild for a shared goal");
		}
		int progress = shared ? SharedProgress(user, eventID) : PersonalProgress(user, eventID);
		if (progress < (int)goal["requiredCount"]) return Error(GOAL_NOT_REACHED, "goal " + goalID + " needs " + goal["requiredCount"] + ", progress " + progress);
		if (!user.collectedGoals.TryGetValue(eventID, out HashSet<string> collected)) user.collectedGoals[eventID] = collected = new HashSet<string>();
		if (!collected.Add(goalID)) return Error(ALREADY_COLLECTED, "goal " + goalID + " was collected");
		JObject answer = GiveItem(user, (int)goal["rewardItemID"], 1);
		answer["progressionEventProgress"] = ProgressionProgress(user, eventID);
		return answer;
	}

	// An item added to the user's inventory, as an answer's itemsAdded.
	private JObject GiveItem(User user, int itemID, int quantity)
	{
		user.items[itemID] = (user.items.TryGetValue(itemID, out int n) ? n : 0) + quantity;
		JObject answer = Ok();
		answer["itemsAdded"] = new JArray(new JObject { ["itemID"] = itemID, ["quantity"] = quantity });
		return answer;
	}

	// ---- leaderboards ----

	// A leaderboard event's points: the trophies of the tournament linked to it, else the personal
	// progress of the progression event linked to it.
	private int LeaderboardPoints(User user, string leaderboardID)
	{
		string tournament = Linked(ScheduleOf("LeaderboardEvent", leaderboardID), "TournamentEvent");
		if (tournament != null) return PvpTournamentOf(user, tournament).trophies;
		string progression = Linked(ScheduleOf("LeaderboardEvent", leaderboardID), "ProgressionEvent");
		return progression == null ? 0 : PersonalProgress(user, progression);
	}

	// The users with points, best first (ties by user id).
	private List<User> Ranked(string leaderboardID)
	{
		return m_Users.Values.Where(u => LeaderboardPoints(u, leaderboardID) > 0)
			.OrderByDescending(u => LeaderboardPoints(u, leaderboardID)).ThenBy(u => u.id).ToList();
	}

	private int Rank(User user, string leaderboardID)
	{
		return Ranked(leaderboardID).IndexOf(user) + 1;
	}

	private JObject RankingUser(User user, string leaderboardID, int rank)
	{
		GuildState guild = GuildOf(user);
		return new JObject
		{
			["userID"] = user.id, ["username"] = user.username, ["level"] = user.level, ["rank"] = rank,
			["index"] = rank, ["avatarID"] = user.avatarClassID, ["points"] = LeaderboardPoints(user, leaderboardID),
			["guild_info"] = guild == null ? null : new JObject { ["guildId"] = guild.id, ["guildName"] = guild.name, ["guildFlag"] = guild.flag },
		};
	}

	private JObject Reward(string leaderboardID, string type, int rank)
	{
		return m_Data.Table("GSLeaderboardEventReward").OfType<JObject>().FirstOrDefault(r =>
			(string)r["leaderboardEventID"] == leaderboardID && (string)r["type"] == type && (int)r["startRank"] <= rank && rank <= (int)r["endRank"]);
	}

	private int GuildPoints(GuildState guild, string leaderboardID)
	{
		return m_Users.Values.Where(u => u.guildID == guild.id).Sum(u => LeaderboardPoints(u, leaderboardID));
	}

	// The guilds with points, best first (ties by guild id).
	private List<GuildState> RankedGuilds(string leaderboardID)
	{
		return Guilds.Values.Where(g => GuildPoints(g, leaderboardID) > 0)
			.OrderByDescending(g => GuildPoints(g, leaderboardID)).ThenBy(g => g.id).ToList();
	}

	private int GuildRank(User user, string leaderboardID)
	{
		GuildState guild = GuildOf(user);
		return guild == null ? 0 : RankedGuilds(leaderboardID).IndexOf(guild) + 1;
	}

	private JObject RankingGuild(GuildState guild, string leaderboardID, int rank)
	{
		return new JObject
		{
			["guildID"] = guild.id, ["rank"] = rank, ["index"] = rank, ["name"] = guild.name, ["flag"] = guild.flag,
			["level"] = guild.titans[guild.titanID].level, ["titanID"] = guild.titanID, ["points"] = GuildPoints(guild, leaderboardID),
		};
	}

	private JObject Ranking(User user, string leaderboardID)
	{
		int rank = Rank(user, leaderboardID);
		return new JObject
		{
			["points"] = LeaderboardPoints(user, leaderboardID),
			["rank"] = rank,
			["isRanked"] = rank > 0 && Reward(leaderboardID, "personal", rank) != null,
			["collected"] = user.leaderboardCollected.Contains(leaderboardID),
		};
	}

	private JObject GuildRanking(User user, string leaderboardID)
	{
		GuildState guild = GuildOf(user);
		int rank = GuildRank(user, leaderboardID);
		return new JObject
		{
			["points"] = guild == null ? 0 : GuildPoints(guild, leaderboardID),
			["rank"] = rank,
			["isRanked"] = rank > 0 && Reward(leaderboardID, "guild", rank) != null,
			["collected"] = user.leaderboardCollected.Contains(leaderboardID + "/guild"),
		};
	}

	// The ranking of a leaderboard event, or of the one linked to the event asked for (an event's menu
	// asks by its own id).
	private JObject Msg_GetLeaderboardRanking(User user, JObject data)
	{
		string id = (string)data["scheduleItemID"];
		JObject row = m_Data.Table("GSSchedule").OfType<JObject>().FirstOrDefault(r => (string)r["scheduleItemID"] == id);
		if (m_Data.Row("GSLeaderboardEvent", id) == null) id = Linked(row, "LeaderboardEvent");
		if (id == null) return Error(UNKNOWN_ID, "no leaderboard event " + data["scheduleItemID"]);
		JObject answer = Ok();
		answer["userRanking"] = Ranking(user, id);
		answer["guildRanking"] = GuildRanking(user, id);
		return answer;
	}

	private JObject Msg_GetLeaderboardUserAndGuildPoints(User user, JObject data)
	{
		string id = (string)data["scheduleItemID"];
		if (m_Data.Row("GSLeaderboardEvent", id) == null) return Error(UNKNOWN_ID, "no leaderboard event " + id);
		JObject answer = Ok();
		answer["user_rank"] = Rank(user, id);
		answer["user_points"] = LeaderboardPoints(user, id);
		answer["guild_rank"] = GuildRank(user, id);
		answer["guild_points"] = GuildOf(user) == null ? 0 : GuildPoints(GuildOf(user), id);
		return answer;
	}

	// 50 rows from fromRank (1 = the top).
	private JObject Msg_GetEventPlayerLeaderboard(User user, JObject data)
	{
		string id = (string)data["eventID"];
		int from = Math.Max(1, (int?)data["fromRank"] ?? 1);
		List<User> ranked = Ranked(id);
		JObject answer = Ok();
		answer["users"] = new JArray(ranked.Skip(from - 1).Take(50).Select((u, i) => RankingUser(u, id, from + i)));
		return answer;
	}

	// The rows around the user's rank (the top rows when unranked), with his and his guild's rank and points.
	private JObject Msg_GetEventPlayerLeaderboardAtUserRange(User user, JObject data)
	{
		int rank = Rank(user, (string)data["eventID"]);
		data["fromRank"] = Math.Max(1, rank - 25);
		return WithUserAndGuildPoints(user, data, Msg_GetEventPlayerLeaderboard(user, data));
	}

	// 50 guilds from fromRank.
	private JObject Msg_GetEventGuildLeaderboard(User user, JObject data)
	{
		string id = (string)data["eventID"];
		int from = Math.Max(1, (int?)data["fromRank"] ?? 1);
		JObject answer = Ok();
		answer["guilds"] = new JArray(RankedGuilds(id).Skip(from - 1).Take(50).Select((g, i) => RankingGuild(g, id, from + i)));
		return answer;
	}

	private JObject Msg_GetEventGuildLeaderboardAtUserRange(User user, JObject data)
	{
		data["fromRank"] = Math.Max(1, GuildRank(user, (string)data["eventID"]) - 25);
		return WithUserAndGuildPoints(user, data, Msg_GetEventGuildLeaderboard(user, data));
	}

	// An at-user-range answer with what GetLeaderboardUserAndGuildPoints tells of the event.
	private JObject WithUserAndGuildPoints(User user, JObject data, JObject answer)
	{
		answer.Merge(Msg_GetLeaderboardUserAndGuildPoints(user, new JObject { ["scheduleItemID"] = data["eventID"] }));
		return answer;
	}

	// The points of a guild's members.
	private JObject Msg_GetEventPointsForGuildUsers(User user, JObject data)
	{
		string id = (string)data["eventID"];
		int guildID = (int)data["guildID"];
		JObject answer = Ok();
		answer["users"] = new JArray(m_Users.Values.Where(u => u.guildID == guildID && guildID != 0).Select(u => RankingUser(u, id, Rank(u, id))));
		return answer;
	}

	// The personal reward of the user's rank, once the event's main phase is over.
	private JObject Msg_CollectPersonalLeaderboardReward(User user, JObject data)
	{
		string id = (string)data["eventID"];
		JObject row = ScheduleOf("LeaderboardEvent", id);
		if (row == null) return Error(UNKNOWN_ID, "no leaderboard event " + id);
		if (Phase(row) != "post") return Error(EVENT_NOT_RUNNING, "leaderboard " + id + " is not over");
		return CollectLeaderboardReward(user, id, "personal", Rank(user, id), id);
	}

	// The guild reward of the user's guild's rank, once for each member.
	private JObject Msg_CollectGuildLeaderboardReward(User user, JObject data)
	{
		string id = (string)data["eventID"];
		JObject row = ScheduleOf("LeaderboardEvent", id);
		if (row == null) return Error(UNKNOWN_ID, "no leaderboard event " + id);
		if (Phase(row) != "post") return Error(EVENT_NOT_RUNNING, "leaderboard " + id + " is not over");
		if (GuildOf(user) == null) return Error(NOT_IN_A_GUILD, "not in a guild");
		return CollectLeaderboardReward(user, id, "guild", GuildRank(user, id), id + "/guild");
	}

	private JObject CollectLeaderboardReward(User user, string id, string type, int rank, string collectedID)
	{
		JObject reward = Reward(id, type, rank);
		if (reward == null) return Error(GOAL_NOT_REACHED, "no " + type + " reward for rank " + rank);
		if (!user.leaderboardCollected.Add(collectedID)) return Error(ALREADY_COLLECTED, "leaderboard " + id + " was collected");
		if (type == "personal") Award(user, id, rank);
		return GiveItem(user, (int)reward["itemID"], 1);
	}

	// ---- personal events ----

	// The personal event's schedule row, starting now and lasting its durationHrs.
	private JObject Msg_GetPersonalEventSchedule(User user, JObject data)
	{
		JObject personal = m_Data.Row("GSPersonalEvent", (string)data["eventID"]);
		if (personal == null) return Error(UNKNOWN_ID, "no personal event " + data["eventID"]);
		string scheduleID = (string)personal["scheduleID"];
		JObject row = m_Data.Table("GSSchedule").OfType<JObject>().FirstOrDefault(r => (string)r["id"] == scheduleID || (string)r["scheduleItemID"] == scheduleID);
		if (row == null) return Error(UNKNOWN_ID, "no schedule " + scheduleID);
		JObject mine = (JObject)row.DeepClone();
		DateTime now = UtcNow();
		mine["start"] = now;
		mine["end"] = now.AddHours((double)personal["durationHrs"]);
		mine["isPersonal"] = true;
		JObject answer = Ok();
		answer["personalEventSchedule"] = new JObject { [(string)row["id"]] = mine };
		return answer;
	}

	// ---- challenge events ----

	private JArray ChallengeProgressList(User user)
	{
		return new JArray(m_Data.Table("GSChallengeEventBattle").OfType<JObject>().Select(b => (string)b["challengeEventID"]).Distinct().Select(id => new JObject
		{
			["eventID"] = id,
			["completed"] = new JArray((user.challengeCompleted.TryGetValue(id, out HashSet<string> done) ? done : new HashSet<string>()).ToArray()),
			["collected"] = new JArray((user.challengeCollected.TryGetValue(id, out HashSet<string> got) ? got : new HashSet<string>()).ToArray()),
		}));
	}

	// A won checkpoint battle's reward, once.
	private JObject Msg_eventCollectChallengeEventBattleRewards(User user, JObject data)
	{
		JObject battle = m_Data.Row("GSChallengeEventBattle", (string)data["battleID"]);
		if (battle == null) return Error(UNKNOWN_ID, "no challenge battle " + data["battleID"]);
		string eventID = (string)battle["challengeEventID"];
		if (!user.challengeCompleted.TryGetValue(eventID, out HashSet<string> done) || !done.Contains((string)battle["id"]))
			return Error(GOAL_NOT_REACHED, "challenge battle " + battle["id"] + " is not won");
		if (!user.challengeCollected.TryGetValue(eventID, out HashSet<string> got)) user.challengeCollected[eventID] = got = new HashSet<string>();
		if (!got.Add((string)battle["id"])) return Error(ALREADY_COLLECTED, "challenge battle " + battle["id"] + " was collected");
		JObject answer = GiveItem(user, (int)battle["rewardItemID"], 1);
		answer["eventProgress"] = new JObject { ["challengeEventProgress"] = ChallengeProgressList(user) };
		return answer;
	}

	// ---- raid events ----

	private JObject BoostTier(string raidID, int level)
	{
		return m_Data.Table("GSRaidEventBoostTier").OfType<JObject>().FirstOrDefault(t =>
			(string)t["eventID"] == raidID && (int)t["minLevel"] <= level && level <= (int)t["maxLevel"]);
	}

	private int MaxBoostLevel(string raidID)
	{
		return m_Data.Table("GSRaidEventBoostTier").OfType<JObject>().Where(t => (string)t["eventID"] == raidID).Select(t => (int)t["maxLevel"]).DefaultIfEmpty(0).Max();
	}

	// The boost level now: each level decays after its tier's decayPeriod, counted from the last
	// level up, as RaidEventBoostData.GetCurrentLevel reads it.
	private int BoostLevel(User user, string raidID)
	{
		int level = user.raidBoostLevel.TryGetValue(raidID, out int l) ? l : 0;
		long time = user.raidBoostTimestamp.TryGetValue(raidID, out long ts) ? ts : 0;
		long now = Now();
		while (level > 0)
		{
			JObject tier = BoostTier(raidID, level);
			if (tier == null) return 0;
			time += (long)tier["decayPeriod"];
			if (time > now) break;
			level--;
		}
		return level;
	}

	private JObject RaidEventData(User user, string raidID, bool teams, bool boost)
	{
		JObject raid = m_Data.Row("GSRaidEvent", raidID);
		string leaderboard = Linked(ScheduleOf("RaidEvent", raidID), "LeaderboardEvent");
		JObject data = new JObject
		{
			["eventID"] = raidID,
			["personalRank"] = leaderboard == null ? 0 : Rank(user, leaderboard),
			["guildRank"] = leaderboard == null ? 0 : GuildRank(user, leaderboard),
			["nextAvailableTeamUserID"] = NextTeamUser(user, raidID),
			// The top guild's points on the raid's board: the goal of a raid past its last phase.
			["topGuildPoints"] = leaderboard == null ? 0 : RankedGuilds(leaderboard).Select(g => GuildPoints(g, leaderboard)).FirstOrDefault(),
		};
		if (teams)
		{
			data["guildTeams"] = new JObject(m_Users.Values.Where(u => u.raidTeams.ContainsKey(raidID) && (u == user || (user.guildID != 0 && u.guildID == user.guildID)))
				.Select(u => new JProperty(u.id.ToString(), new JArray(u.raidTeams[raidID].Select((unitID, slot) => RaidUnit(u, unitID, slot))))));
		}
		if (boost)
		{
			data["guildBoost"] = new JObject
			{
				["eventID"] = raidID,
				["currentLevel"] = user.raidBoostLevel.TryGetValue(raidID, out int level) ? level : (int?)raid["startingBoostLevel"] ?? 0,
				["lastLevelTSAsUnixTimestamp"] = user.raidBoostTimestamp.TryGetValue(raidID, out long ts) ? ts : 0,
			};
		}
		return data;
	}

	// The team a raid battle fights with next: a guild mate's lent team, else the user's own (0: none).
	private int NextTeamUser(User user, string raidID)
	{
		User mate = user.guildID == 0 ? null : m_Users.Values.Where(u => u != user && u.guildID == user.guildID && u.raidTeams.ContainsKey(raidID)).OrderBy(u => u.id).FirstOrDefault();
		return mate != null ? mate.id : user.raidTeams.ContainsKey(raidID) ? user.id : 0;
	}

	private JObject RaidUnit(User user, int unitID, int slot)
	{
		JObject unit = user.units[unitID];
		return new JObject
		{
			["userID"] = user.id, ["username"] = user.username, ["userLevel"] = user.level, ["avatarID"] = user.avatarClassID,
			["slot"] = slot, ["unitID"] = unitID, ["availability"] = "Available", ["classID"] = unit["classID"],
			["rank"] = unit["rank"], ["exp"] = unit["exp"], ["unitKeys"] = unit["unitKeys"],
		};
	}

	private JObject RaidAnswer(User user, string raidID, bool teams, bool boost)
	{
		JObject answer = Ok();
		answer["raidEventData"] = new JObject { [raidID] = RaidEventData(user, raidID, teams, boost) };
		return answer;
	}

	private string RaidID(JObject data)
	{
		string id = (string)data["eventID"];
		return m_Data.Row("GSRaidEvent", id) != null ? id : null;
	}

	private JObject Msg_GetRaidEventData(User user, JObject data)
	{
		string raidID = RaidID(data);
		return raidID == null ? Error(UNKNOWN_ID, "no raid event " + data["eventID"]) : RaidAnswer(user, raidID, true, true);
	}

	private JObject Msg_GetRaidEventTeams(User user, JObject data)
	{
		string raidID = RaidID(data);
		return raidID == null ? Error(UNKNOWN_ID, "no raid event " + data["eventID"]) : RaidAnswer(user, raidID, true, false);
	}

	private JObject Msg_GetRaidEventBoost(User user, JObject data)
	{
		string raidID = RaidID(data);
		return raidID == null ? Error(UNKNOWN_ID, "no raid event " + data["eventID"]) : RaidAnswer(user, raidID, false, true);
	}

	// The team the user lends the raid: its own heroes, at most the event's userDonatedHeroes.
	private JObject Msg_UpdateRaidEventTeam(User user, JObject data)
	{
		string raidID = RaidID(data);
		if (raidID == null) return Error(UNKNOWN_ID, "no raid event " + data["eventID"]);
		int[] unitIDs = data["unitIDs"].ToObject<int[]>();
		int max = (int?)m_Data.Row("GSRaidEvent", raidID)["userDonatedHeroes"] ?? 0;
		if (unitIDs.Length == 0 || unitIDs.Length > max) return Error(BAD_REQUEST, "a raid team holds 1 to " + max + " heroes");
		if (unitIDs.Any(id => !user.units.ContainsKey(id)) || unitIDs.Distinct().Count() != unitIDs.Length) return Error(UNKNOWN_ID, "not the user's heroes");
		user.raidTeams[raidID] = unitIDs;
		return RaidAnswer(user, raidID, true, false);
	}

	// One boost item spent during the main phase: the level rises by the item's val0 (at least 1),
	// up to the event's last tier, and its decay starts again now.
	private JObject Msg_UseRaidEventBoostItem(User user, JObject data)
	{
		string raidID = RaidID(data);
		if (raidID == null) return Error(UNKNOWN_ID, "no raid event " + data["eventID"]);
		if (Phase(ScheduleOf("RaidEvent", raidID)) != "main") return Error(EVENT_NOT_RUNNING, "raid " + raidID + " is not running");
		int itemID = (int)data["itemID"];
		JObject item = m_Data.Item(itemID);
		if (item == null || (int)item["category"] != 28) return Error(UNKNOWN_ID, "item " + itemID + " is no raid boost");
		if (!user.items.TryGetValue(itemID, out int held) || held <= 0) return Error(NOT_ENOUGH_ITEMS, "no item " + itemID + " left");
		int level = BoostLevel(user, raidID);
		int max = MaxBoostLevel(raidID);
		if (level >= max) return Error(MAX_LEVEL, "the boost is at its last level " + max);
		user.items[itemID] = held - 1;
		user.raidBoostLevel[raidID] = Math.Min(max, level + Math.Max(1, (int?)item["val0"] ?? 1));
		user.raidBoostTimestamp[raidID] = Now();
		JObject answer = RaidAnswer(user, raidID, false, true);
		answer["removedItems"] = new JArray(new JObject { ["itemID"] = itemID, ["quantity"] = 1 });
		return answer;
	}

	// A raid battle's damage shared with the guild (the raid's end screen): the raid's data; the battle's
	// end (battleOver) spent its ticket and counted its damage.
	private JObject Msg_TeamShareRaid(User user, JObject data)
	{
		string raidID = ScheduleRows("RaidEvent").Where(row => Phase(row) == "main").Select(row => (string)row["scheduleItemID"]).FirstOrDefault();
		return raidID == null ? Error(EVENT_NOT_RUNNING, "no raid is running") : RaidAnswer(user, raidID, false, false);
	}

	// ---- a battle's events (battleOver) ----

	// The running XP event's BattleXP: its main phase, a period of its GSExpEventPeriod running (seconds
	// from its start) and the user's level in the schedule row's range; 1 without one.
	private float BattleXpMultiplier(User user)
	{
		foreach (JObject row in ScheduleRows("ExpEvent").Where(r => Phase(r) == "main"))
		{
			JObject xp = m_Data.Row("GSExpEvent", (string)row["scheduleItemID"]);
			double since = (UtcNow() - Date(row["start"])).TotalSeconds;
			if (xp != null && user.level >= (int)row["minPlayerLevel"] && user.level <= (int)row["maxPlayerLevel"] && m_Data.Table("GSExpEventPeriod").OfType<JObject>()
				.Any(p => (string)p["periodID"] == (string)xp["periodID"] && (double)p["timeOn"] < since && since < (double)p["timeOff"]))
				return (float)xp["BattleXP"];
		}
		return 1f;
	}

	// The running invasions' progress after a battle won: the phase running (GSInvasionEventPhase, hours
	// from the schedule's start) is completed by its battle, once; another battle of
	// its zone tells the player he is close, or at another difficulty which way to go; the phase's note
	// comes with its note_chance; its difficulty the invasion's (GSInvasionEventWave's, from 1: the battle's
	// plus one). At the login (no battle, 0) the phase's state only.
	private JArray InvasionProgress(User user, int battleID)
	{
		JArray list = new JArray();
		foreach (JObject row in ScheduleRows("InvasionEvent").Where(r => Phase(r) == "main"))
		{
			string id = (string)row["scheduleItemID"];
			double hours = (UtcNow() - Date(row["start"])).TotalHours;
			JObject phase = m_Data.Table("GSInvasionEventPhase").OfType<JObject>().FirstOrDefault(p =>
				(string)p["invasion_event_id"] == id && (double)p["start_hour"] <= hours && hours <= (double)p["end_hour"]);
			JObject target = phase == null ? null : Battle((int)phase["battle_id"]);
			if (target == null) continue;
			JObject fought = Battle(battleID);
			bool done = user.invasionPhasesDone.Contains(id + "/" + phase["id"]);
			bool found = battleID == (int)target["ID"] && !done;
			bool zone = fought != null && (int)fought["zoneID"] == (int)target["zoneID"] && battleID != (int)target["ID"];
			if (found) user.invasionPhasesDone.Add(id + "/" + phase["id"]);
			list.Add(new JObject
			{
				["event_id"] = id,
				["last_completed_phase_id"] = done ? (string)phase["id"] : "",
				["notes"] = new JArray(fought != null && m_Random.NextDouble() < (double)phase["note_chance"] ? new[] { (string)phase["note_id"] } : new string[0]),
				["difficulty"] = (int)target["difficulty"] + 1,
								["same_zone"] = zone && (int)fought["difficulty"] == (int)target["difficulty"],
				["to_easy"] = zone && (int)fought["difficulty"] > (int)target["difficulty"],
				["to_hard"] = zone && (int)fought["difficulty"] < (int)target["difficulty"],
				["phase_completed"] = found,
			});
		}
		return list;
	}

	// The challenge's next checkpoint (GSChallengeEventBattle by battleIndex) won in its main phase is
	// recorded; the answer's eventProgress holds the challenges' progress.
	private void ChallengeBattleWon(User user, string eventID, int battleID, JObject eventProgress)
	{
		JObject row = ScheduleOf("ChallengeEvent", eventID);
		if (row == null) return;
		if (!user.challengeCompleted.TryGetValue(eventID, out HashSet<string> done)) user.challengeCompleted[eventID] = done = new HashSet<string>();
		JObject next = m_Data.Table("GSChallengeEventBattle").OfType<JObject>().Where(b => (string)b["challengeEventID"] == eventID && !done.Contains((string)b["id"]))
			.OrderBy(b => (int)b["battleIndex"]).FirstOrDefault();
		if (Phase(row) == "main" && next != null && (int)next["battleID"] == battleID) done.Add((string)next["id"]);
		eventProgress["challengeEventProgress"] = ChallengeProgressList(user);
	}

	// The running progression events' tokens (of their item kind) for a battle won: the battle's stamina
	// cost, by the event's GSEventPointRules: a flat rule (HasHero, HasAffinity, HasRarity, HasRace) counts
	// its value once when the team holds such a hero, a kill rule its value for each enemy killed of its
	// kind (EnemiesKilled: each over its variable); the rule's operation applies it to the multiplier (1).
	// Answers the events' ids.
	private List<string> ProgressionTokens(User user, JObject battle, int[] unitIDs, int[] killed, Dictionary<int, int> items)
	{
		List<string> earning = new List<string>();
		JObject[] team = unitIDs.Select(id => m_Data.Character((int)user.units[id]["classID"])).Where(c => c != null).ToArray();
		JObject[] enemies = killed.Select(id => m_Data.Character(id)).Where(c => c != null).ToArray();
		foreach (JObject row in ScheduleRows("ProgressionEvent").Where(r => Phase(r) == "main"))
		{
			JObject e = m_Data.Row("GSProgressionEvent", (string)row["scheduleItemID"]);
			if (e == null || (string)e["progressionType"] != "item") continue;
			double multiplier = 1;
			foreach (JObject rule in m_Data.Table("GSEventPointRules").OfType<JObject>().Where(r => (string)r["event_id"] == (string)e["id"]))
			{
				int variable = (int?)rule["variable"] ?? 0;
				string str = (string)rule["strVar"];
				Func<JObject, bool> matches = (string)rule["rule"] switch
				{
					"HasHero" => c => (int)c["classID"] == variable,
					"HasAffinity" or "AffinityKilled" => c => (string)c["affinity"] == str,
					"HasRarity" or "RarityKilled" => c => (int)c["rarity"] == variable,
					"HasRace" or "RaceKilled" => c => (string)c["race"] == str,
					_ => null,
				};
				string ruleName = (string)rule["rule"];
				double count = ruleName == "EnemiesKilled" ? Math.Max(0, enemies.Length - variable) : matches == null ? 0
					: ruleName.StartsWith("Has") ? (team.Any(matches) ? 1 : 0) : enemies.Count(matches);
				if (count == 0) continue;
				double value = count * (double)rule["value"];
				switch ((string)rule["operation"])
				{
					case "add": multiplier += value; break;
					case "subtract": multiplier -= value; break;
					case "divide": multiplier /= value; break;
					default: multiplier *= value; break;
				}
			}
			AddLoot(items, (int)e["progressionId"], (int)Math.Round(((int?)battle["staminaCost"] ?? 0) * multiplier));
			earning.Add((string)e["id"]);
		}
		return earning;
	}

	// A raid battle's end (always a win): one raid ticket (the linked progression event's
	// dailyActionItemID) spent, a daily action counted, the boss damage sent added to the event's
	// progress (and the linked leaderboard's points); no story rewards.
	private JObject RaidBattleOver(User user, string raidID, JObject data, JObject answer)
	{
		string progression = Linked(ScheduleOf("RaidEvent", raidID), "ProgressionEvent");
		if (progression == null) return Error(UNKNOWN_ID, "raid " + raidID + " has no progression event");
		int damage = Math.Max(0, (int?)data["bossDamage"] ?? 0);
		int ticket = (int?)m_Data.Row("GSProgressionEvent", progression)["dailyActionItemID"] ?? 0;
		JArray removed = new JArray();
		if (ticket > 0)
		{
			if (!user.items.TryGetValue(ticket, out int held) || held <= 0) return Error(NOT_ENOUGH_ITEMS, "no raid ticket " + ticket + " left");
			user.items[ticket] = held - 1;
			removed.Add(new JObject { ["itemID"] = ticket, ["quantity"] = 1 });
		}
		user.dailyActionsUsed[progression] = DailyActionsUsed(user, progression) + 1;
		user.reportedProgress[progression] = (user.reportedProgress.TryGetValue(progression, out int p) ? p : 0) + damage;
		answer.Merge(RaidAnswer(user, raidID, false, false));
		answer["removedItems"] = removed;
		answer["progressionEventProgress"] = ProgressionProgress(user, progression);
		return answer;
	}

	// ---- news ----

	private JObject NewsEntry(User user, JObject news, JObject row)
	{
		string id = (string)news["id"];
		return new JObject
		{
			["id"] = id,
			["newsType"] = "event",
			["newsEnableTime"] = new DateTimeOffset(Date(row["start"])).ToUnixTimeSeconds(),
			["newsPriority"] = (int)((double?)row["priority"] ?? 0),
			["isRead"] = user.newsRead.Contains(id),
			["startTime"] = new DateTimeOffset(Date(row["start"])).ToUnixTimeSeconds(),
			["endTime"] = new DateTimeOffset(Date(row["end"])).ToUnixTimeSeconds(),
			["title"] = news["title"],
			["subtitle"] = news["rightText"],
			["mainImage"] = id + "_main.png",
			["mainText"] = news["desc"],
			["moreInfoImage"] = id + "_info.png",
			["moreInfoText"] = news["bottomText"],
			["EventScheduleID"] = row["id"],
		};
	}

	// The news of the running GSNews rows (their schedule in its main phase).
	private IEnumerable<JObject> RunningNews(User user)
	{
		foreach (JObject news in m_Data.Table("GSNews").OfType<JObject>())
		{
			JObject row = ScheduleOf("News", (string)news["id"]);
			if (row != null && Phase(row) == "main") yield return NewsEntry(user, news, row);
		}
	}

	private JObject Msg_GetNews(User user, JObject data)
	{
		JObject answer = Ok();
		answer["news"] = new JArray(RunningNews(user));
		return answer;
	}

	private JObject Msg_NewsRead(User user, JObject data)
	{
		string[] ids = data["newsIDs"].ToObject<string[]>();
		HashSet<string> running = new HashSet<string>(RunningNews(user).Select(n => (string)n["id"]));
		string unknown = ids.FirstOrDefault(id => !running.Contains(id));
		if (unknown != null) return Error(UNKNOWN_ID, "no news " + unknown);
		user.newsRead.UnionWith(ids);
		return Ok();
	}

	// A news image: a plain PNG, 128x64 for a main image and 64x64 for another, named
	// <news id>_<kind>.png after a running or past GSNews row; null for any other name.
	public byte[] NewsImage(string name)
	{
		string[] parts = Path.GetFileNameWithoutExtension(name).Split('_');
		if (!name.EndsWith(".png") || parts.Length < 2) return null;
		string id = string.Join("_", parts.Take(parts.Length - 1));
		lock (m_Lock)
		{
			if (m_Data.Row("GSNews", id) == null) return null;
		}
		return Png(parts[parts.Length - 1] == "main" ? 128 : 64, 64);
	}

	// A grey RGB PNG of that size.
	private static byte[] Png(int width, int height)
	{
		MemoryStream png = new MemoryStream();
		png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
		byte[] header = new byte[13];
		BigEndian(header, 0, width);
		BigEndian(header, 4, height);
		header[8] = 8;
		header[9] = 2;
		Chunk(png, "IHDR", header);
		MemoryStream pixels = new MemoryStream();
		using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.Fastest, true))
		{
			byte[] line = Enumerable.Repeat((byte)0x80, 1 + width * 3).ToArray();
			line[0] = 0;
			for (int y = 0; y < height; y++) zlib.Write(line);
		}
		Chunk(png, "IDAT", pixels.ToArray());
		Chunk(png, "IEND", new byte[0]);
		return png.ToArray();
	}

	private static void Chunk(Stream png, string type, byte[] data)
	{
		byte[] length = new byte[4];
		BigEndian(length, 0, data.Length);
		png.Write(length);
		byte[] typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
		png.Write(typed);
		byte[] crc = new byte[4];
		BigEndian(crc, 0, (int)Crc32(typed));
		png.Write(crc);
	}

	private static void BigEndian(byte[] buffer, int offset, int value)
	{
		buffer[offset] = (byte)(value >> 24);
		buffer[offset + 1] = (byte)(value >> 16);
		buffer[offset + 2] = (byte)(value >> 8);
		buffer[offset + 3] = (byte)value;
	}

	private static uint Crc32(byte[] data)
	{
		uint crc = 0xFFFFFFFF;
		foreach (byte b in data)
		{
			crc ^= b;
			for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
		}
		return ~crc;
	}
}
