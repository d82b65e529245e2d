// Part of the game server stand-in: the arena (PvP) with its weekly brawls and its seasons, the world
// rankings, and the tournament event. The arena's players are the users it holds that have heroes and
// the computer-run players of pvp.json, made at the arena's first message (with their teams as their
// defenders). The arena's rules:
//   opponents  the players nearest in trophies (pvp.json "opponents" of them), kept until a match is
//              played or they are refreshed (pvpRefreshOpponents: BrawlManager.CalculateNewOpponentCost
//              coins from GSProperties, the day's refreshes counted).
//   match      pvpStartMatch needs the player's defender team (pvpSetPVPDefender: his own units, at
//              most 4) and one of his opponents; pvpEndMatch reports that match once: the winner gains
//              winTrophies, the loser loses lossTrophies (not below 0), for both sides; the defeated
//              enemies count to the day's kills, which open the kill chests of his league (PvpDB's
//              pvpWinRewards thresholds of his tier, GSPVPKillsReward's items); a win gives the first
//              of GSProperties "pvp battle end items".
//   brawl      a week (pvp.json weekSecs, counted from the week the arena started): the players of the
//              league (PvpDB tier) of his trophies, ranked by trophies. A week he played in gives, once
//              it ended, its standing and PvpDB's pvpTournyRewards for his tier and rank (getEndedBrawl,
//              once).
//   season     weeksPerSeason weeks; at its end every computer-run player and every player who played
//              in it is ranked by trophies, trophies above GSProperties "big brawl trophy reset value"
//              fall to it, and the rank's GSBigTournamentWeekReward item is claimed once
//              (claimBigBrawlRewards).
// The tournament is GSSchedule's running TournamentEvent (GSTournamentEvent): a ticket
// (stamina_item_id, topped up to stamina_max each day) a match; a match against the offered opponent
// gives tokensPerWin (times the win streak's GSProperties multiplier) or tokensPerLoss, plus
// tokensPerKill a kill, as tournament trophies; after the event the personal reward of the rank
// (GSTournamentEventReward, from minimum_fights matches) is collected once, and so is the guild reward
// of his guild's rank (a guild's trophies: its members' sum). errorCode 30-36 below.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class Messages
{
	public const int PVP_NO_DEFENDERS = 30;
	public const int PVP_NOT_AN_OPPONENT = 31;
	public const int PVP_NO_MATCH = 32;
	public const int PVP_NOTHING_TO_CLAIM = 33;
	public const int PVP_ALREADY_CLAIMED = 34;
	public const int TOURNAMENT_NOT_RUNNING = 35;
	public const int TOURNAMENT_NO_TICKETS = 36;

	// How far the arena's calendar runs ahead of the clock, in seconds (a test moves it past the end of
	// a week or a season); kept across server starts (and in the device folder's file), so whoever sets
	// it puts it back.
	public static long PvpClockOffset;

	// The host's way to move it: call Messages.MovePvpClock <seconds>.
	public static void MovePvpClock(long seconds)
	{
		PvpClockOffset += seconds;
	}

	private const int PVP_COINS = 2;
	private const int PVP_TEAM_SIZE = 4;
	private static readonly string[] PVP_RARITY_COLUMNS = { "common", "rare", "veryRare", "epic", "legendary" };

	private partial class User
	{
		public bool pvpComputerRun;
		public int pvpTrophies;
		// The most he held, the season's fall to the reset value aside.
		public int pvpHighestTrophies;
		public int[] pvpDefenders = new int[0];
		public List<int> pvpOpponents = new List<int>();
		public int pvpRefreshCount;
		public long pvpRefreshDay = -1;
		public int pvpDayKills;
		public long pvpKillsDay = -1;
		public int pvpMatchID;
		public int pvpMatchOpponent;
		public int pvpLastWeek = -1;
		public int pvpLastSeason;
		// The standing of the last week he played in, once it ended, until getEndedBrawl.
		public JObject pvpEndedBrawl;
		// Ended season -> his rank in it.
		public Dictionary<int, int> pvpSeasonRanks = new Dictionary<int, int>();
		public HashSet<int> pvpSeasonsClaimed = new HashSet<int>();
		public Dictionary<string, PvpTournamentState> pvpTournaments = new Dictionary<string, PvpTournamentState>();
	}

	private class PvpTournamentState
	{
		public int trophies;
		public int matches;
		public int winStreak;
		public int opponent;
		public bool inMatch;
		// The rewards collected: "personal", "guild".
		public HashSet<string> collected = new HashSet<string>();
		public long ticketDay = -1;
	}

	private JObject m_PvpSettings;
	private JObject m_PvpTable;
	private long m_PvpEpoch = -1;
	private int m_PvpWeeksClosed;
	private int m_NextPvpMatchID = 1;
	// Ended season -> its final standing (BrawlUser rows, best first).
	private readonly Dictionary<int, List<JObject>> m_PvpSeasonBoards = new Dictionary<int, List<JObject>>();

	// ---- the login answer ----

	private void Login_Pvp(User user, JObject answer)
	{
		JObject userJson = answer["user"] as JObject;
		if (userJson == null)
		{
			userJson = new JObject();
			answer["user"] = userJson;
		}
		userJson["pvpTrophies"] = user.pvpTrophies;
		userJson["pvpDailyKills"] = PvpDayKills(user);
	}

	// ---- the arena ----

	private JObject Msg_pvpGetBrawl(User user, JObject data)
	{
		PvpWorld();
		int week = PvpWeek();
		int season = PvpSeason(week);
		JObject answer = PvpAnswer(user);
		answer["brawl"] = PvpBrawl(user, week);
		answer["season"] = PvpSeasonJson(user, season, PvpRanking(user.pvpTrophies, PvpWorldRanking().IndexOf(user) + 1, user.pvpComputerRun || user.pvpLastSeason == season));
		answer["hasEndedBrawl"] = user.pvpEndedBrawl != null;
		return answer;
	}

	// The ended week's standing with its rewards (given now), and the ended season while its reward waits.
	private JObject Msg_getEndedBrawl(User user, JObject data)
	{
		PvpWorld();
		JObject answer = PvpAnswer(user);
		if (user.pvpEndedBrawl != null)
		{
			JObject brawl = (JObject)user.pvpEndedBrawl["endedBrawl"];
			JObject ranking = (JObject)user.pvpEndedBrawl["rank_info"];
			answer["endedBrawl"] = brawl;
			answer["rank_info"] = ranking;
			foreach (JObject band in PvpTableRows("pvpTournyRewards"))
			{
				int rank = (int)ranking["rank"];
				if ((int)band["tier"] == (int)brawl["tier"] && (int)band["rankMin"] <= rank && rank <= (int)band["rankMax"])
				{
					foreach (JObject reward in (band["rewards"] as JArray ?? new JArray()).OfType<JObject>())
					{
						PvpGive(user, (int)reward["itemID"], (int)reward["quantity"], answer);
					}
				}
			}
			user.pvpEndedBrawl = null;
		}
		int ended = PvpSeason(PvpWeek()) - 1;
		if (PvpSeasonUnclaimed(user))
		{
			JObject row = m_PvpSeasonBoards[ended].First(u => (int)u["userID"] == user.id);
			answer["season"] = PvpSeasonJson(user, ended, PvpRanking((int)row["trophies"], (int)row["rank"], true));
		}
		return answer;
	}

	private JObject Msg_pvpGetOpponents(User user, JObject data)
	{
		PvpWorld();
		if (user.pvpOpponents.Count == 0 || user.pvpOpponents.Any(id => !m_Users.ContainsKey(id)))
		{
			user.pvpOpponents = PvpPickOpponents(user, new List<int>());
		}
		return PvpOpponentsAnswer(user);
	}

	private JObject Msg_pvpRefreshOpponents(User user, JObject data)
	{
		PvpWorld();
		int count = PvpRefreshCount(user);
		int cost = (int)Math.Ceiling((Math.Pow(count, PvpProperty("pvp refresh cost exponent")) + PvpProperty("pvp refresh cost min"))
			* (1 + (user.level - 1) * PvpProperty("pvp refresh cost player level multiplier")));
		long coins = user.currency.TryGetValue(PVP_COINS, out long c) ? c : 0;
		if (coins < cost) return Error(NOT_ENOUGH_CURRENCY, "not enough coins: " + cost + " needed, " + coins + " held");
		user.currency[PVP_COINS] = coins - cost;
		user.pvpRefreshCount = count + 1;
		user.pvpRefreshDay = PvpDay();
		user.pvpOpponents = PvpPickOpponents(user, user.pvpOpponents);
		JObject answer = PvpOpponentsAnswer(user);
		answer["cur"] = JObject.FromObject(user.currency);
		answer["curAdded"] = new JArray(new JObject { ["amount"] = -cost, ["currencyType"] = PVP_COINS });
		return answer;
	}

	// data: unitIDs (his own, 1 to 4), unitPowers.
	private JObject Msg_pvpSetPVPDefender(User user, JObject data)
	{
		int[] unitIDs = data["unitIDs"].ToObject<int[]>();
		if (unitIDs.Length == 0 || unitIDs.Length > PVP_TEAM_SIZE || unitIDs.Distinct().Count() != unitIDs.Length || unitIDs.Any(id => !user.units.ContainsKey(id)))
		{
			return Error(BAD_REQUEST, "pvpSetPVPDefender: 1 to " + PVP_TEAM_SIZE + " of the player's own units");
		}
		user.pvpDefenders = unitIDs;
		return Ok();
	}

	private JObject Msg_pvpStartMatch(User user, JObject data)
	{
		PvpWorld();
		int opponentID = (int)data["opponentID"];
		if (user.pvpDefenders.Length == 0) return Error(PVP_NO_DEFENDERS, "no defender team: pvpSetPVPDefender first");
		if (!user.pvpOpponents.Contains(opponentID)) return Error(PVP_NOT_AN_OPPONENT, "user " + opponentID + " is not an opponent offered");
		user.pvpMatchID = m_NextPvpMatchID++;
		user.pvpMatchOpponent = opponentID;
		JObject answer = Ok();
		answer["pvpID"] = user.pvpMatchID;
		answer["stealTokenCounts"] = new JObject();
		return answer;
	}

	// data: pvpID, opponentID, win, defeatedClassIDs (the kills), and the teams as the battle ended.
	private JObject Msg_pvpEndMatch(User user, JObject data)
	{
		PvpWorld();
		int pvpID = (int)data["pvpID"];
		int opponentID = (int)data["opponentID"];
		if (user.pvpMatchID == 0 || pvpID != user.pvpMatchID || opponentID != user.pvpMatchOpponent)
		{
			return Error(PVP_NO_MATCH, "no match " + pvpID + " against user " + opponentID);
		}
		bool win = (bool)data["win"];
		int kills = (data["defeatedClassIDs"] as JArray ?? new JArray()).Count;
		user.pvpMatchID = 0;
		user.pvpOpponents.Clear();

		int tier = PvpTier(user.pvpTrophies);
		int winTrophies = (int?)m_PvpSettings["winTrophies"] ?? 0;
		int lossTrophies = (int?)m_PvpSettings["lossTrophies"] ?? 0;
		User defender;
		m_Users.TryGetValue(opponentID, out defender);
		foreach (User player in new[] { user, defender })
		{
			if (player == null) continue;
			bool won = player == user ? win : !win;
			player.pvpTrophies = Math.Max(0, player.pvpTrophies + (won ? winTrophies : -lossTrophies));
			player.pvpHighestTrophies = Math.Max(player.pvpHighestTrophies, player.pvpTrophies);
			player.pvpLastWeek = PvpWeek();
			player.pvpLastSeason = PvpSeason(player.pvpLastWeek);
		}

		JObject answer = PvpAnswer(user);
		int before = PvpDayKills(user);
		user.pvpDayKills = before + kills;
		user.pvpKillsDay = PvpDay();
		List<JObject> thresholds = PvpTableRows("pvpWinRewards").Where(r => (int)r["pvpTier"] == tier).ToList();
		for (int i = 0; i < thresholds.Count; i++)
		{
			int needed = (int)thresholds[i]["wins"];
			JObject chest = m_Data.Table("GSPVPKillsReward").OfType<JObject>().FirstOrDefault(r => (int)r["league"] == tier && (int)r["chestNum"] == i + 1);
			if (before < needed && needed <= user.pvpDayKills && chest != null && PvpGive(user, (int)chest["itemID"], 1, answer))
			{
				answer["chestItemAdded"] = new JObject { ["itemID"] = (int)chest["itemID"], ["quantity"] = 1 };
			}
		}
		if (win)
		{
			JToken endItems = JToken.Parse(m_Data.Row("GSProperties", "pvp battle end items")?["value"]?.ToString() ?? "[]");
			if (endItems is JArray list && list.Count > 0)
			{
				PvpGive(user, (int)list[0], 1, answer);
			}
		}
		answer["pvpDayKills"] = user.pvpDayKills;
		answer["pvpChestResetTS"] = (PvpDay() + 1) * 86400L;
		return answer;
	}

	// data: minRank, maxRank: places counted from 0.
	private JObject Msg_getWorldPVPRankings(User user, JObject data)
	{
		PvpWorld();
		List<User> ranking = PvpWorldRanking();
		JObject answer = Ok();
		answer["leaderboardUsers"] = PvpBoard(ranking.Select((u, i) => PvpBrawlUser(u, i + 1)).ToList(), (int)data["minRank"], (int)data["maxRank"]);
		return answer;
	}

	// The running season's standing (seasonID 0 or the running one's), or an ended season's final one.
	private JObject Msg_getBigBrawlRankings(User user, JObject data)
	{
		PvpWorld();
		int seasonID = (int)data["seasonID"];
		List<JObject> rows;
		if (seasonID == 0 || seasonID == PvpSeason(PvpWeek()))
		{
			rows = PvpWorldRanking().Select((u, i) => PvpBrawlUser(u, i + 1)).ToList();
		}
		else if (!m_PvpSeasonBoards.TryGetValue(seasonID, out rows))
		{
			rows = new List<JObject>();
		}
		JObject answer = Ok();
		answer["leaderboardUsers"] = PvpBoard(rows, (int)data["minRank"], (int)data["maxRank"]);
		return answer;
	}

	// The reward of his rank in the season that ended last, once.
	private JObject Msg_claimBigBrawlRewards(User user, JObject data)
	{
		PvpWorld();
		int season = PvpSeason(PvpWeek()) - 1;
		int rank;
		int itemID = user.pvpSeasonRanks.TryGetValue(season, out rank) ? PvpSeasonReward(season, rank) : 0;
		if (itemID == 0) return Error(PVP_NOTHING_TO_CLAIM, "no reward of season " + season);
		if (!user.pvpSeasonsClaimed.Add(season)) return Error(PVP_ALREADY_CLAIMED, "the reward of season " + season + " was claimed");
		JObject answer = PvpAnswer(user);
		PvpGive(user, itemID, 1, answer);
		Award(user, "season" + season, rank);
		JObject row = m_PvpSeasonBoards[season].First(u => (int)u["userID"] == user.id);
		answer["season"] = PvpSeasonJson(user, season, PvpRanking((int)row["trophies"], rank, true));
		return answer;
	}

	// ---- the tournament ----

	private JObject Msg_GetTournamentEventInfo(User user, JObject data)
	{
		string phase;
		JObject tournament = PvpTournament(out phase);
		JObject answer = Ok();
		if (tournament == null) return answer;
		PvpTournamentState state = PvpTournamentOf(user, (string)tournament["id"]);
		long day = Now() / 86400;
		if (phase == "main" && state.ticketDay != day)
		{
			int ticket = (int)tournament["stamina_item_id"];
			int held = user.items.TryGetValue(ticket, out int n) ? n : 0;
			if (held < (int)tournament["stamina_max"])
			{
				PvpGive(user, ticket, (int)tournament["stamina_max"] - held, answer);
			}
			state.ticketDay = day;
		}
		answer["tournamentEvent"] = PvpTournamentData(user, tournament, phase);
		return answer;
	}

	// The player nearest in tournament trophies, the next one for each match played.
	private JObject Msg_tournamentGetOpponent(User user, JObject data)
	{
		PvpWorld();
		string phase;
		JObject tournament = PvpTournament(out phase);
		if (phase != "main") return Error(TOURNAMENT_NOT_RUNNING, "no tournament running");
		string id = (string)tournament["id"];
		PvpTournamentState state = PvpTournamentOf(user, id);
		List<User> others = PvpArenaPlayers().Where(u => u != user)
			.OrderBy(u => Math.Abs(PvpTournamentOf(u, id).trophies - state.trophies)).ThenBy(u => u.id).ToList();
		if (others.Count == 0) return Error(PVP_NOT_AN_OPPONENT, "no opponent");
		User opponent = others[state.matches % others.Count];
		state.opponent = opponent.id;
		JObject answer = Ok();
		answer["oppData"] = new JArray(PvpOppData(opponent, PvpTournamentOf(opponent, id).trophies));
		answer["tournamentEvent"] = PvpTournamentData(user, tournament, phase);
		return answer;
	}

	// data: opponentID, unitIDs (his own). A ticket is spent.
	private JObject Msg_tournamentStartMatch(User user, JObject data)
	{
		string phase;
		JObject tournament = PvpTournament(out phase);
		if (phase != "main") return Error(TOURNAMENT_NOT_RUNNING, "no tournament running");
		PvpTournamentState state = PvpTournamentOf(user, (string)tournament["id"]);
		if (state.opponent == 0 || (int)data["opponentID"] != state.opponent) return Error(PVP_NOT_AN_OPPONENT, "user " + data["opponentID"] + " is not the opponent offered");
		int[] unitIDs = data["unitIDs"].ToObject<int[]>();
		if (unitIDs.Length == 0 || unitIDs.Any(u => !user.units.ContainsKey(u))) return Error(BAD_REQUEST, "tournamentStartMatch: the player's own units");
		int ticket = (int)tournament["stamina_item_id"];
		int held = user.items.TryGetValue(ticket, out int n) ? n : 0;
		if (held < 1) return Error(TOURNAMENT_NO_TICKETS, "no ticket (item " + ticket + ")");
		user.items[ticket] = held - 1;
		state.inMatch = true;
		JObject answer = Ok();
		// The match's number, as the arena's (the battle is a PvP battle).
		answer["pvpID"] = m_NextPvpMatchID++;
		answer["removedItems"] = new JArray(new JObject { ["itemID"] = ticket, ["quantity"] = 1 });
		answer["stealTokenCounts"] = new JObject();
		answer["tournamentEvent"] = PvpTournamentData(user, tournament, phase);
		return answer;
	}

	// data: opponentID, win, kills.
	private JObject Msg_tournamentEndMatch(User user, JObject data)
	{
		string phase;
		JObject tournament = PvpTournament(out phase);
		if (tournament == null) return Error(TOURNAMENT_NOT_RUNNING, "no tournament");
		PvpTournamentState state = PvpTournamentOf(user, (string)tournament["id"]);
		if (!state.inMatch || (int)data["opponentID"] != state.opponent) return Error(PVP_NO_MATCH, "no tournament match against user " + data["opponentID"]);
		bool win = (bool)data["win"];
		int kills = (int?)data["kills"] ?? 0;
		int gain = win ? (int)Math.Round((int)tournament["tokensPerWin"] * PvpStreakMultiplier(state.winStreak + 1)) : (int)tournament["tokensPerLoss"];
		int earned = gain + kills * (int)tournament["tokensPerKill"];
		state.trophies += earned;
		state.matches++;
		state.winStreak = win ? state.winStreak + 1 : 0;
		state.inMatch = false;
		JObject answer = Ok();
		answer["tournamentEvent"] = PvpTournamentData(user, tournament, phase);
		answer["tournamentEvent"]["guildTrophiesChange"] = GuildOf(user) == null ? 0 : earned;
		return answer;
	}

	private JObject Msg_TournamentCollectPersonalReward(User user, JObject data)
	{
		return PvpTournamentCollect(user, "personal");
	}

	private JObject Msg_TournamentCollectGuildReward(User user, JObject data)
	{
		return PvpTournamentCollect(user, "guild");
	}

	// The ended tournament's reward of the type ("personal", "guild"), once.
	private JObject PvpTournamentCollect(User user, string type)
	{
		string phase;
		JObject tournament = PvpTournament(out phase);
		if (phase != "post") return Error(TOURNAMENT_NOT_RUNNING, "no tournament over");
		PvpTournamentState state = PvpTournamentOf(user, (string)tournament["id"]);
		JObject reward = PvpTournamentReward(user, tournament, type);
		if (reward == null) return Error(PVP_NOTHING_TO_CLAIM, "no " + type + " reward in " + tournament["id"]);
		if (!state.collected.Add(type)) return Error(PVP_ALREADY_CLAIMED, "the " + type + " reward of " + tournament["id"] + " was collected");
		if (type == "personal") Award(user, (string)tournament["id"], PvpTournamentRanking((string)tournament["id"]).IndexOf(user) + 1);
		JObject answer = Ok();
		PvpGive(user, (int)reward["itemID"], 1, answer);
		answer["tournamentEvent"] = PvpTournamentData(user, tournament, phase);
		return answer;
	}

	// ---- the arena's world ----

	// The computer-run players at the arena's first message; then every week that ended is closed.
	private void PvpWorld()
	{
		if (m_PvpSettings == null)
		{
			string root = GameServer.FindRepositoryRoot();
			m_PvpSettings = PvpReadFile(Path.Combine(root, "stubs", "GameServer", "pvp.json"));
			m_PvpTable = PvpReadFile(Path.Combine(root, "src", "Bundles", "bindata", "PvpDB.json"));
			if (m_PvpEpoch < 0) m_PvpEpoch = PvpNow() - PvpNow() % PvpWeekSecs();
			// Those kept from an earlier run (the players' file) stay as they are.
			foreach (JObject p in (m_PvpSettings["players"] as JArray ?? new JArray()).OfType<JObject>().Where(p => !m_Users.Values.Any(u => u.pvpComputerRun && u.username == (string)p["name"])))
			{
				PvpNewComputerPlayer(p);
			}
		}
		for (int week = PvpWeek(); m_PvpWeeksClosed < week; m_PvpWeeksClosed++)
		{
			PvpCloseWeek(m_PvpWeeksClosed);
		}
	}

	private void PvpNewComputerPlayer(JObject p)
	{
		int level = (int?)p["level"] ?? 1;
		User player = new User { id = m_NextUserID++, password = Guid.NewGuid().ToString("N"), username = (string)p["name"], created = Now(), pvpComputerRun = true };
		player.level = level;
		player.exp = (long?)m_Data.AccountLevels[level.ToString()]?["exp"] ?? 0;
		player.avatarClassID = (int?)p["avatarClassID"] ?? 0;
		player.pvpTrophies = (int?)p["trophies"] ?? 0;
		PvpTeam(player, p);
		player.pvpDefenders = player.units.Keys.Take(PVP_TEAM_SIZE).ToArray();
		m_Users[player.id] = player;
	}

	// A computer-run player's heroes (pvp.json's or guilds.json's "team": classID, level, rank).
	private void PvpTeam(User player, JObject p)
	{
		foreach (JObject hero in (p["team"] as JArray ?? new JArray()).OfType<JObject>())
		{
			int classID = (int)hero["classID"];
			if (m_Data.Character(classID) == null) continue;
			int unitID = player.nextUnitID++;
			player.units[unitID] = new JObject
			{
				["unitID"] = unitID, ["classID"] = classID, ["exp"] = PvpHeroExp(classID, (int?)hero["level"] ?? 1),
				["rank"] = (int?)hero["rank"] ?? 1, ["unitKeys"] = new JObject(),
			};
		}
	}

	// A week's end: the standing of its brawl for each who played in it; a season's last week ranks the
	// season and lowers the trophies to the reset value.
	private void PvpCloseWeek(int week)
	{
		foreach (User player in PvpArenaPlayers().Where(u => u.pvpLastWeek == week))
		{
			JObject brawl = PvpBrawl(player, week);
			JObject row = brawl["users"].OfType<JObject>().First(u => (int)u["userID"] == player.id);
			player.pvpEndedBrawl = new JObject { ["endedBrawl"] = brawl, ["rank_info"] = PvpRanking(player.pvpTrophies, (int)row["rank"], true) };
		}
		if ((week + 1) % PvpWeeksPerSeason() != 0) return;
		int season = PvpSeason(week);
		List<User> ranked = PvpWorldRanking().Where(u => u.pvpComputerRun || u.pvpLastSeason == season).ToList();
		m_PvpSeasonBoards[season] = ranked.Select((u, i) => PvpBrawlUser(u, i + 1)).ToList();
		for (int i = 0; i < ranked.Count; i++)
		{
			ranked[i].pvpSeasonRanks[season] = i + 1;
		}
		int reset = m_Data.PropertyInt("big brawl trophy reset value");
		if (reset <= 0) return;
		foreach (User player in PvpArenaPlayers())
		{
			player.pvpTrophies = Math.Min(player.pvpTrophies, reset);
		}
	}

	private long PvpNow()
	{
		return Now() + PvpClockOffset;
	}

	private long PvpDay()
	{
		return PvpNow() / 86400;
	}

	private long PvpWeekSecs()
	{
		return (long?)m_PvpSettings["weekSecs"] ?? 604800L;
	}

	private int PvpWeeksPerSeason()
	{
		return Math.Max(1, (int?)m_PvpSettings["weeksPerSeason"] ?? 1);
	}

	private int PvpWeek()
	{
		return (int)((PvpNow() - m_PvpEpoch) / PvpWeekSecs());
	}

	private int PvpSeason(int week)
	{
		return week / PvpWeeksPerSeason() + 1;
	}

	// The guilds' computer-run players (guilds.json) hold heroes but stay out of the arena.
	private IEnumerable<User> PvpArenaPlayers()
	{
		return m_Users.Values.Where(u => u.units.Count > 0 && !u.computerRun);
	}

	private List<User> PvpWorldRanking()
	{
		return PvpArenaPlayers().OrderByDescending(u => u.pvpTrophies).ThenBy(u => u.id).ToList();
	}

	// PvpDB's tier (league) whose trophy range holds the trophies.
	private int PvpTier(int trophies)
	{
		List<JObject> tiers = PvpTableRows("pvpTiers");
		JObject tier = tiers.FirstOrDefault(t => (int)t["minTrophy"] <= trophies && trophies <= (int)t["maxTrophy"]) ?? tiers.LastOrDefault();
		return tier == null ? 1 : (int)tier["ID"];
	}

	private List<JObject> PvpTableRows(string table)
	{
		return (m_PvpTable[table] as JArray ?? new JArray()).OfType<JObject>().ToList();
	}

	private int PvpDayKills(User user)
	{
		return user.pvpKillsDay == PvpDay() ? user.pvpDayKills : 0;
	}

	private int PvpRefreshCount(User user)
	{
		return user.pvpRefreshDay == PvpDay() ? user.pvpRefreshCount : 0;
	}

	private double PvpProperty(string id)
	{
		JToken value = m_Data.Row("GSProperties", id)?["value"];
		return value == null || value.Type == JTokenType.Null ? 0 : (double)value;
	}

	// Given as GiveItem gives it (a currency item's currency, a craft item's roll), when GSItem has it.
	private bool PvpGive(User user, int itemID, int quantity, JObject answer)
	{
		if (m_Data.Item(itemID) == null) return false;
		GiveItem(user, itemID, quantity, answer);
		return true;
	}

	// GSLevelExperience's total for the hero's rarity at that level.
	private int PvpHeroExp(int classID, int level)
	{
		int rarity = (int?)m_Data.Character(classID)?["rarity"] ?? 1;
		JObject row = m_Data.Table("GSLevelExperience").OfType<JObject>().FirstOrDefault(r => (int)r["level"] == level);
		return row == null ? 0 : (int?)row[PVP_RARITY_COLUMNS[Math.Max(0, Math.Min(4, rarity - 1))]] ?? 0;
	}

	private int PvpHeroLevel(int classID, int exp)
	{
		int rarity = (int?)m_Data.Character(classID)?["rarity"] ?? 1;
		string column = PVP_RARITY_COLUMNS[Math.Max(0, Math.Min(4, rarity - 1))];
		return m_Data.Table("GSLevelExperience").OfType<JObject>().Where(r => ((int?)r[column] ?? 0) <= exp).Select(r => (int)r["level"]).DefaultIfEmpty(1).Max();
	}

	// What every arena answer tells of the player.
	private JObject PvpAnswer(User user)
	{
		JObject answer = Ok();
		answer["numTrophies"] = user.pvpTrophies;
		answer["pvpTier"] = PvpTier(user.pvpTrophies);
		answer["pvpDayKills"] = PvpDayKills(user);
		answer["week"] = PvpWeek();
		answer["week_interval_secs"] = PvpWeekSecs();
		return answer;
	}

	// Brawl: the players of his league that week, ranked by trophies; its start and end on the client's
	// clock (the calendar's offset taken off, as the events' Scheduled does).
	private JObject PvpBrawl(User user, int week)
	{
		int tier = PvpTier(user.pvpTrophies);
		long start = m_PvpEpoch + week * PvpWeekSecs() - PvpClockOffset;
		return new JObject
		{
			["tier"] = tier,
			["start"] = start,
			["end"] = start + PvpWeekSecs(),
			["users"] = new JArray(PvpWorldRanking().Where(u => PvpTier(u.pvpTrophies) == tier).Select((u, i) => PvpBrawlUser(u, i + 1))),
		};
	}

	// BrawlUser.
	private JObject PvpBrawlUser(User user, int rank)
	{
		GuildState guild = GuildOf(user);
		return new JObject
		{
			["userID"] = user.id, ["username"] = user.username, ["guildname"] = guild?.name ?? "", ["guildFlag"] = guild?.flag ?? -1,
			["exp"] = user.exp, ["trophies"] = user.pvpTrophies, ["rank"] = rank, ["avatarId"] = user.avatarClassID,
		};
	}

	// LeaderboardUserDataFull rows of the places minRank to maxRank (from 0).
	private JArray PvpBoard(List<JObject> rows, int minRank, int maxRank)
	{
		JArray board = new JArray();
		for (int i = Math.Max(0, minRank); i <= maxRank && i < rows.Count; i++)
		{
			board.Add(new JObject { ["user"] = rows[i], ["tier"] = PvpTier((int)rows[i]["trophies"]), ["index"] = i });
		}
		return board;
	}

	// LeaderboardRanking.
	private static JObject PvpRanking(int points, int rank, bool isRanked)
	{
		return new JObject { ["points"] = points, ["rank"] = rank, ["isRanked"] = isRanked, ["collected"] = false };
	}

	// BrawlSeason.
	private JObject PvpSeasonJson(User user, int season, JObject ranking)
	{
		return new JObject
		{
			["season_id"] = season,
			["start_week"] = (season - 1) * PvpWeeksPerSeason(),
			["weeks_per_season"] = PvpWeeksPerSeason(),
			["rank_info"] = ranking,
			["prev_season_rewards_claimed"] = !PvpSeasonUnclaimed(user),
		};
	}

	// Whether the season that ended last gave him a reward he has not claimed.
	private bool PvpSeasonUnclaimed(User user)
	{
		int season = PvpSeason(PvpWeek()) - 1;
		int rank;
		return user.pvpSeasonRanks.TryGetValue(season, out rank) && PvpSeasonReward(season, rank) != 0 && !user.pvpSeasonsClaimed.Contains(season);
	}

	// GSBigTournamentWeekReward's item for the rank: its band's, else the season's rankMin 0 row's; 0 for none.
	private int PvpSeasonReward(int season, int rank)
	{
		List<JObject> rows = m_Data.Table("GSBigTournamentWeekReward").OfType<JObject>().Where(r => (int)r["seasonID"] == season).ToList();
		JObject band = rows.FirstOrDefault(r => (int)r["rankMin"] > 0 && rank >= (int)r["rankMin"] && ((int)r["rankMax"] <= 0 || rank <= (int)r["rankMax"]))
			?? rows.FirstOrDefault(r => (int)r["rankMin"] == 0);
		return rank <= 0 || band == null ? 0 : (int)band["itemID"];
	}

	private List<int> PvpPickOpponents(User user, List<int> shown)
	{
		List<User> others = PvpArenaPlayers().Where(u => u != user).OrderBy(u => Math.Abs(u.pvpTrophies - user.pvpTrophies)).ThenBy(u => u.id).ToList();
		int count = (int?)m_PvpSettings["opponents"] ?? 3;
		return others.Where(u => !shown.Contains(u.id)).Concat(others.Where(u => shown.Contains(u.id))).Take(count).Select(u => u.id).ToList();
	}

	private JObject PvpOpponentsAnswer(User user)
	{
		JObject answer = PvpAnswer(user);
		answer["oppData"] = new JArray(user.pvpOpponents.Select(id => PvpOppData(m_Users[id], m_Users[id].pvpTrophies)));
		answer["refreshCount"] = PvpRefreshCount(user);
		return answer;
	}

	// pvpOppData: the player, his units, his defender team and his guild's titan.
	private JObject PvpOppData(User player, int trophies)
	{
		JObject units = new JObject();
		foreach (KeyValuePair<int, JObject> unit in player.units)
		{
			int classID = (int)unit.Value["classID"];
			int exp = (int?)unit.Value["exp"] ?? 0;
			units[unit.Key.ToString()] = new JObject
			{
				["unitID"] = unit.Key, ["classID"] = classID, ["level"] = PvpHeroLevel(classID, exp), ["rank"] = (int?)unit.Value["rank"] ?? 1,
				["exp"] = exp, ["unitKeys"] = unit.Value["unitKeys"]?.DeepClone() ?? new JObject(), ["name"] = "",
			};
		}
		GuildState guild = GuildOf(player);
		return new JObject
		{
			["userID"] = player.id, ["level"] = player.level, ["username"] = player.username, ["avatarClassID"] = player.avatarClassID,
			["numTrophies"] = trophies, ["keys"] = new JArray(), ["items"] = new JArray(), ["units"] = units,
			["pvpDefenders"] = new JArray(player.pvpDefenders), ["guildID"] = player.guildID, ["guildName"] = guild?.name ?? "", ["guildFlag"] = guild?.flag ?? -1,
			["guildCurrentTitanInfo"] = guild == null ? null : TitanInfo(guild, guild.titans[guild.titanID]),
		};
	}

	private static JObject PvpReadFile(string path)
	{
		return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
	}

	// ---- the tournament's state ----

	// GSSchedule's TournamentEvent (on the events' clock, Scheduled) in its main phase, else one in its post phase (phase "main"/"post"),
	// as its GSTournamentEvent row; null when none.
	private JObject PvpTournament(out string phase)
	{
		phase = null;
		JObject found = null;
		DateTime now = DateTimeOffset.FromUnixTimeSeconds(Now()).UtcDateTime;
		foreach (JObject row in m_Data.Table("GSSchedule").OfType<JObject>().Where(r => (string)r["event_type"] == "TournamentEvent").Select(Scheduled))
		{
			DateTime start = ((DateTime)row["start"]).ToUniversalTime(), end = ((DateTime)row["end"]).ToUniversalTime();
			string rowPhase = start <= now && now < end ? "main" : end <= now && now < end.AddHours((double?)row["postPhaseHours"] ?? 0) ? "post" : null;
			JObject tournament = m_Data.Row("GSTournamentEvent", (string)row["scheduleItemID"]);
			if (rowPhase == null || tournament == null || phase == "main") continue;
			phase = rowPhase;
			found = tournament;
		}
		return found;
	}

	private static PvpTournamentState PvpTournamentOf(User user, string id)
	{
		PvpTournamentState state;
		if (!user.pvpTournaments.TryGetValue(id, out state))
		{
			state = new PvpTournamentState();
			user.pvpTournaments[id] = state;
		}
		return state;
	}

	// The players who played the tournament, by its trophies.
	private List<User> PvpTournamentRanking(string id)
	{
		return PvpArenaPlayers().Where(u => PvpTournamentOf(u, id).matches > 0)
			.OrderByDescending(u => PvpTournamentOf(u, id).trophies).ThenBy(u => u.id).ToList();
	}

	// GSProperties' win streak tier that the streak reaches, its multiplier (1 below the first).
	private double PvpStreakMultiplier(int streak)
	{
		double multiplier = 1;
		for (int i = 1; i <= m_Data.PropertyInt("tournament event win streak tiers"); i++)
		{
			if (streak >= m_Data.PropertyInt("tournament event win streak tier " + i + " wins required"))
			{
				multiplier = PvpProperty("tournament event win streak tier " + i + " stones multiplier");
			}
		}
		return multiplier;
	}

	// GSTournamentEventReward's row of the type ("personal", "guild") for his rank or his guild's, once he
	// played minimum_fights matches.
	private JObject PvpTournamentReward(User user, JObject tournament, string type)
	{
		string id = (string)tournament["id"];
		int rank = type == "guild" ? PvpTournamentGuildRank(GuildOf(user), id) : PvpTournamentRanking(id).IndexOf(user) + 1;
		if (rank == 0 || PvpTournamentOf(user, id).matches < ((int?)tournament["minimum_fights"] ?? 0)) return null;
		return m_Data.Table("GSTournamentEventReward").OfType<JObject>().FirstOrDefault(r =>
			(string)r["tournamentEventID"] == id && (string)r["type"] == type && (int)r["startRank"] <= rank && rank <= (int)r["endRank"]);
	}

	// A guild's tournament trophies: its members' sum.
	private int PvpGuildTrophies(GuildState guild, string id)
	{
		return guild == null ? 0 : m_Users.Values.Where(u => u.guildID == guild.id).Sum(u => PvpTournamentOf(u, id).trophies);
	}

	// The guild's place among the guilds with tournament trophies (0: none).
	private int PvpTournamentGuildRank(GuildState guild, string id)
	{
		return guild == null ? 0 : Guilds.Values.Where(g => PvpGuildTrophies(g, id) > 0)
			.OrderByDescending(g => PvpGuildTrophies(g, id)).ThenBy(g => g.id).ToList().IndexOf(guild) + 1;
	}

	// TournamentEventData.
	private JObject PvpTournamentData(User user, JObject tournament, string phase)
	{
		string id = (string)tournament["id"];
		PvpTournamentState state = PvpTournamentOf(user, id);
		List<User> ranking = PvpTournamentRanking(id);
		int rank = ranking.IndexOf(user) + 1;
		User opponent;
		m_Users.TryGetValue(state.opponent, out opponent);
		int opponentRank = opponent == null ? 0 : ranking.IndexOf(opponent) + 1;
		GuildState guild = GuildOf(user), opponentGuild = GuildOf(opponent);
		int guildRank = PvpTournamentGuildRank(guild, id), opponentGuildRank = PvpTournamentGuildRank(opponentGuild, id);
		return new JObject
		{
			["tournamentEventID"] = id,
			["personalTrophies"] = state.trophies,
			["personalRank"] = rank,
			["personalIndex"] = Math.Max(0, rank - 1),
			["guildTrophies"] = PvpGuildTrophies(guild, id), ["guildTrophiesChange"] = 0, ["guildRank"] = guildRank, ["guildIndex"] = Math.Max(0, guildRank - 1),
			["opponentTrophies"] = opponent == null ? 0 : PvpTournamentOf(opponent, id).trophies,
			["opponentRank"] = opponentRank,
			["opponentIndex"] = Math.Max(0, opponentRank - 1),
			["opponentGuildTrophies"] = PvpGuildTrophies(opponentGuild, id), ["opponentGuildIndex"] = Math.Max(0, opponentGuildRank - 1), ["opponentGuildRank"] = opponentGuildRank,
			["winStreak"] = state.winStreak,
			["matchesPlayed"] = state.matches,
			["personalRewardAvailable"] = phase == "post" && !state.collected.Contains("personal") && PvpTournamentReward(user, tournament, "personal") != null,
			["guildRewardAvailable"] = phase == "post" && !state.collected.Contains("guild") && PvpTournamentReward(user, tournament, "guild") != null,
		};
	}
}
