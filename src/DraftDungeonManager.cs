using System;
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;

/// <summary>
/// The weekly draft dungeon as the server describes it (ServerObjects.DungeonInfo): the week's floors,
/// the run's place (floor and battle index), the heroes the run has used (drafted, discarded, fallen,
/// with their health and skill cooldowns), the week's rankings and last week's result. A run goes
/// floor by floor, MAX_BATTLES_PER_FLOOR battles a floor; a floor's battles are the waves of one
/// battle scene. Each hero serves the run once: drafted (one of two offered, the other discarded), he
/// fights until he falls; when no hero is left the run is stuck and starts over. A finished floor
/// gives its reward once. At the week's end the dungeon is locked until the next week, whose start
/// offers last week's reward.
/// The run's moves change the local state at once (the battle and the menus read it in the same
/// frame) and go to the server, whose answer, once no other move is on its way, becomes the state.
/// </summary>
public class DraftDungeonManager : Singleton<DraftDungeonManager>
{
	/// <summary>
	/// Battles a floor: the groups a floor has in GSDraftDungeonDifficulty and GSDraftDungeonEnemy.
	/// </summary>
	public const int MAX_BATTLES_PER_FLOOR = 2;

	/// <summary>
	/// The players who reached the same place (deepest floor and battle) this week, with their rank.
	/// </summary>
	public class RankList
	{
		public int m_Rank;
		public int m_Score;
		public int m_FloorIndex;
		public int m_BattleIndex;
		public List<DungeonPlayer> m_Players = new List<DungeonPlayer>();
	}

	private DungeonInfo m_Info;
	private float m_InfoTime;
	private Queue<Action> m_Queue = new Queue<Action>();
	private bool m_Requesting;
	private bool m_Resync;
	private bool m_InBattle;
	private bool m_WasLocked;
	private List<RankList> m_Ranks = new List<RankList>();
	private List<RankList> m_LastWeeksRanks = new List<RankList>();
	private Action m_DungeonChanged;
	private Action m_WeekStateChanged;

	// ---- the week ----

	/// <summary>
	/// No dungeon until the server has described it (Enable asks for it).
	/// </summary>
	public bool IsDisabled()
	{
		return m_Info == null;
	}

	public void Enable()
	{
		if (m_Info == null)
		{
			RequestInfo();
		}
	}

	/// <summary>
	/// Seconds until the week ends.
	/// </summary>
	public float GetTimer()
	{
		if (m_Info == null || m_Info.weekInfo == null)
		{
			return 0f;
		}
		return Mathf.Max(0f, m_Info.weekInfo.leftSecs - (Time.realtimeSinceStartup - m_InfoTime));
	}

	/// <summary>
	/// Seconds until the next week starts (the end of the lock).
	/// </summary>
	public float GetLockedTimer()
	{
		if (m_Info == null || m_Info.weekInfo == null)
		{
			return 0f;
		}
		return Mathf.Max(0f, m_Info.weekInfo.leftSecs + m_Info.weekInfo.lockWeekSecs - (Time.realtimeSinceStartup - m_InfoTime));
	}

	/// <summary>
	/// The week has ended and the next has not begun: nothing is played or recorded.
	/// </summary>
	public bool IsLocked()
	{
		return m_Info != null && GetTimer() <= 0f;
	}

	/// <summary>
	/// Ends the week in secs seconds (a test button's).
	/// </summary>
	public void SetEndTime(int secs)
	{
		Send((manager, done) => manager.SendMSG_dungeonSetEndTime(secs, done), null);
	}

	public void AddWeekStateChangedAction(Action action)
	{
		m_WeekStateChanged -= action;
		m_WeekStateChanged += action;
	}

	public void RemoveWeekStateChangedAction(Action action)
	{
		m_WeekStateChanged -= action;
	}

	public void AddDungeonChangedAction(Action action)
	{
		m_DungeonChanged -= action;
		m_DungeonChanged += action;
	}

	public void RemoveDungeonChangedAction(Action action)
	{
		m_DungeonChanged -= action;
	}

	/// <summary>
	/// Asks for the rankings; they come with the dungeon-changed actions.
	/// </summary>
	public void UpdateRankings()
	{
		RequestInfo();
	}

	// ---- the run's place and score ----

