/*
 * Wraps a static progression event record together with its schedule and reports the player's
 * progress against its goals. FromStatic builds instances. The static properties take the past,
 * current or future event from GSSchedule, and releventEvent caches the one to show. Instance
 * queries read the current user's ProgressionEventProgress through GetProgress and compare its
 * personal or shared count with each goal's requiredCount, with goals filtered by goalType
 * "personal" or "shared". Shared goals count toward collection only after the user has been in a
 * guild for a configured number of seconds. The ISchedulable members handle badge clicks, badge
 * visibility and alert notifications.
 */
using Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Wrapper for GSProgressionEvent
/// Provides utility functions for managing state relating to the relevent Progression Event
/// </summary>
public class ProgressionEvent : GSProgressionEvent, ISchedulable
{
	public GSSchedule schedule
	{
		get;
		set;
	}

	public static ProgressionEvent FromStatic(string id, GSSchedule schedule)
	{
		// Serializing the base record and deserializing it as the derived type produces a new
		// ProgressionEvent carrying the record's serialized fields. Changes to the new instance do
		// not touch the static record.
		GSProgressionEvent baseEvent = GSProgressionEvent.ByID(id);
		string baseString = JsonConvert.SerializeObject(baseEvent);
		ProgressionEvent progressionEvent = JsonConvert.DeserializeObject<ProgressionEvent>(baseString);
		progressionEvent.schedule = schedule;
		return progressionEvent;
	}

	public static ProgressionEvent pastEvent
	{
		get
		{
			return GSSchedule.GetPhase<ProgressionEvent>(ScheduleState.PostPhase);
		}
	}

	public static ProgressionEvent currentEvent
	{
		get
		{
			return GSSchedule.GetPhase<ProgressionEvent>(ScheduleState.MainPhase);
		}
	}

	public static ProgressionEvent futureEvent
	{
		get
		{
			return GSSchedule.GetPhase<ProgressionEvent>(ScheduleState.PrePhase);
		}
	}

	/// <summary>
	/// The per-event "last seen" timestamp is stored under this prefix plus the event id.
	/// </summary>
	private static readonly string PROGRESSION_EVENT_SEEN_PREFKEY = "ProgressionEventSeen";

	public static ProgressionEvent releventEvent
	{
		get
		{
			// The cached choice is reused until its schedule phase changes or another event is in
			// its main phase; a null result is never cached, so with no past, current or future
			// event every call recomputes.
			if (_relevantEvent == null ||
				_relevantEvent.schedule.state != _relevantEventState ||
				(_relevantEventState != ScheduleState.MainPhase && ProgressionEvent.currentEvent != null))
			{
				ProgressionEvent pastEvent = ProgressionEvent.pastEvent;
				ProgressionEvent currentEvent = ProgressionEvent.currentEvent;
				ProgressionEvent futureEvent = ProgressionEvent.futureEvent;

				DateTime currentTime = DBTimeHelper.GetCurrentDBDateTime();

				//Current events always have priority
				if (currentEvent != null) 
				{
					
					_relevantEvent = currentEvent;
					return _relevantEvent;
				}

				// TimeSpan.MaxValue stands for "no event". If both the past and future events are
				// missing, the <= test picks pastEvent, which is null.
				TimeSpan pastEventTimeDif = TimeSpan.MaxValue;
				TimeSpan futureEventTimeDif = TimeSpan.MaxValue;

				if (pastEvent != null)
				{
					// For example, a past event that ended 2 hours ago and a future event starting
					// in 3 hours give 2h <= 3h, so the past event is shown.
					pastEventTimeDif = (currentTime - pastEvent.schedule.end);
				}
				if (futureEvent != null)
				{
					futureEventTimeDif = (futureEvent.schedule.start - currentTime);
				}

				//If we are equidistant in time to eaither the past or future events, show the past event.
				if (pastEventTimeDif <= futureEventTimeDif)
				{
					_relevantEvent = pastEvent;
				}
				else if (futureEventTimeDif < pastEventTimeDif)
				{
					_relevantEvent = futureEvent;
				}

				if (_relevantEvent != null)
				{
					// The phase is remembered so the cache is dropped once the chosen event's
					// schedule moves to a different state.
					_relevantEventState = _relevantEvent.schedule.state;
				}
			}

			return _relevantEvent;
		}
	}

