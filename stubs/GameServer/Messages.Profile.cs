// Part of the game server stand-in: the player profile's messages. getPlayerProfile answers any
// player's profile (ServerObjects.PlayerProfile reads found, stats, heroes, favouriteHeroes) from that
// user's state: his heroes, name, level and avatar, his guild (Messages.Guild.cs), his arena trophies
// and league (Messages.Pvp.cs), his highest trophies, his lifetime awards (a reward claimed by rank: the
// arena's season, the tournament's, an event leaderboard's; linkingID the season "season<n>", the
// tournament's or the leaderboard's id), online while he was active in the last ten minutes; changeAccountName and changeUserNameWithCost rename the user (names must match the
// GSProperties "name validation regex", as the client checks; the second costs "rename player cost
// crowns"); changeAvatar makes one of the user's hero classes the avatar.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

public partial class Messages
{
	private const long ONLINE_SECS = 600;

	private partial class User
	{
		public JArray lifetimeAwards = new JArray();
	}

	private JObject Msg_getPlayerProfile(User user, JObject data)
	{
		int playerID = (int)data["playerID"];
		// The arena's, the guilds' and the draft dungeon's computer-run players are made at their parts' first use.
		PvpWorld();
		_ = Guilds;
		DungeonComputerPlayers();
		JObject answer = Ok();
		User player;
		if (!m_Users.TryGetValue(playerID, out player))
		{
			answer["found"] = false;
			return answer;
		}
		answer["found"] = true;
		answer["favouriteHeroes"] = new JArray();
		JObject heroes = new JObject();
		foreach (JObject unit in player.units.Values)
		{
			JObject hero = (JObject)unit.DeepClone();
			hero["name"] = (string)m_Data.Character((int)unit["classID"])?["name"] ?? "";
			heroes[unit["unitID"].ToString()] = hero;
		}
		answer["heroes"] = heroes;
		// The strongest hero: the highest rank, then the most exp.
		JObject strongest = player.units.Values.OrderByDescending(u => (int)u["rank"]).ThenByDescending(u => (long)u["exp"]).FirstOrDefault();
		GuildState guild = GuildOf(player);
		answer["stats"] = new JObject
		{
			["name"] = player.username,
			["level"] = player.level,
			["avatarClassID"] = player.avatarClassID,
			["isOnline"] = player == user || Now() - player.lastActive < ONLINE_SECS,
			["guildId"] = guild == null ? 0 : guild.id,
			["guildName"] = guild == null ? "" : guild.name,
			["guildFlag"] = guild == null ? 0 : guild.flag,
			["guildTotalDonations"] = guild == null ? 0 : guild.members[player.id].points,
			["trophies"] = player.pvpTrophies,
			["highestTrophies"] = Math.Max(player.pvpHighestTrophies, player.pvpTrophies),
			["pvpTier"] = PvpTier(player.pvpTrophies),
			["strongestHeroUnitID"] = strongest == null ? 0 : (int)strongest["unitID"],
			["strongestHeroClassID"] = strongest == null ? 0 : (int)strongest["classID"],
			["strongestHeroName"] = strongest == null ? "" : (string)heroes[strongest["unitID"].ToString()]["name"],
			["strongestHeroExp"] = strongest == null ? 0 : (long)strongest["exp"],
			["lifetimeAwards"] = player.lifetimeAwards.DeepClone(),
		};
		return answer;
	}

	// A reward claimed by rank: the player's lifetime award.
	private void Award(User user, string linkingID, int rank)
	{
		user.lifetimeAwards.Add(new JObject { ["linkingID"] = linkingID, ["rank"] = rank, ["timestamp"] = Now() });
	}

	private JObject Msg_changeAccountName(User user, JObject data)
	{
		string name = (string)data["name"] ?? "";
		if (!IsValidName(name)) return Error(BAD_REQUEST, "invalid name: " + name);
		user.username = name;
		return Ok();
	}

	// Refused when the user has no hero of the class.
	private JObject Msg_changeAvatar(User user, JObject data)
	{
		int classID = (int)data["classID"];
		if (!user.units.Values.Any(u => (int)u["classID"] == classID)) return Error(UNKNOWN_ID, "no hero of class " + classID);
		user.avatarClassID = classID;
		return Ok();
	}

	// Costs GSProperties "rename player cost crowns" (the price the game shows); refused when the
	// user's crowns are short.
	private JObject Msg_changeUserNameWithCost(User user, JObject data)
	{
		string name = (string)data["name"] ?? "";
		if (!IsValidName(name)) return Error(BAD_REQUEST, "invalid name: " + name);
		int cost = m_Data.PropertyInt("rename player cost crowns");
		long crowns = user.currency.TryGetValue(CROWNS, out long c) ? c : 0;
		if (crowns < cost) return Error(NOT_ENOUGH_CURRENCY, "not enough crowns: " + cost + " needed, " + crowns + " held");
		user.currency[CROWNS] = crowns - cost;
		user.username = name;
		JObject answer = Ok();
		answer["cur"] = JObject.FromObject(user.currency);
		answer["curAdded"] = new JArray(new JObject { ["amount"] = -cost, ["currencyType"] = CROWNS });
		return answer;
	}

	// The client's rule (menu_AccountName.validate): the pattern matches somewhere in the name.
	private bool IsValidName(string name)
	{
		JObject row = m_Data.Row("GSProperties", "name validation regex");
		string pattern = row == null ? null : (string)row["value"];
		return !string.IsNullOrEmpty(name) && (pattern == null || Regex.IsMatch(name, pattern));
	}
}
