using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The village scene's root: opens, stacks and closes the village menus and shows the top bar, the
/// village buttons (the bottom) and the left side for whichever menu is on top. A menu opens from its
/// prefab, UI/Menus/&lt;the menu's class name&gt; under Resources, which carries the menu's component.
/// The top of the menu stack sets the top bar through IGameMenu.ChangeTopConfig; with nothing open
/// the village home shows every bar.
/// </summary>
public partial class VillageManager : MonoBehaviour
{
	public enum MenuType
	{
		// None (GuildEventObject's "no popup") is the same value as Menu_None. Enum.ToString picks one
		// of two names of a value by a binary search over the values in this order; declared this way
		// round it gives "Menu_None", the name DMDebugFPSCounter's transcript shows.
		None = 0,
		Menu_None = None,
		Menu_Map,
		Menu_HeroCollection,
		Menu_HeroGrid,
		Menu_HeroInfo,
		Menu_HeroSummoner,
		Menu_Shop,
		Menu_ShopBuyFailed,
		Menu_Resupply,
		Menu_OutOfKitsuneChips,
		Menu_OutOfPVEStamina,
		Menu_Pvp,
		Menu_PvpVersusMenu,
		Menu_PvpLeaderboard,
		Menu_SideQuests,
		Menu_DraftDungeon,
		Menu_Guild,
		Menu_GuildHub,
		Menu_GuildMembers,
		Menu_GuildGifts,
		Menu_GuildGods,
		Menu_RewardSequence,
		Menu_ShowRewards,
		Menu_ReceiveRewards,
		Menu_DailyRewards,
		Menu_AccountName,
		Menu_EventNews,
		Menu_EventLeaderboard,
		Menu_EventLeaderboardRewards,
		Menu_EventProgression,
		Menu_EventRaid,
		Menu_EventRaidGuildTeams,
		Menu_EventRaidHeroPicker,
		Menu_EventRaidTeamSelect,
		Menu_EventTournament,
		Menu_EventInvasion,
		Menu_EventChallenge,
		Menu_EventXP,
		Menu_EventGachaBox,
		Menu_EventTieredGacha,
	}

	public static readonly List<string> REQUIRED_BUNDLE_LIST = new List<string>()
	{
		"sprite_shared_ui",
		"sprite_storyavatar_bundle",
		"sprite_hero_bundle",
		"sprite_property_bundle",
		"sprite_skill_bundle",
		"sprite_status_bundle",
		"sprite_background_bundle",
		"sprite_itemandcurrency_bundle",
		"sprite_pet_bundle",
		"shared_menus_battle"
	};

	public static readonly string VILLAGE_SCENE_BUNDLE = "scene_village";
	public static readonly string TUTORIAL_SCENE_BUNDLE = "scene_tutorial";
	public static readonly string MENUS_SCENE_BUNDLE = "scene_menus";

	private static readonly string MENU_PREFAB_PATH = "UI/Menus/";

