using System;
using System.Linq;

/// <summary>
/// How many heroes of a rarity the daily hero shop sells a day (maxQ); the price climbs from its
/// base to its max as that many are bought.
///
///   {"id":"1",
///    "rarity":1,
///    "maxQ":5}
/// </summary>
[Serializable]
public class GSStoreHeroRarityDayLimit : GSStaticData<GSStoreHeroRarityDayLimit>
{
	public int rarity;
	public float maxQ;

	/// <summary>
	/// Null for a rarity with no row.
	/// </summary>
	public static GSStoreHeroRarityDayLimit ByRarity(int rarity)
	{
		return data.Values.FirstOrDefault(x => x.rarity == rarity);
	}
}
