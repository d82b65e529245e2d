/*
 * Runs a tabbed menu of daily goals, achievements and daily rewards, with one tab shown at a time.
 * Awake requests the daily reward from the server and wires the tab and close buttons. Setup fills
 * goals and achievements from QuestManager and does nothing during the intro tutorial, while
 * SetupForTutorial locks every tab and close button and shows only the tutorial quest. Each
 * Activate method sets the header, shows its own view, moves the tab buttons between the active
 * and inactive parents, tints the chosen tab white and the others grey, and for goals and
 * achievements marks that category seen.
 */
using System;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using DB;

public class menu_DailyGoalsAndAchievements : GameMenu, IGameMenu
{
    [Space]
    [SerializeField]
    private Text m_HeaderText;

    [Space]
    [SerializeField]
    private submenu_DailyGoals m_DailyGoalsMenu;
    [SerializeField]
    private submenu_Achievements m_AchievementsMenu;
    [SerializeField]
    private menu_DailyRewards m_DailyRewardsMenu;

    [Space]
    [SerializeField]
    private Button m_DailyGoalsTabButton;
    [SerializeField]
    private Button m_AchievementsTabButton;
    [SerializeField]
    private Button m_DailyRewardsTabButton;
    [SerializeField]
    private RectTransform m_ActiveTabParent;
    [SerializeField]
    private RectTransform m_InactiveTabParent;

    [Space]
    [SerializeField]
    private Button[] m_CloseButtons;

    /// <summary>
    /// Cached in Awake through GetComponentInChildren, which can return an Image on the button
    /// itself, and then tinted to show the active tab.
    /// </summary>
    private Image m_DailyGoalsTabImage;
    private Image m_AchievementsTabImage;
    private Image m_DailyRewardsTabImage;

    private void Awake()
    {
        // Sent when the menu wakes; the rewards tab later reads
        // menu_DailyRewards.GetDailyRewardsResponse().
        ServerManager.Instance.SendMSG_getDailyReward(false);
        m_DailyGoalsTabButton.onClick.AddListener(OnDailyGoalsTabButtonClicked);
        m_AchievementsTabButton.onClick.AddListener(OnAchievementsTabButtonClicked);

        m_DailyGoalsTabImage = m_DailyGoalsTabButton.GetComponentInChildren<Image>();
        m_AchievementsTabImage = m_AchievementsTabButton.GetComponentInChildren<Image>();

        m_DailyRewardsTabButton.onClick.AddListener(OnDailyRewardTabButtonClicked);
        m_DailyRewardsTabImage = m_DailyRewardsTabButton.GetComponentInChildren<Image>();

        foreach (var closeButton in m_CloseButtons)
        {
            // Null entries in the serialized array are skipped here and in SetupForTutorial.
            if (closeButton != null)
            {
                closeButton.onClick.AddListener(OnCloseButtonClicked);
            }
        }
    }

    public override void OnMenuClose()
    {
        base.OnMenuClose();
        // Passes null rather than a category, unlike the goal and achievement tabs.
        QuestManager.Instance.MarkQuestsSeen(null);
    }

    public void Setup()
    {
        // Tutorial flows call SetupForTutorial instead.
        if (IntroTutorialManager.isTutorial) return;

        var visibleQuests = QuestManager.Instance.GetVisibleQuests().ToArray();
        var visibleAchievements = QuestManager.Instance.GetVisibleAchievements().ToArray();

        m_DailyGoalsMenu.Setup(visibleQuests);
        m_AchievementsMenu.Setup(visibleAchievements);

        // Setup and SetupForTutorial both open on the daily goals tab.
        ActivateDailyGoalsTab();
    }

