/*
 * Runs a leaderboard menu with five views, chosen by the m_State string: the weekly brawl group, a
 * season's world rankings, and an event's personal, guild and guild-member boards. Setup picks the
 * starting view and starts the server fetches. Each response callback merges rows into one of the
 * cached lists and, when its view is showing, calls SetState or SetStateForEvent, which clear the
 * shared ScrollBox2 and refill it from that list. OnScroll, hooked up in OnEnable, pages in more
 * rows as the centred row nears either end of the loaded range. The m_Getting flags keep one
 * request of each kind in flight, and Update rewrites the countdown text every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json;
using System.Text;
using I2.Loc;
using Newtonsoft.Json.Linq;

public class menu_PvpLeaderboard : GameMenu, IGameMenu
{
    // Constant
    private const int MAX_RESPONSE_COUNT = 100;

    // Base List
    private List<LeaderboardUserDataFull> m_WorldRankings = new List<LeaderboardUserDataFull>();
    /// <summary>
    /// Event guild rows; placeholder rows holding only a rank fill the positions above the first
    /// fetched page, so a row's list position matches its rank.
    /// </summary>
    private List<EventRankedItemData> m_EventGuildRankings = new List<EventRankedItemData>();
    /// <summary>
    /// Event player rows, padded with rank-only placeholders in the same way as the guild list, so
    /// previous-page responses can be written in by position.
    /// </summary>
    private List<EventRankedItemData> m_EventPlayerRankings = new List<EventRankedItemData>();
    /// <summary>
    /// Built locally from the current user's guild member list rather than from a server page, and
    /// ranked by event score in PopulateGuildMemberRankings.
    /// </summary>
    private List<EventRankedItemData> m_EventGuildMemberRankings = new List<EventRankedItemData>();

    // Base Ranges
    private int m_WorldRankMin = 0;
    private int m_WorldRankMax = 0;
    /// <summary>
    /// Event windows: Min is the first fetched real row rounded down to a page boundary, and Max is
    /// the rank where the next page request starts, e.g. 200 and 300 after a first page of 100 rows
    /// around rank 237.
    /// </summary>
    private int m_EventGuildMin = 0;
    private int m_EventGuildMax = 0;
    private int m_EventPlayerMin = 0;
    private int m_EventPlayerMax = 0;

    // Base Scores
    private int m_EventGuildRank = 0;
    private int m_EventPlayerRank = 0;
    private int m_EventGuildTrophies = 0;
    private int m_EventPlayerTrophies = 0;

    // Base Time Remaining
    double m_EventSecondsRemaining = double.MaxValue;
    double m_SeasonSecondsRemaining = double.MaxValue;
    long m_BrawlEnd = long.MaxValue;

    // Base Tracking
    bool m_GettingWorldRankings = false;
    bool m_GettingPersonalRankings = false;
    bool m_GettingGuildRankings = false;
    bool m_GettingGuildMemberRankings = false;
    /// <summary>
    /// Set after the first snap to the user's own row; SetStateForEvent then restores the saved
    /// scroll position on later tab switches instead of snapping again.
    /// </summary>
    bool m_SnappedToPersonalEventRank = false;
    bool m_SnappedToGuildEventRank = false;
    /// <summary>
    /// Swallows the one OnScroll call produced by a programmatic scroll or list refill, so that
    /// call does not start paging.
    /// </summary>
    bool m_IgnoreNextScrollEvent = false;
    /// <summary>
    /// Set when a next-page request succeeds with no rows; OnScroll then stops asking for more
    /// pages at the bottom of that board.
    /// </summary>
    bool m_ReachedEventPlayerMax = false;
    bool m_ReachedEventGuildMax = false;

    // Base Misc
    private float m_PersonalVerticalPosition;
    private float m_GuildVerticalPosition;
    /// <summary>
    /// Holds one of the BRAWL, WORLD, PERSONAL, GUILD or GUILDMEMBERS constants.
    /// </summary>
    private string m_State;
    /// <summary>
    /// Season whose world rankings are shown; it stays 0 until Setup is given one or Button_World
    /// fills in the running season.
    /// </summary>
    private int m_SeasonID;
    /// <summary>
    /// First LeaderboardEvent sharing the opened item's linking ID; it is only assigned in Setup's
    /// event branch, so it stays null for the brawl and world views and when no such item is found.
    /// </summary>
    private LeaderboardEvent m_LeaderboardEvent;
    private string m_EventID;
    /// <summary>
    /// True while a world, personal or guild request is pending; the guild member fetch is not
    /// counted. OnScroll does nothing while this is true.
    /// </summary>
    private bool GettingRankings
    {
        get
        {
            return m_GettingWorldRankings || m_GettingPersonalRankings || m_GettingGuildRankings;
        }
    }
    public int GetLeaderboardSeasonID()
    {
        return m_SeasonID;
    }
    public string State
    {
        get { return m_State; }
    }

    // Base Unity UI
    [SerializeField, FormerlySerializedAs("tournamentNameText")]
    private Text m_TournamentNameText;
    [SerializeField]
    private Text m_TournamentDescription;
    [SerializeField, FormerlySerializedAs("tournamentTimerText")]
    private Text m_TournamentTimerText;
    [SerializeField, FormerlySerializedAs("scrollBox")]
    private ScrollBox2 m_ScrollBox;
    [SerializeField, FormerlySerializedAs("leaderboardUserPrefab")]
    private GameObject m_LeaderboardUserPrefab;
    [SerializeField, FormerlySerializedAs("leaderboard")]
    private GameObject m_Leaderboard;
    [SerializeField, FormerlySerializedAs("header")]
    private GameObject m_Header;
    [SerializeField, FormerlySerializedAs("worldTab")]
    private GameObject m_WorldTab;
    [SerializeField]
    private Text m_WorldTabText;
    [SerializeField]
    private Text m_WorldTabSeasonText;
    [SerializeField, FormerlySerializedAs("guildTab")]
    private GameObject m_GuildTab;
    [SerializeField]
    private GameObject m_GuildMembersTab;
    [SerializeField, FormerlySerializedAs("weeklyBrawlTab")]
    private GameObject m_WeeklyBrawlTab;
    [SerializeField, FormerlySerializedAs("eventTab")]
    private GameObject m_EventTab;
    [SerializeField, FormerlySerializedAs("tierBadge")]
    private SpriteSwapper m_TierBadge;
    [SerializeField, FormerlySerializedAs("leaderboardTabParent")]
    private GameObject m_LeaderboardTabParent;
    [SerializeField, FormerlySerializedAs("eventRewardsPopup")]
    private subMenu_EventRewards m_EventRewardsPopup;
    [SerializeField, FormerlySerializedAs("eventTrophyString")]
    private Text m_EventTrophyString;
    [SerializeField, FormerlySerializedAs("eventTrophyCount")]
    private Text m_EventTrophyCount;
    [SerializeField]
    private SpriteSwapper m_EventTrophyImage;

    [SerializeField]
    private UnityEngine.UI.Button m_RewardButton;

    // Base
    public const string BRAWL = "brawl";
    public const string GUILD = "guild";
    public const string PERSONAL = "personal";
    public const string WORLD = "world";
    public const string GUILDMEMBERS = "guildmembers";

    //Base Overrides
    protected override void OnEnable()
    {
        // Paging depends on this subscription, and OnDisable removes it, so a disabled menu gets
        // no scroll events.
        m_ScrollBox.onScroll += OnScroll;

        // Reopens the tab row in case the menu was disabled while the rewards popup had hidden it.
        if (m_LeaderboardTabParent != null)
            m_LeaderboardTabParent.SetActive(true);

        base.OnEnable();
    }

    protected override void OnDisable()
    {
        // Only the scroll box is emptied: the cached lists survive, so the next SetState can
        // refill it without refetching.
        m_ScrollBox.Clear();
        m_ScrollBox.onScroll -= OnScroll;

        base.OnDisable();
    }

    protected override void Update()
    {
        base.Update();

        if (m_State == BRAWL)
        {
            // Seconds left are the brawl's end timestamp minus the current DB time, formatted as
            // days, hours, minutes and seconds. Zero still shows the countdown; only negative
            // values show the ended text.
            m_EventSecondsRemaining = m_BrawlEnd - DBTimeHelper.GetCurrentDBTimestamp();

            if (m_EventSecondsRemaining >= 0.0)
            {
                LocUtil.LocalizeAndAssignText(m_TournamentTimerText, "TXT_SCRIPTS_Brawl_BrawlEnds", new object[] { TimeStringConverter.SecToString((int)m_EventSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters) });
            }
            else
            {
                m_TournamentTimerText.text = ScriptLocalization.TXT_SCRIPTS_Brawl_BrawlEnded;
            }
        }
        else if (m_State == PERSONAL || m_State == GUILD)
        {
            // Event views read the schedule's own remaining time. With no event loaded, the zero
            // default shows the ended text at once, and here zero already counts as ended.
            m_EventSecondsRemaining = 0.0;
            if (m_LeaderboardEvent != null)
                m_EventSecondsRemaining = m_LeaderboardEvent.schedule.timeRemaining.TotalSeconds;

            if (m_EventSecondsRemaining > 0.0)
            {
                LocUtil.LocalizeAndAssignText(m_TournamentTimerText, "TXT_SCRIPTS_Event_EventEnds", new object[] { TimeStringConverter.SecToString((int)m_EventSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters) });
            }
            else
            {
                m_TournamentTimerText.text = ScriptLocalization.TXT_SCRIPTS_Event_EventEnded;
            }
        }
        else if (m_State == WORLD)
        {
            m_SeasonSecondsRemaining = Singleton<BrawlManager>.Instance.GetBrawlCache().season.GetEndTimestamp() - DBTimeHelper.GetCurrentDBTimestamp();

            // The end-of-season text shows both when the season time has run out and when the
            // shown season is not the cached current one, so a past season never shows a
            // countdown.
            if (m_SeasonSecondsRemaining < 0.0 || m_SeasonID != Singleton<BrawlManager>.Instance.GetBrawlCache().season.ID)
            {
                m_TournamentTimerText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Pvp_EndOfSeason;
            }
            else if (m_SeasonSecondsRemaining >= 0.0)
            {
                LocUtil.LocalizeAndAssignText(m_TournamentTimerText, "TXT_UI_ArenaSeason_BrawlSeasonEnds", new object[] { TimeStringConverter.SecToString((int)m_SeasonSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters) });
            }
        }
    }

    // PUBLIC
    public void Setup(ISchedulable eventItem, string state = BRAWL, int seasonID = 0)
    {
        // Stores the requested state and season. The state may be rewritten below when the event
        // hides a tab, and the SetState call at the end renders whichever state results.
        m_State = state;
        m_SeasonID = seasonID;

        if (m_State == BRAWL || m_State == WORLD)
        {
            // State is BRAWL or WORLD here, which GetSeasonWorldRankings requires before it sends;
            // the callback re-renders once the first 100 ranks arrive.
            GetSeasonWorldRankings(m_SeasonID, 0, MAX_RESPONSE_COUNT - 1);
            // The guild tab shows an event's guilds: the arena's board has none.
            m_GuildTab.SetActive(false);
        }
        else if (m_State == PERSONAL || m_State == GUILD)
        {
            m_TournamentNameText.text = LocUtil.Localize(eventItem.Title);
            // Gathers every schedule item sharing the opened item's linking ID, grouped by event
            // type; only the first item of the LeaderboardEvent group is used.
            List<ISchedulable> items = GSSchedule.ByLinkID(eventItem.schedule.linkingId);
            if (items != null)
            {
                Dictionary<GSSchedule.EventType, List<ISchedulable>> parsed = new Dictionary<GSSchedule.EventType, List<ISchedulable>>();

                for (int i = 0; i < items.Count; ++i)
                {
                    // Null entries are skipped, so one missing item does not stop the grouping.
                    if (items[i] == null)
                        continue;

                    if (!parsed.ContainsKey(items[i].schedule.event_type))
                        parsed.Add(items[i].schedule.event_type, new List<ISchedulable>());

                    parsed[items[i].schedule.event_type].Add(items[i]);
                }

                if (parsed.ContainsKey(GSSchedule.EventType.LeaderboardEvent))
                {
                    // The cast holds because the group key is LeaderboardEvent; m_EventID, taken
                    // from its schedule, is the ID that every event request sends.
                    m_LeaderboardEvent = (LeaderboardEvent)parsed[GSSchedule.EventType.LeaderboardEvent].First();
                    m_EventID = m_LeaderboardEvent.schedule.scheduleItemID;

                    // A hidden guild tab redirects a guild request to the personal view, and no
                    // guild page is fetched.
                    if (m_LeaderboardEvent.hideGuild > 0)
                    {
                        m_GuildTab.gameObject.SetActive(false);

                        if (m_State == GUILD)
                            m_State = PERSONAL;
                    }
                    else
                    {
                        GetInitialEventGuildRankingsPage();
                    }

                    // A hidden personal tab redirects a personal request to the guild view when
                    // that tab is visible; when both are hidden, only a warning is logged and the
                    // state stays personal.
                    if (m_LeaderboardEvent.hidePersonal > 0)
                    {
                        m_EventTab.gameObject.SetActive(false);

                        if (m_State == PERSONAL && m_LeaderboardEvent.hideGuild == 0)
                        {
                            m_State = GUILD;
                        }
                        else if (m_State == PERSONAL && m_LeaderboardEvent.hideGuild > 0)
                        {
                            Debug.LogWarning("[PvP Leaderboard] Event appears to hide both Guild and Personal tabs. Sam, what were you thinking???");
                        }
                    }
                    else
                    {
                        // Fetches the personal page and, for users in a guild, the guild member
                        // list; both fill their lists asynchronously.
                        GetInitialEventPersonalRankingsPage();
                        if (BlitzHelper.currentUser.guild != null)
                        {
                            GetGuildMemberRankings();
                        }
                    }
                }
            }
            else
            {
                // With no linked items, the requested event state is still rendered, with empty
                // lists and no event.
                Debug.LogWarning("[menu_PvpLeaderboard] failed to get event data.");
            }
        }

        // Runs before any response has arrived, so the first render shows whatever the cached
        // lists hold; the fetch callbacks render again when their data lands.
        SetState(m_State);
    }

    public void ButtonOpenRewards()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // Hands off to the arena menu's tournament rewards, then closes this menu.
        VillageManager.TryGetMenu<menu_Pvp>().ShowTournamentRewards();
        CloseMenu();
    }

    public void ButtonEventRewards()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        if (m_EventRewardsPopup != null)
        {
            // The popup gets the reward type for the current tab and both cached ranks, which are
            // still 0 if the initial responses have not arrived. The tab row is then hidden until
            // HideEventRewards.
            if (m_State == GUILD)
                m_EventRewardsPopup.SetRewardType(TournamentType.guild);
            else
                m_EventRewardsPopup.SetRewardType(TournamentType.personal);

            m_EventRewardsPopup.SetCurrentRanks(m_EventGuildRank, m_EventPlayerRank);
            m_EventRewardsPopup.Setup(m_LeaderboardEvent);
            m_LeaderboardTabParent.SetActive(false);
        }
    }

    public void HideEventRewards()
    {
        if (m_EventRewardsPopup != null)
        {
            // Each object is null-checked on its own, so a missing popup still lets the tab row
            // come back.
            m_EventRewardsPopup.gameObject.SetActive(false);
        }

        if (m_LeaderboardTabParent != null)
        {
            m_LeaderboardTabParent.SetActive(true);
        }
    }

    public void Button_World()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // The world tab reads the brawl's season, which an event board may not have fetched yet; an
        // event board opens with no season (0) and no world rankings: the running season's are fetched.
        Singleton<BrawlManager>.Instance.GetBrawl(brawl =>
        {
            // A nonzero season given to Setup is kept, so a past season's board stays on that
            // season.
            if (m_SeasonID == 0)
                m_SeasonID = brawl.season.ID;
            // SetState runs before the fetch so that GetSeasonWorldRankings sees WORLD in its
            // state check and actually sends the request.
            SetState(WORLD);
            // World rows are fetched only while the list is empty; later visits reuse
            // m_WorldRankings.
            if (m_WorldRankings.Count == 0)
                GetSeasonWorldRankings(m_SeasonID, 0, MAX_RESPONSE_COUNT - 1);
        });
    }

    public void Button_Guild()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // SetState routes GUILD to SetStateForEvent, which redraws from the cached guild rows
        // without a new request.
        SetState(GUILD);
    }

    public void Button_GuildMembers()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // Shows the locally built member ranking; it stays empty for a user without a guild, since
        // Setup only builds it when a guild exists.
        SetState(GUILDMEMBERS);
    }

    public void Button_Brawl()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // The brawl view asks BrawlManager for the brawl again on every switch and rebuilds its
        // rows in SetupBrawl.
        SetState(BRAWL);
    }

    public void Button_Event()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // Redraws from the cached player rows and snaps to the user's row on the first visit.
        SetState(PERSONAL);
    }

    // PRIVATE
    private void GetWorldRankings(int minRank, int maxRank, Action onComplete = null)
    {
        // Non-season version of the world fetch: it sends the world PvP rankings request for
        // minRank to maxRank and merges the rows in the same way as GetSeasonWorldRankings.
        if (m_GettingWorldRankings)
        {
            return;
        }
        m_GettingWorldRankings = true;

        // The request is sent only while the brawl or world view is active.
        if (m_State == BRAWL || m_State == WORLD)
        {
            ServerManager.Instance.SendMSG_getWorldPVPRankings(minRank, maxRank, (ServerObjects.ServerObj_Response resp) =>
            {
                if (resp.success && resp.leaderboardUsers != null && resp.leaderboardUsers.Count > 0)
                {
                    // Rows that arrive with tier 0 get a tier looked up from the user's trophy
                    // count; rows with a nonzero tier keep it.
                    resp.leaderboardUsers.ForEach((x) => { if (x.tier == 0) x.tier = DB.PvpDB.GetPVPTierByTrophyCount(x.user.trophies).ID; });
                    m_WorldRankings.AddRange(resp.leaderboardUsers);

                    // Appending and then sorting by rank puts pages into rank order in whatever
                    // order they arrive; index is then rewritten to list position, so after pages
                    // of 100 and 50 rows the indexes run 0 to 149.
                    m_WorldRankings.Sort((x, y) => { return x.user.rank.CompareTo(y.user.rank); });

                    for (int i = 0; i < m_WorldRankings.Count; i++)
                    {
                        m_WorldRankings[i].index = i;
                    }

                    // Widens the known window; m_WorldRankMax is the value OnScroll measures the
                    // centred row against.
                    m_WorldRankMin = Mathf.Min(m_WorldRankMin, minRank);
                    m_WorldRankMax = Mathf.Max(m_WorldRankMax, maxRank);

                    // Re-renders the current view, which refills the scroll box from the whole
                    // merged list.
                    SetState(m_State);

                    m_GettingWorldRankings = false;

                    if (onComplete != null)
                        onComplete();
                }
            });
        }
    }

    private void GetSeasonWorldRankings(int seasonID, int minRank, int maxRank, Action onComplete = null)
    {
        // Season version of the world fetch. It also clears the flag and calls onComplete on a
        // failed or empty response, and that call is what resets OnScroll's waitingForServer.
        if (m_GettingWorldRankings)
        {
            return;
        }
        m_GettingWorldRankings = true;

        if (m_State == BRAWL || m_State == WORLD)
        {
            // The seasonID argument selects which season's rankings come back, so past seasons can
            // be browsed.
            ServerManager.Instance.SendMSG_getBigBrawlRankings(seasonID, minRank, maxRank, (ServerObjects.ServerObj_Response resp) =>
            {
                if (resp.success && resp.leaderboardUsers != null && resp.leaderboardUsers.Count > 0)
                {
                    resp.leaderboardUsers.ForEach((x) => { if (x.tier == 0) x.tier = DB.PvpDB.GetPVPTierByTrophyCount(x.user.trophies).ID; });
                    m_WorldRankings.AddRange(resp.leaderboardUsers);

                    m_WorldRankings.Sort((x, y) => { return x.user.rank.CompareTo(y.user.rank); });

                    for (int i = 0; i < m_WorldRankings.Count; i++)
                    {
                        m_WorldRankings[i].index = i;
                    }

                    m_WorldRankMin = Mathf.Min(m_WorldRankMin, minRank);
                    m_WorldRankMax = Mathf.Max(m_WorldRankMax, maxRank);

                    SetState(m_State);

                    m_GettingWorldRankings = false;

                    if (onComplete != null)
                        onComplete();
                }
                else
                {
                    // Without this reset, a page past the last rank would leave world paging
                    // blocked for good.
                    m_GettingWorldRankings = false;

                    if (onComplete != null)
                        onComplete();
                }
            });
        }
    }

    private void GetInitialEventPersonalRankingsPage()
    {
        // Requests the page around the user's own rank; the response carries that page's rows plus
        // the user's rank and points.
        if (m_GettingPersonalRankings)
        {
            return;
        }
        m_GettingPersonalRankings = true;

        ServerManager.Instance.SendMSG_GetEventPlayerLeaderboardAtUserRange(m_EventID, (ServerObjects.ServerObj_Response response) =>
        {
            if (response != null && response.success && response.users != null && response.users.Count > 0)
            {
                LeaderboardEvent.UpdateEntries(m_EventID, response);

                // Rounds the user's rank down to a page boundary: rank 237 gives newMin 200, and
                // with 100 rows back newMax is 300, where the next page request starts.
                int newMin = response.user_rank - (response.user_rank % MAX_RESPONSE_COUNT);
                int newMax = newMin + response.users.Count;

                List<EventRankedItemData> newResults = new List<EventRankedItemData>(response.users.Count);

                // Insert some blank data to make sure we retain accurate rank
                for (int i = 0; i < newMin; i++)
                {
                    // Each placeholder gets an empty user with rank i + 1, so with newMin 200 the
                    // list gets ranks 1 to 200 ahead of the fetched rows;
                    // GetPreviousEventPersonalRankingsPage later fills these objects in place.
                    EventRankedItemData itemData = new EventRankedItemData();
                    itemData.user = new ServerObjects.LeaderboardUser();
                    itemData.user.rank = i + 1;
                    itemData.eventID = m_EventID;

                    newResults.Add(itemData);
                }

                for (int i = 0; i < response.users.Count; i++)
                {
                    EventRankedItemData itemData = new EventRankedItemData();
                    itemData.user = response.users[i];
                    itemData.eventID = m_EventID;

                    newResults.Add(itemData);
                }

                // Appended and then sorted by rank, so placeholders and real rows share one list
                // in rank order.
                m_EventPlayerRankings.AddRange(newResults);

                m_EventPlayerRankings.Sort(delegate(EventRankedItemData x, EventRankedItemData y) {
                    return x.user.rank.CompareTo(y.user.rank);
                });

                // Sets the window rather than widening it: this page is the starting point for
                // paging in both directions.
                m_EventPlayerMin = newMin;
                m_EventPlayerMax = newMax;

                m_EventPlayerRank = response.user_rank;
                m_EventPlayerTrophies = response.user_points;

                // Renders and snaps only when the personal view is showing; otherwise the rows
                // wait in the list until that tab is picked.
                if (m_State == PERSONAL)
                {
                    SetState(m_State);
                    SnapToPersonalEventRank();
                }
            }
            // Cleared whatever the outcome, so a failed first page does not leave personal paging
            // blocked.
            m_GettingPersonalRankings = false;
        });
    }

    private void GetGuildMemberRankings()
    {
        if (m_GettingGuildMemberRankings)
        {
            return;
        }
        m_GettingGuildMemberRankings = true;

        // Uses the cached member list when one exists; otherwise it asks GuildManager for the
        // local guild info and stores the returned members before building rows.
        if (BlitzHelper.currentUser.guild != null && BlitzHelper.currentUser.guild.guildInfo != null && BlitzHelper.currentUser.guild.guildInfo.guildMembers != null)
        {
            PopulateGuildMemberRankings();
        }
        else
        {
            Singleton<GuildManager>.Instance.GetLocalGuildInfo(false, true, false, false, true, (ServerObjects.ServerObj_Response resp) =>
            {
                if (resp != null && resp.success)
                {
                    BlitzHelper.currentUser.guild.PopulateFromGuildInfo(resp.guildInfo);

                    if (resp.guildMembers != null)
                    {
                        // A new list copies the response's members into the cached guild info,
                        // which is where PopulateGuildMemberRankings reads them.
                        BlitzHelper.currentUser.guild.guildInfo.guildMembers = new List<ServerObjects.GuildMemberEntry>(resp.guildMembers);
                    }

                    PopulateGuildMemberRankings();
                }
            });
        }
    }

    private void PopulateGuildMemberRankings()
    {
        // With no member list yet, the flag is cleared and GetGuildMemberRankings runs again,
        // which requests the guild info again.
        if (BlitzHelper.currentUser.guild.guildInfo == null || BlitzHelper.currentUser.guild.guildInfo.guildMembers == null)
        {
            m_GettingGuildMemberRankings = false;
            GetGuildMemberRankings();
            return;
        }

        // Each member becomes a row that carries the guild's flag and name, and has the member's
        // event score as its points.
        List<EventRankedItemData> temp = new List<EventRankedItemData>(BlitzHelper.currentUser.guild.guildInfo.guildMembers.Count);

        foreach (ServerObjects.GuildMemberEntry entry in BlitzHelper.currentUser.guild.guildInfo.guildMembers)
        {
            EventRankedItemData itemData = new EventRankedItemData();

            // eventID is filled only when an event has been loaded.
            if (m_LeaderboardEvent != null)
                itemData.eventID = m_LeaderboardEvent.id;

            itemData.user = new ServerObjects.LeaderboardUser();
            itemData.user.avatarID = entry.avatarClassID;
            itemData.user.guild_info = new ServerObjects.LeaderboardUser.GuildInfo();
            itemData.user.guild_info.guildFlag = BlitzHelper.currentUser.guild.guildInfo.flag;
            itemData.user.guild_info.guildName = BlitzHelper.currentUser.guild.guildInfo.name;
            itemData.user.level = entry.level;
            itemData.user.points = entry.eventScore;
            itemData.user.userID = entry.userID;
            itemData.user.username = entry.username;

            temp.Add(itemData);
        }

        // Sort
        temp = temp.OrderByDescending(o => o.user.points).ToList();

        // Dense ranking: a row gets a new rank only when its points fall below the previous row's,
        // so scores 500, 500, 300 rank 1, 1, 2. Starting at int.MaxValue gives the first row rank
        // 1 for any lower score.
        int previousValue = int.MaxValue;
        int nextRank = 0;

        foreach (EventRankedItemData itemData in temp)
        {
            if (itemData.user.points < previousValue)
                nextRank++;
            
            previousValue = itemData.user.points;
            itemData.user.rank = nextRank;
        }

        // Appended to the member list, which SetStateForEvent shows when the guild members tab is
        // picked.
        m_EventGuildMemberRankings.AddRange(temp);
        m_GettingGuildMemberRankings = false;
    }

    private void SnapToPersonalEventRank()
    {
        // Snaps at most once. The flag is set only by an attempt made in the personal or guild
        // members view while player rows are loaded; otherwise a later call can still snap.
        if (m_SnappedToPersonalEventRank)
        {
            return;
        }

        if ((m_State == PERSONAL || m_State == GUILDMEMBERS) && m_EventPlayerRankings.Count > 0)
        {
            // Index -1 means the user's row is not among the scroll box items, so the view stays
            // where it is, though the flag is still set.
            int index = GetUserScrollBoxIndex();
            if (index >= 0)
            {
                // Set before scrolling so the scroll event this causes is ignored and does not
                // start paging.
                m_IgnoreNextScrollEvent = true;
                m_ScrollBox.ScrollToIndex(index);
            }
            // Read after the scroll, so a later return to this tab restores the snapped position.
            m_PersonalVerticalPosition = m_ScrollBox.scrollRect.verticalNormalizedPosition;

            m_SnappedToPersonalEventRank = true;
        }
    }

    private int GetUserScrollBoxIndex()
    {
        // Searches the rows currently in the scroll box, not the cached lists: only event rows
        // whose user ID equals the current user's match, and FindIndex returns the first match's
        // position.
        Predicate<ScrollBox2DataSource> lookfor = delegate (ScrollBox2DataSource data) {
            EventRankedItemData data2 = data as EventRankedItemData;
            if (data2 != null)
                return data2.user != null && data2.user.userID == BlitzHelper.currentUser.ID;

            return false;
        };
        return m_ScrollBox.FindIndex(lookfor);
    }
    
    private void GetPreviousEventPersonalRankingsPage()
    {
        if (m_GettingPersonalRankings)
        {
            return;
        }
        m_GettingPersonalRankings = true;

        // One page above the current window, floored at 0: with m_EventPlayerMin 200 it asks from
        // 100, and from 50 it asks from 0.
        int minRank = Mathf.Max(0, m_EventPlayerMin - MAX_RESPONSE_COUNT);
        ServerManager.Instance.SendMSG_GetEventPlayerLeaderboard(m_EventID, minRank, (ServerObjects.ServerObj_Response response) =>
        {
            if (response != null && response.success && response.users != null && response.users.Count > 0)
            {
                LeaderboardEvent.UpdateEntries(m_EventID, response);

                for (int i = 0; i < response.users.Count; ++i)
                {
                    // This overwrites the placeholder rows created by the initial page, reading
                    // them by list position. Position i + minRank in the player list holds the
                    // row for that rank.
                    EventRankedItemData itemData = m_EventPlayerRankings[i + minRank];
                    itemData.user = response.users[i];
                }

                // Moves the window's top; once this reaches 0, OnScroll stops asking for earlier
                // pages.
                m_EventPlayerMin = minRank;
            }
            m_GettingPersonalRankings = false;
        });
    }

    private void GetNextEventPersonalRankingsPage()
    {
        if (m_GettingPersonalRankings)
        {
            return;
        }
        m_GettingPersonalRankings = true;

        // Starts at m_EventPlayerMax, the rank just past the loaded rows, e.g. 300 after a first
        // page covering 200 to 300.
        ServerManager.Instance.SendMSG_GetEventPlayerLeaderboard(m_EventID, m_EventPlayerMax, (ServerObjects.ServerObj_Response response) =>
        {
            if (response != null && response.success)
            {
                if (response.users != null && response.users.Count > 0)
                {
                    LeaderboardEvent.UpdateEntries(m_EventID, response);

                    List<EventRankedItemData> newResults = new List<EventRankedItemData>();
                    for (int i = 0; i < response.users.Count; ++i)
                    {
                        EventRankedItemData itemData = new EventRankedItemData();
                        itemData.user = response.users[i];
                        itemData.eventID = m_EventID;
                        newResults.Add(itemData);
                    }

                    // Only the new page is sorted; appending it after the loaded rows keeps the
                    // list in rank order when its ranks all follow theirs.
                    newResults.Sort(delegate (EventRankedItemData x, EventRankedItemData y) {
                        return x.user.rank.CompareTo(y.user.rank);
                    });
                    m_EventPlayerRankings.AddRange(newResults);
                    // Unlike a state switch, the scroll box is not cleared here; the new rows are
                    // added to what it already shows.
                    m_ScrollBox.AddItems(newResults, m_LeaderboardUserPrefab, false);
                    // Grows by the rows actually returned, so a short last page of 37 rows moves
                    // Max by 37.
                    m_EventPlayerMax += response.users.Count;
                }
                else
                {
                    m_ReachedEventPlayerMax = true;
                }
            }
            m_GettingPersonalRankings = false;
        });
    }

    private void GetInitialEventGuildRankingsPage()
    {
        if (m_GettingGuildRankings)
        {
            return;
        }
        m_GettingGuildRankings = true;

        ServerManager.Instance.SendMSG_GetEventGuildLeaderboardAtUserRange(m_EventID, (ServerObjects.ServerObj_Response response) =>
        {
            if (response != null && response.success && response.guilds != null && response.guilds.Count > 0)
            {
                LeaderboardEvent.UpdateEntries(m_EventID, response);

                // Same page alignment as the personal board, but from the guild's rank: guild rank
                // 42 gives newMin 0, so no placeholders are added.
                int newMin = response.guild_rank - (response.guild_rank % MAX_RESPONSE_COUNT);
                int newMax = newMin + response.guilds.Count;

                List<EventRankedItemData> newResults = new List<EventRankedItemData>(response.guilds.Count);

                // Insert some blank data to make sure we retain accurate rank
                for (int i = 0; i < newMin; i++)
                {
                    EventRankedItemData itemData = new EventRankedItemData();
                    itemData.guild = new ServerObjects.LeaderboardGuild();
                    // Guild placeholders carry only a guild with a rank, so GetGuildScrollBoxIndex
                    // never matches them unless the guild ID check does.
                    itemData.guild.rank = i + 1;
                    itemData.eventID = m_EventID;

                    newResults.Add(itemData);
                }

                for (int i = 0; i < response.guilds.Count; i++)
                {
                    EventRankedItemData itemData = new EventRankedItemData();
                    itemData.guild = response.guilds[i];
                    itemData.eventID = m_EventID;

                    newResults.Add(itemData);
                }

                m_EventGuildRankings.AddRange(newResults);

                m_EventGuildRankings.Sort(delegate(EventRankedItemData x, EventRankedItemData y) {
                    return x.guild.rank.CompareTo(y.guild.rank);
                });

                m_EventGuildMin = newMin;
                m_EventGuildMax = newMax;

                m_EventGuildRank = response.guild_rank;
                m_EventGuildTrophies = response.guild_points;

                // Only the guild view is redrawn here; SetStateForEvent then calls
                // SnapToGuildEventRank on the first visit.
                if (m_State == GUILD)
                {
                    SetStateForEvent(m_State);
                }
            }
            m_GettingGuildRankings = false;
        });
    }

    private void SnapToGuildEventRank()
    {
        if (m_SnappedToGuildEventRank)
        {
            return;
        }

        // Snaps only in the guild view with guild rows loaded; the flag is not set otherwise, so a
        // later visit can still snap.
        if (m_State == GUILD && m_EventGuildRankings.Count > 0)
        {
            int index = GetGuildScrollBoxIndex();
            if (index >= 0)
            {
                m_IgnoreNextScrollEvent = true;
                m_ScrollBox.ScrollToIndex(index);
            }
            m_GuildVerticalPosition = m_ScrollBox.scrollRect.verticalNormalizedPosition;

            m_SnappedToGuildEventRank = true;
        }
    }

    private int GetGuildScrollBoxIndex()
    {
        // A user without a guild (ID 0 or less) has no row to look for.
        if (BlitzHelper.currentUser.guildId <= 0)
            return -1;

        Predicate<ScrollBox2DataSource> lookfor = delegate (ScrollBox2DataSource data) {
            EventRankedItemData data2 = data as EventRankedItemData;
            if (data2 != null)
                return data2.guild != null && data2.guild.guildID == BlitzHelper.currentUser.guildId;

            return false;
        };
        return m_ScrollBox.FindIndex(lookfor);
    }

    private void GetPreviousEventGuildRankingsPage()
    {
        if (m_GettingGuildRankings)
        {
            return;
        }
        m_GettingGuildRankings = true;

        // One guild page above the window, floored at 0: from 300 it asks from 200.
        int minRank = Mathf.Max(0, m_EventGuildMin - MAX_RESPONSE_COUNT);
        ServerManager.Instance.SendMSG_GetEventGuildLeaderboard(m_EventID, minRank, (ServerObjects.ServerObj_Response response) =>
        {
            if (response != null && response.success && response.guilds != null && response.guilds.Count > 0)
            {
                LeaderboardEvent.UpdateEntries(m_EventID, response);

                for (int i = 0; i < response.guilds.Count; ++i)
                {
                    // This fills guild placeholder rows by list position. Position i + minRank in the
                    // guild list holds the row for that rank.
                    EventRankedItemData itemData = m_EventGuildRankings[i + minRank];
                    itemData.guild = response.guilds[i];
                }

                m_EventGuildMin = minRank;
            }
            m_GettingGuildRankings = false;
        });
    }

    private void GetNextEventGuildRankingsPage()
    {
        if (m_GettingGuildRankings)
        {
            return;
        }
        m_GettingGuildRankings = true;

        // Asks from m_EventGuildMax, the rank just past the loaded guild rows.
        ServerManager.Instance.SendMSG_GetEventGuildLeaderboard(m_EventID, m_EventGuildMax, (ServerObjects.ServerObj_Response response) =>
        {
            if (response != null && response.success)
            {
                if (response.guilds != null && response.guilds.Count > 0)
                {
                    LeaderboardEvent.UpdateEntries(m_EventID, response);

                    List<EventRankedItemData> newResults = new List<EventRankedItemData>();
                    for (int i = 0; i < response.guilds.Count; ++i)
                    {
                        EventRankedItemData itemData = new EventRankedItemData();
                        itemData.guild = response.guilds[i];
                        itemData.eventID = m_EventID;
                        newResults.Add(itemData);
                    }

                    newResults.Sort(delegate (EventRankedItemData x, EventRankedItemData y) {
                        return x.guild.rank.CompareTo(y.guild.rank);
                    });
                    
                    m_EventGuildRankings.AddRange(newResults);
                    m_ScrollBox.AddItems(newResults, m_LeaderboardUserPrefab, false);
                    m_EventGuildMax += response.guilds.Count;
                }
                else
                {
                    // An empty but successful page marks the end of the guild board, and OnScroll
                    // stops asking for more.
                    m_ReachedEventGuildMax = true;
                }
            }
            m_GettingGuildRankings = false;
        });
    }

    private void SetupBrawl(Brawl brawl)
    {
        Brawl prevBrawlData = null;

        // Loads the brawl JSON that an earlier call saved under the PrevBrawl key, if any.
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("PrevBrawl", string.Empty)))
        {
            prevBrawlData = JsonConvert.DeserializeObject<Brawl>(PlayerPrefs.GetString("PrevBrawl", string.Empty));
            Debug.Log("prev tourny data found!");
        }

        if (brawl != null)
        {
            // Title text and badge sprite both come from the brawl's tier.
            LocUtil.LocalizeAndAssignText(m_TournamentNameText, "TXT_SCRIPTS_League_TierLeague", new object[] { DB.PvpDB.GetPVPTier(brawl.tier).localizedName });
            if (m_TierBadge != null)
            {
                m_TierBadge.SetSprite(DB.PvpDB.GetLeagueAccountBadge( brawl.tier), false);
            }
            // Update counts down from this end timestamp while the brawl view is showing.
            m_BrawlEnd = brawl.end;
            int currentUserIndex = 0;

            if (brawl.users != null)
            {
                List<LeaderboardUserDataFull> leaderboardUserList = new List<LeaderboardUserDataFull>(brawl.users.Count);

                for (int i = 0; i < brawl.users.Count; i++)
                {
                    // Every row takes the brawl's tier, and the whole group is added in one call,
                    // which is why OnScroll never pages this view.
                    LeaderboardUserDataFull leaderboardUser = new LeaderboardUserDataFull();

                    leaderboardUser.user = brawl.users[i];
                    leaderboardUser.tier = brawl.tier;
                    leaderboardUser.index = 1;
                    leaderboardUserList.Add(leaderboardUser);

                    if (brawl.users[i].userID == BlitzHelper.currentUser.ID)
                    {
                        currentUserIndex = i;
                    }
                }
                m_ScrollBox.AddItems(leaderboardUserList, m_LeaderboardUserPrefab, true);
            }
        }
        // Saves the current brawl as JSON under the same key, so the next call finds it.
        string jsonBrawl = JsonConvert.SerializeObject(brawl);
        if (!string.IsNullOrEmpty(jsonBrawl))
        {
            PlayerPrefs.SetString("PrevBrawl", jsonBrawl);
        }
    }

    void OnScroll(ScrollBox2DataSource centerItem)
    {
        // if we're not scrolling, try to load some stuffs if we're near the end
        if (m_State == BRAWL || GettingRankings)
        {
            // Brawl rows are all loaded at once, and any pending request blocks new ones.
            return;
        }
        else if (m_IgnoreNextScrollEvent == true)
        {
            // Consumes the flag set before a programmatic scroll or refill, so that event does not
            // page.
            m_IgnoreNextScrollEvent = false;
            return;
        }

        if (m_State == WORLD)
        {
            LeaderboardUserDataFull itemData = centerItem as LeaderboardUserDataFull;
            // Pages forward when the centred row is within 25 ranks of m_WorldRankMax: with a max
            // of 99 and rank 80 it asks for 100 to 149, half a page.
            if (itemData != null && !waitingForServer && (m_WorldRankMax - itemData.user.rank < 25))
            {
                // waitingForServer is cleared by the onComplete callback, which
                // GetSeasonWorldRankings calls on both success and failure.
                waitingForServer = true;
                if (m_WorldRankMax != 0)
                {
                    m_WorldRankMin = m_WorldRankMax + 1;
                    m_WorldRankMax = m_WorldRankMax + MAX_RESPONSE_COUNT / 2;
                }

                GetSeasonWorldRankings(m_SeasonID, m_WorldRankMin, m_WorldRankMax, () => { waitingForServer = false; });
            }
        }
        else if (m_State == PERSONAL || m_State == GUILD)
        {
            // One branch serves both event boards: a row with a user pages the personal list, a
            // row with a guild pages the guild list.
            EventRankedItemData personalData = centerItem as EventRankedItemData;
            if (personalData != null && personalData.user != null)
            {
                // Earlier pages come first: with Min 200 and a centred index of 210 (10 below 25)
                // a previous page is requested; otherwise a next page is asked for when within 25
                // of Max and the end has not been reached.
                if (m_EventPlayerMin > 0 && personalData.index - m_EventPlayerMin < 25)
                {
                    GetPreviousEventPersonalRankingsPage();
                }
                else if (!m_ReachedEventPlayerMax && (m_EventPlayerMax - personalData.index < 25))
                {
                    GetNextEventPersonalRankingsPage();
                }
            }
            else if (personalData != null && personalData.guild != null)
            {
                if (m_EventGuildMin > 0 && personalData.index - m_EventGuildMin < 25)
                {
                    GetPreviousEventGuildRankingsPage();
                }
                else if (!m_ReachedEventGuildMax && (m_EventGuildMax - personalData.index < 25))
                {
                    GetNextEventGuildRankingsPage();
                }
            }
        }
    }

    private void SetState(string state)
    {
        // Sets the chrome for the chosen state, then refills the scroll box for WORLD and BRAWL;
        // the event states are handled entirely by SetStateForEvent.
        m_State = state;

        if (state == BRAWL)
        {
            m_TierBadge.gameObject.SetActive(true);
            m_RewardButton.gameObject.SetActive(true);

            m_TournamentDescription.gameObject.SetActive(false);

            // The chosen tab moves to the end of its parent's children, which Unity UI draws on
            // top, and is tinted white; the others move to the front and turn grey.
            Dictionary<string, GameObject> tabsInfo = new Dictionary<string, GameObject>() {
                { GUILD, m_GuildTab },
                { WORLD, m_WorldTab },
                { BRAWL, m_WeeklyBrawlTab },
            };

            foreach (KeyValuePair<string, GameObject> tabInfo in tabsInfo)
            {
                if (state == tabInfo.Key)
                {
                    tabInfo.Value.transform.SetAsLastSibling();
                    UnityEngine.UI.Image image = tabInfo.Value.GetComponentInChildren<UnityEngine.UI.Image>();
                    if (image != null)
                    {
                        image.color = Color.white;
                    }
                }
                else
                {
                    tabInfo.Value.transform.SetAsFirstSibling();
                    UnityEngine.UI.Image image = tabInfo.Value.GetComponentInChildren<UnityEngine.UI.Image>();
                    if (image != null)
                    {
                        image.color = Color.grey;
                    }
                }
            }

            // State is BRAWL in this branch, so the header shows and the list's top offset is set
            // to -129, clearing room for it.
            m_Header.SetActive(state == BRAWL);

            RectTransform rect = m_Leaderboard.GetComponent<RectTransform>();
            rect.offsetMax = new Vector2(rect.offsetMax.x, state == BRAWL ? -129.0f : -50.0f);
        }
        else if (state == WORLD)
        {
            m_TierBadge.gameObject.SetActive(false);

            //World is labeled as Season on the CTA
            Brawl currentBrawl = Singleton<BrawlManager>.Instance.GetBrawlCache();

            // The title shows the season number in the localized season string.
            LocUtil.LocalizeAndAssignText(m_TournamentNameText, "TXT_UI_ArenaSeason_WorldSeason", new object[] { m_SeasonID });
            LocUtil.LocalizeAndAssignText(m_TournamentDescription, "TXT_UI_ArenaSeason_EarnRewardsEachMonth");
            m_TournamentDescription.gameObject.SetActive(true);

            // The reward button shows only for the season that the cached brawl reports as
            // current.
            if (m_SeasonID == currentBrawl.season.ID)
            {
                m_RewardButton.gameObject.SetActive(true);
            }
            else
            {
                //don't show season rewards on the past seasons
                m_RewardButton.gameObject.SetActive(false);
            }

            Dictionary<string, GameObject> tabsInfo = new Dictionary<string, GameObject>() {
                { GUILD, m_GuildTab },
                { WORLD, m_WorldTab },
                { BRAWL, m_WeeklyBrawlTab },
            };

            foreach (KeyValuePair<string, GameObject> tabInfo in tabsInfo)
            {
                if (state == tabInfo.Key)
                {
                    tabInfo.Value.transform.SetAsLastSibling();
                    UnityEngine.UI.Image image = tabInfo.Value.GetComponentInChildren<UnityEngine.UI.Image>();
                    if (image != null)
                    {
                        image.color = Color.white;
                    }
                }
                else
                {
                    tabInfo.Value.transform.SetAsFirstSibling();
                    UnityEngine.UI.Image image = tabInfo.Value.GetComponentInChildren<UnityEngine.UI.Image>();
                    if (image != null)
                    {
                        image.color = Color.grey;
                    }
                }
            }

            // The plain world label shows in this view and the season label is hidden.
            m_WorldTabSeasonText.gameObject.SetActive(false);
            m_WorldTabText.gameObject.SetActive(true);

            // State is WORLD in this branch, so the header shows and the top offset below becomes
            // -129.
            m_Header.SetActive(state == WORLD);

            RectTransform rect = m_Leaderboard.GetComponent<RectTransform>();
            rect.offsetMax = new Vector2(rect.offsetMax.x, state == WORLD ? -129.0f : -50.0f);
        }
        else if (state == PERSONAL || state == GUILD || state == GUILDMEMBERS)
        {
            SetStateForEvent(state);
        }

        // Only do the actual display once per state change
        if (state == WORLD)
        {
            // Refills from the whole cached world list; each world fetch callback lands here
            // again, so every page redraws the full list.
            m_ScrollBox.Clear();
            m_ScrollBox.AddItems(m_WorldRankings, m_LeaderboardUserPrefab, false);
        }
        else if (state == BRAWL)
        {
            m_ScrollBox.Clear();
            // The brawl view has no cached list: its rows come from the brawl that GetBrawl
            // returns, built in SetupBrawl.
            Singleton<BrawlManager>.Instance.GetBrawl((Brawl brawl) =>
            {
                SetupBrawl(brawl);
            });
        }
    }

    private void SetStateForEvent(string state)
    {
        // Highlights the event tab for the state, clears the list, sets the trophy caption and
        // count, and refills from the matching cached list. It then restores the saved scroll
        // position, or on the first visit snaps to the user's row.
        Dictionary<string, GameObject> tabsInfo = new Dictionary<string, GameObject>() {
            { PERSONAL, m_EventTab },
            { GUILD, m_GuildTab },
        };

        // The guild members tab joins the highlight set, and is made visible, only for users in a
        // guild.
        if (BlitzHelper.currentUser.guild != null)
        {
            tabsInfo.Add(GUILDMEMBERS, m_GuildMembersTab);

            m_GuildMembersTab.SetActive(true);
        }

        foreach (KeyValuePair<string, GameObject> tabInfo in tabsInfo)
        {
            if (state == tabInfo.Key)
            {
                tabInfo.Value.transform.SetAsLastSibling();
                UnityEngine.UI.Image image = tabInfo.Value.GetComponentInChildren<UnityEngine.UI.Image>();
                if (image != null)
                {
                    image.color = Color.white;
                }
            }
            else
            {
                tabInfo.Value.transform.SetAsFirstSibling();
                UnityEngine.UI.Image image = tabInfo.Value.GetComponentInChildren<UnityEngine.UI.Image>();
                if (image != null)
                {
                    image.color = Color.grey;
                }
            }
        }

        m_Header.SetActive(true);

        RectTransform rect = m_Leaderboard.GetComponent<RectTransform>();
        // Event views always show the header, so the list's top offset is fixed at -129.
        rect.offsetMax = new Vector2(rect.offsetMax.x, -129.0f);

        m_ScrollBox.Clear();

        if (state == PERSONAL || state == GUILD || state == GUILDMEMBERS)
        {
            if (m_EventTrophyImage != null && m_LeaderboardEvent != null)
            {   
                m_EventTrophyImage.SetSprite(m_LeaderboardEvent.pointsImage, false);
            }

            if (state == PERSONAL)
            {   
                if (m_LeaderboardEvent != null)
                {
                    // Uses the event's own caption key when one is loaded, and the fixed key
                    // otherwise.
                    LocUtil.LocalizeAndAssignText(m_EventTrophyString, m_LeaderboardEvent.personalPointsText);
                }
                else
                {
                    LocUtil.LocalizeAndAssignText(m_EventTrophyString, "TXT_SCRIPTS_Event_YourTrophies");
                }
                // Saves the position being left into m_GuildVerticalPosition before the list is
                // replaced.
                m_GuildVerticalPosition = m_ScrollBox.scrollRect.verticalNormalizedPosition;

                m_EventTrophyCount.text = m_EventPlayerTrophies.ToString();

                m_ScrollBox.Clear();

                // Set before AddItems so the scroll event from refilling does not page, and set
                // again before a saved position is restored.
                m_IgnoreNextScrollEvent = true;
                m_ScrollBox.AddItems(m_EventPlayerRankings, m_LeaderboardUserPrefab, false);
                
                if (m_SnappedToPersonalEventRank)
                {
                    m_IgnoreNextScrollEvent = true;
                    m_ScrollBox.scrollRect.verticalNormalizedPosition = m_PersonalVerticalPosition;
                }
                else
                {
                    SnapToPersonalEventRank();
                }
            }
            else if (state == GUILD)
            {
                if (m_LeaderboardEvent != null)
                {
                    LocUtil.LocalizeAndAssignText(m_EventTrophyString, m_LeaderboardEvent.sharedPointsText);
                }
                else
                {
                    LocUtil.LocalizeAndAssignText(m_EventTrophyString, "TXT_SCRIPTS_Event_GuildTrophies");
                }
                // The position being left is stored in m_PersonalVerticalPosition.
                m_PersonalVerticalPosition = m_ScrollBox.scrollRect.verticalNormalizedPosition;

                // Shows the guild's points from the initial guild page, not the user's own.
                m_EventTrophyCount.text = m_EventGuildTrophies.ToString();

                m_ScrollBox.Clear();

                m_IgnoreNextScrollEvent = true;
                m_ScrollBox.AddItems(m_EventGuildRankings, m_LeaderboardUserPrefab, false);

                if (m_SnappedToGuildEventRank)
                {
                    m_IgnoreNextScrollEvent = true;
                    m_ScrollBox.scrollRect.verticalNormalizedPosition = m_GuildVerticalPosition;
                }
                else
                {
                    SnapToGuildEventRank();
                }
            }
            else if (state == GUILDMEMBERS)
            {
                if (m_LeaderboardEvent != null)
                {
                    LocUtil.LocalizeAndAssignText(m_EventTrophyString, m_LeaderboardEvent.sharedPointsText);
                }
                else
                {
                    LocUtil.LocalizeAndAssignText(m_EventTrophyString, "TXT_SCRIPTS_Event_GuildTrophies");
                }
                m_GuildVerticalPosition = m_ScrollBox.scrollRect.verticalNormalizedPosition;

                // The member view also shows the guild total, not the member's own score.
                m_EventTrophyCount.text = m_EventGuildTrophies.ToString();

                m_ScrollBox.Clear();

                m_IgnoreNextScrollEvent = true;
                m_ScrollBox.AddItems(m_EventGuildMemberRankings, m_LeaderboardUserPrefab, false);

                // The member view shares the personal snap flag and position;
                // SnapToPersonalEventRank accepts GUILDMEMBERS and searches the scroll box, which
                // now holds member rows, so it finds the user's member row.
                if (m_SnappedToPersonalEventRank)
                {
                    m_IgnoreNextScrollEvent = true;
                    m_ScrollBox.scrollRect.verticalNormalizedPosition = m_PersonalVerticalPosition;
                }
                else
                {
                    SnapToPersonalEventRank();
                }
            }
        }
    }

    /// <summary>
    /// Set by OnScroll while a world page request is pending and cleared by that request's
    /// onComplete; it is separate from m_GettingWorldRankings.
    /// </summary>
    bool waitingForServer;
    public void ChangeTopConfig()
    {
        // Passes false for all ten top bar flags with the default readout category, and does
        // nothing when no VillageManager instance exists.
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
        }
    }
}
