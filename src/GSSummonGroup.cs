using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A summon group's heroes: one row a hero in a group (summonGroupID, as GSSummonKey names it), with
/// the hero pieces a summon of that hero gives.
///
///   {"id":"1",
///    "summonGroupID":"starter",
///    "characterID":"tim",
///    "heroPiecesMin":10,
///    "heroPiecesMax":10}
/// </summary>
[Serializable]
public class GSSummonGroup : GSStaticData<GSSummonGroup>
{
	public string summonGroupID;
	public string characterID;
	/// <summary>
	/// Null when the summon gives the whole hero instead of pieces.
	/// </summary>
	public int? heroPiecesMin;
	public int? heroPiecesMax;

	/// <summary>
	/// The group's first row (a group of one hero is that hero); null for an unknown group.
	/// </summary>
	public static GSSummonGroup BySummonGroupID(string summonGroupID)
	{
		return Rows().FirstOrDefault(x => Core.Str.Equals(x.summonGroupID, summonGroupID));
	}

	/// <summary>
	/// The rows of every group the hero is in; empty when none.
	/// </summary>
	public static List<GSSummonGroup> GetSummonGroupsForCharaterID(string characterID)
	{
		return Rows().Where(x => Core.Str.Equals(x.characterID, characterID)).ToList();
	}

	/// <summary>
	/// The rows in id order, so "first" does not depend on how the file lists them.
	/// </summary>
	private static IEnumerable<GSSummonGroup> Rows()
	{
		return data.Values.OrderBy(x => x.id, StringComparer.Ordinal);
	}
}
