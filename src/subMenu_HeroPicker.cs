using System;
using System.Collections.Generic;
using System.Linq;
using DB;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Picks the team for a fight: the player's heroes in a list, the team in the slots (MapHeroWindows).
/// A tap on a listed hero puts it in the first free slot, a tap on a slot takes its hero out. The
/// fourth slot opens at the level GSLevelUnlock names ("fourth slot"), except in the arena. For a map
/// mission the fight button spends the mission's stamina and starts the battle (BattleStart); for a
/// challenge event or an arena match it hands over to the menu that opened the picker. The team is
/// remembered between fights; a first team is the strongest heroes. The opponents' properties
/// (affinities) are shown. The tutorial can lock the team to one slot, the fourth, or the fight.
/// </summary>
public class subMenu_HeroPicker : MonoBehaviour
{
	public static readonly int MAX_UNITS = 4;
	public static readonly int MAX_SELECTABLE_UNITS = 4;
	public static readonly int INVALID_ID = -1;
	public static readonly string REMEMBER_SELECTED_UNIT_KEY = "SelectUnitIDInSlot{0}";

	private static readonly string FOURTH_SLOT_FEATURE = "fourth slot";

	private enum Mode
	{
		Mission,
		ChallengeEvent,
		Pvp,
	}

	public ScrollBox2 m_ScrollBox;
	public MapHeroPanel m_UnitPanelPrefab;
	public Button m_ButtonFight;
	public Button m_ButtonBack;
	public Text m_StaminaCostText;
	public Text m_OpponentPropertiesText;
	public Button m_InfoButton;
	public ZoopAnimation m_PropertyTooltipZoop;

	/// <summary>
	/// The map's mission the team is picked for (null for other fights).
	/// </summary>
	[NonSerialized]
	public menu_Map.MapLocation.Mission m_SelectedMission;

	[NonSerialized]
	public bool tutorialSlotDone;

	[NonSerialized]
	public bool tutorialFourthSlotDone;

	private MapHeroWindows m_Windows;
	private readonly int[] m_SelectedUnits = Enumerable.Repeat(INVALID_ID, MAX_UNITS).ToArray();
	private readonly Dictionary<int, MapHeroPanelData> m_HeroPanelData = new Dictionary<int, MapHeroPanelData>();
	private List<Character> m_Opponents = new List<Character>();
	private Mode m_Mode;
	private Action m_OnFight;
	private Action m_OnBack;
	private string m_OnlyAffinity;
	private int m_SelectableCount = MAX_SELECTABLE_UNITS;
	private bool m_TutorialLock;
	private bool m_TutorialFourthSlotLock;
	private bool m_TutorialFightLock;

	private void Awake()
	{
		m_Windows = GetComponent<MapHeroWindows>();
		// The list's panel prefab is a template, not a panel of the list.
		m_UnitPanelPrefab.gameObject.SetActive(false);
		m_ButtonFight.onClick.AddListener(ButtonFight);
		m_ButtonBack.onClick.AddListener(ButtonBack);
		// The info button shows the opponents' properties in their tooltip.
		m_PropertyTooltipZoop.gameObject.SetActive(false);
		m_InfoButton.onClick.AddListener(() => m_PropertyTooltipZoop.ZoopEvent(true));
	}

	/// <summary>
	/// The team for a map's mission; its enemies are the opponents.
	/// </summary>
	public void SetUpMission(menu_Map.MapLocation.Mission mission)
	{
		m_SelectedMission = mission;
		SetUp(Mode.Mission, EnemiesOf(mission.m_BattleID), null, null, null);
		m_StaminaCostText.text = BattleDB.GetBattleStaminaCost(mission.m_BattleID).ToString();
	}

	/// <summary>
	/// The team for a challenge event's battle, of heroes of the affinity only when one is named.
	/// </summary>
	public void SetUpChallengeEventBattle(GSChallengeEventBattle battle, Action onFight, Action onBack, string useOnlyProperty)
	{
		m_SelectedMission = null;
		SetUp(Mode.ChallengeEvent, EnemiesOf(battle.battleID), onFight, onBack, useOnlyProperty);
		m_StaminaCostText.text = BattleDB.GetBattleStaminaCost(battle.battleID).ToString();
	}