	public int GetFloorIndex()
	{
		return m_Info == null ? 0 : m_Info.floorIndex;
	}

	public int GetBattleIndex()
	{
		return m_Info == null ? 0 : m_Info.battleIndex;
	}

	/// <summary>
	/// Battles won in the run: 2 floors and 1 battle make 2 * MAX_BATTLES_PER_FLOOR + 1.
	/// </summary>
	public int GetCurrentScore()
	{
		return m_Info == null ? 0 : Score(m_Info.floorIndex, m_Info.battleIndex);
	}

	/// <summary>
	/// The week's best run.
	/// </summary>
	public int GetHighScore()
	{
		return m_Info == null ? 0 : Score(m_Info.deepestFloorIndex, m_Info.deepestBattleIndex);
	}

	public int GetCurrentRank()
	{
		return m_Info == null ? 0 : m_Info.rank;
	}

	public int GetPvPTier()
	{
		return m_Info == null ? 0 : m_Info.tier;
	}

	public List<RankList> GetRanks()
	{
		return m_Ranks;
	}

	/// <summary>
	/// The week's floors in order.
	/// </summary>
	public List<GSDraftDungeonFloor> GetFloors()
	{
		List<GSDraftDungeonFloor> floors = new List<GSDraftDungeonFloor>();
		if (m_Info == null || m_Info.floors == null)
		{
			return floors;
		}
		foreach (DungeonFloor floor in m_Info.floors.OrderBy(f => int.Parse(f.foorIndex)))
		{
			GSDraftDungeonFloor data = GSStaticData<GSDraftDungeonFloor>.ByID(floor.floorID);
			if (data == null)
			{
				Debug.LogError("DraftDungeonManager.GetFloors: no floor \"" + floor.floorID + "\".");
				continue;
			}
			floors.Add(data);
		}
		return floors;
	}

	/// <summary>
	/// The floor of that index, null past the last.
	/// </summary>
	public GSDraftDungeonFloor GetFloor(int floorIndex)
	{
		List<GSDraftDungeonFloor> floors = GetFloors();
		return floorIndex >= 0 && floorIndex < floors.Count ? floors[floorIndex] : null;
	}

	/// <summary>
	/// The floor the run is on; the last one once every floor is done (the battle that finished it
	/// still shows its name).
	/// </summary>
	public GSDraftDungeonFloor GetCurrentFloor()
	{
		List<GSDraftDungeonFloor> floors = GetFloors();
		return floors.Count == 0 ? null : floors[Mathf.Min(GetFloorIndex(), floors.Count - 1)];
	}

	/// <summary>
	/// Every floor of the week is done.
	/// </summary>
	public bool IsDungeonComplete()
	{
		return m_Info != null && GetFloorIndex() >= GetFloors().Count;
	}

	// ---- floor rewards ----

	/// <summary>
	/// The floor just finished has a reward to claim.
	/// </summary>
	public bool IsRewardAvailable()
	{
		return m_Info != null && m_Info.rewardAvailable;
	}

	/// <summary>
	/// The index of the floor whose reward waits (the one before the current), or -1.
	/// </summary>
	public int GetFloorRewardsIndex()
	{
		return IsRewardAvailable() ? GetFloorIndex() - 1 : -1;
	}

	public GSDraftDungeonFloor GetRewardsFloor()
	{
		return GetFloor(GetFloorRewardsIndex());
	}

	/// <summary>
	/// Claims the waiting floor reward; callback gets the server's answer (what was added). Returns the
	/// reward claimed, or null when there is none to claim (nothing is sent): a reward is claimed once.
	/// </summary>
	public GSDraftDungeonReward ClaimFloorReward(Action<ServerObj_Response> callback)
	{
		if (!IsRewardAvailable())
		{
			return null;
		}
		GSDraftDungeonReward reward = GetFloorReward(GetFloorRewardsIndex());
		if (reward == null)
		{
			Debug.LogError("DraftDungeonManager.ClaimFloorReward: no reward for pvp tier " + GetPvPTier() + ", floor " + GetFloorIndex());
			return null;
		}
		m_Info.rewardAvailable = false;
		Send((manager, done) => manager.SendMSG_dungeonClaimFloorReward(done), callback);
		return reward;
	}

