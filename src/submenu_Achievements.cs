using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The achievements tab of the goals menu: the achievements under way, first to show first
/// (DailyQuestSorting), each with its Go button and, once reached, its Collect button, which claims
/// its rewards (QuestManager.CollectQuest). The achievements shown follow the player's goals.
/// </summary>
public class submenu_Achievements : MonoBehaviour
{
	[SerializeField]
	private ScrollBox m_List;
	[SerializeField]
	private GameObject m_NoAchievementsText;

	private readonly List<listItem_DailyGoal> m_Items = new List<listItem_DailyGoal>();
	private bool m_Collecting;

	public void Setup(ActiveQuest[] achievements)
	{
		m_List.Clear();
		m_Items.Clear();
		List<ActiveQuest> sorted = achievements.Where(quest => quest != null && quest.GetQuestData() != null).ToList();
		sorted.Sort(DailyQuestSorting.CompareByPriority);
		foreach (ActiveQuest achievement in sorted)
		{
			listItem_DailyGoal item = listItem_DailyGoal.Instantiate(achievement, OnCollectClicked);
			m_List.AddItem(item.GetComponent<RectTransform>());
			m_Items.Add(item);
		}
		m_NoAchievementsText.SetActive(m_Items.Count == 0);
	}

	private void OnEnable()
	{
		QuestManager.onQuestsUpdated += OnQuestsUpdated;
	}

	private void OnDisable()
	{
		QuestManager.onQuestsUpdated -= OnQuestsUpdated;
	}

	private void OnQuestsUpdated(List<ActiveQuest> newQuests)
	{
		Setup(BlitzHelper.currentUser.activeQuests.Where(quest => m_Items.Any(item => item.Quest.ID == quest.ID)).ToArray());
	}

	public void Activate()
	{
		gameObject.SetActive(true);
	}

	public void Deactivate()
	{
		gameObject.SetActive(false);
	}

	private void OnCollectClicked(listItem_DailyGoal item)
	{
		if (m_Collecting || !item.Quest.IsComplete())
		{
			return;
		}
		m_Collecting = true;
		QuestManager.Instance.CollectQuest(item.Quest, response => m_Collecting = false);
	}
}