	/// <summary>
	/// The team for an arena match against these units.
	/// </summary>
	public void SetUpPvp(List<Character> enemies, Action onFight, Action onBack)
	{
		m_SelectedMission = null;
		SetUp(Mode.Pvp, enemies, onFight, onBack, null);
		m_StaminaCostText.text = string.Empty;
	}

	public bool IsPVPMode()
	{
		return m_Mode == Mode.Pvp;
	}

	/// <summary>
	/// The team's unit IDs by slot, INVALID_ID for an empty slot.
	/// </summary>
	public int[] GetSelectedUnits()
	{
		return (int[])m_SelectedUnits.Clone();
	}

	/// <summary>
	/// Opens or closes the fourth slot for the player's level; a closed slot is emptied.
	/// </summary>
	public void UpdateCount()
	{
		bool fourthOpen = IsPVPMode() || BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature(FOURTH_SLOT_FEATURE);
		m_SelectableCount = fourthOpen ? MAX_SELECTABLE_UNITS : MAX_SELECTABLE_UNITS - 1;
		for (int i = m_SelectableCount; i < MAX_UNITS; i++)
		{
			m_SelectedUnits[i] = INVALID_ID;
		}
		m_Windows.m_FourthWindowLockIcon.SetActive(!fourthOpen);
		m_Windows.m_FourthWindowLockText.gameObject.SetActive(!fourthOpen);
		m_Windows.m_FourthWindowLockText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_HeroPicker_UnlocksAt + "\n" + I2.Loc.ScriptLocalization.TXT_UI_Generic_Level + " " + GSLevelUnlock.ByFeature(FOURTH_SLOT_FEATURE);
		ShowTeam();
	}

	/// <summary>
	/// Shows the opponents' properties (their affinities).
	/// </summary>
	public void SetupOpponentProperties()
	{
		m_OpponentPropertiesText.text = string.Join(", ", m_Opponents.Select(x => x.affinity).Where(x => !string.IsNullOrEmpty(x)).Distinct());
	}

	/// <summary>
	/// The tutorial's lock: the team takes one hero more, then stays as it is.
	/// </summary>
	public void SetTutorialLock()
	{
		m_TutorialLock = true;
		tutorialSlotDone = false;
	}

	/// <summary>
	/// The tutorial's lock on the fourth slot, emptied: the team stays as it is once that slot is filled.
	/// </summary>
	public void SetTutorialLock_FourthSlot()
	{
		m_TutorialFourthSlotLock = true;
		tutorialFourthSlotDone = false;
		m_SelectedUnits[MAX_UNITS - 1] = INVALID_ID;
		ShowTeam();
	}

	/// <summary>
	/// The tutorial's lock on everything but the fight button.
	/// </summary>
	public void SetTutorialFightLock()
	{
		m_TutorialFightLock = true;
	}

