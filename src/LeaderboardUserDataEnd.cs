/// <summary>
/// One row of an ended brawl's standing (subMenu_TournamentEnd): the player, the brawl's league tier
/// and their place in the list (a row of listItem_PvpLeaderboardUser).
/// </summary>
public class LeaderboardUserDataEnd : ScrollBox2DataSource
{
	public BrawlUser user;
	public int tier;
	public int index;

	public System.Type ListItemType()
	{
		return typeof(listItem_PvpLeaderboardUser);
	}
}
