/*
 * Tracks progress toward daily quests and achievements on the current user's `activeQuests` array.
 * A lazily created single instance subscribes to game events such as summons, skill levels, pets,
 * rank-ups and battle completion. Each handler matches the event against quests by goal type and
 * filter fields, and builds a quest-to-increment map. `ProgressActiveQuests` turns that map into
 * fractional progress: it sends the result to the server, applies it locally, raises completion
 * alerts and re-sorts the list. Achievement-backed entries go to `AchievementManager` instead. IDs
 * of quests already seen are kept per user in `PlayerPrefs` and decide which quests get "New"
 * alerts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DB;
using ServerObjects;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// This class is responsible for managing both daily quests and achievements.
/// </summary>
public class QuestManager
{
	#region Subclasses and Callbacks
	/// <summary>
	/// Raised by `RefreshQuestList` with the unseen visible quests, and by `RemoveQuest` with null,
	/// so handlers must accept a null list.
	/// </summary>
	public delegate void QuestsUpdated(List<ActiveQuest> updatedQuests);
	public static event QuestsUpdated onQuestsUpdated;

	/// <summary>
	/// Raised by `MarkQuestsSeen`, after the seen IDs have been written to `PlayerPrefs`.
	/// </summary>
	public delegate void QuestsViewed();
	public static event QuestsViewed onQuestsViewed;

	/// <summary>
	/// Raised only after the server confirms a claim. It fires after `CompleteOtherGoals` progress
	/// is handed on, and before the quest is taken out of the list.
	/// </summary>
	public static event Action<ActiveQuest> onQuestCollected;
	#endregion

	#region Variables
	private static QuestManager instance;
	/// <summary>
	/// Damage totals from hero-team casters, keyed by caster and then by target. `OnDamageApplied`
	/// fills it, `OnBattleComplete` sums it for `DealDamage` quests, and it is then cleared.
	/// </summary>
	private Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>> playerDamageDealt = new Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>>();
	/// <summary>
	/// Damage totals from non-hero casters, kept the same way. Quest progress never reads it; it is
	/// only exposed through `GetDamageDealt(false)`.
	/// </summary>
	private Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>> enemyDamageDealt = new Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>>();

	/// <summary>
	/// Prefix of the seen-quests key; the user ID is appended to it, so user 42 reads and writes
	/// "SeenQuests42".
	/// </summary>
	private const string SEEN_QUESTS_KEY = "SeenQuests";
	/// <summary>
	/// Empty JSON array returned when no key exists. `GetSeenQuestIds` also treats it as the sign
	/// that no per-user list was stored.
	/// </summary>
	private const string DEFAULT_QUEST_JSON = "[]";
	#endregion

	/// <summary>
	/// The instance is created on first access and then reused.
	/// </summary>
	public static QuestManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new QuestManager();
			}
			return instance;
		}
	}

	public bool isInitialized { get; private set; }

	#region Externals
	/// <summary>
	/// The flag keeps the handlers from being added a second time, which would count every summon,
	/// skill level, pet or rank-up event twice.
	/// </summary>
	public void Init()
	{
		if (!isInitialized)
		{
			menu_HeroSummoner.onHeroesSummoned += OnHeroSummoned;
			SkillInfoPopup.onHeroSkillLeveled += OnHeroSkillLeveled;
			PetManager.OnPetUpgraded += OnPetUpgraded;
			PetManager.OnPetEquipped += OnPetEquipped;
			UnitManager.OnUnitRankUp += OnUnitRankUp;
			isInitialized = true;
		}
	}

	/// <summary>
	/// Adds `BattleComplete` as a handler each time it is called. There is no flag here as there is
	/// in `Init`.
	/// </summary>
	public void WatchBattle()
	{
		BattleUIManager.onBattleComplete += BattleComplete;
	}
	#endregion

	#region External Utility Methods
	/// <summary>
	/// Concatenates the visible achievements from the user list, then the visible daily quests,
	/// then the achievements from `AchievementManager` converted to quests. The last part is empty
	/// when no manager instance exists.
	/// </summary>
	public List<ActiveQuest> GetActiveAchievementsAndQuests()
	{
		var achievements = AchievementManager.Instance != null ? AchievementManager.Instance.GetActiveAchievementsAsQuests() : new List<ActiveQuest>();
		return GetVisibleAchievements().Concat(GetVisibleQuests()).Concat(achievements).ToList();
	}

    /// <summary>
    /// Evaluated lazily, so the user's array is read when enumeration starts, not when the method
    /// is called.
    /// </summary>
    public IEnumerable<ActiveQuest> GetVisibleQuests()
	{
		var quests = BlitzHelper.currentUser.activeQuests;
		foreach (var quest in quests)
		{
			if (quest != null && quest.IsVisible() && !quest.IsAchievement() && VisibilityRequirementsMet(quest))
			{
				yield return quest;
			}
		}
	}

	/// <summary>
	/// Narrows the visible daily quests to those whose progress is not complete yet.
	/// </summary>
	public IEnumerable<ActiveQuest> GetVisibleAndIncompleteQuests()
	{
		foreach (var quest in GetVisibleQuests())
		{
			if (!quest.IsComplete() && VisibilityRequirementsMet(quest))
			{
				yield return quest;
			}
		}
	}

	public IEnumerable<ActiveQuest> GetVisibleAchievements()
	{
		var achievements = BlitzHelper.currentUser.activeQuests;
		foreach (var achievement in achievements)
		{
			if (achievement != null && achievement.IsVisible() && achievement.IsAchievement() && VisibilityRequirementsMet(achievement))
			{
				yield return achievement;
			}
		}
	}

	/// <summary>
	/// Some quests require a certain thing to have happened, like unlocking a feature, in order to appear. If we don't have fullfilled these requirements the quest shouldn't be shown.
	/// </summary>
	/// <returns>True if we can show the quest.</returns>
	private bool VisibilityRequirementsMet(ActiveQuest quest)
	{
        // Only the guild goal has an extra rule: it stays hidden until the user level reaches the
        // guild unlock level. For example, with an unlock level of 10, a level 9 user does not see
        // it; at level 10 they do.
        switch((QuestDB.GoalType)quest.GetQuestData().goalType)
		{
            case QuestDB.GoalType.CreateOrJoinGuild:
                var requiredGuildLevel = GSLevelUnlock.ByFeature("guild");
				var userLevel = BlitzHelper.currentUser.GetLevel();
                return userLevel >= requiredGuildLevel;
            default:
                return true;
        }
    }

	/// <summary>
	/// Returns the highest-priority visible, incomplete daily quest whose goal is not
	/// `CompleteOtherGoals`. It returns null when no such quest exists.
	/// </summary>
	public ActiveQuest GetNextDailyTipQuest()
	{
		List<ActiveQuest> sortedQuests = new List<ActiveQuest>(GetVisibleAndIncompleteQuests());
		if (sortedQuests.Count > 0)
		{
			sortedQuests.Sort(DailyQuestSorting.CompareByPriority);
			for (int i = 0; i < sortedQuests.Count; i++)
			{
				// Quests whose goal is completing other goals are passed over; the first other
				// quest in priority order is returned.
				if (sortedQuests[i].GetQuestData().goalType != (int)QuestDB.GoalType.CompleteOtherGoals)
				{
					return sortedQuests[i];
				}
			}
		}
		return null;
	}
	#endregion

	#region Public Methods
	/// <summary>
	/// Asks the server for the quest list. On success it replaces the local array, with a null list
	/// becoming an empty array. On failure the old array is kept, but alerts, sorting, the event
	/// and the callback still run on it.
	/// </summary>
	public void RefreshQuestList(System.Action<List<ActiveQuest>> callback = null)
	{
		ServerManager.Instance.SendMSG_getDailyQuests(r =>
		{
			if (r.success)
			{
				if (r.activeQuests != null)
				{
					BlitzHelper.currentUser.activeQuests = r.activeQuests;
				}
				else
				{
					BlitzHelper.currentUser.activeQuests = new ActiveQuest[0];
				}
			}
			// New quests are visible entries whose ID is not in the stored seen set. They are
			// computed before sorting, so the callback receives them in server order.
			List<ActiveQuest> newQuests = GetNewQuests();
			UpdateNotifications(newQuests);
			this.SortUserQuests();
			if (onQuestsUpdated != null)
			{
				onQuestsUpdated(newQuests);
			}
			if (callback != null)
			{
				callback(newQuests);
			}
		});
	}

	/// <summary>
	/// A null quest returns at once, and `onComplete` is not called.
	/// </summary>
	public void CollectQuest(ActiveQuest activeQuest, Action<ServerObj_Response> onComplete)
	{
		if (activeQuest == null)
		{
			return;
		}

		// Local follow-up work runs inside the response callback only when the claim
		// succeeded. This covers CompleteOtherGoals progress, the collected event and removal from
		// the list.
		ServerManager.Instance.SendMSG_claimQuestReward(activeQuest.ID, response =>
		{
			// The caller's callback runs for every response, including null and failed ones, and
			// it runs before any local state changes.
			if (onComplete != null)
			{
				onComplete(response);
			}

			if (response == null || !response.success)
			{
				return;
			}

			// Advances `CompleteOtherGoals` quests first. The list still holds the collected quest
			// at this point; `OnQuestCollected` skips it by ID.
			OnQuestCollected(activeQuest);
			if (onQuestCollected != null)
			{
				onQuestCollected(activeQuest);
			}

			RemoveQuest(activeQuest);
		});
	}

	/// <summary>
	/// Rebuilds the array without the first entry that equals the given quest; if none matches, the
	/// array content is unchanged. It then clears that quest's ActionAvailable alert.
	/// </summary>
	public void RemoveQuest(ActiveQuest activeQuest)
	{
		List<ActiveQuest> newDailyQuestList = new List<ActiveQuest>();
		newDailyQuestList.AddRange(BlitzHelper.currentUser.activeQuests);
		newDailyQuestList.Remove(activeQuest);
		BlitzHelper.currentUser.activeQuests = newDailyQuestList.ToArray();

		var alertType = AlertManager.AlertType.ActionAvailable;
		// `isAchievement == 1` picks the Achievement category and any other value picks DailyGoal.
		// The same rule is used for every alert in this class.
		var alertCategory = activeQuest.GetQuestData().isAchievement == 1 ? AlertManager.AlertCategory.Achievement : AlertManager.AlertCategory.DailyGoal;
		AlertManager.Get().ClearNotification(activeQuest.ID, alertType, alertCategory);
		this.SortUserQuests();
		if (onQuestsUpdated != null)
		{
			// Null is passed here because nothing new arrived; listeners only need to redraw.
			onQuestsUpdated(null);
		}
	}

    /// <summary>
    /// Adds every visible quest ID to the stored seen set. The set is a union with the earlier
    /// contents, so IDs of quests no longer active remain in it. Without a category, New alerts for
    /// both daily goals and achievements are cleared.
    /// </summary>
    public void MarkQuestsSeen(AlertManager.AlertCategory? category = null)
    {
        var seenQuests = GetSeenQuestIds();
        foreach(var quest in BlitzHelper.currentUser.activeQuests)
        {
            if(quest.IsVisible())
            {
                seenQuests.Add(quest.ID);
            }
        }

        if (!category.HasValue)
        {
            AlertManager.Get().ClearNotifications(AlertManager.AlertType.New, AlertManager.AlertCategory.DailyGoal);
            AlertManager.Get().ClearNotifications(AlertManager.AlertType.New, AlertManager.AlertCategory.Achievement);
        }
        else
        {
            AlertManager.Get().ClearNotifications(AlertManager.AlertType.New, category.Value);
        }

        // The set is stored as a JSON array, for example [3,7], under the per-user key.
        var seenQuestsJson = JsonConvert.SerializeObject(seenQuests.ToList());
        var userId = BlitzHelper.currentUser.ID;
        PlayerPrefs.SetString(SEEN_QUESTS_KEY + userId, seenQuestsJson);
        if (onQuestsViewed != null)
        {
            onQuestsViewed();
        }
    }

	/// <summary>
	/// Orders quests by progress, highest first. For example, 0.2, 1.0 and 0.5 become 1.0, 0.5 and
	/// 0.2. `List.Sort` is not stable, so quests with equal progress may swap places.
	/// </summary>
	public void SortUserQuests()
	{
		if (BlitzHelper.currentUser.activeQuests.Length > 0)
		{
			var arrayToList = BlitzHelper.currentUser.activeQuests.ToList();			
			arrayToList.Sort((x, y) => y.progress.CompareTo(x.progress));
			BlitzHelper.currentUser.activeQuests = arrayToList.ToArray();
		}
	}

	/// <summary>
	/// Called at the end of `OnBattleComplete`, so totals never carry over into the next battle.
	/// </summary>
	public void ClearDamageData()
	{
		this.playerDamageDealt.Clear();
		this.enemyDamageDealt.Clear();
	}
	#endregion
	
	#region Quest Checks

	/// <summary>
	/// Reads the per-user list. If it is exactly "[]", because it is missing or was saved empty,
	/// the unsuffixed shared key is read instead.
	/// </summary>
	HashSet<int> GetSeenQuestIds()
    {
        var userId = BlitzHelper.currentUser.ID;
        var seenQuestsJson = PlayerPrefs.GetString(SEEN_QUESTS_KEY + userId, DEFAULT_QUEST_JSON);

        // Until we're sure all players migrate to the new system, do a fallback to the old key
        if(seenQuestsJson == DEFAULT_QUEST_JSON)
        {
            seenQuestsJson = PlayerPrefs.GetString(SEEN_QUESTS_KEY, DEFAULT_QUEST_JSON);
        }

        var seenQuests = JsonConvert.DeserializeObject<int[]>(seenQuestsJson);
        return new HashSet<int>(seenQuests);
    }

	/// <summary>
	/// Returns an empty list when no user is loaded.
	/// </summary>
	public List<ActiveQuest> GetNewQuests()
	{
		if (BlitzHelper.currentUser == null)
		{
			return new List<ActiveQuest>();
		}
		return CheckForNewQuests(BlitzHelper.currentUser.activeQuests);
	}

	/// <summary>
	/// Expects non-null elements. Returns the visible quests whose ID is not in the seen set, in
	/// array order.
	/// </summary>
	public List<ActiveQuest> CheckForNewQuests(ActiveQuest[] activeQuests)
	{
		if (activeQuests == null)
		{
			return new List<ActiveQuest>();
		}

		var seenQuests = GetSeenQuestIds();

		List<ActiveQuest> newQuests = new List<ActiveQuest>();
		for (int i = 0; i < activeQuests.Length; i++)
		{
			if (!activeQuests[i].IsVisible())
			{
				continue;
			}

			if (!seenQuests.Contains(activeQuests[i].ID))
			{
				newQuests.Add(activeQuests[i]);
			}
		}
		return newQuests;
	}

	/// <summary>
	/// Works in two passes. First it adds New alerts for the given quests. Then it clears all
	/// ActionAvailable alerts in both categories and re-adds them for each quest that is complete,
	/// so alerts for quests that have left the list disappear.
	/// </summary>
	public void UpdateNotifications(List<ActiveQuest> newQuests)
	{
		foreach (ActiveQuest quest in newQuests)
		{
			if (quest != null && quest.IsVisible())
			{
				var alertType = AlertManager.AlertType.New;
				var alertCategory = quest.GetQuestData().isAchievement == 1 ? AlertManager.AlertCategory.Achievement : AlertManager.AlertCategory.DailyGoal;
				AlertManager.Notify(quest.ID, alertType, alertCategory);
				Debug.LogFormat("Got new quest, ID: {0}, data ID: {1}, name: {2}", quest.ID, quest.GetQuestData().ID, quest.GetQuestData().localizedName);
			}
		}

		AlertManager.Get().ClearNotifications(AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.DailyGoal);
		AlertManager.Get().ClearNotifications(AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.Achievement);
		foreach (var quest in BlitzHelper.currentUser.activeQuests)
		{
			if (quest != null && quest.IsComplete())
			{
				var alertType = AlertManager.AlertType.ActionAvailable;
				var alertCategory = quest.GetQuestData().isAchievement == 1 ? AlertManager.AlertCategory.Achievement : AlertManager.AlertCategory.DailyGoal;
				AlertManager.Notify(quest.ID, alertType, alertCategory);
			}
		}
	}
	#endregion

	#region Event Notificastions
	/// <summary>
	/// `UseExp` quests gain the full potion count when the character passes the quest's
	/// `reqProperty` filter.
	/// </summary>
	public void PotionsConsumed(Character character, int potionCount)
	{
		var activeQuests = GetActiveAchievementsAndQuests();
		var questsToUpdate = new Dictionary<ActiveQuest, int>();
		foreach (ActiveQuest activeQuest in activeQuests)
		{
			var questData = QuestDB.GetDataForActiveQuest(activeQuest);
			if (questData == null)
			{
				continue;
			}

			if (questData.goalType == (int)QuestDB.GoalType.UseExp)
			{
				if (this.PotionConsumeIsValidForQuest(questData, character))
				{
					questsToUpdate[activeQuest] = potionCount;
				}
			}
		}
		ProgressActiveQuests(questsToUpdate);
	}

	/// <summary>
	/// `placementIndex` is zero-based. For `BrawlComplete`, a `num` of 0 accepts any placement;
	/// otherwise the placement must be within the top `num`, so `num` 3 accepts indices 0 to 2.
	/// `BrawlChampion` needs index 0.
	/// </summary>
	public void BrawlEnded(int placementIndex)
	{
		var activeQuests = GetActiveAchievementsAndQuests();
		var questsToUpdate = new Dictionary<ActiveQuest, int>();
		foreach (ActiveQuest activeQuest in activeQuests)
		{
			var questData = QuestDB.GetDataForActiveQuest(activeQuest);
			if (questData.goalType == (int)QuestDB.GoalType.BrawlComplete)
			{
				if (questData.num == 0 || placementIndex + 1 <= questData.num)
				{
					questsToUpdate[activeQuest] = 1;
					continue;
				}
			}
			if (questData.goalType == (int)QuestDB.GoalType.BrawlChampion)
			{
				if (placementIndex == 0)
				{
					questsToUpdate[activeQuest] = 1;
				}
			}
		}

		ProgressActiveQuests(questsToUpdate);
	}

	/// <summary>
	/// Adds the amount to the caster's running total against that target. For example, a hero
	/// hitting the same enemy for 30 and then 20 stores 50. A null caster is ignored.
	/// </summary>
	public void OnDamageApplied(BattleCharacter caster, BattleCharacter target, int amount)
	{
		if (caster == null)
		{
			return;
		}

		Dictionary<BattleCharacter, int> targets = null;
		if (caster.isHeroTeam)
		{
			if (!playerDamageDealt.TryGetValue(caster, out targets))
			{
				targets = new Dictionary<BattleCharacter, int>();
				playerDamageDealt.Add(caster, targets);
			}
			int prevAmount = 0;
			targets.TryGetValue(target, out prevAmount);
			targets[target] = prevAmount + amount;
		}
		else
		{
			if (!enemyDamageDealt.TryGetValue(caster, out targets))
			{
				targets = new Dictionary<BattleCharacter, int>();
				enemyDamageDealt.Add(caster, targets);
			}
			int prevAmount = 0;
			targets.TryGetValue(target, out prevAmount);
			targets[target] = prevAmount + amount;
		}
	}

	/// <summary>
	/// Unknown battle IDs are ignored. A `QuickLoot` quest gains 1 when the battle is at least its
	/// required difficulty and is in its zone; a quest zone of 0 accepts any zone.
	/// </summary>
	public void OnBattleQuickLooted(int battleID)
	{
		var battle = BattleDB.GetBattleByID(battleID);
		if (battle == null)
		{
			return;
		}

		var activeQuests = GetActiveAchievementsAndQuests();
		var questsToUpdate = new Dictionary<ActiveQuest, int>();
		foreach (ActiveQuest activeQuest in activeQuests)
		{
			if (!activeQuest.IsVisible())
			{
				continue;
			}
			var questData = activeQuest.GetQuestData();
            if (QuestIsValidForQuickLoot(questData, battle))
            {
                questsToUpdate[activeQuest] = 1;
            }
        }
        ProgressActiveQuests(questsToUpdate);
	}

	/// <summary>
	/// Each `CreateOrJoinGuild` quest gains 1, whatever its filters.
	/// </summary>
	public void OnGuildJoinedOrCreated()
	{
		var activeQuests = GetActiveAchievementsAndQuests();
		var questsToUpdate = new Dictionary<ActiveQuest, int>();
		foreach (ActiveQuest activeQuest in activeQuests)
		{
			var questData = QuestDB.GetDataForActiveQuest(activeQuest);
			if (questData.goalType == (int)QuestDB.GoalType.CreateOrJoinGuild)
			{
				questsToUpdate[activeQuest] = 1;
			}
		}
		ProgressActiveQuests(questsToUpdate);
	}

    public void OnSideQuestComplete(UserSideQuest sideQuest)
    {
        var activeQuests = GetActiveAchievementsAndQuests();
        var questsToUpdate = new Dictionary<ActiveQuest, int>();
        var sideQuestData = SideQuestDB.GetSideQuestById(sideQuest.sideQuestID);
        foreach (ActiveQuest activeQuest in activeQuests)
		{
			var questData = QuestDB.GetDataForActiveQuest(activeQuest);
            if (QuestIsValidForSideQuest(questData, sideQuest, sideQuestData))
            {
                questsToUpdate[activeQuest] = 1;
            }
        }
        ProgressActiveQuests(questsToUpdate);
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Counts the side quest's units, looked up by index in the user's units, that pass the quest's
    /// `useProperty` and `useRarity` filters. The count must reach `useCount`. For example, with
    /// `useCount` 2 and two of three units matching, the check passes; a `useCount` of 0 passes
    /// with no units.
    /// </summary>
    private bool QuestIsValidForSideQuest(QuestDB.QuestDaily questData, UserSideQuest sideQuest, SideQuestDB.SideQuest sideQuestData)
    {
        if (questData.goalType != (int)QuestDB.GoalType.CompleteSideQuest)
        {
            return false;
        }

        int countValidUnits = 0;
        for (var i=0; i < sideQuest.units.Length; i++)
        {
            var unitIndex = sideQuest.units[i];
            var unit = BlitzHelper.currentUser.units[unitIndex];

            if (QuestUsePropertyIsValidForCharacter(questData, unit))
            {
                countValidUnits++;
            }
        }
        return countValidUnits >= questData.useCount;
    }

    bool QuestIsValidForQuickLoot(QuestDB.QuestDaily questData, BattleDB.BattleDBItem battle)
	{
        return questData.goalType == (int)QuestDB.GoalType.QuickLoot  
			&& questData.reqBattleDifficulty <= battle.difficulty 
			&& (questData.battleZoneID == 0 || questData.battleZoneID == battle.zoneID);
    }

	/// <summary>
	/// Central update path. Achievement-backed entries pass their raw increment to
	/// `AchievementManager`, and invisible quests are skipped. For every other quest, the stored
	/// fraction is turned back into a count, the increment is added, and the sum is divided by
	/// `num` and clamped to the range 0 to 1.
	/// </summary>
	private void ProgressActiveQuests(Dictionary<ActiveQuest, int> questsToUpdate)
	{
		if (questsToUpdate.Count == 0)
		{
			return;
		}

		List<ServerManager.GoalProgressObj> goalProgressList = new List<ServerManager.GoalProgressObj>();
		Dictionary<int, float> updatedQuestProgress = new Dictionary<int, float>();
		var invisibleQuests = new List<int>();

		foreach (ActiveQuest activeQuest in questsToUpdate.Keys)
		{
			var questData = QuestDB.GetDataForActiveQuest(activeQuest);

			if (activeQuest.IsAchievementQuest())
			{
				AchievementManager.Instance.RecordProgress(activeQuest.achievementID, questsToUpdate[activeQuest]);
				continue;
			}

			if (!activeQuest.IsVisible())
			{
				invisibleQuests.Add(activeQuest.questID);
				continue;
			}

			// Worked example: with `num` 10, progress 0.3 and an increment of 4, 3 + 4 = 7 gives
			// 0.7. An increment of 9 gives 12/10, which is clamped to 1.0. Rounding recovers the
			// whole count from the stored fraction.
			var fullProgress = Mathf.RoundToInt(questData.num * activeQuest.progress);
			var incomingProgress = questsToUpdate[activeQuest];
			fullProgress += incomingProgress;

			float progressAmount = Mathf.Clamp01((float)fullProgress / (float)questData.num);
			updatedQuestProgress[activeQuest.ID] = progressAmount;

			goalProgressList.Add(new ServerManager.GoalProgressObj(activeQuest.ID, progressAmount));
		}

		if (goalProgressList.Count > 0)
		{
			// The server reply is ignored. Local progress below is applied right away and is not
			// undone if the request fails.
			ServerManager.Instance.SendMSG_setDailyGoalProgress(goalProgressList.ToArray(), delegate (ServerObj_Response resp)
			{
			});

			// Second pass over the same keys: it skips the entries handled earlier, stores the new
			// fraction and raises an ActionAvailable alert for each quest that is now complete.
			foreach (ActiveQuest activeQuest in questsToUpdate.Keys)
			{
				if (activeQuest.IsAchievementQuest() || invisibleQuests.Contains(activeQuest.questID))
				{
					continue;
				}
				
				activeQuest.progress = updatedQuestProgress[activeQuest.ID];
				if (activeQuest.IsComplete())
				{
					var alertType = AlertManager.AlertType.ActionAvailable;
					var alertCategory = activeQuest.GetQuestData().isAchievement == 1 ? AlertManager.AlertCategory.Achievement : AlertManager.AlertCategory.DailyGoal;
					AlertManager.Notify(activeQuest.ID, alertType, alertCategory);
				}
			}
			// Re-sorts so that completed quests move to the front.
			this.SortUserQuests();
		}
	}

	/// <summary>
	/// Unwraps the battle characters into their `Character` values before evaluating quests.
	/// </summary>
	private void BattleComplete(bool isWin, QuestDB.BattleType battleType, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies, int battleZoneID)
	{
		OnBattleComplete(isWin, battleType, usedHeroes.ConvertAll(x => x.character), defeatedEnemies.ConvertAll(x => x.character), battleZoneID);
	}

	/// <summary>
	/// Runs on battle completion. Each visible quest is matched by goal type, and damage totals are
	/// cleared before progress is sent, so `DealDamage` counts only this battle.
	/// </summary>
	private void OnBattleComplete(bool isWin, QuestDB.BattleType battleType, List<Character> usedHeroes, List<Character> defeatedEnemies, int battleZoneID)
	{
		var activeQuests = GetActiveAchievementsAndQuests();
		var questsToUpdate = new Dictionary<ActiveQuest, int>();
		foreach (ActiveQuest activeQuest in activeQuests)
		{
			if (!activeQuest.IsVisible())
			{
				continue;
			}

			QuestDB.QuestDaily quest = QuestDB.GetDataForActiveQuest(activeQuest);
			if (quest == null)
			{
				Debug.LogError("QuestManager.OnBattleComplete() Quest is null");
				continue;
			}

			switch ((QuestDB.GoalType)quest.goalType)
			{
				case QuestDB.GoalType.FriendshipCombo:
					// Uses the combo count and difficulty recorded in `BattleInitData` for this
					// battle, not the arguments passed in.
					if (BattleInitData.friendshipCombosDone > 0 && BattleInitData.difficulty >= quest.reqBattleDifficulty)
					{
						questsToUpdate[activeQuest] = BattleInitData.friendshipCombosDone;
					}
					break;
				case QuestDB.GoalType.KillMonsters:
				case QuestDB.GoalType.TypeHunt:
					// An entry is always added here, even with a count of 0, so such quests are
					// re-sent to the server with unchanged progress.
					questsToUpdate[activeQuest] = this.GetValidKillCountForQuest(usedHeroes, defeatedEnemies, activeQuest, battleType, battleZoneID);
					break;
				case QuestDB.GoalType.WinBattle:
					if (isWin && WinBattleIsValidForQuest(quest, usedHeroes, defeatedEnemies, battleType, battleZoneID))
					{
						questsToUpdate[activeQuest] = 1;
					}
					break;
				case QuestDB.GoalType.DealDamage:
					int totalDamage = 0;
					// Sums only damage dealt by hero-team casters, for each caster and target pair
					// that passes the quest's filters.
					foreach (var i in playerDamageDealt.Keys)
					{
						foreach (var j in playerDamageDealt[i].Keys)
						{
							if (this.DamageIsValidForQuest(quest, i.character, j.character, battleType, battleZoneID))
							{
								totalDamage += playerDamageDealt[i][j];
							}
						}
					}

					if (totalDamage > 0)
					{
						questsToUpdate[activeQuest] = totalDamage;
					}
					break;
				case QuestDB.GoalType.CompleteDungeonFloor:
					// The quest's `var3` is compared with the current floor index of the draft
					// dungeon.
					if (DraftDungeonManager.Instance.GetFloorIndex() >= quest.var3)
					{
						questsToUpdate[activeQuest] = 1;
					}
					break;
			}
		}
		// Cleared even when no `DealDamage` quest exists.
		this.ClearDamageData();
		ProgressActiveQuests(questsToUpdate);
	}

	/// <summary>
	/// When the collected quest is a daily quest (`isAchievement` is 0), each other visible
	/// `CompleteOtherGoals` quest gains 1. Collecting an achievement advances nothing.
	/// </summary>
	private void OnQuestCollected(ActiveQuest quest)
	{
		var activeQuests = GetActiveAchievementsAndQuests();
		var questsToUpdate = new Dictionary<ActiveQuest, int>();
		foreach (ActiveQuest activeQuest in activeQuests)
		{
			if (!activeQuest.IsVisible() || activeQuest.ID == quest.ID)
			{
				continue;
			}

			QuestDB.QuestDaily questData = QuestDB.GetDataForActiveQuest(activeQuest);
			if (quest.GetQuestData().isAchievement == 0 && questData.goalType == (int)QuestDB.GoalType.CompleteOtherGoals)
			{
				questsToUpdate[activeQuest] = 1;
			}
		}
		ProgressActiveQuests(questsToUpdate);
	}

	/// <summary>
	/// `Summon` quests gain 1 when the summoned character passes `reqProperty` and the summon key
	/// matches. A null character advances nothing.
	/// </summary>
	private void OnHeroSummoned(Character summonedCharacter, string summonKeyID)
	{
		var activeQuests = GetActiveAchievementsAndQuests();
		var questsToUpdate = new Dictionary<ActiveQuest, int>();
		foreach (ActiveQuest activeQuest in activeQuests)
		{
			QuestDB.QuestDaily questData = QuestDB.GetDataForActiveQuest(activeQuest);
			if (questData != null && questData.goalType == (int)QuestDB.GoalType.Summon && summonedCharacter != null)
			{
				if (this.SummonIsValidForQuest(questData, summonedCharacter, summonKeyID))
				{
					questsToUpdate[activeQuest] = 1;
				}
			}
		}
		ProgressActiveQuests(questsToUpdate);
	}

	/// <summary>
	/// `LevelSkill` quests gain the number of levels reported by the event.
	/// </summary>
	private void OnHeroSkillLeveled(int count, Character character)
	{
		var activeQuests = GetActiveAchievementsAndQuests();
		var questsToUpdate = new Dictionary<ActiveQuest, int>();
		foreach (ActiveQuest activeQuest in activeQuests)
		{
			QuestDB.QuestDaily questData = QuestDB.GetDataForActiveQuest(activeQuest);
			if (questData.goalType == (int)QuestDB.GoalType.LevelSkill)
			{
				if (this.SkillLevelIsValidForQuest(questData, character))
				{
					questsToUpdate[activeQuest] = count;
				}
			}
		}
		ProgressActiveQuests(questsToUpdate);
	}

	/// <summary>
	/// Both pet events share `OnPetChanged` and differ only in the goal type they match.
	/// </summary>
	private void OnPetUpgraded(Pet pet, string source)
	{
		this.OnPetChanged(pet, QuestDB.GoalType.LevelPet);
	}

	private void OnPetEquipped(Pet pet, string source)
	{
		this.OnPetChanged(pet, QuestDB.GoalType.EquipPet);
	}

	private void OnPetChanged(Pet pet, QuestDB.GoalType targetGoalType)
	{
		var activeQuests = GetActiveAchievementsAndQuests();
		var questsToUpdate = new Dictionary<ActiveQuest, int>();
		foreach (ActiveQuest activeQuest in activeQuests)
		{
			QuestDB.QuestDaily questData = QuestDB.GetDataForActiveQuest(activeQuest);
			if (questData.goalType == (int)targetGoalType)
			{
				if (this.PetIsValidForQuest(questData, pet))
				{
					questsToUpdate[activeQuest] = 1;
				}
			}
		}
		ProgressActiveQuests(questsToUpdate);
	}

	/// <summary>
	/// `RankupHero` quests gain 1 when the character passes the property and class filters.
	/// </summary>
	private void OnUnitRankUp(Character character, string source)
	{
		var activeQuests = GetActiveAchievementsAndQuests();
		var questsToUpdate = new Dictionary<ActiveQuest, int>();
		foreach (ActiveQuest activeQuest in activeQuests)
		{
			QuestDB.QuestDaily questData = QuestDB.GetDataForActiveQuest(activeQuest);
			if (questData != null && questData.goalType == (int)QuestDB.GoalType.RankupHero)
			{
				if (this.RankUpIsValidForQuest(questData, character))
				{
					questsToUpdate[activeQuest] = 1;
				}
			}
		}
		ProgressActiveQuests(questsToUpdate);
	}
	#endregion

	#region Getters
	/// <summary>
	/// Returns the live dictionaries, not copies, so a later `ClearDamageData` empties what the
	/// caller holds.
	/// </summary>
	public Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>> GetDamageDealt(bool player)
	{
		if (player)
		{
			return this.playerDamageDealt;
		}
		return this.enemyDamageDealt;
	}
	#endregion

	#region Helpers
	/// <summary>
	/// Requires the battle type, difficulty and zone to match, the target to pass `reqProperty` and
	/// `reqClass`, and the caster to pass `useProperty` and `useRarity`.
	/// </summary>
	private bool DamageIsValidForQuest(QuestDB.QuestDaily quest, Character caster, Character target, QuestDB.BattleType battleType, int battleZoneID)
	{
		if (quest == null || caster == null || target == null)
		{
			return false;
		}

		if (!this.QuestHasValidTypeDifficultyZone(quest, battleType, battleZoneID))
		{
			return false;
		}

		if (this.QuestReqPropertyIsValidForCharacter(quest, target) && this.QuestReqClassIsValidForCharacter(quest, target) && this.QuestUsePropertyIsValidForCharacter(quest, caster))
		{
			return true;
		}
		return false;
	}

	private bool PotionConsumeIsValidForQuest(QuestDB.QuestDaily quest, Character character)
	{
		if (this.QuestReqPropertyIsValidForCharacter(quest, character))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns 0 when the battle fails the quest's requirements; otherwise it counts the defeated
	/// enemies that pass the target filters.
	/// </summary>
	private int GetValidKillCountForQuest(List<Character> usedHeroes, List<Character> defeatedEnemies, ActiveQuest activeQuest, QuestDB.BattleType battleType, int battleZoneID)
	{
		QuestDB.QuestDaily quest = QuestDB.GetDataForActiveQuest(activeQuest);
		if (!this.QuestIsValidForBattle(quest, usedHeroes, defeatedEnemies, battleType, battleZoneID))
		{
			return 0;
		}
		int killCount = 0;
		foreach (Character character in defeatedEnemies)
		{
			if (KillIsValidForQuest(quest, character))
			{
				killCount++;
			}
		}
		return killCount;
	}

	/// <summary>
	/// Needs the battle requirements and at least one matching defeated enemy, so a battle with no
	/// defeated enemies never counts.
	/// </summary>
	private bool WinBattleIsValidForQuest(QuestDB.QuestDaily quest, List<Character> usedHeroes, List<Character> defeatedEnemies, QuestDB.BattleType battleType, int battleZoneID)
	{
		if (!this.QuestIsValidForBattle(quest, usedHeroes, defeatedEnemies, battleType, battleZoneID))
		{
			return false;
		}

		return defeatedEnemies.Any(character => KillIsValidForQuest(quest, character));
	}

	private bool KillIsValidForQuest(QuestDB.QuestDaily quest, Character killedEnemy)
	{
		if (this.QuestReqPropertyIsValidForCharacter(quest, killedEnemy) && this.QuestReqClassIsValidForCharacter(quest, killedEnemy))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// An empty `useSummonKeyID` accepts any key; otherwise the keys must be equal, ignoring case.
	/// </summary>
	private bool SummonIsValidForQuest(QuestDB.QuestDaily quest, Character character, string summonKeyID)
	{
		if (this.QuestReqPropertyIsValidForCharacter(quest, character))
		{
			if (string.IsNullOrEmpty(quest.useSummonKeyID) || this.CompareString(quest.useSummonKeyID, summonKeyID))
			{
				return true;
			}
		}
		return false;
	}

	private bool RankUpIsValidForQuest(QuestDB.QuestDaily quest, Character character)
	{
		if (this.QuestReqPropertyIsValidForCharacter(quest, character) && this.QuestReqClassIsValidForCharacter(quest, character))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Matches the required property against the pet's rarity or race; an empty property accepts
	/// any pet.
	/// </summary>
	private bool PetIsValidForQuest(QuestDB.QuestDaily quest, Pet pet)
	{
		if (string.IsNullOrEmpty(quest.reqProperty) || this.CompareString(quest.reqProperty, pet.rarity) || this.CompareString(quest.reqProperty, pet.race))
		{
			return true;
		}
		return false;
	}

	private bool SkillLevelIsValidForQuest(QuestDB.QuestDaily quest, Character character)
	{
		if (this.QuestReqPropertyIsValidForCharacter(quest, character))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// At least one used hero must match even when `useCount` is 0. For example, with `useCount` 2
	/// and only one matching hero, the check fails.
	/// </summary>
	private bool QuestIsValidForBattle(QuestDB.QuestDaily quest, List<Character> usedHeroes, List<Character> defeatedEnemies, QuestDB.BattleType battleType, int battleZoneID)
	{
		if (quest == null || usedHeroes == null || defeatedEnemies == null)
		{
			return false;
		}

		if (!this.QuestHasValidTypeDifficultyZone(quest, battleType, battleZoneID))
		{
			return false;
		}

		int usedHeroCount = this.GetValidUsedHeroCountForQuest(quest, usedHeroes.ConvertAll(character => (GSCharacter)character));
		if (usedHeroCount == 0 || usedHeroCount < quest.useCount)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// A quest `type` of 0 accepts any battle type; any other value must equal the battle type.
	/// Difficulty and zone are checked only when `type` is 1.
	/// </summary>
	private bool QuestHasValidTypeDifficultyZone(QuestDB.QuestDaily quest, QuestDB.BattleType battleType, int battleZoneID)
	{
		if (quest.type != 0 && quest.type != (int)battleType)
		{
			return false;
		}

		if (quest.type == 1)
		{
			// Difficulty comes from the static `BattleInitData`, not from the arguments.
			if (BattleInitData.difficulty < quest.reqBattleDifficulty)
			{
				return false;
			}

			// A zone of 0 on either side acts as a wildcard. For example, quest zone 5 with battle
			// zone 3 fails, while battle zone 0 passes.
			if (battleZoneID > 0 && quest.battleZoneID > 0 && battleZoneID != quest.battleZoneID)
			{
				return false;
			}
		}

		return true;
    }

	private int GetValidUsedHeroCountForQuest(QuestDB.QuestDaily quest, List<GSCharacter> usedHeroes)
	{
		int usedHeroCount = 0;
		for (int i = 0; i < usedHeroes.Count; i++)
		{
			GSCharacter character = usedHeroes[i];
			if (this.QuestUsePropertyIsValidForCharacter(quest, character))
			{
				usedHeroCount++;
			}
		}
		return usedHeroCount;
	}

	/// <summary>
	/// An empty `reqProperty` accepts everyone; otherwise it must equal the rarity name, affinity
	/// or race, ignoring case.
	/// </summary>
	private bool QuestReqPropertyIsValidForCharacter(QuestDB.QuestDaily quest, GSCharacter character)
	{
		return string.IsNullOrEmpty(quest.reqProperty) || this.CompareString(quest.reqProperty, character.rarityName) || this.CompareString(quest.reqProperty, character.affinity) || this.CompareString(quest.reqProperty, character.race);
	}

	/// <summary>
	/// `useProperty` is matched against affinity or race only, not rarity. `useRarity` is a number,
	/// and 0 accepts any rarity.
	/// </summary>
	private bool QuestUsePropertyIsValidForCharacter(QuestDB.QuestDaily quest, GSCharacter character)
	{
		return (string.IsNullOrEmpty(quest.useProperty) || this.CompareString(quest.useProperty, character.affinity) || this.CompareString(quest.useProperty, character.race)) && (quest.useRarity == 0 || quest.useRarity == character.rarity);
	}

	private bool QuestReqClassIsValidForCharacter(QuestDB.QuestDaily quest, GSCharacter character)
	{
		// A `reqClass` of 0 accepts any class.
		return quest.reqClass == 0 || quest.reqClass == character.classID;
	}

	/// <summary>
	/// `string.Compare` with `ignoreCase` true compares using the current culture; two nulls
	/// compare equal.
	/// </summary>
	private bool CompareString(string str1, string str2)
	{
		return string.Compare(str1, str2, true) == 0;
	}
	#endregion
}
