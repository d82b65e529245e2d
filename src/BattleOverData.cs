using System.Collections.Generic;
using System.Linq;
using ServerObjects;

/// <summary>
/// What the last battle brought, for the reward screens: the items, currencies, pets and unit
/// experience of the server's answers (gathered by AddRewardsFromResponse; the answers themselves
/// were applied to the player when they came), the friendship gained, and the bonus shares of the
/// rewards. Clear empties it once the battle is left.
/// </summary>
public static class BattleOverData
{
	public static int battleID;

	/// <summary>
	/// Item ID -> quantity gained.
	/// </summary>
	public static Dictionary<int, int> itemsGained;

	public static currAddedObj[] currencyGained;

	public static List<Pet> petsAdded;

	/// <summary>
	/// Unit ID -> experience gained.
	/// </summary>
	public static Dictionary<int, int> unitExpGained;

	/// <summary>
	/// Class ID -> class ID -> friendship gained by the pair.
	/// </summary>
	public static Dictionary<int, Dictionary<int, int>> classFriendshipGained;

	private static Dictionary<int, int> s_BonusCurrencies = new Dictionary<int, int>();
	private static Dictionary<int, int> s_BonusItems = new Dictionary<int, int>();

	/// <summary>
	/// Adds the rewards of a battle's answer. A unit's experience gained is its new total less the
	/// experience it went into battle with (its copy in BattleInitData.heroes).
	/// </summary>
	public static void AddRewardsFromResponse(ServerObj_Response response)
	{
		if (response == null)
		{
			return;
		}
		if (response.battleID > 0)
		{
			battleID = response.battleID;
		}

		if (response.itemsAdded != null)
		{
			if (itemsGained == null)
			{
				itemsGained = new Dictionary<int, int>();
			}
			foreach (itemsAddedObj item in response.itemsAdded)
			{
				int quantity;
				itemsGained.TryGetValue(item.itemID, out quantity);
				itemsGained[item.itemID] = quantity + item.quantity;
			}
		}

		if (response.curAdded != null && response.curAdded.Length > 0)
		{
			currencyGained = (currencyGained ?? new currAddedObj[0]).Concat(response.curAdded).ToArray();
		}

		if (response.petAdded != null && response.petAdded.Length > 0)
		{
			if (petsAdded == null)
			{
				petsAdded = new List<Pet>();
			}
			petsAdded.AddRange(response.petAdded);
		}

		if (response.unitExp != null)
		{
			if (unitExpGained == null)
			{
				unitExpGained = new Dictionary<int, int>();
			}
			foreach (unitexpResponseObj unit in response.unitExp)
			{
				Character before = BattleInitData.heroes == null ? null : BattleInitData.heroes.FirstOrDefault(x => x != null && x.unitID == unit.unitID);
				int gained = before != null ? System.Math.Max(0, unit.exp - before.GetExperience()) : 0;
				int total;
				unitExpGained.TryGetValue(unit.unitID, out total);
				unitExpGained[unit.unitID] = total + gained;
			}
		}

		if (response.bonusRewards != null)
		{
			AddAll(s_BonusCurrencies, response.bonusRewards.m_Currencies);
			AddAll(s_BonusItems, response.bonusRewards.m_Items);
		}
	}

	/// <summary>
	/// How much of the currency gained came as a bonus.
	/// </summary>
	public static int GetBonusCurrencyAmount(int currencyType)
	{
		int amount;
		return s_BonusCurrencies.TryGetValue(currencyType, out amount) ? amount : 0;
	}

	/// <summary>
	/// How many of the item gained came as a bonus.
	/// </summary>
	public static int GetBonusItemAmount(int itemID)
	{
		int amount;
		return s_BonusItems.TryGetValue(itemID, out amount) ? amount : 0;
	}

	public static void Clear()
	{
		battleID = 0;
		itemsGained = null;
		currencyGained = null;
		petsAdded = null;
		unitExpGained = null;
		classFriendshipGained = null;
		s_BonusCurrencies = new Dictionary<int, int>();
		s_BonusItems = new Dictionary<int, int>();
	}

	private static void AddAll(Dictionary<int, int> into, Dictionary<int, int> from)
	{
		if (from == null)
		{
			return;
		}
		foreach (KeyValuePair<int, int> pair in from)
		{
			int amount;
			into.TryGetValue(pair.Key, out amount);
			into[pair.Key] = amount + pair.Value;
		}
	}
}