	/// <summary>
	/// What a floor's reward may hold: its coins, its items, and each hero token with its chance.
	/// </summary>
	public List<DB.CraftingDB.QuantityChanceItem> GetFloorItems(int floorIndex)
	{
		List<DB.CraftingDB.QuantityChanceItem> items = new List<DB.CraftingDB.QuantityChanceItem>();
		GSDraftDungeonReward reward = GetFloorReward(floorIndex);
		if (reward == null)
		{
			return items;
		}
		if (reward.coins > 0)
		{
			items.Add(new DB.CraftingDB.QuantityChanceItem(GSItem.GetCurrency(LocalUser.CurrencyEnum.coins, reward.coins), 1f, reward.coins, reward.coins, LocalUser.CurrencyEnum.coins));
		}
		GSDraftDungeonFloor floor = GetFloor(floorIndex);
		foreach (int itemID in new[] { reward.itemID, floor != null && floor.rewardType == DraftDungeonRewardType.Items ? floor.rewardItemID : 0 })
		{
			if (itemID > 0 && DB.ItemDB.ItemExists(itemID))
			{
				items.Add(new DB.CraftingDB.QuantityChanceItem(DB.ItemDB.GetItem(itemID), 1f, 1, 1));
			}
		}
		if (reward.tokenChances == null)
		{
			reward.PostEditorFill();
		}
		foreach (IGrouping<GSDraftDungeonToken.Rarity, GSDraftDungeonToken> rarity in GSStaticData<GSDraftDungeonToken>.data.Values.Where(t => t.rewardType == reward.rewardType).GroupBy(t => t.rarity))
		{
			float weights = rarity.Sum(t => t.weight);
			float chance = (int)rarity.Key < reward.tokenChances.Length ? reward.tokenChances[(int)rarity.Key] : 0f;
			foreach (GSDraftDungeonToken token in rarity)
			{
				GSCharacter hero = GSStaticData<GSCharacter>.ByID(token.characterID);
				if (hero != null && chance > 0f && weights > 0f && DB.ItemDB.ItemExists(hero.tokenItemID))
				{
					items.Add(new DB.CraftingDB.QuantityChanceItem(DB.ItemDB.GetItem(hero.tokenItemID), chance * token.weight / weights, 1, 1));
				}
			}
		}
		return items;
	}

	private GSDraftDungeonReward GetFloorReward(int floorIndex)
	{
		int tier = GetPvPTier();
		return GSStaticData<GSDraftDungeonReward>.data.Values.FirstOrDefault(r => r.pvpTier == tier && r.floorNumber == floorIndex + 1);
	}

	// ---- the week's reward ----

	/// <summary>
	/// The weekly reward the current rank would earn.
	/// </summary>
	public GSDraftDungeonWeeklyReward GetCurrentWeeklyRewards()
	{
		return WeeklyReward(GetPvPTier(), GetCurrentRank());
	}

	public bool IsLastWeeksRewardAvailable()
	{
		return m_Info != null && m_Info.lastWeekUserInfo != null && m_Info.lastWeekUserInfo.weeklyRewardAvailable;
	}

	public int GetLastWeeksScore()
	{
		DungeonLastWeek lastWeek = m_Info == null ? null : m_Info.lastWeekUserInfo;
		return lastWeek == null ? 0 : Score(lastWeek.deepestFloorIndex, lastWeek.deepestBattleIndex);
	}

	public int GetLastWeeksPvPTier()
	{
		DungeonLastWeek lastWeek = m_Info == null ? null : m_Info.lastWeekUserInfo;
		return lastWeek == null ? GetPvPTier() : lastWeek.tier;
	}

	/// <summary>
	/// The player's rank of last week, 0 when he was not ranked.
	/// </summary>
	public int GetLastWeeksRank()
	{
		if (m_Info == null || m_Info.lastWeekPlayers == null || BlitzHelper.currentUser == null)
		{
			return 0;
		}
		DungeonPlayer player = m_Info.lastWeekPlayers.FirstOrDefault(p => p.userID == BlitzHelper.currentUser.ID);
		return player == null ? 0 : player.rank;
	}

	public List<RankList> GetLastWeeksRanks()
	{
		return m_LastWeeksRanks;
	}

