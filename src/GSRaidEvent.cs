/*
 * Raid events are defined here in two forms: the static configuration loaded from data, and the
 * scheduled runtime object built from it. GSRaidEvent holds the raid's numbers, localization keys,
 * banner colors and tooltip IDs, and turns keys and hex strings into display values on each read.
 * RaidEvent copies that configuration through a JSON round trip and attaches a GSSchedule. Most
 * RaidEvent members find their linked ProgressionEvent or LeaderboardEvent through
 * schedule.linkingId, take the first match, and feed its shared progress into GSRaidEventPhase.
 * schedule must be assigned before any member that reads it is called, because those members use
 * it without a null check.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


/// <summary>
/// Json.NET fills the private fields by their JsonProperty names. The public getters are
/// JsonIgnore, so serializing an instance writes only those named fields, and FromStatic depends on
/// this.
/// </summary>
[Serializable]
public class GSRaidEvent : GSEvent<GSRaidEvent>
{
    [JsonProperty("userDonatedHeroes")] private int m_UserDonatedHeroes;
    [JsonProperty("totalHeroesPerBattle")] private int m_TotalHeroesPerBattle;
    [JsonProperty("teamsPerGuild")] private int m_TeamsPerGuild;
    [JsonProperty("startingBoostLevel")] private int m_StartingBoostLevel;
    /// <summary>
    /// The string fields start as string.Empty, so a key missing from the JSON leaves an empty
    /// value rather than null.
    /// </summary>
    [JsonProperty("titanAffinity")] private string m_TitanAffinity = string.Empty;
    [JsonProperty("preActionButtonLoc")] private string m_PrePhaseActionButtonLoc = string.Empty;
    [JsonProperty("preActionButtonLocTeamSelected")] private string m_PrePhaseActionButtonLocTeamSelected = string.Empty;
    [JsonProperty("preSelectTeamLoc")] private string m_PrePhaseSelectTeamLoc = string.Empty;
    [JsonProperty("preEditTeamLoc")] private string m_PrePhaseEditTeamLoc = string.Empty;
    [JsonProperty("mainactionButtonLoc")] private string m_MainPhaseActionButtonLoc = string.Empty;
    [JsonProperty("titleBannerColor")] private string m_TitleBannerColor = string.Empty;
    [JsonProperty("timerBannerColor")] private string m_TimerBannerColor = string.Empty;
    [JsonProperty("startsInLoc")] private string m_StartsInLoc = string.Empty;
    [JsonProperty("selectHeroesLoc")] private string m_SelectHeroesLoc = string.Empty;
    [JsonProperty("preNoHeroesSelectedLoc")] private string m_PrePhaseNoHeroesSelectedLoc = string.Empty;
    [JsonProperty("preHeroesSelectedLoc")] private string m_PrePhaseHeroesSelectedLoc = string.Empty;
    [JsonProperty("titanInfoTooltipID")] private string m_TitanInfoTooltipID = string.Empty;
    [JsonProperty("notEnoughHeroesTooltipID")] private string m_NotEnoughHeroesTooltipID = string.Empty;
    [JsonProperty("fullTeamTooltipID")] private string m_FullTeamTooltipID = string.Empty;
    [JsonProperty("cantCollectSharedRewardsTooltipID")] private string m_CantCollectSharedRewardsTooltipID = string.Empty;

    [JsonIgnore] public string TitanAffinity { get { return m_TitanAffinity; } }
    [JsonIgnore] public int UserDonatedHeroes { get { return m_UserDonatedHeroes; } }
    [JsonIgnore] public int TotalHeroesPerBattle { get { return m_TotalHeroesPerBattle; } }
    [JsonIgnore] public int TeamsPerGuild { get { return m_TeamsPerGuild; } }
    [JsonIgnore] public int StartingBoostLevel { get { return m_StartingBoostLevel; } }
    /// <summary>
    /// The Localized* getters call LocUtil.Localize on every read, and nothing is cached here.
    /// </summary>
    [JsonIgnore] public string LocalizedPrePhaseActionButtonText { get { return LocUtil.Localize(m_PrePhaseActionButtonLoc); } }
    [JsonIgnore] public string LocalizedPrePhaseActionButtonTeamSelectedText { get { return LocUtil.Localize(m_PrePhaseActionButtonLocTeamSelected); } }
    [JsonIgnore] public string LocalizedPrePhaseSelectTeamText { get { return LocUtil.Localize(m_PrePhaseSelectTeamLoc); } }
    [JsonIgnore] public string LocalizedPrePhaseEditTeamText { get { return LocUtil.Localize(m_PrePhaseEditTeamLoc); } }
    [JsonIgnore] public string LocalizedMainPhaseActionButtonText { get { return LocUtil.Localize(m_MainPhaseActionButtonLoc); } }
    /// <summary>
    /// Both banner colors are parsed from their hex strings again on every read.
    /// </summary>
    [JsonIgnore] public Color TitleBannerColor {  get { return ColorConstants.FromHex(m_TitleBannerColor); } }
    [JsonIgnore] public Color TimerBannerColor { get { return ColorConstants.FromHex(m_TimerBannerColor); } }
    [JsonIgnore] public string LocalizedStartsInText { get { return LocUtil.Localize(m_StartsInLoc); } }
    [JsonIgnore] public string LocalizedSelectHeroesText { get { return LocUtil.Localize(m_SelectHeroesLoc); } }
    [JsonIgnore] public string LocalizedPrePhaseNoHeroesSelectedText { get { return LocUtil.Localize(m_PrePhaseNoHeroesSelectedLoc); } }
    [JsonIgnore] public string LocalizedPrePhaseHeroesSelectedtext { get { return LocUtil.Localize(m_PrePhaseHeroesSelectedLoc); } }
    [JsonIgnore] public string TitanInfoTooltipID { get { return m_TitanInfoTooltipID; } }
    [JsonIgnore] public string NotEnoughHeroesTooltipID { get { return m_NotEnoughHeroesTooltipID; } }
    [JsonIgnore] public string FullTeamTooltipID { get { return m_FullTeamTooltipID; } }
    [JsonIgnore] public string CantCollectSharedRewardsTooltipID { get { return m_CantCollectSharedRewardsTooltipID; } }
}

/// <summary>
/// Runtime form of a raid event tied to one schedule entry. Linked progression and leaderboard data
/// are looked up again on each call rather than stored.
/// </summary>
public class RaidEvent : GSRaidEvent, ISchedulable
{
    /// <summary>
    /// The event id is appended to this prefix, so each raid event keeps its own last-seen
    /// timestamp.
    /// </summary>
    private const string RAID_EVENT_SEEN_PREFKEY = "RaidEventSeen";

    public GSSchedule schedule { get; set; }
    /// <summary>
    /// Looks the event up through GSSchedule.GetPhase with MainPhase, so it reads the schedule on
    /// every access.
    /// </summary>
    public static RaidEvent currentEvent { get{ return GSSchedule.GetPhase<RaidEvent>(ScheduleState.MainPhase); } }
    /// <summary>
    /// Serializing the cached static instance and deserializing it as RaidEvent gives a separate
    /// object, so attaching schedule leaves the shared static entry untouched. For an unknown id,
    /// null serializes to "null", the deserialize returns null, and setting schedule then throws.
    /// </summary>
    public static RaidEvent FromStatic(string id, GSSchedule schedule)
    {
        GSRaidEvent raid = GSStaticData<GSRaidEvent>.ByID(id);
        string raidSerialized = JsonConvert.SerializeObject(raid);
        RaidEvent specific = JsonConvert.DeserializeObject<RaidEvent>(raidSerialized);
        specific.schedule = schedule;
        return specific;
    }

    /// <summary>
    /// Returns 0 when no ProgressionEvent is linked. When several are linked, only the first is
    /// used.
    /// </summary>
    [JsonIgnore] public int DailyActionItemID
    {
        get
        {
            List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(schedule.linkingId);

            if (linkedEvents.Count <= 0)
                return 0;

            ProgressionEvent progressionEvent = linkedEvents[0];
            return progressionEvent.dailyActionItemID;
        }
    }

    [JsonIgnore] public int MaxDailyActions
    {
        get
        {
            List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(schedule.linkingId);

            if (linkedEvents.Count <= 0)
                return 0;

            ProgressionEvent progressionEvent = linkedEvents[0];
            return progressionEvent.maxDailyActions;
        }
    }

    /// <summary>
    /// Also returns 0 when the progress or its DailyActions is missing, so 0 can mean either that
    /// no actions are left or that there is no data.
    /// </summary>
    [JsonIgnore] public int DailyActionsRemaining
    {
        get
        {
            List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(schedule.linkingId);

            if (linkedEvents.Count <= 0)
                return 0;

            ProgressionEvent progressionEvent = linkedEvents[0];
            ProgressionEventProgress progress = progressionEvent.GetProgress();
            if (progress == null || progress.DailyActions == null)
                return 0;

            return progress.DailyActions.RemainingActions;
        }
    }

    /// <summary>
    /// Uses the same fallbacks as DailyActionsRemaining, so 0 here means no reset time is known.
    /// </summary>
    [JsonIgnore] public int DailyActionResetTimestamp
    {
        get
        {
            List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(schedule.linkingId);

            if (linkedEvents.Count <= 0)
                return 0;

            ProgressionEvent progressionEvent = linkedEvents[0];
            ProgressionEventProgress progress = progressionEvent.GetProgress();
            if (progress == null || progress.DailyActions == null)
                return 0;

            return progress.DailyActions.ResetTimestamp;
        }
    }

    /// <summary>
    /// A phase background replaces the base image only during MainPhase, and only when the current
    /// phase gives a non-empty override.
    /// </summary>
    public override string MainBackgroundImage
    {
        get
        {
            if(schedule.state == ScheduleState.MainPhase)
            {
                GSRaidEventPhase currentPhase = GetCurrentPhase();
                if(currentPhase != null && !string.IsNullOrEmpty(currentPhase.OverrideBackgroundImage))
                {
                    return currentPhase.OverrideBackgroundImage;
                }
            }

            return base.MainBackgroundImage;
        }
    }

    /// <summary>
    /// A rolling 24-hour window, not a calendar day. Example: marked at 1000, a check at 87399
    /// gives a difference of 86399, which is true, while 87400 gives false. An event never marked
    /// reads 0, so the result is false once the timestamp is at least 86400.
    /// </summary>
    public bool SeenToday()
    {
        int lastSeenTimestamp = BlitzPlayerPrefs.GetInt(RAID_EVENT_SEEN_PREFKEY + id, 0);
        return DBTimeHelper.GetCurrentDBTimestamp() - lastSeenTimestamp < 60 * 60 * 24;
    }

    public void MarkSeen()
    {
        // The timestamp is narrowed to int to match the stored preference and the comparison in
        // SeenToday.
        BlitzPlayerPrefs.SetInt(RAID_EVENT_SEEN_PREFKEY + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
    }

    /// <summary>
    /// Opens the raid menu only in the three active phases. Any other schedule state does nothing.
    /// </summary>
    public void BadgeClicked()
    {
        switch(schedule.state)
        {
            case ScheduleState.PrePhase:
            case ScheduleState.MainPhase:
            case ScheduleState.PostPhase:
                menu_EventRaid.OpenMenu(this);
                break;
        }
    }

    /// <summary>
    /// Builds one guild log entry from the chat message configured for the current phase. A phase
    /// with no chat id returns early, which in MainPhase also skips the boost entry. The entry id
    /// comes from the event id's hash, so repeated calls for one event give the same id.
    /// </summary>
    public void CreatePhaseMessage()
    {
        ServerObjects.GuildActivityLog log = new ServerObjects.GuildActivityLog();
        log.id = id.GetHashCode();
        log.userName = LocUtil.Localize("TXT_Ticker_Sender");
        GSChatMessages chat = null;

        switch(schedule.state)
        {
            // PrePhase entries carry BadgeClicked as their action and an empty value list.
            case ScheduleState.PrePhase:
                {
                    if (string.IsNullOrEmpty(schedule.prePhaseChat))
                        return;

                    chat = GSStaticData<GSChatMessages>.ByID(schedule.prePhaseChat);
                    if (chat != null)
                    {
                        log.activityType = (int)chat.type;
                        log.messageId = schedule.prePhaseChat;
                        log.action = BadgeClicked;
                        log.ts = schedule.PrePhaseStartTimestamp;
                        log.vals = new string[0];
                    }
                }
                break;
            case ScheduleState.MainPhase:
                {
                    if (string.IsNullOrEmpty(schedule.mainPhaseChat))
                        return;

                    chat = GSStaticData<GSChatMessages>.ByID(schedule.mainPhaseChat);
                    if (chat != null)
                    {
                        log.activityType = (int)chat.type;
                        log.messageId = schedule.mainPhaseChat;
                        log.ts = schedule.MainPhaseStartTimestamp;
                        log.action = BadgeClicked;
                        // The main-phase message gets the schedule's icon text as its only value.
                        log.vals = new[] { schedule.iconText };
                    }

                    // The boost entry is built even when the main chat id doesn't resolve. It uses
                    // its own id derived from id + "BOOST" and the time of the last level change.
                    RaidEventBoostData boostData = Singleton<RaidEventManager>.Instance.GetCachedBoost(schedule.scheduleItemID);
                    if(boostData != null)
                    {
                        // The schedule item id is used as the event key for the tier lookup. No
                        // tier matching the current level means no boost entry.
                        GSRaidEventBoostTier currentTier = GSRaidEventBoostTier.GetTierForLevel(schedule.scheduleItemID, boostData.GetCurrentLevel());
                        if(currentTier != null)
                        {
                            ServerObjects.GuildActivityLog guildLog = new ServerObjects.GuildActivityLog();
                            guildLog.id = (id + "BOOST").GetHashCode();
                            guildLog.userName = LocUtil.Localize("TXT_Ticker_Sender");
                            guildLog.activityType = (int)GSChatMessages.MessageType.RaidEventBoostLost;
                            guildLog.ts = boostData.LastLevelTimestamp;

                            // Values are the current multiplier and the remaining time until
                            // decay. The entry is posted only when that time string is non-empty
                            // and the multiplier is above 1.
                            string timeString = TimeStringConverter.SecToString(boostData.GetSecondsUntilMultiplierDecay(), TimeStringConverter.timeFormat.dayHourMinSec_Letters);
                            guildLog.vals = new[] { currentTier.Multiplier.ToString(), timeString };

                            if (!string.IsNullOrEmpty(timeString) && currentTier.Multiplier > 1.0f)
                            {
                                Singleton<GuildManager>.Instance.AddPhaseLog(guildLog);
                            }
                        }
                    }
                }
                break;
            case ScheduleState.PostPhase:
                {
                    if (string.IsNullOrEmpty(schedule.postPhaseChat))
                        return;

                    chat = GSStaticData<GSChatMessages>.ByID(schedule.postPhaseChat);
                    if (chat != null)
                    {
                        log.activityType = (int)chat.type;
                        log.messageId = schedule.postPhaseChat;
                        // PostPhase entries set no action.
                        log.ts = schedule.postPhaseStartTimestamp;

                        // The defaults "-" and "0" are kept when there is no cached data, when the
                        // rank isn't positive, or when there is no linked progress.
                        string personalRankStr = "-";
                        string personalProgressStr = "0";

                        RaidEventData eventData = Singleton<RaidEventManager>.Instance.GetCachedEventData(schedule.scheduleItemID);
                        // Logs warnings when there is no linked progression event or no progress,
                        // and returns null in those cases.
                        var linkedProgression = GetCurrentProgressionEventProgress();

                        if (eventData != null && eventData.PersonalRank > 0)
                            personalRankStr = eventData.PersonalRank.ToString();
                        if (linkedProgression != null)
                            personalProgressStr = linkedProgression.PersonalProgress.ToString();

                        log.vals = new[] { personalRankStr, personalProgressStr };
                    }
                }
                break;
        }

        // The main log is posted only when the chat id resolved to static data. A state with no
        // matching case leaves chat null and posts nothing.
        if (chat != null)
        {
            Singleton<GuildManager>.Instance.AddPhaseLog(log);
        }
    }

    /// <summary>
    /// Always true, whatever the state.
    /// </summary>
    public bool BadgeVisible()
    {
        return true;
    }

    /// <summary>
    /// Before and during MainPhase, the alert count is the number of uncollected goals. In
    /// PostPhase, it counts whether the user and the guild are ranked, so it is 0 to 2. Both
    /// branches use the same hash of the event id as the notification id, and a count of 0 makes no
    /// Notify call.
    /// </summary>
    public void UpdateNotifications()
    {
        if(schedule.state == ScheduleState.MainPhase || schedule.state == ScheduleState.PrePhase)
        {
            List<GSProgressionEventGoal> remaining = GetGoalsNeedingCollection();
            if(remaining.Count > 0)
            {
                int notificationId = Animator.StringToHash(this.id);
                AlertManager.Notify(notificationId, remaining.Count, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.RaidEvent);
            }     
        }
        else if(schedule.state == ScheduleState.PostPhase)
        {
            List<ISchedulable> linkedEvents = GSSchedule.ByLinkID(schedule.linkingId);
            for (int i = 0; i < linkedEvents.Count; i++)
            {
                if (linkedEvents[i].schedule.event_type == GSSchedule.EventType.LeaderboardEvent)
                {
                    // The ranking request is asynchronous, so the alert is raised from the
                    // callback after UpdateNotifications has returned.
                    ServerManager.Instance.SendMSG_GetLeaderboardRanking(linkedEvents[i].schedule.scheduleItemID, (ServerObjects.ServerObj_Response response) =>
                    {
                        if (response != null && response.success)
                        {
                            int personalReward = 0;

                            if (response.userRanking != null && response.userRanking.IsRanked)
                            {
                                personalReward++;
                            }

                            if (response.guildRanking != null && response.guildRanking.IsRanked)
                            {
                                personalReward++;
                            }

                            if (personalReward > 0)
                            {
                                int notificationId = Animator.StringToHash(this.id);
                                AlertManager.Notify(notificationId, personalReward, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.RaidEvent);
                            }
                        }
                    });

                    // Only the first linked leaderboard event is queried.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Uses the first linked ProgressionEvent. It logs a warning when there is none (returning
    /// null), when there are several, or when the first has no progress.
    /// </summary>
    public ProgressionEventProgress GetCurrentProgressionEventProgress()
    {
        List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(schedule.linkingId);
        if(linkedEvents.Count == 0)
        {
            Debug.LogWarningFormat("Could not find linked ProgressionEvent for RaidEvent with ID {0}", id);
            return null;
        }

        if (linkedEvents.Count > 1)
        {
            Debug.LogWarningFormat("Found multiple linked ProgressionEvents for RaidEvent with ID {0}. Only use the first one", id);
        }

        ProgressionEventProgress progress = linkedEvents[0].GetProgress();
        if(progress == null)
        {
            Debug.LogWarningFormat("Could not find Progress for ProgressionEvent with ID {0}", linkedEvents[0].id);
        }

        return progress;
    }

    /// <summary>
    /// Reads the current user's points on the first linked leaderboard. It returns 0 when none is
    /// linked.
    /// </summary>
    public int GetPersonalBest()
    {
        List<LeaderboardEvent> linkedLeaderboards = GSSchedule.GetLinkedEvents<LeaderboardEvent>(schedule.linkingId);
        if (linkedLeaderboards == null || linkedLeaderboards.Count <= 0)
            return 0;

        return LeaderboardEvent.GetEventPointsForUser(linkedLeaderboards[0].id, BlitzHelper.currentUser.ID);
    }

    /// <summary>
    /// Shared progress feeds the phase lookups. It falls back to 0 when there is no progress, and 0
    /// usually selects the first or lowest phase.
    /// </summary>
    public int GetCurrentProgress()
    {
        ProgressionEventProgress progress = GetCurrentProgressionEventProgress();
        if(progress == null)
            return 0;

        return progress.SharedProgress;
    }

    /// <summary>
    /// This raid's own id is the key into the phase table.
    /// </summary>
    public GSRaidEventPhase GetCurrentPhase()
    {
        // Shared progress with no phase goal at or below it yields the first listed phase.
        return GSRaidEventPhase.GetPhaseFromProgress(this.id, GetCurrentProgress());
    }
    
    /// <summary>
    /// Gives the phase with the lowest goal above shared progress. At or past the highest goal, it
    /// returns a copy of the highest phase whose required count is taken from the cached event
    /// data's TopGuildPoints.
    /// </summary>
    public GSRaidEventPhase GetNextPhase()
    {
        return GSRaidEventPhase.GetNextPhaseFromProgress(this.id, GetCurrentProgress());
    }

    /// <summary>
    /// Same result as DailyActionsRemaining, but it logs warnings through
    /// GetCurrentProgressionEventProgress.
    /// </summary>
    public int GetRemainingDailyActions()
    {
        ProgressionEventProgress eventProgress = GetCurrentProgressionEventProgress();
        if (eventProgress == null || eventProgress.DailyActions == null)
            return 0;

        return eventProgress.DailyActions.RemainingActions;
    }

    /// <summary>
    /// Returns a new empty list when nothing is linked, so callers can read Count without a null
    /// check.
    /// </summary>
    public List<GSProgressionEventGoal> GetGoalsNeedingCollection()
    {
        List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(schedule.linkingId);
        if (linkedEvents.Count == 0)
            return new List<GSProgressionEventGoal>();

        return linkedEvents[0].GetGoalsNeedingCollection();
    }

    /// <summary>
    /// Returns null when no ProgressionEvent is linked.
    /// </summary>
    public GSProgressionEventGoal GetGoalDataByID(string goalID)
    {
        List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(schedule.linkingId);
        if (linkedEvents.Count == 0)
            return null;

        return linkedEvents[0].GetGoalDataByID(goalID);
    }

    public ProgressionEvent GetLinkedProgressionEvent()
    {
        List<ProgressionEvent> linkedEvents = GSSchedule.GetLinkedEvents<ProgressionEvent>(schedule.linkingId);
        if (linkedEvents.Count == 0)
            return null;

        return linkedEvents[0];
    }

    /// <summary>
    /// Returns string.Empty rather than null when nothing is linked.
    /// </summary>
    public string GetLinkedProgressionEventID()
    {
        ProgressionEvent evt = GetLinkedProgressionEvent();
        return evt != null ? evt.id : string.Empty;
    }

    public LeaderboardEvent GetLinkedLeaderboardEvent()
    {
        List<LeaderboardEvent> linkedEvents = GSSchedule.GetLinkedEvents<LeaderboardEvent>(schedule.linkingId);
        if (linkedEvents.Count == 0)
            return null;

        return linkedEvents[0];
    }

    /// <summary>
    /// Returns string.Empty rather than null when nothing is linked.
    /// </summary>
    public string GetLinkedLeaderboardEventID()
    {
        LeaderboardEvent evt = GetLinkedLeaderboardEvent();
        return evt != null ? evt.id : string.Empty;
    }

    #region ISchedulable
    /// <summary>
    /// These are explicit interface implementations, reachable only through ISchedulable, and each
    /// returns the inherited base value.
    /// </summary>
    string ISchedulable.Title { get { return base.Title; } }
    string ISchedulable.Desc { get { return base.Desc; } }
    string ISchedulable.ActionButtonImage { get { return base.ActionButtonImage; } }
    string ISchedulable.InfoTooltipID { get { return base.InfoTooltipID; } }
    string ISchedulable.RulesTitleText { get { return base.RulesTitleText; } }
    string ISchedulable.RulesTooltipHeaderText { get { return base.RulesTooltipHeaderText; } }
    string ISchedulable.RulesTooltipInfoText { get { return base.RulesTooltipInfoText; } }
    #endregion
}
