using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The daily goals tab of the goals menu: the goals given, most urgent first (DailyQuestSorting),
/// each with its Go button and, once complete, its Collect button, which
/// claims the goal's rewards (QuestManager.CollectQuest) and shows them (RewardSequenceScreen). When the player's goals change (a goal
/// collected leaves them, the goals it counts go on), the goals shown follow.
/// </summary>
public class submenu_DailyGoals : MonoBehaviour
{
	[SerializeField]
	private ScrollBox m_List;
	[SerializeField]
	private GameObject m_NoGoalsText;

	private readonly List<listItem_DailyGoal> m_Items = new List<listItem_DailyGoal>();
	private bool m_TutorialGoalIsCollected;
	private bool m_Collecting;

	/// <summary>
	/// Whether the tutorial's goal (GSProperties "tutorial goal id") has been collected here.
	/// </summary>
	public bool TutorialGoalIsCollected
	{
		get { return m_TutorialGoalIsCollected; }
	}

	public void Setup(ActiveQuest[] quests)
	{
		m_List.Clear();
		m_Items.Clear();
		List<ActiveQuest> sorted = quests.Where(quest => quest != null && quest.GetQuestData() != null).ToList();
		sorted.Sort(DailyQuestSorting.CompareByPriority);
		foreach (ActiveQuest quest in sorted)
		{
			listItem_DailyGoal item = listItem_DailyGoal.Instantiate(quest, OnCollectClicked);
			m_List.AddItem(item.GetComponent<RectTransform>());
			m_Items.Add(item);
		}
		m_NoGoalsText.SetActive(m_Items.Count == 0);
	}

	private void OnEnable()
	{
		QuestManager.onQuestsUpdated += OnQuestsUpdated;
	}

	private void OnDisable()
	{
		QuestManager.onQuestsUpdated -= OnQuestsUpdated;
	}

	/// <summary>
	/// The goals shown that the player still has, as they stand now.
	/// </summary>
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

	/// <summary>
	/// One claim at a time; a claimed goal leaves the player's goals (QuestManager.RemoveQuest), and
	/// so the list.
	/// </summary>
	private void OnCollectClicked(listItem_DailyGoal item)
	{
		if (m_Collecting || !item.Quest.IsComplete())
		{
			return;
		}
		m_Collecting = true;
		ActiveQuest quest = item.Quest;
		QuestManager.Instance.CollectQuest(quest, response =>
		{
			m_Collecting = false;
			if (response.success && quest.questID == GSProperties.ByIdAsInt("tutorial goal id"))
			{
				m_TutorialGoalIsCollected = true;
			}
			if (response.success)
			{
				VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, menu => menu.Setup(response, RewardSequenceScreen.Skintype.Treasure));
			}
		});
	}
}
