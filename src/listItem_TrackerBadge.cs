using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A badge of the village's tracker row (TrackingBadgeListController): a running event (its HUD
/// icon, badge label and phase text, which counts down while the event runs), a daily goal (its
/// icon, name and progress) or the big brawl. Tapping it opens what it tracks. Made from the prefab
/// under Resources; the object is named after what it tracks (Badge_&lt;schedule item id&gt;,
/// Badge_Quest_&lt;quest id&gt;, Badge_Brawl), so a tap can find it by name.
/// </summary>
public class listItem_TrackerBadge : MonoBehaviour
{
	private static readonly string PREFAB_PATH = "UI/ListItems/listItem_TrackerBadge";

	[SerializeField] private SpriteSwapper m_Icon;
	[SerializeField] private Text m_Label;
	[SerializeField] private Text m_Text;
	[SerializeField] private Image m_LabelBackground;

	private ISchedulable m_Schedulable;
	private float m_Timer;

	public static listItem_TrackerBadge InstantiateAsSchedulable(ISchedulable schedulable)
	{
		listItem_TrackerBadge badge = Create("Badge_" + schedulable.schedule.scheduleItemID, schedulable.schedule.hudIcon);
		badge.m_Schedulable = schedulable;
		badge.m_Label.text = LocUtil.Localize(schedulable.schedule.badgeLoc);
		if (!string.IsNullOrEmpty(schedulable.schedule.badgeColor))
		{
			badge.m_LabelBackground.color = ColorConstants.FromHex(schedulable.schedule.badgeColor);
		}
		badge.m_Text.text = schedulable.schedule.iconText;
		badge.GetComponent<Button>().onClick.AddListener(schedulable.BadgeClicked);
		schedulable.UpdateNotifications();
		return badge;
	}

	public static listItem_TrackerBadge InstantiateAsQuestTracker(ActiveQuest quest)
	{
		DB.QuestDB.QuestDaily questData = quest.GetQuestData();
		listItem_TrackerBadge badge = Create("Badge_Quest_" + quest.ID, questData.icon);
		badge.m_Label.text = LocUtil.Localize(questData.smallName);
		badge.m_Text.text = Mathf.FloorToInt(quest.progress * 100f) + "%";
		badge.GetComponent<Button>().onClick.AddListener(() => new DailyGoalGoButtonHandler().OnGoButtonClicked(questData));
		return badge;
	}

	public static listItem_TrackerBadge InstantiateAsBrawlTracker(Brawl brawl)
	{
		listItem_TrackerBadge badge = Create("Badge_Brawl", "Ico_Event_BigBrawl");
		badge.m_Label.text = LocUtil.Localize("TXT_UI_BigBrawl");
		long secondsLeft = brawl.season.GetEndTimestamp() - DBTimeHelper.GetCurrentDBTimestamp();
		badge.m_Text.text = TimeStringConverter.SecToString((int)secondsLeft, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
		badge.GetComponent<Button>().onClick.AddListener(() =>
			VillageManager.Instance.OpenMenu<menu_Pvp>(VillageManager.MenuType.Menu_Pvp, menu => menu.Setup()));
		return badge;
	}

	private static listItem_TrackerBadge Create(string name, string icon)
	{
		listItem_TrackerBadge badge = Instantiate(Resources.Load<listItem_TrackerBadge>(PREFAB_PATH));
		badge.name = name;
		badge.m_Icon.SetSprite(icon, false);
		return badge;
	}

	/// <summary>
	/// An event's phase text holds its countdown: it is set again once a second.
	/// </summary>
	private void Update()
	{
		if (m_Schedulable == null)
		{
			return;
		}
		m_Timer += Time.unscaledDeltaTime;
		if (m_Timer >= 1f)
		{
			m_Timer = 0f;
			m_Text.text = m_Schedulable.schedule.iconText;
		}
	}
}
