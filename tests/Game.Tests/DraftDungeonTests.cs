// The weekly draft dungeon against the game server stand-in: a floor's run from the village (the
// menu, the draft, the floor's battles as the battle reports them to DraftDungeonManager, the floor
// reward, the rankings), then the rules the run rests on: health and cooldowns carry from battle to
// battle, a discarded hero is out of the run, a locked dungeon starts nothing, a reward is claimed
// once, a run without heroes starts over, and the week's end gives last week's reward.
using System;
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class DraftDungeonTests : GameTest
{
	public DraftDungeonTests()
	{
		BinData.Build(System.IO.Path.Combine(Application.dataPath, "Bundles"));
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", GameServer.Start() + "endpoints");
		Scenes.Register();
	}

	public override void Dispose()
	{
		BattleInitData.isDraftDungeon = false;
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

	// ---- helpers ----

	// A new player logged in (the rules need no more).
	static void Login()
	{
		LoginTests.FetchEndpoints();
		LoginTests.LoginScene();
		Assert.True(LoginManager.loggedIn);
	}

	// A new player's start, as he runs it (the dev start screen, without the intro), into the village.
	static void StartToVillage()
	{
		SceneManager.LoadScene(Program.FirstScene);
		Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<DevStartManager>() != null, 10));
		PlayerLoop.RunFrame();
		DevStartManager dev = UnityEngine.Object.FindObjectOfType<DevStartManager>();
		dev.newUserToggle.isOn = true;
		dev.doIntroToggle.isOn = false;
		dev.startGame();
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.Instance != null && VillageManager.Instance.IsReady() && !LoadingManager.Instance.IsLoading(), 1200), "no village");
	}

	// The dungeon of a week that ends in an hour (whatever the clock says of the real week).
	static DraftDungeonManager OpenWeek()
	{
		DraftDungeonManager dungeon = DraftDungeonManager.Instance;
		dungeon.SetEndTime(3600);
		Assert.True(PlayerLoop.RunUntil(() => !dungeon.IsDisabled(), 100), "no dungeon");
		Assert.False(dungeon.IsLocked());
		return dungeon;
	}

	// Runs frames until every move sent has its answer and the server's dungeon is the state.
	static void Settle(DraftDungeonManager dungeon)
	{
		bool changed = false;
		Action onChanged = () => changed = true;
		dungeon.AddDungeonChangedAction(onChanged);
		dungeon.UpdateRankings();
		Assert.True(PlayerLoop.RunUntil(() => changed, 200), "no answer");
		dungeon.RemoveDungeonChangedAction(onChanged);
	}

	static ServerObj_Response Wait(Action<Action<ServerObj_Response>> send)
	{
		ServerObj_Response answer = null;
		send(r => answer = r);
		Assert.True(PlayerLoop.RunUntil(() => answer != null, 200), "no answer");
		return answer;
	}

	// The draft as the battle's draft menu makes it (menu_DraftDungeonBattleSelect): heroes offered two
	// at a time, the first drafted and the second discarded, until the team is full or none is left.
	static List<Character> Draft(DraftDungeonManager dungeon, int teamSize)
	{
		List<Character> offers = dungeon.GenerateAvailableDraftList(true);
		List<Character> team = new List<Character>();
		while (team.Count < teamSize && offers.Count > 0)
		{
			Character picked = offers[0];
			offers.RemoveAt(0);
			if (offers.Count > 0)
			{
				dungeon.DiscardCharacter(offers[0]);
				offers.RemoveAt(0);
			}
			dungeon.DraftCharacter(picked);
			team.Add(picked);
		}
		return team;
	}

	// The team as a battle sets its heroes up (copies of the units, CharSetup, the dungeon's health),
	// with its cooldowns.
	static Dictionary<int, BattleCharacter> Battle(DraftDungeonManager dungeon, List<Character> team)
	{
		BattleInitData.isDraftDungeon = true;
		Dictionary<int, BattleCharacter> heroes = new Dictionary<int, BattleCharacter>();
		foreach (Character hero in team)
		{
			heroes.Add(heroes.Count, new CharSetup().CreateBattleCharacter(hero.CreateCleanDuplicate(), true, heroes.Count));
		}
		dungeon.ApplyCooldowns(heroes);
		return heroes;
	}

	static long Coins()
	{
		return CurrencyManager.getCurrency(CurrencyManager.SOFT_CURRENCY_TYPE);
	}

	// ---- the run ----

	[Fact]
	public void TheBattlesDraftMenuOffersTwoHeroesAndTheFirstPickedJoinsTheRun()
	{
		StartToVillage();
		DraftDungeonManager dungeon = OpenWeek();
		VillageManager.Instance.m_ButtonDraftDungeon.onClick.Invoke();
		PlayerLoop.RunFrames(10);
		VillageManager.TryGetMenu<menu_DraftDungeon>().ButtonPreBattle();

		// In the battle, before the heroes are set up, the draft menu offers two of them.
		Func<menu_DraftDungeonBattleSelect> draft = () => UnityEngine.Object.FindObjectOfType<menu_DraftDungeonBattleSelect>();
		Assert.True(PlayerLoop.RunUntil(() => draft() != null, 600), "no draft menu");
		Assert.Empty(dungeon.GetUsedCharacters());
		draft().ButtonHero1();
		draft().SelectAnimationFinishedEvent();
		PlayerLoop.RunFrames(10);
		Assert.Single(dungeon.GetUsedCharacters(), unit => !unit.discarded);
		Assert.Single(dungeon.GetUsedCharacters(), unit => unit.discarded);
	}

	// The pick's animation, as the editor wired it, tells the menu at its end: the next offer comes.
	[Fact]
	public void APickTappedEndsItsAnimationAndTheNextOfferComes()
	{
		StartToVillage();
		DraftDungeonManager dungeon = OpenWeek();
		VillageManager.Instance.m_ButtonDraftDungeon.onClick.Invoke();
		Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("m_FightButton") != null, 100), "no fight button");
		Commands.Run("click m_FightButton");
		for (int pick = 1; pick <= 2; pick++)
		{
			Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("m_CharacterPortraitOne") != null, 600), "no offer " + pick);
			Commands.Run("click m_CharacterPortraitOne");
			Assert.True(PlayerLoop.RunUntil(() => dungeon.GetUsedCharacters().Count(unit => !unit.discarded) == pick, 100), "pick " + pick + " not drafted");
			// The animation lasts a second.
			PlayerLoop.RunFrames(40);
		}
	}

	[Fact]
	public void AFloorOfTheDraftDungeonFromTheVillage()
	{
		StartToVillage();
		DraftDungeonManager dungeon = OpenWeek();

		// The village's button opens the menu, which draws the week: its floors and the heroes.
		VillageManager.Instance.m_ButtonDraftDungeon.onClick.Invoke();
		PlayerLoop.RunFrames(10);
		menu_DraftDungeon menu = VillageManager.TryGetMenu<menu_DraftDungeon>();
		Assert.NotNull(menu);
		Assert.True(menu.m_FightButton.gameObject.activeSelf);
		int heroCount = BlitzHelper.currentUser.units.Count;
		Assert.Equal(string.Format("<size=28>{0}</size><color=#ffffff>/{0}</color>", heroCount), menu.m_HeroesAvailableText.text);
		Assert.Equal(GSDraftDungeonFloor.data.Count, dungeon.GetFloors().Count);
		GSDraftDungeonFloor floor = dungeon.GetCurrentFloor();
		Assert.Equal(GSDraftDungeonFloor.data.Values.First().id, floor.id);

		// Fight: the battle of the run's place begins, its waves the floor's battles.
		dungeon.StartBattle();
		Dictionary<int, List<Character>> waves = dungeon.GetEnemyGroups();
		Assert.Equal(DraftDungeonManager.MAX_BATTLES_PER_FLOOR, waves.Count);
		Assert.Equal(GSDraftDungeonEnemy.data.Values.Count(e => e.floorID == floor.id && e.group == 1), waves[0].Count);
		GSDraftDungeonDifficulty difficulty = GSDraftDungeonDifficulty.data.Values.First(d => d.pvpTier == dungeon.GetPvPTier() && d.floorNumber == 1 && d.group == 1);
		Assert.Equal(difficulty.power * GSDraftDungeonEnemy.data.Values.First(e => e.floorID == floor.id && e.group == 1).powerMultiplier, waves[0][0].powerOverride, 3);

		// The initial draft, then each wave won as the battle reports it.
		List<Character> team = Draft(dungeon, 4);
		Assert.NotEmpty(team);
		Assert.True(dungeon.IsInitialDraftDone());
		Dictionary<int, BattleCharacter> heroes = Battle(dungeon, team);
		dungeon.CompleteBattle(heroes, true);
		Assert.Equal(0, dungeon.GetFloorIndex());
		Assert.Equal(1, dungeon.GetBattleIndex());
		dungeon.CompleteBattle(heroes, true);
		Assert.Equal(1, dungeon.GetFloorIndex());
		Assert.Equal(0, dungeon.GetBattleIndex());
		Assert.True(dungeon.IsRewardAvailable());
		Assert.Same(floor, dungeon.GetRewardsFloor());
		// The battle's end reports the last wave again: nothing more is recorded.
		dungeon.CompleteBattle(heroes, true);
		Settle(dungeon);
		Assert.Equal(1, dungeon.GetFloorIndex());
		Assert.Equal(DraftDungeonManager.MAX_BATTLES_PER_FLOOR, dungeon.GetHighScore());
		Assert.True(dungeon.IsRewardAvailable());

		// The floor's reward: its coins and a hero token (the chances of the tokens add up to 1).
		GSDraftDungeonReward reward = GSDraftDungeonReward.data.Values.First(r => r.pvpTier == dungeon.GetPvPTier() && r.floorNumber == 1);
		long coins = Coins();
		ServerObj_Response answer = null;
		Assert.Same(reward, dungeon.ClaimFloorReward(r => answer = r));
		Assert.True(PlayerLoop.RunUntil(() => answer != null, 200));
		Assert.True(answer.success);
		Assert.Equal(coins + reward.coins, Coins());
		int token = answer.itemsAdded.Select(i => i.itemID).Single(id => GSDraftDungeonToken.data.Values.Any(t => GSCharacter.ByID(t.characterID).tokenItemID == id));
		Assert.Equal(1, BlitzHelper.currentUser.items[token]);
		Assert.False(dungeon.IsRewardAvailable());

		// The rankings: the player among the week's players, by how deep they got.
		Settle(dungeon);
		List<DraftDungeonManager.RankList> ranks = dungeon.GetRanks();
		DraftDungeonManager.RankList mine = ranks.Single(r => r.m_Players.Any(p => p.userID == BlitzHelper.currentUser.ID));
		Assert.Equal(dungeon.GetHighScore(), mine.m_Score);
		Assert.Equal(dungeon.GetCurrentRank(), mine.m_Rank);
		Assert.Equal(1 + ranks.Where(r => r.m_Score > mine.m_Score).Sum(r => r.m_Players.Count), mine.m_Rank);
		Assert.True(ranks.Count > 1);

		// The menu's leaderboard lists them, the player's row with his rank.
		Func<ListItem_DDLeaderboardPanel[]> leaderboardRows = () => UnityEngine.Object.FindObjectsOfType<ListItem_DDLeaderboardPanel>().Where(r => r.m_Player != null).ToArray();
		menu.ButtonLeaderBoard();
		Assert.True(PlayerLoop.RunUntil(() => leaderboardRows().Length > 0, 200));
		ListItem_DDLeaderboardPanel[] rows = leaderboardRows();
		Assert.Equal(ranks.Where(r => r.m_Score > 0).Sum(r => r.m_Players.Count), rows.Length);
		ListItem_DDLeaderboardPanel row = rows.Single(r => r.m_Player.userID == BlitzHelper.currentUser.ID);
		Assert.Equal(mine.m_Rank.ToString(), row.m_RankText.text);
		Assert.True(row.m_LocalPlayerHighlight.activeSelf);
	}

	// Every floor done: Fight is hidden, the last floor's chest claims its reward, then the run starts over.
	[Fact]
	public void TheLastFloorsChestClaimsItsRewardAndTheRunStartsOver()
	{
		StartToVillage();
		DraftDungeonManager dungeon = OpenWeek();
		Dictionary<int, BattleCharacter> heroes = null;
		foreach (GSDraftDungeonFloor floor in dungeon.GetFloors())
		{
			if (dungeon.IsRewardAvailable())
			{
				Wait(done => dungeon.ClaimFloorReward(done));
			}
			dungeon.StartBattle();
			heroes = heroes ?? Battle(dungeon, Draft(dungeon, 4));
			for (int i = 0; i < DraftDungeonManager.MAX_BATTLES_PER_FLOOR; i++)
			{
				dungeon.CompleteBattle(heroes, true);
			}
		}
		Settle(dungeon);
		Assert.True(dungeon.IsDungeonComplete() && dungeon.IsRewardAvailable());

		VillageManager.Instance.m_ButtonDraftDungeon.onClick.Invoke();
		PlayerLoop.RunFrames(10);
		menu_DraftDungeon menu = VillageManager.TryGetMenu<menu_DraftDungeon>();
		Assert.False(menu.m_FightButton.gameObject.activeSelf);
		long coins = Coins();
		Commands.Run("click m_RewardsChest");
		Assert.True(PlayerLoop.RunUntil(() => Coins() > coins, 200), "no reward");
		Commands.Run("click m_ResetButton");
		Settle(dungeon);
		Assert.Equal(0, dungeon.GetFloorIndex());
		Assert.Empty(dungeon.GetUsedCharacters());
	}

	// ---- the rules ----

	[Fact]
	public void HealthAndCooldownsCarryToTheNextBattle()
	{
		Login();
		DraftDungeonManager dungeon = OpenWeek();
		dungeon.StartBattle();
		List<Character> team = Draft(dungeon, 4);
		Dictionary<int, BattleCharacter> heroes = Battle(dungeon, team);
		BattleCharacter hurt = heroes[0];
		Skill skill = hurt.character.skills.First();

		// The first wave leaves the hero at half health with a skill two turns from ready.
		hurt.character.hp = hurt.character.maxHP / 2f;
		skill.currentCooldown = 2;
		dungeon.CompleteBattle(heroes, true);
		Settle(dungeon);
		DungeonUnit unit = dungeon.GetCharacter(hurt.character.unitID);
		Assert.InRange(unit.hpPct, 0.49f, 0.51f);
		Assert.Equal(2, unit.skills[skill.id]);

		// The next battle's hero starts so.
		Dictionary<int, BattleCharacter> next = Battle(dungeon, new List<Character> { BlitzHelper.currentUser.units[hurt.character.unitID] });
		Assert.Equal(2, next[0].character.skills.First(s => s.id == skill.id).currentCooldown);
		Assert.InRange(next[0].character.hp / next[0].character.maxHP, 0.49f, 0.51f);
	}

	[Fact]
	public void ADiscardedHeroIsOutOfTheRun()
	{
		Login();
		DraftDungeonManager dungeon = OpenWeek();
		int heroCount = BlitzHelper.currentUser.units.Count;
		List<Character> offers = dungeon.GenerateAvailableDraftList(true);
		Assert.Equal(heroCount, offers.Count);
		// The same place offers the same heroes in the same order.
		Assert.Equal(offers.Select(c => c.unitID), dungeon.GenerateAvailableDraftList(true).Select(c => c.unitID));

		Character discarded = offers[1];
		dungeon.DiscardCharacter(discarded);
		dungeon.DraftCharacter(offers[0]);
		Settle(dungeon);
		Assert.True(dungeon.GetCharacter(discarded.unitID).discarded);
		Assert.DoesNotContain(discarded.unitID, dungeon.GenerateAvailableDraftList(true).Select(c => c.unitID));
		Assert.Equal(heroCount - 1, dungeon.GetAvailableHeroCount());

		// He cannot be drafted after all: the manager keeps him out, the server refuses him.
		dungeon.DraftCharacter(discarded);
		Assert.True(dungeon.GetCharacter(discarded.unitID).discarded);
		ServerObj_Response answer = Wait(done => ServerManager.Instance.SendMSG_dungeonDraftUnit(discarded.unitID, done));
		Assert.False(answer.success);
		Assert.Equal(Messages.DUNGEON_REFUSED, answer.errorCode);
	}

	[Fact]
	public void ALockedDungeonStartsNothing()
	{
		Login();
		DraftDungeonManager dungeon = OpenWeek();
		int weekStateChanges = 0;
		dungeon.AddWeekStateChangedAction(() => weekStateChanges++);

		// The week ends: the dungeon is locked until the next week.
		dungeon.SetEndTime(0);
		Assert.True(PlayerLoop.RunUntil(() => dungeon.IsLocked(), 200));
		Assert.Equal(1, weekStateChanges);
		Assert.Equal(0f, dungeon.GetTimer());
		Assert.True(dungeon.GetLockedTimer() > 0f);

		// No battle begins, so a battle's result is not recorded; the server refuses the moves.
		dungeon.StartBattle();
		dungeon.CompleteBattle(new Dictionary<int, BattleCharacter>(), true);
		Assert.Equal(0, dungeon.GetBattleIndex());
		Assert.Equal(Messages.DUNGEON_LOCKED, Wait(done => ServerManager.Instance.SendMSG_dungeonStartBattle(done)).errorCode);
		int unitID = BlitzHelper.currentUser.units.Keys.First();
		Assert.Equal(Messages.DUNGEON_LOCKED, Wait(done => ServerManager.Instance.SendMSG_dungeonDraftUnit(unitID, done)).errorCode);
		Settle(dungeon);
		Assert.Equal(0, dungeon.GetBattleIndex());
		Assert.Empty(dungeon.GetUsedCharacters());
	}

	[Fact]
	public void AFloorRewardIsClaimedOnce()
	{
		Login();
		DraftDungeonManager dungeon = OpenWeek();
		dungeon.StartBattle();
		Dictionary<int, BattleCharacter> heroes = Battle(dungeon, Draft(dungeon, 4));
		for (int i = 0; i < DraftDungeonManager.MAX_BATTLES_PER_FLOOR; i++)
		{
			dungeon.CompleteBattle(heroes, true);
		}
		Settle(dungeon);
		Assert.True(dungeon.IsRewardAvailable());

		// A waiting reward must be claimed before the next battle.
		Assert.Equal(Messages.DUNGEON_REFUSED, Wait(done => ServerManager.Instance.SendMSG_dungeonStartBattle(done)).errorCode);

		ServerObj_Response answer = null;
		Assert.NotNull(dungeon.ClaimFloorReward(r => answer = r));
		Assert.Null(dungeon.ClaimFloorReward(r => Assert.Fail("a second claim was sent")));
		Assert.True(PlayerLoop.RunUntil(() => answer != null, 200));
		Assert.True(answer.success);

		long coins = Coins();
		ServerObj_Response again = Wait(done => ServerManager.Instance.SendMSG_dungeonClaimFloorReward(done));
		Assert.False(again.success);
		Assert.Equal(Messages.DUNGEON_REFUSED, again.errorCode);
		Assert.Equal(coins, Coins());
	}

	[Fact]
	public void ARunWithoutHeroesStartsOver()
	{
		Login();
		DraftDungeonManager dungeon = OpenWeek();
		int heroCount = BlitzHelper.currentUser.units.Count;

		// Every hero drafted or discarded, and the team loses: none is left.
		dungeon.StartBattle();
		Dictionary<int, BattleCharacter> heroes = Battle(dungeon, Draft(dungeon, heroCount));
		dungeon.CompleteBattle(heroes, false);
		Settle(dungeon);
		Assert.True(dungeon.IsStuck());
		Assert.Equal(0, dungeon.GetAvailableHeroCount());
		Assert.Equal(Messages.DUNGEON_REFUSED, Wait(done => ServerManager.Instance.SendMSG_dungeonStartBattle(done)).errorCode);

		dungeon.StartOver();
		Settle(dungeon);
		Assert.False(dungeon.IsStuck());
		Assert.Equal(heroCount, dungeon.GetAvailableHeroCount());
		Assert.Equal(heroCount, dungeon.GenerateAvailableDraftList(true).Count);
	}

	[Fact]
	public void TheWeeksEndGivesLastWeeksReward()
	{
		Login();
		DraftDungeonManager dungeon = OpenWeek();
		dungeon.StartBattle();
		dungeon.CompleteBattle(Battle(dungeon, Draft(dungeon, 4)), true);
		Settle(dungeon);
		Assert.Equal(1, dungeon.GetHighScore());
		int rank = dungeon.GetCurrentRank();
		int week = dungeon.GetRanks().First().m_Players.First().week;

		// The week and its lock are over: a new week, with last week's result and reward.
		dungeon.SetEndTime(-100000);
		Assert.True(PlayerLoop.RunUntil(() => dungeon.IsLastWeeksRewardAvailable(), 200));
		Assert.Equal(0, dungeon.GetHighScore());
		Assert.Empty(dungeon.GetUsedCharacters());
		Assert.Equal(1, dungeon.GetLastWeeksScore());
		Assert.Equal(rank, dungeon.GetLastWeeksRank());
		Assert.True(dungeon.GetLastWeeksRanks().All(r => r.m_Players.All(p => p.week == week)));

		GSDraftDungeonWeeklyReward reward = GSDraftDungeonWeeklyReward.data.Values.Where(r => r.pvpTier == dungeon.GetLastWeeksPvPTier() && r.rank >= rank).OrderBy(r => r.rank).First();
		long coins = Coins();
		ServerObj_Response answer = null;
		Assert.Same(reward, dungeon.ClaimWeeklyReward(r => answer = r));
		Assert.Null(dungeon.ClaimWeeklyReward(null));
		Assert.True(PlayerLoop.RunUntil(() => answer != null, 200));
		Assert.True(answer.success);
		Assert.Equal(coins + reward.coins, Coins());
		Assert.Contains(answer.itemsAdded, i => i.itemID == reward.itemID);
		Assert.False(dungeon.IsLastWeeksRewardAvailable());
	}
}
