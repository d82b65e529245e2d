using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// Base class for all "events" in the Village
/// </summary>
public class EventMenu<T> : GameMenu, IGameMenu where T : class, ISchedulable {
    /* ************************ */
    /*     DATA CHANGED VALUES   /*
	/* ************************ */
    [Header("Data Changed values")]
    [SerializeField]
    private Text m_Header;
    [SerializeField]
    private RectTransform m_BackgroundLocator;

    [SerializeField]
    private SpriteSwapper m_ActionButtonImage;

    /* ********************************** */
    /*     DATA AND PHASE SENSITIVE VARS   /*
	/* ********************************** */
    [Header("Data/Phase Affected Values")]
    public Text m_Desc;

    [SerializeField]
    protected TooltipButton m_InfoButton;

    /* ************************ */
    /*     CHARACTER RULES      /*
	/* ************************ */
    [Header("Character Rules")]
    [SerializeField]
    private Text m_CharacterRulesTitle;
    [SerializeField, FormerlySerializedAs("m_BonusCharacterContainer")]
    private GameObject m_CharacterRulesContainer;
    [SerializeField]
    private Transform m_CharacterRulesParent;
    [SerializeField, FormerlySerializedAs("m_BonusCharacterScrollRect")]
    private ScrollRect m_CharacterRulesScrollRect;
    [SerializeField, FormerlySerializedAs("m_PreSpawnedBonusCharacters")]
    private BonusCharacterButton[] m_PreSpawnedCharacterRules;

	/* ************************ */
    /*     PHASE SENSITIVE VARS /*
	/* ************************ */
    [Header("Phase Affected Values")]
    [SerializeField]
    protected Button m_ActionButton;
    [SerializeField]
    protected Button m_LeaderboardButton;
    [SerializeField, FormerlySerializedAs("m_TotalTimer")]
    private Text m_TimerText;
    [SerializeField]
    private TooltipButton m_TimerTooltip;

    [SerializeField]
    private GameObject[] m_ActiveInPre;
    [SerializeField]
    private GameObject[] m_ActiveInPost;
    [SerializeField]
    private GameObject[] m_ActiveInMain;

    /* ************************ */
    /*           PREFABS        /*
	/* ************************ */
    [Header("Prefabs")]
    [SerializeField, FormerlySerializedAs("m_BonusCharacterPrefab")]
    private GameObject m_EventRulesPrefab;
    
    /* ****************** */
    /*     VARIABLES      /*
	/* ****************** */
    protected Dictionary<GSSchedule.EventType,List<ISchedulable>> m_LinkedEvents = new Dictionary<GSSchedule.EventType,List<ISchedulable>>();

    protected ServerObjects.ServerObj_Response m_PendingRewardResponse;

    protected bool m_CollectingRewards;

    protected ServerObjects.LeaderboardRanking m_PersonalRanking;
    protected ServerObjects.LeaderboardRanking m_GuildRanking;

    protected T m_Event;
    protected ScheduleState m_LastState;

    private List<BonusCharacterButton> m_BonusCharacterList = new List<BonusCharacterButton>();

    private List<GSEventPointRules> m_EventPointRulesData = new List<GSEventPointRules>();

    private List<GSEventPointRules> m_BrawlTierRulesData = new List<GSEventPointRules>();

    // Stores the event links we can find, if any
    private IEventLink[] m_EventLinks;

    protected bool PlayingStory { get; private set; }

    private Tweening.ScaleTween m_InfoButtonTween = null;
    private const string INFO_BUTTON_PREFS_KEY = "Progression_Event_Info_Seen_";

    // Timestamps the last time we updated the time text, in whole seconds
    private int m_LastSecsRemaining = int.MaxValue;

