using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The units of a battle: the heroes (by unitID) and each wave's enemies (wave -> unitID -> unit),
/// made by its CharSetup and placed on the map. Enemies wait inactive until their wave; heroes that
/// join on a later wave (Character.entersOnWave) wait until then.
/// </summary>
public class CharManager
{
	public CharSetup cs;

	public Dictionary<int, BattleCharacter> heroes = new Dictionary<int, BattleCharacter>();
	public Dictionary<int, Dictionary<int, BattleCharacter>> enemies = new Dictionary<int, Dictionary<int, BattleCharacter>>();

	private readonly List<Character> m_DelayedHeroes = new List<Character>();
	private readonly List<BattleCharacter> m_BaseHeroes = new List<BattleCharacter>();
	private readonly List<BattleCharacter> m_Removed = new List<BattleCharacter>();
	private int m_TeamSize;

	public static readonly Color ALLY_TARGETTING_COLOR = Color.green;
	public static readonly Color ENEMY_TARGETTING_COLOR = Color.red;

	/// <summary>
	/// Sets up the team; heroes that join on a later wave wait for addDelayedHeroes.
	/// </summary>
	public void setupHeroes(List<Character> team, RailManager map, Action<string> onError)
	{
		if (team == null || team.Count == 0)
		{
			if (onError != null) onError("no heroes");
			return;
		}
		List<Character> now = team.Where(x => x != null && x.entersOnWave <= 1).ToList();
		m_DelayedHeroes.AddRange(team.Where(x => x != null && x.entersOnWave > 1));
		m_TeamSize = team.Count(x => x != null);
		for (int i = 0; i < now.Count; i++)
		{
			BattleCharacter hero = setupHero(now[i], map, i, false);
			if (hero != null)
			{
				m_BaseHeroes.Add(hero);
			}
		}
	}

	/// <summary>
	/// Makes one hero in team slot teamIndex; an entering hero waits off screen until the map brings
	/// it in (RailManager.EnterFromOffscreen).
	/// </summary>
	public BattleCharacter setupHero(Character character, RailManager map, int teamIndex, bool entering)
	{
		BattleCharacter hero = cs.CreateBattleCharacter(character, true, teamIndex);
		heroes[character.unitID] = hero;
		if (map != null)
		{
			map.PlaceHero(hero, teamIndex, Mathf.Max(m_TeamSize, teamIndex + 1), entering);
		}
		return hero;
	}

	/// <summary>
	/// The heroes that join on wave (from 0) enter now; returns whether any did.
	/// </summary>
	public bool addDelayedHeroes(int wave, RailManager map, int heroCount)
	{
		List<Character> entering = m_DelayedHeroes.Where(x => x.entersOnWave - 1 == wave).ToList();
		for (int i = 0; i < entering.Count; i++)
		{
			m_DelayedHeroes.Remove(entering[i]);
			BattleCharacter hero = setupHero(entering[i], map, heroCount + i, true);
			if (BattleManager.Instance() != null && BattleManager.Instance().characterTurnManager != null)
			{
				BattleManager.Instance().characterTurnManager.AddCharacter(hero);
			}
		}
		return entering.Count > 0;
	}

	/// <summary>
	/// Sets up the enemies of wave (BattleInitData.enemies), inactive until their wave starts.
	/// </summary>
	public void setupEnemies(RailManager map, int wave, Action<string> onError)
	{
		if (!doesEnemyGroupExist(wave))
		{
			if (onError != null) onError("no enemy group " + wave);
			return;
		}
		Character[] group = BattleInitData.enemies[wave];
		Dictionary<int, BattleCharacter> units = new Dictionary<int, BattleCharacter>();
		enemies[wave] = units;
		for (int i = 0; i < group.Length; i++)
		{
			if (group[i] == null)
			{
				continue;
			}
			BattleCharacter enemy = cs.CreateBattleCharacter(group[i], false, i);
			units[group[i].unitID] = enemy;
			if (map != null)
			{
				map.PlaceEnemy(enemy, wave, i, group.Length);
			}
			enemy.gameObject.SetActive(false);
		}
	}

	public bool doesEnemyGroupExist(int wave)
	{
		return wave >= 0 && BattleInitData.enemies != null && wave < BattleInitData.enemies.Count && BattleInitData.enemies[wave] != null;
	}

	public bool isEnemyGroupDead(int wave)
	{
		Dictionary<int, BattleCharacter> group;
		if (!enemies.TryGetValue(wave, out group))
		{
			return true;
		}
		return group.Values.All(x => x == null || x.character.isDead);
	}

	public bool areAllHeroesDead()
	{
		return heroes.Values.All(x => x == null || x.character.isDead);
	}

	/// <summary>
	/// Everyone in wave: the heroes, then the wave's enemies.
	/// </summary>
	public List<BattleCharacter> getChars(int wave)
	{
		List<BattleCharacter> all = heroes.Values.ToList();
		Dictionary<int, BattleCharacter> group;
		if (enemies.TryGetValue(wave, out group))
		{
			all.AddRange(group.Values);
		}
		return all.Where(x => x != null).ToList();
	}

