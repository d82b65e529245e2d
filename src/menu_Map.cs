using System;
using System.Collections.Generic;
using System.Linq;
using DB;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The world map: one location a battle zone (BattleDB), each with its missions (the zone's battles)
/// at each difficulty. The carousel turns to a location, the mission picker lists its missions at the
/// chosen difficulty, and the fight button takes the chosen mission to the hero picker, which starts
/// the battle; a beaten mission's quick button opens its quick loot (SubMenu_QuickLoot), which takes its
/// rewards for quick loot stamina. A location is open once one of its easy missions is; the map opens on the location,
/// difficulty and mission last fought (or the ones another menu set in the preferences), else on the
/// furthest open location.
/// </summary>
public class menu_Map : GameMenu, IGameMenu
{
	public static readonly string LAST_SELECTED_LOCATION_PREFKEY = "MapLastSelectedLocation";
	public static readonly string LAST_SELECTED_DIFFICULTY_PREFKEY = "MapLastSelectedDifficulty";

	private static readonly string HERO_PICKER_PREFAB = "UI/Menus/subMenu_HeroPicker";

	public static int s_SelectedDifficulty;

	/// <summary>
	/// Set while the carousel turns to a location opened since the map was last shown; the missions'
	/// unlock effects wait for it.
	/// </summary>
	public static bool s_PlayingIslandUnlockSequence;

	private static readonly string OPEN_LOCATIONS_PREFKEY = "MapOpenLocations";

	[Serializable]
	public class MapLocation
	{
		[Serializable]
		public class Mission
		{
			public int m_BattleID;
			public string m_MissionName;
			public string m_MissionDescription;
		}

		[Serializable]
		public class Difficulty
		{
			public Mission[] m_Missions = new Mission[0];
		}

		public int m_Index;
		public int m_ZoneID;
		public string m_LocationName;
		public Difficulty[] m_Difficulties = new Difficulty[0];
	}

	/// <summary>
	/// The islands' wheel: turning to another location takes TURN_DURATION.
	/// </summary>
	[Serializable]
	public class LocationCarousel
	{
		public static readonly float TURN_DURATION = 0.3f;

		private float m_TurnTimeLeft;

		public void Turn()
		{
			m_TurnTimeLeft = TURN_DURATION;
		}

		public void Tick(float deltaTime)
		{
			m_TurnTimeLeft = Mathf.Max(0f, m_TurnTimeLeft - deltaTime);
		}

		public bool IsStopped()
		{
			return m_TurnTimeLeft <= 0f;
		}
	}

	public MapMissionPicker m_MissionPicker;
	public Button m_ButtonFight;
	public Button m_ButtonNextLocation;
	public Button m_ButtonPreviousLocation;
	public Button m_ButtonEasy;
	public Button m_ButtonHard;
	public Button m_ButtonDoom;
	public GameObject m_QuickButton;
	public GameObject m_QuickLoot;
	public LocationCarousel m_LocationCarousel = new LocationCarousel();

	/// <summary>
	/// The hero picker, made from its own prefab when the map opens.
	/// </summary>
	[NonSerialized]
	public subMenu_HeroPicker heroPicker;

	[NonSerialized]
	public bool m_CarouselReady;

	private List<MapLocation> m_Locations = new List<MapLocation>();
	private int m_LocationIndex = -1;
	private int m_MissionIndex = -1;

	public override void Initialize()
	{
		base.Initialize();
		m_Locations = BuildLocations();

		heroPicker = Instantiate(Resources.Load<subMenu_HeroPicker>(HERO_PICKER_PREFAB), transform, false);
		heroPicker.gameObject.SetActive(false);
		m_QuickLoot.SetActive(false);
		// The mission panels' prefabs are templates, not panels of the list, their hero piece in its frame
		// in the rewards box (which a next mission's chest replaces); no mission is chosen yet. They stand
		// active out of sight, as prefabs do: a clone wakes at once, and keeps the sprites its SetUp names.
		Transform templates = new GameObject("Templates").transform;
		templates.gameObject.SetActive(false);
		templates.SetParent(transform, false);
		foreach (MapMissionPanel template in new[] { m_MissionPicker.m_MissionPanelPrefab, m_MissionPicker.m_MissionPanelBossPrefab })
		{
			template.transform.SetParent(templates, false);
			Transform frame = new GameObject("HeroPieceFrame").transform;
			Transform box = new GameObject("RewardsBox").transform;
			box.SetParent(template.transform, false);
			frame.SetParent(box, false);
			template.m_HeroPieceImage.transform.SetParent(frame, false);
		}
		m_MissionPicker.m_SelectedMission.gameObject.SetActive(false);
		Destroy(m_MissionPicker.m_SelectedMission.gameObject);

		m_ButtonFight.onClick.AddListener(ButtonFight);
		m_QuickButton.GetComponent<Button>().onClick.AddListener(ButtonQuick);
		m_QuickLoot.GetComponent<SubMenu_QuickLoot>().m_ButtonStart.onClick.AddListener(ButtonQuickLootStart);
		m_ButtonNextLocation.onClick.AddListener(() => SetLocation(m_LocationIndex + 1));
		m_ButtonPreviousLocation.onClick.AddListener(() => SetLocation(m_LocationIndex - 1));
		m_ButtonEasy.onClick.AddListener(() => SetDifficulty(0));
		m_ButtonHard.onClick.AddListener(() => SetDifficulty(1));
		m_ButtonDoom.onClick.AddListener(() => SetDifficulty(2));

		s_SelectedDifficulty = Mathf.Clamp(PlayerPrefs.GetInt(LAST_SELECTED_DIFFICULTY_PREFKEY, 0), 0, BattleDB.DIFFICULTY_COUNT - 1);
		int location = PlayerPrefs.GetInt(LAST_SELECTED_LOCATION_PREFKEY, -1);
		int lastOpen = m_Locations.FindLastIndex(x => IsLocationOpen(x.m_Index));
		int open = m_Locations.Count(x => IsLocationOpen(x.m_Index));
		s_PlayingIslandUnlockSequence = open > PlayerPrefs.GetInt(OPEN_LOCATIONS_PREFKEY, open);
		PlayerPrefs.SetInt(OPEN_LOCATIONS_PREFKEY, open);
		if (s_PlayingIslandUnlockSequence || !IsLocationOpen(location))
		{
			location = lastOpen;
		}
		SetLocation(location);
		m_CarouselReady = true;
	}

	/// <summary>
	/// Opening the map asks for the tutorials due (the quick loot lesson) and for the hard mode lesson.
	/// </summary>
	public override void OpenMenu()
	{
		base.OpenMenu();
		IntroTutorialManager.pendingConditionalCheck = true;
		IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.HARDMODE);
	}

	public void ChangeTopConfig()
	{
		VillageManager.Instance.SetTopVisible(true);
	}

	public MapLocation GetLocation()
	{
		return m_LocationIndex >= 0 && m_LocationIndex < m_Locations.Count ? m_Locations[m_LocationIndex] : null;
	}

	public MapLocation.Mission GetMission()
	{
		MapLocation location = GetLocation();
		MapLocation.Mission[] missions = location != null ? location.m_Difficulties[s_SelectedDifficulty].m_Missions : new MapLocation.Mission[0];
		return m_MissionIndex >= 0 && m_MissionIndex < missions.Length ? missions[m_MissionIndex] : null;
	}

	/// <summary>
	/// Turns to the location (its index in the map) and lists its missions; a closed location is
	/// refused.
	/// </summary>
	public void SetLocation(int index)
	{
		if (!IsLocationOpen(index))
		{
			return;
		}
		m_LocationIndex = index;
		m_MissionIndex = -1;
		// A location without open missions at the chosen difficulty (Caves has no hard ones) shows its easy ones.
		if (!m_Locations[index].m_Difficulties[s_SelectedDifficulty].m_Missions.Any(x => BattleDB.BattleIsUnlocked(x.m_BattleID)))
		{
			s_SelectedDifficulty = 0;
		}
		m_LocationCarousel.Turn();
		m_ButtonNextLocation.interactable = IsLocationOpen(index + 1);
		m_ButtonPreviousLocation.interactable = IsLocationOpen(index - 1);
		ShowMissions();
	}

	/// <summary>
	/// Lists the location's missions at the difficulty; a difficulty with no open mission is refused.
	/// </summary>
	public void SetDifficulty(int difficulty)
	{
		MapLocation location = GetLocation();
		if (location == null || difficulty < 0 || difficulty >= location.m_Difficulties.Length || !location.m_Difficulties[difficulty].m_Missions.Any(x => BattleDB.BattleIsUnlocked(x.m_BattleID)))
		{
			return;
		}
		s_SelectedDifficulty = difficulty;
		ShowMissions();
	}

	public void SetMission(int index)
	{
		m_MissionPicker.SelectMission(index);
	}

	public void TutorialSetMission(int index)
	{
		m_MissionPicker.SelectMission(index, true);
	}

	public void TutorialLockMissionSelection()
	{
		m_MissionPicker.LockMissionSelection();
	}

	public void TutorialUnlockMissionSelection()
	{
		m_MissionPicker.UnlockMissionSelection();
	}

	/// <summary>
	/// Shows the battle's mission (its location, difficulty and place in the list); false when the
	/// map has no such open mission.
	/// </summary>
	public bool TutorialSelectBattle(int battleID)
	{
		foreach (MapLocation location in m_Locations)
		{
			for (int difficulty = 0; difficulty < location.m_Difficulties.Length; difficulty++)
			{
				int index = Array.FindIndex(location.m_Difficulties[difficulty].m_Missions, x => x.m_BattleID == battleID);
				if (index >= 0 && IsLocationOpen(location.m_Index) && BattleDB.BattleIsUnlocked(battleID))
				{
					// The mission stays chosen: a just unlocked mission's effect, which chooses its own, is passed.
					PlayerPrefs.SetInt(MapMissionPanel.RECENT_BATTLE_WIN_KEY, -1);
					s_SelectedDifficulty = difficulty;
					SetLocation(location.m_Index);
					TutorialSetMission(index);
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Takes the chosen mission to the hero picker, which asks for the tutorials due (the properties
	/// lesson) and for the fourth slot's lesson; the map remembers where it was.
	/// </summary>
	public void ButtonFight()
	{
		MapLocation.Mission mission = GetMission();
		if (mission == null)
		{
			return;
		}
		PlayerPrefs.SetInt(LAST_SELECTED_LOCATION_PREFKEY, m_LocationIndex);
		PlayerPrefs.SetInt(LAST_SELECTED_DIFFICULTY_PREFKEY, s_SelectedDifficulty);
		PlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, m_MissionIndex);
		IntroTutorialManager.missionSelected = true;
		heroPicker.gameObject.SetActive(true);
		heroPicker.SetUpMission(mission);
		IntroTutorialManager.pendingConditionalCheck = true;
		IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.SLOT4UNLOCK);
	}

	/// <summary>
	/// Shows the chosen mission's quick loot: the stamina held and its cost.
	/// </summary>
	public void ButtonQuick()
	{
		if (CanQuickLoot())
		{
			m_QuickLoot.GetComponent<SubMenu_QuickLoot>().Show(BattleDB.GetQuickLootCost(GetMission().m_BattleID));
		}
	}

	/// <summary>
	/// Quick loots the chosen mission: the server spends its cost and gives its rewards, which show;
	/// the day's goals count it.
	/// </summary>
	public void ButtonQuickLootStart()
	{
		if (!CanQuickLoot())
		{
			return;
		}
		int battleID = GetMission().m_BattleID;
		m_QuickLoot.SetActive(false);
		ServerManager.Instance.SendMSG_quickLoot(battleID, response =>
		{
			if (!response.success)
			{
				return;
			}
			QuestManager.Instance.OnBattleQuickLooted(battleID);
			VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, menu => menu.Setup(response, RewardSequenceScreen.Skintype.Treasure));
		});
	}

	private bool CanQuickLoot()
	{
		MapLocation.Mission mission = GetMission();
		return mission != null && BattleDB.GetBattleByID(mission.m_BattleID).needKeyQuickLoot != 0 && BattleDB.BattleQuickLootUnlocked(mission.m_BattleID);
	}

	protected override void Update()
	{
		base.Update();
		m_LocationCarousel.Tick(Time.deltaTime);
		if (s_PlayingIslandUnlockSequence && m_LocationCarousel.IsStopped())
		{
			s_PlayingIslandUnlockSequence = false;
		}
	}

	private void ShowMissions()
	{
		m_MissionIndex = -1;
		m_ButtonFight.interactable = false;
		m_QuickButton.SetActive(false);
		m_QuickLoot.SetActive(false);
		if (GetLocation() != null)
		{
			m_MissionPicker.SetUp(GetLocation(), s_SelectedDifficulty, MissionSelected);
			foreach (Transform panel in m_MissionPicker.m_ScrollRect.content)
			{
				panel.gameObject.SetActive(true);
			}
		}
	}

	private void MissionSelected(int index)
	{
		m_MissionIndex = index;
		m_ButtonFight.interactable = GetMission() != null && BattleDB.BattleIsUnlocked(GetMission().m_BattleID);
		m_QuickButton.SetActive(CanQuickLoot());
		m_QuickLoot.SetActive(false);
	}

	private bool IsLocationOpen(int index)
	{
		return index >= 0 && index < m_Locations.Count && m_Locations[index].m_Difficulties[0].m_Missions.Any(x => BattleDB.BattleIsUnlocked(x.m_BattleID));
	}

	/// <summary>
	/// A location a battle zone, in the zones' order; its missions at each difficulty are the zone's
	/// battles of that difficulty.
	/// </summary>
	private static List<MapLocation> BuildLocations()
	{
		List<MapLocation> locations = new List<MapLocation>();
		foreach (BattleDB.BattleZone zone in BattleDB.GetAllBattleZones().Values)
		{
			// Zone 0 holds the intro's battles (map 2000), off the map: the story's zones count from 1.
			if (zone.ID < 1)
			{
				continue;
			}
			MapLocation location = new MapLocation { m_Index = locations.Count, m_ZoneID = zone.ID, m_LocationName = zone.localizedName };
			location.m_Difficulties = new MapLocation.Difficulty[BattleDB.DIFFICULTY_COUNT];
			for (int difficulty = 0; difficulty < BattleDB.DIFFICULTY_COUNT; difficulty++)
			{
				location.m_Difficulties[difficulty] = new MapLocation.Difficulty
				{
					m_Missions = BattleDB.GetBattlesInZone(zone.ID, difficulty).Select(battle => new MapLocation.Mission
					{
						m_BattleID = battle.ID,
						m_MissionName = battle.localizedDisplayName,
						m_MissionDescription = battle.localizedDesc,
					}).ToArray(),
				};
			}
			locations.Add(location);
		}
		return locations;
	}
}