	/// <summary>
	/// The prefab of each menu type, named after the menu class its prefab carries, or (an event's
	/// leaderboard: the arena board's class on a prefab of its own) after its type; a type without
	/// one cannot be opened.
	/// </summary>
	private static readonly Dictionary<MenuType, string> MENU_PREFABS = new Dictionary<MenuType, string>()
	{
		{ MenuType.Menu_Map, "menu_Map" },
		{ MenuType.Menu_HeroCollection, "menu_HeroCollections" },
		{ MenuType.Menu_HeroGrid, "menu_HeroGrid" },
		{ MenuType.Menu_HeroInfo, "Menu_HeroInfo" },
		{ MenuType.Menu_HeroSummoner, "menu_HeroSummoner" },
		{ MenuType.Menu_Shop, "menu_Shop" },
		{ MenuType.Menu_ShopBuyFailed, "menu_ShopBuyFailed" },
		{ MenuType.Menu_Resupply, "Menu_Resupply" },
		{ MenuType.Menu_OutOfKitsuneChips, "menu_OutOfKitsuneChips" },
		{ MenuType.Menu_OutOfPVEStamina, "menu_OutOfPVEStamina" },
		{ MenuType.Menu_Pvp, "menu_Pvp" },
		{ MenuType.Menu_PvpVersusMenu, "menu_PvpVersusMenu" },
		{ MenuType.Menu_PvpLeaderboard, "menu_PvpLeaderboard" },
		{ MenuType.Menu_SideQuests, "menu_SideQuests" },
		{ MenuType.Menu_DraftDungeon, "menu_DraftDungeon" },
		{ MenuType.Menu_Guild, "menu_Guild" },
		{ MenuType.Menu_GuildHub, "menu_GuildHub" },
		{ MenuType.Menu_GuildMembers, "menu_GuildMembers" },
		{ MenuType.Menu_GuildGifts, "menu_GuildGifts" },
		{ MenuType.Menu_RewardSequence, "RewardSequenceScreen" },
		{ MenuType.Menu_ShowRewards, "menu_ShowRewards" },
		{ MenuType.Menu_ReceiveRewards, "menu_ReceiveRewards" },
		{ MenuType.Menu_DailyRewards, "menu_DailyRewards" },
		{ MenuType.Menu_AccountName, "menu_AccountName" },
		{ MenuType.Menu_EventNews, "menu_News" },
		{ MenuType.Menu_EventLeaderboard, "menu_EventLeaderboard" },
		{ MenuType.Menu_EventLeaderboardRewards, "Menu_LeaderboardEventRewards" },
		{ MenuType.Menu_EventProgression, "menu_EventProgression" },
		{ MenuType.Menu_EventRaid, "menu_EventRaid" },
		{ MenuType.Menu_EventRaidGuildTeams, "menu_EventRaidGuildTeams" },
		{ MenuType.Menu_EventRaidHeroPicker, "Menu_EventRaidHeroPicker" },
		{ MenuType.Menu_EventRaidTeamSelect, "menu_EventRaidTeamSelect" },
		{ MenuType.Menu_EventTournament, "menu_EventTournament" },
		{ MenuType.Menu_EventInvasion, "menu_EventInvasion" },
		{ MenuType.Menu_EventChallenge, "menu_EventChallenge" },
		{ MenuType.Menu_EventXP, "Menu_EventXP" },
		{ MenuType.Menu_EventGachaBox, "menu_GachaBox" },
		{ MenuType.Menu_EventTieredGacha, "Menu_TieredGacha" },
	};

	private static readonly string GUILD_FLAG_SPRITE = "guild-flag-{0}";
	private static readonly string LANGUAGE_FLAG_SPRITE = "language-flag-{0}";

	public static VillageManager Instance { get; private set; }

	[Header("Menus")]
	public RectTransform m_MenuParent;

	[Header("Top bar")]
	public GameObject m_TopBar;
	public GameObject m_ReadoutStamina;
	public GameObject m_ReadoutAccessories;
	public GameObject m_ReadoutCoins;
	public GameObject m_ReadoutDiamonds;
	public GameObject m_ReadoutGear;
	public GameObject m_ReadoutQuests;
	public GameObject m_ReadoutRelicHunt;
	public GameObject m_ReadoutRe;
	public GameObject m_ReadoutSpeedUp;
	public GameObject m_ReadoutTimer;

	[Header("Village buttons (the bottom)")]
	public Button m_ButtonArena;
	public Button m_ButtonHeroes;
	public Button m_ButtonStore;
	public Button m_ButtonSummon;
	public Button m_ButtonDraftDungeon;
	public Button m_ButtonQuests;
	public GameObject m_SummonerClickBox;

	[Header("Left side")]
	public GameObject m_LeftBar;

	[Header("Scene")]
	public Camera menuGuildCamera;
	public Transform m_HeroModelAnchor;
	public Transform m_HeroModelAnchorRight;

	private readonly Dictionary<MenuType, GameMenu> m_OpenMenus = new Dictionary<MenuType, GameMenu>();
	private readonly Dictionary<MenuType, GameMenu> m_ClosedMenus = new Dictionary<MenuType, GameMenu>();
	private readonly Dictionary<GameMenu, Action> m_OnClose = new Dictionary<GameMenu, Action>();
	private readonly List<GameMenu> m_MenuStack = new List<GameMenu>();
	private bool m_IsReady = false;

	/// <summary>
	/// The names of the enabled languages; a guild's language is an index into them.
	/// </summary>
	public string[] languages
	{
		get { return LocalizationManager.GetAllLanguages(true).ToArray(); }
	}

	public static T TryGetMenu<T>() where T : GameMenu
	{
		return Instance != null ? Instance.GetMenu<T>() : null;
	}

