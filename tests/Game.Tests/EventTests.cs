// The timed events against the game server stand-in, as the village runs them: the tracker badges
// of the running events (an ended one dropped), a progression reward collected once its goal is
// reached, a raid's boost used and a raid battle reported, and the news marked read.
using System;
using System.IO;
using System.Linq;
using ServerObjects;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class EventTests : GameTest
{
	public EventTests()
	{
		BinData.Build(Path.Combine(Application.dataPath, "Bundles"));
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", GameServer.Start() + "endpoints");
		Scenes.Register();
		LoadStartBundles();
		LoginTests.FetchEndpoints();
		LoginTests.LoginScene();
		Assert.True(LoginManager.loggedIn);
	}

	public override void Dispose()
	{
		base.Dispose();
		Core.ABMs.Reset();
		GameServer.Stop();
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", null);
		LoginManager.Reset();
		Settings.serverAddress = string.Empty;
		DBTimeHelper.SetLoginTime(0);
		Messages.EventClockOffset = 0;
	}

	// The bundles the start's first downloads load (StartSceneManager.DoInitialDownloads): the data
	// tables (bindata) the DB classes read, and the menus.
	static void LoadStartBundles()
	{
		Core.ABMs.Reset();
		string address = new Uri(Path.Combine(Application.dataPath, "Bundles") + "/").AbsoluteUri;
		Core.ABM menus = MenusABM.Create(address);
		EnvABM.Create(address);
		CharABM.Create(address);
		Assert.True(PlayerLoop.RunUntil(Core.ABMs.Initialized, 100));
		Core.BundleListHandle loader = menus.LoadBundleList(new System.Collections.Generic.List<string> { "languagesource", "bindata", DMBundleUtil.ABM_MENUS_BUNDLE }, true);
		Assert.True(PlayerLoop.RunUntil(loader.IsDone, 100));
		DMBundleUtil.Initialize();
		Assert.True(PlayerLoop.RunUntil(DMBundleUtil.IsInitialized, 100));
	}

	// A message sent as the game sends it, and its answer once it came.
	internal static ServerObj_Response Answer(Action<Action<ServerObj_Response>> send)
	{
		ServerObj_Response response = null;
		send(r => response = r);
		Assert.True(PlayerLoop.RunUntil(() => response != null, 100), "no answer");
		return response;
	}

	// The player's level raised by the server's exp, as a battle's exp raises it.
	static void ReachLevel(int level)
	{
		long exp = DB.AccountLevelDB.GetAccountLevelData(level).exp - BlitzHelper.currentUser.exp;
		ServerManager.Instance.SendMSG_giveUserExp(exp);
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.GetLevel() == level, 100));
	}

	// The village at its home, its tracker row ready as the intro tutorial's end leaves it.
	static VillageManager EnterVillage()
	{
		SceneManager.LoadScene(VillageManager.VILLAGE_SCENE_BUNDLE);
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.Instance != null && VillageManager.Instance.IsReady(), 10));
		VillageManager.Instance.m_TrackingBadgeList.SetReadyToTrack();
		PlayerLoop.RunFrames(2);
		// The menus it opens by itself closed, as the player closes them: its badges show at its home.
		PvpTests.CloseMenus();
		return VillageManager.Instance;
	}

	// A battle of the tables fought as the game reports it: started with the player's heroes, then its
	// end sent with the battle's event (BattleInitData.eventID).
	static ServerObj_Response Fight(int battleID, string eventID = null, int bossDamage = 0)
	{
		Assert.True(Answer(cb => ServerManager.Instance.SendMSG_battleStart(battleID, BlitzHelper.currentUser.units.Keys.ToList(), cb)).success);
		BattleInitData.SetBattleID(battleID);
		BattleInitData.eventID = eventID;
		ServerObj_Response over = Answer(cb => ServerManager.Instance.SendMSG_battleOver(true, new FriendshipObj[0], null, null, 1, cb, bossDamage));
		Assert.True(over.success, over.error);
		return over;
	}

	// An event's menu, opened by its tracker badge.
	static T OpenMenu<T>(string badge) where T : GameMenu
	{
		Commands.Click(badge);
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<T>() != null, 100), "no " + typeof(T).Name);
		return VillageManager.TryGetMenu<T>();
	}

	static string[] Badges(VillageManager village)
	{
		Transform row = village.m_TrackingBadgeList.transform.Find("m_TrackingBadgeParent");
		return row.Cast<Transform>().Where(badge => badge.GetComponent<listItem_TrackerBadge>() != null).Select(badge => badge.name).ToArray();
	}

	[Fact]
	public void TheBadgesShowTheRunningEventsAndDropOneThatEnded()
	{
		VillageManager village = EnterVillage();
		// A new player: the first three running events by priority that show a badge at level 1.
		Assert.Equal(new[] { "Badge_xp1", "Badge_inv1", "Badge_ch1" }, Badges(village));

		Commands.Click("Badge_xp1");
		PlayerLoop.RunFrames(5);
		Menu_EventXP xpMenu = VillageManager.TryGetMenu<Menu_EventXP>();
		Assert.NotNull(xpMenu);
		xpMenu.CloseMenu();
		PlayerLoop.RunFrames(5);

		// The server's clock past the XP event's end: the schedule manager's next check drops it.
		ExpEvent xp = ExpEvent.currentEvent;
		DBTimeHelper.SetLoginTime(DBTimeHelper.ConvertToTimestamp(xp.schedule.end) + 2);
		PlayerLoop.RunFrames(45);
		// The freed slot goes to the new player's first daily goal (shown until the data's level).
		Assert.Equal(new[] { "Badge_inv1", "Badge_ch1", "Badge_Quest_" + BlitzHelper.currentUser.activeQuests[0].ID }, Badges(village));
		Assert.Null(ExpEvent.currentEvent);
	}

	[Fact]
	public void EachEventsBadgeShowsAtTheReadmesLevels()
	{
		// Level 2 (the played intro): the challenge's badge beside XP's and the invasion's, the news' not yet.
		ReachLevel(2);
		VillageManager village = EnterVillage();
		Assert.Equal(new[] { "Badge_xp1", "Badge_inv1", "Badge_ch1" }, Badges(village));
		// Level 3 (the played intro's challenge won): the challenge's badge stays, the news' not yet.
		ReachLevel(3);
		village.m_TrackingBadgeList.UpdateBadges();
		PlayerLoop.RunFrames(2);
		Assert.Equal(new[] { "Badge_pe1", "Badge_ch1", "Badge_raid1" }, Badges(village));
		// Level 6 (the guild's, the tournament's): the tournament's badge before the raid's.
		ReachLevel(6);
		village.m_TrackingBadgeList.UpdateBadges();
		PlayerLoop.RunFrames(2);
		Assert.Equal(new[] { "Badge_news1", "Badge_pe1", "Badge_tour1" }, Badges(village));
	}

	[Fact]
	public void TheXPEventMultipliesABattlesHeroExperience()
	{
		EnterVillage();
		OpenMenu<Menu_EventXP>("Badge_xp1");
		ExpEvent xp = ExpEvent.currentEvent;
		Assert.NotNull(xp.CurrentlyRunningPeriod());

		ServerObj_Response over = Fight(101);
		Assert.Equal(BlitzHelper.currentUser.units.Keys.OrderBy(id => id), over.xpMultipliersApplied.Keys.OrderBy(id => id));
		Assert.All(over.xpMultipliersApplied.Values, multiplier => Assert.Equal(xp.BattleXP, multiplier));
		// Forest 1's 20 to 40 experience a hero, doubled.
		Assert.All(over.unitExp, hero => Assert.InRange(hero.exp, 40, 80));
	}

	[Fact]
	public void AnInvasionsPhaseIsHintedInItsZoneAndCompletedByItsBattle()
	{
		EnterVillage();
		OpenMenu<menu_EventInvasion>("Badge_inv1");
		InvasionEvent invasion = InvasionEvent.currentEvent;
		GSInvasionEventPhase phase = GSInvasionEventPhase.GetCurrentPhase(invasion);
		Assert.Equal(101, phase.battle_id);

		// Forest 2 lies in the invader's zone: the close note, the phase still running; Forest 1 is its battle.
		ServerManager.Instance.SendMSG_addKey(1101, true);
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.keys.ContainsKey(1101), 100));
		Assert.True(Fight(102).eventProgress.invasionEventProgress.Single().same_zone);
		Assert.False(invasion.IsCurrentPhaseComplete(phase));

		Assert.True(Fight(101).eventProgress.invasionEventProgress.Single().phase_completed);
		Assert.True(invasion.IsCurrentPhaseComplete(phase));
		Assert.True(Fight(101).eventProgress.invasionEventProgress.Single().phase_previously_completed);
	}

	[Fact]
	public void AnInvasionsProgressIsKeptAcrossALoginWithoutError()
	{
		// A new login after the logout (its tables read again): the progress applied once the schedule runs.
		int errors = 0;
		void Count(string text, string trace, LogType type) => errors += type == LogType.Error ? 1 : 0;
		void Login()
		{
			GSStaticDataManager.Reset();
			LoginManager.Reset();
			LoginTests.LoginScene();
			Assert.True(LoginManager.loggedIn);
		}
		Application.logMessageReceived += Count;
		Login();
		Assert.NotNull(InvasionEvent.currentEvent.progress);
		// Its phase completed by its battle: complete after the next login too.
		Assert.True(Fight(101).eventProgress.invasionEventProgress.Single().phase_completed);
		Login();
		Application.logMessageReceived -= Count;
		Assert.Equal(0, errors);
		InvasionEvent invasion = InvasionEvent.currentEvent;
		Assert.True(invasion.IsCurrentPhaseComplete(GSInvasionEventPhase.GetCurrentPhase(invasion)));
	}

	[Fact]
	public void AChallengesCheckpointIsWonByItsBattleThenCollected()
	{
		EnterVillage();
		menu_EventChallenge menu = OpenMenu<menu_EventChallenge>("Badge_ch1");
		ChallengeEvent challenge = ChallengeEvent.currentEvents.Single();
		GSChallengeEventBattle first = challenge.GetBattles()[0];

		// Its second checkpoint's battle fought first counts for nothing; the first's is recorded.
		ServerManager.Instance.SendMSG_addKey(1101, true);
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.keys.ContainsKey(1101), 100));
		Fight(challenge.GetBattles()[1].battleID, challenge.id);
		Assert.False(BlitzHelper.currentUser.GetChallengeEventProgress(challenge.id).IsCompleted(first.id));
		Fight(first.battleID, challenge.id);
		Assert.True(BlitzHelper.currentUser.GetChallengeEventProgress(challenge.id).IsCompleted(first.id));

		// The menu opened again shows it ready to collect; a tap on its tooltip collects it.
		menu.CloseMenu();
		PlayerLoop.RunFrames(30);
		OpenMenu<menu_EventChallenge>("Badge_ch1");
		PlayerLoop.RunFrames(120);
		Commands.Click("behindCollectDark");
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.GetChallengeEventProgress(challenge.id).IsCollected(first.id), 100), "not collected");
	}

	[Fact]
	public void AChallengesMenuTellsItsStoryFirst()
	{
		// The story table not loaded yet, as after a start whose intro manager skipped the once-off loads.
		DB.StoryDB.Reset();
		EnterVillage();
		OpenMenu<menu_EventChallenge>("Badge_ch1");
		Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("m_ContinueScreenwideButton") != null, 30), "no story");
	}

	[Fact]
	public void AWonBattleEarnsTheProgressionEventsTokensByItsRules()
	{
		ReachLevel(3);
		EnterVillage();
		menu_EventProgression menu = OpenMenu<menu_EventProgression>("Badge_pe1");
		ProgressionEvent progression = ProgressionEvent.currentEvent;

		// Forest 1's 5 stamina, times 1.5 for Nat (183) in the team; its two grubs are not over the kill rule's 2.
		Fight(101);
		Assert.Equal(8, BlitzHelper.currentUser.items[progression.progressionId]);
		Assert.Equal(8, progression.personalProgress);
		GSProgressionEventGoal goal = progression.GetGoalsNeedingCollection().Single();
		// The menu opened again shows the reached goal's tooltip, placed in the menu's canvas.
		menu.CloseMenu();
		PlayerLoop.RunFrames(30);
		menu = OpenMenu<menu_EventProgression>("Badge_pe1");
		PlayerLoop.RunFrames(5);
		Assert.True(menu.GetComponentInChildren<EventProgressionTootip>(true).gameObject.activeSelf);
		// A tap on the screen claims it.
		Input.Tap();
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.items.ContainsKey(goal.rewardItemID), 100), "not claimed");
		Assert.True(progression.GetProgress().IsGoalCollected(goal.id));
	}

	[Fact]
	public void AProgressionRewardIsRefusedBeforeItsGoalAndCollectedOnce()
	{
		ReachLevel(3);
		VillageManager village = EnterVillage();
		Assert.Equal(new[] { "Badge_pe1", "Badge_ch1", "Badge_raid1" }, Badges(village));

		OpenMenu<menu_EventProgression>("Badge_pe1");
		ProgressionEvent progression = ProgressionEvent.currentEvent;
		Assert.Equal("pe1", progression.id);
		GSProgressionEventGoal goal = progression.GetNextPersonalGoalByProgress(progression.personalProgress);
		Assert.Equal(0, progression.personalProgress);

		ServerObj_Response refused = Answer(cb => ServerManager.Instance.SendMSG_eventCollectProgressionReward("pe1", goal.id, cb));
		Assert.False(refused.success);
		Assert.Equal(Messages.GOAL_NOT_REACHED, refused.errorCode);
		Assert.False(progression.HasGoalsNeedingCollection());

		// The event's tokens gained: the personal progress reaches the first goal.
		Answer(cb => ServerManager.Instance.SendMSG_addItem(progression.progressionId, goal.requiredCount, false, cb));
		ProgressionEventProgress progress = null;
		ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(progression.schedule.linkingId, p => progress = p);
		Assert.True(PlayerLoop.RunUntil(() => progress != null, 100));
		Assert.Equal(goal.requiredCount, progression.personalProgress);
		Assert.Equal(new[] { goal.id }, progression.GetGoalsNeedingCollection().Select(g => g.id));

		ServerObj_Response collected = Answer(cb => ServerManager.Instance.SendMSG_eventCollectProgressionReward("pe1", goal.id, cb));
		Assert.True(collected.success, collected.error);
		Assert.Equal(1, BlitzHelper.currentUser.items[goal.rewardItemID]);
		Assert.True(progression.GetProgress().IsGoalCollected(goal.id));
		Assert.False(progression.HasGoalsNeedingCollection());
		Assert.Equal(Messages.ALREADY_COLLECTED, Answer(cb => ServerManager.Instance.SendMSG_eventCollectProgressionReward("pe1", goal.id, cb)).errorCode);
	}

	[Fact]
	public void AGuildMemberPicksTwoHeroesAndFightsTheRaidsBattle()
	{
		ReachLevel(3);
		VillageManager village = EnterVillage();
		// Without a guild the raid's menu shows its guild panel (its rage meter and potion button, under the
		// main phase's panel, stay hidden).
		menu_EventRaid menu = OpenMenu<menu_EventRaid>("Badge_raid1");
		PlayerLoop.RunFrames(400);
		Assert.True(menu.transform.Find("m_NoGuildPhase").gameObject.activeSelf);
		Assert.False(menu.GetComponentInChildren<EventRaidRageBoostMeter>(true).gameObject.activeInHierarchy);
		Assert.False(menu.transform.Find("m_MainPhase/m_PotionButton").gameObject.activeInHierarchy);
		menu.CloseMenu();
		PlayerLoop.RunFrames(30);
		Commands.Call("VillageManager.ButtonGuilds");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<menu_GuildHub>() != null, 100));
		Commands.Type("m_NameInput", "Raiders");
		Commands.Click("m_CreateButton");
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.guildId > 0, 100), "no guild");
		village.CloseAllMenus();
		PlayerLoop.RunFrames(10);

		// In the guild its main phase shows; the action opens its hero picker; two heroes tapped in, the
		// fight starts the phase's battle.
		menu = OpenMenu<menu_EventRaid>("Badge_raid1");
		Assert.False(menu.transform.Find("m_NoGuildPhase").gameObject.activeSelf);
		Assert.True(menu.transform.Find("m_MainPhase").gameObject.activeSelf);
		Commands.Click("m_ActionButton");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<Menu_EventRaidHeroPicker>() != null, 100), "no hero picker");
		Character[] heroes = BlitzHelper.currentUser.units.Values.Take(3).ToArray();
		Commands.Click("Hero_" + heroes[0].classID);
		Commands.Click("Hero_" + heroes[1].classID);
		// A slot's first tap selects it, the second takes its hero out; the third hero takes the slot.
		Commands.Click("TeamSlot_0");
		Commands.Click("TeamSlot_0");
		Commands.Click("Hero_" + heroes[2].classID);
		Assert.Equal(heroes[2].unitID, PlayerPrefs.GetInt(string.Format(Menu_EventRaidHeroPicker.REMEMBER_SELECTED_UNIT_KEY, 0)));
		Commands.Call("Menu_EventRaidHeroPicker.FightButton");
		Assert.True(PlayerLoop.RunUntil(() => BattleManager.Instance() != null, 300), "no raid battle");
		Assert.True(BattleInitData.isRaidEvent);
		Assert.Equal(RaidEvent.currentEvent.id, BattleInitData.raidEvent.id);
		Assert.Equal(RaidEvent.currentEvent.GetCurrentPhase().BattleID, BattleInitData.GetBattleID());
	}

	[Fact]
	public void TheRaidGoesOnPastItsLastGoal()
	{
		ReachLevel(3);
		EnterVillage();
		Commands.Call("VillageManager.ButtonGuilds");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<menu_GuildHub>() != null, 100));
		Commands.Type("m_NameInput", "Raiders");
		Commands.Click("m_CreateButton");
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.guildId > 0, 100), "no guild");
		VillageManager.Instance.CloseAllMenus();
		PlayerLoop.RunFrames(10);

		// The guild's raid damage past the last phase's goal: its goal is now the top guild's points.
		int lastGoal = GSRaidEventPhase.ByEventID("raid1").Max(phase => phase.ProgressionEventGoal.requiredCount);
		Fight(GSRaidEventPhase.GetPhaseFromProgress("raid1", 0).BattleID, "raid1", lastGoal + 500);
		OpenMenu<menu_EventRaid>("Badge_raid1");
		RaidEvent raid = RaidEvent.currentEvent;

		// The next raid battle runs its turns and its end is reported: the damage adds to the progress.
		Commands.Click("m_ActionButton");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<Menu_EventRaidHeroPicker>() != null, 100), "no hero picker");
		foreach (Character hero in BlitzHelper.currentUser.units.Values.Take(2))
		{
			Commands.Click("Hero_" + hero.classID);
		}
		int tickets = raid.DailyActionsRemaining;
		Commands.Call("Menu_EventRaidHeroPicker.FightButton");
		Assert.True(PlayerLoop.RunUntil(() => BattleManager.Instance() != null, 300), "no raid battle");
		// Its map's rule closed by a tap, auto battle on.
		PlayerLoop.RunFrames(30);
		Input.Tap();
		PlayerLoop.RunFrames(30);
		Commands.Click("m_AutoBattleButton");
		Assert.True(PlayerLoop.RunUntil(() => BattleManager.Instance().GetBossDamageDealt() > 0, 3000), "no turn struck the king");
		BattleManager.Instance().EndBattle(true);
		Assert.True(PlayerLoop.RunUntil(() => raid.DailyActionsRemaining == tickets - 1, 1200), "the raid's end was not reported");
		Assert.True(raid.GetCurrentProgress() > lastGoal + 500);
		// Its end screen's banner counts the progress up to the raid's.
		UnityEngine.UI.Text progress = UnityEngine.Object.FindObjectOfType<RewardSequenceRaidEvent>().GetComponentsInChildren<UnityEngine.UI.Text>(true).First(t => t.name == "m_ProgressText");
		Assert.True(PlayerLoop.RunUntil(() => progress.text.StartsWith(GameUtil.FormatNumber(raid.GetCurrentProgress()) + " /"), 300), progress.text);
	}

	[Fact]
	public void ARaidBoostIsUsedAndARaidBattleReported()
	{
		ReachLevel(3);
		VillageManager village = EnterVillage();
		OpenMenu<menu_EventRaid>("Badge_raid1");
		RaidEvent raid = RaidEvent.currentEvent;
		RaidEventManager raids = Singleton<RaidEventManager>.Instance;
		Assert.Equal(0, raids.GetCachedBoost(raid.id).GetCurrentLevel());

		// The menu's potion button lists the boost items; a row's tap spends one and raises the boost a level.
		int potions = BlitzHelper.currentUser.items[28001];
		Commands.Call("menu_EventRaid.OnPotionButtonClicked");
		PlayerLoop.RunFrames(2);
		Commands.Call("listItem_EventRaidRagePotion.ButtonPressed");
		Assert.True(PlayerLoop.RunUntil(() => raids.GetCachedBoost(raid.id).GetCurrentLevel() == 1, 100));
		Assert.Equal(potions - 1, BlitzHelper.currentUser.items[28001]);
		for (int i = 2; i <= potions; i++)
		{
			RaidEventBoostData boost = null;
			raids.UseBoostItem(raid.id, 28001, b => boost = b);
			Assert.True(PlayerLoop.RunUntil(() => boost != null, 100));
			Assert.Equal(i, boost.GetCurrentLevel());
			Assert.Equal(potions - i, BlitzHelper.currentUser.items[28001]);
		}
		Assert.Equal(Messages.NOT_ENOUGH_ITEMS, Answer(cb => ServerManager.Instance.SendMSG_UseRaidEventBoostItem(raid.id, 28001, cb)).errorCode);
		Assert.Equal(potions, raids.GetCachedBoost(raid.id).GetCurrentLevel());

		// The raid battle's end: its boss damage is the raid's progress and the player's rank, a ticket is
		// spent, and no story reward comes.
		int tickets = BlitzHelper.currentUser.items[raid.DailyActionItemID];
		ServerObj_Response report = Fight(raid.GetCurrentPhase().BattleID, raid.id, 1200);
		Assert.Null(report.itemsAdded);
		Assert.Equal(1200, raid.GetCurrentProgress());
		Assert.Equal(tickets - 1, raid.DailyActionsRemaining);
		Assert.Equal(1, raids.GetCachedEventData(raid.id).PersonalRank);
		Assert.Equal("raid1_0", raid.GetCurrentPhase().id);

		// The events' clock a week on, the next login: the raid's leaderboard is over and pays its first rank.
		Messages.MoveEventClock(7 * 86400);
		LoginManager.Reset();
		LoginTests.LoginScene();
		Assert.Equal(ScheduleState.PostPhase, GSSchedule.GetSchedulableByItem<LeaderboardEvent>("lb_raid1").schedule.state);
		EnterVillage();
		menu_EventRaid ended = OpenMenu<menu_EventRaid>("Badge_raid1");
		Assert.False(ended.GetComponentInChildren<EventRaidRageBoostMeter>(true).gameObject.activeInHierarchy);
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<Menu_LeaderboardEventRewards>() != null, 100), "no leaderboard rewards");
		Commands.Click("m_CollectRewardsButton");
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.items.ContainsKey(2002), 100), "no reward");
		// The chest's despawn, once it ends, shows the reward's cards.
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<RewardSequenceScreen>() != null, 100), "no reward screen");
	}

	[Fact]
	public void ARaidTeamUpdatedKeepsTheRaidBoost()
	{
		// The team update's answer carries the teams but no boost: the boost used before stays.
		RaidEventManager raids = Singleton<RaidEventManager>.Instance;
		RaidEventBoostData boost = null;
		raids.UseBoostItem("raid1", 28001, b => boost = b);
		Assert.True(PlayerLoop.RunUntil(() => boost != null, 100));
		Assert.Equal(1, boost.GetCurrentLevel());
		bool updated = false;
		raids.UpdateUserTeam("raid1", BlitzHelper.currentUser.units.Keys.Take(2).ToArray(), () => updated = true);
		Assert.True(PlayerLoop.RunUntil(() => updated, 100));
		Assert.Equal(1, raids.GetCachedBoost("raid1").GetCurrentLevel());
	}

	[Fact]
	public void TheNewsIsFetchedWithItsImagesAndMarkedRead()
	{
		// At the level that opens it, the news reaches the player as he enters the village.
		ReachLevel(2);
		EnterVillage();
		Assert.True(PlayerLoop.RunUntil(() => NewsManager.GetNews() != null && NewsManager.GetNews().Count > 0 && NewsManager.AllSpritesLoaded(), 100));
		ServerObjects.News news = NewsManager.GetNewsByID("news1");
		Assert.False(news.isRead);
		Assert.True(NewsManager.IsNewNewsFound());
		Assert.Equal(128, Singleton<NewsManager>.Instance.GetSprite(news.mainImage).texture.width);

		NewsManager.MarkNewsRead("news1");
		Assert.True(PlayerLoop.RunUntil(() => news.isRead, 100));
		Assert.False(NewsManager.IsNewNewsFound());
		ServerObj_Response again = Answer(cb => ServerManager.Instance.SendMSG_GetNews("English", cb));
		Assert.True(again.news.Single(n => n.id == "news1").isRead);
		Assert.Equal(Messages.UNKNOWN_ID, Answer(cb => ServerManager.Instance.SendMSG_NewsRead(new[] { "news_old" }, cb)).errorCode);
	}

	[Fact]
	public void TheServerRefusesWhatTheEventRulesForbid()
	{
		int[] heroes = BlitzHelper.currentUser.units.Keys.ToArray();
		// A raid team is the player's own heroes, at most the event's donated count (2).
		Assert.Equal(Messages.BAD_REQUEST, Answer(cb => ServerManager.Instance.SendMSG_UpdateRaidEventTeam("raid1", heroes.Take(3).ToArray(), cb)).errorCode);
		Assert.Equal(Messages.UNKNOWN_ID, Answer(cb => ServerManager.Instance.SendMSG_UpdateRaidEventTeam("raid1", new[] { 999 }, cb)).errorCode);
		RaidEventUnitData[] team = null;
		Action<RaidEventUnitData[]> teamUpdated = t => team = t;
		RaidEventManager.OnUserTeamUpdated += teamUpdated;
		Singleton<RaidEventManager>.Instance.UpdateUserTeam("raid1", heroes.Take(2).ToArray(), () => { });
		Assert.True(PlayerLoop.RunUntil(() => team != null, 100));
		RaidEventManager.OnUserTeamUpdated -= teamUpdated;
		Assert.Equal(heroes.Take(2), team.Select(u => u.UnitID));

		// A raid that ended takes no boost; an unknown raid is refused.
		Assert.Equal(Messages.EVENT_NOT_RUNNING, Answer(cb => ServerManager.Instance.SendMSG_UseRaidEventBoostItem("raid2", 28001, cb)).errorCode);
		Assert.Equal(Messages.UNKNOWN_ID, Answer(cb => ServerManager.Instance.SendMSG_GetRaidEventData("raid9", cb)).errorCode);
		// A shared goal's reward is a guild's.
		Assert.Equal(Messages.NOT_IN_A_GUILD, Answer(cb => ServerManager.Instance.SendMSG_eventCollectProgressionReward("pe1", "goal_pe1_shared_1", cb)).errorCode);
		// A checkpoint not won yet has no reward; a leaderboard pays out only after its main phase.
		Assert.Equal(Messages.GOAL_NOT_REACHED, Answer(cb => ServerManager.Instance.SendMSG_eventCollectChallengeEventBattleRewards("1", cb)).errorCode);
		Assert.Equal(Messages.EVENT_NOT_RUNNING, Answer(cb => ServerManager.Instance.SendMSG_CollectPersonalLeaderboardReward("lb1", cb)).errorCode);
		ServerObj_Response ranking = Answer(cb => ServerManager.Instance.SendMSG_GetLeaderboardRanking("lb1", cb));
		Assert.False(ranking.userRanking.IsRanked);
		Assert.Equal(0, ranking.userRanking.Rank);
	}
}
