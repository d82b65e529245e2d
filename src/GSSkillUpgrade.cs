using System;
using System.Linq;

/// <summary>
/// What a hero's next skill upgrade costs: one row per hero class and awaken level, paid in coins
/// and upgrade gems.
///
///   {"id":"86_1",
///    "classID":86,
///    "awakenLevel":1,
///    "coins":500,
///    "gemItemID":130001,
///    "quantity":2}
/// </summary>
[Serializable]
public class GSSkillUpgrade : GSStaticData<GSSkillUpgrade>
{
	public int classID;
	/// <summary>
	/// The awaken level the upgrade reaches.
	/// </summary>
	public int awakenLevel;
	public int coins;
	public int gemItemID;
	public int quantity;

	/// <summary>
	/// The upgrade to the hero's next awaken level; null when it is fully upgraded or the table
	/// has no row for it.
	/// </summary>
	public static GSSkillUpgrade GetNextSkillUpgrade(Character character)
	{
		if (character == null || character.awakenedLevel >= character.maxAwakeningLevel)
		{
			return null;
		}
		int next = character.awakenedLevel + 1;
		return data.Values.FirstOrDefault(x => x.classID == character.classID && x.awakenLevel == next);
	}
}
