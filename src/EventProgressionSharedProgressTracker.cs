/*
 * Shows the guild's shared progress toward the next shared goal and gates it on guild membership.
 * Setup reads the minimum membership time and this user's guild join timestamp, and decides
 * whether rewards can be collected yet. It also toggles the in-guild and not-in-guild objects
 * once. While collecting isn't allowed, Update recomputes that flag whenever the elapsed time
 * changes; until the wait is over, a countdown replaces the progress text and the fill stays grey.
 * The buttons open the event's shared reward tooltip, a tooltip for the next target goal, or the
 * guild menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventProgressionSharedProgressTracker : MonoBehaviour
{
    [SerializeField] private Text m_SharedRewardTitleText = null;
    [SerializeField] private Button m_InfoButton = null;
    [SerializeField] private Slider m_TargetSlider = null;
    [SerializeField] private Text m_GoalProgressText = null;
    [SerializeField] private Text m_ResourceNameText = null;
    [SerializeField] private Text m_ResourceEarnedText = null;
    [SerializeField] private Button m_NextRewardButton = null;
    [SerializeField] private Button m_JoinGuildButton = null;
    [SerializeField] private GameObject[] m_InGuildObjects;
    [SerializeField] private GameObject[] m_NotInGuildObjects;


    private ProgressionEvent m_Event;
    private bool m_CanCollectRewards;
    private int m_MinTimeSinceGuildJoin;
    /// <summary>
    /// Last elapsed-since-join value seen by Update, so the text is rebuilt only when that value
    /// changes rather than every frame.
    /// </summary>
    private long m_LastTimeSinceJoin;
    private long m_JoinedGuildTimestamp;

    private Image m_SliderFillImage;


    private void Awake()
    {
        m_InfoButton.onClick.AddListener(OnInfoButtonClicked);
        m_NextRewardButton.onClick.AddListener(OnNextRewardButtonClicked);
        m_JoinGuildButton.onClick.AddListener(OnJoinGuildButtonClicked);
    }

    private void Update()
    {
        // Once collecting is allowed this check stops, and Update never sets the flag back.
        if (!m_CanCollectRewards)
        {
            long joinedGuildTimestamp = DBTimeHelper.GetCurrentDBTimestamp() - m_JoinedGuildTimestamp;
            if (m_LastTimeSinceJoin != joinedGuildTimestamp)
            {
                m_LastTimeSinceJoin = joinedGuildTimestamp;

                m_CanCollectRewards = GetCanCollectRewards();
                UpdateSliderTextAndColor();
            }
        }
    }


    public void Setup(ProgressionEvent progressionEvent)
    {
        m_Event = progressionEvent;
        // Both values must be read before GetCanCollectRewards, which compares the time since
        // joining with the minimum.
        m_MinTimeSinceGuildJoin = GSProperties.ByIdAsInt("minimum guild seconds for shared progression event goal collect");
        m_JoinedGuildTimestamp = GetGuildJoinedTimestamp();
        m_CanCollectRewards = GetCanCollectRewards();

        m_SharedRewardTitleText.text = LocUtil.Localize(m_Event.sharedRewardTitle);
        m_ResourceNameText.text = LocUtil.Localize(m_Event.resourceName);
        // The fill image is cached before UpdateDisplay, because the colour update writes to it.
        m_SliderFillImage = m_TargetSlider.fillRect.GetComponent<Image>();

        SetupGuildObjects();
        UpdateDisplay();
    }

    public RectTransform GetTooltipButtonTransform()
    {
        return m_NextRewardButton.GetComponent<RectTransform>();
    }

    public void UpdateDisplay()
    {
        SetupGoalProgressText();
        SetupSlider();
    }

    private long GetGuildJoinedTimestamp()
    {
        if (BlitzHelper.currentUser.guild != null && BlitzHelper.currentUser.guild.guildInfo != null && BlitzHelper.currentUser.guild.guildInfo.guildMembers != null)
        {
            ServerObjects.GuildMemberEntry memberEntry = BlitzHelper.currentUser.guild.guildInfo.guildMembers.Find((ServerObjects.GuildMemberEntry member) => 
            {
                return member.userID == BlitzHelper.currentUser.ID;
            });

            if (memberEntry != null)
            {
                // We're in a guild, and found the membership
                return memberEntry.joinedTimestamp;
            }
        }

        // When no membership entry for the current user is found, the largest long is returned as
        // the join time.
        return long.MaxValue;
    }

    private bool GetCanCollectRewards()
    {
        // A guild ID of 0 means no guild. In a guild, rewards open once the current DB timestamp
        // minus the join timestamp reaches the configured minimum.
        bool inGuild = BlitzHelper.currentUser.guildId != 0;
        if (inGuild)
        {
            // We have to wait some time before we can contribute that we joined the guild
            long joinedGuildTimestamp = DBTimeHelper.GetCurrentDBTimestamp() - m_JoinedGuildTimestamp;
            if (joinedGuildTimestamp >= m_MinTimeSinceGuildJoin)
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

    private void SetupGoalProgressText()
    {
        int totalGoals = m_Event.GetNumberOfSharedGoals();
        int uncollectedGoals = m_Event.GetNumberOfUncollectedSharedGoals();
        int completedGoals = m_Event.GetNumberOfCompletedSharedGoals();

        // The displayed index is completed minus uncollected shared goals plus one, capped at the
        // total. For example, 5 goals with 3 completed and 1 uncollected show "3/5", and 5
        // completed and collected show "5/5" rather than "6/5".
        int currentGoalIndex = Mathf.Min(((completedGoals - uncollectedGoals) + 1), totalGoals);

        m_GoalProgressText.text = string.Format("{0}/{1}", currentGoalIndex, totalGoals);
    }

    private void SetupSlider()
    {
        bool inGuild = BlitzHelper.currentUser.guildId != 0;
        int requiredCount = inGuild ? m_Event.GetNextSharedGoalRequiredCount() : 0;
        int progressCount = inGuild ? Mathf.Min(m_Event.sharedProgress, requiredCount) : 0;

        // Outside a guild, or with a required count of 0, the slider is 0. Otherwise it is the
        // capped progress over the requirement, so 150 toward 200 gives 0.75.
        m_TargetSlider.value = requiredCount > 0f ? ((float)progressCount / requiredCount) : 0f;

        UpdateSliderTextAndColor();
    }

    private void UpdateSliderTextAndColor()
    {
        bool inGuild = BlitzHelper.currentUser.guildId != 0;
        if (inGuild && m_CanCollectRewards)
        {
            int requiredCount = inGuild ? m_Event.GetNextSharedGoalRequiredCount() : 0;
            int progressCount = inGuild ? Mathf.Min(m_Event.sharedProgress, requiredCount) : 0;
            m_ResourceEarnedText.text = string.Format("{0}/{1}", progressCount, requiredCount);
            m_SliderFillImage.color = m_Event.SharedProgressBarColor;
        }
        else
        {
            // This branch covers both not being in a guild and the join cooldown. The remaining
            // wait is the minimum minus the time since joining, formatted as days, hours, minutes
            // and seconds.
            long joinedGuildTimestamp = DBTimeHelper.GetCurrentDBTimestamp() - m_JoinedGuildTimestamp;
            long waitTimeS = m_MinTimeSinceGuildJoin - joinedGuildTimestamp;
            string dhms = TimeStringConverter.SecToString((int)waitTimeS, TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);

            string text = LocUtil.Localize("Data_GSProgressionEventGoal_tooltip_DiceXP2018_GuildJoinCooldown", dhms);

            m_ResourceEarnedText.text = text;

            if (m_SliderFillImage != null)
            {
                m_SliderFillImage.color = Color.grey;
            }
        }
    }

    private void SetupGuildObjects()
    {
        bool inGuild = BlitzHelper.currentUser.guildId != 0;

        // Null array entries are skipped. Membership is applied only here, so it reflects the
        // moment Setup ran.
        for (int i = 0; i < m_InGuildObjects.Length; ++i)
        {
            if (m_InGuildObjects[i] != null)
            {
                m_InGuildObjects[i].SetActive(inGuild);
            }
        }

        for (int i = 0; i < m_NotInGuildObjects.Length; ++i)
        {
            if (m_NotInGuildObjects[i] != null)
            {
                m_NotInGuildObjects[i].SetActive(!inGuild);
            }
        }
    }

    private void OnInfoButtonClicked()
    {
        Tooltip.Get().OpenTooltip(m_Event.sharedRewardTooltipID);
    }

    private void OnNextRewardButtonClicked()
    {
        // Does nothing when the event has no target shared goal. Otherwise the parent
        // menu_EventProgression shows that goal's tooltip, anchored to this button.
        GSProgressionEventGoal goalData = m_Event.GetTargetSharedGoal();

        if (goalData != null)
        {
            RectTransform buttonTrans = m_NextRewardButton.transform as RectTransform;
            GetComponentInParent<menu_EventProgression>().ShowRewardTooltip(goalData.id, buttonTrans);
        }
    }

    private void OnJoinGuildButtonClicked()
    {
        int requiredLevel = GSLevelUnlock.ByFeature("guild");
        // At or above the guild unlock level, the event menu closes and the guild screen opens.
        // Below it, a tooltip states the required level.
        if (BlitzHelper.currentUser.GetLevel() >= requiredLevel)
        {
            GetComponentInParent<menu_EventProgression>().CloseMenu();
            VillageManager.Instance.ButtonGuilds();
        }
        else
        {
            GSTooltip tooltipInputs = new GSTooltip();
            tooltipInputs.localizedHeaderText = I2.Loc.ScriptLocalization.Data_GSTooltip_headerText_UnlockGuild;
            tooltipInputs.localizedInfoText = string.Format(I2.Loc.ScriptLocalization.Data_GSTooltip_infoText_UnlockGuild, requiredLevel);

            Tooltip.Get().OpenTooltip(tooltipInputs);
        }
    }
}
