using System.Collections.Generic;
using ServerObjects;

/// <summary>
/// What the next battle is made of, set before the battle scene loads (BattleStart, the Battle
/// Tester, the tutorial) and read by the battle: the teams by wave, the map, the kind of battle and
/// the opponent's data. Reset clears it back to an empty story battle.
/// </summary>
public static partial class BattleInitData
{
	private static int battleID;

	public static List<Character> heroes = new List<Character>();

	/// <summary>
	/// The enemy teams, one array a wave, in wave order.
	/// </summary>
	public static List<Character[]> enemies = new List<Character[]>();

	public static DB.MapDB.MapItem map;
	public static int mapID;
	public static int zoneID;
	public static string areaName = string.Empty;
	public static string levelName = string.Empty;
	public static int difficulty;
	public static GameMode gameMode = GameMode.None;

	public static bool isDraftDungeon;
	public static bool isRaidEvent;
	public static bool isTournament;
	public static bool isBattleTest;
	public static bool fullAIOverride;
	public static bool battleCanceled;
	public static bool battleHasBeenBeatenBefore;
	public static bool lastBattleWon;
	public static bool returnToVillageHome;
	public static int friendshipCombosDone;

	// PvP: the opponent, the ones offered before the match and the standings shown after it.
	public static int pvpID;
	public static bool pvpFaked;
	public static pvpOppData pvpOpponentData;
	public static List<pvpOppData> potentialOpponentsData;
	public static int playerTrophies;
	public static int playerBrawlRank;
	public static int opponentBrawlRank;

	// The guild titans whose passive bonus each side carries; null when a side has none.
	public static GuildInfo playerGuildTitanInfo;
	public static pvpGuildTitanInfo opponentGuildTitanInfo;

	/// <summary>
	/// Event stories by wave (their start and end story IDs), and whether a wave opens with the
	/// event banner.
	/// </summary>
	public static Dictionary<int, InvasionStoryPoint> eventStories = new Dictionary<int, InvasionStoryPoint>();
	public static List<bool> waveHasEventBanner = new List<bool>();

	/// <summary>
	/// The rage boost bought for a raid battle; its skill is applied to the heroes as a passive.
	/// </summary>
	public static GSRaidEventBoostTier rageBoostTier;

	/// <summary>
	/// The boss of the battle, when it has one.
	/// </summary>
	public static Character boss;

	public static bool isPvP
	{
		get { return pvpID > 0; }
	}

	public static int GetBattleID()
	{
		return battleID;
	}

	public static void SetBattleID(int id)
	{
		battleID = id;
	}

	static partial void ResetEvent();

	public static void Reset()
	{
		battleID = 0;
		heroes = new List<Character>();
		enemies = new List<Character[]>();
		map = null;
		mapID = 0;
		zoneID = 0;
		areaName = string.Empty;
		levelName = string.Empty;
		difficulty = 0;
		gameMode = GameMode.None;
		isDraftDungeon = false;
		isRaidEvent = false;
		isTournament = false;
		isBattleTest = false;
		fullAIOverride = false;
		battleCanceled = false;
		battleHasBeenBeatenBefore = false;
		lastBattleWon = false;
		returnToVillageHome = false;
		friendshipCombosDone = 0;
		pvpID = 0;
		pvpFaked = false;
		pvpOpponentData = null;
		potentialOpponentsData = null;
		playerTrophies = 0;
		playerBrawlRank = 0;
		opponentBrawlRank = 0;
		playerGuildTitanInfo = null;
		opponentGuildTitanInfo = null;
		eventStories = new Dictionary<int, InvasionStoryPoint>();
		waveHasEventBanner = new List<bool>();
		boss = null;
		rageBoostTier = null;
		ResetEvent();
	}
}
