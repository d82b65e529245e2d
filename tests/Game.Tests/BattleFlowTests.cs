// A story battle as a player plays it: from the village to the map, a mission, the hero picker and the
// fight, the battle run by the real BattleManager on the player loop (auto battle), the battle-over
// message and the rewards on the player, and back to the village; a lost battle; the Battle Tester.
// Then the rules they rest on: the server's refusals, the copies the battle fights with, the map's
// open locations and the hero picker's team.
using System;
using System.Collections.Generic;
using System.Linq;
using DB;
using ServerObjects;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BattleFlowTests : GameTest
{
	/// <summary>
	/// Runs before every test, since xUnit makes a new instance of the class for each one. It
	/// builds the data from the Bundles folder, starts the game server and points
	/// GAME_ENDPOINTS_URL at that server's endpoints path, then registers the scenes. The game
	/// reads the variable, so it has to be set before any test loads a scene.
	/// </summary>
	public BattleFlowTests()
	{
		BinData.Build(System.IO.Path.Combine(Application.dataPath, "Bundles"));
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", GameServer.Start() + "endpoints");
		Scenes.Register();
	}

	/// <summary>
	/// A restart is needed only if a ServerManager was ever made. userCheckinDone sits on a
	/// singleton reached through a static Instance, so it outlives this test object and is cleared
	/// here for the next test. The base teardown runs before the server stops, and the variable is
	/// set to null last.
	/// </summary>
	public override void Dispose()
	{
		if (ServerManager.Instance != null)
		{
			StartSceneManager.RestartGame();
		}
		SocialManager.Instance.userCheckinDone = false;
		base.Dispose();
		GameServer.Stop();
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", null);
	}

	static bool InVillage()
	{
		// All three parts are needed: the manager can exist before it reports ready, and a load
		// can still be running after that.
		return VillageManager.Instance != null && VillageManager.Instance.IsReady() && !LoadingManager.Instance.IsLoading();
	}

	static bool InBattle()
	{
		// The scene name alone would match while the battle is still setting up. The BattleManager
		// must exist and have loadingComplete set before a test may touch the battle.
		return SceneManager.GetActiveScene().name == BattleManager.BATTLE_SCENE_BUNDLE && BattleManager.Instance() != null && BattleManager.Instance().loadingComplete;
	}

	// A new player past the intro, in the village; the battles start on auto.
	static LocalUser EnterVillage()
	{
		SceneManager.LoadScene(Program.FirstScene);
		// RunUntil gives false when its limit passes before the condition holds. Wrapping each
		// wait in Assert.True makes the test fail at the wait that timed out rather than at a
		// later step.
		Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<DevStartManager>() != null, 10));
		PlayerLoop.RunFrame();
		DevStartManager dev = UnityEngine.Object.FindObjectOfType<DevStartManager>();
		// A new account with the intro off goes straight to the village, which the wait below
		// expects. The intro test starts through StartTests.DevStart instead.
		dev.newUserToggle.isOn = true;
		dev.doIntroToggle.isOn = false;
		dev.startGame();
		// The limit of 1200 covers the whole start up to the village. If it fails, the message
		// names the scene that was reached.
		Assert.True(PlayerLoop.RunUntil(InVillage, 1200), "no village, in " + SceneManager.GetActiveScene().name);
		// Auto battle is kept in PlayerPrefs, so every fight started after this plays itself.
		// Fight asserts that it is on.
		PlayerPrefs.SetInt(menu_BattleOptions.GAME_AUTOBATTLE_KEY, 1);
		// Tests read this user's fields before and after a battle, and one asserts the same object
		// is still current back in the village.
		return BlitzHelper.currentUser;
	}

	static ServerObj_Response Send(Action<Action<ServerObj_Response>> message)
	{
		// Turns a callback-style server call into a blocking one. The callback stores the
		// response, and the loop runs with a limit of 100 until it is set. A callback given null
		// looks the same as no answer and fails the Assert.
		ServerObj_Response answer = null;
		message(response => answer = response);
		Assert.True(PlayerLoop.RunUntil(() => answer != null, 100));
		return answer;
	}

	// The map opened from the village, on the battle's mission, and the hero picker for it.
	internal static subMenu_HeroPicker PickMission(int battleID)
	{
		VillageManager.Instance.ButtonMap();
		PlayerLoop.RunFrames(5);
		// The NotNull check fails the test if the map menu is not there after five frames.
		menu_Map map = VillageManager.TryGetMenu<menu_Map>();
		Assert.NotNull(map);
		// TutorialSelectBattle gives false for a battle whose location is closed, as the map test
		// below shows for 203. The message names the battle.
		Assert.True(map.TutorialSelectBattle(battleID), "no mission for battle " + battleID);
		PlayerLoop.RunFrames(5);
		Assert.Equal(battleID, map.GetMission().m_BattleID);
		map.ButtonFight();
		PlayerLoop.RunFrames(2);
		// After the map's fight button, the picker must be shown and set to the same battle, since
		// its own fight button starts that mission.
		Assert.True(map.heroPicker.gameObject.activeInHierarchy);
		Assert.Equal(battleID, map.heroPicker.m_SelectedMission.m_BattleID);
		return map.heroPicker;
	}

	// Fights with the picker's team, on auto, until the server has answered the battle's end.
	internal static void Fight(subMenu_HeroPicker picker)
	{
		picker.ButtonFight();
		// The limit of 600 covers loading the battle scene.
		Assert.True(PlayerLoop.RunUntil(InBattle, 600), "no battle, in " + SceneManager.GetActiveScene().name);
		Assert.Equal(GameState.Battle, GameStateManager.GetGameState());
		// Nothing in these tests gives turn input, so without auto battle the long wait below
		// could never end. It is checked first for that reason.
		Assert.True(menu_BattleOptions.IsAutoBattleOn());
		// A map with a rule shows it first; the player taps it away.
		Tooltip rule = BattleUIManager.Instance().mapRulePanel;
		// currentWave is below 0 until the first wave starts. The wait therefore ends at wave 0 or
		// when the rule panel opens, whichever comes first.
		Assert.True(PlayerLoop.RunUntil(() => BattleManager.Instance().currentWave >= 0 || rule.IsOpen(), 600));
		// The panel must be open exactly when the map has a rule to show. CloseTooltip is then
		// called either way.
		Assert.Equal(BattleInitData.map.HasRuleToShow(), rule.IsOpen());
		rule.CloseTooltip();
		// A story shown on the way is tapped through.
		Assert.True(PlayerLoop.RunUntil(() => TapStory() && BattleManager.IsBattleOver() && ServerAnswered(), 30000), "the battle did not end: wave " + BattleManager.Instance().currentWave);
	}

	static StoryPopup Story()
	{
		// Passing true also finds the popup while it is inactive, so Story() never returns null
		// just because no story is showing. Callers test activeSelf instead.
		return PopupManager.Instance().GetComponentInChildren<StoryPopup>(true);
	}

	// Taps the story popup on, if one is shown; true, for the conditions it joins.
	static bool TapStory()
	{
		if (Story().gameObject.activeSelf)
		{
			Commands.Click("m_ContinueScreenwideButton");
		}
		// Always true, so inside an && it never ends a wait or holds one back. It comes first in
		// each condition, so a showing story is tapped on every check.
		return true;
	}

	static bool ServerAnswered()
	{
		// Either flag ends Fight's wait: the battle-over response for a won battle, or the defeat
		// screen for a lost one. The lost-battle test goes through Fight as well.
		return BattleUIManager.Instance().BattleOverResponseReceived || BattleUIManager.Instance().defeatSequence.gameObject.activeSelf;
	}

	[Fact]
	public void AStoryBattleWonFromTheMapGivesItsRewardsAndGoesBackToTheVillage()
	{
		LocalUser user = EnterVillage();
		BattleDB.BattleDBItem battle = BattleDB.GetBattleByID(101);
		Assert.False(user.HasKey(battle.winKey));
		long coins = user.currency[2];
		Dictionary<int, int> exp = user.units.ToDictionary(u => u.Key, u => u.Value.GetExperience());
		// These are the values before the fight: coins from currency slot 2, each unit's
		// experience by unit key, and the first-win item count, or 0 if the player holds none.
		int firstWinItem = user.items.TryGetValue(battle.reward.firstWinItemID, out int n) ? n : 0;

		subMenu_HeroPicker picker = PickMission(101);
		// INVALID_ID marks an empty slot. The filled slots form the team, and only those units may
		// gain experience.
		int[] team = picker.GetSelectedUnits().Where(id => id != subMenu_HeroPicker.INVALID_ID).ToArray();
		Assert.NotEmpty(team);
		Fight(picker);

		// Won, reported, and rewarded once: the win key, the first-win item, coins and unit experience.
		Assert.True(BattleManager.DidPlayerWin());
		Assert.True(BattleInitData.lastBattleWon);
		Assert.True(user.HasKey(battle.winKey));
		Assert.Equal(firstWinItem + 1, user.items[battle.reward.firstWinItemID]);
		// The coins won are the sum of BattleOverData's currency entries of type 2. They must lie
		// in the reward range and equal the player's change exactly, so the report and the balance
		// agree.
		int coinsWon = BattleOverData.currencyGained.Where(c => c.currencyType == 2).Sum(c => c.amount);
		Assert.InRange(coinsWon, battle.reward.minCurrency, battle.reward.maxCurrency);
		Assert.Equal(coins + coinsWon, user.currency[2]);
		foreach (int unitID in team)
		{
			int gained = user.units[unitID].GetExperience() - exp[unitID];
			Assert.InRange(gained, battle.reward.minExp, battle.reward.maxExp);
			Assert.Equal(gained, BattleOverData.unitExpGained[unitID]);
		}
		// Units left out of the team must keep exactly the experience they had before.
		foreach (int unitID in exp.Keys.Except(team))
		{
			Assert.Equal(exp[unitID], user.units[unitID].GetExperience());
		}
		Assert.True(BattleUIManager.Instance().rewardSequencePVE.gameObject.activeSelf);

		// The reward screen's village button: back home, the rewards still on the player.
		UnityEngine.Object.FindObjectOfType<RewardSequencePVE>().ButtonVillage();
		Assert.True(PlayerLoop.RunUntil(InVillage, 600), "no village, in " + SceneManager.GetActiveScene().name);
		Assert.Equal(GameState.Village, GameStateManager.GetGameState());
		// Assert.Same checks that the village holds the same user object, not a reloaded one, so
		// the checks below read the values the battle changed.
		Assert.Same(user, BlitzHelper.currentUser);
		Assert.Equal(coins + coinsWon, user.currency[2]);
		Assert.True(user.HasKey(battle.winKey));
		Assert.True(BattleDB.BattleIsUnlocked(102));
	}

	[Fact]
	public void ABeatenBattleQuickLootedFromTheMapSpendsItsCostGivesItsRewardsAndCountsForItsGoal()
	{
		const int QUICK_LOOT_GOAL = 11;     // QuestDB_DailyQuests: quick loot 2 battles
		LocalUser user = EnterVillage();
		BattleDB.BattleDBItem battle = BattleDB.GetBattleByID(101);
		VillageManager.Instance.ButtonMap();
		PlayerLoop.RunFrames(5);
		menu_Map map = VillageManager.TryGetMenu<menu_Map>();
		Assert.True(map.TutorialSelectBattle(battle.ID));
		// Without the win key the quick button is hidden. The key is therefore added, and the
		// battle selected again after it is held, before m_QuickButton is clicked.
		Assert.False(map.m_QuickButton.activeSelf);

		// Beaten (its win key held): its quick button shows the panel, whose start takes the rewards.
		ServerManager.Instance.SendMSG_addKey(battle.winKey, true);
		Assert.True(PlayerLoop.RunUntil(() => user.HasKey(battle.winKey), 100));
		map.TutorialSelectBattle(battle.ID);
		QuickLootStaminaManager stamina = Singleton<QuickLootStaminaManager>.Instance;
		float held = stamina.GetQuickLootStamina();
		long coins = user.currency[2];
		Commands.Click("m_QuickButton");
		Assert.True(map.m_QuickLoot.activeSelf);
		Commands.Click("m_ButtonStart");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<RewardSequenceScreen>() != null, 100), "no rewards shown");
		// Stamina falls by exactly quickLootCost and coins rise within the reward range. Quick
		// loot does not give the first-win item.
		Assert.Equal(held - battle.quickLootCost, stamina.GetQuickLootStamina());
		Assert.InRange(user.currency[2] - coins, battle.reward.minCurrency, battle.reward.maxCurrency);
		Assert.False(user.items.ContainsKey(battle.reward.firstWinItemID));
		// Progress is kept as a fraction: one quick loot out of the goal's two gives 1 / 2 = 0.5.
		Assert.Equal(0.5f, user.activeQuests.Single(q => q.questID == QUICK_LOOT_GOAL).progress);
	}

	[Fact]
	public void ALocationWithoutHardMissionsShowsItsEasyOnesAfterAHardOne()
	{
		EnterVillage();
		ServerManager.Instance.SendMSG_addKey(BattleDB.GetBattleByID(115).needKey, true);
		// Adding 115's needKey must open both 115 and 203. The wait checks both before the map
		// opens.
		Assert.True(PlayerLoop.RunUntil(() => BattleDB.BattleIsUnlocked(115) && BattleDB.BattleIsUnlocked(203), 100));
		VillageManager.Instance.ButtonMap();
		PlayerLoop.RunFrames(5);
		menu_Map map = VillageManager.TryGetMenu<menu_Map>();
		Assert.True(map.TutorialSelectBattle(115));
		// s_SelectedDifficulty is static, so the 1 chosen with 115 would carry into the next
		// location unless the map resets it. The asserts below check that it drops to 0 and that
		// 203 is chosen.
		Assert.Equal(1, menu_Map.s_SelectedDifficulty);

		// Caves has no hard missions: its easy ones show, the first chosen.
		map.m_ButtonNextLocation.onClick.Invoke();
		Assert.Equal(2, map.GetLocation().m_ZoneID);
		Assert.Equal(0, menu_Map.s_SelectedDifficulty);
		Assert.Equal(203, map.GetMission().m_BattleID);
	}

	[Fact]
	public void AStoryPopupShowsInItsBattleAndClosesWithoutSpendingTheWinKey()
	{
		LocalUser user = EnterVillage();
		DB.StoryDB.BattleStory story = StoryDB.GetStoryEntry(101, 0, 0);
		// ButtonFight is called directly rather than through Fight, so the story is caught while
		// it shows. At that point the wave is still 0 and the battle UI's CanvasGroup is at alpha
		// 0.
		PickMission(101).ButtonFight();
		Assert.True(PlayerLoop.RunUntil(() => Story().gameObject.activeSelf, 900), "no story");
		Assert.Equal(0, BattleManager.Instance().currentWave);
		Assert.Equal(0f, BattleUIManager.Instance().GetComponent<CanvasGroup>().alpha);

		// One tap an entry; the story's own key hides it from then on, the battle's win key is not given.
		for (int i = 0; i < story.storyEntry.Length; i++)
		{
			Commands.Click("m_ContinueScreenwideButton");
		}
		// The loop clicks once per element of storyEntry. One click fewer would leave the popup
		// open and fail here.
		Assert.False(Story().gameObject.activeSelf);
		Assert.Equal(1f, BattleUIManager.Instance().GetComponent<CanvasGroup>().alpha);
		// hideKey comes back through the server, hence the wait. The battle's winKey must still be
		// missing. Once hideKey is held, StoryDB reports no pre-cutscene for the same arguments.
		Assert.True(PlayerLoop.RunUntil(() => user.HasKey(story.hideKey), 100));
		Assert.False(user.HasKey(BattleDB.GetBattleByID(101).winKey));
		Assert.False(StoryDB.BattleWaveHasPreCutscene(101, 0, 0));
	}

	[Fact]
	public void ABattleCryRingsOutAsTheFightBegins()
	{
		EnterVillage();
		// Every roll speaks.
		GSStaticData<GSProperties>.ByID("global dialogue chance").value = 1f;
		// Both chances are written on the shared static data. GSStaticDataManager.Reset at the end
		// restores them for later tests.
		GSStaticData<GSProperties>.ByID("battlecry dialogue chance").value = 1f;
		PickMission(101).ButtonFight();
		DialoguePanel comment = null;
		// The assignment inside the condition keeps the first active DialoguePanel. Stories on the
		// way are tapped through.
		Assert.True(PlayerLoop.RunUntil(() => TapStory() && (comment = UnityEngine.Object.FindObjectsOfType<DialoguePanel>().FirstOrDefault(panel => panel.IsActive())) != null, 1500), "no remark");
		Assert.Equal(0, BattleManager.Instance().currentWave);
		// The remark must come at the very start of the fight, in wave 0 and round 1 of
		// characterTurnManager.
		Assert.Equal(1, BattleManager.Instance().characterTurnManager.currentRound);
		// Grub's or Tim's battle cry (GSDialogue 1, 2).
		Assert.Contains(comment.transform.Find("m_Text").GetComponent<UnityEngine.UI.Text>().text, new[] { "Grub smash!", "For the village!" });
		GSStaticDataManager.Reset();
	}

	[Fact]
	public void AfterThePlayedIntroAStoryBattleEndsOnItsRewardsAndTheVillageHasItsCamera()
	{
		StartTests.DevStart(true, true);
		// Unlike EnterVillage, this start reaches a BattleManager first, and PlayIntro then plays
		// through it.
		Assert.True(PlayerLoop.RunUntil(() => BattleManager.Instance() != null, 1200), "no intro battle");
		StartTests.PlayIntro();
		// Reaching the village is not enough here. The intro tutorial's pending and conditional
		// checks must also be clear before the quick-loot lesson is played.
		Assert.True(PlayerLoop.RunUntil(() => InVillage() && !IntroTutorialManager.pendingConditionalCheck && !IntroTutorialManager.isConditionalTutorial, 600), "the intro does not reach the village");
		StartTests.PlayQuickLootLesson();
		// The village model is in place, its camera turned off by the intro, the player's heroes idling in it.
		VillageModelAssetHandler village = VillageManager.Instance.m_assetHandler;
		Assert.True(PlayerLoop.RunUntil(() => village.m_VillageCamera != null, 30));
		Assert.Equal(3, village.m_EnvironmentManager.m_IdleCharacterLocators.Count(locator => locator.childCount == 1));

		// Set by hand, since this test does not go through EnterVillage.
		PlayerPrefs.SetInt(menu_BattleOptions.GAME_AUTOBATTLE_KEY, 1);
		Fight(PickMission(101));
		Assert.True(BattleUIManager.Instance().rewardSequencePVE.gameObject.activeSelf);
		UnityEngine.Object.FindObjectOfType<RewardSequencePVE>().ButtonVillage();
		Assert.True(PlayerLoop.RunUntil(() => InVillage() && Camera.main != null, 600), "no village camera, in " + SceneManager.GetActiveScene().name);
		// Assert.Same checks that after the return Camera.main is the village model's own camera,
		// so the camera the intro turned off is on again.
		Assert.Same(VillageManager.Instance.m_assetHandler.m_VillageCamera, Camera.main);
	}

	[Fact]
	public void AStoryBattleLostIsReportedWithoutRewardsAndTheDefeatScreenGoesBack()
	{
		LocalUser user = EnterVillage();
		BattleDB.BattleDBItem battle = BattleDB.GetBattleByID(402);
		// The way to the last battle, open; one hero alone against it.
		ServerManager.Instance.SendMSG_addKey(battle.needKey, true);
		Assert.True(PlayerLoop.RunUntil(() => user.HasKey(battle.needKey), 100));
		int weakest = user.units.Values.OrderBy(u => u.displayPower).First().unitID;
		for (int i = 0; i < subMenu_HeroPicker.MAX_UNITS; i++)
		{
			// Only the weakest unit by displayPower is remembered. Slot 0 gets it, and every other
			// slot up to MAX_UNITS gets INVALID_ID; the picker loads these keys when it opens.
			PlayerPrefs.SetInt(string.Format(subMenu_HeroPicker.REMEMBER_SELECTED_UNIT_KEY, i), i == 0 ? weakest : subMenu_HeroPicker.INVALID_ID);
		}
		long coins = user.currency[2];
		int exp = user.units[weakest].GetExperience();

		subMenu_HeroPicker picker = PickMission(402);
		// The picker must show exactly the remembered one-hero team.
		Assert.Equal(new[] { weakest }, picker.GetSelectedUnits().Where(id => id != subMenu_HeroPicker.INVALID_ID));
		Fight(picker);

		Assert.False(BattleManager.DidPlayerWin());
		Assert.False(BattleInitData.lastBattleWon);
		// Fight may return before the defeat screen is shown, hence this wait.
		Assert.True(PlayerLoop.RunUntil(() => BattleUIManager.Instance().defeatSequence.gameObject.activeSelf, 300));
		Assert.False(user.HasKey(battle.winKey));
		Assert.Equal(coins, user.currency[2]);
		// No win key is given, and the coins and the hero's experience are unchanged.
		Assert.Equal(exp, user.units[weakest].GetExperience());
		// The battle was closed on the server: ending it again is refused.
		Assert.Equal(Messages.BATTLE_NOT_STARTED, Send(done => ServerManager.Instance.SendMSG_battleOver(true, new FriendshipObj[0], null, null, 0, done)).errorCode);

		// The map button: the map, at the battle's location.
		UnityEngine.Object.FindObjectOfType<DefeatSequence>().ButtonMap();
		Assert.True(PlayerLoop.RunUntil(() => InVillage() && VillageManager.TryGetMenu<menu_Map>() != null, 600), "no map, in " + SceneManager.GetActiveScene().name);
		// Five frames let the map settle before its location is read. It must be the zone of
		// battle 402.
		PlayerLoop.RunFrames(5);
		Assert.Equal(battle.zoneID, VillageManager.TryGetMenu<menu_Map>().GetLocation().m_ZoneID);
	}

	[Fact]
	public void ReplayOnTheEndScreenOpensTheBattlesHeroPicker()
	{
		EnterVillage();
		Fight(PickMission(101));
		Assert.True(BattleManager.DidPlayerWin());

		UnityEngine.Object.FindObjectOfType<RewardSequencePVE>().ButtonReplay();
		// Replay returns to the village with the map open and its hero picker shown, set to the
		// same battle.
		Assert.True(PlayerLoop.RunUntil(() => InVillage() && VillageManager.TryGetMenu<menu_Map>() != null && VillageManager.TryGetMenu<menu_Map>().heroPicker.gameObject.activeInHierarchy, 600), "no hero picker");
		Assert.Equal(101, VillageManager.TryGetMenu<menu_Map>().heroPicker.m_SelectedMission.m_BattleID);
	}

	[Fact]
	public void AHurtEnemysHealthBarFallsToHisHealth()
	{
		EnterVillage();
		PickMission(101).ButtonFight();
		Assert.True(PlayerLoop.RunUntil(InBattle, 600), "no battle, in " + SceneManager.GetActiveScene().name);
		// Waits until any enemy's hp is below its maxHP. Stories on the way are tapped through.
		Assert.True(PlayerLoop.RunUntil(() => TapStory() && BattleManager.Instance().GetEnemyTeam().Any(e => e.character.hp < e.character.maxHP), 3000));
		BattleCharacter hurt = BattleManager.Instance().GetEnemyTeam().First(e => e.character.hp < e.character.maxHP);
		// Searches with true to include inactive objects, so m_HealthText is found in the enemy's
		// DMHealthBar even while hidden.
		UnityEngine.UI.Text health = hurt.currentUIHandler.GetComponentInChildren<DMHealthBar>(true).GetComponentsInChildren<UnityEngine.UI.Text>(true).First(t => t.name == "m_HealthText");
		// The bar can trail the hp, so its text is waited on. Both values are rounded up before
		// formatting, so an hp of 12.3 counts as 13. On failure, the message is the text shown.
		Assert.True(PlayerLoop.RunUntil(() => health.text == GameUtil.FormatNumber(Mathf.CeilToInt(hurt.character.hp)) + "/" + GameUtil.FormatNumber(Mathf.CeilToInt(hurt.character.maxHP)), 300), health.text);
	}

	[Fact]
	public void TheBattleTesterFightsTheChosenTeamsAndGoesBackWithoutAReport()
	{
		LocalUser user = EnterVillage();
		int keys = user.keys.Count;
		List<BattleDB.BattleDBItem> battles = BattleDB.GetAllBattles().Values.ToList();
		List<MapDB.MapItem> maps = MapDB.getAllMaps().Values.ToList();
		// The tester reads its choices from PlayerPrefs. The battle index is stored one past 101's
		// position in the GetAllBattles list, while the area is the plain position in the
		// getAllMaps list.
		PlayerPrefs.SetInt("BattleTesterBattleIndex", battles.FindIndex(b => b.ID == 101) + 1);
		PlayerPrefs.SetInt("BattleTesterAreaIndex", maps.FindIndex(m => m.ID == 1));
		PlayerPrefs.SetInt("BattleTesterFullAI", 1);
		PlayerPrefs.SetString("BattleTesterSlotHero0", "tim");
		PlayerPrefs.SetInt("BattleTesterSlotLevel0", 10);
		PlayerPrefs.SetString("BattleTesterSlotHero1", "kai");
		// Slots 0 and 1 hold tim and kai at level 10. The third slot is left unset, so playerTeam3
		// has no character.
		PlayerPrefs.SetInt("BattleTesterSlotLevel1", 10);

		SceneManager.LoadScene("BattleTester");
		PlayerLoop.RunFrames(2);
		menu_BattleTester tester = UnityEngine.Object.FindObjectOfType<menu_BattleTester>();
		Assert.Equal("tim", tester.playerTeam1.character.id);
		Assert.Equal(10, tester.playerTeam1.character.level);
		Assert.Null(tester.playerTeam3.character);

		tester.FightPressed();
		Assert.True(PlayerLoop.RunUntil(InBattle, 600), "no battle, in " + SceneManager.GetActiveScene().name);
		Assert.True(BattleInitData.isBattleTest);
		Assert.Equal(101, BattleInitData.GetBattleID());
		// The fight must be flagged as a test, on battle 101, with the heroes in slot order.
		Assert.Equal(new[] { "tim", "kai" }, BattleInitData.heroes.Select(h => h.id));
		Assert.True(PlayerLoop.RunUntil(BattleManager.IsBattleOver, 30000), "the battle did not end");
		// Nothing is clicked after the fight; the tester goes back to the village by itself. An
		// unchanged key count shows that the battle reported nothing to the player.
		Assert.True(PlayerLoop.RunUntil(InVillage, 600), "no village, in " + SceneManager.GetActiveScene().name);
		Assert.Equal(keys, user.keys.Count);
	}

	[Fact]
	public void TheBattleOptionsSetTheSpeedAndFleeingGoesBackWithoutAReport()
	{
		LocalUser user = EnterVillage();
		subMenu_HeroPicker picker = PickMission(101);
		picker.ButtonFight();
		Assert.True(PlayerLoop.RunUntil(InBattle, 600), "no battle, in " + SceneManager.GetActiveScene().name);
		// Starting the battle saves AUTHENTICATION_SAVED_KEY, and fleeing must remove it again.
		Assert.True(PlayerPrefs.HasKey(BattleStart.AUTHENTICATION_SAVED_KEY));

		// The speed button steps through x1, x2, x4: the time scale the battle runs at.
		Commands.Click("m_GameSpeedButton");
		Assert.Equal(2f, Core.TimeScaleManager.GetBaseTimeScale());
		Commands.Click("m_GameSpeedButton");
		Assert.Equal(4f, Time.timeScale);
		// Turning auto off writes 0 to GAME_AUTOBATTLE_KEY at once, as the next line checks.
		menu_BattleOptions.ToggleAutoBattle(false);
		Assert.False(menu_BattleOptions.IsAutoBattleOn());
		Assert.Equal(0, PlayerPrefs.GetInt(menu_BattleOptions.GAME_AUTOBATTLE_KEY));

		// Fleeing needs no confirmation. Back in the village the saved key is gone, Time.timeScale
		// is back from 4 to 1, and no win key was given.
		menu_BattleOptions.Get().FleeNoQuestionsAsked();
		Assert.True(PlayerLoop.RunUntil(InVillage, 600), "no village, in " + SceneManager.GetActiveScene().name);
		Assert.False(PlayerPrefs.HasKey(BattleStart.AUTHENTICATION_SAVED_KEY));
		Assert.Equal(1f, Time.timeScale);
		Assert.False(user.HasKey(BattleDB.GetBattleByID(101).winKey));
	}

	// ---- the rules ----

	[Fact]
	public void TheServerRefusesALockedBattleABattleWithoutStaminaAndAnEndWithoutAStart()
	{
		LocalUser user = EnterVillage();
		List<int> team = user.units.Keys.Take(1).ToList();
		BattleDB.BattleDBItem locked = BattleDB.GetBattleByID(402);
		Assert.False(user.HasKey(locked.needKey));
		// Each refusal comes back as an errorCode on the response: a battle whose needKey is
		// missing, an ID the server does not know, and a team holding the unit ID -5.
		Assert.Equal(Messages.BATTLE_LOCKED, Send(done => ServerManager.Instance.SendMSG_battleStart(locked.ID, team, done)).errorCode);
		Assert.Equal(Messages.UNKNOWN_ID, Send(done => ServerManager.Instance.SendMSG_battleStart(99999, team, done)).errorCode);
		Assert.Equal(Messages.BAD_REQUEST, Send(done => ServerManager.Instance.SendMSG_battleStart(101, new List<int> { -5 }, done)).errorCode);
		// The battle ID is set on BattleInitData, but no start is sent, so the end that follows is
		// for a battle the server never started.
		BattleInitData.SetBattleID(101);
		Assert.Equal(Messages.BATTLE_NOT_STARTED, Send(done => ServerManager.Instance.SendMSG_battleOver(true, new FriendshipObj[0], null, null, 0, done)).errorCode);

		// Each start spends the battle's stamina, which the player's stamina then shows, until what is
		// left is short of it.
		int cost = BattleDB.GetBattleStaminaCost(101);
		// The new player starts with a full bar, so the authentication must leave the maximum
		// minus one cost.
		float stamina = Singleton<StaminaManager>.Instance.GetStaminaMax() - cost;
		bool started = false;
		BattleStart.BattleStartAuthentication(101, team, () => started = true);
		Assert.True(PlayerLoop.RunUntil(() => started, 100));
		Assert.Equal(stamina, Singleton<StaminaManager>.Instance.GetStamina());
		ServerObj_Response answer;
		// Each successful start must report the running count. For example, a maximum of 30 and a
		// cost of 6 gives 24 after the authentication, then 18, 12, 6 and 0 from the loop, then a
		// refusal with 0 left, which is below 6.
		while ((answer = Send(done => ServerManager.Instance.SendMSG_battleStart(101, team, done))).success)
		{
			stamina -= cost;
			Assert.Equal(stamina, answer.stamina);
		}
		Assert.Equal(Messages.NOT_ENOUGH_STAMINA, answer.errorCode);
		Assert.True(stamina < cost);
	}

	[Fact]
	public void APlayerOutOfStaminaBuysARefillAndFights()
	{
		LocalUser user = EnterVillage();
		List<int> team = user.units.Keys.Take(1).ToList();
		// The empty body keeps sending starts until the server refuses one, which leaves too
		// little stamina for battle 101.
		while (Send(done => ServerManager.Instance.SendMSG_battleStart(101, team, done)).success)
		{
		}
		float stamina = Singleton<StaminaManager>.Instance.GetStamina();
		long crowns = user.currency[1];

		// The fight, short of stamina, opens the refill: its stamina for the store item's crowns.
		subMenu_HeroPicker picker = PickMission(101);
		picker.ButtonFight();
		PlayerLoop.RunFrames(2);
		// Two frames after the fight button, the out-of-stamina menu must be open instead of a
		// battle.
		Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_OutOfPVEStamina));
		Commands.Click("m_RefillButton");
		Assert.True(PlayerLoop.RunUntil(() => !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_OutOfPVEStamina), 200));
		Assert.Equal(stamina + DB.ItemDB.GetItem(18001).val0, Singleton<StaminaManager>.Instance.GetStamina());
		// Stamina rises by val0 of ItemDB item 18001. The currency slot 1 balance falls by the
		// type-1 cost of mp_stamina_refill.
		Assert.Equal(crowns - GSItemMultipurpose.Cost("mp_stamina_refill").m_CurrencyCosts.Single(c => c.type == 1).amount, user.currency[1]);
		// The same picker's fight now starts the battle.
		picker.ButtonFight();
		Assert.True(PlayerLoop.RunUntil(InBattle, 600), "no battle, in " + SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void TheBattleFightsWithCopiesOfTheTeamAndTheEnemiesOfItsWaves()
	{
		LocalUser user = EnterVillage();
		List<Character> team = user.units.Values.Take(2).ToList();
		ServerManager.Instance.SendMSG_addKey(BattleDB.GetBattleByID(107).needKey, true);
		Assert.True(PlayerLoop.RunUntil(() => BattleDB.BattleIsUnlocked(107), 100));
		bool entered = false;
		// The handler notes when the battle scene loads. It is removed in finally, so later scene
		// loads in other tests never reach it.
		UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => entered |= scene.name == BattleManager.BATTLE_SCENE_BUNDLE;
		SceneManager.sceneLoaded += onLoaded;
		try
		{
			// The battle is started directly, without the map or the picker.
			BattleStart.StartBattle(107, team, GameMode.Story, null);
			Assert.True(PlayerLoop.RunUntil(() => entered, 300));
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}
		Assert.Equal(107, BattleInitData.GetBattleID());
		Assert.Equal(1, BattleInitData.map.ID);
		Assert.Equal(GameMode.Story, BattleInitData.gameMode);
		Assert.Equal(team.Select(c => c.unitID), BattleInitData.heroes.Select(c => c.unitID));
		// The unit IDs match in the same order, yet no hero is one of the team's own objects, so
		// the battle works on copies.
		Assert.All(BattleInitData.heroes, copy => Assert.DoesNotContain(copy, team));
		Assert.Equal(new[] { 2, 2 }, BattleInitData.enemies.Select(wave => wave.Length));
		Assert.Equal(BattleInitChar.BossType.Boss, BattleInitData.boss.bossType);
		Assert.Equal("goblin_king", BattleInitData.boss.id);
		// StartBattle also saves the battle ID under AUTHENTICATION_SAVED_KEY.
		Assert.Equal(107, PlayerPrefs.GetInt(BattleStart.AUTHENTICATION_SAVED_KEY));
	}

	[Fact]
	public void TheMapOpensItsOpenLocationsAndThePickerTakesTheTeamByTaps()
	{
		LocalUser user = EnterVillage();
		int weakest = user.units.Values.OrderBy(u => u.displayPower).First().unitID;
		// Both orderings use displayPower, so weakest is the first unit and strongest the last.
		int strongest = user.units.Values.OrderBy(u => u.displayPower).Last().unitID;
		for (int i = 0; i < subMenu_HeroPicker.MAX_UNITS; i++)
		{
			PlayerPrefs.SetInt(string.Format(subMenu_HeroPicker.REMEMBER_SELECTED_UNIT_KEY, i), i == 0 ? weakest : subMenu_HeroPicker.INVALID_ID);
		}
		VillageManager.Instance.ButtonMap();
		PlayerLoop.RunFrames(5);
		menu_Map map = VillageManager.TryGetMenu<menu_Map>();
		Assert.True(map.m_CarouselReady);

		// Only the first location is open: the second opens with the first's last mission won.
		Assert.Equal(1, map.GetLocation().m_ZoneID);
		map.SetLocation(1);
		Assert.Equal(1, map.GetLocation().m_ZoneID);
		// SetLocation(1) must leave the map on zone 1. Battle 203, the zone-2 mission from the
		// difficulty test, cannot be selected, while 101 can.
		Assert.False(map.TutorialSelectBattle(203));
		Assert.True(map.TutorialSelectBattle(101));

		// The team last fought with; a tap on a slot's hero takes it out, a tap on a listed hero puts
		// it in the first free slot.
		map.ButtonFight();
		subMenu_HeroPicker picker = map.heroPicker;
		int none = subMenu_HeroPicker.INVALID_ID;
		// The picker loads the remembered team into its four slots.
		Assert.Equal(new[] { weakest, none, none, none }, picker.GetSelectedUnits());
		picker.GetComponent<MapHeroWindows>().m_FirstWindow.m_Button.onClick.Invoke();
		Assert.Equal(new[] { none, none, none, none }, picker.GetSelectedUnits());
		// An empty team disables the fight button. Placing one hero enables it again.
		Assert.False(picker.m_ButtonFight.interactable);
		MapHeroPanel listed = picker.m_ScrollBox.scrollRect.content.GetComponentsInChildren<MapHeroPanel>().Single(panel => panel.GetUnitID() == strongest);
		listed.m_Button.onClick.Invoke();
		Assert.Equal(new[] { strongest, none, none, none }, picker.GetSelectedUnits());
		Assert.True(picker.m_ButtonFight.interactable);
		// The hero list is rebuilt a frame later. It then shows every unit except the one placed
		// in a slot.
		PlayerLoop.RunFrame();
		Assert.Equal(user.units.Count - 1, picker.m_ScrollBox.scrollRect.content.GetComponentsInChildren<MapHeroPanel>().Length);
		Assert.DoesNotContain(picker.m_ScrollBox.scrollRect.content.GetComponentsInChildren<MapHeroPanel>(), panel => panel.GetUnitID() == strongest);

		picker.ButtonBack();
		Assert.False(picker.gameObject.activeSelf);
	}
}
