using System;
using ServerObjects;
using UnityEngine;

/// <summary>
/// A row of the draft dungeon's leaderboard (ListItem_DDLeaderboardPanel): a player, the place he
/// shares with others (rank, floor and battle), and what a tap on the row calls.
/// </summary>
public class DraftDungeonPlayerRanking : ScrollBox2DataSource
{
	public DraftDungeonManager.RankList rank;
	public DungeonPlayer user;
	public subMenu_DraftDungeonLeaderBoard DDBRef;
	/// <summary>
	/// Gets the row's position and true (open the player's context menu).
	/// </summary>
	public Action<Vector3, bool> clickCallback;

	public Type ListItemType()
	{
		return typeof(ListItem_DDLeaderboardPanel);
	}
}
