using System;
using System.Collections.Generic;
using System.Linq;
using DB;
using ServerObjects;
using UnityEngine;

/// <summary>
/// Starts a battle: fills BattleInitData with the teams, the map and the kind of battle, then takes the
/// player into the battle scene (PreBattleClearManager.EnterBattle). The battle gets copies of the units
/// (Character.CreateCleanDuplicate) of the heroes: what it does to them (damage, effects) never reaches
/// the player's own units, whose rewards come from the server. A battle of the battle tables (BattleDB) is first
/// registered with the server (BattleStartAuthentication), which spends its stamina; it starts only
/// once the server has agreed.
/// </summary>
public static class BattleStart
{
	/// <summary>
	/// Holds the battle the server was told of until the battle is over or fled.
	/// </summary>
	public static readonly string AUTHENTICATION_SAVED_KEY = "BattleStartAuthenticationSaved";

	/// <summary>
	/// The map of arena and tournament battles, which the opponent's data does not name.
	/// </summary>
	private static readonly int PVP_MAP_ID = 1;

	/// <summary>
	/// A battle of the battle tables (a story battle, a challenge or raid event's battle) with the
	/// given heroes; its enemies, wave by wave, and its map come from the tables.
	/// </summary>
	public static void StartBattle(int battleID, List<Character> heroes, GameMode gameMode, string eventID)
	{
		BattleDB.BattleDBItem battle;
		if (!BattleDB.GetAllBattles().TryGetValue(battleID, out battle))
		{
			Debug.LogError("BattleStart.StartBattle: no battle " + battleID);
			return;
		}

		List<Character[]> enemies = GSBattleEnemy.GetBattleEnemies(battleID).Values.Select(wave => wave.ToArray()).ToList();
		Prepare(heroes, enemies, gameMode, battle.mapID);
		BattleInitData.SetBattleID(battleID);
		BattleInitData.zoneID = battle.zoneID;
		BattleInitData.difficulty = battle.difficulty;
		BattleInitData.levelName = battle.localizedDisplayName ?? string.Empty;
		BattleDB.BattleZone zone;
		if (BattleDB.GetAllBattleZones().TryGetValue(battle.zoneID, out zone))
		{
			BattleInitData.areaName = zone.localizedName;
		}
		BattleInitData.battleHasBeenBeatenBefore = BattleDB.BattleIsBeaten(battleID);
		BattleInitData.isRaidEvent = gameMode == GameMode.RaidEvent;
		BattleInitData.eventID = eventID;
		BattleInitData.raidEvent = BattleInitData.isRaidEvent ? GSSchedule.GetSchedulableByItem<RaidEvent>(eventID) : null;
		// An event's battle opens with the event's story, unless its hide key says it was seen (in the event's menu).
		ISchedulable scheduled = eventID == null ? null : GSSchedule.GetSchedulableByItem<ISchedulable>(eventID);
		if (scheduled != null && scheduled.schedule.StoryId != -1)
		{
			BattleInitData.eventStories[0] = new InvasionStoryPoint { startId = scheduled.schedule.StoryId, endId = -1 };
		}

		BattleStartAuthentication(battleID, BattleInitData.heroes.Select(hero => hero.unitID).ToList(), () => Singleton<PreBattleClearManager>.Instance.EnterBattle());
	}

	/// <summary>
	/// An arena battle against the opponent's team, in one wave, his guild's titan giving it its bonus;
	/// the server started the match (pvpID).
	/// </summary>
	public static void StartMultBattle(List<Character> heroes, List<Character> enemies, Dictionary<int, int> stealTokenCounts, int pvpID, pvpOppData opponent, bool faked = false)
	{
		Prepare(heroes, new List<Character[]> { enemies.Where(enemy => enemy != null).ToArray() }, GameMode.Arena, PVP_MAP_ID);
		BattleInitData.pvpID = pvpID;
		BattleInitData.pvpFaked = faked;
		BattleInitData.pvpOpponentData = opponent;
		BattleInitData.opponentGuildTitanInfo = opponent != null ? opponent.guildCurrentTitanInfo : null;
		BattleInitData.areaName = I2.Loc.ScriptLocalization.TXT_UI_Village_Arena.ToUpper();
		BattleInitData.levelName = opponent != null ? opponent.username : string.Empty;
		Singleton<PreBattleClearManager>.Instance.EnterBattle();
	}

	/// <summary>
	/// A tournament battle against the opponent's team, in one wave, on the tournament's map; a PvP
	/// battle as the arena's is (the server started the match, pvpID).
	/// </summary>
	public static void StartTournamentBattle(List<Character> heroes, List<Character> enemies, Dictionary<int, int> stealTokenCounts, int pvpID, pvpOppData opponent, int mapID)
	{
		Prepare(heroes, new List<Character[]> { enemies.Where(enemy => enemy != null).ToArray() }, GameMode.Tournament, mapID);
		BattleInitData.isTournament = true;
		BattleInitData.pvpID = pvpID;
		BattleInitData.pvpOpponentData = opponent;
		// The tournament's trophies and rank before the match, for the end screen's change.
		TournamentEventData state = TournamentEvent.currentState;
		BattleInitData.playerTrophies = state != null ? state.personalTrophies : 0;
		BattleInitData.playerBrawlRank = state != null ? state.personalRank : 0;
		BattleInitData.levelName = opponent != null ? opponent.username : string.Empty;
		Singleton<PreBattleClearManager>.Instance.EnterBattle();
	}