	/// <summary>
	/// The units of wave that are in the battle now (the dead included).
	/// </summary>
	public List<BattleCharacter> getAvailableChars(int wave)
	{
		return getChars(wave).Where(x => x.gameObject.activeInHierarchy).ToList();
	}

	public Dictionary<int, BattleCharacter> getAllies(BattleCharacter character, int wave)
	{
		return character.isHeroTeam ? heroes : EnemiesOf(wave);
	}

	public Dictionary<int, BattleCharacter> getEnemies(BattleCharacter character, int wave)
	{
		return character.isHeroTeam ? EnemiesOf(wave) : heroes;
	}

	public bool HasAllyWhere(BattleCharacter character, int wave, Func<BattleCharacter, bool> predicate)
	{
		return getAllies(character, wave).Values.Any(x => x != null && x != character && !x.character.isDead && predicate(x));
	}

	public bool HasEnemyWhere(BattleCharacter character, int wave, Func<BattleCharacter, bool> predicate)
	{
		return getEnemies(character, wave).Values.Any(x => x != null && !x.character.isDead && predicate(x));
	}

	/// <summary>
	/// The heroes the team started with, in their slots.
	/// </summary>
	public IEnumerable<BattleCharacter> BaseHeros()
	{
		return m_BaseHeroes.Where(x => x != null);
	}

	/// <summary>
	/// Marks the units the battle offers as targets now (BattleManager.possibleTargets).
	/// </summary>
	public void UpdateValidTargets()
	{
		BattleManager manager = BattleManager.Instance();
		List<BattleCharacter> targets = manager != null ? manager.possibleTargets : null;
		foreach (BattleCharacter character in AllUnits())
		{
			character.isValidTarget = targets != null && targets.Contains(character);
		}
	}

	/// <summary>
	/// Colours the target markers for active's turn: its allies one way, its enemies the other.
	/// </summary>
	public void SetTargettingColors(BattleCharacter active, int wave)
	{
		foreach (BattleCharacter character in getChars(wave))
		{
			character.targettingColor = character.isHeroTeam == active.isHeroTeam ? ALLY_TARGETTING_COLOR : ENEMY_TARGETTING_COLOR;
		}
	}

	/// <summary>
	/// The party walks on to wave's enemies; returns the time it takes.
	/// </summary>
	public float moveHeroesToNextGroup(RailManager map, int wave)
	{
		float duration = map != null ? map.MoveHeroesToWave(wave) : 0f;
		// The walk is the window for the heroes' remarks on the way.
		if (DialogueManager.Get() != null)
		{
			DialogueManager.Get().TransitionStarting(duration);
		}
		return duration;
	}

	/// <summary>
	/// A finished wave's enemies leave the battle; their objects go once their deaths have played.
	/// </summary>
	public void removeEnemies(int wave)
	{
		Dictionary<int, BattleCharacter> group;
		if (!enemies.TryGetValue(wave, out group))
		{
			return;
		}
		enemies.Remove(wave);
		m_Removed.AddRange(group.Values.Where(x => x != null));
	}

	public void removeHero(Character character)
	{
		BattleCharacter hero;
		if (character == null || !heroes.TryGetValue(character.unitID, out hero))
		{
			return;
		}
		heroes.Remove(character.unitID);
		m_BaseHeroes.Remove(hero);
		if (hero != null)
		{
			m_Removed.Add(hero);
		}
	}

	/// <summary>
	/// Destroys the removed units whose deaths have finished playing (runs every frame).
	/// </summary>
	public void CleanUpPreviousWaves(int currentWave)
	{
		for (int i = m_Removed.Count - 1; i >= 0; i--)
		{
			BattleCharacter unit = m_Removed[i];
			if (unit == null)
			{
				m_Removed.RemoveAt(i);
				continue;
			}
			if (unit.deathHandler != null && unit.deathHandler.IsDying())
			{
				continue;
			}
			m_Removed.RemoveAt(i);
			UnityEngine.Object.Destroy(unit.gameObject);
		}
	}

	public void CleanUp(bool fullCleanUp)
	{
		if (fullCleanUp)
		{
			foreach (BattleCharacter unit in AllUnits().Concat(m_Removed))
			{
				if (unit != null)
				{
					UnityEngine.Object.Destroy(unit.gameObject);
				}
			}
		}
		heroes.Clear();
		enemies.Clear();
		m_DelayedHeroes.Clear();
		m_BaseHeroes.Clear();
		m_Removed.Clear();
	}

	private Dictionary<int, BattleCharacter> EnemiesOf(int wave)
	{
		Dictionary<int, BattleCharacter> group;
		return enemies.TryGetValue(wave, out group) ? group : new Dictionary<int, BattleCharacter>();
	}

	private IEnumerable<BattleCharacter> AllUnits()
	{
		return heroes.Values.Concat(enemies.Values.SelectMany(x => x.Values)).Where(x => x != null);
	}
}