    /// <summary>
    /// Setup and back end and graphical elements of the popup - works for all popups
    /// </summary>
    public void Setup(T schedulable) {
        if (schedulable == null) {
            Debug.LogError("the Schedulable is null");
            return;
        }

        // Save Data for UpdatePopup
        this.m_Event = schedulable;

        // This is made so that the graphics readjust on panel initialization. The State may change on init w/o updating Popup
        m_LastState = schedulable.schedule.state;

        List<ISchedulable> linkedEvents = GSSchedule.ByLinkID(m_Event.schedule.linkingId);

        // Each linked event is grouped by its event type, so one type can map to several
        // schedulables; entries are never cleared, so calling Setup twice on the same menu adds
        // the events again.
        for(int i = 0; i < linkedEvents.Count; ++i) {
            ISchedulable e = linkedEvents[i];
            if(!m_LinkedEvents.ContainsKey(e.schedule.event_type)) {
                m_LinkedEvents.Add(e.schedule.event_type,new List<ISchedulable>());
            }
            m_LinkedEvents[e.schedule.event_type].Add(e);
        }

        // Mark the event as seen so that the potential notification dot is cleared
        m_Event.MarkSeen();

        // Details for the story background
        if(m_BackgroundLocator != null && !Core.Str.IsEmpty(m_Event.MainBackgroundImage)) {
            GameObject background = DMBundleUtil.LoadAsset<GameObject>(m_Event.MainBackgroundImage);
            if(background != null) {
                GameObject storyBG = (GameObject)GameObject.Instantiate(background);
                storyBG.transform.SetParent(m_BackgroundLocator,false);
            } else {
                Debug.LogError(Core.Str.Build(name," EventMenu.Setup() Cannot find background ",m_Event.MainBackgroundImage));
            }
        }

        // Go through all children to see if they have event links, setup their Event if so
        m_EventLinks = GetComponentsInChildren<IEventLink>(true);

        // Setup an eventual action button image if need be
        if(m_ActionButtonImage != null) {
            if(Core.Str.IsEmpty(m_Event.ActionButtonImage)) {
                m_ActionButtonImage.gameObject.SetActive(false);
            } else {
                m_ActionButtonImage.SetSprite(m_Event.ActionButtonImage,false);
                m_ActionButtonImage.gameObject.SetActive(true);
            }
        }

        // Also set the graw graphical aspects, if any
        if(m_Header != null && !Core.Str.IsEmpty(m_Event.Title)) {
            LocUtil.LocalizeAndAssignText(m_Header,Localize.TermModification.ToUpper,m_Event.Title);
        }

        if(m_Desc != null && !Core.Str.IsEmpty(m_Event.Desc)) {
            if(m_Event.schedule.UserMeetsLevelRequirements()) {
                LocUtil.LocalizeAndAssignText(m_Desc,m_Event.Desc + m_Event.schedule.DescSuffix);
            } else {
                LocUtil.LocalizeAndAssignText(m_Desc,m_Event.Desc + GSSchedule.LowLevelSuffix);
            }
        }

        // Sneaks in the infobutton. TMP, probably
        if(m_InfoButton != null) {
            if(Core.Str.IsEmpty(m_Event.InfoTooltipID)) {
                m_InfoButton.gameObject.SetActive(false);
            } else {
                m_InfoButton.OnClick.AddListener(OnInfoButtonClicked);
                if(!string.IsNullOrEmpty(m_Event.InfoTooltipID)) {
                    m_InfoButton.SetTooltip(m_Event.InfoTooltipID);
                }

                m_InfoButtonTween = m_InfoButton.GetComponent<Tweening.ScaleTween>();
                if(m_InfoButtonTween != null) {
                    if(BlitzPlayerPrefs.GetInt(GetInfoButtonPrefsKey(), 0) == 1) {
                        m_InfoButtonTween.Stop();
                    } else {
                        m_InfoButtonTween.PlayForward();
                    }
                }
            }
        }

		GSEventPointRules.RuleType[] list = new GSEventPointRules.RuleType[] {
            GSEventPointRules.RuleType.HeroSurvives,
            GSEventPointRules.RuleType.HasHero,
            GSEventPointRules.RuleType.HasAffinity,
            GSEventPointRules.RuleType.HasRarity,
            GSEventPointRules.RuleType.HasRace,
            GSEventPointRules.RuleType.BrawlTier,
            GSEventPointRules.RuleType.TrophyCountExponential,
		};

		IEnumerable<GSEventPointRules> eventRules = GSEventPointRules.GetEventRulesByType(m_Event.schedule.scheduleItemID, list);
        m_EventPointRulesData = new List<GSEventPointRules>(eventRules);
        m_BrawlTierRulesData = m_EventPointRulesData.FindAll((match) => { return match.Rule == GSEventPointRules.RuleType.BrawlTier; });

        // move last brawl tier rule to the end
        {
            // Only the first BrawlTier rule is kept in the display list and moved to the end; all
            // BrawlTier rules stay in m_BrawlTierRulesData and are shown together by that single
            // last button.
            var brawlRule = m_EventPointRulesData.Find((match) => { return match.Rule == GSEventPointRules.RuleType.BrawlTier; });
            m_EventPointRulesData.RemoveAll((match) => { return match.Rule == GSEventPointRules.RuleType.BrawlTier; });
            if (brawlRule != null) {
                m_EventPointRulesData.Add(brawlRule);
            }
        }

        // Object pool the list for use later in setup
        m_BonusCharacterList = new List<BonusCharacterButton>(m_PreSpawnedCharacterRules);

        // Set menu as Active so coroutines can start.
        gameObject.SetActive(true);

        // Call function to setup check for bonus and start tweening
        FinishSetup();

        // Runs after the timer, phase state and bonus list are set up, so subclasses see the
        // current phase already applied.
        OnSetUp();

        // Send generic setup to link objects of events after setup is done such that extending classes
        // are able to convert the ISchedulable to their respective type
        // Loop through links list to setup all non-primary event links (ex. leaderboard reward tickets, team reward tix)
        for(int i = 0; i< linkedEvents.Count; ++i) {
            ISchedulable e = linkedEvents[i];

            for(int j = 0; j< m_EventLinks.Length; ++j) {
                if(m_EventLinks[j].eventType == e.GetType()) {
                    m_EventLinks[j].SetupLinkObject(e);
                }
            }
        }
    }

