/*
 * Describes the PvP season a brawl belongs to and derives the season's start, end and final-week
 * timing from the linked brawl's end time and week number. Setup must link a brawl before any
 * timestamp method runs. Week length comes from the server response, or is a fixed seven days when
 * that value is absent or zero.
 */
using Newtonsoft.Json;
using ServerObjects;

[System.Serializable]
public class BrawlSeason
{
    private const int WEEK_IN_SECONDS = 7 * 24 * 3600;

    [JsonProperty("season_id")] private int m_ID;
    [JsonProperty("start_week")] private int m_StartWeek;
    [JsonProperty("weeks_per_season")] private int m_WeeksPerSeason;
    [JsonProperty("rank_info")] private LeaderboardRanking m_RankInfo;
    [JsonIgnore] private Brawl m_Brawl;
    /// <summary>
    /// Defaults to true, so a response that omits this field reports no uncollected rewards.
    /// </summary>
    [JsonProperty("prev_season_rewards_claimed")] private bool m_PrevSeasonRewardsClaimed = true;

    [JsonIgnore] public int ID { get { return m_ID; } }
    [JsonIgnore] public int StartWeek { get { return m_StartWeek; } }
    [JsonIgnore] public int WeeksPerSeason { get { return m_WeeksPerSeason; } }
    [JsonIgnore] public LeaderboardRanking RankInfo { get { return m_RankInfo; } }

    [JsonIgnore]
    public bool HasUncollectedRewards
    {
        get { return !m_PrevSeasonRewardsClaimed; }
    }

    [JsonIgnore]
    public int WeekLengthInSeconds
    {
        get
        {
            if (m_Brawl == null || m_Brawl.parentResponse == null || m_Brawl.parentResponse.week_interval_secs == 0)
            {
                return WEEK_IN_SECONDS;
            }

            return m_Brawl.parentResponse.week_interval_secs;
        }
    }

    public void Setup(Brawl brawl)
    {
        m_Brawl = brawl;
    }
    
    // Helper method for calculating the unix timestamp of when this season began.
    // We use a math equation for a line that looks like this: y = mx + b
    // In this equation, b is the starting time of our season.
    // We can predefine the equation and instead calculate the intercept to get the season's starting timestamp.
    // Our equation looks like this: endweek = Sw + b
    public long GetStartTimestamp()
    {
        int currentWeek = m_Brawl.week - m_StartWeek;
        // Example: week 7, start week 5, brawl end E and week length W give currentWeek 2, so the
        // start is E - W - 2W = E - 3W, which covers weeks 5, 6 and 7.
        return m_Brawl.end - WeekLengthInSeconds - (currentWeek * WeekLengthInSeconds);
    }

    // Helper method for calculating the unix timestamp of when this season ended.
    public long GetEndTimestamp()
    {
        return GetStartTimestamp() + m_WeeksPerSeason * WeekLengthInSeconds;
    }

    // Helper method to see if the big brawlsession is active
    public bool BigBrawlIsActive()
    {
        // The big brawl is the season's final week; with 4 weeks per season it spans start + 3W to
        // start + 4W, both ends included.
        long bigBrawlStart = GetStartTimestamp() + (WeekLengthInSeconds * (m_WeeksPerSeason - 1));
        long bigBrawlEnd = GetEndTimestamp();

        long currentTimestamp = DBTimeHelper.GetCurrentDBTimestamp();
        return currentTimestamp >= bigBrawlStart && !(currentTimestamp > bigBrawlEnd);
    }
}
