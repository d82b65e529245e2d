// Part of the game server stand-in: the users it keeps in memory and the messages it answers, each
// computed from the request, the user and the game's data (GameData). The wire form is the one
// src/ServerManager.cs describes. Answered: newUser, login, villageGetTime, addKey, addKeys,
// giveUserExp, addItem; any other message gets errorCode 1 ("unknown message"). A feature's messages go
// in a part of its own (Messages.<Feature>.cs) as private JObject Msg_<message name>(User user, JObject
// data), and what it adds to the login answer as private void Login_<feature>(User user, JObject answer);
// the profile's (getPlayerProfile, changeAccountName, changeAvatar, changeUserNameWithCost) are in
// Messages.Profile.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class Messages
{
	// errorCode values of a refused message.
	public const int UNKNOWN_MESSAGE = 1;
	public const int LOGIN_FAILED = 2;
	public const int NOT_ENOUGH_CURRENCY = 3;
	public const int UNKNOWN_ID = 4;
	public const int BAD_REQUEST = 5;

	// CurrencyManager's types.
	private const int CROWNS = 1;

	private partial class User
	{
		public int id;
		public string password;
		public string username = "";
		public long exp;
		public int level = 1;
		public long created;
		public int avatarClassID;
		public int nextUnitID = 1;
		public Dictionary<int, int> items = new Dictionary<int, int>();
		public Dictionary<int, long> currency = new Dictionary<int, long>();
		public Dictionary<int, int> keys = new Dictionary<int, int>();
		public Dictionary<int, JObject> units = new Dictionary<int, JObject>();
	}

	private readonly object m_Lock = new object();
	private readonly Dictionary<int, User> m_Users = new Dictionary<int, User>();
	private readonly Random m_Random = new Random(5);
	private readonly GameData m_Data;
	private int m_NextUserID = 1;

	// The players' file in the device folder (GAME_DATA_DIR) when one is named, so that they outlive the
	// run: the players (the computer-run ones too, with their trophies), the guilds and the calendars.
	// Null: in memory only.
	private readonly string m_UsersFile;

	private class Kept
	{
		public List<User> users;
		// Null while the guilds were never made (guilds.json's players are made with them).
		public List<GuildState> guilds;
		public int nextGuildID = 1;
		public int nextGiftID = 1;
		// The arena's calendar (Messages.Pvp.cs): its first week's start, the weeks closed, the ended seasons' boards.
		public long pvpEpoch = -1;
		public int pvpWeeksClosed;
		public Dictionary<int, List<JObject>> pvpSeasonBoards = new Dictionary<int, List<JObject>>();
		// The events' calendar (Messages.Events.cs): the first start's time, 0 in an older file; and both
		// clocks' offsets.
		public long eventsStart;
		public long eventClockOffset;
		public long pvpClockOffset;
	}

	public Messages(GameData data, string dataDir = null)
	{
		m_Data = data;
		if (string.IsNullOrEmpty(dataDir)) return;
		m_UsersFile = Path.Combine(dataDir, "server-users.json");
		if (!File.Exists(m_UsersFile)) return;
		Kept kept = JsonConvert.DeserializeObject<Kept>(File.ReadAllText(m_UsersFile));
		foreach (User user in kept.users)
		{
			m_Users[user.id] = user;
			m_NextUserID = Math.Max(m_NextUserID, user.id + 1);
		}
		m_Guilds = kept.guilds?.ToDictionary(g => g.id);
		m_NextGuildID = kept.nextGuildID;
		m_NextGiftID = kept.nextGiftID;
		m_PvpEpoch = kept.pvpEpoch;
		m_PvpWeeksClosed = kept.pvpWeeksClosed;
		foreach (KeyValuePair<int, List<JObject>> board in kept.pvpSeasonBoards) m_PvpSeasonBoards[board.Key] = board.Value;
		if (kept.eventsStart > 0) m_EventsStart = kept.eventsStart;
		EventClockOffset = kept.eventClockOffset;
		PvpClockOffset = kept.pvpClockOffset;
	}

	// Writes the players' file, after each message.
	public void Keep()
	{
		if (m_UsersFile == null) return;
		lock (m_Lock) File.WriteAllText(m_UsersFile, JsonConvert.SerializeObject(new Kept { users = m_Users.Values.ToList(), guilds = m_Guilds?.Values.ToList(), nextGuildID = m_NextGuildID, nextGiftID = m_NextGiftID, pvpEpoch = m_PvpEpoch, pvpWeeksClosed = m_PvpWeeksClosed, pvpSeasonBoards = m_PvpSeasonBoards, eventsStart = m_EventsStart, eventClockOffset = EventClockOffset, pvpClockOffset = PvpClockOffset }));
	}

	public JObject Handle(string body)
	{
		JObject request;
		try { request = JObject.Parse(body); }
		catch (Exception) { return Error(BAD_REQUEST, "the message is not JSON"); }
		string msg = (string)request["msg"];
		JObject data = request["data"] as JObject ?? new JObject();

		lock (m_Lock)
		{
			if (msg == "newUser") return LoginAnswer(NewUser());

			User user;
			if (!m_Users.TryGetValue((int?)request["userID"] ?? 0, out user) || user.password != (string)request["password"])
			{
				return Error(LOGIN_FAILED, "unknown user or wrong password");
			}
			try
			{
				switch (msg)
				{
					case "login": return LoginAnswer(user);
					case "villageGetTime": return Ok();
					case "addKey": return AddKeys(user, new[] { (int)data["keyID"] }, (bool?)data["unique"] ?? false);
					case "addKeys": return AddKeys(user, data["keyIDs"].ToObject<int[]>(), (bool?)data["unique"] ?? false);
					case "giveUserExp": return GiveExp(user, (long)data["exp"]);
					case "addItem": return AddItem(user, (int)data["itemID"], (int?)data["quantity"] ?? 1, (bool?)data["unique"] ?? false);
					default:
						// Each feature's messages stand in their own part of this class as Msg_<name>(user, data).
						MethodInfo handler = GetType().GetMethod("Msg_" + msg, BindingFlags.NonPublic | BindingFlags.Instance);
						if (handler == null) return Error(UNKNOWN_MESSAGE, "unknown message: " + msg);
						try { return (JObject)handler.Invoke(this, new object[] { user, data }); }
						catch (TargetInvocationException e) { throw e.InnerException; }
				}
			}
			catch (Exception e) when (e is NullReferenceException || e is ArgumentException || e is FormatException || e is InvalidCastException)
			{
				return Error(BAD_REQUEST, msg + ": missing or malformed data");
			}
		}
	}

	// A new user: the heroes, items, currency and keys of newuser.json that the game's data holds.
	private User NewUser()
	{
		User user = new User { id = m_NextUserID++, created = Now() };
		user.password = string.Concat(Enumerable.Range(0, 16).Select(_ => "0123456789abcdef"[m_Random.Next(16)]));
		user.username = "Player" + user.id;
		JObject start = m_Data.NewUser;
		foreach (JToken hero in (start["heroes"] as JArray) ?? new JArray())
		{
			if (m_Data.Character((int)hero) == null) continue;
			int unitID = user.nextUnitID++;
			user.units[unitID] = new JObject { ["unitID"] = unitID, ["classID"] = (int)hero, ["exp"] = 0, ["rank"] = 1, ["unitKeys"] = new JObject() };
			if (user.avatarClassID == 0) user.avatarClassID = (int)hero;
		}
		foreach (KeyValuePair<string, JToken> item in (start["items"] as JObject) ?? new JObject())
		{
			if (m_Data.Item(int.Parse(item.Key)) != null) user.items[int.Parse(item.Key)] = (int)item.Value;
		}
		foreach (KeyValuePair<string, JToken> cur in (start["currency"] as JObject) ?? new JObject())
		{
			user.currency[int.Parse(cur.Key)] = (long)cur.Value;
		}
		foreach (JToken key in (start["keys"] as JArray) ?? new JArray())
		{
			user.keys[(int)key] = 1;
		}
		user.level = m_Data.LevelForExp(user.exp);
		m_Users[user.id] = user;
		return user;
	}

	private JObject LoginAnswer(User user)
	{
		JObject answer = Ok();
		answer["userID"] = user.id;
		answer["password"] = user.password;
		answer["user"] = new JObject
		{
			["ID"] = user.id,
			["username"] = user.username,
			["exp"] = user.exp,
			["level"] = user.level,
			["creationTimestamp"] = user.created,
			["stats"] = new JObject { ["name"] = user.username, ["level"] = user.level, ["avatarClassID"] = user.avatarClassID },
			["items"] = JObject.FromObject(user.items),
			["currency"] = JObject.FromObject(user.currency),
			["keys"] = JObject.FromObject(user.keys),
			["units"] = new JObject(user.units.Select(u => new JProperty(u.Key.ToString(), u.Value.DeepClone()))),
		};
		AddGuildToLogin(user, (JObject)answer["user"]);
		// Each feature's part adds its session data to the answer as Login_<feature>(user, answer).
		foreach (MethodInfo part in GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).Where(m => m.Name.StartsWith("Login_")))
		{
			part.Invoke(this, new object[] { user, answer });
		}
		return answer;
	}

	// A unique key is added only when the user has none of it.
	private JObject AddKeys(User user, int[] keyIDs, bool unique)
	{
		JArray added = new JArray();
		foreach (int keyID in keyIDs)
		{
			if (unique && user.keys.ContainsKey(keyID)) continue;
			user.keys[keyID] = (user.keys.TryGetValue(keyID, out int n) ? n : 0) + 1;
			added.Add(new JObject { ["keyID"] = keyID, ["quantity"] = 1 });
		}
		JObject answer = Ok();
		answer["keysAdded"] = added;
		return answer;
	}

	private JObject GiveExp(User user, long exp)
	{
		user.exp += exp;
		user.level = m_Data.LevelForExp(user.exp);
		JObject answer = Ok();
		answer["userExpAdded"] = new JArray(exp);
		// The stamina held, whose maximum (full) follows the level.
		Login_Battle(user, answer);
		return answer;
	}

	// The item must be one of GSItem; a unique item is added only when the user has none of it.
	private JObject AddItem(User user, int itemID, int quantity, bool unique)
	{
		if (m_Data.Item(itemID) == null) return Error(UNKNOWN_ID, "no item " + itemID);
		JArray added = new JArray();
		if (!(unique && user.items.ContainsKey(itemID)))
		{
			user.items[itemID] = (user.items.TryGetValue(itemID, out int n) ? n : 0) + quantity;
			added.Add(new JObject { ["itemID"] = itemID, ["quantity"] = quantity });
		}
		JObject answer = Ok();
		answer["itemsAdded"] = added;
		return answer;
	}

	private static JObject Ok()
	{
		return new JObject { ["success"] = true, ["currentTime"] = Now() };
	}

	private static JObject Error(int code, string text)
	{
		return new JObject { ["success"] = false, ["errorCode"] = code, ["error"] = text };
	}

	private static long Now()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}
}
