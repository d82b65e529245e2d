// Part of the game server stand-in: the weekly draft dungeon. Each user has a run: the week's floors
// (GSDraftDungeonFloor, in table order), his place (floor, battle) and his best of the week, the heroes
// the run has used (drafted, discarded, fallen; health share and skill cooldowns), a floor reward
// waiting, and last week's result. A floor has as many battles as GSDraftDungeonDifficulty has groups
// a floor. Weeks follow the clock (draftdungeon.json: weekSecs, the last lockSecs of which are the
// lock, when nothing is played); dungeonSetEndTime moves the user's week end. At a week's end the run
// starts anew and last week's rank (among the users and draftdungeon.json's computer-run players of
// his pvp tier, by best place) gives GSDraftDungeonWeeklyReward's reward when he got anywhere. Rules:
// a hero serves a run once (drafted into a team of at most TEAM_SIZE, or discarded); a battle counts
// only after dungeonStartBattle, which the lock, a waiting floor reward, a finished dungeon or a
// stuck run (no hero left) refuse; a won battle moves the run on, the floor's last one gives the floor
// reward (GSDraftDungeonReward: coins, items, a hero token of GSDraftDungeonToken drawn by rarity
// chance and weight), claimed once; a lost or fled battle costs the team. Every answer carries
// "dungeonInfo" (ServerObjects.DungeonInfo). errorCode 71: locked; 72: the run does not allow it.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class Messages
{
	public const int DUNGEON_LOCKED = 71;
	public const int DUNGEON_REFUSED = 72;

	// subMenu_HeroPicker.MAX_UNITS: the heroes of a team.
	private const int DUNGEON_TEAM_SIZE = 4;
	private const int DUNGEON_COINS = 2;
	private const int DUNGEON_CROWNS = 1;
	// DraftDungeonRewardType.Items: the floor's own item comes with its reward.
	private const int DUNGEON_REWARD_ITEMS = 2;
	private static readonly string[] DUNGEON_RARITIES = { "common", "rare", "veryRare", "epic", "legendary" };

	private partial class User
	{
		public DungeonRun dungeon;
	}

	private class DungeonRun
	{
		public int week;
		public long weekEnd;
		public long lockEnd;
		public int floorIndex;
		public int battleIndex;
		public int deepestFloorIndex;
		public int deepestBattleIndex;
		public bool rewardAvailable;
		public bool inBattle;
		public readonly Dictionary<int, JObject> units = new Dictionary<int, JObject>();
		public JObject lastWeek;
		public JArray lastWeekPlayers = new JArray();
	}

	private JObject Msg_dungeonGetInfo(User user, JObject data)
	{
		return DungeonAnswer(user, Run(user));
	}

	private JObject Msg_dungeonSetEndTime(User user, JObject data)
	{
		DungeonRun run = Run(user);
		run.weekEnd = Now() + (int)data["secs"];
		run.lockEnd = run.weekEnd + DungeonSetting("lockSecs");
		RollWeek(user, run);
		return DungeonAnswer(user, run);
	}

	private JObject Msg_dungeonStartBattle(User user, JObject data)
	{
		DungeonRun run = Run(user);
		JObject refused = DungeonLocked(run)
			?? (run.rewardAvailable ? Error(DUNGEON_REFUSED, "claim the floor reward first") : null)
			?? (run.floorIndex >= DungeonFloors().Count ? Error(DUNGEON_REFUSED, "every floor is done") : null)
			?? (DungeonStuck(user, run) ? Error(DUNGEON_REFUSED, "no hero is left") : null);
		if (refused != null) return refused;
		run.inBattle = true;
		return DungeonAnswer(user, run);
	}

	private JObject Msg_dungeonDraftUnit(User user, JObject data)
	{
		DungeonRun run = Run(user);
		int unitID = (int)data["unitID"];
		JObject refused = DungeonLocked(run) ?? DungeonUnusedHero(user, run, unitID)
			?? (DungeonTeam(run).Count() >= DUNGEON_TEAM_SIZE ? Error(DUNGEON_REFUSED, "the team is full") : null);
		if (refused != null) return refused;
		run.units[unitID] = DungeonUnit(unitID, 1f, false, false, new JObject());
		return DungeonAnswer(user, run);
	}

	private JObject Msg_dungeonDiscardUnit(User user, JObject data)
	{
		DungeonRun run = Run(user);
		int unitID = (int)data["unitID"];
		JObject refused = DungeonLocked(run) ?? DungeonUnusedHero(user, run, unitID);
		if (refused != null) return refused;
		run.units[unitID] = DungeonUnit(unitID, 1f, false, true, new JObject());
		return DungeonAnswer(user, run);
	}

	// units: the battle's heroes as it left them; a fallen or discarded hero stays out of the run.
	private JObject Msg_dungeonCompleteBattle(User user, JObject data)
	{
		DungeonRun run = Run(user);
		JObject refused = DungeonLocked(run) ?? (run.inBattle ? null : Error(DUNGEON_REFUSED, "no battle begun"));
		if (refused != null) return refused;
		foreach (JObject unit in (data["units"] as JArray ?? new JArray()).OfType<JObject>())
		{
			int unitID = (int)unit["unitID"];
			JObject known;
			if (!user.units.ContainsKey(unitID)) continue;
			if (run.units.TryGetValue(unitID, out known) && ((bool)known["died"] || (bool)known["discarded"])) continue;
			bool died = (bool?)unit["died"] ?? false;
			float hpPct = died ? 0f : Math.Clamp((float?)unit["hpPct"] ?? 0f, 0f, 1f);
			run.units[unitID] = DungeonUnit(unitID, hpPct, died, false, unit["skills"] as JObject ?? new JObject());
		}
		if ((bool)data["win"])
		{
			if (++run.battleIndex >= DungeonBattlesPerFloor())
			{
				run.floorIndex++;
				run.battleIndex = 0;
				run.rewardAvailable = true;
				run.inBattle = false;
			}
			if (DungeonScore(run.floorIndex, run.battleIndex) > DungeonScore(run.deepestFloorIndex, run.deepestBattleIndex))
			{
				run.deepestFloorIndex = run.floorIndex;
				run.deepestBattleIndex = run.battleIndex;
			}
		}
		else
		{
			DungeonLoseTeam(run);
		}
		return DungeonAnswer(user, run);
	}

	private JObject Msg_dungeonFleeBattle(User user, JObject data)
	{
		DungeonRun run = Run(user);
		if (!run.inBattle) return Error(DUNGEON_REFUSED, "no battle begun");
		DungeonLoseTeam(run);
		return DungeonAnswer(user, run);
	}

	private JObject Msg_dungeonStartOver(User user, JObject data)
	{
		DungeonRun run = Run(user);
		if (run.rewardAvailable) return Error(DUNGEON_REFUSED, "claim the floor reward first");
		run.floorIndex = 0;
		run.battleIndex = 0;
		run.inBattle = false;
		run.units.Clear();
		return DungeonAnswer(user, run);
	}

	// The reward of the floor just finished (GSDraftDungeonReward of the tier and floor number, and the
	// floor's own item when its reward type is Items).
	private JObject Msg_dungeonClaimFloorReward(User user, JObject data)
	{
		DungeonRun run = Run(user);
		if (!run.rewardAvailable) return Error(DUNGEON_REFUSED, "no floor reward to claim");
		int tier = DungeonTier(user);
		JObject reward = m_Data.Table("GSDraftDungeonReward").OfType<JObject>().FirstOrDefault(r => (int)r["pvpTier"] == tier && (int)r["floorNumber"] == run.floorIndex);
		JObject floor = DungeonFloors().ElementAtOrDefault(run.floorIndex - 1);
		run.rewardAvailable = false;

		JObject answer = DungeonAnswer(user, run);
		JArray curAdded = new JArray();
		JArray itemsAdded = new JArray();
		if (reward != null)
		{
			DungeonGiveCurrency(user, DUNGEON_COINS, (int?)reward["coins"] ?? 0, curAdded);
			DungeonGiveItem(user, (int?)reward["itemID"] ?? 0, itemsAdded);
			if (floor != null && (int?)floor["rewardType"] == DUNGEON_REWARD_ITEMS) DungeonGiveItem(user, (int?)floor["rewardItemID"] ?? 0, itemsAdded);
			DungeonGiveItem(user, DungeonDrawToken(reward), itemsAdded);
		}
		answer["cur"] = JObject.FromObject(user.currency);
		answer["curAdded"] = curAdded;
		answer["itemsAdded"] = itemsAdded;
		return answer;
	}

	// Last week's reward by tier and rank: the row of the lowest rank at or above his.
	private JObject Msg_dungeonClaimWeeklyReward(User user, JObject data)
	{
		DungeonRun run = Run(user);
		if (run.lastWeek == null || !(bool)run.lastWeek["weeklyRewardAvailable"]) return Error(DUNGEON_REFUSED, "no weekly reward to claim");
		JObject reward = DungeonWeeklyReward((int)run.lastWeek["tier"], DungeonLastWeeksRank(user, run));
		run.lastWeek["weeklyRewardAvailable"] = false;

		JObject answer = DungeonAnswer(user, run);
		JArray curAdded = new JArray();
		JArray itemsAdded = new JArray();
		if (reward != null)
		{
			DungeonGiveCurrency(user, DUNGEON_COINS, (int?)reward["coins"] ?? 0, curAdded);
			DungeonGiveCurrency(user, DUNGEON_CROWNS, (int?)reward["crowns"] ?? 0, curAdded);
			DungeonGiveItem(user, (int?)reward["itemID"] ?? 0, itemsAdded);
		}
		answer["cur"] = JObject.FromObject(user.currency);
		answer["curAdded"] = curAdded;
		answer["itemsAdded"] = itemsAdded;
		return answer;
	}

	// ---- the run ----

	// The user's run, made at his first dungeon message, its week brought up to the clock.
	private DungeonRun Run(User user)
	{
		if (user.dungeon == null)
		{
			user.dungeon = new DungeonRun();
			DungeonNewWeek(user.dungeon, 0);
		}
		RollWeek(user, user.dungeon);
		return user.dungeon;
	}

	// Each week over (its lock ended) closes with its result and rank; the run starts anew.
	private void RollWeek(User user, DungeonRun run)
	{
		while (Now() >= run.lockEnd)
		{
			int tier = DungeonTier(user);
			int score = DungeonScore(run.deepestFloorIndex, run.deepestBattleIndex);
			run.lastWeekPlayers = DungeonPlayers(run.week, tier);
			run.lastWeek = new JObject
			{
				["week"] = run.week,
				["tier"] = tier,
				["deepestFloorIndex"] = run.deepestFloorIndex,
				["deepestBattleIndex"] = run.deepestBattleIndex,
				["weeklyRewardAvailable"] = score > 0 && DungeonWeeklyReward(tier, DungeonLastWeeksRank(user, run)) != null,
			};
			DungeonNewWeek(run, run.week + 1);
		}
	}

	private void DungeonNewWeek(DungeonRun run, int atLeast)
	{
		long weekSecs = DungeonSetting("weekSecs");
		long week = Now() / weekSecs;
		run.week = Math.Max((int)week, atLeast);
		run.lockEnd = (week + 1) * weekSecs;
		run.weekEnd = run.lockEnd - DungeonSetting("lockSecs");
		run.floorIndex = run.battleIndex = run.deepestFloorIndex = run.deepestBattleIndex = 0;
		run.rewardAvailable = run.inBattle = false;
		run.units.Clear();
	}

	private JObject DungeonLocked(DungeonRun run)
	{
		return Now() >= run.weekEnd ? Error(DUNGEON_LOCKED, "the week is over") : null;
	}

	// A hero of the user's the run has not used yet, or the refusal.
	private JObject DungeonUnusedHero(User user, DungeonRun run, int unitID)
	{
		if (!user.units.ContainsKey(unitID)) return Error(UNKNOWN_ID, "no unit " + unitID);
		return run.units.ContainsKey(unitID) ? Error(DUNGEON_REFUSED, "unit " + unitID + " has served the run") : null;
	}

	private static IEnumerable<JObject> DungeonTeam(DungeonRun run)
	{
		return run.units.Values.Where(u => !(bool)u["died"] && !(bool)u["discarded"]);
	}

	// No hero left: none standing in the team and none unused.
	private static bool DungeonStuck(User user, DungeonRun run)
	{
		return !DungeonTeam(run).Any() && user.units.Keys.All(run.units.ContainsKey);
	}

	private static void DungeonLoseTeam(DungeonRun run)
	{
		foreach (JObject unit in DungeonTeam(run).ToList())
		{
			unit["died"] = true;
			unit["hpPct"] = 0f;
		}
		run.inBattle = false;
	}

	private static JObject DungeonUnit(int unitID, float hpPct, bool died, bool discarded, JObject skills)
	{
		return new JObject { ["unitID"] = unitID, ["hpPct"] = hpPct, ["died"] = died, ["discarded"] = discarded, ["skills"] = skills };
	}

	// ---- the data ----

	private List<JObject> DungeonFloors()
	{
		return m_Data.Table("GSDraftDungeonFloor").OfType<JObject>().ToList();
	}

	private int DungeonBattlesPerFloor()
	{
		return Math.Max(1, m_Data.Table("GSDraftDungeonDifficulty").OfType<JObject>().Select(d => (int?)d["group"] ?? 1).DefaultIfEmpty(1).Max());
	}

	private int DungeonScore(int floorIndex, int battleIndex)
	{
		return floorIndex * DungeonBattlesPerFloor() + battleIndex;
	}

	// The tier (league) of the user's pvp trophies, within the tiers the rewards name.
	private int DungeonTier(User user)
	{
		PvpWorld();
		List<int> tiers = m_Data.Table("GSDraftDungeonReward").OfType<JObject>().Select(r => (int)r["pvpTier"]).DefaultIfEmpty(1).ToList();
		return Math.Max(tiers.Min(), Math.Min(tiers.Max(), PvpTier(user.pvpTrophies)));
	}

	private long DungeonSetting(string name)
	{
		JObject settings = m_Data.ServerFile("draftdungeon.json") as JObject ?? new JObject();
		return (long?)settings[name] ?? 0;
	}

	private JObject DungeonWeeklyReward(int tier, int rank)
	{
		if (rank <= 0) return null;
		return m_Data.Table("GSDraftDungeonWeeklyReward").OfType<JObject>()
			.Where(r => (int)r["pvpTier"] == tier && (int)r["rank"] >= rank).OrderBy(r => (int)r["rank"]).FirstOrDefault();
	}

	// A hero token of the reward's pool: a rarity by the reward's chances, then a token of that rarity
	// by weight; 0 when the draw gives none.
	private int DungeonDrawToken(JObject reward)
	{
		double roll = m_Random.NextDouble();
		string rarity = null;
		foreach (string name in DUNGEON_RARITIES)
		{
			roll -= (double?)reward[name + "Chance"] ?? 0;
			if (roll < 0) { rarity = name; break; }
		}
		List<JObject> tokens = m_Data.Table("GSDraftDungeonToken").OfType<JObject>()
			.Where(t => (int)t["rewardType"] == (int)reward["rewardType"] && (string)t["rarity"] == rarity).ToList();
		double weight = m_Random.NextDouble() * tokens.Sum(t => (double?)t["weight"] ?? 0);
		foreach (JObject token in tokens)
		{
			weight -= (double?)token["weight"] ?? 0;
			if (weight >= 0) continue;
			JObject hero = m_Data.Row("GSCharacter", (string)token["characterID"]);
			return hero == null ? 0 : (int?)hero["tokenItemID"] ?? 0;
		}
		return 0;
	}

	private void DungeonGiveCurrency(User user, int type, int amount, JArray curAdded)
	{
		if (amount <= 0) return;
		user.currency[type] = (user.currency.TryGetValue(type, out long held) ? held : 0) + amount;
		curAdded.Add(new JObject { ["amount"] = amount, ["currencyType"] = type });
	}

	private void DungeonGiveItem(User user, int itemID, JArray itemsAdded)
	{
		if (itemID <= 0 || m_Data.Item(itemID) == null) return;
		user.items[itemID] = (user.items.TryGetValue(itemID, out int held) ? held : 0) + 1;
		itemsAdded.Add(new JObject { ["itemID"] = itemID, ["quantity"] = 1 });
	}

	// ---- the rankings ----

	// The players of that week and tier (users who played it, and the computer-run players), best
	// place first; equal places share a rank.
	private JArray DungeonPlayers(int week, int tier)
	{
		List<JObject> players = new List<JObject>();
		foreach (User other in m_Users.Values)
		{
			if (other.dungeon == null || other.dungeon.week != week || DungeonTier(other) != tier) continue;
			players.Add(new JObject
			{
				["username"] = other.username,
				["userID"] = other.id,
				["avatarClassID"] = other.avatarClassID,
				["level"] = other.level,
				["deepestFloorIndex"] = other.dungeon.deepestFloorIndex,
				["deepestBattleIndex"] = other.dungeon.deepestBattleIndex,
				["guildname"] = GuildOf(other)?.name ?? "",
			});
		}
		foreach (JObject computer in DungeonComputerPlayers())
		{
			if ((int?)computer["pvpTier"] != tier) continue;
			JObject player = (JObject)computer.DeepClone();
			player.Remove("pvpTier");
			players.Add(player);
		}
		Func<JObject, int> score = p => DungeonScore((int)p["deepestFloorIndex"], (int)p["deepestBattleIndex"]);
		players = players.OrderByDescending(score).ThenBy(p => (string)p["username"]).ToList();
		foreach (JObject player in players)
		{
			player["rank"] = 1 + players.Count(p => score(p) > score(player));
			player["week"] = week;
		}
		return new JArray(players);
	}

	// draftdungeon.json's computer-run players, each a user of the userID the rankings give him (his
	// profile: name, level, avatar; no heroes, so out of the arena), made at their first use.
	private List<JObject> DungeonComputerPlayers()
	{
		JObject settings = m_Data.ServerFile("draftdungeon.json") as JObject ?? new JObject();
		List<JObject> players = (settings["players"] as JArray ?? new JArray()).OfType<JObject>().ToList();
		foreach (JObject p in players.Where(p => !m_Users.ContainsKey((int)p["userID"])))
		{
			m_Users[(int)p["userID"]] = new User { id = (int)p["userID"], password = Guid.NewGuid().ToString("N"), username = (string)p["username"], level = (int)p["level"], avatarClassID = (int)p["avatarClassID"], created = Now() };
		}
		return players;
	}

	private int DungeonLastWeeksRank(User user, DungeonRun run)
	{
		JObject player = run.lastWeekPlayers.OfType<JObject>().FirstOrDefault(p => (int)p["userID"] == user.id);
		return player == null ? 0 : (int)player["rank"];
	}

	// ---- the answer ----

	private JObject DungeonAnswer(User user, DungeonRun run)
	{
		int tier = DungeonTier(user);
		long now = Now();
		JArray players = DungeonPlayers(run.week, tier);
		JObject me = players.OfType<JObject>().FirstOrDefault(p => (int)p["userID"] == user.id);
		List<JObject> floors = DungeonFloors();
		JObject answer = Ok();
		answer["dungeonInfo"] = new JObject
		{
			["week"] = run.week,
			["floorIndex"] = run.floorIndex,
			["battleIndex"] = run.battleIndex,
			["rewardAvailable"] = run.rewardAvailable,
			["deepestFloorIndex"] = run.deepestFloorIndex,
			["deepestBattleIndex"] = run.deepestBattleIndex,
			["weekInfo"] = new JObject
			{
				["week"] = run.week,
				["leftSecs"] = Math.Max(0, run.weekEnd - now),
				["timeOffsetSecs"] = 0,
				["lockWeekSecs"] = run.lockEnd - Math.Max(now, run.weekEnd),
			},
			["floors"] = new JArray(floors.Select((f, i) => new JObject { ["foorIndex"] = i.ToString(), ["floorID"] = (string)f["id"] })),
			["usingUnits"] = new JArray(run.units.Values.Select(u => u.DeepClone())),
			["players"] = players,
			["tier"] = tier,
			["rank"] = me == null ? 0 : (int)me["rank"],
			["stuck"] = DungeonStuck(user, run),
			["lastWeekUserInfo"] = run.lastWeek == null ? null : run.lastWeek.DeepClone(),
			["lastWeekPlayers"] = run.lastWeekPlayers.DeepClone(),
		};
		return answer;
	}
}