	/// <summary>
	/// Claims last week's reward; callback gets the server's answer. Returns the reward claimed, or
	/// null when there is none to claim (nothing is sent).
	/// </summary>
	public GSDraftDungeonWeeklyReward ClaimWeeklyReward(Action<ServerObj_Response> callback)
	{
		if (!IsLastWeeksRewardAvailable())
		{
			return null;
		}
		GSDraftDungeonWeeklyReward reward = WeeklyReward(GetLastWeeksPvPTier(), GetLastWeeksRank());
		if (reward == null)
		{
			return null;
		}
		m_Info.lastWeekUserInfo.weeklyRewardAvailable = false;
		Send((manager, done) => manager.SendMSG_dungeonClaimWeeklyReward(done), callback);
		return reward;
	}

	/// <summary>
	/// A weekly reward row covers the ranks from the row before it: rank 1, 2..10, 11..100.
	/// </summary>
	private static GSDraftDungeonWeeklyReward WeeklyReward(int tier, int rank)
	{
		if (rank <= 0)
		{
			return null;
		}
		return GSStaticData<GSDraftDungeonWeeklyReward>.data.Values.Where(r => r.pvpTier == tier && r.rank >= rank).OrderBy(r => r.rank).FirstOrDefault();
	}

	// ---- the heroes ----

	/// <summary>
	/// The heroes the run has used: drafted (alive or fallen) and discarded.
	/// </summary>
	public List<DungeonUnit> GetUsedCharacters()
	{
		return m_Info == null || m_Info.usingUnits == null ? new List<DungeonUnit>() : m_Info.usingUnits.ToList();
	}

	/// <summary>
	/// The run's record of that hero, or null when the run has not used him.
	/// </summary>
	public DungeonUnit GetCharacter(int unitID)
	{
		return m_Info == null || m_Info.usingUnits == null ? null : m_Info.usingUnits.FirstOrDefault(u => u.unitID == unitID);
	}

	/// <summary>
	/// The run has a team: a drafted hero still standing.
	/// </summary>
	public bool IsInitialDraftDone()
	{
		return GetUsedCharacters().Any(u => !u.died && !u.discarded);
	}

	/// <summary>
	/// The player's heroes that have neither fallen nor been discarded in the run.
	/// </summary>
	public int GetAvailableHeroCount()
	{
		if (BlitzHelper.currentUser == null)
		{
			return 0;
		}
		return Mathf.Max(0, BlitzHelper.currentUser.units.Count - GetUsedCharacters().Count(u => u.died || u.discarded));
	}

	/// <summary>
	/// No hero is left to fight: the run can only start over.
	/// </summary>
	public bool IsStuck()
	{
		return m_Info != null && GetAvailableHeroCount() == 0;
	}

