using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;

/// <summary>
/// The player's achievements (GSAchievement), whose progress the server keeps: loaded once the
/// player has logged in (StartSceneManager waits for it), shown among the quests as ActiveQuests
/// (achievementID set, in display order), and advanced by what the quests count (RecordProgress).
/// </summary>
public class AchievementManager : Singleton<AchievementManager>
{
	private readonly Dictionary<string, ActiveQuest> m_Progress = new Dictionary<string, ActiveQuest>();
	private bool m_Loaded;

	/// <summary>
	/// Asks the server for the progress; loaded once it answers (a failed answer leaves no progress,
	/// with an error logged, so the start goes on).
	/// </summary>
	public void LoadPlayerAchievementProgress()
	{
		m_Loaded = false;
		ServerManager.Instance.SendMSG_getAchievementProgress(response =>
		{
			if (response.success)
			{
				m_Progress.Clear();
				Keep(response.activeQuests);
			}
			else
			{
				Debug.LogError("AchievementManager: no achievement progress, errorCode " + response.errorCode);
			}
			m_Loaded = true;
		});
	}

	public bool IsPlayerProgressLoaded()
	{
		return m_Loaded;
	}

	public List<ActiveQuest> GetActiveAchievementsAsQuests()
	{
		return m_Progress.Values
			.Where(quest => GSAchievement.ByID(quest.achievementID) != null)
			.OrderBy(quest => GSAchievement.ByID(quest.achievementID).displayPriority)
			.ToList();
	}

	public void RecordProgress(string achievementID, int count)
	{
		ServerManager.Instance.SendMSG_recordAchievementProgress(achievementID, count, response =>
		{
			if (response.success)
			{
				Keep(response.activeQuests);
			}
		});
	}

	private void Keep(ActiveQuest[] quests)
	{
		foreach (ActiveQuest quest in quests ?? new ActiveQuest[0])
		{
			if (!string.IsNullOrEmpty(quest.achievementID))
			{
				m_Progress[quest.achievementID] = quest;
			}
		}
	}

	public override void Reset()
	{
		m_Progress.Clear();
		m_Loaded = false;
		base.Reset();
	}
}