    protected virtual void OnSetUp() {
        
    }

    // Called by Setup to avoid repeated code elsewhere
    private void FinishSetup() {
        // Update pre/post values and sets active state for popup sections
        UpdateTimer();
        ChangePopupStateForPhase(m_Event.schedule.state);

        SetupBonusCharacterList();
        
        // Look for an eventual story
        int storyId = m_Event.schedule.StoryId;

        // If the event seems to have a story (storyID >= 0)
        // and it is not already complete, we play the story
        if(storyId != -1) {

            DB.StoryDB.BattleStory story = DB.StoryDB.ByID(storyId);

            if(story != null && !BlitzHelper.currentUser.HasKey(story.hideKey)) {
                VillageManager.Instance.SetTopVisible(false,true,true,true,true,true,true,false,false,false,ReadoutEvent.ReadoutCategory.defaulted);

                // PlayingStory stays true until the story popup's completion callback fires.
                PlayingStory = true;
                StartCoroutine(PlayStory(story));
            }
        }
    }

    private void SetupBonusCharacterList() {
        // Get the character bonuses text and setup the bonus list display
        if(m_EventPointRulesData.Count > 0) {
            if(m_CharacterRulesTitle != null && !string.IsNullOrEmpty(m_Event.RulesTitleText)) {
                m_CharacterRulesTitle.text = LocUtil.Localize(m_Event.RulesTitleText);
            }

            // Setup CharacterBonus buttons. We use the number of Events here as we don't know how many we're supposed to have
            CreateBonusCharacterItems();

            // Get text for the bonus character info button
            string bonusTooltipHeader = string.Empty;
            if(!string.IsNullOrEmpty(m_Event.RulesTooltipHeaderText)) {
                bonusTooltipHeader = LocUtil.Localize(m_Event.RulesTooltipHeaderText);
            } else {
                bonusTooltipHeader = LocUtil.Localize("Data_GSTooltip_headerText_CharacterBonuses");
            }

            string bonusText = GetCharacterBonusText();
            // Buttons past the rule count are hidden rather than destroyed, so the pool can be
            // larger than the rule list.
            for(int i = 0; i < m_BonusCharacterList.Count; i++) {
                // Check if we're active within our Events list
                if(m_EventPointRulesData != null && i < m_EventPointRulesData.Count) {
                    m_BonusCharacterList[i].gameObject.SetActive(true);

                    // A BrawlTier entry shows every BrawlTier rule at once instead of a single
                    // rule.
                    if (m_EventPointRulesData[i].Rule != GSEventPointRules.RuleType.BrawlTier) {
                        m_BonusCharacterList[i].Setup(m_EventPointRulesData[i],bonusTooltipHeader,bonusText);
                    } else {
                        m_BonusCharacterList[i].SetupAsBrawlTier(m_BrawlTierRulesData);
                    }
                    
                }
                // Else turn off Character Bonus Buttons as needed
                else {
                    m_BonusCharacterList[i].gameObject.SetActive(false);
                }
            }
        }
        // Disable the scroll rect if there are no bonuses this event
        if(m_CharacterRulesScrollRect != null) {
            // Scrolling only turns on past five buttons, counting hidden pooled ones too.
            m_CharacterRulesScrollRect.enabled = m_BonusCharacterList.Count > 5;
            // With no rules the whole scroll area is hidden, even though pooled buttons were left
            // untouched.
            m_CharacterRulesScrollRect.gameObject.SetActive(m_EventPointRulesData.Count > 0);
        }
    }

