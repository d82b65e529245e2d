// The start, as a player runs it: the dev start screen (real_start_scene), the start scene fetching
// the endpoints, the social check, the first downloads, the login and the logged-in start, then
// the intro tutorial, which takes a new player into the intro battle and anyone else to the village.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DB;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : GameTest
{
	public StartTests()
	{
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", GameServer.Start() + "endpoints");
		Scenes.Register();
	}

	public override void Dispose()
	{
		// The game's own restart clears the statics a session leaves behind (login, settings,
		// databases, tutorial); the engine's reset then ends the scene it asks for.
		if (ServerManager.Instance != null)
		{
			StartSceneManager.RestartGame();
		}
		SocialManager.Instance.userCheckinDone = false;
		base.Dispose();
		GameServer.Stop();
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", null);
	}

	static string ActiveScene
	{
		get { return SceneManager.GetActiveScene().name; }
	}

	static bool InVillage()
	{
		return VillageManager.Instance != null && VillageManager.Instance.IsReady() && !LoadingManager.Instance.IsLoading();
	}

	// The dev start screen, its options set as a player sets them, then "start game".
	internal static void DevStart(bool newUser, bool doIntro)
	{
		if (ActiveScene != Program.FirstScene)
		{
			SceneManager.LoadScene(Program.FirstScene);
		}
		Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<DevStartManager>() != null, 10));
		PlayerLoop.RunFrame();
		DevStartManager dev = UnityEngine.Object.FindObjectOfType<DevStartManager>();
		dev.newUserToggle.isOn = newUser;
		dev.doIntroToggle.isOn = doIntro;
		dev.startGame();
	}

	// The intro by its prompts: the first tap attacks (the first wave's grub falls), then the special
	// skill on the second wave; attacks until it is won, and the intro goes on to the village, where
	// the player names himself (selectUserName) and summons; then its chapters: the Skein's two scripted
	// battles (map 2000) around the centaur's summon, the map's four missions between the heroes', goals',
	// shop's and skills' lessons; the intro ends.
	internal static void PlayIntro()
	{
		Func<bool> playersTurn = () => GameObject.Find("mSkillButtons0") != null && BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION && !IntroTutorialManager.blockCharacterSelection;
		foreach (string skill in new[] { "mSkillButtons0", "mSkillButtons1" })
		{
			Assert.True(PlayerLoop.RunUntil(playersTurn, 600), "no turn for " + skill);
			Commands.Click(skill);
			PlayerLoop.RunFrame();
		}
		Assert.True(PlayerLoop.RunUntil(() =>
		{
			if (playersTurn())
			{
				Commands.Click("mSkillButtons0");
			}
			return VillageManager.Instance != null && VillageManager.Instance.IsReady();
		}, 3000), "the intro does not reach the village");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<menu_AccountName>() != null, 900), "no name asked");
		Commands.Type("txtInputName", "Brightblade");
		Commands.Call("menu_AccountName.ButtonSave");
		// The village's first words, then a summon: the summoner, the key, the hero summoned.
		foreach (string prompt in new[] { "click m_ContinueScreenwideButton", "click m_ButtonSummon", "click SummonKey_201" })
		{
			PlayerLoop.RunFrames(60);
			Commands.Run(prompt);
		}
		Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<subMenu_SummonResult>() != null, 300), "no hero summoned");
		Commands.Call("subMenu_SummonResult.ButtonOkay");
		// The Skein's first battle (its affinity hints), the centaur's key summoned, the second (its heal).
		PlayTutorialBattle(105);
		Assert.True(PlayerLoop.RunUntil(Prompted, 300), "no centaur's words");
		foreach (string prompt in new[] { "click m_ContinueScreenwideButton", "click m_ButtonSummon", "click SummonKey_213" })
		{
			Commands.Run(prompt);
			PlayerLoop.RunFrames(60);
		}
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.GetUnitByClassID(155) != null, 300), "no centaur summoned");
		PlayTutorialBattle(106);
		// The map: its first mission, fought by the player.
		Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("m_ButtonMap") != null, 300), "no map's prompt");
		foreach (string prompt in new[] { "click m_ButtonMap", "click m_MissionPanelPrefab(Clone)/m_SelectButton", "click m_ButtonFight", "click subMenu_HeroPicker(Clone)/m_ButtonFight" })
		{
			Commands.Run(prompt);
			PlayerLoop.RunFrames(30);
		}
		PlayBattle(101);
		// The heroes: Tim's screen, the experience potion the Skein gave used on him.
		Assert.True(PlayerLoop.RunUntil(() => IntroTutorialManager.Instance.debugMostRecentStep.StartsWith("heroes_open"), 600), "no heroes' prompt");
		PlayerLoop.RunFrames(30);
		foreach (string prompt in new[] { "click m_ButtonHeroes", "click m_ButtonExp", "click listItem_ExpCrystal(Clone)/m_Button" })
		{
			Commands.Run(prompt);
			PlayerLoop.RunFrames(30);
		}
		// The day's goals: the first one reached, its reward collected.
		Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("m_ButtonGoals") != null && IntroTutorialManager.Instance.debugMostRecentStep.StartsWith("goals_open"), 600), "no goals' prompt");
		foreach (string prompt in new[] { "click m_ButtonGoals", "click m_CollectButton" })
		{
			PlayerLoop.RunFrames(30);
			Commands.Run(prompt);
		}
		// The shop: a key bought with coins.
		Assert.True(PlayerLoop.RunUntil(() => IntroTutorialManager.Instance.debugMostRecentStep.StartsWith("store_open") && VillageManager.Instance.AtVillageHome(), 1500), "no shop's prompt");
		foreach (string prompt in new[] { "click m_ButtonStore", "click StoreItem_3", "click m_ButtonBuy" })
		{
			PlayerLoop.RunFrames(30);
			Commands.Run(prompt);
		}
		// The map again: the next mission, the centaur added to the team, the fight.
		Assert.True(PlayerLoop.RunUntil(() => IntroTutorialManager.Instance.debugMostRecentStep.StartsWith("map2_open") && VillageManager.Instance.AtVillageHome(), 1500), "no map's second prompt");
		foreach (string prompt in new[] { "click m_ButtonMap", "click m_ButtonFight", "click Hero_155", "click subMenu_HeroPicker(Clone)/m_ButtonFight" })
		{
			PlayerLoop.RunFrames(30);
			Commands.Run(prompt);
		}
		PlayBattle(102);
		// A hero's skills: Tim's opened from the heroes, then the words on them.
		Assert.True(PlayerLoop.RunUntil(() => IntroTutorialManager.Instance.debugMostRecentStep.StartsWith("skills_hero") && VillageManager.Instance.AtVillageHome(), 900), "no skills' prompt");
		foreach (string prompt in new[] { "click m_ButtonHeroes", "click Hero_86", "click m_ButtonSkills" })
		{
			PlayerLoop.RunFrames(30);
			Commands.Run(prompt);
		}
		Assert.True(PlayerLoop.RunUntil(Prompted, 300), "no words on the skills");
		Commands.Click("m_ContinueScreenwideButton");
		PlayerLoop.RunFrames(30);
		Commands.Click("overlayCanvasPrefab(Clone)/specialActionBack");
		// The map's third and fourth missions, each with the team the picker holds.
		foreach (int battleID in new[] { 103, 107 })
		{
			Assert.True(PlayerLoop.RunUntil(() => IntroTutorialManager.Instance.debugMostRecentStep.StartsWith("map" + (battleID == 103 ? 3 : 4) + "_open") && VillageManager.Instance.AtVillageHome(), 900), "no map's prompt for " + battleID);
			foreach (string prompt in new[] { "click m_ButtonMap", "click m_ButtonFight", "click subMenu_HeroPicker(Clone)/m_ButtonFight" })
			{
				PlayerLoop.RunFrames(30);
				Commands.Run(prompt);
			}
			PlayBattle(battleID);
		}
		Assert.True(PlayerLoop.RunUntil(() => !IntroTutorialManager.isTutorial, 900), "the intro does not end: " + IntroTutorialManager.Instance.debugMostRecentStep);
		// The reward's cards close by themselves: the village's home.
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.Instance.AtVillageHome(), 1500), "the goal's reward does not close");
		Assert.Equal("Brightblade", BlitzHelper.currentUser.GetUsername());
	}

	static bool Prompted()
	{
		return GameObject.Find("m_ContinueScreenwideButton") != null;
	}

	// A scripted battle of the intro, after its words.
	static void PlayTutorialBattle(int battleID)
	{
		Assert.True(PlayerLoop.RunUntil(Prompted, 300), "no words before battle " + battleID);
		PlayerLoop.RunFrames(30);
		Commands.Click("m_ContinueScreenwideButton");
		PlayBattle(battleID);
	}

	// The battle by taps: its words, the tutorial's hints, the heal while asked for, attacks; won, back to the village.
	static void PlayBattle(int battleID)
	{
		Assert.True(PlayerLoop.RunUntil(() => BattleInitData.GetBattleID() == battleID && BattleManager.Instance() != null, 900), "no battle " + battleID);
		Assert.True(PlayerLoop.RunUntil(() =>
		{
			if (Prompted())
			{
				if (Time.frameCount % 60 == 0)
				{
					Commands.Click("m_ContinueScreenwideButton");
				}
			}
			else if (Time.frameCount % 60 == 0)
			{
				// A tap on the screen (then its release): the affinity hints, the heroes' words.
				Commands.Run("tap");
			}
			else if (BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION && (IntroTutorialManager.hideAutoSkillDescription || !IntroTutorialManager.blockCharacterSelection) && Time.frameCount % 30 == 15)
			{
				// The heal while the tutorial asks for it, else an attack (two taps: the skill, then its target).
				Commands.Click(IntroTutorialManager.hideAutoSkillDescription ? "mSkillButtons1" : "mSkillButtons0");
			}
			return GameObject.Find("m_VillageButton") != null;
		}, 20000), "battle " + battleID + " not won");
		Commands.Click("m_VillageButton");
	}

	[Fact]
	public void ANewPlayerIsLoggedInAndGetsTheIntroBattle()
	{
		List<string> scenes = new List<string>();
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => scenes.Add(scene.name);
		SceneManager.sceneLoaded += onLoaded;
		try
		{
			DevStart(true, true);
			Assert.True(PlayerLoop.RunUntil(() => scenes.Contains(BattleManager.BATTLE_SCENE_BUNDLE), 1200), "no intro battle: " + string.Join(", ", scenes));
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}
		// The dev start, the endpoints, the social check, the first downloads, the login, the
		// logged-in start, the intro battle.
		Assert.Equal(new[] { Program.FirstScene, "StartScene", "SocialAccountCheck", "StartScene", "LoginScene", "StartScene", BattleManager.BATTLE_SCENE_BUNDLE }, scenes.Take(7));
		Assert.True(LoginManager.loggedIn);
		Assert.Equal(BlitzPlayerPrefs.GetInt(LoginManager.USER_ID_KEY), BlitzHelper.currentUser.ID);
		Assert.Equal(100, BattleInitData.GetBattleID());
		Assert.Equal(2000, BattleInitData.map.ID);
		Assert.Equal(GSAchievement.data.Count, AchievementManager.Instance.GetActiveAchievementsAsQuests().Count);
		Assert.Contains(AnalyticsManager.Instance.events, e => e.EventName == "endpoints");
		// The loading screen showed its progress once the language had loaded.
		Assert.EndsWith("%", LoadingManager.Instance.bigLoadingText.text);

		PlayIntro();
		// Won: no first-defeat tutorial (its key 168); each key counted once, as the server counts it.
		PlayerLoop.RunFrames(30);
		Assert.True(BlitzHelper.currentUser.HasKey(BattleDB.GetBattleByID(107).winKey), "Forest 4 not won in the intro");
		Assert.False(BlitzHelper.currentUser.HasKey(168));
		Assert.All(BlitzHelper.currentUser.keys.Values, n => Assert.Equal(1, n));
		// The summoner opened again: its review, by its prompt.
		Commands.Click("m_ButtonSummon");
		PlayerLoop.RunFrames(60);
		Assert.True(IntroTutorialManager.isTutorial, "no summoner review");
		Commands.Click("m_ContinueScreenwideButton");
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.HasKey(177), 300), "the summoner review does not end");
	}

	// After the intro, the map opened: the hard mode lesson (Forest 4 won), then the quick loot lesson on
	// Forest 1 (won in the intro), by their prompts, then the map closed to the village at home; at level 5,
	// Caves 1 in the hero picker: the fourth slot lesson, then the properties lesson.
	[Fact]
	public void AfterTheIntroTheMapBringsItsLessons()
	{
		DevStart(true, true);
		Assert.True(PlayerLoop.RunUntil(() => BattleManager.Instance() != null, 1200), "no intro battle");
		PlayIntro();
		float stamina = Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina();
		PlayQuickLootLesson();
		// Forest 1 quick looted (its cost spent), the lesson's key held.
		Assert.Equal(stamina - BattleDB.GetQuickLootCost(101), Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina(), 2);
		Assert.True(BlitzHelper.currentUser.HasKey(200));
		Assert.True(BlitzHelper.currentUser.HasKey(175), "no hard mode lesson");
		// The map closed after its lessons: the village at home.
		Commands.Click("m_CloseButton");
		PlayerLoop.RunFrames(30);
		Assert.True(VillageManager.Instance.AtVillageHome());

		// Level 5; the lessons due by then besides it (the rank-up's, the arena's, the side quests') done.
		ServerManager.Instance.SendMSG_addKeys(new[] { 167, 170, 171, 173, 191, 192, 193, 194, 195, 196 }, true);
		ServerManager.Instance.SendMSG_giveUserExp(AccountLevelDB.ExpToLevel(5));
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.GetLevel() == 5 && BlitzHelper.currentUser.HasKey(170), 100));
		subMenu_HeroPicker picker = BattleFlowTests.PickMission(203);
		Assert.True(IntroTutorialManager.isTutorial, "no fourth slot lesson");
		Assert.True(PlayerLoop.RunUntil(Prompted, 300), "no words on the fourth slot");
		Commands.Click("m_ContinueScreenwideButton");
		PlayerLoop.RunFrames(30);
		Assert.Equal(subMenu_HeroPicker.INVALID_ID, picker.GetSelectedUnits()[3]);
		Character hero = BlitzHelper.currentUser.units.Values.First(x => !picker.GetSelectedUnits().Contains(x.unitID));
		Commands.Click("Hero_" + hero.classID);
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.HasKey(176), 300), "the fourth slot lesson does not end");
		Assert.Equal(hero.unitID, picker.GetSelectedUnits()[3]);
		// The properties' wheel, tapped away; the opponents' properties shown by the info button.
		PlayerLoop.RunFrames(30);
		Commands.Click("overlayCanvasPrefab(Clone)/overlayButton");
		PlayerLoop.RunFrames(30);
		Commands.Click("m_InfoButton");
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.HasKey(174), 300), "the properties lesson does not end");
		// The speed lesson's battle (Caves 1) still to come: not passed over as won.
		Assert.False(BlitzHelper.currentUser.HasKey(202), "the speed lesson is passed over");
	}

	// The map opened after the intro: the hard mode lesson, then the quick loot lesson, by their prompts; its
	// reward's cards close by themselves.
	internal static void PlayQuickLootLesson()
	{
		foreach (string prompt in new[] { "click m_ButtonMap", "click m_ButtonHard", "click m_QuickButton", "click m_ButtonStart" })
		{
			Commands.Run(prompt);
			PlayerLoop.RunFrames(30);
		}
		Assert.True(PlayerLoop.RunUntil(() => !IntroTutorialManager.isTutorial, 1500), "the quick loot lesson does not end");
	}

	// After the intro, a lost story battle: back in the village, the first-defeat tutorial.
	[Fact]
	public void AfterTheIntroALostBattleBringsTheFirstDefeatTutorial()
	{
		DevStart(true, true);
		Assert.True(PlayerLoop.RunUntil(() => BattleManager.Instance() != null, 1200), "no intro battle");
		PlayIntro();
		PlayQuickLootLesson();
		ServerManager.Instance.SendMSG_addKey(BattleDB.GetBattleByID(402).needKey, true);
		PlayerPrefs.SetInt(menu_BattleOptions.GAME_AUTOBATTLE_KEY, 1);
		// One hero alone against it.
		for (int i = 0; i < subMenu_HeroPicker.MAX_UNITS; i++)
		{
			PlayerPrefs.SetInt(string.Format(subMenu_HeroPicker.REMEMBER_SELECTED_UNIT_KEY, i), i == 0 ? BlitzHelper.currentUser.GetUnitByClassID(183).unitID : subMenu_HeroPicker.INVALID_ID);
		}
		BattleFlowTests.Fight(BattleFlowTests.PickMission(402));
		Assert.False(BattleInitData.lastBattleWon);
		Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<DefeatSequence>() != null, 300));
		UnityEngine.Object.FindObjectOfType<DefeatSequence>().ButtonMap();
		Assert.True(PlayerLoop.RunUntil(() => IntroTutorialManager.isConditionalTutorial, 900), "no first-defeat tutorial");
		PlayerLoop.RunFrames(30);
		Commands.Click("m_ContinueScreenwideButton");
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.HasKey(168), 300), "the first-defeat tutorial does not end");
	}

	// The side quest tutorial, met at level 3 after the intro, by its prompts.
	[Fact]
	public void TheSideQuestTutorialRunsByItsPrompts()
	{
		DevStart(true, true);
		Assert.True(PlayerLoop.RunUntil(() => BattleManager.Instance() != null, 1200), "no intro battle");
		PlayIntro();
		ServerManager.Instance.SendMSG_giveUserExp(50);
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.GetLevel() == 3, 100));
		Assert.True(IntroTutorialManager.ConditionalTutorialsCheck());
		// The tutorials due before it (the rank-up's: no steps) pass first.
		PlayerLoop.RunFrames(60);
		long crowns = CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE);
		foreach (string prompt in new[] { "click m_ButtonQuests", "call SideQuestFrame.PickQuestClicked", "click VillageManager/m_MenuParent/menu_SideQuests(Clone)/questListGO/QuestListItemSpawn/SideQuestListItem(Clone)/button", "call submenu_sideQuestTeamSelect.ButtonAutoTeam",
			"call submenu_sideQuestTeamSelect.FightButtonClicked", "click questListButton", "click progressButton", "call SideQuestFrame.SpeedUpClicked" })
		{
			Commands.Run(prompt);
			PlayerLoop.RunFrames(30);
		}
		// Nat's tutorial quest, sped up for free; its time is up by the server's clock, which the
		// client's follows in whole seconds.
		menu_SideQuests menu = VillageManager.TryGetMenu<menu_SideQuests>();
		Assert.Equal(5, menu.questFrames[0].currentUserSideQuest.sideQuestID);
		Assert.True(PlayerLoop.RunUntil(() => { System.Threading.Thread.Sleep(5); return menu.questFrames[0].currentUserSideQuest.complete == 1; }, 600), "not completed");
		Assert.Equal(crowns, CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE));
		// The chest's reward cards show, then close by themselves; the tutorial's last words.
		Commands.Click("openChestButton");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<RewardSequenceScreen>() != null, 100), "no rewards");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<RewardSequenceScreen>() == null, 1500), "the rewards do not close");
		PlayerLoop.RunFrames(60);
		Commands.Click("m_ContinueScreenwideButton");
		Assert.True(PlayerLoop.RunUntil(() => !IntroTutorialManager.isTutorial, 300), "the tutorial does not end");
		Assert.All(new[] { 191, 192, 193, 194 }, key => Assert.True(BlitzHelper.currentUser.HasKey(key), "no key " + key));
	}

	[Fact]
	public void WithoutTheIntroANewPlayerGetsLevelFiveAndTheIntroMapsWinsAndReachesTheVillage()
	{
		DevStart(true, false);
		Assert.True(PlayerLoop.RunUntil(InVillage, 1200), "no village, in " + ActiveScene);

		LocalUser user = BlitzHelper.currentUser;
		Assert.True(AccountLevelDB.GetAccountLevel(user.exp) >= 5, "exp " + user.exp);
		foreach (BattleDB.BattleDBItem battle in BattleDB.GetAllBattles().Values.Where(b => b.mapID == 2000))
		{
			Assert.True(user.HasKey(battle.winKey), "no win key " + battle.winKey);
		}
		Assert.True(user.HasKey(IntroTutorialManager.KEY_TUTORIAL_END_1));
		Assert.True(IntroTutorialManager.IsIntroductoryTutorialComplete());
		Assert.False(IntroTutorialManager.isTutorial);
		Assert.Equal(GameState.Village, GameStateManager.GetGameState());
		Assert.Contains(AnalyticsManager.Instance.events, e => e.EventName == "load_screen");

		// A later loading screen shows a tip.
		PostBattleClearManager.Instance.EnterVillage();
		Assert.True(PlayerLoop.RunUntil(() => LoadingManager.Instance.loadingTip.text != "", 30), "no tip");
		Assert.Contains(LoadingManager.Instance.loadingTip.text, GSLoadingTip.data.Values.Select(t => t.localizedText));
		Assert.True(PlayerLoop.RunUntil(InVillage, 300));
	}

	[Fact]
	public void AReturningPlayerLogsBackInWithHisItemsAndStaminaAfterARestart()
	{
		DevStart(true, false);
		Assert.True(PlayerLoop.RunUntil(InVillage, 1200), "no village, in " + ActiveScene);
		int userID = BlitzHelper.currentUser.ID;
		int itemID = GSItem.data.Values.First(i => !BlitzHelper.currentUser.items.ContainsKey(i.ID)).ID;
		bool added = false, started = false;
		ServerManager.Instance.SendMSG_addItem(itemID, 3, false, response => added = response.success);
		// A battle's start spends its stamina.
		BattleStart.BattleStartAuthentication(101, BlitzHelper.currentUser.units.Keys.Take(1).ToList(), () => started = true);
		Assert.True(PlayerLoop.RunUntil(() => added && started, 100));
		float stamina = Singleton<StaminaManager>.Instance.GetStamina();

		StartSceneManager.RestartGame();
		Assert.True(PlayerLoop.RunUntil(() => ActiveScene == Program.FirstScene, 10));
		Assert.False(LoginManager.loggedIn);
		Assert.Null(BlitzHelper.currentUser);

		DevStart(false, true);
		Assert.True(PlayerLoop.RunUntil(InVillage, 1200), "no village, in " + ActiveScene);
		Assert.Equal(userID, BlitzHelper.currentUser.ID);
		Assert.Equal(3, BlitzHelper.currentUser.items[itemID]);
		Assert.Equal(stamina, Singleton<StaminaManager>.Instance.GetStamina());
		Assert.False(IntroTutorialManager.isIntroBattle);
	}

	[Fact]
	public void AnEndpointsFileWithoutAGameServerStopsInTheStartScene()
	{
		string endpoints = Path.Combine(dataDir, "endpoints.json");
		File.WriteAllText(endpoints, "{\"gameServer\": \"\", \"assetBundleLocation\": \"\", \"jsonLocation\": \"\", \"enviroment\": \"dev\"}");
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", new Uri(endpoints).AbsoluteUri);

		DevStart(true, true);
		PlayerLoop.RunFrames(200);
		Assert.Equal("StartScene", ActiveScene);
		Assert.True(string.IsNullOrEmpty(Settings.serverAddress));
		Assert.False(SocialManager.Instance.userCheckinDone);
		Assert.False(LoginManager.loggedIn);
		Assert.True(LoadingManager.Instance.IsLoading());
	}
}
