// The static data tables: read from their data files by id, replaced at run time, and the rules of
// the hero, level, arena reward, summon, store and battle enemy tables that the jobs rest on.
using System.Collections.Generic;
using Xunit;

public class StaticTablesTests : GameTest
{
	/// <summary>
	/// Each test starts from the tables read from their data files, and Dispose resets again, so a
	/// RuntimeFill cannot leak into other tests.
	/// </summary>
	public StaticTablesTests()
	{
		GSStaticDataManager.Reset();
	}

	public override void Dispose()
	{
		GSStaticDataManager.Reset();
		base.Dispose();
	}

	/// <summary>
	/// Builds an id-keyed table from the rows and swaps it in whole; Dictionary.Add throws on a
	/// repeated id, so each row needs its own id.
	/// </summary>
	static void Fill<T>(params T[] rows) where T : GSStaticData<T>
	{
		Dictionary<string, T> table = new Dictionary<string, T>();
		foreach (T row in rows)
		{
			table.Add(row.id, row);
		}
		GSStaticData<T>.RuntimeFill(table);
	}

	/// <summary>
	/// The second argument goes into the rare field, which the rarity-2 lookups below read as the
	/// cumulative experience needed to reach that level.
	/// </summary>
	static GSLevelExperience Level(int level, int rare)
	{
		return new GSLevelExperience { id = "level " + level, level = level, rare = rare };
	}

	[Fact]
	public void ATableLoadsFromItsFileAndAnswersNullForAMissingId()
	{
		GSCharacter tim = GSCharacter.ByID("tim");
		Assert.Equal(86, tim.classID);
		Assert.Equal("Gaea", tim.affinity);
		Assert.True(GSStaticData<GSAffinity>.IDExists("Gaea"));
		Assert.Null(GSCharacter.ByID("nobody"));
		Assert.False(GSStaticData<GSCharacter>.IDExists("nobody"));
	}

	[Fact]
	public void RuntimeFillReplacesTheTableAndItsLookups()
	{
		Assert.Equal("tim", GSCharacter.ByClassID(86).id);

		Fill(new GSCharacter { id = "tom", classID = 86, tokenItemID = 999 });

		Assert.Equal("tom", GSCharacter.ByClassID(86).id);
		Assert.Equal("tom", GSCharacter.ByTokenID(999).id);
		// tim is gone after the fill, so RuntimeFill replaces the table rather than merging, and
		// the class and token lookups follow the new rows.
		Assert.Null(GSCharacter.ByID("tim"));
	}

	[Fact]
	public void HeroesAreFoundByClassAndByTokenItem()
	{
		Assert.Equal("nat", GSCharacter.ByClassID(183).id);
		Assert.Equal("nat", GSCharacter.ByTokenID(GSCharacter.ByID("nat").tokenItemID).id);
		// A class or token id that no hero has, including 0, gives null.
		Assert.Null(GSCharacter.ByClassID(-5));
		Assert.Null(GSCharacter.ByTokenID(0));
	}

	[Theory]
	[InlineData("common", 1)]
	[InlineData("Very Rare", 3)]
	[InlineData("LEGENDARY", 5)]
	[InlineData("mythic", 0)]
	public void RarityNamesAreReadInAnyCase(string name, int rarity)
	{
		// Case is ignored and the space in a two-word name is kept; a name outside the known set
		// gives 0.
		Assert.Equal(rarity, GSCharacter.rarityNumberForName(name));
	}

	[Fact]
	public void LevelIsTheHighestWhoseTotalTheExperienceReaches()
	{
		Fill(Level(1, 0), Level(2, 60), Level(3, 180), Level(4, 360));

		// The answer is the highest row whose total the experience reaches: 179 is short of level
		// 3's 180 so it stays 2, and any amount past the last row caps at 4.
		Assert.Equal(1, GSLevelExperience.levelFromExperience(2, 0));
		Assert.Equal(2, GSLevelExperience.levelFromExperience(2, 179));
		Assert.Equal(3, GSLevelExperience.levelFromExperience(2, 180));
		Assert.Equal(4, GSLevelExperience.levelFromExperience(2, 100000));
	}

	[Fact]
	public void LevelsPastTheTableCostNothingMore()
	{
		Fill(Level(1, 0), Level(2, 60), Level(3, 180));

		Assert.Equal(0, GSLevelExperience.total(1, 2));
		// toNext(2) is 180 less 60; past the table, total holds at the last row's 180 and toNext
		// at the last level is 0.
		Assert.Equal(120, GSLevelExperience.toNext(2, 2));
		Assert.Equal(180, GSLevelExperience.total(9, 2));
		Assert.Equal(0, GSLevelExperience.toNext(3, 2));
	}

	[Fact]
	public void AHerosLevelStepsComeFromItsRaritysTotals()
	{
		Fill(Level(1, 0), Level(2, 60), Level(3, 180));
		GSCharacter rareHero = new GSCharacter { rarity = 2 };

		// Level 3 costs 180 - 60 = 120 over level 2, level 1 costs nothing, and 100 experience is
		// level 2 (60) with 40 toward the next.
		Assert.Equal(120, rareHero.ExpRequiredForLevel(3));
		Assert.Equal(0, rareHero.ExpRequiredForLevel(1));
		Assert.Equal(40, rareHero.ExpTowardsNextLevel(100));
	}

	[Fact]
	public void ArenaRanksEarnTheirBandsRewardElseTheCatchAll()
	{
		GSBigTournamentWeekReward.SeasonRewards season = GSBigTournamentWeekReward.GetRewardsForSeason(1);

		// In season 1's data, ranks 1 and 10 fall in different bands, 11 falls to the catch-all,
		// and rank 0 gets no reward.
		Assert.Equal(130003, season.GetRewardIDForRank(1));
		Assert.Equal(130002, season.GetRewardIDForRank(10));
		Assert.Equal(130001, season.GetRewardIDForRank(11));
		Assert.Equal(0, season.GetRewardIDForRank(0));
		Assert.Null(GSBigTournamentWeekReward.GetRewardsForSeason(99));
	}

	[Fact]
	public void ASummonGroupIsItsFirstRowAndAHeroIsInEachGroupThatNamesIt()
	{
		Assert.Equal("tim", GSSummonGroup.BySummonGroupID("starter").characterID);
		Assert.Equal(2, GSSummonGroup.GetSummonGroupsForCharaterID("kai").Count);
		Assert.Null(GSSummonGroup.BySummonGroupID("none"));
	}

	[Fact]
	public void StoreItemsAreFoundByTabInIdOrderAndByPurchase()
	{
		List<GSStoreItems> tab = GSStoreItems.ByTabId(1);

		Assert.Equal(new[] { 1, 2, 5 }, tab.ConvertAll(x => x.ID).ToArray());
		// An empty tab gives null, not an empty list, unlike the battle enemy lookup below.
		Assert.Null(GSStoreItems.ByTabId(42));
		Assert.Equal(2, GSStoreItems.ByIAPId(2).ID);
		Assert.Null(GSStoreItems.ByIAPId(0));
	}

	[Fact]
	public void ABattlesEnemiesComeByWave()
	{
		List<GSBattleEnemy> enemies = GSBattleEnemy.ByBattleID(102);

		Assert.Equal(new[] { 0, 1 }, enemies.ConvertAll(x => x.wave).ToArray());
		Assert.Equal(1, enemies[1].isBoss);
		Assert.Empty(GSBattleEnemy.ByBattleID(999));
	}
}