	/// <summary>
	/// A draft dungeon floor's battle: its enemy groups (wave -> units), on the floor's map. With no
	/// heroes the battle drafts its team.
	/// </summary>
	public static void StartDraftDungeonBattle(List<Character> heroes, Dictionary<int, List<Character>> enemyGroups, int mapID)
	{
		List<Character[]> enemies = enemyGroups.OrderBy(group => group.Key).Select(group => group.Value.Where(enemy => enemy != null).ToArray()).ToList();
		Prepare(heroes, enemies, GameMode.DraftDungeon, mapID);
		BattleInitData.isDraftDungeon = true;
		Singleton<PreBattleClearManager>.Instance.EnterBattle();
	}

	/// <summary>
	/// Tells the server that the player enters battle battleID with these units. Once it agrees (it
	/// spends the battle's stamina), onAuthenticated runs; a refusal leaves the player where they are.
	/// </summary>
	public static void BattleStartAuthentication(int battleID, List<int> unitIDs, Action onAuthenticated)
	{
		PlayerPrefs.SetInt(AUTHENTICATION_SAVED_KEY, battleID);
		ServerManager.Instance.SendMSG_battleStart(battleID, unitIDs, response =>
		{
			if (response == null || !response.success)
			{
				PlayerPrefs.DeleteKey(AUTHENTICATION_SAVED_KEY);
				Debug.LogError("BattleStart.BattleStartAuthentication: battle " + battleID + " refused: " + (response == null ? "no answer" : response.error));
				return;
			}
			if (response.stamina >= 0f)
			{
				Singleton<StaminaManager>.Instance.SetStamina(response.stamina, response.staminaTimestamp);
			}
			if (onAuthenticated != null)
			{
				onAuthenticated();
			}
		});
	}

	/// <summary>
	/// What every battle sets: the teams (copies), the map, the mode, the titan of the player's guild
	/// (its bonus to his heroes); the flags of the other kinds of battle are cleared, and the player's
	/// level before the battle is kept.
	/// </summary>
	private static void Prepare(List<Character> heroes, List<Character[]> enemies, GameMode gameMode, int mapID)
	{
		BattleInitData.SetBattleID(0);
		BattleInitData.heroes = Copies(heroes);
		BattleInitData.enemies = enemies;
		BattleInitData.gameMode = gameMode;
		BattleInitData.mapID = mapID;
		BattleInitData.map = MapDB.getMap(mapID);
		BattleInitData.zoneID = 0;
		BattleInitData.difficulty = 0;
		BattleInitData.levelName = string.Empty;
		BattleInitData.isDraftDungeon = false;
		BattleInitData.isRaidEvent = false;
		BattleInitData.isTournament = false;
		BattleInitData.isBattleTest = false;
		BattleInitData.fullAIOverride = false;
		BattleInitData.battleCanceled = false;
		BattleInitData.battleHasBeenBeatenBefore = false;
		BattleInitData.returnToVillageHome = false;
		BattleInitData.friendshipCombosDone = 0;
		BattleInitData.pvpID = 0;
		BattleInitData.pvpFaked = false;
		BattleInitData.pvpOpponentData = null;
		BattleInitData.playerGuildTitanInfo = BlitzHelper.currentUser.guild != null ? BlitzHelper.currentUser.guild.guildInfo : null;
		BattleInitData.opponentGuildTitanInfo = null;
		BattleInitData.eventStories = new Dictionary<int, InvasionStoryPoint>();
		BattleInitData.waveHasEventBanner = new List<bool>();
		BattleInitData.boss = enemies.SelectMany(wave => wave).FirstOrDefault(enemy => enemy != null && enemy.bossType == BattleInitChar.BossType.Boss);
		BattleInitData.eventID = null;
		BattleOverData.Clear();

		// The player's level as it was, for the reward screen to count up from.
		PlayerPrefs.SetInt(AccountLevelDB.S_PlayerLevelTextBeforeBattle, BlitzHelper.currentUser.GetLevel());
		PlayerPrefs.SetFloat(AccountLevelDB.S_PlayerPctToLevelBeforeBattle, AccountLevelDB.GetExpPctToNextLevel());
		PlayerPrefs.SetString(AccountLevelDB.S_PlayerTextToLevelBeforeBattle, AccountLevelDB.GetExpTextToNextLevel());
	}

	private static List<Character> Copies(IEnumerable<Character> units)
	{
		return units == null ? new List<Character>() : units.Where(unit => unit != null).Select(unit => unit.CreateCleanDuplicate()).ToList();
	}
}
