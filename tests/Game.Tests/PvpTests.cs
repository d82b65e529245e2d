// The arena, its seasons and the tournament against the game server stand-in, as the village runs
// them: a match won moves the trophies and the brawl's ranking, the opponents refreshed for coins,
// an ended season's reward claimed, a tournament match reported; then the rules they rest on: a
// season's reward is claimed once, and only after the season; a match needs a defender team and
// is reported once.
using System;
using System.IO;
using System.Linq;
using ServerObjects;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PvpTests : GameTest
{
	// The stand-in's arena calendar (stubs/GameServer/pvp.json): a week, two weeks a season.
	const long WEEK = 604800;

	public PvpTests()
	{
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", GameServer.Start() + "endpoints");
		Scenes.Register();
		StartInVillage();
	}

	public override void Dispose()
	{
		// The game's own restart clears the statics the session leaves behind.
		StartSceneManager.RestartGame();
		SocialManager.Instance.userCheckinDone = false;
		base.Dispose();
		GameServer.Stop();
		Messages.PvpClockOffset = 0;
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", null);
	}

	static bool InVillage()
	{
		return VillageManager.Instance != null && VillageManager.Instance.IsReady() && !LoadingManager.Instance.IsLoading();
	}

	// A new player's start without the intro (the dev start screen), until the village, its queued
	// menus closed.
	static void StartInVillage()
	{
		SceneManager.LoadScene(Program.FirstScene);
		Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<DevStartManager>() != null, 10));
		PlayerLoop.RunFrame();
		DevStartManager dev = UnityEngine.Object.FindObjectOfType<DevStartManager>();
		dev.newUserToggle.isOn = true;
		dev.doIntroToggle.isOn = false;
		dev.startGame();
		Assert.True(PlayerLoop.RunUntil(InVillage, 1200), "no village");
		CloseMenus();
	}

	// The menus the village opens by itself (its menu queue) closed, until it stays at home.
	internal static void CloseMenus()
	{
		int home = 0;
		Assert.True(PlayerLoop.RunUntil(() =>
		{
			VillageManager.Instance.CloseAllMenus();
			home = VillageManager.Instance.AtVillageHome() ? home + 1 : 0;
			return home > 10;
		}, 300), "the village does not stay at home");
	}

	// From the match's end screen back to the village (its OK button).
	static void BackToVillage()
	{
		Singleton<PostBattleClearManager>.Instance.EnterVillage();
		Assert.True(PlayerLoop.RunUntil(InVillage, 1200), "no village");
		CloseMenus();
	}

	// A message sent as the game sends it, and its answer once it came.
	static ServerObj_Response Answer(Action<Action<ServerObj_Response>> send)
	{
		ServerObj_Response response = null;
		send(r => response = r);
		Assert.True(PlayerLoop.RunUntil(() => response != null, 100), "no answer");
		return response;
	}

	// The arena button (the village's own menus closed first), until the arena shows the server's brawl.
	static menu_Pvp OpenArena()
	{
		Assert.True(PlayerLoop.RunUntil(() =>
		{
			if (VillageManager.TryGetMenu<menu_Pvp>() == null)
			{
				VillageManager.Instance.CloseAllMenus();
				Commands.Click("m_ButtonArena");
			}
			menu_Pvp arena = VillageManager.TryGetMenu<menu_Pvp>();
			return arena != null && arena.m_RankText.text != string.Empty;
		}, 300), "no arena");
		return VillageManager.TryGetMenu<menu_Pvp>();
	}

	// The rank the season results show.
	static string RankValue(menu_Pvp arena)
	{
		return arena.m_SeasonResults.GetComponentsInChildren<UnityEngine.UI.Text>(true).First(t => t.name == "m_RankValueText").text;
	}

	static int BrawlRank()
	{
		return Singleton<BrawlManager>.Instance.GetBrawlCache().UserByID(BlitzHelper.currentUser.ID).rank;
	}

	// Fight: the team select against the first opponent, the two strongest heroes remembered in it
	// (as the arena tutorial leaves them).
	static SubMenu_PvpTeamSelect Fight()
	{
		int slot = 0;
		foreach (Character hero in BlitzHelper.currentUser.units.Values.OrderByDescending(unit => unit.displayPower).Take(2))
		{
			PlayerPrefs.SetInt(string.Format(SubMenu_PvpTeamSelect.REMEMBER_SELECTED_UNIT_KEY, slot++), hero.unitID);
		}
		Commands.Click("fightButton");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<menu_PvpVersusMenu>() != null, 100), "no team select");
		PlayerLoop.RunFrames(2);
		return VillageManager.TryGetMenu<menu_PvpVersusMenu>().m_TeamSelect;
	}

	// The team select's fight, the battle won as it starts, until the match's end is reported and
	// its end screen shows.
	static void WinMatch(SubMenu_PvpTeamSelect teamSelect, Func<bool> reported)
	{
		teamSelect.StartBattle();
		Assert.True(PlayerLoop.RunUntil(() => BattleManager.Instance() != null, 600), "no battle");
		BattleManager.Instance().EndBattle(true);
		Assert.True(PlayerLoop.RunUntil(reported, 1200), "the match's end was not reported");
		Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectsOfType<RewardSequencePVP2>().Any(screen => screen.gameObject.activeInHierarchy), 300), "no end screen");
	}

	// The server's arena calendar past the end of its season (and of its weeks).
	static void EndTheSeason()
	{
		Messages.PvpClockOffset = 2 * WEEK;
	}

	[Fact]
	public void AMatchWonMovesTheTrophiesAndTheBrawlRanking()
	{
		menu_Pvp arena = OpenArena();
		// A new player: no trophies, last of the straw league's brawl (four computer-run players).
		Assert.Equal(0, BlitzHelper.currentUser.pvpTrophies);
		Assert.Equal("5", arena.m_RankText.text);
		Assert.Equal("0", arena.m_TrophyText.text);

		SubMenu_PvpTeamSelect teamSelect = Fight();
		pvpOppData opponent = BattleInitData.potentialOpponentsData[0];
		Assert.Equal(20, opponent.numTrophies);
		WinMatch(teamSelect, () => BlitzHelper.currentUser.pvpTrophies != 0);

		Assert.Equal(30, BlitzHelper.currentUser.pvpTrophies);
		Assert.True(PlayerLoop.RunUntil(() => Singleton<BrawlManager>.Instance.GetBrawlCache() != null && BrawlRank() == 4, 100));
		Brawl brawl = Singleton<BrawlManager>.Instance.GetBrawlCache();
		Assert.Equal(0, brawl.UserByID(opponent.userID).trophies);
		Assert.Equal(5, brawl.UserByID(opponent.userID).rank);

		// The world's ranking follows too.
		ServerObj_Response world = Answer(cb => ServerManager.Instance.SendMSG_getWorldPVPRankings(0, 99, cb));
		Assert.Equal(BlitzHelper.currentUser.ID, world.leaderboardUsers[6].user.userID);
		Assert.Equal(7, world.leaderboardUsers[6].user.rank);
	}

	[Fact]
	public void AfterThreePlacementsAMatchIsAgainstTheRealOpponent()
	{
		// Each placement match is faked (PvpDB's team, one opponent, no refresh) and its win adds the next key.
		foreach (int key in DB.PvpDB.s_PlacementMatchkeys)
		{
			OpenArena();
			SubMenu_PvpTeamSelect placement = Fight();
			Assert.Single(BattleInitData.potentialOpponentsData);
			Assert.False(placement.m_NewEnemyButton.gameObject.activeInHierarchy);
			WinMatch(placement, () => BlitzHelper.currentUser.keys.ContainsKey(key));
			Assert.True(BattleInitData.pvpFaked);
			BackToVillage();
		}

		OpenArena();
		SubMenu_PvpTeamSelect teamSelect = Fight();
		Assert.Equal(3, BattleInitData.potentialOpponentsData.Count);
		Assert.True(teamSelect.m_NewEnemyButton.gameObject.activeInHierarchy);
		teamSelect.StartBattle();
		Assert.True(PlayerLoop.RunUntil(() => BattleManager.Instance() != null, 600), "no battle");
		Assert.False(BattleInitData.pvpFaked);
	}

	[Fact]
	public void TheOpponentsAreRefreshedForCoins()
	{
		OpenArena();
		SubMenu_PvpTeamSelect teamSelect = Fight();
		int first = BattleInitData.potentialOpponentsData[0].userID;
		long coins = BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.coins];
		int cost = BrawlManager.CalculateNewOpponentCost(0);

		teamSelect.ButtonNewOpponent();
		Assert.True(PlayerLoop.RunUntil(() => BattleInitData.potentialOpponentsData[0].userID != first, 100), "no new opponent");

		// The three nearest in trophies were shown; the next three come.
		Assert.Equal("Orrick", teamSelect.m_OpponentName.text);
		Assert.Equal("300", teamSelect.m_OpponentTrophyCount.text);
		Assert.Equal(coins - cost, BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.coins]);
		Assert.Equal(BrawlManager.CalculateNewOpponentCost(1).ToString(), teamSelect.m_NewEnemyCost.text);
	}

	[Fact]
	public void AnEndedSeasonShowsItsResultsAndItsRewardIsClaimed()
	{
		OpenArena();
		WinMatch(Fight(), () => BlitzHelper.currentUser.pvpTrophies != 0);
		BackToVillage();

		EndTheSeason();
		menu_Pvp arena = OpenArena();
		// The last week's brawl and the season ended: their results show, the brawl's first.
		Assert.True(PlayerLoop.RunUntil(() => arena.m_SeasonResults.gameObject.activeSelf, 100), "no season results");
		Assert.True(Singleton<BrawlManager>.Instance.GetBrawlCache().season.ID == 2);
		// The new week's brawl ends within a week of the game's clock.
		Assert.InRange(Singleton<BrawlManager>.Instance.GetBrawlCache().end - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 1, WEEK);
		Assert.Equal("4", RankValue(arena));

		// The brawl's rewards (the ended brawl's answer brought them), shown; then the season's
		// reward, claimed: the 7th of the season gets GSBigTournamentWeekReward's band 2-10.
		arena.m_SeasonResults.OnCollectRewardsButtonClicked();
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<RewardSequenceScreen>() != null, 100), "no brawl rewards");
		VillageManager.TryGetMenu<RewardSequenceScreen>().SkipButtonPressed();
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<RewardSequenceScreen>() == null, 300), "the brawl rewards stay");
		Assert.Equal("7", RankValue(arena));
		arena.m_SeasonResults.OnCollectRewardsButtonClicked();
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.items.ContainsKey(130002), 100), "no season reward");
		Assert.Equal(1, BlitzHelper.currentUser.items[130002]);
		Assert.False(Singleton<BrawlManager>.Instance.AreSeasonRewardsReady());
	}

	[Fact]
	public void ATournamentMatchIsReported()
	{
		// The running tournament's state (tickets topped up), then an opponent and the team select,
		// as the tournament menu's fight gets them.
		Answer(cb => ServerManager.Instance.SendMSG_GetTournamentEventInfo(cb));
		TournamentEvent tournament = TournamentEvent.currentEvent;
		Assert.Equal("tour1", tournament.id);
		Assert.Equal(0, TournamentEvent.currentState.matchesPlayed);
		Assert.Equal(tournament.stamina_max, BlitzHelper.currentUser.items[tournament.stamina_item_id]);
		// Its menu opens and stays shown while the player is unranked (only the ranks' panels hide).
		menu_EventTournament.OpenMenu(tournament);
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<menu_EventTournament>() != null && VillageManager.TryGetMenu<menu_EventTournament>().gameObject.activeInHierarchy, 100), "no tournament menu");

		WinTournamentMatch(tournament, 1);
		Assert.Equal(tournament.stamina_max - 1, BlitzHelper.currentUser.items[tournament.stamina_item_id]);
		Assert.Equal(1, TournamentEvent.currentState.winStreak);
		Assert.True(TournamentEvent.currentState.personalTrophies >= tournament.tokensPerWin);
		Assert.Equal(1, TournamentEvent.currentState.personalRank);
	}

	[Fact]
	public void ATournamentTicketIsBoughtFromItsResupplyWhenNoneIsLeft()
	{
		// In a guild (the tournament's fight asks for one), the day's tickets used up (the dev tools' item cheat).
		Commands.Click("m_ButtonGuilds");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<menu_GuildHub>() != null, 100), "no guild hub");
		PlayerLoop.RunFrames(2);
		Commands.Type("m_NameInput", "Wyld Ones");
		Commands.Click("m_CreateButton");
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.guildId > 0, 100), "no guild made");
		CloseMenus();
		Answer(cb => ServerManager.Instance.SendMSG_GetTournamentEventInfo(cb));
		TournamentEvent tournament = TournamentEvent.currentEvent;
		Answer(cb => ServerManager.Instance.SendMSG_addItem(tournament.stamina_item_id, -tournament.stamina_max, false, cb));
		Assert.Equal(0, BlitzHelper.currentUser.items[tournament.stamina_item_id]);
		long crowns = BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.crowns];
		menu_EventTournament.OpenMenu(tournament);
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<menu_EventTournament>() != null && VillageManager.TryGetMenu<menu_EventTournament>().gameObject.activeInHierarchy, 100), "no tournament menu");

		// Fight opens the ticket's resupply, whose craft buys the one missing for its crowns.
		Commands.Click("m_FightButton");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<Menu_Resupply>() != null, 100), "no resupply");
		PlayerLoop.RunFrames(2);
		Commands.Click("buttBuyItem");
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.items[tournament.stamina_item_id] == 1, 100), "no ticket bought");
		Assert.Equal(crowns - 20, BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.crowns]);

		WinTournamentMatch(tournament, 1);
		Assert.Equal(0, BlitzHelper.currentUser.items[tournament.stamina_item_id]);
	}

	// The tournament's opponent and team select (the strongest hero), as its menu's fight gets them, the match won.
	static void WinTournamentMatch(TournamentEvent tournament, int played)
	{
		Character strongest = BlitzHelper.currentUser.units.Values.OrderByDescending(unit => unit.displayPower).First();
		PlayerPrefs.SetInt(string.Format(SubMenu_PvpTeamSelect.REMEMBER_TOURNAMENT_UNIT_KEY, 0), strongest.unitID);
		ServerObj_Response opponent = Answer(cb => ServerManager.Instance.SendMSG_tournamentGetOpponent(cb));
		menu_PvpVersusMenu versus = VillageManager.Instance.OpenMenu<menu_PvpVersusMenu>(VillageManager.MenuType.Menu_PvpVersusMenu, menu => menu.Setup(opponent, tournament, true));
		PlayerLoop.RunFrames(2);
		WinMatch(versus.m_TeamSelect, () => TournamentEvent.currentState.matchesPlayed == played);
	}

	[Fact]
	public void ATournamentMatchsEndScreenShowsTheChangeOfTrophies()
	{
		Answer(cb => ServerManager.Instance.SendMSG_GetTournamentEventInfo(cb));
		TournamentEvent tournament = TournamentEvent.currentEvent;
		WinTournamentMatch(tournament, 1);
		BackToVillage();
		int before = TournamentEvent.currentState.personalTrophies;

		WinTournamentMatch(tournament, 2);
		RewardSequencePVP2 screen = UnityEngine.Object.FindObjectsOfType<RewardSequencePVP2>().First(s => s.gameObject.activeInHierarchy);
		// What its animation's event writes.
		screen.UpdateValuesEvent();
		Assert.Equal(TournamentEvent.currentState.personalTrophies.ToString(), screen.m_PlayerTrophyText.text);
		Assert.Equal("+" + (TournamentEvent.currentState.personalTrophies - before), screen.m_PlayerTrophyChangeText.text);
	}

	[Fact]
	public void ASeasonRewardIsClaimedOnceAndOnlyAfterTheSeason()
	{
		ServerObj_Response early = Answer(cb => ServerManager.Instance.SendMSG_claimBigBrawlRewards(cb));
		Assert.False(early.success);
		Assert.Equal(Messages.PVP_NOTHING_TO_CLAIM, early.errorCode);

		OpenArena();
		WinMatch(Fight(), () => BlitzHelper.currentUser.pvpTrophies != 0);
		EndTheSeason();
		Assert.True(Answer(cb => ServerManager.Instance.SendMSG_claimBigBrawlRewards(cb)).success);

		ServerObj_Response twice = Answer(cb => ServerManager.Instance.SendMSG_claimBigBrawlRewards(cb));
		Assert.False(twice.success);
		Assert.Equal(Messages.PVP_ALREADY_CLAIMED, twice.errorCode);
		Assert.Equal(1, BlitzHelper.currentUser.items[130002]);
	}

	[Fact]
	public void AClaimedSeasonRewardIsALifetimeAwardOfTheProfile()
	{
		OpenArena();
		WinMatch(Fight(), () => BlitzHelper.currentUser.pvpTrophies != 0);
		BackToVillage();
		EndTheSeason();
		Assert.True(Answer(cb => ServerManager.Instance.SendMSG_claimBigBrawlRewards(cb)).success);

		// The 7th of season 1 (as above).
		listItem_LifetimeAward award = Assert.Single(ProfileTests.OpenOwnProfile().GetComponentsInChildren<listItem_LifetimeAward>());
		Assert.Equal("#7", award.transform.Find("m_RankText").GetComponent<UnityEngine.UI.Text>().text);
	}

	[Fact]
	public void AMatchNeedsADefenderTeamAndIsReportedOnce()
	{
		ServerObj_Response opponents = Answer(cb => ServerManager.Instance.SendMSG_pvpGetOpponents(cb));
		int opponentID = opponents.oppData[0].userID;

		ServerObj_Response refused = Answer(cb => ServerManager.Instance.SendMSG_pvpStartMatch(opponentID, cb));
		Assert.False(refused.success);
		Assert.Equal(Messages.PVP_NO_DEFENDERS, refused.errorCode);

		ServerManager.Instance.SendMSG_pvpSetPVPDefender(BlitzHelper.currentUser.units.Keys.Take(2).ToList(), new System.Collections.Generic.List<int> { 10, 10 });
		ServerObj_Response started = Answer(cb => ServerManager.Instance.SendMSG_pvpStartMatch(opponentID, cb));
		Assert.True(started.success, started.error);
		Assert.True(started.pvpID > 0);

		ServerObj_Response ended = Answer(cb => ServerManager.Instance.SendMSG_pvpEndMatch(started.pvpID, opponentID, false, null, null, null, null, string.Empty, -1, null, null, cb));
		Assert.True(ended.success, ended.error);
		Assert.Equal(0, BlitzHelper.currentUser.pvpTrophies);
		ServerObj_Response again = Answer(cb => ServerManager.Instance.SendMSG_pvpEndMatch(started.pvpID, opponentID, true, null, null, null, null, string.Empty, -1, null, null, cb));
		Assert.False(again.success);
		Assert.Equal(Messages.PVP_NO_MATCH, again.errorCode);
	}
}
