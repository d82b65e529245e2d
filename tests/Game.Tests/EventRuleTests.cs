// The rules the event jobs rest on: a schedule's phases follow the server's clock, GSSchedule makes
// each entry's event class from its type's name and filters them for the player, the tracker's badge
// rule, and the event classes' own rules (progression goals, the raid boost's decay, the XP event's
// periods, the challenge ladder).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

public class EventRuleTests : GameTest
{
	static readonly DateTime Start = new DateTime(2030, 6, 1, 12, 0, 0, DateTimeKind.Utc);

	public EventRuleTests()
	{
		BlitzHelper.currentUser = new LocalUser();
		BlitzHelper.currentUser.ID = 7;
		BlitzHelper.currentUser.SetLevel(5);
		Clock(Start);
	}

	public override void Dispose()
	{
		base.Dispose();
		BlitzHelper.currentUser = null;
		DBTimeHelper.SetLoginTime(0);
		GSStaticDataManager.Reset();
	}

	static void Clock(DateTime now)
	{
		DBTimeHelper.SetLoginTime(DBTimeHelper.ConvertToTimestamp(now));
	}

	// A schedule entry of that type and item running from Start for ten days, with a day before and after.
	static GSSchedule Row(string id, GSSchedule.EventType type, string item, float priority = 1f)
	{
		return new GSSchedule
		{
			id = id, event_type = type, scheduleItemID = item, start = Start, end = Start.AddDays(10),
			prePhaseHours = 24, postPhaseHours = 24, priority = priority, minPlayerLevel = 1, maxPlayerLevel = 99,
		};
	}

	static void Schedule(params GSSchedule[] rows)
	{
		GSStaticData<GSSchedule>.RuntimeFill(rows.ToDictionary(r => r.id));
	}

	[Fact]
	public void AScheduleGoesThroughItsPhasesWithTheServersClock()
	{
		// The clock runs on while the test does, so the times checked stay clear of the bounds.
		GSSchedule row = Row("s", GSSchedule.EventType.ExpEvent, "xp1");
		Clock(Start.AddHours(-25));
		Assert.Equal(ScheduleState.Future, row.state);
		Assert.False(row.isDateWithin(DBTimeHelper.GetCurrentDBDateTime()));
		Clock(Start.AddHours(-20));
		Assert.Equal(ScheduleState.PrePhase, row.state);
		Assert.InRange(row.timeTillStart.TotalHours, 19.99, 20);
		Assert.Equal(TimeSpan.Zero, row.timeRemaining);
		Assert.Equal("_Pre", row.DescSuffix);
		Clock(Start.AddDays(4));
		Assert.Equal(ScheduleState.MainPhase, row.state);
		Assert.InRange(row.timeRemaining.TotalDays, 5.99, 6);
		Assert.InRange(row.TimeElapsed.TotalDays, 4, 4.01);
		Assert.Equal("", row.DescSuffix);
		Clock(Start.AddDays(10).AddHours(1));
		Assert.Equal(ScheduleState.PostPhase, row.state);
		Assert.Equal(TimeSpan.Zero, row.timeRemaining);
		Assert.Equal("_Post", row.DescSuffix);
		Assert.True(row.isDateWithin(DBTimeHelper.GetCurrentDBDateTime()));
		Clock(Start.AddDays(10).AddHours(25));
		Assert.Equal(ScheduleState.Ended, row.state);
		Assert.False(row.isDateWithin(DBTimeHelper.GetCurrentDBDateTime()));
	}

	[Fact]
	public void EachEntryBecomesTheEventClassItsTypeNames()
	{
		Schedule(
			Row("a", GSSchedule.EventType.ProgressionEvent, "pe1"),
			Row("b", GSSchedule.EventType.RaidEvent, "raid1"),
			Row("c", GSSchedule.EventType.News, "news1"),
			Row("d", GSSchedule.EventType.ChallengeEvent, "ch1"),
			Row("e", GSSchedule.EventType.BountyEvent, "bounty1"),
			Row("f", GSSchedule.EventType.ExpEvent, "no such event"),
			Row("g", GSSchedule.EventType.Invalid, "pe1"));
		Dictionary<string, GSSchedule> rows = GSStaticData<GSSchedule>.data;

		Assert.IsType<ProgressionEvent>(GSSchedule.GetSchedulable(rows["a"]));
		Assert.IsType<RaidEvent>(GSSchedule.GetSchedulable(rows["b"]));
		Assert.IsType<News>(GSSchedule.GetSchedulable(rows["c"]));
		Assert.IsType<ChallengeEvent>(GSSchedule.GetSchedulable(rows["d"]));
		Assert.IsType<BountyEvent>(GSSchedule.GetSchedulable(rows["e"]));
		// An item id its table lacks, or a type no class has, makes nothing.
		Assert.Null(GSSchedule.GetSchedulable(rows["f"]));
		Assert.Null(GSSchedule.GetSchedulable(rows["g"]));

		// One object an entry, bound to its entry; the static row stays unbound.
		ProgressionEvent progression = (ProgressionEvent)GSSchedule.GetSchedulable(rows["a"]);
		Assert.Same(progression, GSSchedule.GetSchedulable(rows["a"]));
		Assert.Same(rows["a"], progression.schedule);
		Assert.Equal("pe1", progression.id);
		Assert.Same(progression, GSSchedule.GetSchedulableByItem<ProgressionEvent>("pe1"));
	}