	public bool IsReady()
	{
		return m_IsReady;
	}

	public bool AtVillageHome()
	{
		return m_IsReady && !IsAnyMenuOpen();
	}

	public bool IsMenuOpen(MenuType menuType)
	{
		return m_OpenMenus.ContainsKey(menuType);
	}

	public bool IsAnyMenuOpen()
	{
		return m_OpenMenus.Count > 0 || m_MenuStack.Count > 0;
	}

	public T GetMenu<T>(MenuType menuType) where T : GameMenu
	{
		GameMenu menu;
		return m_OpenMenus.TryGetValue(menuType, out menu) ? menu as T : null;
	}

	public T GetMenu<T>() where T : GameMenu
	{
		// A menu's OnEnable runs within its Instantiate, before OpenMenu lists it: the stack it registers on holds it.
		foreach (GameMenu menu in m_OpenMenus.Values.Concat(m_MenuStack))
		{
			if (menu is T)
			{
				return (T)menu;
			}
		}
		return null;
	}

	public GameMenu OpenMenu(MenuType menuType)
	{
		return OpenMenu<GameMenu>(menuType);
	}

	/// <summary>
	/// Opens the menu of that type from its prefab, or brings it to the front when it is already
	/// open, then calls onOpen and lets the top of the stack set the top bar. onClose runs when the
	/// menu closes; parent replaces the menu layer; closeOthers closes every other menu first; zoop
	/// plays the menu's opening animation; prefabName replaces the type's prefab.
	/// </summary>
	public T OpenMenu<T>(MenuType menuType, Action<T> onOpen = null, Action onClose = null, Transform parent = null, bool closeOthers = false, bool zoop = true, string prefabName = null) where T : GameMenu
	{
		if (closeOthers)
		{
			foreach (MenuType other in m_OpenMenus.Keys.Where(type => type != menuType).ToList())
			{
				CloseMenu(other);
			}
		}

		GameMenu menu;
		if (!m_OpenMenus.TryGetValue(menuType, out menu))
		{
			menu = CreateMenu(menuType, typeof(T), parent, prefabName);
			if (menu == null)
			{
				return null;
			}
			m_OpenMenus[menuType] = menu;
		}
		T typedMenu = menu as T;
		if (typedMenu == null)
		{
			Debug.LogError("VillageManager.OpenMenu: " + menuType + " is a " + menu.GetType().Name + ", not a " + typeof(T).Name);
			return null;
		}

		menu.transform.SetAsLastSibling();
		if (onClose != null)
		{
			m_OnClose[menu] = onClose;
		}
		if (zoop)
		{
			menu.OpenMenu();
		}
		else
		{
			menu.gameObject.SetActive(true);
		}
		m_MenuStack.Remove(menu);
		if (m_OpenMenus.ContainsValue(menu))
		{
			m_MenuStack.Add(menu);
		}

		if (onOpen != null)
		{
			onOpen(typedMenu);
		}
		UpdateBars();
		MenuOpened(menu);
		return typedMenu;
	}

	/// <summary>
	/// A closed menu is destroyed, or kept inactive for the next opening when DestroyOnClose says so.
	/// </summary>
	public void CloseMenu(MenuType menuType)
	{
		GameMenu menu;
		if (!m_OpenMenus.TryGetValue(menuType, out menu))
		{
			return;
		}
		m_OpenMenus.Remove(menuType);
		m_MenuStack.Remove(menu);

		if (menu != null)
		{
			menu.OnMenuClose();
			Action onClose;
			if (m_OnClose.TryGetValue(menu, out onClose))
			{
				m_OnClose.Remove(menu);
				onClose();
			}
			if (menu.DestroyOnClose())
			{
				Destroy(menu.gameObject);
			}
			else
			{
				menu.gameObject.SetActive(false);
				m_ClosedMenus[menuType] = menu;
			}
		}
		UpdateBars();
	}

	public void CloseAllMenus()
	{
		foreach (MenuType menuType in m_OpenMenus.Keys.ToList())
		{
			CloseMenu(menuType);
		}
	}

	/// <summary>
	/// For menus shown without OpenMenu (submenus, menus that show themselves): puts the menu on top
	/// of the stack, so it sets the top bar until it leaves.
	/// </summary>
	public void RegisterMenuToStack(GameMenu menu)
	{
		m_MenuStack.Remove(menu);
		m_MenuStack.Add(menu);
		UpdateBars();
	}

