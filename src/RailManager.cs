using System.Collections.Generic;
using System.Linq;
using Core;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A battle map's layout: where the party stops for each wave (the ends of its rail's segments, or
/// every WAVE_SPACING along the map's forward when the map has no rail), where each wave's enemies
/// stand facing it, and the walks between: the party's walk to the next wave, enemies walking in,
/// heroes joining from off screen. Units stand in the formations of the map's movement settings.
/// </summary>
public class RailManager : MonoBehaviour
{
	public static readonly float BOSSINTRO_READY_TIME = 2.0f;
	public static readonly float WAVE_SPACING = 16f;
	public static readonly float ENGAGE_DISTANCE = 6f;
	public static readonly float ENTER_DISTANCE = 4f;
	public static readonly string MOVEMENT_SETTINGS_RESOURCE = "RailMovementSettings2";

	public RailPath m_PlayerRail;
	public int m_MapID;

	private CharacterMovementController m_PlayerMovementController;
	private readonly Dictionary<int, CharacterMovementController> m_EnemyGroups = new Dictionary<int, CharacterMovementController>();
	private readonly List<BattleCharacter> m_EnteringHeroes = new List<BattleCharacter>();
	private RailMovementSettings2 m_Settings;

	public static RailMovementSettings2 LoadRailMovementSettings()
	{
		RailMovementSettings2 settings = Resources.Load<RailMovementSettings2>(MOVEMENT_SETTINGS_RESOURCE);
		return settings != null ? settings : ScriptableObject.CreateInstance<RailMovementSettings2>();
	}

	public int GetMapID()
	{
		return m_MapID;
	}

	public CharacterMovementController GetPlayerMovementController()
	{
		if (m_PlayerMovementController == null)
		{
			GameObject group = new GameObject("PlayerGroup");
			group.transform.SetParent(transform, false);
			group.transform.position = GetStopPosition(0);
			group.transform.rotation = transform.rotation;
			m_PlayerMovementController = group.AddComponent<CharacterMovementController>();
		}
		return m_PlayerMovementController;
	}

	/// <summary>
	/// Where the party stands for wave.
	/// </summary>
	public Vector3 GetStopPosition(int wave)
	{
		if (m_PlayerRail != null && m_PlayerRail.GetSegmentCount() > 0)
		{
			if (wave <= 0)
			{
				Waypoint first = m_PlayerRail.GetActiveSegment(0).mWaypoints.FirstOrDefault(x => x != null);
				if (first != null)
				{
					return first.transform.position;
				}
			}
			else if (wave - 1 < m_PlayerRail.GetSegmentCount())
			{
				Waypoint last = m_PlayerRail.GetActiveSegment(wave - 1).mWaypoints.LastOrDefault(x => x != null);
				if (last != null)
				{
					return last.transform.position;
				}
			}
		}
		return transform.position + transform.forward * (wave * WAVE_SPACING);
	}

	/// <summary>
	/// A hero takes the place of its team slot in the party's formation; an entering hero waits off
	/// screen for EnterFromOffscreen.
	/// </summary>
	public void PlaceHero(BattleCharacter hero, int teamIndex, int teamSize, bool entering)
	{
		Transform group = GetPlayerMovementController().transform;
		Place(hero, group, LoadSettings().FindFormation(m_MapID, true, false, Mathf.Max(teamSize, teamIndex + 1)), teamIndex);
		if (entering)
		{
			m_EnteringHeroes.Add(hero);
		}
	}

	/// <summary>
	/// An enemy takes its place in its wave's group, which stands ENGAGE_DISTANCE ahead of the
	/// party's stop for that wave, facing it.
	/// </summary>
	public void PlaceEnemy(BattleCharacter enemy, int wave, int index, int groupSize)
	{
		Transform group = GetEnemyGroup(wave).transform;
		Place(enemy, group, LoadSettings().FindFormation(m_MapID, false, enemy.character.isBoss, Mathf.Max(groupSize, index + 1)), index);
	}