	[Fact]
	public void TheScheduleKeepsWhatThePlayerMaySeeByPriority()
	{
		GSSchedule low = Row("low", GSSchedule.EventType.ExpEvent, "xp1", 1f);
		GSSchedule high = Row("high", GSSchedule.EventType.InvasionEvent, "inv1", 4f);
		GSSchedule tooLow = Row("min", GSSchedule.EventType.ExpEvent, "xp2", 2f);
		tooLow.minPlayerLevel = 6;
		tooLow.hudBadgeVisibleLevel = 5;
		GSSchedule tooHigh = Row("max", GSSchedule.EventType.News, "news1", 2f);
		tooHigh.maxPlayerLevel = 4;
		GSSchedule keyed = Row("key", GSSchedule.EventType.RaidEvent, "raid1", 2f);
		keyed.keyRequired = 1102;
		GSSchedule tested = Row("ab", GSSchedule.EventType.ProgressionEvent, "pe1", 2f);
		tested.abTestGroup = "B";
		GSSchedule ended = Row("ended", GSSchedule.EventType.LeaderboardEvent, "lb1", 2f);
		ended.start = Start.AddDays(-30);
		ended.end = Start.AddDays(-20);
		Schedule(low, high, tooLow, tooHigh, keyed, tested, ended);

		Assert.Equal(new[] { "high", "low" }, GSSchedule.GetSchedulablesForCurrentDate().Select(s => s.schedule.id));
		// The tracker lets an entry through from its badge level, before its minimum level.
		Assert.Equal(new[] { "high", "min", "low" }, GSSchedule.GetSchedulablesForTrackerBadges().Select(s => s.schedule.id));

		BlitzHelper.currentUser.keys[1102] = 1;
		BlitzPlayerPrefs.SetString("abTest", "B");
		Assert.Equal(new[] { "high", "key", "ab", "low" }, GSSchedule.GetSchedulablesForCurrentDate().Select(s => s.schedule.id));
		Assert.Equal("xp1", ExpEvent.currentEvent.id);
		Assert.Null(LeaderboardEvent.currentEvent);
	}

	[Fact]
	public void EntriesSharingALinkingIdFindEachOther()
	{
		GSSchedule raid = Row("r", GSSchedule.EventType.RaidEvent, "raid1");
		GSSchedule progression = Row("p", GSSchedule.EventType.ProgressionEvent, "pe_raid1");
		GSSchedule leaderboard = Row("l", GSSchedule.EventType.LeaderboardEvent, "lb_raid1");
		GSSchedule other = Row("o", GSSchedule.EventType.ProgressionEvent, "pe1");
		raid.linkingId = progression.linkingId = leaderboard.linkingId = "raid1";
		Schedule(raid, progression, leaderboard, other);

		RaidEvent raidEvent = GSSchedule.GetSchedulableByItem<RaidEvent>("raid1");
		Assert.Equal(3, GSSchedule.ByLinkID("raid1").Count);
		Assert.Equal("pe_raid1", raidEvent.GetLinkedProgressionEventID());
		Assert.Equal("lb_raid1", raidEvent.GetLinkedLeaderboardEventID());
		Assert.Empty(GSSchedule.ByLinkID(null));
	}

	[Fact]
	public void TheTrackerShowsAnEntryByItsBadgeSetting()
	{
		GSSchedule row = Row("x", GSSchedule.EventType.ChallengeEvent, "ch1");
		Schedule(row);
		ChallengeEvent challenge = GSSchedule.GetSchedulableByItem<ChallengeEvent>("ch1");
		row.showsHudBadge = 1;
		Assert.True(TrackingBadgeListController.SchedulableIsValid(challenge));
		row.showsHudBadge = 0;
		Assert.False(TrackingBadgeListController.SchedulableIsValid(challenge));
		// 2: only while the event's own badge shows (a challenge's, until all its rewards are collected).
		row.showsHudBadge = 2;
		Assert.False(TrackingBadgeListController.SchedulableIsValid(challenge));
	}

	static ProgressionEventProgress Progress(string eventID, int personal, int shared, params string[] collected)
	{
		return JsonConvert.DeserializeObject<ProgressionEventProgress>(JsonConvert.SerializeObject(new
		{
			eventID, personalProgress = personal, sharedProgress = shared,
			goals = GSStaticData<GSProgressionEventGoal>.data.Values.Where(g => g.progressionEventID == eventID).ToDictionary(g => g.id, g => new { collected = collected.Contains(g.id) }),
			dailyActions = new { actions = 0, resetTimestamp = 0, maxDailyActions = 0 },
		}));
	}

