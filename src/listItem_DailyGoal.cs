using System;
using System.Collections.Generic;
using DB;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One goal (a daily goal or an achievement) in the goals menu: its name, description, progress
/// (done of needed) and rewards, a Go button that takes the player where the goal is played
/// (listItem_DailyGoal.Go.cs), and, once the goal is complete, a Collect button in its place. A goal
/// that counts the other goals has no Go button.
/// </summary>
public partial class listItem_DailyGoal : MonoBehaviour
{
	private static readonly string PREFAB_PATH = "UI/ListItems/listItem_DailyGoal";

	[SerializeField]
	private Text m_NameText;
	[SerializeField]
	private Text m_DescriptionText;
	[SerializeField]
	private Text m_ProgressText;
	[SerializeField]
	private Image m_ProgressBar;
	[SerializeField]
	private Button m_GoButton;
	[SerializeField]
	private Button m_CollectButton;
	[SerializeField]
	private listItem_DailyQuestReward m_RewardTemplate;

	private ActiveQuest m_Quest;
	private readonly List<listItem_DailyQuestReward> m_Rewards = new List<listItem_DailyQuestReward>();

	public ActiveQuest Quest
	{
		get { return m_Quest; }
	}

	public static listItem_DailyGoal Instantiate(ActiveQuest quest, Action<listItem_DailyGoal> onCollect)
	{
		listItem_DailyGoal listItem = Instantiate(Resources.Load<listItem_DailyGoal>(PREFAB_PATH));
		listItem.m_GoButton.onClick.AddListener(listItem.OnGoClicked);
		listItem.m_CollectButton.onClick.AddListener(() => onCollect(listItem));
		listItem.Setup(quest);
		return listItem;
	}

	/// <summary>
	/// The Go button's work, in the part that sends the player to the goal's menu.
	/// </summary>
	partial void GoToGoal(DB.QuestDB.QuestDaily questData);

	private void OnGoClicked()
	{
		GoToGoal(m_Quest.GetQuestData());
	}

	public void Setup(ActiveQuest quest)
	{
		m_Quest = quest;
		QuestDB.QuestDaily questData = quest.GetQuestData();

		m_NameText.text = questData.localizedName;
		m_DescriptionText.text = questData.localizedDescription;
		int needed = Mathf.Max(1, questData.num);
		int done = Mathf.Min(needed, Mathf.RoundToInt(needed * quest.progress));
		m_ProgressText.text = done + "/" + needed;
		m_ProgressBar.fillAmount = Mathf.Clamp01(quest.progress);

		bool complete = quest.IsComplete();
		m_CollectButton.gameObject.SetActive(complete);
		m_GoButton.gameObject.SetActive(!complete && questData.goalType != (int)QuestDB.GoalType.CompleteOtherGoals);

		SetupRewards(questData);
	}

	/// <summary>
	/// A panel a reward, cloned from the template: a currency item shows the currency it gives.
	/// </summary>
	private void SetupRewards(QuestDB.QuestDaily questData)
	{
		foreach (listItem_DailyQuestReward reward in m_Rewards)
		{
			Destroy(reward.gameObject);
		}
		m_Rewards.Clear();
		m_RewardTemplate.gameObject.SetActive(false);

		foreach (int itemID in questData.rewardItemIDs ?? new List<int>())
		{
			GSItem item = ItemDB.GetItem(itemID);
			if (item == null)
			{
				Debug.LogError("listItem_DailyGoal: goal " + questData.ID + " rewards an unknown item " + itemID + ".");
				continue;
			}
			int count = item.category == (int)ItemCategory.GiveCurrency ? ItemDB.CurrencyAmount(itemID) : 1;
			listItem_DailyQuestReward reward = Instantiate(m_RewardTemplate, m_RewardTemplate.transform.parent, false);
			reward.gameObject.SetActive(true);
			reward.Setup(ItemDB.LoadSpriteImageName(itemID, false), "x" + count, item.localizedDisplayName, item.localizedDisplayDescription, item.img);
			m_Rewards.Add(reward);
		}
	}
}
