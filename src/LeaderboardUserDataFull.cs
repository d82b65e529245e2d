/// <summary>
/// One row of the world PvP leaderboard: the player, their league tier and their place in the list.
/// </summary>
public class LeaderboardUserDataFull
{
	public BrawlUser user;
	public int tier;
	public int index;
}