	/// <summary>
	/// The wave's enemies walk in to their places; returns the time it takes.
	/// </summary>
	public float StartOpponentMovement(int wave)
	{
		CharacterMovementController group;
		if (!m_EnemyGroups.TryGetValue(wave, out group))
		{
			return 0f;
		}
		Vector3 place = group.transform.position;
		group.transform.position = place + transform.forward * ENTER_DISTANCE;
		return group.MoveTo(place, group.transform.rotation);
	}

	/// <summary>
	/// The party walks to its stop for wave; returns the time it takes.
	/// </summary>
	public float MoveHeroesToWave(int wave)
	{
		return GetPlayerMovementController().MoveTo(GetStopPosition(wave), transform.rotation);
	}

	/// <summary>
	/// The heroes that join the battle now walk in from off screen; returns the time it takes.
	/// </summary>
	public float EnterFromOffscreen()
	{
		float duration = ENTER_DISTANCE / CharacterMovementController.SPEED;
		foreach (BattleCharacter hero in m_EnteringHeroes)
		{
			if (hero == null)
			{
				continue;
			}
			Vector3 place = hero.transform.position;
			hero.transform.position = place - transform.forward * ENTER_DISTANCE;
			hero.transform.DOMove(place, duration).SetEase(Ease.Linear);
		}
		bool any = m_EnteringHeroes.Count > 0;
		m_EnteringHeroes.Clear();
		return any ? duration : 0f;
	}

	public SimpleTransform GetCurrentEnemyControllerOrientation()
	{
		BattleManager manager = BattleManager.Instance();
		CharacterMovementController group;
		if (manager != null && m_EnemyGroups.TryGetValue(manager.currentWave, out group))
		{
			return new SimpleTransform(group.transform);
		}
		return new SimpleTransform(transform);
	}

	/// <summary>
	/// A wave with a boss opens with the boss's intro.
	/// </summary>
	public bool IsBossWave(int wave)
	{
		CharacterMovementController group;
		if (!m_EnemyGroups.TryGetValue(wave, out group))
		{
			return false;
		}
		return group.GetComponentsInChildren<BattleCharacter>(true).Any(x => x.character != null
			&& (x.character.bossType == BattleInitChar.BossType.Boss || x.character.bossType == BattleInitChar.BossType.IntroBoss));
	}

	/// <summary>
	/// The boss of the wave now starting plays its intro.
	/// </summary>
	public void SetupBossIntro()
	{
		BattleManager manager = BattleManager.Instance();
		CharacterMovementController group;
		if (manager != null && m_EnemyGroups.TryGetValue(manager.currentWave, out group))
		{
			BattleCharacter boss = group.GetComponentsInChildren<BattleCharacter>(true).FirstOrDefault(x => x.character != null && x.character.isBoss);
			if (boss != null)
			{
				IntroManager.Get().SetupBoss(boss);
			}
		}
		IntroManager.Get().StartIntro(BOSSINTRO_READY_TIME);
	}

	private CharacterMovementController GetEnemyGroup(int wave)
	{
		CharacterMovementController group;
		if (!m_EnemyGroups.TryGetValue(wave, out group) || group == null)
		{
			GameObject go = new GameObject("EnemyGroup" + wave);
			go.transform.SetParent(transform, false);
			go.transform.position = GetStopPosition(wave) + transform.forward * ENGAGE_DISTANCE;
			go.transform.rotation = Quaternion.LookRotation(-transform.forward, Vector3.up);
			group = go.AddComponent<CharacterMovementController>();
			m_EnemyGroups[wave] = group;
		}
		return group;
	}

	private RailMovementSettings2 LoadSettings()
	{
		if (m_Settings == null)
		{
			m_Settings = LoadRailMovementSettings();
		}
		return m_Settings;
	}

	private static void Place(BattleCharacter unit, Transform group, Formation2 formation, int index)
	{
		LocalTransform placement = formation.GetPlacement(Mathf.Clamp(index, 0, formation.GetPlacementCount() - 1));
		unit.transform.SetParent(group, false);
		unit.transform.localPosition = placement.mPosition;
		unit.transform.localRotation = placement.mRotation;
	}
}
