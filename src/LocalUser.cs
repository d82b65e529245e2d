using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The logged-in player as the server last described them (BlitzHelper.currentUser). The login
/// answer builds it (FromServer); after that the managers (CurrencyManager, ItemManager, KeyManager,
/// LevelManager, UnitManager, PetManager...) change it from the answers of later messages. The
/// fields are named as the server's "user" object names them. This part holds the plain values;
/// LocalUser.Objects.cs holds what needs the game's other classes (quests, item data, heroes, pets,
/// guild, event progress).
/// </summary>
public partial class LocalUser
{
	/// <summary>
	/// The currency kinds as CurrencyManager numbers them (HARD_CURRENCY_TYPE 1, SOFT_CURRENCY_TYPE
	/// 2); the singular and upper-case names are the same values under the other names the game uses.
	/// </summary>
	public enum CurrencyEnum
	{
		none = 0,
		NONE = 0,
		crowns = 1,
		crown = 1,
		coins = 2,
		coin = 2,
	}

	/// <summary>
	/// What UserHasResources checks: the two currencies by their CurrencyManager type (gold are the
	/// crowns), and PvE stamina.
	/// </summary>
	public enum UserResoureType
	{
		gold = 1,
		coins = 2,
		staminaPVE = 3,
	}

	public int ID;
	public long exp;
	public double creationTimestamp;
	public int guildId;
	public int pvpTrophies;
	public int pvpDailyKills;

	/// <summary>
	/// Seconds between two polls of the guild chat.
	/// </summary>
	public float guildChatUpdateTime = 10f;

	public Dictionary<int, int> items = new Dictionary<int, int>();
	public Dictionary<int, long> currency = new Dictionary<int, long>();
	public Dictionary<int, int> keys = new Dictionary<int, int>();

	/// <summary>
	/// Friendship exp between hero classes: classID -> classID -> exp.
	/// </summary>
	public Dictionary<int, Dictionary<int, int>> classFriendships = new Dictionary<int, Dictionary<int, int>>();

	[JsonProperty("username")]
	private string m_Username = string.Empty;

	[JsonProperty("level")]
	private int m_Level = 1;

	[JsonProperty("abTutorialGroup")]
	private string m_ABTutorialGroup = string.Empty;

	/// <summary>
	/// The user of a login answer's "user" object. The plain values are read by name; the parts
	/// that LocalUser.Objects.cs holds are read there (ReadServerObjects).
	/// </summary>
	public static LocalUser FromServer(JObject user)
	{
		LocalUser localUser = new LocalUser();
		JsonConvert.PopulateObject(user.ToString(), localUser, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
		localUser.ReadServerObjects(user);
		return localUser;
	}

	partial void ReadServerObjects(JObject user);

	public string GetUsername()
	{
		return m_Username;
	}

	public void SetUsername(string username)
	{
		m_Username = username;
	}

	public int GetLevel()
	{
		return m_Level;
	}

	public void SetLevel(int level)
	{
		m_Level = level;
	}

	/// <summary>
	/// The suffix of the tutorial file this user's test group plays ("" for the plain one).
	/// </summary>
	public string GetABTutorialGroup()
	{
		return m_ABTutorialGroup;
	}

	public bool HasKey(int keyID)
	{
		return keys != null && keys.ContainsKey(keyID);
	}

	/// <summary>
	/// True when the user holds at least the given quantity of every item.
	/// </summary>
	public bool HasItems(Dictionary<int, int> required)
	{
		foreach (KeyValuePair<int, int> item in required)
		{
			int held;
			if (items == null || !items.TryGetValue(item.Key, out held) || held < item.Value)
			{
				return false;
			}
		}
		return true;
	}
}
