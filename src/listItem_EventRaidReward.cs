/*
 * Renders one reward icon on the shared progress bar and toggles its collected and uncollected
 * visuals from the event's current progress. A click asks the nearest parent menu to show that
 * goal's tooltip. Setup sets the icon and calls UpdateDisplay, and progress is re-read from the
 * event on every UpdateDisplay.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_EventRaidReward : MonoBehaviour
{
    [SerializeField] private Button m_Button;
	[SerializeField] private SpriteSwapper m_GoalIcon;
    [SerializeField] private GameObject m_CollectedState;
    [SerializeField] private GameObject m_UncollectedState;

    private ProgressionEvent m_EventData;
    private ProgressionEventProgress m_Progress;
    private GSProgressionEventGoal m_GoalData;
    private bool m_GoalIsComplete;

    private void Awake()
    {
        m_Button.onClick.AddListener(OnButtonClicked);
    }

    public void Setup(ProgressionEvent eventData, GSProgressionEventGoal goalData)
	{
		m_EventData = eventData;
		m_GoalData = goalData;
		m_GoalIcon.SetSprite(m_GoalData.rewardIcon);
        m_Progress = m_EventData.GetProgress();
        UpdateDisplay();
	}

    public void UpdateDisplay()
    {
        m_Progress = m_EventData.GetProgress();
        // Null progress counts as not complete, which shows only the uncollected state.
        m_GoalIsComplete = m_Progress != null ? m_Progress.SharedProgress >= m_GoalData.requiredCount : false;
        m_CollectedState.SetActive(m_GoalIsComplete && m_Progress != null && m_Progress.IsGoalCollected(m_GoalData.id));
        // Reached and collected shows only the collected state, while reached but unclaimed and
        // not yet reached both show only the uncollected state.
        m_UncollectedState.SetActive(!m_GoalIsComplete || (m_Progress != null && !m_Progress.IsGoalCollected(m_GoalData.id)));
    }

    public string GetGoalID()
    {
        return m_GoalData.id;
    }

    private void OnButtonClicked()
    {
        RectTransform buttonRect = transform as RectTransform;
        // menu_EventProgression is tried first, then menu_EventRaid; if neither is a parent, only
        // an error is logged.
        menu_EventProgression progressionParent = GetComponentInParent<menu_EventProgression>();
        if (progressionParent != null)
        {
            progressionParent.ShowRewardTooltip(m_GoalData.id, buttonRect);
        }
        else
        {
            menu_EventRaid raidParent = GetComponentInParent<menu_EventRaid>();
            if (raidParent != null)
            {
                raidParent.ShowBattleProgressTooltip(m_GoalData.id, buttonRect);
            }
            else
            {
                Debug.LogError("[listItem_EventProgression] Unable to find menu_EventProgression in parent.");
            }
        }
    }
}