	/// <summary>
	/// The heroes the run may still draft, in the order they are offered (two at a time), as copies
	/// for the battle (Character.CreateCleanDuplicate): the player's heroes the run has not used, less
	/// (during a battle) those fighting. The order is drawn from the run's place, so the same place
	/// offers the same heroes.
	/// </summary>
	public List<Character> GenerateAvailableDraftList(bool initial)
	{
		List<Character> list = new List<Character>();
		if (BlitzHelper.currentUser == null)
		{
			return list;
		}
		HashSet<int> used = new HashSet<int>(GetUsedCharacters().Select(u => u.unitID));
		if (!initial && BattleManager.Instance() != null && BattleManager.Instance().characterManager != null)
		{
			used.UnionWith(BattleManager.Instance().characterManager.heroes.Values.Select(h => h.character.unitID));
		}
		list.AddRange(BlitzHelper.currentUser.units.Values.Where(c => !used.Contains(c.unitID)).OrderBy(c => c.unitID).Select(c => c.CreateCleanDuplicate()));

		System.Random random = new System.Random(m_Info == null ? 0 : m_Info.week * 1000 + GetCurrentScore() * 10 + used.Count);
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = random.Next(i + 1);
			Character swap = list[i];
			list[i] = list[j];
			list[j] = swap;
		}
		return list;
	}

	/// <summary>
	/// The hero joins the run's team.
	/// </summary>
	public void DraftCharacter(Character character)
	{
		if (m_Info == null || GetCharacter(character.unitID) != null)
		{
			Debug.LogError("DraftDungeonManager.DraftCharacter: unit " + character.unitID + " cannot be drafted.");
			return;
		}
		AddUnit(new DungeonUnit { unitID = character.unitID, hpPct = 1f, skills = new Dictionary<string, int>() });
		Send((manager, done) => manager.SendMSG_dungeonDraftUnit(character.unitID, done), null);
	}

	/// <summary>
	/// The hero offered beside the one drafted is out of the run.
	/// </summary>
	public void DiscardCharacter(Character character)
	{
		if (m_Info == null || GetCharacter(character.unitID) != null)
		{
			Debug.LogError("DraftDungeonManager.DiscardCharacter: unit " + character.unitID + " cannot be discarded.");
			return;
		}
		AddUnit(new DungeonUnit { unitID = character.unitID, hpPct = 1f, discarded = true, skills = new Dictionary<string, int>() });
		Send((manager, done) => manager.SendMSG_dungeonDiscardUnit(character.unitID, done), null);
	}

	// ---- the battle ----

	/// <summary>
	/// The battle of the run's place begins; refused while the dungeon is locked or the run cannot
	/// fight (a reward to claim, stuck, every floor done).
	/// </summary>
	public void StartBattle()
	{
		if (m_Info == null || IsLocked() || IsRewardAvailable() || IsStuck() || IsDungeonComplete())
		{
			Debug.LogError("DraftDungeonManager.StartBattle: the dungeon cannot start a battle now.");
			return;
		}
		m_InBattle = true;
		Send((manager, done) => manager.SendMSG_dungeonStartBattle(done), null);
	}

	/// <summary>
	/// The enemies of the floor's battles from the run's place on, by wave (0 = the next battle).
	/// </summary>
	public Dictionary<int, List<Character>> GetEnemyGroups()
	{
		Dictionary<int, List<Character>> groups = new Dictionary<int, List<Character>>();
		for (int battleIndex = GetBattleIndex(); battleIndex < MAX_BATTLES_PER_FLOOR; battleIndex++)
		{
			groups.Add(groups.Count, EnemyTeam(GetFloorIndex(), battleIndex));
		}
		return groups;
	}

	/// <summary>
	/// Fills enemyTeams with the enemies of each battle of that floor, in order.
	/// </summary>
	public void FindEnemiesForFloor(int floorIndex, List<List<Character>> enemyTeams)
	{
		for (int battleIndex = 0; battleIndex < MAX_BATTLES_PER_FLOOR; battleIndex++)
		{
			enemyTeams.Add(EnemyTeam(floorIndex, battleIndex));
		}
	}

	/// <summary>
	/// A battle's enemies: the floor's GSDraftDungeonEnemy rows of that group, at the power the pvp
	/// tier's GSDraftDungeonDifficulty gives the floor and group, times each row's multiplier.
	/// </summary>
	private List<Character> EnemyTeam(int floorIndex, int battleIndex)
	{
		List<Character> team = new List<Character>();
		GSDraftDungeonFloor floor = GetFloor(floorIndex);
		if (floor == null)
		{
			return team;
		}
		int tier = GetPvPTier();
		GSDraftDungeonDifficulty difficulty = GSStaticData<GSDraftDungeonDifficulty>.data.Values.FirstOrDefault(d => d.pvpTier == tier && d.floorNumber == floorIndex + 1 && d.group == battleIndex + 1);
		foreach (GSDraftDungeonEnemy enemy in GSStaticData<GSDraftDungeonEnemy>.data.Values.Where(e => e.floorID == floor.id && e.group == battleIndex + 1).OrderBy(e => e.id))
		{
			GSCharacter hero = GSCharacter.ByClassID(enemy.classID);
			if (hero == null)
			{
				Debug.LogError("DraftDungeonManager: enemy \"" + enemy.id + "\" names no hero " + enemy.classID);
				continue;
			}
			Character character = Character.FromCharacter(hero, 0, 1);
			if (difficulty != null)
			{
				character.powerOverride = difficulty.power * enemy.powerMultiplier;
				character.aiOverride = difficulty.aiOverride;
				character.healthMultiplier = difficulty.hpPercent;
				character.SetFakeAwakenedLevel(difficulty.awakenLevel);
			}
			team.Add(character);
		}
		return team;
	}

	/// <summary>
	/// The heroes' skill cooldowns as the run's last battle left them.
	/// </summary>
	public void ApplyCooldowns(Dictionary<int, BattleCharacter> heroes)
	{
		foreach (BattleCharacter hero in heroes.Values)
		{
			DungeonUnit unit = GetCharacter(hero.character.unitID);
			if (unit == null || unit.skills == null)
			{
				continue;
			}
			foreach (Skill skill in hero.character.skills)
			{
				int cooldown;
				if (unit.skills.TryGetValue(skill.id, out cooldown))
				{
					skill.currentCooldown = Mathf.Max(0, cooldown);
				}
			}
		}
	}

	/// <summary>
	/// Records a hero's state (a fallen one during the battle).
	/// </summary>
	public void UpdateBattleCharacter(BattleCharacter character)
	{
		if (m_Info != null)
		{
			AddUnit(Record(character));
		}
	}

	/// <summary>
	/// A battle of the run is over: the heroes' states are kept; a win moves the run on (the floor's
	/// last battle finishes the floor and gives its reward), a loss costs the team. A battle that
	/// StartBattle did not begin records nothing.
	/// </summary>
	public void CompleteBattle(Dictionary<int, BattleCharacter> heroes, bool win)
	{
		if (m_Info == null || !m_InBattle)
		{
			return;
		}
		List<DungeonUnit> units = heroes.Values.Select(Record).ToList();
		foreach (DungeonUnit unit in units)
		{
			AddUnit(unit);
		}
		if (win)
		{
			m_Info.battleIndex++;
			if (m_Info.battleIndex >= MAX_BATTLES_PER_FLOOR)
			{
				m_Info.floorIndex++;
				m_Info.battleIndex = 0;
				m_Info.rewardAvailable = true;
				m_InBattle = false;
			}
			if (GetCurrentScore() > GetHighScore())
			{
				m_Info.deepestFloorIndex = m_Info.floorIndex;
				m_Info.deepestBattleIndex = m_Info.battleIndex;
			}
		}
		else
		{
			LoseTeam();
		}
		DungeonUnit[] sent = units.ToArray();
		Send((manager, done) => manager.SendMSG_dungeonCompleteBattle(win, sent, done), null);
	}

	/// <summary>
	/// Leaving a battle loses it.
	/// </summary>
	public void FleeBattle()
	{
		if (m_Info == null || !m_InBattle)
		{
			return;
		}
		LoseTeam();
		Send((manager, done) => manager.SendMSG_dungeonFleeBattle(done), null);
	}

	/// <summary>
	/// A new run from the first floor with every hero; the week's best stays. Refused while a floor
	/// reward waits.
	/// </summary>
	public void StartOver()
	{
		if (m_Info == null || IsRewardAvailable())
		{
			Debug.LogError("DraftDungeonManager.StartOver: claim the floor reward first.");
			return;
		}
		m_Info.floorIndex = 0;
		m_Info.battleIndex = 0;
		m_Info.usingUnits = new DungeonUnit[0];
		m_Info.stuck = false;
		m_InBattle = false;
		Send((manager, done) => manager.SendMSG_dungeonStartOver(done), null);
	}

	private void LoseTeam()
	{
		m_InBattle = false;
		foreach (DungeonUnit unit in m_Info.usingUnits ?? new DungeonUnit[0])
		{
			if (!unit.discarded)
			{
				unit.died = true;
				unit.hpPct = 0f;
			}
		}
	}

	private static DungeonUnit Record(BattleCharacter hero)
	{
		DungeonUnit unit = new DungeonUnit();
		unit.unitID = hero.character.unitID;
		unit.died = hero.character.isDead;
		unit.hpPct = unit.died || hero.character.maxHP <= 0f ? 0f : Mathf.Clamp01(hero.character.hp / hero.character.maxHP);
		unit.skills = new Dictionary<string, int>();
		foreach (Skill skill in hero.character.skills)
		{
			unit.skills[skill.id] = skill.currentCooldown;
		}
		return unit;
	}

	/// <summary>
	/// Puts the unit's record in the run, in place of an earlier one; a hero out of the run stays out.
	/// </summary>
	private void AddUnit(DungeonUnit unit)
	{
		List<DungeonUnit> units = GetUsedCharacters();
		int index = units.FindIndex(u => u.unitID == unit.unitID);
		if (index < 0)
		{
			units.Add(unit);
		}
		else if (!units[index].died && !units[index].discarded)
		{
			units[index] = unit;
		}
		m_Info.usingUnits = units.ToArray();
	}

	// ---- the server ----

	private void RequestInfo()
	{
		if (m_Requesting)
		{
			return;
		}
		m_Requesting = true;
		Send((manager, done) => manager.SendMSG_dungeonGetInfo(done), response => m_Requesting = false, false);
	}

	/// <summary>
	/// Sends a move, after the moves before it have their answers (the server takes them in order);
	/// the answer's dungeon becomes the state once no other move is on its way (a refused move brings
	/// the server's state back, with resync), then callback gets the answer.
	/// </summary>
	private void Send(Action<ServerManager, Action<ServerObj_Response>> send, Action<ServerObj_Response> callback, bool resync = true)
	{
		Queue<Action> queue = m_Queue;
		queue.Enqueue(() => send(ServerManager.Instance, response =>
		{
			if (queue != m_Queue)
			{
				return;
			}
			queue.Dequeue();
			bool last = queue.Count == 0;
			if (!last)
			{
				queue.Peek()();
			}
			if (!response.success)
			{
				Debug.LogWarning("DraftDungeonManager: the server refused: " + response.error);
				m_Resync |= resync;
			}
			else if (response.dungeonInfo != null && last)
			{
				m_Resync = false;
				SetInfo(response.dungeonInfo);
			}
			if (last && m_Resync && !m_Requesting && m_Info != null)
			{
				m_Resync = false;
				RequestInfo();
			}
			if (callback != null)
			{
				callback(response);
			}
		}));
		if (queue.Count == 1)
		{
			queue.Peek()();
		}
	}

	private void SetInfo(DungeonInfo info)
	{
		bool newWeek = m_Info == null || m_Info.week != info.week;
		m_Info = info;
		m_InfoTime = Time.realtimeSinceStartup;
		m_Ranks = Ranks(info.players);
		m_LastWeeksRanks = Ranks(info.lastWeekPlayers);
		bool locked = IsLocked();
		if (newWeek)
		{
			m_InBattle = false;
		}
		if (newWeek || locked != m_WasLocked)
		{
			m_WasLocked = locked;
			if (m_WeekStateChanged != null)
			{
				m_WeekStateChanged();
			}
		}
		if (m_DungeonChanged != null)
		{
			m_DungeonChanged();
		}
	}

	/// <summary>
	/// The players by place, best first.
	/// </summary>
	private static List<RankList> Ranks(DungeonPlayer[] players)
	{
		List<RankList> ranks = new List<RankList>();
		if (players == null)
		{
			return ranks;
		}
		foreach (IGrouping<int, DungeonPlayer> place in players.GroupBy(p => Score(p.deepestFloorIndex, p.deepestBattleIndex)).OrderByDescending(g => g.Key))
		{
			DungeonPlayer first = place.First();
			RankList rank = new RankList();
			rank.m_Rank = first.rank;
			rank.m_Score = place.Key;
			rank.m_FloorIndex = first.deepestFloorIndex;
			rank.m_BattleIndex = first.deepestBattleIndex;
			rank.m_Players = place.ToList();
			ranks.Add(rank);
		}
		return ranks;
	}

	private static int Score(int floorIndex, int battleIndex)
	{
		return floorIndex * MAX_BATTLES_PER_FLOOR + battleIndex;
	}

	/// <summary>
	/// The week turns locked (and the next week is asked for once the lock is over).
	/// </summary>
	private void Update()
	{
		if (m_Info == null)
		{
			return;
		}
		bool locked = IsLocked();
		if (locked != m_WasLocked)
		{
			m_WasLocked = locked;
			if (locked)
			{
				m_InBattle = false;
			}
			if (m_WeekStateChanged != null)
			{
				m_WeekStateChanged();
			}
		}
		if (locked && GetLockedTimer() <= 0f && m_Queue.Count == 0)
		{
			RequestInfo();
		}
	}

	public override void Reset()
	{
		m_Info = null;
		m_Queue = new Queue<Action>();
		m_Requesting = false;
		m_Resync = false;
		m_InBattle = false;
		m_WasLocked = false;
		m_Ranks = new List<RankList>();
		m_LastWeeksRanks = new List<RankList>();
		base.Reset();
	}
}