	public bool SeenToday()
	{
		// The default of 0 means the event was never seen, which makes the difference large and
		// the result false.
		int lastSeenTime = BlitzPlayerPrefs.GetInt(ProgressionEvent.PROGRESSION_EVENT_SEEN_PREFKEY + this.id, 0);

		// 86400 seconds is a rolling 24-hour window from the last MarkSeen, not a calendar day.
		return (DBTimeHelper.GetCurrentDBTimestamp() - lastSeenTime) < 86400L;
	}

	public void MarkSeen()
	{
		// The database timestamp is narrowed to int to fit the int preference slot that SeenToday
		// reads.
		BlitzPlayerPrefs.SetInt(ProgressionEvent.PROGRESSION_EVENT_SEEN_PREFKEY + this.id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}

	/// <summary>
	/// Null when there is no current user. Otherwise, whatever the user object returns for this
	/// event id.
	/// </summary>
	public ProgressionEventProgress GetProgress()
	{
		if (BlitzHelper.currentUser == null)
		{
			return null;
		}
		return BlitzHelper.currentUser.GetProgressionEventProgress(this.id);
	}

	public ProgressionEventProgress GetPreviousProgress()
	{
		if (BlitzHelper.currentUser == null)
		{
			return null;
		}
		return BlitzHelper.currentUser.GetPreviousProgressionEventProgress(this.id);
	}

	/// <summary>
	/// Reads 0 when there is no user or no progress record.
	/// </summary>
	public int personalProgress
	{
		get
		{
			ProgressionEventProgress progress = GetProgress();
			return progress != null ? progress.PersonalProgress : 0;
		}
	}

	public int sharedProgress
	{
		get
		{
			ProgressionEventProgress progress = GetProgress();
			return progress != null ? progress.SharedProgress : 0;
		}
	}

	/// <summary>
	/// The maximum is the highest requiredCount among goals of that type, or 0 when the event has
	/// none.
	/// </summary>
	public int personalMaxProgress
	{
		get
		{
			return GetMaxProgressByType("personal");
		}
	}

	public int sharedMaxProgress
	{
		get
		{
			return GetMaxProgressByType("shared");
		}
	}

	/// <summary>
	/// Returns the fraction toward the first goal, in GetSortedSharedGoals order, that is not yet
	/// reached, measured from zero. For goals of 100 and 250 and progress 150, the result is
	/// 150/250 = 0.6. It returns 1 when every goal is reached or there are no shared goals.
	/// </summary>
	public float GetFractionalSharedProgress()
	{
		int currentSharedProgress = sharedProgress;
		List<GSProgressionEventGoal> sortedSharedGoals = GetSortedSharedGoals();
		for (int sharedGoalIndex = 0; sharedGoalIndex < sortedSharedGoals.Count; ++sharedGoalIndex)
		{
			if (currentSharedProgress < sortedSharedGoals[sharedGoalIndex].requiredCount)
			{
				return currentSharedProgress / (float)sortedSharedGoals[sharedGoalIndex].requiredCount;
			}
		}
		return 1f;
	}

	/// <summary>
	/// A goal that is reached but not yet collected still counts as next, because either condition
	/// stops the scan. Without progress, or when all goals are collected and reached, it falls back
	/// to the highest shared requiredCount.
	/// </summary>
	public int GetNextSharedGoalRequiredCount()
	{
		ProgressionEventProgress progress = GetProgress();
		if (progress != null)
		{
			List<GSProgressionEventGoal> sortedSharedGoals = GetSortedSharedGoals();
			for (int i = 0; i < sortedSharedGoals.Count; ++i)
			{
				if (!progress.IsGoalCollected(sortedSharedGoals[i].id) ||
					(progress.SharedProgress < sortedSharedGoals[i].requiredCount))
				{
					return sortedSharedGoals[i].requiredCount;
				}
			}
		}
		return sharedMaxProgress;
	}
	
	/// <summary>
	/// Same scan as the shared version, using personal goals and personal progress.
	/// </summary>
	public int GetNextPersonalGoalRequiredCount()
	{
		ProgressionEventProgress progress = GetProgress();
		if (progress != null)
		{
			List<GSProgressionEventGoal> sortedPersonalGoals = GetSortedPersonalGoals();
			for (int i = 0; i < sortedPersonalGoals.Count; ++i)
			{
				if (!progress.IsGoalCollected(sortedPersonalGoals[i].id) ||
					(progress.PersonalProgress < sortedPersonalGoals[i].requiredCount))
				{
					return sortedPersonalGoals[i].requiredCount;
				}
			}
		}
		return personalMaxProgress;
	}

	/// <summary>
	/// Returns the first goal not yet reached. Once all are reached it returns the last goal in
	/// sorted order. It returns null without progress or without shared goals.
	/// </summary>
	public GSProgressionEventGoal GetTargetSharedGoal()
	{
		ProgressionEventProgress progress = GetProgress();
		if (progress != null)
		{
			List<GSProgressionEventGoal> sortedGoalsByRequiredSharedCount = GetSortedSharedGoals();
			for (int i = 0; i < sortedGoalsByRequiredSharedCount.Count; ++i)
			{
				if (progress.SharedProgress < sortedGoalsByRequiredSharedCount[i].requiredCount)
				{
					return sortedGoalsByRequiredSharedCount[i];
				}
			}

			if (sortedGoalsByRequiredSharedCount.Count > 0)
			{
				return sortedGoalsByRequiredSharedCount[sortedGoalsByRequiredSharedCount.Count - 1];
			}
		}

		return null;
	}

	public int GetNumberOfPersonalGoals()
	{
		return GetGoalsByType("personal").Count;
	}

	public int GetNumberOfSharedGoals()
	{
		return GetGoalsByType("shared").Count;
	}

	/// <summary>
	/// "Completed" means requiredCount is reached, whether or not the reward was collected.
	/// </summary>
	public int GetNumberOfCompletedPersonalGoals()
	{
		return GetNumberOfCompletedGoalsByType("personal", personalProgress);
	}

	public int GetNumberOfCompletedSharedGoals()
	{
		return GetNumberOfCompletedGoalsByType("shared", sharedProgress);
	}

	/// <summary>
	/// "Uncollected" means reached and not yet marked collected in the progress record.
	/// </summary>
	public int GetNumberOfUncollectedPersonalGoals()
	{
		return GetNumberOfUncollectedGoalsByType("personal");
	}

	public int GetNumberOfUncollectedSharedGoals()
	{
		return GetNumberOfUncollectedGoalsByType("shared");
	}

	/// <summary>
	/// Walks goals in stored order. Personal goals are included when reached and uncollected;
	/// shared goals need CanCollectSharedGoals as well.
	/// </summary>
	public List<GSProgressionEventGoal> GetGoalsNeedingCollection()
	{
		List<GSProgressionEventGoal> goalsNeedingCollection = new List<GSProgressionEventGoal>();
		bool isGuildEligibleForSharedGoalCollection = CanCollectSharedGoals();
		ProgressionEventProgress progress = GetProgress();

		if (progress != null)
		{
			for (int i = 0; i < goals.Count; ++i)
			{
				// Any goalType other than "personal" is measured against shared progress.
				int progressCount = (goals[i].goalType == "personal") ? progress.PersonalProgress : progress.SharedProgress;
				bool isGoalComplete = !progress.IsGoalCollected(goals[i].id) && progressCount >= goals[i].requiredCount;
				if (isGoalComplete)
				{
					//Personal goals are always added; shared goals only if we are eligible for collecting them
					if (goals[i].goalType == "personal" || isGuildEligibleForSharedGoalCollection)
					{
						goalsNeedingCollection.Add(goals[i]);
					}

				}
			}
		}
		return goalsNeedingCollection;
	}

	/// <summary>
	/// Applies the same test as GetGoalsNeedingCollection but returns at the first hit without
	/// building a list.
	/// </summary>
	public bool HasGoalsNeedingCollection()
	{
		bool isGuildEligibleForSharedGoalCollection = CanCollectSharedGoals();
		ProgressionEventProgress progress = GetProgress();

		if (progress != null)
		{
			for (int i=0; i<goals.Count; ++i)
			{
				int progressCount = (goals[i].goalType == "personal") ? progress.PersonalProgress : progress.SharedProgress;
				bool isGoalComplete = !progress.IsGoalCollected(goals[i].id) && progressCount >= goals[i].requiredCount;
				if (isGoalComplete)
				{
					if (goals[i].goalType == "personal" || isGuildEligibleForSharedGoalCollection)
					{
						return true;
					}

				}
			}
		}
		return false;
	}

	/// <summary>
	/// A nonzero guildId counts as membership. If the user's member entry is not found, the joined
	/// timestamp is long.MaxValue, which makes the elapsed time negative and the result false. For
	/// example, with the property at 86400 and a join 3600 seconds ago, 3600 &lt; 86400 gives
	/// false. A missing property reads as 0.
	/// </summary>
	public bool CanCollectSharedGoals()
	{
		bool isInGuild = (BlitzHelper.currentUser != null && BlitzHelper.currentUser.guildId != 0);
		if (isInGuild)
		{
			long secondsSinceJoinedGuild = DBTimeHelper.GetCurrentDBTimestamp() - GetJoinedGuildTimestamp();
			int minimumGuildSeconds = GSProperties.ByIdAsInt("minimum guild seconds for shared progression event goal collect");
			if (secondsSinceJoinedGuild >= minimumGuildSeconds)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Seconds still to wait before shared goals can be collected. The value is negative once the
	/// wait has passed.
	/// </summary>
	public long GetTimeToCollectGoals()
	{
		long secondsSinceJoinedGuild = DBTimeHelper.GetCurrentDBTimestamp() - GetJoinedGuildTimestamp();
		int minimumGuildSeconds = GSProperties.ByIdAsInt("minimum guild seconds for shared progression event goal collect");
		return minimumGuildSeconds - secondsSinceJoinedGuild;
	}

	/// <summary>
	/// Sorts by goalIndex, then returns the first goal whose requiredCount exceeds the given
	/// progress. It returns null when the progress meets every personal goal.
	/// </summary>
	public GSProgressionEventGoal GetNextPersonalGoalByProgress(int progress)
	{
		List<GSProgressionEventGoal> personalGoals = GetGoalsByType("personal");
		personalGoals.Sort((x, y) => x.goalIndex.CompareTo(y.goalIndex));

		for (int goalIndex = 0; goalIndex < personalGoals.Count; ++goalIndex)
		{
			if (progress < personalGoals[goalIndex].requiredCount)
			{
				return personalGoals[goalIndex];
			}
		}

		return null;
	}

	/// <summary>
	/// Linear search by goalIndex. With duplicate indices, the first in stored order wins.
	/// </summary>
	public GSProgressionEventGoal GetPersonalGoalByIndex(int index)
	{
		List<GSProgressionEventGoal> personalGoals = GetGoalsByType("personal");
		for (int goalIndex = 0; goalIndex < personalGoals.Count; ++goalIndex)
		{
			if (personalGoals[goalIndex].goalIndex == index)
			{
				return personalGoals[goalIndex];
			}
		}

		return null;
	}

	/// <summary>
	/// "Final" means the highest goalIndex, which need not be the highest requiredCount.
	/// </summary>
	public GSProgressionEventGoal GetFinalPersonalGoal()
	{
		List<GSProgressionEventGoal> personalGoalList = GetGoalsByType("personal");
		if (personalGoalList.Count > 0) 
		{
			personalGoalList.Sort((x, y) => x.goalIndex.CompareTo(y.goalIndex));
			return personalGoalList[personalGoalList.Count - 1];
		}
		else
		{
			return null;
		}
	}

	public GSProgressionEventGoal GetFinalSharedGoal()
	{
		List<GSProgressionEventGoal> sharedGoalList = GetGoalsByType("shared");
		if (sharedGoalList.Count > 0) 
		{
			sharedGoalList.Sort((x, y) => x.goalIndex.CompareTo(y.goalIndex));
			return sharedGoalList[sharedGoalList.Count - 1];
		}
		return null;
	}

	/// <summary>
	/// Item-backed progression types use the image of the item whose id is progressionId. xp, a
	/// missing item or an unsupported type give an empty string, and unsupported types also log a
	/// warning.
	/// </summary>
	public string GetResourceSprite()
	{
		switch (progressionType)
		{
			case ProgressionType.item:
			case ProgressionType.summon:
			case ProgressionType.bounty:
			case ProgressionType.pvp_kills:
			{
				GSItem goalItem = DB.ItemDB.GetItem(progressionId);
				if (goalItem != null)
				{
					return goalItem.img;
				}
			}
				break;
			case ProgressionType.xp:
				break;
			default:
				Debug.LogWarningFormat("Unsupported ProgressionType getting resource sprite: {0}", progressionType);
				break;
		}

		return string.Empty;
	}

	/// <summary>
	/// The flag is stored per event id as 1 once MarkDailyActionAutoTooltipSeen runs.
	/// </summary>
	public bool DidShowDailyActionAutoTooltip()
	{
		return BlitzPlayerPrefs.GetInt(ProgressionEvent.AUTO_TOOLTIP_PREFS_KEY + id, 0) == 1;
	}

	public void MarkDailyActionAutoTooltipSeen()
	{
		BlitzPlayerPrefs.SetInt(ProgressionEvent.AUTO_TOOLTIP_PREFS_KEY + id, 1);
	}

	#region Private

	private const string AUTO_TOOLTIP_PREFS_KEY = "ProgressionEventDailyActionAutoTooltip";

	/// <summary>
	/// Static cache for releventEvent, shared by all instances and paired with _relevantEventState.
	/// </summary>
	private static ProgressionEvent _relevantEvent;

	private static ScheduleState _relevantEventState;

	private int GetNumberOfCompletedGoalsByType(string goalType, int progress)
	{
		List<GSProgressionEventGoal> goalsByType = GetGoalsByType(goalType);
		int numberOfCompletedGoals = 0;
		for (int i=0; i < goalsByType.Count; ++i)
		{
			if (progress >= goalsByType[i].requiredCount)
			{
				++numberOfCompletedGoals;
			}
		}
		return numberOfCompletedGoals;
	}

	private int GetNumberOfUncollectedGoalsByType(string goalType)
	{
		int numberOfUncollectedGoals = 0;
		ProgressionEventProgress progress = GetProgress();
		if (progress != null)
		{
			List<GSProgressionEventGoal> goalsByType = GetGoalsByType(goalType);
			for (int i=0; i < goalsByType.Count; ++i)
			{
				int progressCount = (goalsByType[i].goalType == "personal") ? progress.PersonalProgress : progress.SharedProgress;
				if (!progress.IsGoalCollected(goalsByType[i].id) && progressCount >= goalsByType[i].requiredCount)
				{
					++numberOfUncollectedGoals;
				}
			}
		}
		return numberOfUncollectedGoals;
	}

	/// <summary>
	/// Goal types other than "personal" and "shared" read as 0, as does a missing progress record.
	/// </summary>
	private int GetProgressByType(string goalType)
	{
		ProgressionEventProgress progress = GetProgress();
		if (progress == null)
		{
			return 0;
		}
		if (goalType == "personal")
		{
			return progress.PersonalProgress;
		}
		if (goalType == "shared")
		{
			return progress.SharedProgress;
		}
		return 0;
	}

	private int GetMaxProgressByType(string goalType)
	{
		List<GSProgressionEventGoal> goalsByType = GetGoalsByType(goalType);
		return goalsByType.Count > 0 ? goalsByType.Max(x => x.requiredCount) : 0;
	}

	/// <summary>
	/// Returns a new list on each call, so the callers' Sort calls leave goals untouched.
	/// </summary>
	private List<GSProgressionEventGoal> GetGoalsByType(string goalType)
	{
		return goals.Where(goal => goal.goalType == goalType).ToList();
	}

	/// <summary>
	/// Finds the current user's entry in the loaded guild member list by user ID. long.MaxValue
	/// signals that no entry is available.
	/// </summary>
	private long GetJoinedGuildTimestamp()
	{
		if (BlitzHelper.currentUser.guild != null && 
			BlitzHelper.currentUser.guild.guildInfo != null &&
			BlitzHelper.currentUser.guild.guildInfo.guildMembers != null)
		{
			ServerObjects.GuildMemberEntry member = BlitzHelper.currentUser.guild.guildInfo.guildMembers.Find(
				delegate(ServerObjects.GuildMemberEntry member_) {
					return (member_.userID == BlitzHelper.currentUser.ID);});
			if (member != null)
			{
				return member.joinedTimestamp;
			}
		}
		return long.MaxValue;
	}

	#endregion

	#region ISchedulable

	string ISchedulable.Title
	{
		get { return this.Title; }
	}

	string ISchedulable.Desc
	{
		get { return this.Desc; }
	}

	string ISchedulable.ActionButtonImage
	{
		get { return this.ActionButtonImage; }
	}

	string ISchedulable.InfoTooltipID
	{
		get { return this.InfoTooltipID; }
	}

	string ISchedulable.RulesTitleText
	{
		get { return this.RulesTitleText; }
	}

	string ISchedulable.RulesTooltipHeaderText
	{
		get { return this.RulesTooltipHeaderText; }
	}

	string ISchedulable.RulesTooltipInfoText
	{
		get { return this.RulesTooltipInfoText; }
	}

	/// <summary>
	/// The pre, main and post phases open the same menu. Future, Ended and any other state do
	/// nothing.
	/// </summary>
	public void BadgeClicked()
	{
		switch (schedule.state)
		{
			case ScheduleState.MainPhase:
				menu_EventProgression.OpenMenu(this);
				break;
			case ScheduleState.Future:
				break;
			case ScheduleState.PrePhase:
				//Open Pre Menu
				menu_EventProgression.OpenMenu(this);
				break;
			case ScheduleState.PostPhase:
				//Open Post Menu
				menu_EventProgression.OpenMenu(this);
				break;
			case ScheduleState.Ended:
			default:
				break;
		}
	}

	public bool BadgeVisible()
	{
		// The badge shows only for a positive showsHudBadge.
		return schedule.showsHudBadge > 0;
	}

	public void CreatePhaseMessage()
	{
	}

	public void UpdateNotifications()
	{
		if (this.schedule.state == ScheduleState.MainPhase)
		{
			int goalsReadyForCollectionCount = GetGoalsNeedingCollection().Count;
			if (goalsReadyForCollectionCount > 0)
			{
				// The alert is keyed by Animator.StringToHash of the event id, the same key the
				// post-phase branch uses.
				int hash = UnityEngine.Animator.StringToHash(this.id);
                AlertManager.Notify(hash, goalsReadyForCollectionCount, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.ProgressionEvent);
			}
		}
		else if (this.schedule.state == ScheduleState.PostPhase)
		{
			// When in post Phase, get current ranking for the grand prize leaderboard event if it exists.
			// Look in linked schedule items and look for the leaderboard event.
			List<ISchedulable> linkedScheduledItems = GSSchedule.ByLinkID(this.schedule.linkingId);
			// Only the first linked leaderboard event is queried, because the loop breaks right
			// after sending the request.
			for (int i = 0; i < linkedScheduledItems.Count; ++i)
			{
				if (linkedScheduledItems[i].schedule.event_type == GSSchedule.EventType.LeaderboardEvent)
				{
					ServerManager.Instance.SendMSG_GetLeaderboardRanking(linkedScheduledItems[i].schedule.scheduleItemID, response =>
						{
							if (response != null && response.success)
							{
								// The count, computed inside the response callback, is 0 to 2: one
								// for a ranked user and one for a ranked guild.
								int numberOfUnclaimedrewards = 0;
								if (response.userRanking != null && response.userRanking.IsRanked)
								{
									numberOfUnclaimedrewards++;
								}

								if (response.guildRanking != null && response.guildRanking.IsRanked)
								{
									numberOfUnclaimedrewards++;
								}

								if (numberOfUnclaimedrewards > 0)
								{
									int notification_hash = UnityEngine.Animator.StringToHash(this.id);
									AlertManager.Notify(notification_hash, numberOfUnclaimedrewards, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.ProgressionEvent);
								}
							}
						});
					break;
				}
			}
		}
	}

	#endregion
}
