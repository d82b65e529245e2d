/*
 * Shows a PvP season summary from the cached brawl: the title, rank, the user's trophies, a footer
 * with the trophy reset value, a countdown to the season end, and a horizontally scrolling reward
 * list. Setup must run before Update, because Update reads the end timestamp that Setup stores.
 * Setup also sets the timer to 1, so the next Update writes the countdown at once. After that, the
 * countdown refreshes about once per second.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class submenu_PvpSeasonRewards : GameMenu
{
    [SerializeField] Text           m_TitleText;
    [SerializeField] Text           m_TimerText;
    [SerializeField] Text           m_RankText;
    [SerializeField] Text           m_TrophyText;
    [SerializeField] Text           m_FooterText;
    [SerializeField] Button         m_LeaderboardButton;
    [SerializeField] ScrollRect     m_RewardsScrollRect;
    [SerializeField] RectTransform  m_RewardsParent;

    [SerializeField] GameObject     m_RewardPrefab;

    menu_Pvp            m_ParentMenu;

    long                m_SeasonEndTimestamp;
    float               m_Timer;
    


    // Protected methods

    protected override void Update()
    {
        base.Update();

        // Clamp01 caps the accumulator at 1, so a long frame cannot carry extra time into the next
        // refresh. The text updates once a full second has built up.
        m_Timer         = Mathf.Clamp01(m_Timer + Time.deltaTime);

        if (m_Timer >= 1.0f)
        {
            // Seconds left are the stored end time minus the current DB time. With no season,
            // Setup stored the then-current time, so this starts at zero.
            long secondsRemaining = m_SeasonEndTimestamp - DBTimeHelper.GetCurrentDBTimestamp();
            m_TimerText.text = TimeStringConverter.SecToString(
                (int)secondsRemaining,
                TimeStringConverter.timeFormat.dayHourMinSec_Letters);

            m_Timer         = 0.0f;
        }
    }


    // Public methods

    public void Setup(menu_Pvp parentMenu)
    {
        m_ParentMenu = parentMenu;

        m_LeaderboardButton.onClick .AddListener(OnLeaderboardButtonClicked);

        // Get brawl cache

        Brawl cachedBrawl = Singleton<BrawlManager>.Instance.GetBrawlCache();

        // Fill in data

        if (cachedBrawl.season != null)
        {
            m_TitleText.text = LocUtil.Localize("TXT_UI_ArenaSeason_Title",
                                                cachedBrawl.season.ID);
        }

        // This check covers the rank; the title, end timestamp and rewards check season
        // separately.
        if (cachedBrawl.season           != null &&
            cachedBrawl.season.RankInfo  != null)
        {
            m_RankText.text = cachedBrawl.season.RankInfo.Rank.ToString();
        }
        else
        {
            m_RankText.text = "-";
        }

        // Finds the current user's entry by ID. When the user is not in the list, a dash is shown
        // instead of a trophy count.
        BrawlUser thisUser = cachedBrawl.users.Find(match => match.userID == BlitzHelper.currentUser.ID);

        if (thisUser != null)
        {
            m_TrophyText.text = thisUser.trophies.ToString();
        }
        else
        {
            m_TrophyText.text = "-";
        }

        // Get season end info

        m_SeasonEndTimestamp            = cachedBrawl.season != null ? cachedBrawl.season.GetEndTimestamp() : DBTimeHelper.GetCurrentDBTimestamp();

        int trophyResetValue            = GSProperties.ByIdAsInt("big brawl trophy reset value");

        m_FooterText.text               = LocUtil.Localize("TXT_UI_ArenaSeason_Info", trophyResetValue);

        // End countdown

        m_Timer                 = 1.0f;

        // Fill in rewards

        GSBigTournamentWeekReward
            .SeasonRewards rewards  = cachedBrawl.season != null ? GSBigTournamentWeekReward.GetRewardsForSeason(cachedBrawl.season.ID) : null;

        if (rewards                 != null)
        {
            // Sorting a copy leaves the cached season's reward list in its original order.
            List<GSBigTournamentWeekReward> orderedRewards   = new List<GSBigTournamentWeekReward>(rewards.rewards);
            orderedRewards          .Sort(CompareRewards);

            for (int i = 0; i < orderedRewards.Count; ++i)
            {
                GameObject reward   = GameObject.Instantiate(m_RewardPrefab
                                                             , m_RewardsParent
                                                             , false);

                listItem_PvpSeasonReward item = reward.GetComponent<listItem_PvpSeasonReward>();

                item.Setup(orderedRewards[i]);
            }
        }

        // Set up scroll

        LayoutRebuilder.ForceRebuildLayoutImmediate(m_RewardsParent);

        // The layout was rebuilt just before this, so the content width is current. If the rewards
        // are narrower than the viewport, horizontal scrolling is turned off; otherwise the list
        // starts at its left edge.
        if (m_RewardsParent.rect.width < m_RewardsScrollRect.viewport.rect.width)
        {
            m_RewardsScrollRect .horizontal                 = false;
        }
        else
        {
            m_RewardsScrollRect .horizontalNormalizedPosition   = 0.0f;
        }
    }


    // Private methods

    void OnLeaderboardButtonClicked()
    {
        m_ParentMenu            .ShowLeaderboard("world");
    }

    /// <summary>
    /// Orders rewards by ascending rankMin but puts entries with rankMin 0 last. For example,
    /// rankMin values 0, 3 and 1 sort to 1, 3, 0. Two zeros fall through to CompareTo and compare
    /// as equal.
    /// </summary>
    int CompareRewards(GSBigTournamentWeekReward x, GSBigTournamentWeekReward y)
    {
        if (x.rankMin == 0 && y.rankMin > 0)
            return 1;
        if (y.rankMin == 0 && x.rankMin > 0)
            return -1;

        return x.rankMin.CompareTo(y.rankMin);
    }
}