	public void DeregisterMenuToStack(GameMenu menu)
	{
		if (m_MenuStack.Remove(menu))
		{
			UpdateBars();
		}
	}

	/// <summary>
	/// Shows the top bar with the readouts asked for; with none asked for, the bar is hidden.
	/// </summary>
	public void SetTopVisible(bool stamina, bool accessories = false, bool coins = false, bool diamonds = false, bool gear = false, bool quests = false, bool relicHunt = false, bool re = false, bool speedUp = false, bool timer = false)
	{
		m_ReadoutStamina.SetActive(stamina);
		m_ReadoutAccessories.SetActive(accessories);
		m_ReadoutCoins.SetActive(coins);
		m_ReadoutDiamonds.SetActive(diamonds);
		m_ReadoutGear.SetActive(gear);
		m_ReadoutQuests.SetActive(quests);
		m_ReadoutRelicHunt.SetActive(relicHunt);
		m_ReadoutRe.SetActive(re);
		m_ReadoutSpeedUp.SetActive(speedUp);
		m_ReadoutTimer.SetActive(timer);
		m_TopBar.SetActive(stamina || accessories || coins || diamonds || gear || quests || relicHunt || re || speedUp || timer);
		UpdateReadout();
	}

	/// <summary>
	/// The bottom is the village's own buttons.
	/// </summary>
	public void SetBottomVisible(bool visible)
	{
		m_ButtonArena.gameObject.SetActive(visible);
		m_ButtonHeroes.gameObject.SetActive(visible);
		m_ButtonStore.gameObject.SetActive(visible);
		m_ButtonSummon.gameObject.SetActive(visible);
		m_ButtonDraftDungeon.gameObject.SetActive(visible);
		m_ButtonQuests.gameObject.SetActive(visible);
		m_SummonerClickBox.SetActive(visible);
	}

	public void SetLeftVisible(bool visible)
	{
		m_LeftBar.SetActive(visible);
	}

	/// <summary>
	/// Shows the player's current values on the top bar's readouts.
	/// </summary>
	public void UpdateReadout()
	{
		RefreshReadouts();
	}

	public void SetGuildCamera(bool active)
	{
		menuGuildCamera.gameObject.SetActive(active);
	}

	public string GetGuildFlag(int flag)
	{
		return string.Format(GUILD_FLAG_SPRITE, flag);
	}

	public string GetLanguageFlag(int languageIndex)
	{
		return string.Format(LANGUAGE_FLAG_SPRITE, LocalizationManager.GetLanguageCode(languages[languageIndex]));
	}

	public void ButtonMap()
	{
		OpenMenu(MenuType.Menu_Map);
	}

	public void ButtonSummoner()
	{
		OpenMenu(MenuType.Menu_HeroSummoner);
	}

	/// <summary>
	/// The side quests' menu sets itself up when opened (VillageManager.SideQuests.cs).
	/// </summary>
	public void ButtonQuests()
	{
		GameMenu menu = OpenMenu(MenuType.Menu_SideQuests);
		SetUpSideQuestsMenu(menu);
	}

	/// <summary>
	/// The draft dungeon's menu sets itself up when opened (VillageManager.DraftDungeon.cs).
	/// </summary>
	public void ButtonDraftDungeon()
	{
		GameMenu menu = OpenMenu(MenuType.Menu_DraftDungeon);
		SetUpDraftDungeonMenu(menu);
	}

	private void Awake()
	{
		Instance = this;
		GameStateManager.SetGameState(GameState.Village);

		m_ButtonArena.onClick.AddListener(() => OpenMenu(MenuType.Menu_Pvp));
		m_ButtonHeroes.onClick.AddListener(() => OpenMenu(MenuType.Menu_HeroGrid));
		m_ButtonStore.onClick.AddListener(() => OpenMenu(MenuType.Menu_Shop));
		m_ButtonSummon.onClick.AddListener(ButtonSummoner);
		m_ButtonDraftDungeon.onClick.AddListener(ButtonDraftDungeon);
		m_ButtonQuests.onClick.AddListener(ButtonQuests);
	}

