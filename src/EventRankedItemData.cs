using System;
using ServerObjects;

/// <summary>
/// A row of an event leaderboard (listItem_EventLeaderboard): a player's or a guild's entry of the
/// event, and whether the row shows the rewards of its rank.
/// </summary>
public class EventRankedItemData : ScrollBox2DataSource
{
	public LeaderboardUser user;
	public LeaderboardGuild guild;
	public string eventID;
	public bool showRewards = true;

	/// <summary>
	/// The row's rank: the player's, or else the guild's.
	/// </summary>
	public int index
	{
		get { return user != null ? user.rank : guild != null ? guild.rank : 0; }
	}

	public Type ListItemType()
	{
		return typeof(listItem_EventLeaderboard);
	}
}
