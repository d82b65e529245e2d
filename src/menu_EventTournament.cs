/*
 * Shows the tournament event screen: the player's ranks, trophies, win-streak multiplier, ticket
 * count and daily refill countdown. It also starts fights and opens the leaderboard. The static
 * OpenMenu fetches the tournament state from the server and opens the menu only if that state
 * arrived. Through the EventMenu base, setup fills these values in OnSetUp, then in SetupMainPhase
 * or SetupPostPhase depending on the schedule phase. ButtonFight checks phase, level, guild and
 * tickets in that order before it asks the server for an opponent. OnGetOpponent then opens the
 * versus menu.
 */
using I2.Loc;
using ServerObjects;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class menu_EventTournament : EventMenu<TournamentEvent>
{
    [SerializeField]
    private GameObject m_PlayerRankPanel;

    [SerializeField]
    private Text m_PlayerTrophies;

    [SerializeField]
    private Text m_PlayerRank;

    [SerializeField]
    private Text m_GuildTrophies;

    [SerializeField]
    private Text m_GuildRank;

    [SerializeField]
    private Text m_UnderGuildRank;

    [SerializeField]
    private Text m_Stamina;

    [SerializeField]
    private SpriteSwapper m_StaminaIcon;

    [SerializeField]
    private SpriteSwapper m_ButtonStaminaIcon;

    [SerializeField]
    private TooltipButton[] m_StaminaTTs;

    [SerializeField]
    private TooltipButton m_MultiplierTT;

    [SerializeField]
    private Text m_KillStreak;

    [SerializeField]
    private Text m_WinStreak;

    [SerializeField]
    private Text m_KillStreakNum;

    [SerializeField]
    private GameObject m_KillStreakObj;

    [SerializeField]
    private Text m_RefillTimer;

    [SerializeField]
    private Text m_ButtonText;

    [SerializeField]
    private GameObject m_DraftDungeonWeekEndPrefab;

    [SerializeField]
    private Button m_FightButton;

    [SerializeField]
    private GameObject m_Tickets;

    [SerializeField]
    private GameObject m_Timer;

    /// <summary>
    /// Set while an opponent request is in flight, so repeated fight taps do not send more
    /// requests.
    /// </summary>
    private bool m_IsMatchmaking;

    private bool m_showingMainPhase;

    /// <summary>
    /// True once the player has played at least the event's minimum number of fights. Ranks and
    /// trophies are shown only when it is true.
    /// </summary>
    private bool m_Ranked;

    public menu_EventTournament()
    {
    }

    public static void OpenMenu(TournamentEvent tournamentEvent)
    {
        // The loading indicator is hidden in the server callback, whether or not the menu then
        // opens.
        Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, null, -1f);
        ServerManager.Instance.SendMSG_GetTournamentEventInfo(delegate (ServerObj_Response resp)
        {
            Singleton<LoadingManager>.Instance.HideSmallLoad(null);
            // If the server reply left no tournament state, nothing opens. The player only sees
            // the loader disappear.
            if (TournamentEvent.currentState != null)
            {
                VillageManager.Instance.OpenMenu<menu_EventTournament>(VillageManager.MenuType.Menu_EventTournament, delegate (menu_EventTournament aMenu)
                {
                    aMenu.Setup(tournamentEvent);
                });
            }
        });
    }

    protected override void OnSetUp()
    {
        TournamentEventData currentState = TournamentEvent.currentState;
        bool inGuild = !(BlitzHelper.currentUser.guild == null);
        m_Ranked = currentState.matchesPlayed >= m_Event.minimum_fights;
        float streakMultiplier = 0f;
        string multiplierTooltip = string.Empty;
        // Uses the streak after one more win, so the multiplier shown is the one the next victory
        // would earn. For example, a streak of 0 gives 1, which is below a 2-win tier, so the
        // multiplier stays 0.
        int nextWinStreak = currentState.winStreak + 1;
        // Tiers are numbered from 1 up to the configured count, inclusive. Each tier's required
        // wins and multiplier are read from properties whose names contain the tier number. Every
        // tier adds a line to the tooltip, whether or not it has been reached.
        for (int i = 1; i <= GSProperties.ByIdAsInt("tournament event win streak tiers"); i++)
        {
            int winsRequired = GSProperties.ByIdAsInt(string.Concat("tournament event win streak tier ", i, " wins required"));
            float tierMultiplier = GSProperties.ByIdAsFloat(string.Concat("tournament event win streak tier ", i, " stones multiplier"));
            multiplierTooltip = Core.Str.Build(multiplierTooltip, LocUtil.Localize("TXT_TOC_Multiplier_TT_Desc", new object[] { winsRequired, tierMultiplier }));
            // Each tier that is met overwrites streakMultiplier, so with ascending thresholds the highest tier
            // reached wins. Example: tiers at 2 and 5 wins and a next-win count of 5 gives the
            // tier-5 multiplier.
            if (nextWinStreak >= winsRequired)
            {
                streakMultiplier = tierMultiplier;
            }
        }
        // Drops the final character of the text built by the tier loop.
        multiplierTooltip = multiplierTooltip.Remove(multiplierTooltip.Count() - 1);
        if (m_Event != null)
        {
            if (m_Event.schedule.state != ScheduleState.PostPhase)
            {
                m_KillStreak.text = LocUtil.Localize("TXT_Tournament_Reward_Streak");
                m_KillStreakNum.text = LocUtil.Localize("TXT_Tournament_Streak_Num", new object[] { streakMultiplier });
                m_WinStreak.text = LocUtil.Localize("TXT_Tournament_Streak", new object[] { currentState.winStreak });
                // The streak block is shown only when the current win streak is greater than zero.
                m_KillStreakObj.SetActive((currentState.winStreak <= 0 ? false : true));
                if (m_Desc != null)
                {
                    UnityEngine.UI.Text description = m_Desc;
                    string desc = m_Event.desc;
                    // Guild members get the schedule's description suffix. Players without a guild
                    // get the "_Guildless" variant of the description key.
                    if (inGuild)
                    {
                        desc = string.Concat(desc, m_Event.schedule.DescSuffix);
                    }
                    else
                    {
                        desc = string.Concat(desc, "_Guildless");
                    }
                    description.text = LocUtil.Localize(desc);
                }
                m_ButtonStaminaIcon.gameObject.SetActive(inGuild);
                m_MultiplierTT.SetCustomTooltip(LocUtil.Localize("TXT_Tournament_Streak_Title"), multiplierTooltip);
            }
            else
            {
                SetupPostPhase();
            }
        }
        // Players without a guild see a join-guild label, which matches ButtonFight sending them
        // to the guild search.
        m_ButtonText.text = LocUtil.Localize((inGuild ? "TXT_UI_Generic_FIGHT" : "Data_GSProgressionEvent_JoinGuildButton"));
        Text mUnderGuildRank = m_UnderGuildRank;
        string rankTextKey = (!m_Ranked ? "TXT_Tournament_Minimum" : "TXT_Tournament_Rank");
        // The rank caption gets two arguments: fights played and the minimum fights needed to be
        // ranked.
        object[] matchesPlayed = new object[] { currentState.matchesPlayed, null };
        matchesPlayed[1] = m_Event.minimum_fights;
        mUnderGuildRank.text = LocUtil.Localize(rankTextKey, matchesPlayed);
        m_GuildRank.text = (!m_Ranked ? "-" : currentState.guildRank.ToString());
        if (!m_Ranked)
        {
            m_PlayerRankPanel.SetActive(false);
            // While unranked, both the personal rank panel and the parent object of the guild
            // trophy text are hidden, and the guild rank shows "-".
            m_GuildTrophies.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            m_GuildTrophies.transform.parent.gameObject.SetActive(true);
            m_GuildTrophies.text = currentState.guildTrophies.ToString();
            m_PlayerTrophies.text = currentState.personalTrophies.ToString();
            m_PlayerRank.text = currentState.personalRank.ToString();
            m_PlayerRankPanel.SetActive(true);
        }
        // Reward checking runs only when the state reports a personal or guild reward is
        // available.
        if ((currentState.personalRewardAvailable || currentState.guildRewardAvailable))
        {
            CheckForLeaderboardRewards();
        }
    }

    protected override void SetupMainPhase()
    {
        GSItem item = DB.ItemDB.GetItem(m_Event.stamina_item_id);
        TooltipButton[] mStaminaTTs = m_StaminaTTs;
        for (int i = 0; i < mStaminaTTs.Length; i++)
        {
            mStaminaTTs[i].GenerateFromItem(item);
        }
        // A user who has never held the ticket item counts as having 0 tickets.
        int ticketCount = (BlitzHelper.currentUser.items.ContainsKey(m_Event.stamina_item_id) ? BlitzHelper.currentUser.items[m_Event.stamina_item_id] : 0);
        int staminaMax = m_Event.stamina_max;
        m_StaminaIcon.SetSprite(item.img, false);
        m_ButtonStaminaIcon.SetSprite(item.img, false);
        string[] ticketCountParts = new string[] { "<color=", null, null, null, null };
        // The ticket count is wrapped in a rich-text color tag. One color is used when the count
        // is zero or less, and another when it is positive.
        ticketCountParts[1] = (ticketCount <= 0 ? "#EA3B58FF" : "#65FFFB");
        ticketCountParts[2] = "> ";
        ticketCountParts[3] = ticketCount.ToString();
        ticketCountParts[4] = "</color>";
        m_Stamina.text = LocUtil.Localize("TXT_Tournament_Tickets", new object[] { string.Concat(ticketCountParts), staminaMax });
        if ((m_Desc != null && !string.IsNullOrEmpty(m_Event.desc)))
        {
            // The low-level description takes priority over the guild-based variants.
            if (!m_Event.schedule.UserMeetsLevelRequirements())
            {
                LocUtil.LocalizeAndAssignText(m_Desc, string.Concat(m_Event.Desc, GSSchedule.LowLevelSuffix));
            }
            else
            {
                m_Desc.text = LocUtil.Localize((BlitzHelper.currentUser.guild != null ? string.Concat(m_Event.desc, m_Event.schedule.DescSuffix) : string.Concat(m_Event.desc, "_Guildless")));
            }
        }
        base.SetupMainPhase();
    }

    protected override void SetupPostPhase()
    {
        // Picks one description key: low level first, then the ranked suffix, then the suffix
        // followed by "NotRanked" for players who did not reach the minimum fights.
        if ((m_Desc != null && !string.IsNullOrEmpty(m_Event.desc)))
        {
            if (!m_Event.schedule.UserMeetsLevelRequirements())
            {
                LocUtil.LocalizeAndAssignText(m_Desc, string.Concat(m_Event.desc, GSSchedule.LowLevelSuffix));
            }
            else if (m_Ranked)
            {
                LocUtil.LocalizeAndAssignText(m_Desc, string.Concat(m_Event.desc, m_Event.schedule.DescSuffix));
            }
            else
            {
                LocUtil.LocalizeAndAssignText(m_Desc, string.Concat(m_Event.desc, m_Event.schedule.DescSuffix, "NotRanked"));
            }
        }
        base.SetupPostPhase();
    }

    public void ReSetup()
    {
        Setup(m_Event);
    }

    private void SetupEndRewards(ServerObj_Response getEventInfoResp, ServerObj_Response personalResp, ServerObj_Response guildResp)
    {
        // The reward popup is parented to this menu without keeping its world position, so it lays
        // out inside the menu.
        GameObject gameObject = UnityEngine.Object.Instantiate(m_DraftDungeonWeekEndPrefab);
        gameObject.transform.SetParent(base.transform, false);
        (gameObject.GetComponent<subMenu_DraftDungeonWeekEnd>()).SetUpAsTournamentEventRewards(getEventInfoResp, personalResp, guildResp, delegate
        {
        });
    }

    protected override void OnUpdate()
    {
        // Runs setup again when the screen was showing the main phase and the schedule has moved
        // out of it.
        if ((m_showingMainPhase && m_Event.schedule.state != ScheduleState.MainPhase))
        {
            ReSetup();
        }
        // Counts down to the next UTC-aligned 86400-second (one day) period boundary computed by
        // DBTimeHelper. The label is refreshed every update.
        float secondsToRefill = DBTimeHelper.SecondsUntilTimestamp(DBTimeHelper.NextUTCAlignedPeriod(86400L));
        string refillTime = TimeStringConverter.SecToString((int)secondsToRefill, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
        m_RefillTimer.text = refillTime;
    }

    public override void UpdateAfterRessuply()
    {
        base.UpdateAfterRessuply();
        // Recomputes the ticket text in the same way as SetupMainPhase, so the count is current
        // after a resupply.
        int ticketCount = (BlitzHelper.currentUser.items.ContainsKey(m_Event.stamina_item_id) ? BlitzHelper.currentUser.items[m_Event.stamina_item_id] : 0);
        int staminaMax = m_Event.stamina_max;
        string[] ticketCountParts = new string[] { "<color=", null, null, null, null };
        ticketCountParts[1] = (ticketCount <= 0 ? "#EA3B58FF" : "#65FFFB");
        ticketCountParts[2] = "> ";
        ticketCountParts[3] = ticketCount.ToString();
        ticketCountParts[4] = "</color>";
        m_Stamina.text = LocUtil.Localize("TXT_Tournament_Tickets", new object[] { string.Concat(ticketCountParts), staminaMax });
    }

    public void ButtonFight()
    {
        bool inMainPhase = (m_Event != null && m_Event.schedule.state == ScheduleState.MainPhase);
        if (!inMainPhase)
        {
            // Outside the main phase the fight button only explains why: one tooltip for the
            // pre-phase and another for any other phase.
            Tooltip.Get().OpenTooltip((m_Event.schedule.state != ScheduleState.PrePhase ? "TournamentEventPostPhaseFight" : "TournamentEventPrePhaseFight"));
            return;
        }
        // Players below the level requirement get no feedback here. Their description text already
        // shows the low-level variant.
        if (!m_Event.schedule.UserMeetsLevelRequirements())
        {
            return;
        }
        if (BlitzHelper.currentUser.guild == null)
        {
            // Players without a guild are sent to the guild hub's search view instead of a fight.
            Singleton<LoadingManager>.Instance.ShowSmallLoad(0.8f, () => {
                VillageManager.Instance.OpenMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub, (menu_GuildHub menu) => {
                    menu.Setup(menu_GuildHub.GuildHubType.Search);
                });
            }, -1f);
            return;
        }
        if (m_IsMatchmaking)
        {
            return;
        }
        // No ticket item, or a count of zero or less, opens the resupply menu asking for exactly
        // one ticket.
        if ((!BlitzHelper.currentUser.items.ContainsKey(m_Event.stamina_item_id) ? true : BlitzHelper.currentUser.items[m_Event.stamina_item_id] <= 0))
        {
            GSItem item = DB.ItemDB.GetItem(m_Event.stamina_item_id);
            int missingQty = 1;
            VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, (Menu_Resupply menu) => {
                menu.Setup(item, menu_Shop.StoreCategory.currencies, missingQty, true, this, false, null);
            });
        }
        else
        {
            Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, null, -1f);
            // The flag is set before the request goes out and is cleared first thing in
            // OnGetOpponent.
            m_IsMatchmaking = true;
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
            ServerManager.Instance.SendMSG_tournamentGetOpponent(OnGetOpponent);
        }
    }

    private void OnGetOpponent(ServerObj_Response resp)
    {
        // Clearing the flag before the checks lets the player retry after a failed match search.
        m_IsMatchmaking = false;
        if (resp == null || resp.oppData == null)
        {
            // On a failed search the input blocker is turned off right away, but the small loader
            // is hidden only when the popup is dismissed.
            Singleton<LoadingManager>.Instance.DisableInputBlocker();
            Debug.LogError((resp == null ? "menu_Pvp.StartMatchmaking: Matchmaking response is null." : "menu_Pvp.StartMatchmaking: Matchmaking opponent data is null."));
            PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_ArenaIssue, ScriptLocalization.TXT_SCRIPTS_Connection_NoOpponent, () => Singleton<LoadingManager>.Instance.HideSmallLoad(null));
        }
        else
        {
            // The server response is captured in the callback, so the versus menu is set up with
            // this opponent data once it opens.
            VillageManager.Instance.OpenMenu<menu_PvpVersusMenu>(VillageManager.MenuType.Menu_PvpVersusMenu, (menu_PvpVersusMenu menu) => this.OnOpenMenu(menu, resp));
        }
    }

    private void OnOpenMenu(menu_PvpVersusMenu menu, ServerObj_Response resp)
    {
        menu.Setup(resp, TournamentEvent.currentEvent, true);
        menu.ShowEventTooltip("Event_ToC_FightButtonWarning");
    }

    public void OnLeaderboardClicked()
    {
        if (m_Event != null)
        {
            if (m_Event.schedule.state == ScheduleState.PrePhase)
            {
                Tooltip.Get().OpenTooltip("TournamentEventPrePhaseFight");
            }
            else
            {
                // Opens the leaderboard on the guild board for guild members and the personal
                // board for everyone else, starting at index 0.
                VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_EventLeaderboard, (menu_PvpLeaderboard menu) => menu.Setup(this.m_Event, (BlitzHelper.currentUser.guild != null ? "guild" : "personal"), 0));
            }
        }
    }

    public override void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(true, false, true, false, false, true, true, false, false, true, ReadoutEvent.ReadoutCategory.defaulted);
        }
    }

    public override void OnEnterVillage()
    {
        // Queues this menu once per day, only outside the intro tutorial, when a tournament is
        // running, and when the user has a guild and has reached the guild unlock level.
        if ((!IntroTutorialManager.isTutorial && TournamentEvent.currentEvent != null && BlitzHelper.currentUser.guild != null && BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("guild") && !TournamentEvent.currentEvent.SeenToday))
        {
            VillageManager.MenuQueue.AddFunction(VillageManager.MenuType.Menu_EventTournament, () => OpenMenu(TournamentEvent.currentEvent), -1);
        }
    }
}
