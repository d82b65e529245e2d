/*
 * Shows one personal reward goal as a list entry. Setup stores the event and goal, sets the reward
 * icon and caches the event's progress before UpdateDisplay runs. A click passes the goal ID and
 * this entry's rect to the nearest parent menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_EventProgressionPersonalReward : MonoBehaviour 
{
    [SerializeField] private Button m_Button = null;
    [SerializeField] private SpriteSwapper m_GoalIcon = null;
    [SerializeField] private GameObject m_CollectedState = null;
    [SerializeField] private GameObject m_UncollectedState = null;


    private ProgressionEvent m_EventData = null;
    private ProgressionEventProgress m_Progress = null;
    private GSProgressionEventGoal m_GoalData = null;
    private bool m_GoalIsComplete = false;


    private void Awake()
    {
        // The listener is added once in Awake, so calling Setup again doesn't add duplicate click
        // handlers.
        m_Button.onClick.AddListener(OnButtonClicked);
    }


    public void Setup(ProgressionEvent eventData, GSProgressionEventGoal goalData)
    {
        m_EventData = eventData;
        m_GoalData = goalData;
        m_GoalIcon.SetSprite(m_GoalData.rewardIcon);
        // Progress is fetched only here. UpdateDisplay reuses this cached object, so it reflects
        // newer progress only if that same object changes.
        m_Progress = m_EventData.GetProgress();
        UpdateDisplay();
    }


    public void UpdateDisplay()
    {
        m_GoalIsComplete = m_Progress.PersonalProgress >= m_GoalData.requiredCount;
        // Exactly one of the two states is active: collected needs the goal to be both complete
        // and collected, and uncollected covers every other case.
        m_CollectedState.SetActive(m_GoalIsComplete && m_Progress.IsGoalCollected(m_GoalData.id));
        m_UncollectedState.SetActive(!m_GoalIsComplete || !m_Progress.IsGoalCollected(m_GoalData.id));
    }


    public string GetGoalID()
    {
        return m_GoalData.id;
    }


    void OnButtonClicked()
    {
        RectTransform rt = transform as RectTransform;

        // First drop down assuming the menu being parented is the menu_EventProgression class
        menu_EventProgression parentMenu = GetComponentInParent<menu_EventProgression>();
        if (parentMenu != null)
        {
            parentMenu.ShowRewardTooltip(m_GoalData.id, rt);
        }
        else
        {
            // Not there?  Try the menu_EventRaid wrapper.
            menu_EventRaid raid_menu = GetComponentInParent<menu_EventRaid>();
            if (raid_menu != null)
            {
                raid_menu.ShowBattleProgressTooltip(m_GoalData.id, rt);
            }
            else
            {
                Debug.LogError("[listItem_EventProgression] Unable to find menu_EventProgression in parent.");
            }
        }
    }
}