    // Creates an amount of Bonus Character buttons for the amount of Events we have that are Character Bonuses
    private void CreateBonusCharacterItems() {
        // Never removes buttons; a rule count at or below the pool size creates nothing.
        if(m_BonusCharacterList.Count < m_EventPointRulesData.Count) {
            // Create enough prefab instances for each Character Bonus we need
            int bonusesNeeded = m_EventPointRulesData.Count - m_BonusCharacterList.Count;
            for(int i = 0; i < bonusesNeeded; i++) {
                GameObject newBonusChar = GameObject.Instantiate(m_EventRulesPrefab);
                newBonusChar.transform.SetParent(m_CharacterRulesParent,false);
                BonusCharacterButton bct = newBonusChar.GetComponent<BonusCharacterButton>();
                m_BonusCharacterList.Add(bct);
            }
        }
    }

    private IEnumerator PlayStory(DB.StoryDB.BattleStory story) {
        bool storyComplete = false;
        PopupManager.Instance().NewStoryPopup(story,() => {
            storyComplete = true;
        },true);

        // Polls once per frame until the popup reports completion; if the callback never fires,
        // PlayingStory stays true.
        while(!storyComplete) {
            yield return null;
        }

        PlayingStory = false;
    }

    /// <summary>
    /// Updates timer and checks for ScheduleState / phase changes
    /// </summary>
    protected override void Update() {
        base.Update();

        // Loop through event links and update them if they implement stuff
        if(m_EventLinks != null) {
            for(int i = 0; i < m_EventLinks.Length; i++) {
                m_EventLinks[i].UpdateLinkObject();
            }
        }

        // Update popup states based on time effects
        if(m_Event != null && (m_Event.schedule != null)) {
            // Phase changes come from the schedule's own clock; comparing with m_LastState makes
            // the phase setup run once per transition instead of every frame.
            if(m_Event.schedule.state != m_LastState) {
                ChangePopupStateForPhase(m_Event.schedule.state);
            }
        }

        UpdateTimer();

        OnUpdate();
    }

    protected virtual void OnUpdate() {
        
    }