    public void SetupForTutorial()
    {
        // In the tutorial the player can neither switch tabs nor close the menu.
        m_DailyGoalsTabButton.interactable = false;
        m_AchievementsTabButton.interactable = false;
        m_DailyRewardsTabButton.interactable = false;

        foreach (var closeButton in m_CloseButtons)
        {
            if (closeButton != null)
            {
                closeButton.interactable = false;
            }
        }

        ActivateDailyGoalsTab();

        int tutorialQuestID = GSProperties.ByIdAsInt("tutorial goal id");

        // If the tutorial quest is not among the active quests, an empty array is passed.
        var tutorialQuest = BlitzHelper.currentUser.activeQuests
            .Where(match => match.questID == tutorialQuestID).ToArray();

        m_DailyGoalsMenu.Setup(tutorialQuest);
    }

    private void ActivateDailyGoalsTab()
    {
        m_HeaderText.text = LocUtil.Localize("TXT_UI_DailyGoals_Title");

        m_DailyGoalsMenu.Activate();
        m_AchievementsMenu.Deactivate();

        // SetParent appends each button as the last child, so the call order sets their order
        // under the inactive parent.
        m_DailyGoalsTabButton.transform.SetParent(m_ActiveTabParent);
        m_DailyRewardsTabButton.transform.SetParent(m_InactiveTabParent);
        m_AchievementsTabButton.transform.SetParent(m_InactiveTabParent);

        m_DailyGoalsTabImage.color = Color.white;
        m_DailyRewardsTabImage.color = Color.grey;
        m_AchievementsTabImage.color = Color.grey;

        // Only the daily goal category is marked seen.
        QuestManager.Instance.MarkQuestsSeen(AlertManager.AlertCategory.DailyGoal);

        // Both reward views are hidden, because the rewards tab may have shown them.
        VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(false);
        m_DailyRewardsMenu.gameObject.SetActive(false);
    }

    private void ActivateAchievementsTab()
    {
        m_HeaderText.text = LocUtil.Localize("TXT_UI_Achievements_Title");

        m_DailyGoalsMenu.Deactivate();
        m_AchievementsMenu.Activate();

        m_DailyGoalsTabButton.transform.SetParent(m_InactiveTabParent);
        m_DailyRewardsTabButton.transform.SetParent(m_InactiveTabParent);
        m_AchievementsTabButton.transform.SetParent(m_ActiveTabParent);

        m_DailyGoalsTabImage.color = Color.grey;
        m_DailyRewardsTabImage.color = Color.grey;
        m_AchievementsTabImage.color = Color.white;

        QuestManager.Instance.MarkQuestsSeen(AlertManager.AlertCategory.Achievement);

        VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(false);
        m_DailyRewardsMenu.gameObject.SetActive(false);
    }

    private void ActivateDailyRewardsTab()
    {
        // Activated before Setup so the menu is live when filled; this tab marks no quests seen.
        m_DailyRewardsMenu.gameObject.SetActive(true);
        m_HeaderText.text = LocUtil.Localize("Data_GSTooltip_headerText_DailyRewards", Localize.TermModification.ToUpper);

        m_DailyGoalsMenu.Deactivate();
        m_AchievementsMenu.Deactivate();

        // Refilled from the stored response on every open, then checked for a collected reward.
        m_DailyRewardsMenu.Setup(menu_DailyRewards.GetDailyRewardsResponse());
        m_DailyRewardsMenu.CheckIfCollected();

        m_DailyGoalsTabButton.transform.SetParent(m_InactiveTabParent);
        m_DailyRewardsTabButton.transform.SetParent(m_ActiveTabParent);
        m_AchievementsTabButton.transform.SetParent(m_InactiveTabParent);

        m_DailyGoalsTabImage.color = Color.grey;
        m_DailyRewardsTabImage.color = Color.white;
        m_AchievementsTabImage.color = Color.grey;
    }

    private void OnDailyGoalsTabButtonClicked()
    {
        ActivateDailyGoalsTab();
    }

    private void OnAchievementsTabButtonClicked()
    {
        ActivateAchievementsTab();
    }

    private void OnDailyRewardTabButtonClicked()
    {
        ActivateDailyRewardsTab();
    }

    private void OnCloseButtonClicked()
    {
        CloseMenu();
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }

    protected override void OnDisable()
    {
        // The hero window is hidden whenever this menu is disabled, whichever tab was open.
        VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(false);
    }
}