	/// <summary>
	/// Shows the village home and starts loading the village model, then lets each menu's prefab
	/// react to the player entering the village (some queue themselves to open); fetches the news and
	/// the day's goals (the goals button's badges).
	/// </summary>
	private void Start()
	{
		SetGuildCamera(false);
		UpdateBars();
		StartCoroutine(LoadVillageModel());
		foreach (KeyValuePair<MenuType, string> prefab in MENU_PREFABS)
		{
			Type menuClass = Type.GetType(prefab.Value);
			if (menuClass != null)
			{
				GameMenu menu = Resources.Load(MENU_PREFAB_PATH + prefab.Value, menuClass) as GameMenu;
				if (menu != null)
				{
					menu.OnEnterVillage();
				}
			}
		}
		NewsManager.CheckForNews();
		// The goals' new alerts are made again from the goals not yet seen.
		AlertManager.Get().ClearNotifications(AlertManager.AlertType.New, AlertManager.AlertCategory.DailyGoal);
		AlertManager.Get().ClearNotifications(AlertManager.AlertType.New, AlertManager.AlertCategory.Achievement);
		QuestManager.Instance.RefreshQuestList();
		// A return to the village checks for the tutorials due (IntroTutorialManager.Update, once ready).
		IntroTutorialManager.pendingConditionalCheck = true;
		// The tracker row is made ready by a tutorial's end, or here when none runs.
		if (!IntroTutorialManager.isTutorial && !IntroTutorialManager.isConditionalTutorial)
		{
			m_TrackingBadgeList.SetReadyToTrack();
		}
		m_IsReady = true;
	}

	private void Update()
	{
		UpdateMenuQueue();
		// The stamina fills with time and its maximum grows with the player's level: the readouts follow.
		RefreshReadouts();
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
			GameStateManager.Reset();
		}
	}

	/// <summary>
	/// The menu of that type from its prefab, made under the menu layer: an earlier copy kept on
	/// close when there is one, else a new one. The component is the one asked for, or, asked for
	/// any GameMenu, the class the prefab is named after.
	/// </summary>
	private GameMenu CreateMenu(MenuType menuType, Type menuClass, Transform parent, string prefabName)
	{
		GameMenu kept;
		if (prefabName == null && m_ClosedMenus.TryGetValue(menuType, out kept))
		{
			m_ClosedMenus.Remove(menuType);
			if (menuClass.IsInstanceOfType(kept))
			{
				return kept;
			}
			Destroy(kept.gameObject);
		}

		if (prefabName == null && !MENU_PREFABS.TryGetValue(menuType, out prefabName))
		{
			Debug.LogError("VillageManager.OpenMenu: no prefab for " + menuType);
			return null;
		}
		if (menuClass == typeof(GameMenu))
		{
			menuClass = Type.GetType(prefabName);
			if (menuClass == null || !typeof(GameMenu).IsAssignableFrom(menuClass))
			{
				Debug.LogError("VillageManager.OpenMenu: no menu class " + prefabName + " for " + menuType);
				return null;
			}
		}

		GameObject prefab = Resources.Load<GameObject>(MENU_PREFAB_PATH + prefabName);
		if (prefab == null)
		{
			Debug.LogError("VillageManager.OpenMenu: no prefab " + MENU_PREFAB_PATH + prefabName);
			return null;
		}
		GameObject menuObject = Instantiate(prefab, parent != null ? parent : m_MenuParent, false);
		GameMenu menu = (GameMenu)menuObject.GetComponent(menuClass);
		menu.m_MenuType = menuType;
		menu.Initialize();
		return menu;
	}

	/// <summary>
	/// The top of the stack sets the top bar; the village buttons and the left side show only at
	/// the village home.
	/// </summary>
	private void UpdateBars()
	{
		bool home = m_MenuStack.Count == 0;
		SetBottomVisible(home);
		SetLeftVisible(home);
		for (int i = m_MenuStack.Count - 1; i >= 0; i--)
		{
			IGameMenu top = m_MenuStack[i] as IGameMenu;
			if (top != null)
			{
				top.ChangeTopConfig();
				return;
			}
		}
		if (home)
		{
			SetTopVisible(true, true, true, true, true, true, true, true, false, false);
		}
	}

	partial void RefreshReadouts();

	partial void UpdateMenuQueue();

	partial void MenuOpened(GameMenu menu);

	partial void SetUpDraftDungeonMenu(GameMenu menu);

	partial void SetUpSideQuestsMenu(GameMenu menu);
}
