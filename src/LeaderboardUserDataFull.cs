/// <summary>
/// One row of the world PvP leaderboard: the player, their league tier and their place in the list
/// (a row of listItem_PvpLeaderboardUser).
/// </summary>
public class LeaderboardUserDataFull : ScrollBox2DataSource
{
	public BrawlUser user;
	public int tier;
	public int index;

	public System.Type ListItemType()
	{
		return typeof(listItem_PvpLeaderboardUser);
	}
}
