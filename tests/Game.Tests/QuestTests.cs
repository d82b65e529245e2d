// Side quests, daily goals and the daily reward, each job from the village through the game's own
// menus and client as the README's host lines run it; then the rules the server stand-in keeps.
using System;
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class QuestTests : GameTest
{
	const int SIDE_QUEST_GOAL = 6;      // QuestDB_DailyQuests: complete a side quest
	const int OTHER_GOALS_GOAL = 8;     // QuestDB_DailyQuests: collect other goals

	public QuestTests()
	{
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", GameServer.Start() + "endpoints");
		BinData.Build(System.IO.Path.Combine(Application.dataPath, "Bundles"));
		Scenes.Register();
	}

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
		LoginManager.Reset();
		Settings.serverAddress = string.Empty;
	}

	static ServerObj_Response Wait(Action<Action<ServerObj_Response>> send)
	{
		ServerObj_Response answer = null;
		send(r => answer = r);
		Assert.True(PlayerLoop.RunUntil(() => answer != null, 100), "no answer");
		return answer;
	}

	// A new player logged in (the rules need no more).
	static void Login()
	{
		LoginTests.FetchEndpoints();
		LoginTests.LoginScene();
		Assert.True(LoginManager.loggedIn);
	}

	/// <summary>
	/// A new player's start (the dev start screen, without the intro) into the village, where the
	/// day's first visit opens the daily rewards calendar (closed here unless asked to stay).
	/// </summary>
	static VillageManager StartToVillage(bool keepCalendar = false)
	{
		SceneManager.LoadScene(Program.FirstScene);
		Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<DevStartManager>() != null, 10));
		PlayerLoop.RunFrame();
		DevStartManager dev = UnityEngine.Object.FindObjectOfType<DevStartManager>();
		dev.newUserToggle.isOn = true;
		dev.doIntroToggle.isOn = false;
		dev.startGame();
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.Instance != null && VillageManager.Instance.IsReady() && !LoadingManager.Instance.IsLoading(), 1200), "no village");
		VillageManager village = VillageManager.Instance;
		Assert.True(PlayerLoop.RunUntil(() => village.GetMenu<menu_DailyRewards>(VillageManager.MenuType.Menu_DailyRewards) != null, 100), "no calendar");
		PlayerLoop.RunFrames(10);
		if (!keepCalendar)
		{
			CloseMenus(village);
		}
		return village;
	}

	/// <summary>
	/// Closes the menus the village opens by itself (the calendar, then the news and events queued
	/// after it) until none has opened for a second.
	/// </summary>
	static void CloseMenus(VillageManager village)
	{
		for (int quiet = 0, i = 0; quiet < 30 && i < 900; i++)
		{
			quiet = village.IsAnyMenuOpen() ? 0 : quiet + 1;
			village.CloseAllMenus();
			PlayerLoop.RunFrame();
		}
		Assert.False(village.IsAnyMenuOpen());
	}

	/// <summary>
	/// Runs frames until the condition holds or the seconds have passed on the wall clock, which the
	/// game's server time (DBTimeHelper) follows.
	/// </summary>
	static bool RunUntilSeconds(Func<bool> condition, double seconds)
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		while (!condition())
		{
			if (clock.Elapsed.TotalSeconds > seconds)
			{
				return false;
			}
			PlayerLoop.RunFrame();
			System.Threading.Thread.Sleep(10);
		}
		return true;
	}

	static int ItemTotal()
	{
		return BlitzHelper.currentUser.items.Values.Sum();
	}

	static LocalUser.ActiveQuest Goal(int questID)
	{
		return BlitzHelper.currentUser.activeQuests.FirstOrDefault(q => q.questID == questID);
	}

	/// <summary>
	/// The side quests' menu, opened by a player past its tutorial (its steps, empty in tutorial.json,
	/// would only close the menu at each stage).
	/// </summary>
	static menu_SideQuests OpenSideQuests(VillageManager village)
	{
		foreach (string tutorial in new[] { "SIDEQUEST_PART1START", "SIDEQUEST_PART1SPEEDUP", "SIDEQUEST_PART1COLLECT", "SIDEQUEST_PART1END", "SIDEQUEST_PART2START", "SIDEQUEST_PART2END", "SIDEQUEST_FIRSTLOSS" })
		{
			Commands.Call("IntroTutorialManager.AddTutorialKey " + tutorial);
		}
		Commands.Click("m_ButtonQuests");
		Assert.True(PlayerLoop.RunUntil(() => village.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests) != null, 30));
		PlayerLoop.RunFrames(30);
		return village.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
	}

	/// <summary>
	/// The slot's pick button, the first quest offered, the auto team and the start, by taps.
	/// </summary>
	static void TakeQuest(menu_SideQuests menu, int slot)
	{
		Commands.Click("pickQuestButton");
		PlayerLoop.RunFrames(30);
		Commands.Click("button");
		PlayerLoop.RunFrames(5);
		Commands.Click("m_AutoTeamButton");
		Commands.Click("m_StartGameButton");
		Assert.True(PlayerLoop.RunUntil(() => menu.questFrames[slot].currentUserSideQuest != null, 60), "slot " + slot + " took no quest");
	}

	/// <summary>
	/// The side quest job: the quest menu, slot 0's pick button, the first quest offered, the auto
	/// team, the fight button, the speed-up, the chest.
	/// </summary>
	static UserSideQuest PlaySideQuest(VillageManager village)
	{
		menu_SideQuests menu = OpenSideQuests(village);
		Assert.Equal(3, menu.questFrames.Count);
		Assert.Null(menu.questFrames[0].currentUserSideQuest);

		Commands.Call("SideQuestFrame.PickQuestClicked");
		Assert.True(PlayerLoop.RunUntil(() => menu.questListItems.Count > 0, 60));
		Assert.Equal(menu_SideQuests.ScreenState.questList, menu.currentState);
		int offered = menu.questListItems[0].sideQuestID;

		Commands.Click("button");
		PlayerLoop.RunFrames(5);
		Assert.Equal(menu_SideQuests.ScreenState.teamSelect, menu.currentState);
		Commands.Call("submenu_sideQuestTeamSelect.ButtonAutoTeam");
		Commands.Call("submenu_sideQuestTeamSelect.FightButtonClicked");
		Assert.True(PlayerLoop.RunUntil(() => menu.questFrames[0].currentUserSideQuest != null, 60), "not accepted");
		UserSideQuest quest = menu.questFrames[0].currentUserSideQuest;
		Assert.Equal(offered, quest.sideQuestID);
		Assert.Equal(0, quest.complete);
		Assert.NotEmpty(quest.units);

		long crowns = CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE);
		Commands.Call("SideQuestFrame.SpeedUpClicked");
		PlayerLoop.RunFrames(2);
		// Once the speed-up has been shown (key 192) it asks to confirm the cost.
		if (GameObject.Find("m_ConfirmPopup") != null)
		{
			Commands.Call("menu_SideQuests.ConfirmSkip");
		}
		// The quest's time is up by the server's clock, which the client's follows in whole seconds.
		Assert.True(RunUntilSeconds(() => menu.questFrames[0].currentUserSideQuest != null && menu.questFrames[0].currentUserSideQuest.complete == 1, 5), "not completed");
		Assert.True(CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE) < crowns);
		Assert.Equal(1, menu.questFrames[0].currentUserSideQuest.won);

		int items = ItemTotal();
		Commands.Call("SideQuestFrame.OpenChestClicked");
		Assert.True(PlayerLoop.RunUntil(() => ItemTotal() > items, 60), "no reward");
		PlayerLoop.RunFrames(30);
		Assert.Empty(Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests() ?? new List<UserSideQuest>());
		return quest;
	}

	[Fact]
	public void ASideQuestIsAcceptedHurriedCompletedAndCollected()
	{
		VillageManager village = StartToVillage();
		PlaySideQuest(village);

		// The quest counts for the day's side quest goal.
		Assert.Equal(1f, Goal(SIDE_QUEST_GOAL).progress);
	}

	[Fact]
	public void TwoSideQuestsRunAtOnceInSlotsZeroAndOne()
	{
		// At level 5 slot 1 opens: each empty slot's pick button takes the first quest offered.
		menu_SideQuests menu = OpenSideQuests(StartToVillage());
		for (int slot = 0; slot < 2; slot++)
		{
			Commands.Click("pickQuestButton");
			PlayerLoop.RunFrames(30);
			Assert.Equal(slot, menu_SideQuests.currentSlot);
			Commands.Click("button");
			PlayerLoop.RunFrames(5);
			Commands.Click("m_AutoTeamButton");
			Commands.Click("m_StartGameButton");
			Assert.True(PlayerLoop.RunUntil(() => menu.questFrames[slot].currentUserSideQuest != null, 60), "slot " + slot + " took no quest");
		}
		List<UserSideQuest> quests = Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests();
		Assert.Equal(new[] { 0, 1 }, quests.Select(q => q.slot).OrderBy(slot => slot));
		Assert.NotEqual(quests[0].sideQuestID, quests[1].sideQuestID);
		// The quests taken are offered no more.
		Assert.DoesNotContain(Singleton<SideQuestManager>.Instance.userSideQuestsToPickFrom, offered => quests.Any(q => q.ID == offered.ID));
	}

	[Fact]
	public void ARunningQuestsPanelStaysShownWhenItsFramesAreSetUpAgain()
	{
		// Slot 0's quest runs; a trip to the list view and back sets the frames up again.
		menu_SideQuests menu = OpenSideQuests(StartToVillage());
		TakeQuest(menu, 0);
		PlayerLoop.RunFrames(10);
		Assert.True(menu.questFrames[0].inProgress.activeInHierarchy, "hidden once started");
		Commands.Click("questListButton");
		PlayerLoop.RunFrames(30);
		Commands.Click("progressButton");
		PlayerLoop.RunFrames(30);
		Assert.True(menu.questFrames[0].inProgress.activeInHierarchy, "hidden after the list view");
	}

	[Fact]
	public void AHeroDraggedIntoATeamSlotIsPlaced()
	{
		menu_SideQuests menu = OpenSideQuests(StartToVillage());
		Commands.Click("pickQuestButton");
		PlayerLoop.RunFrames(30);
		Commands.Click("button");
		PlayerLoop.RunFrames(5);
		List<string> exceptions = new List<string>();
		LogCallback onLog = (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); };
		Application.logMessageReceived += onLog;
		// A tap on the team select, then Tim dragged from the list into the second slot.
		Input.Tap();
		PlayerLoop.RunFrames(5);
		Commands.Run("drag Hero_86 HeroPanel1");
		PlayerLoop.RunFrames(5);
		Application.logMessageReceived -= onLog;
		Assert.Empty(exceptions);
		submenu_sideQuestTeamSelect teamSelect = menu.teamSelectGO.GetComponent<submenu_sideQuestTeamSelect>();
		Assert.Equal(BlitzHelper.currentUser.units.Values.Single(u => u.classID == 86).unitID, teamSelect.m_SelectedUnits[1]);
		Assert.Equal(new[] { teamSelect.m_SelectedUnits[1] }, teamSelect.GetHeroIDsForQuest());
	}

	[Fact]
	public void AHeroClearedFromAnAffinitySlotCanBePickedAgain()
	{
		// Grub (Dark), the event key's hero, and battle 103's key, which opens quest 4: Tim, a Dark hero and one more.
		VillageManager village = StartToVillage();
		Assert.True(Wait(done => ServerManager.Instance.SendMSG_addItem(205, 1, false, done)).success);
		Assert.True(Wait(done => ServerManager.Instance.SendMSG_villageSummon(GSSummonKey.ByItemID(205).id, 1, done)).success);
		Commands.Call("ServerManager.SendMSG_addKey 1103 false");
		menu_SideQuests menu = OpenSideQuests(village);
		Commands.Click("pickQuestButton");
		PlayerLoop.RunFrames(30);
		// The quests first offered are refreshed: quest 4 was not among them.
		Commands.Click("refreshQuestButton");
		Commands.Click("m_YesButton");
		PlayerLoop.RunFrames(30);
		menu.questListItems.Single(q => q.sideQuestID == 4).button.onClick.Invoke();
		PlayerLoop.RunFrames(5);
		submenu_sideQuestTeamSelect teamSelect = menu.teamSelectGO.GetComponent<submenu_sideQuestTeamSelect>();
		int grub = Unit(89);

		// Tim fills the first slot by himself; Grub tapped takes the Dark slot, and two taps on it clear it.
		Commands.Click("Hero_89");
		Assert.Equal(grub, teamSelect.m_SelectedUnits[1]);
		Commands.Run("click teamSelectGO/HeroPanel1");
		Commands.Run("click teamSelectGO/HeroPanel1");
		Assert.Equal(submenu_sideQuestTeamSelect.INVALID_ID, teamSelect.m_SelectedUnits[1]);
		// He is back in the list, and a tap puts him in again.
		PlayerLoop.RunFrames(2);
		Commands.Click("Hero_89");
		Assert.Equal(grub, teamSelect.m_SelectedUnits[1]);
	}

	[Fact]
	public void AHeroOnASideQuestIsLeftOutOfTheMapsTeam()
	{
		menu_SideQuests menu = OpenSideQuests(StartToVillage());
		TakeQuest(menu, 0);
		int away = menu.questFrames[0].currentUserSideQuest.units[0];
		Commands.Click("backButton");
		PlayerLoop.RunFrames(30);
		// Not in the map picker's first team, nor put in by a tap while a slot is free.
		subMenu_HeroPicker picker = BattleFlowTests.PickMission(101);
		Assert.DoesNotContain(away, picker.GetSelectedUnits());
		Assert.Contains(subMenu_HeroPicker.INVALID_ID, picker.GetSelectedUnits());
		Commands.Click("Hero_" + BlitzHelper.currentUser.units[away].classID);
		Assert.DoesNotContain(away, picker.GetSelectedUnits());
	}

	[Fact]
	public void AFailedQuestCollectedTakesItsBadgeAlong()
	{
		VillageManager village = StartToVillage();
		menu_SideQuests menu = OpenSideQuests(village);
		// Slot 1 takes The quiet tower, which one hero fails.
		TakeQuest(menu, 0);
		TakeQuest(menu, 1);
		menu.questFrames[1].SpeedUpClicked();
		PlayerLoop.RunFrames(2);
		menu.ConfirmSkip();
		Assert.True(RunUntilSeconds(() => menu.questFrames[1].currentUserSideQuest.complete == 1, 5), "not completed");
		GameObject badge = village.transform.Find("m_ButtonQuests/m_ActionAvailableNotificationPrefab(Clone)").gameObject;
		PlayerLoop.RunFrames(2);
		Assert.True(badge.activeSelf);
		menu.questFrames[1].FailedClicked();
		Assert.True(PlayerLoop.RunUntil(() => menu.currentState == menu_SideQuests.ScreenState.questList, 60), "no quest list");
		PlayerLoop.RunFrames(2);
		Assert.False(badge.activeSelf);
	}

	[Fact]
	public void ADailyGoalProgressedByPlayingIsClaimed()
	{
		VillageManager village = StartToVillage();
		Assert.Equal(0f, Goal(SIDE_QUEST_GOAL).progress);
		PlaySideQuest(village);
		Assert.True(Goal(SIDE_QUEST_GOAL).IsComplete());
		PlayerLoop.RunUntil(() => !village.IsAnyMenuOpen(), 300);
		village.CloseAllMenus();
		PlayerLoop.RunFrames(10);

		Commands.Call("VillageManager.ButtonGoals");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<menu_DailyGoalsAndAchievements>() != null, 60));
		PlayerLoop.RunFrames(10);
		submenu_DailyGoals goals = UnityEngine.Object.FindObjectOfType<submenu_DailyGoals>();
		Assert.NotNull(goals);
		Assert.Contains(goals.GetComponentsInChildren<listItem_DailyGoal>(), item => item.Quest.questID == SIDE_QUEST_GOAL);

		int items = ItemTotal();
		Commands.Click("m_CollectButton");
		Assert.True(PlayerLoop.RunUntil(() => Goal(SIDE_QUEST_GOAL) == null, 60), "not claimed");
		Assert.True(ItemTotal() > items);
		PlayerLoop.RunFrames(5);
		Assert.DoesNotContain(goals.GetComponentsInChildren<listItem_DailyGoal>(), item => item.Quest.questID == SIDE_QUEST_GOAL);
		// Claiming a goal counts for the goal of collecting others.
		Assert.True(Goal(OTHER_GOALS_GOAL).progress > 0f);

		// The achievements' tab lists the achievements under way.
		Commands.Click("m_AchievementsTabButton");
		PlayerLoop.RunFrames(5);
		submenu_Achievements achievements = UnityEngine.Object.FindObjectOfType<submenu_Achievements>();
		Assert.Equal(new[] { 9, 10 }, achievements.GetComponentsInChildren<listItem_DailyGoal>().Select(item => item.Quest.questID).OrderBy(id => id).ToArray());
	}

	[Fact]
	public void AGoalsGoButtonOpensWhereItIsPlayed()
	{
		VillageManager village = StartToVillage();
		Commands.Call("VillageManager.ButtonGoals");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<menu_DailyGoalsAndAchievements>() != null, 60));
		PlayerLoop.RunFrames(10);
		listItem_DailyGoal sideQuestGoal = UnityEngine.Object.FindObjectOfType<submenu_DailyGoals>().GetComponentsInChildren<listItem_DailyGoal>()
			.Single(item => item.Quest.questID == SIDE_QUEST_GOAL);

		sideQuestGoal.GetComponentsInChildren<UnityEngine.UI.Button>().Single(button => button.name == "m_GoButton").onClick.Invoke();
		PlayerLoop.RunFrames(10);
		Assert.True(village.IsMenuOpen(VillageManager.MenuType.Menu_SideQuests));
	}

	[Fact]
	public void TheGoalsButtonsBadgeCountsTheGoalsNotYetSeen()
	{
		VillageManager village = StartToVillage();
		Transform button = village.m_LeftBar.transform.Find("m_ButtonGoals");
		GameObject badge = button.Find(AlertManager.Get().m_NewNotificationPrefab.name + "(Clone)").gameObject;
		Assert.True(badge.activeSelf);
		Assert.Equal(BlitzHelper.currentUser.activeQuests.Count(quest => quest.IsVisible()).ToString(), badge.GetComponentInChildren<UnityEngine.UI.Text>(true).text);

		Commands.Click("m_ButtonGoals");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<menu_DailyGoalsAndAchievements>() != null, 60));
		VillageManager.TryGetMenu<menu_DailyGoalsAndAchievements>().CloseMenu();
		PlayerLoop.RunFrames(5);
		Assert.False(badge.activeSelf);
	}

	[Fact]
	public void TheDaysRewardIsTakenOnce()
	{
		// The day's first login took day 1 of the first-time calendar (a coin), which the village
		// shows: the first-time calendar's 7 days, day 1 today's, its stamp to come.
		VillageManager village = StartToVillage(true);
		ServerObj_Response calendar = menu_DailyRewards.GetDailyRewardsResponse();
		Assert.Equal(1, calendar.totalDays);
		Assert.Equal(1, calendar.curAdded.Single().amount);
		menu_DailyRewards menu = village.GetMenu<menu_DailyRewards>(VillageManager.MenuType.Menu_DailyRewards);
		listItem_DailyRewards[] days = menu.GetComponentsInChildren<listItem_DailyRewards>();
		Assert.Equal(7, days.Length);
		Assert.Equal(new[] { true, false, false, false, false, false, false }, days.Select(day => day.IsToday).ToArray());
		Assert.DoesNotContain(days, day => day.IsCollected);
		long coins = CurrencyManager.getCurrency(CurrencyManager.SOFT_CURRENCY_TYPE);

		// Closing it stamps the day and shows the day's reward.
		Commands.Call("menu_DailyRewards.ButtonClose");
		Assert.True(PlayerLoop.RunUntil(() => days[0].IsCollected, 100));

		// Asking again the same day takes nothing more.
		ServerManager.Instance.SendMSG_getDailyReward(true);
		Assert.True(PlayerLoop.RunUntil(() => menu_DailyRewards.GetDailyRewardsResponse() != calendar, 100));
		ServerObj_Response again = menu_DailyRewards.GetDailyRewardsResponse();
		Assert.Null(again.itemsAdded);
		Assert.Null(again.curAdded);
		Assert.Equal(1, again.totalDays);
		Assert.Equal(coins, CurrencyManager.getCurrency(CurrencyManager.SOFT_CURRENCY_TYPE));
	}

	// ---- the rules ----

	static UserSideQuest Offered(int sideQuestID)
	{
		ServerObj_Response pick = Wait(done => ServerManager.Instance.SendMSG_getSideQuestsToPickFrom(done));
		Assert.True(pick.success);
		return pick.sideQuests.First(q => q.sideQuestID == sideQuestID);
	}

	static int Unit(int classID)
	{
		return BlitzHelper.currentUser.units.Values.First(u => u.classID == classID).unitID;
	}

	[Fact]
	public void ATeamMustMeetTheQuestsHeroesSlotAndLevel()
	{
		Login();
		int[] team = BlitzHelper.currentUser.units.Keys.Take(3).ToArray();

		// Quest 2 wants a Wyld hero; the new player has none.
		ServerObj_Response answer = Wait(done => ServerManager.Instance.SendMSG_acceptSideQuest(Offered(2).ID, team, 3000f, 0, done));
		Assert.Equal(Messages.QUEST_REFUSED, answer.errorCode);
		// Quest 1 takes two heroes, each once.
		answer = Wait(done => ServerManager.Instance.SendMSG_acceptSideQuest(Offered(1).ID, team, 3000f, 0, done));
		Assert.Equal(Messages.QUEST_REFUSED, answer.errorCode);
		answer = Wait(done => ServerManager.Instance.SendMSG_acceptSideQuest(Offered(1).ID, new[] { team[0], team[0] }, 3000f, 0, done));
		Assert.Equal(Messages.QUEST_REFUSED, answer.errorCode);
		// Slot 1 opens at level 5.
		answer = Wait(done => ServerManager.Instance.SendMSG_acceptSideQuest(Offered(1).ID, team.Take(2).ToArray(), 3000f, 1, done));
		Assert.Equal(Messages.QUEST_REFUSED, answer.errorCode);
		// Quest 3, offered at level 1, is for levels 1 and 2.
		UserSideQuest levelled = Offered(3);
		ServerManager.Instance.SendMSG_giveUserExp(1000);
		PlayerLoop.RunFrames(30);
		answer = Wait(done => ServerManager.Instance.SendMSG_acceptSideQuest(levelled.ID, new[] { Unit(86) }, 3000f, 0, done));
		Assert.Equal(Messages.QUEST_REFUSED, answer.errorCode);

		Assert.Empty(Wait(done => ServerManager.Instance.SendMSG_getSideQuests(done)).sideQuests);
	}

	[Fact]
	public void AnUnfinishedQuestCannotBeCompletedOrCollectedAndHurryingCostsCrowns()
	{
		Login();
		UserSideQuest offered = Offered(3);
		ServerObj_Response answer = Wait(done => ServerManager.Instance.SendMSG_acceptSideQuest(offered.ID, new[] { Unit(86) }, 100f, 0, done));
		Assert.True(answer.success);

		Assert.Equal(Messages.QUEST_NOT_FINISHED, Wait(done => ServerManager.Instance.SendMSG_completeSideQuest(offered.ID, done)).errorCode);
		Assert.Equal(Messages.QUEST_NOT_FINISHED, Wait(done => ServerManager.Instance.SendMSG_collectSideQuest(offered.ID, done)).errorCode);

		// Hurrying costs the crowns the game shows; without them it is refused.
		long crowns = CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE);
		int cost = Mathf.CeilToInt(Mathf.Max(1f, SideQuestManager.sideQuestHurryCost(4 * 3600)));
		Assert.True(crowns < cost);
		Assert.Equal(Messages.NOT_ENOUGH_CURRENCY, Wait(done => ServerManager.Instance.SendMSG_hurrySideQuest(offered.ID, done)).errorCode);
	}

	[Fact]
	public void AWeakTeamFailsAndGetsTheFailItem()
	{
		Login();
		// Quest 1 hurried is cheap; a team below its power fails it.
		UserSideQuest offered = Offered(1);
		Assert.True(Wait(done => ServerManager.Instance.SendMSG_acceptSideQuest(offered.ID, new[] { Unit(86) }, 1f, 0, done)).success);
		Assert.True(Wait(done => ServerManager.Instance.SendMSG_hurrySideQuest(offered.ID, done)).success);
		ServerObj_Response completed = Wait(done => ServerManager.Instance.SendMSG_completeSideQuest(offered.ID, done));
		Assert.Equal(0, completed.sideQuests.Single().won);

		int potions = BlitzHelper.currentUser.items.TryGetValue(9001, out int held) ? held : 0;
		ServerObj_Response collected = Wait(done => ServerManager.Instance.SendMSG_collectSideQuest(offered.ID, done));
		Assert.True(collected.success);
		Assert.Equal(potions + 1, BlitzHelper.currentUser.items[9001]);
		Assert.Equal(Messages.UNKNOWN_ID, Wait(done => ServerManager.Instance.SendMSG_collectSideQuest(offered.ID, done)).errorCode);
	}

	[Fact]
	public void TheTutorialQuestCollectedIsOfferedAgainForTheNextLesson()
	{
		Login();
		ServerManager.Instance.SendMSG_giveUserExp(250); // level 3, where the side quest lessons start
		PlayerLoop.RunFrames(30);
		// Nat's quest (type 4), taken by the first lesson and collected, is offered again for the second.
		UserSideQuest first = Offered(5);
		Assert.True(Wait(done => ServerManager.Instance.SendMSG_acceptSideQuest(first.ID, new[] { Unit(183) }, 3000f, 0, done)).success);
		Assert.DoesNotContain(Wait(done => ServerManager.Instance.SendMSG_getSideQuestsToPickFrom(done)).sideQuests, q => q.sideQuestID == 5);
		Assert.True(Wait(done => ServerManager.Instance.SendMSG_hurrySideQuest(first.ID, done)).success);
		Assert.True(Wait(done => ServerManager.Instance.SendMSG_completeSideQuest(first.ID, done)).success);
		Assert.True(Wait(done => ServerManager.Instance.SendMSG_collectSideQuest(first.ID, done)).success);
		Assert.NotEqual(first.ID, Offered(5).ID);
	}

	[Fact]
	public void QuestsToPickFromRefreshOnceAnInterval()
	{
		Login();
		ServerObj_Response first = Wait(done => ServerManager.Instance.SendMSG_refreshQuestsToPickFrom(done));
		Assert.True(first.success);
		Assert.True(first.sideQuestLastRefresh > 0);
		Assert.Equal(Messages.QUEST_NOT_FINISHED, Wait(done => ServerManager.Instance.SendMSG_refreshQuestsToPickFrom(done)).errorCode);
	}

	[Fact]
	public void AnUnfinishedGoalCannotBeClaimed()
	{
		Login();
		ServerObj_Response goals = Wait(done => ServerManager.Instance.SendMSG_getDailyQuests(done));
		LocalUser.ActiveQuest goal = goals.activeQuests.First(q => q.questID == SIDE_QUEST_GOAL);
		Assert.Equal(Messages.QUEST_NOT_FINISHED, Wait(done => ServerManager.Instance.SendMSG_claimQuestReward(goal.ID, done)).errorCode);

		ServerManager.Instance.SendMSG_setDailyGoalProgress(new[] { new ServerManager.GoalProgressObj(goal.ID, 1f) }, null);
		PlayerLoop.RunFrames(30);
		Assert.True(Wait(done => ServerManager.Instance.SendMSG_claimQuestReward(goal.ID, done)).success);
		Assert.Equal(Messages.UNKNOWN_ID, Wait(done => ServerManager.Instance.SendMSG_claimQuestReward(goal.ID, done)).errorCode);
	}

	[Fact]
	public void AResetTimerRunsOutBeforeTheActionAgain()
	{
		Login();
		Assert.True(Wait(done => ServerManager.Instance.SendMSG_doResetableAction(ResetTimerManager.ResetType.freeSummon, done)).success);
		Assert.Equal(Messages.QUEST_NOT_FINISHED, Wait(done => ServerManager.Instance.SendMSG_doResetableAction(ResetTimerManager.ResetType.freeSummon, done)).errorCode);
	}
}
