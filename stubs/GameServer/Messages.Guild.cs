// Part of the game server stand-in: the guilds. It keeps each guild (members and their ranks, the
// unlocked titans with their exp and level, the chat, the activity log, the join requests) and,
// per user, his guild, his unopened titan chests and his guild gifts. The rules come from the game's
// code and data: ranks are GSGuildRanks' ids (GuildRank's values); a member from Officer (800) up
// may accept or reject join requests, kick a member of lower rank, set a lower member's rank to one
// below his own, and unlock titans (GSGuildTitan's cost, in coins); from Vice Leader (900) up he may
// edit the guild and set an unlocked titan as its own. Donated hero tokens give GSGuildDonation's points (titan exp) and coins by the
// hero's rarity (double coins for the day's bonus hero); each points_per_chest step of the titan's
// level (GSGuildTitanLevels) gives every member a chest, opened for GSGuildTitanReward's items; a
// guild gift item among them (category 24) gives every member that GSGuildGifts gift, redeemed for
// its reward item. Computer-run players (guilds.json: guilds with their members, and players in no
// guild who ask to join each guild a player founds) make the world. errorCode 6: not in a guild.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class Messages
{
	public const int NOT_IN_A_GUILD = 6;
	public const int GUILD_RANK_TOO_LOW = 61;
	public const int GUILD_NAME_IN_USE = 62;
	public const int GUILD_FULL = 63;
	public const int ALREADY_IN_A_GUILD = 64;
	public const int GUILD_LEVEL_TOO_LOW = 65;

	// GuildRank's values that the rules name.
	private const int RANK_GOBLIN = 100;
	private const int RANK_OFFICER = 800;
	private const int RANK_VICE_LEADER = 900;
	private const int RANK_LEADER = 1000;

	private const int COINS = 2;
	private const int CATEGORY_PACK = 2;
	private const int CATEGORY_CRAFT = 8;
	private const int CATEGORY_GIVE_CURRENCY = 10;
	private const int CATEGORY_GUILD_GIFT = 24;
	private const int CHAT_MAX_LENGTH = 140;
	private const int SEARCH_MAX_GUILDS = 20;

	private partial class User
	{
		public int guildID;
		public long lastActive;
		public bool computerRun;
		public List<JObject> guildChests = new List<JObject>();
		public List<JObject> guildGifts = new List<JObject>();
	}

	private class GuildMemberState
	{
		public int rank;
		public long joined;
		public int points;
	}

	private class TitanState
	{
		public int id;
		public int exp;
		public int level = 1;
		public int expAtLastChest;
	}

	private class GuildState
	{
		public int id;
		public string name;
		public string description = "";
		public int guildType;
		public int language;
		public int flag = 1;
		public int minPlayerLevel = 1;
		public int titanID;
		public readonly Dictionary<int, TitanState> titans = new Dictionary<int, TitanState>();
		public readonly Dictionary<int, GuildMemberState> members = new Dictionary<int, GuildMemberState>();
		public readonly List<JObject> chat = new List<JObject>();
		public readonly List<JObject> activity = new List<JObject>();
		public readonly Dictionary<long, JObject> joinRequests = new Dictionary<long, JObject>();
		public long nextFeedID = 1;
	}

	private Dictionary<int, GuildState> m_Guilds;
	private int m_NextGuildID = 1;
	private int m_NextGiftID = 1;

	// ---- messages ----

	private JObject Msg_GuildCreate(User user, JObject data)
	{
		Touch(user);
		if (GuildOf(user) != null) return Error(ALREADY_IN_A_GUILD, "already in a guild");
		string name = ((string)data["name"] ?? "").Trim();
		if (name.Length < 3 || name.Length > 20) return Error(BAD_REQUEST, "a guild name has 3 to 20 characters");
		if (Guilds.Values.Any(g => string.Equals(g.name, name, StringComparison.OrdinalIgnoreCase))) return Error(GUILD_NAME_IN_USE, "guild name in use: " + name);
		int titanID = (int)data["titanID"];
		if (m_Data.Row("GSGuildTitan", titanID.ToString()) == null) return Error(UNKNOWN_ID, "no titan " + titanID);
		int guildType = (int?)data["guildType"] ?? 0;
		if (guildType != 0 && guildType != 1) return Error(BAD_REQUEST, "guildType is 0 (open) or 1 (by request)");

		GuildState guild = NewGuild(name, (string)data["description"] ?? "", guildType, (int?)data["language"] ?? 0, (int?)data["flag"] ?? 1, (int?)data["minPlayerLevel"] ?? 1, titanID);
		AddMember(guild, user, RANK_LEADER);
		// The computer-run players in no guild ask to join it.
		foreach (User player in m_Users.Values.Where(u => u.computerRun && u.guildID == 0 && u.level >= guild.minPlayerLevel).OrderBy(u => u.id).ToList())
		{
			if (guild.members.Count >= MaxMembers()) break;
			if (guild.guildType == 0) AddMember(guild, player, RANK_GOBLIN);
			else AddJoinRequest(guild, player);
		}
		JObject answer = GuildAnswer(guild, true);
		answer["joinedGuildID"] = guild.id;
		return answer;
	}

	private JObject Msg_GuildEdit(User user, JObject data)
	{
		GuildState guild = GuildOf(Touch(user));
		if (guild == null) return NotInAGuild();
		if (guild.members[user.id].rank < RANK_VICE_LEADER) return RankTooLow();
		int guildType = (int?)data["guildType"] ?? guild.guildType;
		if (guildType != 0 && guildType != 1) return Error(BAD_REQUEST, "guildType is 0 (open) or 1 (by request)");
		guild.description = (string)data["description"] ?? guild.description;
		guild.guildType = guildType;
		guild.language = (int?)data["language"] ?? guild.language;
		guild.flag = (int?)data["flag"] ?? guild.flag;
		guild.minPlayerLevel = (int?)data["minPlayerLevel"] ?? guild.minPlayerLevel;
		int titanID = (int?)data["titanID"] ?? guild.titanID;
		if (!guild.titans.ContainsKey(titanID)) return Error(BAD_REQUEST, "titan " + titanID + " is locked");
		guild.titanID = titanID;
		return GuildAnswer(guild, false);
	}

	// The guilds whose name holds the text (all for none), the fullest first.
	private JObject Msg_GuildSearch(User user, JObject data)
	{
		string text = ((string)data["name"] ?? "").Trim();
		JObject answer = Ok();
		answer["guildList"] = new JArray(Guilds.Values
			.Where(g => g.name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
			.OrderByDescending(g => g.members.Count).ThenBy(g => g.id)
			.Take(SEARCH_MAX_GUILDS).Select(GuildInfo));
		return answer;
	}

	// The user's guild: its info, and what the flags ask for.
	private JObject Msg_GuildGetInfo(User user, JObject data)
	{
		GuildState guild = GuildOf(Touch(user));
		if (guild == null) return NotInAGuild();
		bool withMembers = (bool?)data["withMembers"] == true || (bool?)data["withTrophies"] == true;
		JObject answer = GuildAnswer(guild, withMembers);
		if ((bool?)data["withMessages"] == true)
		{
			answer["guildChat"] = new JArray(guild.chat.Select(c => FeedRow(c, "username")));
			answer["joinRequests"] = JoinRequests(guild);
		}
		if ((bool?)data["withActivityLog"] == true)
		{
			answer["guildActivityLog"] = ActivityLog(guild, 0);
		}
		if ((bool?)data["withChests"] == true)
		{
			answer["unopenedChests"] = new JArray(user.guildChests.Select(c => c.DeepClone()));
			answer["gGifts"] = new JArray(user.guildGifts.Select(g => g.DeepClone()));
		}
		answer["leadershipTransferAvailable"] = CanTakeLeadership(guild, user);
		return answer;
	}

	private JObject Msg_GuildGetOtherGuildInfo(User user, JObject data)
	{
		GuildState guild;
		if (!Guilds.TryGetValue((int)data["guildID"], out guild)) return Error(UNKNOWN_ID, "no guild " + data["guildID"]);
		return GuildAnswer(guild, (bool?)data["withMembers"] == true);
	}

	private JObject Msg_GuildJoinOpen(User user, JObject data)
	{
		GuildState guild;
		JObject refused = CheckJoin(Touch(user), (int)data["guildID"], out guild);
		if (refused != null) return refused;
		if (guild.guildType != 0) return Error(BAD_REQUEST, "the guild takes members by request");
		AddMember(guild, user, RANK_GOBLIN);
		JObject answer = GuildAnswer(guild, true);
		answer["joinedGuildID"] = guild.id;
		return answer;
	}

	private JObject Msg_GuildJoinRequest(User user, JObject data)
	{
		GuildState guild;
		JObject refused = CheckJoin(Touch(user), (int)data["guildID"], out guild);
		if (refused != null) return refused;
		if (guild.guildType == 0) return Error(BAD_REQUEST, "an open guild is joined, not asked");
		AddJoinRequest(guild, user);
		return Ok();
	}

	private JObject Msg_GuildAcceptJoinRequest(User user, JObject data)
	{
		GuildState guild = GuildOf(Touch(user));
		if (guild == null) return NotInAGuild();
		if (guild.members[user.id].rank < RANK_OFFICER) return RankTooLow();
		JObject request;
		if (!guild.joinRequests.TryGetValue((long)data["requestID"], out request)) return Error(UNKNOWN_ID, "no join request " + data["requestID"]);
		User player = m_Users[(int)request["userID"]];
		if (player.guildID != 0)
		{
			guild.joinRequests.Remove((long)request["requestID"]);
			return Error(ALREADY_IN_A_GUILD, player.username + " is in a guild");
		}
		if (guild.members.Count >= MaxMembers()) return Error(GUILD_FULL, "the guild is full");
		AddMember(guild, player, RANK_GOBLIN);
		return GuildAnswer(guild, true);
	}

	private JObject Msg_GuildRejectJoinRequest(User user, JObject data)
	{
		GuildState guild = GuildOf(Touch(user));
		if (guild == null) return NotInAGuild();
		if (guild.members[user.id].rank < RANK_OFFICER) return RankTooLow();
		if (!guild.joinRequests.Remove((long)data["requestID"])) return Error(UNKNOWN_ID, "no join request " + data["requestID"]);
		return Ok();
	}

	private JObject Msg_GuildAdjustRank(User user, JObject data)
	{
		GuildState guild = GuildOf(Touch(user));
		if (guild == null) return NotInAGuild();
		int memberID = (int)data["memberID"], rank = (int)data["rank"];
		GuildMemberState member;
		if (!guild.members.TryGetValue(memberID, out member)) return Error(UNKNOWN_ID, "no member " + memberID);
		if (m_Data.Row("GSGuildRanks", rank.ToString()) == null) return Error(BAD_REQUEST, "no rank " + rank);
		int own = guild.members[user.id].rank;
		if (own < RANK_OFFICER || member.rank >= own || rank >= own) return RankTooLow();
		bool promoted = rank > member.rank;
		member.rank = rank;
		Log(guild, user, promoted ? "memberPromoted" : "memberDemoted", m_Users[memberID].username);
		JObject answer = Ok();
		answer["updatedUsers"] = new JArray(new JObject { ["userID"] = memberID, ["rank"] = rank });
		return answer;
	}

	private JObject Msg_GuildKickMember(User user, JObject data)
	{
		GuildState guild = GuildOf(Touch(user));
		if (guild == null) return NotInAGuild();
		int memberID = (int)data["memberID"];
		GuildMemberState member;
		if (!guild.members.TryGetValue(memberID, out member)) return Error(UNKNOWN_ID, "no member " + memberID);
		int own = guild.members[user.id].rank;
		if (own < RANK_OFFICER || member.rank >= own) return RankTooLow();
		RemoveMember(guild, m_Users[memberID]);
		Log(guild, user, "memberKicked", m_Users[memberID].username);
		return GuildAnswer(guild, true);
	}

	// An officer takes the lead from a leader inactive for longer than the game allows.
	private JObject Msg_GuildTransferLeadership(User user, JObject data)
	{
		GuildState guild = GuildOf(Touch(user));
		if (guild == null) return NotInAGuild();
		if (!CanTakeLeadership(guild, user)) return RankTooLow();
		int leader = guild.members.First(m => m.Value.rank == RANK_LEADER).Key;
		guild.members[leader].rank = RANK_VICE_LEADER;
		guild.members[user.id].rank = RANK_LEADER;
		JObject answer = Ok();
		answer["transfered"] = true;
		answer["updatedUsers"] = new JArray(new JObject { ["userID"] = user.id, ["rank"] = RANK_LEADER }, new JObject { ["userID"] = leader, ["rank"] = RANK_VICE_LEADER });
		return answer;
	}

	// A leader who leaves hands the lead to the highest, longest-serving member; the last one out ends the guild.
	private JObject Msg_GuildLeave(User user, JObject data)
	{
		GuildState guild = GuildOf(Touch(user));
		if (guild == null) return NotInAGuild();
		bool leader = guild.members[user.id].rank == RANK_LEADER;
		RemoveMember(guild, user);
		if (guild.members.Count == 0)
		{
			Guilds.Remove(guild.id);
		}
		else if (leader)
		{
			guild.members.OrderByDescending(m => m.Value.rank).ThenBy(m => m.Value.joined).ThenBy(m => m.Key).First().Value.rank = RANK_LEADER;
		}
		return Ok();
	}

	private JObject Msg_GuildSendChatMessage(User user, JObject data)
	{
		GuildState guild = GuildOf(Touch(user));
		if (guild == null) return NotInAGuild();
		string message = ((string)data["message"] ?? "").Trim();
		if (message.Length == 0) return Error(BAD_REQUEST, "an empty message");
		if (message.Length > CHAT_MAX_LENGTH) message = message.Substring(0, CHAT_MAX_LENGTH);
		guild.chat.Add(new JObject { ["id"] = guild.nextFeedID++, ["userID"] = user.id, ["username"] = user.username, ["msg"] = message, ["ts"] = Now() });
		return Ok();
	}

	// The feed after sinceID (chat and activity), and the pending join requests.
	private JObject Msg_GuildGetChatMessages(User user, JObject data)
	{
		GuildState guild = GuildOf(Touch(user));
		if (guild == null) return NotInAGuild();
		long since = (long?)data["sinceID"] ?? 0;
		JObject answer = Ok();
		answer["guildChat"] = new JArray(guild.chat.Where(c => (long)c["id"] > since).Select(c => FeedRow(c, "username")));
		answer["guildActivityLog"] = ActivityLog(guild, since);
		answer["joinRequests"] = JoinRequests(guild);
		return answer;
	}

	private JObject Msg_DonateTokens(User user, JObject data)
	{
		GuildState guild = GuildOf(Touch(user));
		if (guild == null) return NotInAGuild();
		int tokenItemID = (int)data["tokenItemID"], amount = (int)data["amount"], titanID = (int)data["titanID"];
		if (titanID != guild.titanID) return Error(BAD_REQUEST, "titan " + titanID + " is not the guild's titan");
		JObject hero = m_Data.Table("GSCharacter").OfType<JObject>().FirstOrDefault(c => (int?)c["tokenItemID"] == tokenItemID);
		if (hero == null) return Error(UNKNOWN_ID, "no hero token " + tokenItemID);
		int held = user.items.TryGetValue(tokenItemID, out int n) ? n : 0;
		if (amount <= 0 || held < amount) return Error(BAD_REQUEST, "not enough tokens: " + amount + " asked, " + held + " held");
		int rarity = (int)hero["rarity"];
		JObject donation = m_Data.Table("GSGuildDonation").OfType<JObject>().FirstOrDefault(d => (int)(double)d["rarity"] == rarity);
		if (donation == null) return Error(UNKNOWN_ID, "no donation for rarity " + rarity);

		bool bonus = DonationBonusItem(guild) == tokenItemID;
		int points = (int)(double)donation["points"] * amount;
		long coins = (long)donation["coinReward"] * amount * (bonus ? 2 : 1);
		user.items[tokenItemID] = held - amount;
		user.currency[COINS] = (user.currency.TryGetValue(COINS, out long c) ? c : 0) + coins;
		guild.members[user.id].points += points;

		TitanState titan = guild.titans[guild.titanID];
		int levelBefore = titan.level;
		List<int> chests = new List<int>();
		for (int next = NextChestExp(titan.exp); next <= titan.exp + points; next = NextChestExp(next)) chests.Add(next);
		titan.exp += points;
		titan.level = TitanLevel(titan.exp);
		foreach (int chestExp in chests)
		{
			titan.expAtLastChest = chestExp;
			foreach (int memberID in guild.members.Keys)
			{
				m_Users[memberID].guildChests.Add(new JObject { ["titanID"] = titan.id, ["titanExp"] = chestExp });
			}
		}
		if (titan.level > levelBefore) Log(guild, user, "titanLevelUp", titan.level.ToString());

		JObject answer = Ok();
		answer["donationData"] = new JObject
		{
			["points"] = points,
			["coins"] = coins,
			["exp"] = titan.exp,
			["itemID"] = tokenItemID,
			["quantity"] = amount,
			["rarity"] = rarity,
			["titan"] = TitanInfo(guild, titan),
			["chestAdded"] = chests.Count > 0,
			["chestTitanID"] = titan.id,
			["chestTitanExp"] = chests.Count > 0 ? chests[chests.Count - 1] : 0,
			["donationBonus"] = DonationBonus(guild),
		};
		if (chests.Count > 1)
		{
			// donationData tells of the last chest; the list holds the player's chests before it.
			answer["unopenedChests"] = new JArray(user.guildChests.Take(user.guildChests.Count - 1).Select(c => c.DeepClone()));
		}
		answer["removedItems"] = new JArray(new JObject { ["itemID"] = tokenItemID, ["quantity"] = amount });
		answer["cur"] = JObject.FromObject(user.currency);
		answer["curAdded"] = new JArray(new JObject { ["amount"] = coins, ["currencyType"] = COINS });
		return answer;
	}

	// The chest the titan reached at titanExp: the rewards of the titan's level then.
	private JObject Msg_GuildOpenChest(User user, JObject data)
	{
		GuildState guild = GuildOf(Touch(user));
		if (guild == null) return NotInAGuild();
		int titanExp = (int)data["titanExp"], titanID = (int)data["titanID"];
		JObject chest = user.guildChests.FirstOrDefault(ch => (int)ch["titanID"] == titanID && (int)ch["titanExp"] == titanExp);
		if (chest == null) return Error(UNKNOWN_ID, "no chest of titan " + titanID + " at " + titanExp);
		user.guildChests.Remove(chest);
		int level = TitanLevel(titanExp);
		JObject reward = m_Data.Table("GSGuildTitanReward").OfType<JObject>().FirstOrDefault(r => (int)r["titanID"] == titanID && (int)r["level"] == level);
		JObject answer = Ok();
		Rewards rewards = new Rewards();
		foreach (string slot in new[] { "itemID_1", "itemID_2", "itemID_3" })
		{
			int itemID = reward == null ? 0 : (int?)reward[slot] ?? 0;
			if (itemID != 0) Grant(user, guild, itemID, 1, rewards);
		}
		rewards.Write(user, answer);
		answer["gGifts"] = new JArray(user.guildGifts.Select(g => g.DeepClone()));
		return answer;
	}

	private JObject Msg_GuildUnlockTitan(User user, JObject data)
	{
		GuildState guild = GuildOf(Touch(user));
		if (guild == null) return NotInAGuild();
		if (guild.members[user.id].rank < RANK_OFFICER) return RankTooLow();
		int titanID = (int)data["titanID"];
		JObject row = m_Data.Row("GSGuildTitan", titanID.ToString());
		if (row == null) return Error(UNKNOWN_ID, "no titan " + titanID);
		if (guild.titans.ContainsKey(titanID)) return Error(BAD_REQUEST, "titan " + titanID + " is unlocked");
		long cost = (long)row["unlock_cost_coins"];
		long coins = user.currency.TryGetValue(COINS, out long c) ? c : 0;
		if (coins < cost) return Error(NOT_ENOUGH_CURRENCY, "not enough coins: " + cost + " needed, " + coins + " held");
		user.currency[COINS] = coins - cost;
		guild.titans[titanID] = new TitanState { id = titanID };
		Log(guild, user, "titanUnlocked");
		JObject answer = GuildAnswer(guild, false);
		answer["cur"] = JObject.FromObject(user.currency);
		answer["curAdded"] = new JArray(new JObject { ["amount"] = -cost, ["currencyType"] = COINS });
		return answer;
	}

	private JObject Msg_getGuildItem(User user, JObject data)
	{
		JObject answer = Ok();
		answer["gGifts"] = new JArray(user.guildGifts.Select(g => g.DeepClone()));
		return answer;
	}

	// Redeems the gift and, up to count in all, the user's other gifts of its kind: each gives its
	// GSGuildGifts reward item.
	private JObject Msg_redeemGuildItem(User user, JObject data)
	{
		Touch(user);
		int giftID = (int)data["guildGiftID"], count = Math.Max(1, (int?)data["count"] ?? 1);
		JObject gift = user.guildGifts.FirstOrDefault(g => (int)g["guildGiftId"] == giftID);
		if (gift == null) return Error(UNKNOWN_ID, "no guild gift " + giftID);
		List<JObject> redeemed = new[] { gift }.Concat(user.guildGifts.Where(g => g != gift && (string)g["giftId"] == (string)gift["giftId"])).Take(count).ToList();
		JObject answer = Ok();
		Rewards rewards = new Rewards();
		foreach (JObject g in redeemed)
		{
			user.guildGifts.Remove(g);
			JObject row = m_Data.Table("GSGuildGifts").OfType<JObject>().FirstOrDefault(r => (string)r["name_id"] == (string)g["giftId"]);
			if (row != null) Grant(user, GuildOf(user), (int)row["reward_item_id"], 1, rewards);
		}
		rewards.Write(user, answer);
		answer["gGifts"] = new JArray(user.guildGifts.Select(g => g.DeepClone()));
		return answer;
	}

	// ---- the login's guild ----

	// The login answer's user carries his guild id and guild info, with its members (the game reads
	// his join time in them).
	private void AddGuildToLogin(User user, JObject userObject)
	{
		GuildState guild = GuildOf(user);
		userObject["guildId"] = guild == null ? 0 : guild.id;
		if (guild != null) userObject["guildInfo"] = GuildInfo(guild);
		if (guild != null) userObject["guildInfo"]["guildMembers"] = new JArray(guild.members.Keys.Select(id => MemberEntry(guild, id)));
		userObject["guildGifts"] = new JArray(user.guildGifts.Select(g => g.DeepClone()));
	}

	// ---- guilds and members ----

	// The guilds, made at first use from guilds.json.
	private Dictionary<int, GuildState> Guilds
	{
		get
		{
			if (m_Guilds == null)
			{
				m_Guilds = new Dictionary<int, GuildState>();
				SeedGuilds();
			}
			return m_Guilds;
		}
	}

	private void SeedGuilds()
	{
		JObject world = m_Data.ServerFile("guilds.json") as JObject ?? new JObject();
		Dictionary<string, User> players = new Dictionary<string, User>();
		foreach (JObject p in (world["players"] as JArray ?? new JArray()).OfType<JObject>())
		{
			User player = new User { id = m_NextUserID++, password = Guid.NewGuid().ToString("N"), username = (string)p["name"], level = (int?)p["level"] ?? 1, created = Now(), computerRun = true };
			player.avatarClassID = (int?)p["avatarClassID"] ?? 0;
			player.lastActive = Now() - 86400L * ((int?)p["inactiveDays"] ?? 0);
			PvpTeam(player, p);
			m_Users[player.id] = player;
			players[player.username] = player;
		}
		foreach (JObject g in (world["guilds"] as JArray ?? new JArray()).OfType<JObject>())
		{
			GuildState guild = NewGuild((string)g["name"], (string)g["description"] ?? "", (int?)g["guildType"] ?? 0, (int?)g["language"] ?? 0, (int?)g["flag"] ?? 1, (int?)g["minPlayerLevel"] ?? 1, (int)g["titanID"]);
			TitanState titan = guild.titans[guild.titanID];
			titan.exp = (int?)g["titanExp"] ?? 0;
			titan.level = TitanLevel(titan.exp);
			foreach (JObject m in (g["members"] as JArray ?? new JArray()).OfType<JObject>())
			{
				User player = players[(string)m["player"]];
				AddMember(guild, player, (int)m["rank"]);
			}
		}
	}

	private GuildState NewGuild(string name, string description, int guildType, int language, int flag, int minPlayerLevel, int titanID)
	{
		GuildState guild = new GuildState { id = m_NextGuildID++, name = name, description = description, guildType = guildType, language = language, flag = flag, minPlayerLevel = minPlayerLevel, titanID = titanID };
		guild.titans[titanID] = new TitanState { id = titanID };
		Guilds[guild.id] = guild;
		return guild;
	}

	private GuildState GuildOf(User user)
	{
		GuildState guild;
		return user != null && user.guildID != 0 && Guilds.TryGetValue(user.guildID, out guild) ? guild : null;
	}

	private User Touch(User user)
	{
		user.lastActive = Now();
		return user;
	}

	// A member joins: his join requests end, and the feed says so.
	private void AddMember(GuildState guild, User user, int rank)
	{
		foreach (GuildState other in Guilds.Values)
		{
			foreach (long id in other.joinRequests.Where(r => (int)r.Value["userID"] == user.id).Select(r => r.Key).ToList()) other.joinRequests.Remove(id);
		}
		guild.members[user.id] = new GuildMemberState { rank = rank, joined = Now() };
		user.guildID = guild.id;
		Log(guild, user, "memberJoined");
	}

	// A member leaves: his chests and gifts were the guild's.
	private void RemoveMember(GuildState guild, User user)
	{
		guild.members.Remove(user.id);
		user.guildID = 0;
		user.guildChests.Clear();
		user.guildGifts.Clear();
	}

	private void AddJoinRequest(GuildState guild, User user)
	{
		if (guild.joinRequests.Values.Any(r => (int)r["userID"] == user.id)) return;
		long id = guild.nextFeedID++;
		guild.joinRequests[id] = new JObject { ["requestID"] = id, ["userID"] = user.id, ["username"] = user.username, ["ts"] = Now() };
	}

	// The check before joining or asking: in no guild, a guild that has room and whose level he has.
	private JObject CheckJoin(User user, int guildID, out GuildState guild)
	{
		if (GuildOf(user) != null) { guild = null; return Error(ALREADY_IN_A_GUILD, "already in a guild"); }
		if (!Guilds.TryGetValue(guildID, out guild)) return Error(UNKNOWN_ID, "no guild " + guildID);
		if (guild.members.Count >= MaxMembers()) return Error(GUILD_FULL, "the guild is full");
		if (user.level < guild.minPlayerLevel) return Error(GUILD_LEVEL_TOO_LOW, "the guild asks for level " + guild.minPlayerLevel);
		return null;
	}

	private bool CanTakeLeadership(GuildState guild, User user)
	{
		int rank = guild.members[user.id].rank;
		if (rank < RANK_OFFICER || rank == RANK_LEADER) return false;
		KeyValuePair<int, GuildMemberState> leader = guild.members.FirstOrDefault(m => m.Value.rank == RANK_LEADER);
		return leader.Value == null || Now() - m_Users[leader.Key].lastActive > 86400L * m_Data.PropertyInt("guild leadership transfer inactive days");
	}

	private void Log(GuildState guild, User user, string messageId, params string[] vals)
	{
		guild.activity.Add(new JObject
		{
			["id"] = guild.nextFeedID++,
			["userID"] = user.id,
			["userName"] = user.username,
			["vals"] = new JArray(vals),
			["ts"] = Now(),
			["messageId"] = messageId,
		});
	}

	// The activity after sinceID of the guild's present members.
	private JArray ActivityLog(GuildState guild, long sinceID)
	{
		long now = Now();
		return new JArray(guild.activity.Where(a => (long)a["id"] > sinceID && guild.members.ContainsKey((int)a["userID"])).Select(a =>
		{
			JObject log = FeedRow(a, "userName");
			log["elapsedTime"] = now - (long)a["ts"];
			return log;
		}));
	}

	// A chat or activity row as sent: its writer's name is his name now, so a rename shows on his
	// earlier lines too.
	private JObject FeedRow(JToken row, string nameField)
	{
		JObject copy = (JObject)row.DeepClone();
		copy[nameField] = m_Users[(int)row["userID"]].username;
		return copy;
	}

	private JArray JoinRequests(GuildState guild)
	{
		long now = Now();
		return new JArray(guild.joinRequests.Values.Select(r => new JObject { ["requestID"] = r["requestID"], ["userID"] = r["userID"], ["username"] = r["username"], ["elapsedTime"] = now - (long)r["ts"] }));
	}

	private JObject GuildAnswer(GuildState guild, bool withMembers)
	{
		JObject answer = Ok();
		answer["guildInfo"] = GuildInfo(guild);
		if (withMembers)
		{
			answer["guildMembers"] = new JArray(guild.members.Keys.Select(id => MemberEntry(guild, id)));
		}
		return answer;
	}

	private JObject GuildInfo(GuildState guild)
	{
		TitanState titan = guild.titans[guild.titanID];
		return new JObject
		{
			["guildID"] = guild.id,
			["numMembers"] = guild.members.Count,
			["guildType"] = guild.guildType,
			["name"] = guild.name,
			["guildTitanID"] = guild.titanID,
			["currentTitanDBID"] = titan.id,
			["currentTitanExp"] = titan.exp,
			["currentTitanLvl"] = titan.level,
			["currentTitanExpAtLastChest"] = titan.expAtLastChest,
			["description"] = guild.description,
			["minPlayerLevel"] = guild.minPlayerLevel,
			["language"] = guild.language,
			["flag"] = guild.flag,
			["flagColour"] = 0,
			["points"] = guild.members.Values.Sum(m => m.points),
			["donationBonus"] = DonationBonus(guild),
			["titanList"] = new JObject(guild.titans.Values.Select(t => new JProperty(t.id.ToString(), TitanInfo(guild, t)))),
			["level"] = guild.titans.Values.Max(t => t.level),
		};
	}

	private static JObject TitanInfo(GuildState guild, TitanState titan)
	{
		return new JObject { ["guildID"] = guild.id, ["id"] = titan.id, ["titanID"] = titan.id, ["exp"] = titan.exp, ["level"] = titan.level, ["expAtLastChest"] = titan.expAtLastChest };
	}

	private JObject MemberEntry(GuildState guild, int userID)
	{
		User user = m_Users[userID];
		GuildMemberState member = guild.members[userID];
		long now = Now();
		string phase;
		JObject tournament = PvpTournament(out phase);
		return new JObject
		{
			["userID"] = userID,
			["username"] = user.username,
			["guildID"] = guild.id,
			["rank"] = member.rank,
			["level"] = user.level,
			["exp"] = user.exp,
			["elapsedTimeSinceJoined"] = now - member.joined,
			["timeSinceActive"] = Math.Max(1, now - user.lastActive), // a member's row shows no time for 0 s
			["joinedTimestamp"] = member.joined,
			["avatarClassID"] = user.avatarClassID,
			["guildPointsDonated"] = member.points,
			["lifetimePointsDonated"] = member.points,
			["trophies"] = user.pvpTrophies,
			["eventScore"] = tournament == null ? 0 : PvpTournamentOf(user, (string)tournament["id"]).trophies,
		};
	}

	// The day's bonus hero: one of the shown heroes' tokens, by the day and the guild.
	private int DonationBonusItem(GuildState guild)
	{
		List<int> tokens = m_Data.Table("GSCharacter").OfType<JObject>()
			.Where(c => (bool?)c["visible"] == true && ((int?)c["tokenItemID"] ?? 0) > 0)
			.Select(c => (int)c["tokenItemID"]).OrderBy(id => id).ToList();
		return tokens.Count == 0 ? -1 : tokens[(int)((Now() / 86400 + guild.id) % tokens.Count)];
	}

	private JObject DonationBonus(GuildState guild)
	{
		return new JObject { ["itemID"] = DonationBonusItem(guild), ["timeRemaining"] = 86400 - Now() % 86400 };
	}

	private int MaxMembers()
	{
		return m_Data.PropertyInt("guild max members");
	}

	private static JObject NotInAGuild()
	{
		return Error(NOT_IN_A_GUILD, "not in a guild");
	}

	private static JObject RankTooLow()
	{
		return Error(GUILD_RANK_TOO_LOW, "the member's rank may not do that");
	}

	// ---- titan levels and chests (GSGuildTitanLevels) ----

	private IEnumerable<JObject> TitanLevels()
	{
		return m_Data.Table("GSGuildTitanLevels").OfType<JObject>().Where(l => (int)l["level"] >= 1).OrderBy(l => (int)l["level"]);
	}

	// The highest level whose exp the titan has.
	private int TitanLevel(int exp)
	{
		int level = 1;
		foreach (JObject row in TitanLevels())
		{
			if ((int)row["exp_required"] <= exp) level = (int)row["level"];
		}
		return level;
	}

	// The exp of the titan's next chest: a points_per_chest step of its level, or the next level.
	private int NextChestExp(int exp)
	{
		List<JObject> levels = TitanLevels().ToList();
		int level = TitanLevel(exp);
		JObject row = levels.First(l => (int)l["level"] == level);
		int start = (int)row["exp_required"], step = Math.Max(1, (int)row["points_per_chest"]);
		int next = start + ((exp - start) / step + 1) * step;
		JObject above = levels.FirstOrDefault(l => (int)l["level"] == level + 1);
		return above != null ? Math.Min(next, (int)above["exp_required"]) : next;
	}

	// ---- rewards ----

	// What a chest or gift gave, for the answer.
	private class Rewards
	{
		public readonly JArray items = new JArray();
		public readonly JArray currencies = new JArray();

		public void Write(User user, JObject answer)
		{
			answer["itemsAdded"] = items;
			answer["curAdded"] = currencies;
			answer["cur"] = JObject.FromObject(user.currency);
		}
	}

	// Gives an item as the game's data makes it: a craft rolls one of its GSCraftingItem rows (by
	// weight), a pack gives its GSItemAttributes contents, a currency item its amount, a guild gift
	// item that GSGuildGifts gift to every member of the guild; any other item is added.
	private void Grant(User user, GuildState guild, int itemID, int quantity, Rewards rewards)
	{
		JObject item = m_Data.Item(itemID);
		if (item == null || quantity <= 0) return;
		switch ((int)item["category"])
		{
			case CATEGORY_CRAFT:
				List<JObject> crafts = m_Data.Table("GSCraftingItem").OfType<JObject>().Where(r => (int)r["craftingID"] == (int)item["val0"]).ToList();
				int total = crafts.Sum(r => (int)r["weight"]);
				for (int i = 0; i < quantity && crafts.Count > 0; i++)
				{
					int roll = m_Random.Next(Math.Max(1, total));
					JObject pick = crafts.First(r => (roll -= (int)r["weight"]) < 0 || r == crafts.Last());
					Grant(user, guild, (int)pick["itemID"], m_Random.Next((int)pick["min"], (int)pick["max"] + 1), rewards);
				}
				break;
			case CATEGORY_PACK:
				foreach (JObject content in Attributes(itemID))
				{
					Grant(user, guild, (int)content["val1"], quantity * m_Random.Next((int)content["val2"], (int)content["val3"] + 1), rewards);
				}
				break;
			case CATEGORY_GIVE_CURRENCY:
				foreach (JObject currency in Attributes(itemID))
				{
					int type = (int)currency["val1"];
					long amount = (long)currency["val2"] * quantity;
					user.currency[type] = (user.currency.TryGetValue(type, out long held) ? held : 0) + amount;
					rewards.currencies.Add(new JObject { ["amount"] = amount, ["currencyType"] = type });
				}
				break;
			case CATEGORY_GUILD_GIFT:
				if (guild == null) break;
				foreach (int memberID in guild.members.Keys)
				{
					for (int i = 0; i < quantity; i++)
					{
						m_Users[memberID].guildGifts.Add(new JObject { ["guildGiftId"] = m_NextGiftID++, ["giftId"] = (string)item["name_id"], ["giverName"] = user.username });
					}
				}
				break;
			default:
				user.items[itemID] = (user.items.TryGetValue(itemID, out int n) ? n : 0) + quantity;
				rewards.items.Add(new JObject { ["itemID"] = itemID, ["quantity"] = quantity });
				break;
		}
	}

	private IEnumerable<JObject> Attributes(int itemID)
	{
		return m_Data.Table("GSItemAttributes").OfType<JObject>().Where(r => (int)r["itemID"] == itemID);
	}
}