	/// <summary>
	/// Fights with the team, when it has a hero: a map's mission needs its stamina (when short, the
	/// stamina refill opens) and starts at once; other fights go to the menu that opened the picker.
	/// </summary>
	public void ButtonFight()
	{
		List<Character> team = m_SelectedUnits.Where(id => id != INVALID_ID).Select(id => BlitzHelper.currentUser.units[id]).ToList();
		if (team.Count == 0)
		{
			return;
		}
		if (m_Mode == Mode.Mission && !BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.staminaPVE, BattleDB.GetBattleStaminaCost(m_SelectedMission.m_BattleID), true))
		{
			return;
		}
		for (int i = 0; i < MAX_UNITS; i++)
		{
			PlayerPrefs.SetInt(string.Format(REMEMBER_SELECTED_UNIT_KEY, i), m_SelectedUnits[i]);
		}
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.START_BATTLE);
		if (m_OnFight != null)
		{
			m_OnFight();
		}
		else if (m_Mode == Mode.Mission)
		{
			BattleStart.StartBattle(m_SelectedMission.m_BattleID, team, GameMode.Story, null);
		}
	}

	public void ButtonBack()
	{
		gameObject.SetActive(false);
		if (m_OnBack != null)
		{
			m_OnBack();
		}
	}

	private void SetUp(Mode mode, List<Character> opponents, Action onFight, Action onBack, string onlyAffinity)
	{
		m_Mode = mode;
		m_Opponents = opponents ?? new List<Character>();
		m_OnFight = onFight;
		m_OnBack = onBack;
		m_OnlyAffinity = string.IsNullOrEmpty(onlyAffinity) ? null : onlyAffinity;
		m_TutorialLock = false;
		m_TutorialFourthSlotLock = false;
		m_TutorialFightLock = false;

		List<Character> heroes = BlitzHelper.currentUser.units.Values.Where(x => m_OnlyAffinity == null || x.affinity == m_OnlyAffinity).OrderByDescending(x => x.displayPower).ToList();
		// Heroes away on a side quest are listed as away and kept out of the team.
		List<int> away = Singleton<SideQuestManager>.Instance.FindHeroesInSideQuests();
		List<Character> free = heroes.Where(x => !away.Contains(x.unitID)).ToList();
		for (int i = 0; i < MAX_UNITS; i++)
		{
			int unitID = PlayerPrefs.GetInt(string.Format(REMEMBER_SELECTED_UNIT_KEY, i), INVALID_ID);
			m_SelectedUnits[i] = free.Any(x => x.unitID == unitID) && Array.IndexOf(m_SelectedUnits, unitID, 0, i) < 0 ? unitID : INVALID_ID;
		}
		if (m_SelectedUnits.All(id => id == INVALID_ID))
		{
			for (int i = 0; i < MAX_UNITS && i < free.Count; i++)
			{
				m_SelectedUnits[i] = free[i].unitID;
			}
		}

		m_HeroPanelData.Clear();
		foreach (Character hero in heroes)
		{
			m_HeroPanelData[hero.unitID] = new MapHeroPanelData(m_HeroPanelData.Count, hero, ButtonUnitSelected, null, null);
			if (away.Contains(hero.unitID))
			{
				m_HeroPanelData[hero.unitID].SetSideQuest(Singleton<SideQuestManager>.Instance.userSideQuests.First(x => x != null && x.units != null && x.units.Contains(hero.unitID)));
			}
		}
		m_ScrollBox.Clear();
		m_ScrollBox.ApplyFilter(data => !((MapHeroPanelData)data).Selected);
		m_ScrollBox.AddItems(m_HeroPanelData.Values.ToList(), m_UnitPanelPrefab.gameObject);

		UpdateCount();
		SetupOpponentProperties();
	}

	private bool CanChangeTeam()
	{
		return !m_TutorialFightLock && !(m_TutorialLock && tutorialSlotDone) && !(m_TutorialFourthSlotLock && tutorialFourthSlotDone);
	}

	// A listed hero goes into the first free slot.
	private void ButtonUnitSelected(Character character, int index)
	{
		int slot = Array.IndexOf(m_SelectedUnits, INVALID_ID);
		if (!CanChangeTeam() || slot < 0 || slot >= m_SelectableCount)
		{
			return;
		}
		m_SelectedUnits[slot] = character.unitID;
		tutorialSlotDone = m_TutorialLock;
		tutorialFourthSlotDone = m_TutorialFourthSlotLock && slot == MAX_UNITS - 1;
		ShowTeam();
	}

	// A slot's hero goes back to the list.
	private void ButtonSlotSelected(Character character, int slot)
	{
		if (!CanChangeTeam() || m_TutorialLock || m_TutorialFourthSlotLock)
		{
			return;
		}
		m_SelectedUnits[slot] = INVALID_ID;
		ShowTeam();
	}

	private void ShowTeam()
	{
		MapHeroPanel[] windows = m_Windows.GetWindows();
		for (int i = 0; i < MAX_UNITS; i++)
		{
			if (m_SelectedUnits[i] != INVALID_ID)
			{
				windows[i].AdvancedSetUp(i, BlitzHelper.currentUser.units[m_SelectedUnits[i]], ButtonSlotSelected, null, null);
			}
			else
			{
				windows[i].InvalidateCharacter();
			}
		}
		foreach (MapHeroPanelData data in m_HeroPanelData.Values)
		{
			data.SetSelected(m_SelectedUnits.Contains(data.GetUnitID()));
		}
		m_ScrollBox.Rebuild();
		m_ButtonFight.interactable = m_SelectedUnits.Any(id => id != INVALID_ID);
	}

	private static List<Character> EnemiesOf(int battleID)
	{
		return GSBattleEnemy.GetBattleEnemies(battleID).Values.SelectMany(x => x).ToList();
	}
}
