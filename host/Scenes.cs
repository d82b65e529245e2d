// The scene registry: what each scene of the game holds at its root, as the game's code shows it.
// A scene is registered here once its root class is in the build. Roots are
// named, not typeof'd, so that a scene whose root class does not compile yet is only left out (with
// a line saying so). Also the prefab contents that the game's code shows but never asks a component
// of (FillStartScenePrefabs, FillBattleScenePrefabs, FillVillageScenePrefabs), since the prefab files are
// not here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Scenes
{
	static readonly Dictionary<string, string[]> s_Roots = new Dictionary<string, string[]>
	{
		// The dev start screen: its toggles, selectors and buttons, the tutorial progress panel, and the
		// EventSystem they need.
		{ "real_start_scene", new[] { "DevStartManager", "?DevTutorialProgress", "UnityEngine.EventSystems.EventSystem" } },
		// The start: StartSceneManager; its debug box (a root, which its init keeps across scenes); the IAP
		// store it waits for; the camera the intro tutorial turns off.
		{ "StartScene", new[] { "StartSceneManager", "DebugCanvasManager", "IAPPurchaser", "UnityEngine.Camera", "UnityEngine.EventSystems.EventSystem" } },
		{ "SocialAccountCheck", new[] { "SocialAccountCheck" } },
		{ "LoginScene", new[] { "LoginManager" } },
		// The village (the main menu): VillageManager, the tooltips its menus open (Tooltip.Get, and
		// RewardTooltip.Get for a reward's contents), and the EventSystem the menus read.
		{ "scene_village", new[] { "VillageManager", "Tooltip", "RewardTooltip", "UnityEngine.EventSystems.EventSystem" } },
		// The battle (BattleManager.BATTLE_SCENE_BUNDLE): its loader (BattleLoader starts the
		// BattleManager), the battle UI, the camera and its controller, the time scale the battle options
		// set, the dialogue, the reward tooltip (the draft dungeon's floor chest), and the EventSystem.
		{ "scene_battle", new[] { "BattleLoader", "BattleManager", "BattleUIManager", "CameraMovementController", "UnityEngine.Camera", "Core.TimeScaleManager", "DialogueManager", "RewardTooltip", "UnityEngine.EventSystems.EventSystem" } },
		// The battle tester (DevStartManager.BattleTesterButton): its menu of teams, map and battle.
		{ "BattleTester", new[] { "menu_BattleTester", "UnityEngine.EventSystems.EventSystem" } },
		// The custom battle settings that the dev start's test battle (testBattlePressed) reaches through
		// the start scene: its own screen is not among the game's files, and the battle tester is the
		// game's custom battle set-up, so the scene holds that.
		{ "CustomSettings", new[] { "menu_BattleTester", "UnityEngine.EventSystems.EventSystem" } },
		// The testers, the editor's test scenes, each under its class's name; what their inspector would
		// set (characters, environments, text types) is what their fields hold blank.
		{ "ActionTestManager", new[] { "ActionTestManager", "UnityEngine.Camera", "UnityEngine.EventSystems.EventSystem" } },
		// The battle text tester's scene also holds the battle's text manager (FillBattleTextTester).
		{ "BattleTextTester", new[] { "BattleTextTester", "UnityEngine.EventSystems.EventSystem" } },
		// The camera rail tester and the map whose rail it follows (FillCameraRailTester).
		{ "CameraRailTester", new[] { "CameraRailTester", "RailManager" } },
		{ "AudioTestManager", new[] { "AudioTestManager" } },
	};

	// The battle tester's fight, its heroes' sort orders and its way back to the dev start screen (its
	// scene's, and the custom settings' that hold it).
	static readonly string[] s_BattleTester =
	{
		"menu_BattleTester wire fightButton Button.onClick menu_BattleTester.FightPressed",
		"menu_BattleTester wire devStartButton Button.onClick menu_BattleTester.DevStartButton",
		"menu_BattleTester wire sortAlphabeticallyButton Button.onClick menu_BattleTester.SortAlphabetically",
		"menu_BattleTester wire sortInDataOrderButton Button.onClick menu_BattleTester.SortInDataOrder",
	};

	// What the scene files wire: lines of a prefab file (PrefabContent), each after the name of the root
	// object it applies to.
	static readonly Dictionary<string, string[]> s_Content = new Dictionary<string, string[]>
	{
		{ "BattleTester", s_BattleTester },
		{ "CustomSettings", s_BattleTester },
		{ "real_start_scene", new[]
		{
			"DevStartManager wire startGameButton Button.onClick DevStartManager.startGame",
			"DevStartManager wire testBattleButton Button.onClick DevStartManager.testBattlePressed",
			"DevStartManager wire battleTesterButton Button.onClick DevStartManager.BattleTesterButton",
			"DevStartManager wire frameRateCounterButton Button.onClick DevStartManager.ButtonFrameRateCounter",
			"DevStartManager wire nukeCacheButton Button.onClick DevStartManager.NukeCache",
			"DevStartManager wire qualityComboBox Dropdown.onValueChanged DevStartManager.ButtonForceQuality",
			"DevTutorialProgress wire tutorialProgressButton Button.onClick DevTutorialProgress.OpenDevPanel",
			// The tutorial progress panel holds its field and shows once the player says he is a dev.
			"DevTutorialProgress under m_DevProgressInputField m_DevPanel",
			"DevTutorialProgress inactive m_DevPanel",
		} },
		// The start's debug box (DebugCanvasManager): its button slides the panel in and out.
		{ "StartScene", new[] { "DebugCanvasManager wire dButton Button.onClick DebugCanvasManager.dButtonPressed" } },
		{ "scene_village", new[]
		{
			"VillageManager wire m_LeftBar/m_ButtonMap Button.onClick VillageManager.ButtonMap",
			"VillageManager wire m_LeftBar/m_ButtonGuilds Button.onClick VillageManager.ButtonGuilds",
			"VillageManager wire m_LeftBar/m_ButtonGoals Button.onClick VillageManager.ButtonGoals",
			// The player panel and the tracker row stand with the home's buttons: an open menu hides them.
			"VillageManager under m_villageMain m_LeftBar", "VillageManager under m_TrackingBadgeList m_LeftBar",
			// The calendar's hero window shows with the calendar only.
			"VillageManager inactive m_DailyRewardsHeroWindow",
			"RewardTooltip UnityEngine.RectTransform",
			// The reward tooltip's header and items stand in its panel, which its close hides.
			"RewardTooltip under headerText m_MainPanel", "RewardTooltip under rewardSpawnPoint m_MainPanel",
			// The tooltip's texts and images stand in its panel, which its close hides.
			"Tooltip under m_FullHeaderText m_MainPanel", "Tooltip under m_FullInfoText m_MainPanel",
			"Tooltip under m_SectionalHeaderText m_MainPanel", "Tooltip under m_SectionalInfoText m_MainPanel",
			"Tooltip under m_QuantityText m_MainPanel", "Tooltip under m_Image m_MainPanel",
			"Tooltip under m_HeroCard m_MainPanel", "Tooltip under m_HeroToken m_MainPanel",
		} },
		{ "scene_battle", new[]
		{
			// A skill that can't be used (its panel over the button): a tap shows why, as a long press does.
			"BattleUIManager set skillSelectionPanel SkillSelectionPanelBehaviour.mSilenceTooltipID SkillSilenced",
			"BattleUIManager set skillSelectionPanel SkillSelectionPanelBehaviour.mSkillLockTooltipID SkillLocked",
			"BattleUIManager set skillSelectionPanel SkillSelectionPanelBehaviour.mCooldownTooltipID SkillCooldown",
			"BattleUIManager wire skillSelectionPanel/mSkillButtons0/m_SkillUnuseablePanel Button.onClick skillSelectionPanel/mSkillButtons0/SkillButtonBehaviour.ButtonInvokeLongPress",
			"BattleUIManager wire skillSelectionPanel/mSkillButtons1/m_SkillUnuseablePanel Button.onClick skillSelectionPanel/mSkillButtons1/SkillButtonBehaviour.ButtonInvokeLongPress",
			"BattleUIManager wire skillSelectionPanel/mSkillButtons2/m_SkillUnuseablePanel Button.onClick skillSelectionPanel/mSkillButtons2/SkillButtonBehaviour.ButtonInvokeLongPress",
			"BattleUIManager wire skillSelectionPanel/mSkillButtons3/m_SkillUnuseablePanel Button.onClick skillSelectionPanel/mSkillButtons3/SkillButtonBehaviour.ButtonInvokeLongPress",
			"BattleUIManager wire rewardSequencePVE/m_VillageButton Button.onClick RewardSequencePVE.ButtonVillage",
			"BattleUIManager wire rewardSequencePVE/m_WorldMapButon Button.onClick RewardSequencePVE.ButtonMap",
			"BattleUIManager wire rewardSequencePVE/m_ReplayButton Button.onClick RewardSequencePVE.ButtonReplay",
			"BattleUIManager wire rewardSequencePVE/m_NextButton Button.onClick RewardSequencePVE.ButtonNext",
			"BattleUIManager wire rewardSequencePVE/SkipButton Button.onClick RewardSequencePVE.ButtonSkipRewardSequence",
			"BattleUIManager wire defeatSequence/m_WorldMapButton Button.onClick DefeatSequence.ButtonMap",
			"BattleUIManager wire draftDungeonPostBattle/m_NextButton Button.onClick menu_DraftDungeonPostBattle.ButtonNext",
			"BattleUIManager wire draftDungeonPostBattle/m_VillageButton Button.onClick menu_DraftDungeonPostBattle.ButtonVillage",
			"BattleUIManager wire draftDungeonPostBattle/m_ChestIcon Button.onClick menu_DraftDungeonPostBattle.ButtonReward",
			"BattleUIManager wire draftDungeonPostRun/m_VillageButton Button.onClick menu_DraftDungeonPostRun.ButtonVillage",
			"BattleUIManager wire draftDungeonMenu/m_CharacterPortraitOne Button.onClick menu_DraftDungeonBattleSelect.ButtonHero1",
			"BattleUIManager wire draftDungeonMenu/m_CharacterPortraitTwo Button.onClick menu_DraftDungeonBattleSelect.ButtonHero2",
			// The portraits are the select buttons that the menu greys when their offer is empty.
			"BattleUIManager ref draftDungeonMenu m_SelectCharacterOneButton draftDungeonMenu/m_CharacterPortraitOne",
			"BattleUIManager ref draftDungeonMenu m_SelectCharacterTwoButton draftDungeonMenu/m_CharacterPortraitTwo",
			// The time limit to replace a fallen hero stands in its panel, shown while it runs.
			"BattleUIManager under draftDungeonMenu/m_TimeLimitText draftDungeonMenu/m_TimeLimitPanel",
			"BattleUIManager under draftDungeonMenu/m_TimeLimitBar draftDungeonMenu/m_TimeLimitPanel",
			// The pick's animation plays when shown; a second on, it tells the menu and hides.
			"BattleUIManager inactive draftDungeonMenu/m_SelectedAnimationSequence",
			"BattleUIManager set draftDungeonMenu/m_SelectedAnimationSequence UIAnimationSequence.m_PlayOnEnable true",
			"BattleUIManager wire draftDungeonMenu/m_SelectedAnimationSequence UIAnimationSequence.m_EventSequence menu_DraftDungeonBattleSelect.SelectAnimationFinishedEvent",
			"BattleUIManager wire draftDungeonMenu/m_SelectedAnimationSequence UIAnimationSequence.m_EventSequence draftDungeonMenu/m_SelectedAnimationSequence/GameObject.SetActive false",
			"BattleUIManager set draftDungeonMenu/m_SelectedAnimationSequence UIAnimationSequence.m_EventSequence.0.m_Timing 1",
			"BattleUIManager set draftDungeonMenu/m_SelectedAnimationSequence UIAnimationSequence.m_EventSequence.1.m_Timing 1",
			"BattleUIManager wire rewardSequencePVP/m_OkayButton Button.onClick RewardSequencePVP2.ButtonOkay",
			"RewardTooltip under headerText m_MainPanel", "RewardTooltip under rewardSpawnPoint m_MainPanel",
			// The raid's end screen: its banner shows the buttons.
			"BattleUIManager wire rewardSequenceRaidEvent/m_BannerAnimationSequence UIAnimationSequence.m_EventSequence RewardSequenceRaidEvent.ButtonsEvent",
			"BattleUIManager wire rewardSequenceRaidEvent/m_OkayButton Button.onClick RewardSequenceRaidEvent.ButtonOkay",
			"BattleUIManager wire rewardSequenceRaidEvent/m_SharedButton Button.onClick RewardSequenceRaidEvent.ButtonShare",
			// The end screen's sequences: the spawn writes the new values, the despawn leaves.
			"BattleUIManager wire rewardSequencePVP/m_VictorySpawnSequence UIAnimationSequence.m_EventSequence RewardSequencePVP2.UpdateValuesEvent",
			"BattleUIManager wire rewardSequencePVP/m_VictoryDespawnSequence UIAnimationSequence.m_EventSequence RewardSequencePVP2.SequenceEndEvent",
			"BattleUIManager wire rewardSequencePVP/m_VictorySpawn1Sequence UIAnimationSequence.m_EventSequence RewardSequencePVP2.UpdateValuesEvent",
			"BattleUIManager wire rewardSequencePVP/m_VictoryDespawn1Sequence UIAnimationSequence.m_EventSequence RewardSequencePVP2.SequenceEndEvent",
			"BattleUIManager wire rewardSequencePVP/m_VictorySpawn2Sequence UIAnimationSequence.m_EventSequence RewardSequencePVP2.UpdateValuesEvent",
			"BattleUIManager wire rewardSequencePVP/m_VictoryDespawn2Sequence UIAnimationSequence.m_EventSequence RewardSequencePVP2.SequenceEndEvent",
			"BattleUIManager wire rewardSequencePVP/m_VictorySpawn3Sequence UIAnimationSequence.m_EventSequence RewardSequencePVP2.UpdateValuesEvent",
			"BattleUIManager wire rewardSequencePVP/m_VictoryDespawn3Sequence UIAnimationSequence.m_EventSequence RewardSequencePVP2.SequenceEndEvent",
			"BattleUIManager wire rewardSequencePVP/m_DefeatSpawnSequence UIAnimationSequence.m_EventSequence RewardSequencePVP2.UpdateValuesEvent",
			"BattleUIManager wire rewardSequencePVP/m_DefeatDespawnSequence UIAnimationSequence.m_EventSequence RewardSequencePVP2.SequenceEndEvent",
			"BattleUIManager wire rewardSequencePVP/m_DefeatSpawn1Sequence UIAnimationSequence.m_EventSequence RewardSequencePVP2.UpdateValuesEvent",
			"BattleUIManager wire rewardSequencePVP/m_DefeatDespawn1Sequence UIAnimationSequence.m_EventSequence RewardSequencePVP2.SequenceEndEvent",
			"BattleUIManager wire rewardSequencePVP/m_DefeatSpawn2Sequence UIAnimationSequence.m_EventSequence RewardSequencePVP2.UpdateValuesEvent",
			"BattleUIManager wire rewardSequencePVP/m_DefeatDespawn2Sequence UIAnimationSequence.m_EventSequence RewardSequencePVP2.SequenceEndEvent",
			"BattleUIManager wire rewardSequencePVP/m_DefeatSpawn3Sequence UIAnimationSequence.m_EventSequence RewardSequencePVP2.UpdateValuesEvent",
			"BattleUIManager wire rewardSequencePVP/m_DefeatDespawn3Sequence UIAnimationSequence.m_EventSequence RewardSequencePVP2.SequenceEndEvent",
		} },
	};

	public static void Register()
	{
		foreach (KeyValuePair<string, string[]> scene in s_Roots)
		{
			// A root named with a leading '?' is left out of its scene while its class is not in the build.
			Type[] roots = Array.ConvertAll(scene.Value, name => GameType(name.TrimStart('?')));
			int missing = -1;
			for (int i = 0; i < roots.Length; i++)
			{
				if (roots[i] == null && !scene.Value[i].StartsWith("?"))
				{
					missing = i;
					break;
				}
			}
			if (missing >= 0)
			{
				Console.WriteLine("host: scene " + scene.Key + " left out, its root " + scene.Value[missing] + " is not in the build");
				continue;
			}
			SceneManager.RegisterScene(scene.Key, Array.FindAll(roots, type => type != null));
		}
		SceneManager.sceneLoaded -= OnSceneLoaded;
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (s_Content.TryGetValue(scene.name, out string[] content))
		{
			foreach (string line in content)
			{
				string[] rootLine = line.Split(' ', 2);
				PrefabContent.Apply(GameObject.Find(rootLine[0]), rootLine[1]);
			}
		}
		if (scene.name == "real_start_scene")
		{
			FillDevStart();
		}
		if (scene.name == "StartScene")
		{
			FillStartScenePrefabs();
		}
		if (scene.name == "scene_battle")
		{
			FillBattleScenePrefabs();
		}
		// The action tester's volume is its camera's audio source.
		if (scene.name == "ActionTestManager" && Camera.main.GetComponent<AudioSource>() == null)
		{
			Camera.main.gameObject.AddComponent<AudioSource>();
		}
		if (scene.name == "ActionTestManager")
		{
			FillActionTester();
		}
		if (scene.name == "scene_village")
		{
			FillVillageScenePrefabs();
		}
		if (scene.name == "CameraRailTester")
		{
			FillCameraRailTester();
		}
		if (scene.name == "BattleTextTester")
		{
			FillBattleTextTester();
		}
		if (scene.name == "BattleTester" || scene.name == "CustomSettings")
		{
			StartBattleTester();
		}
	}

	// The action tester: the heroes and enemies of GSCharacter (their models), each with its skills'
	// actions (their controllers, named AC_<action>: one hit, no cutscene, where they stand, started
	// when shown); four tester slots, two a side, each with its character list (first "No
	// Character"), main, recipient and override toggles, kill button and overhead panel; three skill
	// buttons.
	static void FillActionTester()
	{
		ActionTestManager tester = UnityEngine.Object.FindObjectOfType<ActionTestManager>();
		List<ActionTestManager.TestCharacter> characters = new List<ActionTestManager.TestCharacter>();
		foreach (GSCharacter hero in GSStaticData<GSCharacter>.data.Values)
		{
			if (Core.Str.IsEmpty(hero.resourceName))
			{
				continue;
			}
			List<ActionController> actions = new List<ActionController>();
			foreach (string skill in new[] { hero.skillID1, hero.skillID2, hero.skillID3 })
			{
				GSSkill row = Core.Str.IsEmpty(skill) ? null : GSStaticData<GSSkill>.ByID(skill);
				if (row != null && !Core.Str.IsEmpty(row.controller))
				{
					ActionController action = Resources.Load<ActionController>(row.controller);
					action.addons.getHitAddons = new[] { new ActionController.ActionSingleAddon() };
					action.addons.cutScene = null;
					action.autoStart = true;
					action.name = "AC_" + skill.Replace("_", "");
					actions.Add(action);
				}
			}
			characters.Add(new ActionTestManager.TestCharacter { m_CharacterPrefab = Resources.Load<GameObject>(hero.resourceName), m_ActionPrefabs = actions.ToArray() });
		}
		tester.m_Characters = characters.ToArray();
		foreach (string slots in new[] { "m_CharacterDropdowns", "m_MainTesterSelector", "m_RecipientTesterSelector", "m_OverrideTesterSelector", "m_DeathButtons", "m_OverheadPanels" })
		{
			Type element = typeof(ActionTestManager).GetField(slots).FieldType.GetElementType();
			FillArray(tester, slots, element, 4);
		}
		FillArray(tester, "m_SkillButtons", typeof(UnityEngine.UI.Button), 3);
		foreach (UnityEngine.UI.Dropdown list in tester.m_CharacterDropdowns)
		{
			list.gameObject.AddComponent<UnityEngine.UI.Image>();
			list.options.Add(new UnityEngine.UI.Dropdown.OptionData("No Character"));
		}
		foreach (UnityEngine.UI.Button button in tester.m_SkillButtons.Concat(tester.m_DeathButtons))
		{
			Child(button.gameObject, "Text").AddComponent<UnityEngine.UI.Text>();
		}
	}

	// The camera rail tester's map: a rail of two segments, each between two waypoints a wave's
	// spacing apart along the map's forward.
	static void FillCameraRailTester()
	{
		RailPath rail = UnityEngine.Object.FindObjectOfType<RailManager>().m_PlayerRail;
		rail.m_Segments = new RailPath.Segment[2];
		for (int i = 0; i < rail.m_Segments.Length; i++)
		{
			Waypoint[] ends = new Waypoint[2];
			for (int end = 0; end < ends.Length; end++)
			{
				ends[end] = Child(rail.gameObject, "Waypoint" + i + end).AddComponent<Waypoint>();
				ends[end].transform.position = Vector3.forward * RailManager.WAVE_SPACING * (i + end);
			}
			rail.m_Segments[i] = new RailPath.Segment { mWaypoints = ends, distance = RailManager.WAVE_SPACING };
		}
	}

	// The battle text tester: the battle's text manager on a canvas, with the text types the battle
	// shows, and one button a type (its sample button asleep), each showing its type's name.
	static void FillBattleTextTester()
	{
		string[] types = { "damage", "critical damage", "heal", "status", "evasion", "strong damage", "weak damage" };
		GameObject canvas = new GameObject("BattleTextManager");
		canvas.SetActive(false);
		canvas.AddComponent<Canvas>();
		BattleTextManager manager = canvas.AddComponent<BattleTextManager>();
		typeof(BattleTextManager).GetField("m_BattleTextData", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager,
			Array.ConvertAll(types, type => new BattleTextManager.BattleTextData { m_TextType = type }));
		canvas.SetActive(true);
		BattleTextTester tester = UnityEngine.Object.FindObjectOfType<BattleTextTester>();
		tester.m_SampleButton.gameObject.SetActive(false);
		tester.m_Testers = Array.ConvertAll(types, type => new BattleTextTester.TextTypeTester { m_TextType = type, m_Text = "" });
	}

	// The battle tester's start, as its scene does it: its menu set up, the loading screen lifted.
	// Before any login nothing that the menu reads is loaded (the bundles' data and texts): the tester
	// then goes the dev start's test battle way, through the start scene, which loads them and comes
	// back to the tester (CustomSettings).
	static void StartBattleTester()
	{
		if (!MenusABM.Exists())
		{
			Settings.loadCustomSettingsScene = true;
			SceneManager.LoadScene("StartScene");
			return;
		}
		UnityEngine.Object.FindObjectOfType<menu_BattleTester>().Setup();
		LoadingManager.Instance.HideBigLoad(false);
	}

	// The village buttons' badges (NotificationHandler), each for the alerts of the menu it opens: the
	// heroes' (a new hero, a new pet), the side quests' (a quest to collect) and the goals' (a new goal or
	// achievement, one to collect); the button's tap clears its new ones.
	static readonly string[][] s_VillageBadges = { new[] { "m_ButtonHeroes", "Hero", "Pet" }, new[] { "m_ButtonQuests", "SideQuest" },
		new[] { "m_LeftBar/m_ButtonGoals", "DailyGoal", "Achievement" } };

	// The village's tooltip (Tooltip.Get) is a UI object on a canvas of its own; its buttons' badges; the
	// PvP token's mesh that the arena's kills bar hides as its coin flies off; the profile menu's favourite heroes:
	// four slots, as many as PlayerProfile.GetFavoriteHeroes gives.
	static void FillVillageScenePrefabs()
	{
		Type profile = GameType("menu_PlayerProfile");
		if (profile != null)
		{
			FillArray((Component)Resources.Load("UI/Menus/menu_PlayerProfile", profile), "m_FavoriteHeroes", GameType("listItem_FavoriteHero"), 4);
		}
		Component pvp = (Component)Resources.Load("UI/Menus/menu_Pvp", GameType("menu_Pvp"));
		Child(((Component)pvp.GetType().GetField("m_KillsFill").GetValue(pvp)).gameObject, "token_pvp_mainmesh");
		Type village = GameType("VillageManager"), badge = GameType("NotificationHandler"), category = GameType("AlertManager+AlertCategory");
		Component manager = (Component)UnityEngine.Object.FindObjectOfType(village);
		foreach (string[] button in s_VillageBadges)
		{
			Component handler = manager.transform.Find(button[0]).gameObject.AddComponent(badge);
			PrefabContent.Apply(handler.gameObject, "wire . Button.onClick NotificationHandler.ButtonClearNewNotifications");
			Array categories = Array.CreateInstance(category, button.Length - 1);
			for (int i = 1; i < button.Length; i++)
			{
				categories.SetValue(Enum.Parse(category, button[i]), i - 1);
			}
			badge.GetField("m_AssociatedCategories", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(handler, categories);
			// No badges of its own: it shows AlertManager's, with their counts.
			foreach (string own in new[] { "m_CustomNewNotification", "m_CustomActionAvailableNotification" })
			{
				FieldInfo field = badge.GetField(own, BindingFlags.Instance | BindingFlags.NonPublic);
				UnityEngine.Object.Destroy((GameObject)field.GetValue(handler));
				field.SetValue(handler, null);
			}
		}
		Type tooltip = GameType("Tooltip");
		Component root = tooltip == null ? null : (Component)UnityEngine.Object.FindObjectOfType(tooltip);
		if (root != null && !(root.transform is RectTransform))
		{
			root.gameObject.AddComponent<RectTransform>();
		}
		if (root != null && root.GetComponent<Canvas>() == null)
		{
			root.gameObject.AddComponent<Canvas>();
		}
	}

	// The battle UI's canvas (its scaler), its defeat screen and skill banner (hidden until shown), its
	// PvP and raid end screens apart, the draft menu's team slots, the reward tooltip a UI object, no
	// last target, and overhead panels, one a fighter's slot on each side (BattleUIManager's player and
	// opponent DMCharacterUIHandlers), each made ready as the UI's Awake readies its panels, its button
	// selecting its fighter.
	static void FillBattleScenePrefabs()
	{
		Type ui = GameType("BattleUIManager"), handler = GameType("DMCharacterUIHandler");
		Component manager = ui == null ? null : (Component)UnityEngine.Object.FindObjectOfType(ui);
		if (manager == null)
		{
			return;
		}
		if (manager.GetComponentInChildren<UnityEngine.UI.CanvasScaler>(true) == null)
		{
			Child(manager.gameObject, "Canvas").AddComponent<UnityEngine.UI.CanvasScaler>();
		}
		// A story popup fades the battle UI by its CanvasGroup.
		if (manager.GetComponent<CanvasGroup>() == null)
		{
			manager.gameObject.AddComponent<CanvasGroup>();
		}
		// The dialogue's speech bubbles stand on its canvas, seen by the battle's camera.
		Type talk = GameType("DialogueManager");
		Component dialogue = (Component)UnityEngine.Object.FindObjectOfType(talk);
		if (dialogue != null && dialogue.GetComponent<Canvas>() == null)
		{
			Canvas canvas = dialogue.gameObject.AddComponent<Canvas>();
			canvas.worldCamera = Camera.main;
			foreach (string bubble in new[] { "m_CommentDialoguePanel", "m_ResponseDialoguePanel" })
			{
				object panel = talk.GetField(bubble, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialogue);
				panel.GetType().GetField("m_Canvas", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(panel, canvas);
			}
		}
		// The defeat screen shows only when a battle is lost, the skill banner while a skill is used.
		((Component)ui.GetField("defeatSequence").GetValue(manager)).gameObject.SetActive(false);
		((GameObject)ui.GetField("defeatCanvas").GetValue(manager)).SetActive(false);
		((Component)ui.GetField("skillActivationPanel").GetValue(manager)).gameObject.SetActive(false);
		// The PvP and raid end screens stand apart from the battle UI, which hides itself as they open.
		foreach (string screen in new[] { "rewardSequencePVP", "rewardSequenceRaidEvent" })
		{
			((Component)ui.GetField(screen).GetValue(manager)).transform.SetParent(null, false);
		}
		// The raid's end screen: its banner sequence plays the banner's animation, which keys (in the skeleton's data, not
		// here) the trumpets, then the stats (their count-up) and the rewards.
		Type raidScreen = typeof(RewardSequenceRaidEvent);
		Component raid = (Component)ui.GetField("rewardSequenceRaidEvent").GetValue(manager);
		Spine.Unity.SkeletonAnimation banner = (Spine.Unity.SkeletonAnimation)raidScreen.GetField("m_BannerAnimation", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(raid);
		UIAnimationSequence bannerSequence = (UIAnimationSequence)raidScreen.GetField("m_BannerAnimationSequence", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(raid);
		typeof(UIAnimationSequence).GetField("m_SpineSequence", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bannerSequence,
			new[] { new UIAnimationSequence.SpineSequenceElement { m_AltTarget = banner, m_InitialAnimationName = "Banner" } });
		Spine.Animation bannerAnimation = banner.skeletonDataAsset.GetSkeletonData(true).FindAnimation("Banner");
		string[] keys = { "TRUMPETS_SPINE_EVENT_NAME", "STATS_EVENT_NAME", "REWARDS_EVENT_NAME" };
		for (int i = bannerAnimation.Events.Count; i < keys.Length; i++)
		{
			string key = (string)raidScreen.GetField(keys[i], BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			bannerAnimation.Events.Add(new Spine.Event(0.25f * (i + 1), new Spine.EventData(key)));
		}
		// The draft dungeon's draft menu shows the team's slots, one portrait a hero the team may hold,
		// and the enemies' affinities, one icon each (gaea, mirror, elemental, wyld, dark).
		Component draft = (Component)ui.GetField("draftDungeonMenu").GetValue(manager);
		FillArray(draft, "m_ActiveCharacterPortraits", GameType("SimpleCharacterPortrait"), (int)GameType("subMenu_HeroPicker").GetField("MAX_UNITS").GetValue(null));
		FillArray(draft, "m_OpponentProperties", typeof(UnityEngine.UI.Image), 5);
		// The reward tooltip is a UI object.
		((Component)UnityEngine.Object.FindObjectOfType(GameType("RewardTooltip"))).gameObject.AddComponent<RectTransform>();
		// The skill bar's own two tooltips (why a skill can't be used, the skill's), placed by its layout, not the map
		// rule's; each tooltip's texts and images stand in its panel, which its close hides.
		Component skills = (Component)ui.GetField("skillSelectionPanel").GetValue(manager);
		foreach (string tip in new[] { "mUnuseableSkillTooltip", "mSkillInfoTooltip", "mapRulePanel" })
		{
			GameObject holder = tip == "mapRulePanel" ? ((Component)ui.GetField(tip).GetValue(manager)).gameObject : Child(skills.gameObject, tip);
			if (tip != "mapRulePanel")
			{
				holder.SetActive(false);
				Component tooltip = holder.AddComponent(GameType("Tooltip"));
				tooltip.GetType().GetField("m_EmbeddedTooltip").SetValue(tooltip, true);
				holder.SetActive(true);
				skills.GetType().GetField(tip).SetValue(skills, tooltip);
			}
			PrefabContent.Apply(holder, string.Join("\n", Array.ConvertAll(new[] { "m_FullHeaderText", "m_FullInfoText", "m_SectionalHeaderText",
				"m_SectionalInfoText", "m_QuantityText", "m_Image", "m_HeroCard", "m_HeroToken" }, part => "under " + part + " m_MainPanel")));
		}
		// No enemy has been targeted before the first turn: the scene leaves that field empty.
		ui.GetField("lastEnemyTarget").SetValue(manager, null);
		foreach (string side in new[] { "playerCharacterUIHandlers", "opponentCharacterUIHandlers" })
		{
			FieldInfo field = ui.GetField(side);
			if (((Array)field.GetValue(manager)).Length > 0)
			{
				continue;
			}
			Array panels = Array.CreateInstance(handler, BATTLE_SLOTS);
			for (int i = 0; i < BATTLE_SLOTS; i++)
			{
				GameObject panel = Child(manager.gameObject, side + i);
				// A UI object, as its indicators are (the intro's affinity hint stands over them).
				panel.AddComponent<RectTransform>();
				panels.SetValue(panel.AddComponent(handler), i);
				PrefabContent.Apply(panel, "wire m_SelectCharacterButton Button.onClick DMCharacterUIHandler.ButtonSelectCharacter");
				handler.GetMethod("Initialize").Invoke(panels.GetValue(i), null);
			}
			field.SetValue(manager, panels);
		}
		// A status bar's panel is a prefab, not in the scene: only its clones show.
		Type statusBar = GameType("DMStatusBar");
		foreach (Component bar in manager.GetComponentsInChildren<Component>(true).Where(statusBar.IsInstanceOfType))
		{
			((Component)statusBar.GetField("m_StatusPanelPrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bar)).gameObject.SetActive(false);
		}
		// A health bar eases to each new value along the curve its prefab sets (a curve without keys stays at the old value).
		Type healthBar = GameType("DMHealthBar");
		foreach (Component bar in manager.GetComponentsInChildren<Component>(true).Where(healthBar.IsInstanceOfType))
		{
			healthBar.GetField("m_LerpCurve", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bar, AnimationCurve.Linear(0f, 0f, 1f, 1f));
		}
	}

	// The fighters a side may field (the battle tester's five slots).
	const int BATTLE_SLOTS = 5;

	// The dev start's quality combo box: its first entry leaves the quality to the device, then one a
	// quality level.
	static void FillDevStart()
	{
		Kender.uGUI.ComboBox quality = UnityEngine.Object.FindObjectOfType<DevStartManager>().qualityComboBox;
		quality.AddOptions(new List<string> { "Automatic" }.Concat(QualitySettings.names).ToList());
	}

	// StartSceneManager instantiates introTutorialPrefab, whose IntroTutorialManager runs the intro;
	// that manager's canvas holds the "Background" it finds by name and the story screen
	// (TutorialPrefabScreen) it looks up.
	static void FillStartScenePrefabs()
	{
		Type start = GameType("StartSceneManager"), intro = GameType("IntroTutorialManager"), storyScreen = GameType("TutorialPrefabScreen");
		if (start == null || intro == null || storyScreen == null)
		{
			return;
		}
		Component manager = (Component)Resources.Load("Prefabs/IntroTutorial", intro);
		// The prefabs its fields name (its canvas, camera and overlay) are prefabs of their own: no part of it nor
		// of the scene.
		foreach (string name in new[] { "introTutorialCanvasPrefab", "introTutorialCameraPrefab", "overlayCanvasPrefab" })
		{
			GameObject part = (GameObject)intro.GetField(name).GetValue(manager);
			if (part.transform.parent == manager.transform)
			{
				intro.GetField(name).SetValue(manager, Resources.Load<GameObject>("Prefabs/" + name));
				UnityEngine.Object.DestroyImmediate(part);
			}
		}
		GameObject canvas = (GameObject)intro.GetField("introTutorialCanvasPrefab").GetValue(manager);
		Child(canvas, "Background");
		// The overlay is a canvas too: the hints it places (the intro's affinity dialogs) are UI objects.
		GameObject overlay = (GameObject)intro.GetField("overlayCanvasPrefab").GetValue(manager);
		overlay.AddComponent<RectTransform>();
		// Its back button (a lesson's way back to the village) and its screen-wide button (a tap to go on), on the
		// overlay's own fields; its prompts' texts stand in the prompts that the lessons hide (the arrow's text box in
		// the arrow, the tap-to-attack and use-your-skill bubbles in theirs, the properties dialog's strong and weak hints
		// in it, the focus's text box in the focus); the prompts and buttons that a lesson shows start hidden.
		overlay.GetComponent(GameType("IntroTutorialOverlay"));
		PrefabContent.Apply(overlay, "wire specialActionBack Button.onClick IntroTutorialOverlay.ButtonBack\nwire overlayButton Button.onClick IntroTutorialOverlay.ButtonOverlayPressed"
			+ "\nunder arrowGeneralText arrowGeneralTextBox\nunder arrowGeneralTextBox arrowGeneral\nunder zoopTapToAttack tapToAttack\nunder zoopUseAoeTextHead zoopUseAoe\nunder zoopUseAoeTextBody zoopUseAoe"
			+ "\nunder specialActionPropertyDialog_Strong specialActionPropertyDialog\nunder specialActionPropertyDialog_Weak specialActionPropertyDialog"
			+ "\nunder txtFocusGradient focusGradientTextContainer\nunder focusGradientTextContainer focusGradient"
			+ "\n" + string.Join("\n", new[] { "overlayButton", "tapToAttack", "zoopUseAoe", "focusGradient", "SelectEnemiesArrows", "potion", "dragHero_Map",
				"dragHero_MapFourthSlot", "dragHero_SideQuest", "specialActionKey", "specialActionKey2", "specialActionBack", "specialActionDefeatPotions",
				"specialActionPropertyWheel", "specialActionPropertyDialog", "specialActionSlot4UnlockAnim", "specialActionMap" }.Select(part => "inactive " + part)));
		GameObject story = Child(canvas, "StoryScreen");
		if (story.GetComponent(storyScreen) == null)
		{
			story.AddComponent(storyScreen);
		}
		foreach (UnityEngine.Object owner in UnityEngine.Object.FindObjectsOfType(start))
		{
			start.GetField("introTutorialPrefab").SetValue(owner, manager.gameObject);
		}
	}

	// A serialized array of owner's that the prefab fills: size parts, each a child holding the element.
	static void FillArray(Component owner, string name, Type element, int size)
	{
		FieldInfo field = owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
		if (((Array)field.GetValue(owner)).Length > 0)
		{
			return;
		}
		Array parts = Array.CreateInstance(element, size);
		for (int i = 0; i < size; i++)
		{
			parts.SetValue(Child(owner.gameObject, name + i).AddComponent(element), i);
		}
		field.SetValue(owner, parts);
	}

	static GameObject Child(GameObject parent, string name)
	{
		Transform child = parent.transform.Find(name);
		if (child != null)
		{
			return child.gameObject;
		}
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	// A type of the game or the engine by full name, or null.
	static Type GameType(string name)
	{
		foreach (Assembly assembly in new[] { typeof(GSStaticData).Assembly, typeof(GameObject).Assembly })
		{
			Type type = assembly.GetType(name);
			if (type != null)
			{
				return type;
			}
		}
		return null;
	}
}