	[Fact]
	public void AProgressionGoalWaitsForCollectionOnceReached()
	{
		Schedule(Row("p", GSSchedule.EventType.ProgressionEvent, "pe1"));
		ProgressionEvent progression = GSSchedule.GetSchedulableByItem<ProgressionEvent>("pe1");
		BlitzHelper.currentUser.SetProgressionEventProgress(Progress("pe1", 150, 2000));
		Assert.Equal(new[] { "goal_pe1_personal_1" }, progression.GetGoalsNeedingCollection().Select(g => g.id));
		// The next goal is the first one not collected yet, reached or not.
		Assert.Equal(5, progression.GetNextPersonalGoalRequiredCount());
		Assert.Equal(1, progression.GetNumberOfCompletedPersonalGoals());

		// A shared goal reached waits for a guild the player has been in long enough.
		Assert.False(progression.CanCollectSharedGoals());
		Assert.Equal(1f, progression.GetFractionalSharedProgress());

		BlitzHelper.currentUser.SetProgressionEventProgress(Progress("pe1", 150, 2000, "goal_pe1_personal_1"));
		Assert.Empty(progression.GetGoalsNeedingCollection());
		Assert.Equal(300, progression.GetNextPersonalGoalRequiredCount());
		Assert.Equal(150, BlitzHelper.currentUser.GetPreviousProgressionEventProgress("pe1").PersonalProgress);
	}

	[Fact]
	public void ARaidBoostLosesALevelEachDecayPeriod()
	{
		long now = DBTimeHelper.GetCurrentDBTimestamp();
		RaidEventBoostData boost = JsonConvert.DeserializeObject<RaidEventBoostData>(
			"{\"eventID\":\"raid1\",\"currentLevel\":3,\"lastLevelTSAsUnixTimestamp\":" + (now - 5000) + "}");
		// Each level lasts its tier's decay period (3600 s) from the last level up.
		Assert.Equal(2, boost.GetCurrentLevel());
		Assert.Equal(2200, boost.GetSecondsUntilNextDecay());
		Assert.Equal(0, RaidEventBoostData.GetEmpty("raid1").GetCurrentLevel());
		Assert.Equal(1.0f, GSRaidEventBoostTier.GetTierForLevel("raid1", 2).Multiplier);
		Assert.Equal(1.5f, GSRaidEventBoostTier.GetTierForLevel("raid1", 5).Multiplier);
	}

	[Fact]
	public void ARaidBoostsMultiplierLastsUntilItsLevelLeavesTheTier()
	{
		// raid1's tiers: levels 0-4, 5-9 and 10-99, 3600 s a level; the last level up 100 s ago.
		long now = DBTimeHelper.GetCurrentDBTimestamp();
		Func<int, RaidEventBoostData> boost = level => JsonConvert.DeserializeObject<RaidEventBoostData>(
			"{\"eventID\":\"raid1\",\"currentLevel\":" + level + ",\"lastLevelTSAsUnixTimestamp\":" + (now - 100) + "}");
		Assert.Equal(3500, boost(1).GetSecondsUntilMultiplierDecay());
		// Level 5, the second tier's lowest, drops out of it at its next decay; level 6 a period later.
		Assert.Equal(3500, boost(5).GetSecondsUntilMultiplierDecay());
		Assert.Equal(7100, boost(6).GetSecondsUntilMultiplierDecay());
	}

	[Fact]
	public void AnXPEventBoostsOnlyWithinItsPeriods()
	{
		GSSchedule row = Row("x", GSSchedule.EventType.ExpEvent, "xp2");
		Schedule(row);
		ExpEvent xp = GSSchedule.GetSchedulableByItem<ExpEvent>("xp2");
		// Period p2 runs from 12 to 24 hours after the start.
		Clock(Start.AddHours(6));
		Assert.Null(xp.CurrentlyRunningPeriod());
		Clock(Start.AddHours(13));
		Assert.Equal(43200, xp.CurrentlyRunningPeriod().timeOn);
	}

	[Fact]
	public void AChallengeLadderIsCompleteWhenEveryRewardIsCollected()
	{
		Schedule(Row("c", GSSchedule.EventType.ChallengeEvent, "ch1"));
		ChallengeEvent challenge = GSSchedule.GetSchedulableByItem<ChallengeEvent>("ch1");
		Assert.Equal(new[] { 1, 2, 3 }, challenge.GetBattles().Select(b => b.battleIndex));
		Assert.False(challenge.IsComplete());
		Assert.True(challenge.BadgeVisible());

		ServerObjects.EventProgress progress = new ServerObjects.EventProgress { challengeEventProgress = new List<ChallengeEventProgress>
		{
			new ChallengeEventProgress { eventID = "ch1", completed = new List<string> { "1", "2", "3" }, collected = new List<string> { "1", "2" } },
		} };
		BlitzHelper.currentUser.SetEventProgress(progress);
		Assert.False(challenge.IsComplete());
		progress.challengeEventProgress[0].collected.Add("3");
		BlitzHelper.currentUser.SetEventProgress(progress);
		Assert.True(challenge.IsComplete());
		Assert.False(challenge.BadgeVisible());
	}
}
