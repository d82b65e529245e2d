/*
 * Drives the raid event screen through its three phases: team selection before the raid, battles
 * with daily tickets during it, and results afterward. Users outside a guild see a join-guild
 * panel instead. The static OpenMenu records guild membership and requests raid data. It then
 * opens the menu, whose base Setup calls OnSetUp and the phase setup methods here. OnSetUp
 * subscribes to schedule and team events for the current phase and starts a coroutine chain that
 * collects pending goal rewards one at a time. OnUpdate keeps the countdown labels current and
 * refetches progression progress once the daily ticket reset time passes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using ServerObjects;
using Core;

public class menu_EventRaid : EventMenu<RaidEvent> {
    /// <summary>
    /// Set by OpenMenu before the menu is set up, so SetupPrePhase and SetupMainPhase can choose
    /// between the raid panels and the no-guild panel; being static, it is shared by every
    /// instance.
    /// </summary>
    private static bool m_InGuild = false;

    [Header("Raid Event")]
    [SerializeField] private Image m_TitleBannerImage;
    [SerializeField] private Image m_TimerBannerImage;
    [SerializeField] private Text m_StartsInText;
    [SerializeField] private Text m_SelectHeroesText;
    [SerializeField] private RectTransform m_SelectedHeroesParent;
    /// <summary>
    /// Template for a hero slot; it is switched on only while clones are made and skipped when the
    /// parent's children are cleared, so it can live among them.
    /// </summary>
    [SerializeField] private GameObject m_SelectedHeroPrefab;
    [SerializeField] private Button m_ViewTeamsButton;
    [SerializeField] private Button m_ViewTeamsButtonMainPhase;
    [SerializeField] private Text m_SelectedHeroesInfoText;
    [SerializeField] private Text m_SelectedHeroesTimerText;
    [SerializeField] private Button m_PrePhaseActionButton;
    [SerializeField] private Text m_PrePhaseActionButtonText;
    [SerializeField] private GameObject m_PrePhaseActionButtonFX;
    [SerializeField] private submenu_BoostItems m_BoostItemsMenu;

    [Header("Main Phase")]
    [SerializeField] private Text m_MainPhaseDescText;
    [SerializeField] private Text m_YourRank;
    [SerializeField] private Text m_GuildRank;
    [SerializeField] private Text m_TicketRefreshTime;
    [SerializeField] private SpriteSwapper m_TicketIcon;
    [SerializeField] private Text m_Tickets;
    [SerializeField] private EventRaidProgressTracker m_BattleTracker;
    [SerializeField] private GameObject m_TooltipInputBlocker;
    [SerializeField] private EventProgressionTootip m_Tooltip;
    [SerializeField] private Text m_ActionButtonText;
    [SerializeField] private EventRaidRageBoostMeter m_BoostMeter;

    [Header("No Guild State")]
    [SerializeField] private GameObject m_NoGuildPhase;
    [SerializeField] private GameObject m_PrePhase;
    [SerializeField] private GameObject m_MainPhase;
    [SerializeField] private Button m_JoinGuildButton;

    /// <summary>
    /// Pause in seconds between one goal's reward screen closing and the next goal's tooltip,
    /// skipped after the last goal.
    /// </summary>
    [SerializeField] private float m_PostRewardOpenDelay = 0.5f;

    private RaidEventData m_EventData;
    /// <summary>
    /// Lazily filled from the raid manager's cache through Refresh, so the first read also updates
    /// the rank labels and rebuilds the hero slots as a side effect.
    /// </summary>
    private RaidEventData EventData {
        get {
            if (m_EventData == null) {
                Refresh(Singleton<RaidEventManager>.Instance.GetCachedEventData(m_Event.id));
            }
            return m_EventData;
        }
    }

    /// <summary>
    /// Progress of the linked progression event; OnUpdate only computes the ticket reset countdown
    /// while this is non-null, and RefreshDailyActions clears it until the server replies.
    /// </summary>
    private ProgressionEventProgress m_EventProgress;

    /// <summary>
    /// True from the moment a progress request is sent until its callback runs, so OnUpdate never
    /// stacks requests.
    /// </summary>
    private bool m_RefreshingDailyActions = false;
    /// <summary>
    /// Real time of the last progress request; OnUpdate waits at least one second after it before
    /// asking again.
    /// </summary>
    private float m_LastDailyActionsRefreshTime = 0f;

    /// <summary>
    /// Last whole-second value written to the pre-phase timer, so the label is rebuilt only when
    /// the second changes rather than every frame.
    /// </summary>
    private int m_TimerSecondRemaining = 0;

    protected override void OnEnable() {
        base.OnEnable();
    }

    protected override void OnDisable() {
        base.OnDisable();
    }

    protected override void OnUpdate() {
        if (m_Event.schedule.state == ScheduleState.PrePhase) {
            // Flooring makes 59.7 seconds display as 59; the text is rewritten only when this
            // integer differs from the stored one.
            int seconds = Mathf.FloorToInt((float)m_Event.schedule.timeTillStart.TotalSeconds);
            if (seconds != m_TimerSecondRemaining) {
                m_TimerSecondRemaining = seconds;
                m_SelectedHeroesTimerText.text = TimeStringConverter.SecToString(m_TimerSecondRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            }
        }
        
        if (m_Event.schedule.state == ScheduleState.MainPhase) {
            float? timeToDailyEnergyReset = null;

            if (m_EventProgress != null) {
                // Once this goes to zero or below, the daily tickets are due to reset, so the
                // progress is refetched to pick up the new counts.
                timeToDailyEnergyReset = DBTimeHelper.SecondsUntilTimestamp(m_Event.DailyActionResetTimestamp);
            }

            if (timeToDailyEnergyReset.HasValue && timeToDailyEnergyReset.Value <= 0) {
                // Guarded both by the in-flight flag and by a one-second gap since the last
                // request, so a reset time in the past sends at most one request per second.
                if (!m_RefreshingDailyActions && Time.realtimeSinceStartup >= m_LastDailyActionsRefreshTime + 1.0f) {
                    RefreshDailyActions();
                }
            }

            // While progress is unknown (null, for example during a pending refresh) the label
            // shows a zero countdown.
            var timeToShow = timeToDailyEnergyReset ?? 0;
            string timeString = TimeStringConverter.SecToString((int)timeToShow, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            m_TicketRefreshTime.text = timeString;
        }
    }

    private void RefreshDailyActions() {
        if (m_RefreshingDailyActions) {
            return;
        }

        // The flag and timestamp are set before the request so OnUpdate, which keeps running while
        // the server call is pending, sees the refresh as in progress.
        m_RefreshingDailyActions = true;
        m_LastDailyActionsRefreshTime = Time.realtimeSinceStartup;

        m_EventProgress = null;

        string progressionEventID = m_Event.GetLinkedProgressionEventID();

        if (!string.IsNullOrEmpty(progressionEventID)) {
            // The flag is cleared only here, when the server answers; with no linked progression
            // ID no request is sent.
            ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(progressionEventID, progress => {
                m_RefreshingDailyActions = false;
                m_EventProgress = progress;
            });
        }
    }

    private void OnDestroy() {
        // Unsubscribes the handlers OnSetUp may have added; the ScheduleManager ones are only
        // removed when an instance still exists.
        RaidEventManager.OnUserTeamUpdated -= OnUserTeamUpdated;
        if (ScheduleManager.Instance != null)
        {
            ScheduleManager.Instance.OnEventsStarted -= OnEventsStarted;
            ScheduleManager.Instance.OnEventsEnded -= OnEventsEnded;
        }
    }

    /// <summary>
    /// Entry point for fresh raid data from OpenMenu's callback and from the EventData getter. A
    /// rank of zero or less shows as "-", e.g. PersonalRank 12 gives "12" and 0 gives "-".
    /// </summary>
    public void Refresh(RaidEventData eventData) {
        m_EventData = eventData;
        if(m_EventData != null) {
            m_YourRank.text = m_EventData.PersonalRank > 0 ? m_EventData.PersonalRank.ToString() : "-";
            m_GuildRank.text = m_EventData.GuildRank > 0 ? m_EventData.GuildRank.ToString() : "-";
        }

        SetupUserTeam();
    }

    /// <summary>
    /// Queues this menu on entering the village only when a raid event with a linked progression
    /// event exists, no tutorial is running, and the event was not yet seen today or has goals
    /// waiting to be collected.
    /// </summary>
    public override void OnEnterVillage() {
        if (RaidEvent.currentEvent == null) {
            return;
        }

        ProgressionEvent progressionEvent = RaidEvent.currentEvent.GetLinkedProgressionEvent();

        if (progressionEvent == null) {
            return;
        }

        if (!IntroTutorialManager.isTutorial) {
            if (!RaidEvent.currentEvent.SeenToday() || progressionEvent.HasGoalsNeedingCollection()) {
                VillageManager.MenuQueue.AddFunction(VillageManager.MenuType.Menu_EventRaid, () => OpenMenu(RaidEvent.currentEvent), -1);
            }
        }
    }

    protected override void OnSetUp() {
        // Subscriptions depend on the phase: before the raid, team changes and event starts are
        // watched; during it, event ends are watched so leaderboard rewards can be checked. Both
        // schedule handlers unsubscribe themselves after their first call.
        if (m_Event.schedule.state == ScheduleState.PrePhase) {
            RaidEventManager.OnUserTeamUpdated += OnUserTeamUpdated;
            ScheduleManager.Instance.OnEventsStarted += OnEventsStarted;
            SetupUserTeam();
        } else if (m_Event.schedule.state == ScheduleState.MainPhase) {
            ScheduleManager.Instance.OnEventsEnded += OnEventsEnded;
        }

        m_EventProgress = m_Event.GetCurrentProgressionEventProgress();

        m_Tooltip.gameObject.SetActive(false);
        m_TooltipInputBlocker.SetActive(false);

        m_TitleBannerImage.color = m_Event.TitleBannerColor;
        m_TimerBannerImage.color = m_Event.TimerBannerColor;

        // Pending goal rewards are collected in a coroutine, so setup finishes and the menu shows
        // before the reward tooltips and screens play.
        List<GSProgressionEventGoal> goalsToCollect = m_Event.GetGoalsNeedingCollection();
        if(goalsToCollect.Count > 0) {
            StartCoroutine(CollectRewardsSequence(goalsToCollect));
        }

        CheckForLeaderboardRewards();
    }

    protected override void SetupPrePhase() {
        // With no guild the raid panels are replaced by the join-guild panel, but the countdown
        // label below is still set in either case.
        if(m_InGuild) {
            base.SetupPrePhase();

            m_PrePhaseActionButton.onClick.RemoveAllListeners();
            m_PrePhaseActionButton.onClick.AddListener(OnActionButtonClickedPrePhase);

            // Whether the user already picked a team selects between the "edit team" and "select
            // team" texts, and the button highlight is shown only when no team exists yet.
            bool teamExists = EventData != null && EventData.UserTeamExists;
            m_SelectedHeroesInfoText.text = teamExists ? m_Event.LocalizedPrePhaseHeroesSelectedtext : m_Event.LocalizedPrePhaseNoHeroesSelectedText;
            m_PrePhaseActionButtonText.text = teamExists ? m_Event.LocalizedPrePhaseActionButtonTeamSelectedText : m_Event.LocalizedPrePhaseActionButtonText;
            m_SelectHeroesText.text = teamExists ? m_Event.LocalizedPrePhaseEditTeamText : m_Event.LocalizedPrePhaseSelectTeamText;

            m_PrePhaseActionButtonFX.SetActive(!teamExists);

            m_ViewTeamsButton.gameObject.SetActive(true);
            m_ViewTeamsButton.onClick.RemoveAllListeners();
            m_ViewTeamsButton.onClick.AddListener(OnViewTeamsButtonClicked);

            // The leaderboard button stays hidden before the raid and is shown in the main and
            // post phases.
            m_LeaderboardButton.gameObject.SetActive(false);
        } else {
            SetupNoGuildPhase();
        }

        m_StartsInText.text = LocUtil.Localize("TXT_UI_GuildRaid_RaidStartCountdown");
    }

    private void OpenGuildMenu() {
        // CloseMenu runs right after the loading overlay is requested, without waiting for it; the
        // guild hub then opens in search mode.
        Singleton<LoadingManager>.Instance.ShowSmallLoad(0.8f, () => {
            VillageManager.Instance.OpenMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub, menu => {
                menu.Setup(menu_GuildHub.GuildHubType.Search);
            });
        });
        CloseMenu();
    }

    protected override void SetupMainPhase() {
        if(m_InGuild) {
            base.SetupMainPhase();

            // The description key is the event's Desc with a suffix appended: the schedule's own
            // suffix when the user meets the level requirement, otherwise the shared low-level
            // suffix.
            if (m_Event.schedule.UserMeetsLevelRequirements()) {
                m_MainPhaseDescText.text = LocUtil.Localize(m_Event.Desc + m_Event.schedule.DescSuffix);
            } else {
                m_MainPhaseDescText.text = LocUtil.Localize(m_Event.Desc + GSSchedule.LowLevelSuffix);
            }

            SetupTickets();

            if (EventData != null) {
                m_YourRank.text = EventData.PersonalRankString;
                m_GuildRank.text = EventData.GuildRankString;
            }

            // Only the first ProgressionEvent sharing this raid's linking ID feeds the battle
            // tracker; with none found, a warning is logged and the tracker is left as it was.
            List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(m_Event.schedule.linkingId);

            if (linkedEvents.Count == 0) {
                Debug.LogWarningFormat("Could not find linked ProgressionEvent for RaidEvent with ID {0}",m_Event.id);
            } else if (linkedEvents.Count >= 1) {
                ProgressionEvent progressionEvent = linkedEvents[0];
                if (progressionEvent != null) {
                    m_BattleTracker.Setup(progressionEvent);
                }
            }

            RaidEventBoostData boost = Singleton<RaidEventManager>.Instance.GetCachedBoost(m_Event.id);
            // The rage boost meter is optional in the prefab and initialized only when assigned.
            if (m_BoostMeter != null) {
                m_BoostMeter.Initialize(m_Event, m_Event.id);
            }

            m_PrePhaseActionButtonFX.SetActive(false);

            m_ActionButtonText.text = m_Event.LocalizedMainPhaseActionButtonText;

            m_ViewTeamsButtonMainPhase.gameObject.SetActive(true);
            m_ViewTeamsButtonMainPhase.onClick.RemoveAllListeners();
            m_ViewTeamsButtonMainPhase.onClick.AddListener(OnViewTeamsButtonClicked);

            m_LeaderboardButton.gameObject.SetActive(true);
        } else {
            SetupNoGuildPhase();
        }

        m_StartsInText.text = LocUtil.Localize("TXT_UI_GuildRaid_RaidEndCountdown");
    }

    private void SetupTickets() {
        // Remaining and maximum daily actions both come from the raid event; the ticket icon is
        // swapped only when the item record and the icon component both exist.
        int remainingDailyActions = m_Event.GetRemainingDailyActions();
        int totalDailyActions = m_Event.MaxDailyActions;

        GSItem ticketItem = DB.ItemDB.GetItem(m_Event.DailyActionItemID);
        if(ticketItem != null && m_TicketIcon != null) {
            m_TicketIcon.SetSprite(ticketItem.img, false);
        }

        // Remaining tickets are colored one way while any are left and another at zero. With 3 of
        // 5 left the first format argument is "<color=#65FFFB> 3</color>" and the second is 5.
        string colorString = remainingDailyActions > 0 ? "#65FFFB" : "#EA3B58FF";
        string staminaText = "<color=" + colorString + "> " + remainingDailyActions.ToString() + "</color>";
        m_Tickets.text = LocUtil.Localize("TXT_Tournament_Tickets", staminaText, totalDailyActions);
    }

    private void SetupNoGuildPhase() {
        // Hides both phase panels so only the join-guild panel shows; RemoveAllListeners keeps
        // repeated setups from stacking click handlers.
        m_PrePhase.SetActive(false);
        m_MainPhase.SetActive(false);
        m_NoGuildPhase.SetActive(true);

        m_JoinGuildButton.onClick.RemoveAllListeners();
        m_JoinGuildButton.onClick.AddListener(OpenGuildMenu);
    }

    /// <summary>
    /// Shows final results; unlike the pre and main phases it does not check guild membership, and
    /// it finds the progression event through GetLinkedEvent rather than the linking-ID list.
    /// </summary>
    protected override void SetupPostPhase() {
        base.SetupPostPhase();

        if (m_Event.schedule.UserMeetsLevelRequirements()) {
            m_MainPhaseDescText.text = LocUtil.Localize(m_Event.Desc + m_Event.schedule.DescSuffix);
        } else {
            m_MainPhaseDescText.text = LocUtil.Localize(m_Event.Desc + GSSchedule.LowLevelSuffix);
        }

        m_StartsInText.text = LocUtil.Localize("TXT_UI_GuildRaid_RaidEnded");
        if (EventData != null) {
            m_YourRank.text = EventData.PersonalRankString;
            m_GuildRank.text = EventData.GuildRankString;
        }

        ProgressionEvent progressionEvent = this.GetLinkedEvent<ProgressionEvent>(GSSchedule.EventType.ProgressionEvent);

        if (progressionEvent != null) {
            m_BattleTracker.Setup(progressionEvent);
        }

        m_PrePhaseActionButtonFX.SetActive(false);

        m_ActionButtonText.text = m_Event.LocalizedMainPhaseActionButtonText;

        m_ViewTeamsButtonMainPhase.gameObject.SetActive(true);
        m_ViewTeamsButtonMainPhase.onClick.RemoveAllListeners();
        m_ViewTeamsButtonMainPhase.onClick.AddListener(OnViewTeamsButtonClicked);

        m_LeaderboardButton.gameObject.SetActive(true);

    }

    public void OnPotionButtonClicked() {
        // The boost request and the boost item menu start together; the meter is refreshed only if
        // the server returns a non-null response.
        Singleton<RaidEventManager>.Instance.GetBoost(m_Event.id, resp => {
            if (resp != null) {
                m_BoostMeter.Refresh();
            }
        });
        m_BoostItemsMenu.Setup(m_Event,UseBoostItem);
        m_BoostItemsMenu.gameObject.SetActive(true);
    }

    /// <summary>
    /// Callback handed to the boost item menu; the chosen item ID is sent to the raid manager and
    /// the meter is redrawn only on a non-null response.
    /// </summary>
    public void UseBoostItem(int itemID) {
        Singleton<RaidEventManager>.Instance.UseBoostItem(m_Event.id,itemID, resp => {
            if (resp != null) {
                m_BoostMeter.Refresh();
            }
        });
    }

    /// <summary>
    /// Only the main phase starts a fight. The method scans linked progression events that use a
    /// ticket item, opening the hero picker when the user holds a ticket and the resupply menu
    /// otherwise.
    /// </summary>
    protected override void OnActionButtonClicked() {
        if(m_Event != null) {
            if (m_Event.schedule.state == ScheduleState.MainPhase) {
                if (m_Event != null && m_Event.schedule != null)
                {
                    string linkingId = m_Event.schedule.linkingId;
                    if (linkingId != null && linkingId != Str.EMPTY)
                    {
                        List<ProgressionEvent> events = GSSchedule.GetLinkedEvents<ProgressionEvent>(linkingId);

                        if (events != null && events.Count > 0)
                        {
                            for (int i = 0; i < events.Count; i++)
                            {
                                if (events[i].dailyActionItemID > 0)
                                {
                                    int ticketQuantity = 0;
                                    // TryGetValue leaves the quantity at 0 when the user has never
                                    // owned the ticket item, so a missing entry is treated like an
                                    // empty stack.
                                    BlitzHelper.currentUser.items.TryGetValue(events[i].dailyActionItemID, out ticketQuantity);

                                    if (ticketQuantity > 0)
                                    {
                                        // The loading overlay and hidden top bar cover the wait
                                        // while the latest raid data is fetched; OpenFightMenu
                                        // then opens the hero picker with that data.
                                        Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, null, -1);
                                        VillageManager.Instance.SetTopVisible(false);
                                        Singleton<RaidEventManager>.Instance.GetEventData(m_Event.id, OpenFightMenu);
                                    }
                                    else if (!BlitzHelper.currentUser.items.ContainsKey(events[i].dailyActionItemID) || BlitzHelper.currentUser.items[events[i].dailyActionItemID] <= 0)
                                    {
                                        GSItem item = DB.ItemDB.GetItem(events[i].dailyActionItemID);
                                        // With no tickets, the resupply menu is opened for the
                                        // ticket item with a quantity of 1 and the scan stops.
                                        int dif = 1;
                                        VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, (menu) => {
                                            menu.Setup(item, menu_Shop.StoreCategory.currencies, dif, true, this, true, null);
                                        });
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            } else if (m_Event.schedule.state == ScheduleState.PostPhase) {
            }
        }
    }

    /// <summary>
    /// Rebuilds the hero slots from full unit data; a null entry becomes ID -1 and therefore an
    /// empty slot. The template is switched on only while the clones are made.
    /// </summary>
    private void OnUserTeamUpdated(RaidEventUnitData[] units) {
        CleanUpUserTeamChildren();

        m_SelectedHeroPrefab.SetActive(true);
        for(int i = 0; i < units.Length; ++i) {
            int unitID = units[i] != null ? units[i].UnitID : -1;
            CreateSelectedUserHero(unitID);
        }
        m_PrePhaseActionButtonFX.SetActive(false);
        m_SelectedHeroPrefab.SetActive(false);
        m_SelectedHeroesInfoText.text = m_Event.LocalizedPrePhaseHeroesSelectedtext;
    }
    /// <summary>
    /// Opens team selection, passing the current data and a callback that updates this menu once
    /// the team is saved.
    /// </summary>
    private void OnActionButtonClickedPrePhase() {
        VillageManager.Instance.OpenMenu<menu_EventRaidTeamSelect>(VillageManager.MenuType.Menu_EventRaidTeamSelect, menu => menu.Setup(m_Event, m_EventData, OnUserTeamUpdated));
    }

    public void OnLeaderboardButtonClicked() {
        if(m_Event != null) {
            // The leaderboard opens on the guild board when the user has a guild and on the
            // personal board otherwise, and only in the main or post phase.
            if(m_Event.schedule.state == ScheduleState.MainPhase || m_Event.schedule.state == ScheduleState.PostPhase) {
                VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(
                    VillageManager.MenuType.Menu_EventLeaderboard,
                    menu => menu.Setup(m_Event, BlitzHelper.currentUser.guild != null ? "guild" : "personal", 0)
                );
            }
        }
    }
    private void OnViewTeamsButtonClicked() {
        VillageManager.Instance.OpenMenu<menu_EventRaidGuildTeams>(
            VillageManager.MenuType.Menu_EventRaidGuildTeams,
            menu => menu.Setup(m_EventData)
        );
    }
    /// <summary>
    /// Clicking any hero slot, filled or empty, reopens team selection.
    /// </summary>
    private void OnUserCharacterClicked(Character character) {
        OnActionButtonClickedPrePhase();
    }

    /// <summary>
    /// Writes the new unit IDs into the local raid data first, so SetupUserTeam reads the updated
    /// team, then switches the texts to their "team selected" forms.
    /// </summary>
    private void OnUserTeamUpdated(int[] unitIDs) {
        m_EventData.UpdateLocalUserTeam(unitIDs);
        SetupUserTeam();
        m_SelectedHeroesInfoText.text = m_Event.LocalizedPrePhaseHeroesSelectedtext;
        m_PrePhaseActionButtonText.text = m_Event.LocalizedPrePhaseActionButtonTeamSelectedText;
        m_SelectHeroesText.text = m_Event.LocalizedPrePhaseEditTeamText;
    }

    /// <summary>
    /// Handles the first batch of started events. The raid's own start refetches raid data, and the
    /// linked progression event's start refetches progress before refreshing tickets. The handler
    /// unsubscribes after that batch whether or not anything matched.
    /// </summary>
    private void OnEventsStarted(ISchedulable[] schedulables) {
        string progressionID = m_Event.GetLinkedProgressionEventID();
        for(int i = 0; i < schedulables.Length; ++i) {
            if(schedulables[i].schedule.scheduleItemID == m_Event.id) {
                Singleton<RaidEventManager>.Instance.GetEventData(m_Event.id, RefreshAfterRaidEventStart);
            } else if(schedulables[i].schedule.scheduleItemID == progressionID) {
                ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(progressionID, RefreshAfterProgressionEventStart);
            }
        }
        ScheduleManager.Instance.OnEventsStarted -= OnEventsStarted;
    }

    private void OnEventsEnded(ISchedulable[] schedulables) {
        // Leaderboard rewards are checked when the linked leaderboard event is among those ended;
        // the handler then unsubscribes unconditionally.
        string leaderboardEventID = m_Event.GetLinkedLeaderboardEventID();
        for (int i = 0; i < schedulables.Length; ++i) {
            if (schedulables[i].schedule.scheduleItemID == leaderboardEventID) {
                CheckForLeaderboardRewards();
            }
        }

        ScheduleManager.Instance.OnEventsEnded -= OnEventsEnded;
    }

    private void RefreshAfterRaidEventStart(RaidEventData data) {
        // A null response keeps the previously held data, so a failed fetch does not blank the
        // rank labels or the team.
        m_EventData = data ?? m_EventData;
        if(m_EventData != null) {
            m_YourRank.text = m_EventData.PersonalRank > 0 ? m_EventData.PersonalRank.ToString() : "-";
            m_GuildRank.text = m_EventData.GuildRank > 0 ? m_EventData.GuildRank.ToString() : "-";
        }
        SetupUserTeam();
    }

    /// <summary>
    /// The progress argument is not used; the ticket counts are read from the raid event itself.
    /// </summary>
    private void RefreshAfterProgressionEventStart(ProgressionEventProgress progress) {
        SetupTickets();
    }

    /// <summary>
    /// Always clears old slots and then creates one slot per team entry, with IDs of zero or less
    /// shown as empty slots; with no data or no team only the old slots are removed.
    /// </summary>
    private void SetupUserTeam() {
        CleanUpUserTeamChildren();

        m_SelectedHeroPrefab.SetActive(true);
        if(m_EventData != null) {
            RaidEventUnitData[] teamData = m_EventData.GetSelectedUserTeam();
            if(teamData != null) {
                for(int i = 0; i < teamData.Length; ++i) {
                    int unitID = teamData[i] != null ? teamData[i].UnitID : -1;
                    CreateSelectedUserHero(unitID);
                }
            }
        }
        m_SelectedHeroPrefab.SetActive(false);
    }

    private void CleanUpUserTeamChildren() {
        // Destroy only takes effect at the end of the frame, so childCount and the indexes stay
        // stable while this loop runs.
        for(int i = 0; i < m_SelectedHeroesParent.childCount; ++i) {
            Transform child = m_SelectedHeroesParent.GetChild(i);
            if(child == null || child.gameObject == m_SelectedHeroPrefab) {
                continue;
            }

            Destroy(child.gameObject);
        }
    }

    private void CreateSelectedUserHero(int unitID) {
        GameObject heroGO = Instantiate(m_SelectedHeroPrefab, m_SelectedHeroesParent, false);
        listItem_SelectedRaidEventHero selectedHero = heroGO.GetComponent<listItem_SelectedRaidEventHero>();
        // Positive IDs are looked up in the current user's units and shown as filled; -1 and other
        // non-positive IDs give an empty slot that still opens team selection when clicked.
        if(unitID > 0) {
            Character unit = BlitzHelper.currentUser.units[unitID];
            selectedHero.Setup(unit, true, OnUserCharacterClicked);
        } else {
            selectedHero.Setup(null, false, OnUserCharacterClicked);
        }
    }

    /// <summary>
    /// Guild membership is stored before the menu opens so its phase setup can read it. The data
    /// request is sent first; its callback refreshes the menu only if it can be found when the data
    /// arrives.
    /// </summary>
    public static void OpenMenu(RaidEvent raidEvent) {
        m_InGuild = BlitzHelper.currentUser.guild != null;
        Singleton<RaidEventManager>.Instance.GetEventData(raidEvent.id, eventData => {
            menu_EventRaid menu = VillageManager.Instance.GetMenu<menu_EventRaid>();
            if(menu != null) {
                menu.Refresh(eventData);
            }
        });

        VillageManager.Instance.OpenMenu<menu_EventRaid>(VillageManager.MenuType.Menu_EventRaid, menu => menu.Setup(raidEvent));
    }

    /// <summary>
    /// Public hook for a UI button, running the same fight logic as the action button.
    /// </summary>
    public void FightMenuButton() {
        OnActionButtonClicked();
    }
    private void OpenFightMenu(RaidEventData data) {
        VillageManager.Instance.OpenMenu<Menu_EventRaidHeroPicker>(VillageManager.MenuType.Menu_EventRaidHeroPicker, menu => {
            menu.Initialize(data);
        });
    }

    /// <summary>
    /// Explains a battle-tracker goal: either why a shared reward can't be collected yet, or what
    /// the goal rewards. Returns silently when the linked progression event or the goal is not
    /// found.
    /// </summary>
    public void ShowBattleProgressTooltip(string goalID, RectTransform target) {
        ProgressionEvent progression = this.GetLinkedEvent<ProgressionEvent>(GSSchedule.EventType.ProgressionEvent);

        if (progression == null) {
            return;
        }

        GSProgressionEventGoal goalData = progression.GetGoalDataByID(goalID);

        if (goalData == null) {
            return;
        }

        // When shared goals are locked and shared progress already exceeds the goal, the
        // can't-collect tooltip is copied with the wait time formatted into its info text rather
        // than changed in place.
        if (progression.CanCollectSharedGoals() == false && progression.sharedProgress > goalData.requiredCount) {
            GSTooltip cantCollectTooltip = GSStaticData<GSTooltip>.ByID(m_Event.CantCollectSharedRewardsTooltipID);
            long timeToCollectGoals = progression.GetTimeToCollectGoals();
            string timeString = TimeStringConverter.SecToString((int)timeToCollectGoals, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            GSTooltip tooltip = new GSTooltip {
                localizedHeaderText = cantCollectTooltip.localizedHeaderText,
                localizedInfoText = string.Format(cantCollectTooltip.localizedInfoText, timeString)
            };
            Tooltip.Get().OpenTooltip(tooltip);
            return;
        }

        GSProgressionEvent progressionEventData = GSStaticData<GSProgressionEvent>.ByID(goalData.progressionEventID);

        if (progressionEventData != null) {
            string progressionTypeString = string.Empty;
            // Builds the name of the thing being counted: an item's display name, the literal
            // "XP", or a localized resource name. Unknown types log a warning and leave the name
            // empty.
            switch (progressionEventData.progressionType) {
                case GSProgressionEvent.ProgressionType.item:
                    GSItem itemData = DB.ItemDB.GetItem(progressionEventData.progressionId);
                    if(itemData != null) {
                        progressionTypeString = itemData.localizedDisplayName;
                    }
                    break;
                case GSProgressionEvent.ProgressionType.xp:
                    progressionTypeString = "XP";
                    break;
                case GSProgressionEvent.ProgressionType.summon:
                case GSProgressionEvent.ProgressionType.bounty:
                case GSProgressionEvent.ProgressionType.pvp_kills:
                case GSProgressionEvent.ProgressionType.titan_raid:
                    progressionTypeString = LocUtil.Localize(progressionEventData.resourceName);
                    break;
                default:
                    Debug.LogWarningFormat("Unsupported progression type during tooltip setup: {0}",progressionEventData.progressionType);
                    break;
            }

            GSTooltip rewardTooltip = GSStaticData<GSTooltip>.ByID(goalData.rewardTooltipID);
            // Without a reward tooltip record the header is just count and name joined by a space,
            // e.g. 500 and "XP" give "500 XP".
            string headerText = rewardTooltip != null ? LocUtil.Localize(rewardTooltip.headerText, goalData.requiredCount, progressionTypeString) : Str.Build(goalData.requiredCount.ToString(), " ", progressionTypeString);

            GSItem goalItemData = GSStaticData<GSItem>.ByID(goalData.rewardItemID.ToString());

            if (goalItemData != null) {
                // The reward item is expanded into its contents, like items are merged, and the
                // list is sorted by category before display.
                List<DB.CraftingDB.QuantityChanceItem> items = DB.CraftingDB.FlattenItemQC(goalData.rewardItemID);
                Dictionary<string, DB.CraftingDB.QuantityChanceItem> groupedItems = DB.CraftingDB.GroupLikeItems(items, true);
                var itemList = new List<DB.CraftingDB.QuantityChanceItem>(groupedItems.Values);
                itemList = DB.CraftingDB.SortItemsByCategory(itemList);
                Canvas c = GetComponentInParent<Canvas>().rootCanvas;
                // The world position is turned into a screen point and divided by the canvas
                // scale, e.g. (800, 600) at scale 2 gives (400, 300) in canvas units.
                Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(c.GetWorldCamera(), target.position) / c.scaleFactor;
                RewardTooltip.Get().OpenTooltip(itemList, headerText,  screenPos);
            }
        }
    }

    /// <summary>
    /// Opens the daily actions tooltip of each linked progression event that defines one, so
    /// several linked events open several tooltips.
    /// </summary>
    public void OpenStaminaTooltip() {
        if (m_Event != null && m_Event.schedule != null) {
            string linkingId = m_Event.schedule.linkingId;
            if (linkingId != null && linkingId != Str.EMPTY) {
                List<ProgressionEvent> events = GSSchedule.GetLinkedEvents<ProgressionEvent>(linkingId);

                if (events != null && events.Count > 0) {
                    for (int i = 0; i < events.Count; i++) {
                        if (events[i].dailyActionsTooltipID != null && events[i].dailyActionsTooltipID != Str.EMPTY) {
                            Tooltip.Get().OpenTooltip(events[i].dailyActionsTooltipID);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs after any story playback ends and blocks tooltip input while it runs. For each goal in
    /// CompareGoals order it shows the goal's tooltip until a click, asks the server to collect the
    /// reward, waits for the response, and plays the reward screen.
    /// </summary>
    private IEnumerator CollectRewardsSequence(List<GSProgressionEventGoal> goalsToCollect) {
        m_CollectingRewards = true;
        yield return new WaitWhile(() => PlayingStory);

        m_TooltipInputBlocker.SetActive(true);

        goalsToCollect.Sort(CompareGoals);

        for(int goalIndex = 0; goalIndex < goalsToCollect.Count; ++goalIndex) {
            string goalID = goalsToCollect[goalIndex].id;
            yield return StartCoroutine(CollectRewardTooltipSequence(goalID));
            // The response is kept in a field so the wait below and CollectRewardMenuSequence can
            // read it; the next line waits until the callback has stored a non-null response.
            ServerManager.Instance.SendMSG_eventCollectProgressionReward(m_Event.GetLinkedProgressionEventID(), goalID, response => {m_PendingRewardResponse = response;});
            yield return new WaitWhile(() => m_PendingRewardResponse == null);
            yield return StartCoroutine(CollectRewardMenuSequence(goalID));
            // Cleared before the next goal so its wait depends on that goal's own response.
            m_PendingRewardResponse = null;
            if(goalIndex < goalsToCollect.Count - 1) {
                yield return new WaitForSeconds(m_PostRewardOpenDelay);
            }
        }

        AlertManager.Get().ClearNotifications(AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.RaidEvent, true);

        m_TooltipInputBlocker.SetActive(false);

        // Once goal rewards are done, any uncollected personal or guild ranking reward opens next.
        if ((m_PersonalRanking != null && !m_PersonalRanking.Collected) || (m_GuildRanking != null && !m_GuildRanking.Collected)) {
            OpenLeaderboardRewardMenu();
        }

        m_CollectingRewards = false;
    }

    /// <summary>
    /// Points the tooltip at the goal's tracker button with the current shared progress and
    /// collected state, then holds until the primary mouse button is pressed.
    /// </summary>
    private IEnumerator CollectRewardTooltipSequence(string goalID) {
        RectTransform targetTransform = GetRectTransformForGoal(goalID);

        GSProgressionEventGoal goalData = m_Event.GetGoalDataByID(goalID);
        if(goalData != null) {
            ProgressionEventProgress progress = m_Event.GetCurrentProgressionEventProgress();
            bool goalCollected = progress.IsGoalCollected(goalData.id);
            int sharedProgress = progress.SharedProgress;
            m_Tooltip.Setup(goalData, sharedProgress, goalCollected, targetTransform);
        }

        yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
    }

    private IEnumerator CollectRewardMenuSequence(string goalID) {
        bool menuClosed = false;
        ProgressionEventProgress progression = m_Event.GetCurrentProgressionEventProgress();
        // The goal is marked collected locally before the reward screen opens, so the tracker
        // update inside the open callback already shows it as collected.
        progression.MarkGoalAsCollected(goalID);
        VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, menu => {
            menu.Setup(m_PendingRewardResponse, RewardSequenceScreen.Skintype.Events, () => {
                menuClosed = true;
            });
            m_BattleTracker.UpdateDisplay();
            m_Tooltip.gameObject.SetActive(false);
        });

        // Resumes only when the reward screen's close callback sets the flag.
        yield return new WaitUntil(() => menuClosed);
    }

    /// <summary>
    /// Returns the tracker button for the goal, which the reward tooltip is pointed at.
    /// </summary>
    private RectTransform GetRectTransformForGoal(string goalID) {
        GSProgressionEventGoal goalData = m_Event.GetGoalDataByID(goalID);
        return m_BattleTracker.GetTooltipButtonTransform(goalID);
    }

    /// <summary>
    /// Personal goals sort ahead of all others, and goals of the same type sort by ascending
    /// required count; two different non-personal types compare equal. Personal 100, guild 50 and
    /// personal 20 become personal 20, personal 100, guild 50.
    /// </summary>
    private int CompareGoals(GSProgressionEventGoal x, GSProgressionEventGoal y) {
        if (x.goalType == y.goalType) {
            return x.requiredCount.CompareTo(y.requiredCount);
        } else  if(x.goalType == "personal") {
            return -1;
        } else if(y.goalType == "personal") {
            return 1;
        } 

        return 0;
    }
}
