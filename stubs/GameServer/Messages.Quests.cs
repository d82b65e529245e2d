// Part of the game server stand-in: side quests, daily goals and achievements, the daily reward and
// the reset timers, computed from the user and the game's data (src/Bundles/bindata SideQuestDB,
// QuestDB_DailyQuests, ItemDB_DailyRewards, ResetTimeDB; the GS tables).
//   side quests   getSideQuests, getSideQuestsToPickFrom, refreshQuestsToPickFrom (once an interval),
//                 acceptSideQuest (a free unlocked slot, a team of the user's free heroes that meets
//                 the quest's hero count, requirements and level range), hurrySideQuest (crowns for
//                 the time left), completeSideQuest (once its time is up: won when the team's power
//                 reaches the quest's), collectSideQuest (once completed: the reward, or the fail item)
//   goals         getDailyQuests (the day's goals, made anew each UTC day, and the achievements under
//                 way), setDailyGoalProgress, claimQuestReward (once its progress is full)
//   daily reward  one calendar day's item a UTC day, taken at the day's first login (the login answer
//                 carries it) or by getDailyReward with collect; getDailyReward tells the calendar
//   timers        doResetableAction (ResetTimeDB: once its time has passed since the last)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class Messages
{
	// errorCode values of this part's refusals.
	public const int QUEST_REFUSED = 6;      // the rules refuse it: slot, team, level, already taken
	public const int QUEST_NOT_FINISHED = 7; // its time, progress or timer has not run out

	private const int SIDE_QUESTS_TO_PICK = 3;
	private const int GO_CHALLENGE = 2;      // SideQuestType.GoChallenge
	private const int TUTORIAL_QUEST = 4;    // the side quest lessons' quest type (IntroTutorialManager looks for it)
	private const int SIDEQUEST_PART1START_KEY = 191;   // IntroTutorialManager's side quest tutorial keys
	private const int SIDEQUEST_PART1SPEEDUP_KEY = 192;
	private const int FIRST_CALENDAR = 1;    // ItemDB_DailyRewards' first-time calendar
	private const int STANDARD_CALENDAR = 2;
	private const int FIRST_CALENDAR_DAYS = 7;
	private const int FREE_SUMMON = 1;       // ResetTimerManager.ResetType
	private const int DAILY_SUMMON_KEY = 210;
	private const long DAY = 86400;

	private partial class User
	{
		public List<SideQuestState> sideQuests = new List<SideQuestState>();
		public List<SideQuestState> sideQuestsToPick = new List<SideQuestState>();
		public long sideQuestLastRefresh;
		public int nextSideQuestID = 1;
		public List<GoalState> goals = new List<GoalState>();
		public HashSet<int> achievementsClaimed = new HashSet<int>();
		public long goalsDay = -1;
		public int nextGoalID = 1;
		public int dailyRewardID;
		public int dayClaimed;
		public int totalDays;
		public long calendarStart;
		public long dailyRewardDay = -1;
		public Dictionary<int, long> resetTimers = new Dictionary<int, long>();
		public int rewardRolls;
	}

	// ServerObjects.UserSideQuest, and the power of the team sent on it (kept with the user, so a quest
	// ends as won after a restart too; the client reads no power).
	private class SideQuestState
	{
		public int ID;
		public int sideQuestID;
		public long endTS;
		public int complete;
		public int won;
		public int collected;
		public int slot = -1;
		public int[] units;
		public float power;
	}

	// LocalUser.ActiveQuest
	private class GoalState
	{
		public int ID;
		public int questID;
		public float progress;
		public long expireTs;
		public bool achievement;
	}

	private readonly Dictionary<string, JToken> m_BinData = new Dictionary<string, JToken>();

	// ---- side quests ----

	private JObject Msg_getSideQuests(User user, JObject data)
	{
		return SideQuestAnswer(user, Ok());
	}

	// A tutorial quest that fits is offered again once collected, until its hide key (the side quest
	// lessons take it twice).
	private JObject Msg_getSideQuestsToPickFrom(User user, JObject data)
	{
		if (user.sideQuestsToPick.Count == 0)
		{
			MakeSideQuestsToPick(user);
		}
		foreach (JObject row in FittingSideQuests(user).Where(r => (int)r["type"] == TUTORIAL_QUEST && user.sideQuestsToPick.All(q => q.sideQuestID != (int)r["ID"])))
		{
			user.sideQuestsToPick.Insert(0, new SideQuestState { ID = user.nextSideQuestID++, sideQuestID = (int)row["ID"] });
		}
		return PickAnswer(user);
	}

	// Once a refresh interval (GSProperties "side quests refresh interval seconds"), and not while a
	// challenge quest is offered.
	private JObject Msg_refreshQuestsToPickFrom(User user, JObject data)
	{
		long next = user.sideQuestLastRefresh + m_Data.PropertyInt("side quests refresh interval seconds");
		if (user.sideQuestLastRefresh > 0 && Now() < next) return Error(QUEST_NOT_FINISHED, "the quests can be refreshed in " + (next - Now()) + " s");
		if (user.sideQuestsToPick.Any(q => (int)SideQuestRow(q.sideQuestID)["type"] == GO_CHALLENGE))
		{
			return Error(QUEST_REFUSED, "a challenge quest is offered");
		}
		user.sideQuestLastRefresh = Now();
		MakeSideQuestsToPick(user);
		return PickAnswer(user);
	}

	private JObject Msg_acceptSideQuest(User user, JObject data)
	{
		int id = (int)data["userSideQuestID"];
		int slot = (int)data["slot"];
		int[] units = data["unitIDs"].ToObject<int[]>();
		float power = (float?)data["displayPower"] ?? 0f;

		SideQuestState offered = user.sideQuestsToPick.FirstOrDefault(q => q.ID == id);
		if (offered == null) return Error(UNKNOWN_ID, "no side quest " + id + " offered");
		JObject row = SideQuestRow(offered.sideQuestID);
		string refusal = SlotRefusal(user, slot) ?? TeamRefusal(user, row, units);
		if (refusal == null && (user.level < (int)row["minLvl"] || user.level > (int)row["maxLvl"]))
		{
			refusal = "the quest is for levels " + row["minLvl"] + " to " + row["maxLvl"] + ", the player is level " + user.level;
		}
		if (refusal != null) return Error(QUEST_REFUSED, refusal);

		user.sideQuestsToPick.Remove(offered);
		offered.slot = slot;
		offered.units = units;
		offered.power = power;
		offered.endTS = Now() + (long)Math.Round((double)row["duration"] * 3600);
		user.sideQuests.Add(offered);
		return SideQuestAnswer(user, Ok());
	}

	// Costs crowns for the time left (GSProperties "side quest speed up scale" x seconds ^ "side
	// quest speed up exponent", at least 1), as the game shows it; the quest's time is then up.
	private JObject Msg_hurrySideQuest(User user, JObject data)
	{
		SideQuestState quest = TakenSideQuest(user, (int)data["userSideQuestID"]);
		if (quest == null) return Error(UNKNOWN_ID, "no side quest " + data["userSideQuestID"]);
		long left = quest.endTS - Now();
		if (quest.complete == 1 || left <= 0) return Error(QUEST_REFUSED, "the quest's time is up");
		double cost = PropertyFloat("side quest speed up scale") * Math.Pow(left, PropertyFloat("side quest speed up exponent"));
		int crowns = (int)Math.Ceiling(Math.Max(1.0, cost));
		// The side quest tutorial's speed-up (SideQuestFrame.tutorialFixedcost 0) is free: between its keys.
		if (user.keys.ContainsKey(SIDEQUEST_PART1START_KEY) && !user.keys.ContainsKey(SIDEQUEST_PART1SPEEDUP_KEY)) crowns = 0;
		long held = user.currency.TryGetValue(CROWNS, out long c) ? c : 0;
		if (held < crowns) return Error(NOT_ENOUGH_CURRENCY, "not enough crowns: " + crowns + " needed, " + held + " held");
		user.currency[CROWNS] = held - crowns;
		// Ended a second ago: the game's clock follows the server's in whole seconds from the login,
		// so it may run up to a second behind.
		quest.endTS = Now() - 1;
		JObject answer = Ok();
		answer["cur"] = JObject.FromObject(user.currency);
		answer["curAdded"] = new JArray(new JObject { ["amount"] = -crowns, ["currencyType"] = CROWNS });
		return SideQuestAnswer(user, answer);
	}

	private JObject Msg_completeSideQuest(User user, JObject data)
	{
		SideQuestState quest = TakenSideQuest(user, (int)data["userSideQuestID"]);
		if (quest == null) return Error(UNKNOWN_ID, "no side quest " + data["userSideQuestID"]);
		if (quest.complete == 0)
		{
			if (quest.endTS > Now()) return Error(QUEST_NOT_FINISHED, "the quest ends in " + (quest.endTS - Now()) + " s");
			quest.complete = 1;
			quest.won = quest.power >= (float)SideQuestRow(quest.sideQuestID)["power"] ? 1 : 0;
		}
		return SideQuestAnswer(user, Ok());
	}

	// A won quest gives its reward item and its exp to each hero of the team; a failed one its fail
	// item. The slot is free again.
	private JObject Msg_collectSideQuest(User user, JObject data)
	{
		SideQuestState quest = TakenSideQuest(user, (int)data["userSideQuestID"]);
		if (quest == null) return Error(UNKNOWN_ID, "no side quest " + data["userSideQuestID"]);
		if (quest.complete == 0) return Error(QUEST_NOT_FINISHED, "the quest is not completed");
		JObject row = SideQuestRow(quest.sideQuestID);
		JObject answer = Ok();
		if (quest.won == 1)
		{
			GiveItem(user, (int)row["rewardItemID"], 1, answer);
			int exp = (int?)row["giveExp"] ?? 0;
			JArray unitExp = new JArray();
			foreach (int unitID in quest.units.Where(user.units.ContainsKey))
			{
				JObject unit = user.units[unitID];
				unit["exp"] = (int)unit["exp"] + exp;
				unitExp.Add(new JObject { ["unitID"] = unitID, ["exp"] = unit["exp"] });
			}
			answer["unitExp"] = unitExp;
		}
		else
		{
			GiveItem(user, (int)row["failItemdID"], 1, answer);
		}
		quest.collected = 1;
		user.sideQuests.Remove(quest);
		return SideQuestAnswer(user, answer);
	}

	private JObject SideQuestRow(int sideQuestID)
	{
		return BinData("SideQuestDB")[sideQuestID.ToString()] as JObject;
	}

	private SideQuestState TakenSideQuest(User user, int id)
	{
		return user.sideQuests.FirstOrDefault(q => q.ID == id);
	}

	private JObject SideQuestAnswer(User user, JObject answer)
	{
		answer["sideQuests"] = JArray.FromObject(user.sideQuests);
		return answer;
	}

	private JObject PickAnswer(User user)
	{
		JObject answer = Ok();
		answer["sideQuests"] = JArray.FromObject(user.sideQuestsToPick);
		answer["sideQuestLastRefresh"] = user.sideQuestLastRefresh;
		return answer;
	}

	// The fitting quests to pick from: the ones not offered last time first, in the table's order.
	private void MakeSideQuestsToPick(User user)
	{
		HashSet<int> offeredBefore = new HashSet<int>(user.sideQuestsToPick.Select(q => q.sideQuestID));
		user.sideQuestsToPick = FittingSideQuests(user)
			.OrderBy(row => offeredBefore.Contains((int)row["ID"]) ? 1 : 0)
			.Take(SIDE_QUESTS_TO_PICK)
			.Select(row => new SideQuestState { ID = user.nextSideQuestID++, sideQuestID = (int)row["ID"] })
			.ToList();
	}

	// The quests for the user's level and keys, not hidden by a key, that the user is not on.
	private List<JObject> FittingSideQuests(User user)
	{
		HashSet<int> taken = new HashSet<int>(user.sideQuests.Select(q => q.sideQuestID));
		List<JObject> fitting = new List<JObject>();
		foreach (JProperty entry in ((JObject)BinData("SideQuestDB")).Properties())
		{
			JObject row = (JObject)entry.Value;
			bool keysHeld = new[] { "requiredKey1", "requiredKey2", "requiredKey3" }.All(k => (int)row[k] == 0 || user.keys.ContainsKey((int)row[k]));
			bool hidden = (int)row["hideKey"] != 0 && user.keys.ContainsKey((int)row["hideKey"]);
			if (user.level >= (int)row["minLvl"] && user.level <= (int)row["maxLvl"] && keysHeld && !hidden && !taken.Contains((int)row["ID"]))
			{
				fitting.Add(row);
			}
		}
		return fitting;
	}

	// Slot n (from 0) opens at the level of GSLevelUnlock "side quest slot n+1" and holds one quest
	// until it is collected.
	private string SlotRefusal(User user, int slot)
	{
		if (slot < 0 || slot > 2) return "no slot " + slot;
		JObject unlock = m_Data.Table("GSLevelUnlock").OfType<JObject>().FirstOrDefault(r => (string)r["feature"] == "side quest slot " + (slot + 1));
		if (unlock != null && user.level < (int)unlock["level"]) return "slot " + slot + " opens at level " + unlock["level"];
		if (user.sideQuests.Any(q => q.slot == slot)) return "slot " + slot + " holds a quest";
		return null;
	}

	// One to heroCount of the user's heroes, each once and not on a running quest, among whom each of
	// the quest's requirements (a classID or an affinity) is met by a hero of its own.
	private string TeamRefusal(User user, JObject row, int[] units)
	{
		if (units == null || units.Length == 0 || units.Length > (int)row["heroCount"]) return "the quest takes 1 to " + row["heroCount"] + " heroes";
		if (units.Distinct().Count() != units.Length) return "a hero is sent twice";
		foreach (int unitID in units)
		{
			if (!user.units.ContainsKey(unitID)) return "no hero " + unitID;
			if (user.sideQuests.Any(q => q.complete == 0 && q.endTS > Now() && q.units.Contains(unitID))) return "hero " + unitID + " is on a quest";
		}
		List<JObject> heroes = units.Select(unitID => m_Data.Character((int)user.units[unitID]["classID"])).ToList();
		foreach (JObject req in (row["reqs"] as JArray ?? new JArray()).OfType<JObject>())
		{
			string type = (string)req["type"];
			JObject match = heroes.FirstOrDefault(hero => hero != null &&
				(type == "classID" ? (int)hero["classID"] == (int)req["value"] : type == "affinity" && (string)hero["affinity"] == (string)req["value"]));
			if (match == null) return "the team has no hero of " + type + " " + req["value"];
			heroes.Remove(match);
		}
		return null;
	}

	// ---- daily goals and achievements ----

	private JObject Msg_getDailyQuests(User user, JObject data)
	{
		JObject answer = Ok();
		answer["activeQuests"] = Goals(user);
		return answer;
	}

	// goals: [{id, progress}], progress 0..1 of the goal given as id; progress never goes back.
	private JObject Msg_setDailyGoalProgress(User user, JObject data)
	{
		MakeGoals(user);
		JArray goals = (JArray)data["goals"];
		foreach (JObject goal in goals)
		{
			if (!user.goals.Any(g => g.ID == (int)goal["id"])) return Error(UNKNOWN_ID, "no goal " + goal["id"]);
		}
		foreach (JObject goal in goals)
		{
			GoalState state = user.goals.First(g => g.ID == (int)goal["id"]);
			state.progress = Math.Max(state.progress, Math.Min(1f, Math.Max(0f, (float)goal["progress"])));
		}
		JObject answer = Ok();
		answer["activeQuests"] = Goals(user);
		return answer;
	}

	// A goal whose progress is full gives its reward items and leaves the user's goals; an
	// achievement is not given again.
	private JObject Msg_claimQuestReward(User user, JObject data)
	{
		MakeGoals(user);
		int id = (int)data["activeQuestID"];
		GoalState goal = user.goals.FirstOrDefault(g => g.ID == id);
		if (goal == null) return Error(UNKNOWN_ID, "no goal " + id);
		if (goal.progress < 1f - 1e-4f) return Error(QUEST_NOT_FINISHED, "goal " + id + " is at " + goal.progress);
		JObject answer = Ok();
		foreach (JToken itemID in (JArray)GoalRow(goal.questID)["rewardItemIDs"])
		{
			GiveItem(user, (int)itemID, 1, answer);
		}
		user.goals.Remove(goal);
		if (goal.achievement) user.achievementsClaimed.Add(goal.questID);
		return answer;
	}

	private JObject GoalRow(int questID)
	{
		return BinData("QuestDB_DailyQuests")[questID.ToString()] as JObject;
	}

	private JArray Goals(User user)
	{
		MakeGoals(user);
		return JArray.FromObject(user.goals);
	}

	// Each UTC day the daily goals for the user's level and keys are given anew (the day's earlier
	// ones end); achievements for the user's level stay until claimed.
	private void MakeGoals(User user)
	{
		long today = Now() / DAY;
		if (user.goalsDay == today) return;
		user.goalsDay = today;
		user.goals.RemoveAll(g => !g.achievement);
		foreach (JProperty entry in ((JObject)BinData("QuestDB_DailyQuests")).Properties())
		{
			JObject row = (JObject)entry.Value;
			int questID = (int)row["ID"];
			bool achievement = (int)row["isAchievement"] == 1;
			bool fits = user.level >= (int)row["minLvl"] && user.level <= (int)row["maxLvl"]
				&& ((int)row["ignoreKey"] == 0 || !user.keys.ContainsKey((int)row["ignoreKey"]))
				&& ((int)row["requiredKey2"] == 0 || user.keys.ContainsKey((int)row["requiredKey2"]));
			if (!fits || (achievement && (user.achievementsClaimed.Contains(questID) || user.goals.Any(g => g.questID == questID)))) continue;
			user.goals.Add(new GoalState { ID = user.nextGoalID++, questID = questID, expireTs = achievement ? 0 : (today + 1) * DAY, achievement = achievement });
		}
	}

	// ---- daily reward ----

	private JObject Msg_getDailyReward(User user, JObject data)
	{
		JObject answer = Ok();
		if ((bool?)data["collect"] == true)
		{
			TakeDailyReward(user, answer);
		}
		DailyRewardState(user, answer);
		return answer;
	}

	// The login answer: the day's goals, and the day's reward when this is the day's first login
	// (the user's items and currency in the answer then hold it).
	private void Login_Quests(User user, JObject answer)
	{
		JObject userJson = answer["user"] as JObject;
		if (userJson == null)
		{
			answer["user"] = userJson = new JObject();
		}
		if (TakeDailyReward(user, answer))
		{
			userJson["items"] = JObject.FromObject(user.items);
			userJson["currency"] = JObject.FromObject(user.currency);
		}
		DailyRewardState(user, answer);
		userJson["activeQuests"] = Goals(user);
	}

	// The next day of the calendar, once a UTC day: a new calendar starts after the last day (the
	// first-time calendar for the first days, then the standard one).
	private bool TakeDailyReward(User user, JObject answer)
	{
		long today = Now() / DAY;
		if (user.dailyRewardDay == today) return false;
		if (user.dailyRewardID == 0 || user.dayClaimed >= CalendarDays(user.dailyRewardID).Count)
		{
			user.dailyRewardID = user.totalDays < FIRST_CALENDAR_DAYS ? FIRST_CALENDAR : STANDARD_CALENDAR;
			user.dayClaimed = 0;
			user.calendarStart = today * DAY;
		}
		List<JObject> days = CalendarDays(user.dailyRewardID);
		if (days.Count == 0) return false;
		user.dayClaimed++;
		user.totalDays++;
		user.dailyRewardDay = today;
		GiveItem(user, (int)days[user.dayClaimed - 1]["itemID"], 1, answer);
		return true;
	}

	// dailyRewardJson (ResetTimerManager.DailyRewardJsonObject), the calendar's days and length.
	private void DailyRewardState(User user, JObject answer)
	{
		if (user.dailyRewardID == 0) return;
		JObject summonKey = m_Data.Table("GSSummonKey").OfType<JObject>().FirstOrDefault(k => (string)k["summonGroupID"] == "daily");
		JObject calendar = new JObject
		{
			["dailyRewardID"] = user.dailyRewardID,
			["dayClaimed"] = user.dayClaimed,
			["realDay"] = (Now() - user.calendarStart) / DAY + 1,
			["startTs"] = user.calendarStart,
			["GSSummonKeyID"] = summonKey == null ? null : (string)summonKey["id"],
		};
		answer["dailyRewardJson"] = calendar.ToString(Formatting.None);
		answer["totalDays"] = user.totalDays;
		answer["totalLimitSecs"] = CalendarDays(user.dailyRewardID).Count * DAY;
		answer["remainingSecsUntilNextDay"] = (Now() / DAY + 1) * DAY - Now();
	}

	private List<JObject> CalendarDays(int dailyRewardID)
	{
		return BinData("ItemDB_DailyRewards").OfType<JObject>()
			.Where(r => (int)r["dailyRewardID"] == dailyRewardID)
			.OrderBy(r => (int)r["day"])
			.ToList();
	}

	// ---- reset timers ----

	// type: a ResetTimeDB ID; again once its seconds have passed since the last time. The free summon
	// gives the daily summon key.
	private JObject Msg_doResetableAction(User user, JObject data)
	{
		int type = (int)data["type"];
		JObject row = BinData("ResetTimeDB").OfType<JObject>().FirstOrDefault(r => (int)r["ID"] == type);
		if (row == null) return Error(UNKNOWN_ID, "no reset timer " + type);
		long last = user.resetTimers.TryGetValue(type, out long t) ? t : 0;
		if (last > 0 && Now() < last + (int)row["sec"]) return Error(QUEST_NOT_FINISHED, "reset timer " + type + " runs " + (last + (int)row["sec"] - Now()) + " s more");
		user.resetTimers[type] = Now();
		JObject answer = Ok();
		if (type == FREE_SUMMON && m_Data.Item(DAILY_SUMMON_KEY) != null)
		{
			GiveItem(user, DAILY_SUMMON_KEY, 1, answer);
		}
		answer["resetTimers"] = new JArray(user.resetTimers.Select(r => new JObject { ["ID"] = r.Key, ["lastResetTS"] = r.Value }));
		return answer;
	}

	// ---- rewards ----

	// A currency item (GSItem category 10) gives its currency (GSItemAttributes val1: the type,
	// val2: the amount); a craft item (category 8) gives one of its craft's items (GSCraftingItem,
	// by weight, min to max of it); any other item goes to the inventory.
	private void GiveItem(User user, int itemID, int quantity, JObject answer)
	{
		JObject item = m_Data.Item(itemID);
		if (item == null) return;
		int category = (int)item["category"];
		if (category == 10)
		{
			JObject attribute = m_Data.Table("GSItemAttributes").OfType<JObject>().FirstOrDefault(a => (int)a["itemID"] == itemID);
			if (attribute == null) return;
			int type = (int)attribute["val1"];
			int amount = (int)attribute["val2"] * quantity;
			user.currency[type] = (user.currency.TryGetValue(type, out long held) ? held : 0) + amount;
			Append(answer, "curAdded", new JObject { ["amount"] = amount, ["currencyType"] = type });
			answer["cur"] = JObject.FromObject(user.currency);
			return;
		}
		if (category == 8)
		{
			List<JObject> choices = m_Data.Table("GSCraftingItem").OfType<JObject>().Where(c => (int)c["craftingID"] == (int)item["val0"]).ToList();
			if (choices.Count > 0)
			{
				Random roll = new Random(user.id * 7919 + user.rewardRolls++);
				for (int i = 0; i < quantity; i++)
				{
					int pick = roll.Next(choices.Sum(c => (int)c["weight"]));
					JObject choice = choices.First(c => (pick -= (int)c["weight"]) < 0);
					GiveItem(user, (int)choice["itemID"], roll.Next((int)choice["min"], (int)choice["max"] + 1), answer);
				}
				return;
			}
		}
		user.items[itemID] = (user.items.TryGetValue(itemID, out int n) ? n : 0) + quantity;
		Append(answer, "itemsAdded", new JObject { ["itemID"] = itemID, ["quantity"] = quantity });
	}

	private static void Append(JObject answer, string field, JObject entry)
	{
		JArray list = answer[field] as JArray;
		if (list == null)
		{
			answer[field] = list = new JArray();
		}
		list.Add(entry);
	}

	private double PropertyFloat(string id)
	{
		JObject row = m_Data.Row("GSProperties", id);
		return row == null || row["value"] == null ? 0.0 : (double)row["value"];
	}

	// A bindata table's JSON source (src/Bundles/bindata/<name>.json), as the game's blob is built.
	private JToken BinData(string name)
	{
		JToken table;
		if (!m_BinData.TryGetValue(name, out table))
		{
			string path = Path.Combine(GameServer.FindRepositoryRoot(), "src", "Bundles", "bindata", name + ".json");
			table = File.Exists(path) ? JToken.Parse(File.ReadAllText(path)) : new JObject();
			m_BinData[name] = table;
		}
		return table;
	}
}