    // NOTE: All Event popups use the client time remaining, server updates never get sent for this
    private void UpdateTimer() {
        if(m_Event.schedule.state == ScheduleState.PostPhase) {
            m_TimerText.text = LocUtil.Localize("Data_GSSchedule_hudAfter_Complete");

        } else {
            // Main phase counts down to the end and any other non-post state to the start.
            // Flooring turns 59.9 s into 59, and the text is only rebuilt when the whole second
            // changes.
            int secsRemain = Mathf.FloorToInt((float)(m_Event.schedule.state == ScheduleState.MainPhase ? m_Event.schedule.timeRemaining.TotalSeconds : m_Event.schedule.timeTillStart.TotalSeconds));
            if(secsRemain != m_LastSecsRemaining) {
                m_LastSecsRemaining = secsRemain;
				m_TimerText.text = TimeStringConverter.SecToString(secsRemain,TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			}
		}
    }

    // This is where all the magic happens. Based on state, we activate and deactivate gameObjects w/ script or the inspector
    private void ChangePopupStateForPhase(ScheduleState state) {
        // Currently the prePhase content is heavily cut, besides header, story, bonuses if any and a message telling how long until event starts
        // Turn off all objects (lists are set in inspector)
        for(int i = 0, count = Mathf.Max(new int[] { m_ActiveInPre.Length,m_ActiveInMain.Length, m_ActiveInPost.Length }); i < count; i++) {
            if(m_ActiveInPost.Length > i) {
                m_ActiveInPost[i].SetActive(false);
            }
            if(m_ActiveInMain.Length > i) {
                m_ActiveInMain[i].SetActive(false);
            }
            if(m_ActiveInPre.Length > i) {
                m_ActiveInPre[i].SetActive(false);
            }
        }

        // Turn desired objects on
        for(int i = 0; i < m_ActiveInPre.Length; i++) {
            // Pre objects are set outright. Main and post objects are only switched when inactive,
            // which after the reset above is all of them, unless an object appears in more than
            // one list and was already turned on.
            m_ActiveInPre[i].SetActive(state == ScheduleState.PrePhase);
        }
        for(int i = 0; i < m_ActiveInMain.Length; i++) {
            if(!m_ActiveInMain[i].activeSelf) {
                m_ActiveInMain[i].SetActive(state == ScheduleState.MainPhase);
            }
        }
        for(int i = 0; i < m_ActiveInPost.Length; i++) {
            if(!m_ActiveInPost[i].activeSelf) {
                m_ActiveInPost[i].SetActive(state == ScheduleState.PostPhase);
            }
        }

        // Do a button setup per phase (this is life changing)
        if(m_ActionButton != null) {
            // When the phase changes in the middle of the event - this is useful for simulated scenarios
            DesaturateActionButtonForState(state);
        }

        // If event has a leaderboard, setup with states
        if(m_LeaderboardButton != null) {
            // The leaderboard button only exists when a LeaderboardEvent shares this event's
            // linking id.
            m_LeaderboardButton.gameObject.SetActive(m_LinkedEvents.ContainsKey(GSSchedule.EventType.LeaderboardEvent));

            DesaturateGraphicForState(m_LeaderboardButton.image,state);
        }

        // Same text as in Setup, refreshed here because the level requirement result can change
        // between phases.
        if(m_Desc != null && !Core.Str.IsEmpty(m_Event.Desc)) {
            if(m_Event.schedule.UserMeetsLevelRequirements()) {
                m_Desc.text = LocUtil.Localize(m_Event.Desc + m_Event.schedule.DescSuffix);
            } else {
                m_Desc.text = LocUtil.Localize(m_Event.Desc + GSSchedule.LowLevelSuffix);
            }
        }

        switch(state) {
            case ScheduleState.PrePhase: {
                SetupPrePhase();
                break;
            }
            case ScheduleState.MainPhase: {
                SetupMainPhase();
                break;
            }
            case ScheduleState.PostPhase: {
                SetupPostPhase();
                break;
            }
            // Any state other than pre, main or post gets the main phase setup.
            default: {
                SetupMainPhase();
                break;
            }
        }

        OnPhaseChanged(state);
        // Updated after the subclass hook so OnPhaseChanged can still read the previous state from
        // m_LastState.
        m_LastState = state;
    }

    protected virtual void OnPhaseChanged(ScheduleState state) {
        
    }

    protected void DesaturateGraphicForState(Graphic graphic, ScheduleState state) {
        if(graphic != null) {
            var desaturator = graphic.GetComponent<UIDesaturater>();
            if(desaturator != null) {
                // Only the main phase shows full colour; a graphic without a UIDesaturater gets a
                // grey tint instead.
                desaturator.SetGreyscaled(state != ScheduleState.MainPhase);
            } else {
                graphic.color = state == ScheduleState.MainPhase ? Color.white : ColorConstants.buttonGrey;
            }
        }
    }

    protected void DesaturateActionButtonForState(ScheduleState state) {
        if(m_Event.schedule.UserMeetsLevelRequirements()) {
            DesaturateGraphicForState(m_ActionButton.image,state);
        } else {
            // Future is passed only because it is not MainPhase, which greys the button out for
            // players below the level requirement.
            DesaturateGraphicForState(m_ActionButton.image,ScheduleState.Future);
        }
    }

    private string GetCharacterBonusText()
    {
        System.Text.StringBuilder infoTextBuilder = new System.Text.StringBuilder();
        for (int i = 0; i < m_EventPointRulesData.Count; i++)
        {
			string valueText = m_EventPointRulesData[i].GetBonusText();
            if(!string.IsNullOrEmpty(valueText)) {
                // A newline only goes in front of entries after index 0, so if the first rule has
                // empty text the next one still starts with a newline.
                if (i > 0) {
                    infoTextBuilder.Append('\n');
                }

                infoTextBuilder.Append(valueText);
            }
        }

        string eventInfoText = string.Empty;
        if (!string.IsNullOrEmpty(m_Event.RulesTooltipInfoText))
        {
            eventInfoText = m_Event.RulesTooltipInfoText;
        }
        else
        {
            eventInfoText = "Data_GSTooltip_infoText_CharacterBonuses";
        }

        // The joined bonus lines fill the single format argument of the localized info text.
        return LocUtil.Localize(eventInfoText,new object[] { infoTextBuilder.ToString() });
    }

    private string GetInfoButtonPrefsKey() {
        // The key is per schedule item, so dismissing the info pulse for one event doesn't stop it
        // for another.
        return Core.Str.Build(INFO_BUTTON_PREFS_KEY,m_Event != null ? m_Event.schedule.scheduleItemID : Core.Str.EMPTY);
    }

    private void OnInfoButtonClicked() {
        BlitzPlayerPrefs.SetInt(GetInfoButtonPrefsKey(),1);
        if(m_InfoButtonTween != null) {
            m_InfoButtonTween.Stop();
        }
    }

    protected virtual void SetupPrePhase() {
        if(m_ActionButton != null) {
            // Listeners are cleared first because phase setup can run again on every phase change
            // and would otherwise stack click handlers.
            m_ActionButton.onClick.RemoveAllListeners();
            m_ActionButton.onClick.AddListener(() => {
                Tooltip.Get().OpenTooltip("EventNotStarted");
            });
        }

        // Also setup the leaderboard check
        if(m_LeaderboardButton != null) {
            m_LeaderboardButton.onClick.RemoveAllListeners();
            m_LeaderboardButton.onClick.AddListener(() => {
                Tooltip.Get().OpenTooltip("EventNotStartedLB");
            });
        }

        if(m_CharacterRulesContainer != null) {
            m_CharacterRulesContainer.SetActive(m_EventPointRulesData != null && m_EventPointRulesData.Count > 0);
        }

        if(m_TimerTooltip != null) {
            m_TimerTooltip.SetTooltip("UntilEventStarts");
        }
    }

    protected virtual void SetupMainPhase() {
        if(m_CharacterRulesContainer != null) {
            m_CharacterRulesContainer.SetActive(m_EventPointRulesData != null && m_EventPointRulesData.Count > 0);
        }

        if(m_ActionButton != null) {
            // The action click is only swapped for the level-too-low tooltip here, during the main
            // phase.
            if(BlitzHelper.currentUser.GetLevel() < m_Event.schedule.minPlayerLevel) {
                DesaturateActionButtonForState(ScheduleState.MainPhase);
                m_ActionButton.onClick.RemoveAllListeners();
                m_ActionButton.onClick.AddListener(OnActionButtonClickedLevelTooLow);
            } else {
                m_ActionButton.onClick.RemoveAllListeners();
                m_ActionButton.onClick.AddListener(OnActionButtonClicked);
            }
        }

        if(m_TimerTooltip != null) {
            m_TimerTooltip.SetTooltip("UntilEventChallengeEnds");
        }
    }

    protected virtual void SetupPostPhase() {
        // Disable Action button (cannot be pressed)
        if(m_ActionButton != null) {
            m_ActionButton.onClick.RemoveAllListeners();
            m_ActionButton.onClick.AddListener(() => { Tooltip.Get().OpenTooltip("EventOver"); });
        }

        if(m_CharacterRulesContainer != null) {
            m_CharacterRulesContainer.SetActive(false);
        }

        if(m_TimerTooltip != null) {
            m_TimerTooltip.SetTooltip("EventOver");
        }

        // Desaturate button based on Post state
        if(m_ActionButton != null) {
            DesaturateActionButtonForState(ScheduleState.PostPhase);
        }
    }

    public virtual void ChangeTopConfig() {
        if(VillageManager.Instance != null) {
            VillageManager.Instance.SetTopVisible(true,false,true,false,false,true,true,true,false,true,ReadoutEvent.ReadoutCategory.defaulted);
        }
    }

    protected U GetLinkedEvent<U>(GSSchedule.EventType eventType) where U : ISchedulable {
        List<ISchedulable> list = null;

        if(m_LinkedEvents.TryGetValue(eventType,out list)) {
            // Only the first linked event of that type is returned; the direct cast throws if it
            // isn't of type U.
            return list.Count > 0 ? (U)list[0] : default(U);
        } else {
            return default(U);
        }
    }

    protected virtual void OnActionButtonClicked() {
        
    }

    private void OnActionButtonClickedLevelTooLow() {
        int lvl = m_Event.schedule.minPlayerLevel;
        GSTooltip tip = new GSTooltip();
        tip.localizedHeaderText = LocUtil.Localize("TXT_UI_EventLevelTooLowTitle");
        tip.localizedInfoText = LocUtil.Localize("TXT_UI_EventLevelTooLowDesc",lvl);
        Tooltip.Get().OpenTooltip(tip);
    }

	public void CheckForLeaderboardRewards() {
        // Rankings are only requested once the event is over.
        if(m_Event.schedule.state == ScheduleState.PostPhase) {
			ServerManager.Instance.SendMSG_GetLeaderboardRanking(m_Event.schedule.scheduleItemID, OnReceivedLeaderboardRewards);
        }
    }

    private void OnReceivedLeaderboardRewards(ServerObjects.ServerObj_Response response) {
        if (response != null && response.success) {
            m_PersonalRanking = response.userRanking;
            m_GuildRanking = response.guildRanking;
            // No crashes, open rewards menu if not already in it (ex. pressed Claim from there)
            if(IsRankedAndNotCollected(m_PersonalRanking) || IsRankedAndNotCollected(m_GuildRanking)) {
                // Doesn't reopen the rewards menu when the player is already collecting from it.
                if(!m_CollectingRewards) {
                    OpenLeaderboardRewardMenu();
                }
            }
        }
    }

    private bool IsRankedAndNotCollected(ServerObjects.LeaderboardRanking ranking) {
        return ranking != null && ranking.IsRanked && !ranking.Collected;
    }

    public void OpenLeaderboardRewardMenu() {
        var leaderboardEvent = GetLinkedEvent<LeaderboardEvent>(GSSchedule.EventType.LeaderboardEvent);
        if (leaderboardEvent != null) {
            VillageManager.Instance.OpenMenu<Menu_LeaderboardEventRewards>(VillageManager.MenuType.Menu_EventLeaderboardRewards,(menu) => {
                menu.Setup(m_Event, leaderboardEvent, m_PersonalRanking, m_GuildRanking);
            });
        } else {
            Debug.LogWarningFormat("Could not find linked LeaderboardEvent for {0}", m_Event.schedule.scheduleItemID);
        }
    }
}
