/// <summary>
/// What a draft dungeon reward holds beside its coins (GSDraftDungeonFloor, GSDraftDungeonReward) and
/// which hero token pool it draws from (GSDraftDungeonToken rows of the same type). The tables hold
/// the numbers: Coins 1, Items 2.
/// </summary>
public enum DraftDungeonRewardType
{
	None = 0,
	/// <summary>
	/// Coins and a hero token.
	/// </summary>
	Coins = 1,
	/// <summary>
	/// Coins, a hero token and the row's item (rewardItemID / itemID).
	/// </summary>
	Items = 2,
}
