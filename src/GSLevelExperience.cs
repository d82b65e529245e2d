using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// The total experience a hero needs to reach a level, by rarity: one row a level, its id
/// "level N" (as GSToCLevelCaps and GSTournamentEvent name it). Level 1 needs 0. A level past the
/// last row costs what the last row costs, so the table's last level is the highest one reached.
///
///   {"id":"level 2",
///    "level":2,
///    "common":100, "rare":120, "veryRare":150, "epic":180, "legendary":220}
/// </summary>
[Serializable]
public class GSLevelExperience : GSStaticData<GSLevelExperience>
{
	public int level;
	public int common;
	public int rare;
	public int veryRare;
	public int epic;
	public int legendary;

	/// <summary>
	/// The rows by level, from the lowest.
	/// </summary>
	private static List<GSLevelExperience> s_ByLevel;

	/// <summary>
	/// This level's total for a rarity from 1 to 5; 0 for any other.
	/// </summary>
	public int total(int rarity)
	{
		switch (rarity)
		{
			case 1: return common;
			case 2: return rare;
			case 3: return veryRare;
			case 4: return epic;
			case 5: return legendary;
		}
		return 0;
	}

	/// <summary>
	/// The total experience that reaches the level: 0 for level 1 and below or an empty table;
	/// past the last row, the last row's total.
	/// </summary>
	public static int total(int level, int rarity)
	{
		List<GSLevelExperience> levels = ByLevel();
		int result = 0;
		foreach (GSLevelExperience row in levels)
		{
			if (row.level > level)
			{
				break;
			}
			result = row.level <= 1 ? 0 : row.total(rarity);
		}
		return result;
	}

	/// <summary>
	/// The highest level whose total the experience reaches; at least 1.
	/// </summary>
	public static int levelFromExperience(int rarity, int experience)
	{
		int result = 1;
		foreach (GSLevelExperience row in ByLevel())
		{
			if (row.level > 1 && row.total(rarity) > experience)
			{
				break;
			}
			result = Math.Max(result, row.level);
		}
		return result;
	}

	/// <summary>
	/// The experience from the start of the level to the next one; 0 at the last level.
	/// </summary>
	public static int toNext(int level, int rarity)
	{
		List<GSLevelExperience> levels = ByLevel();
		if (levels.Count == 0 || level >= levels[levels.Count - 1].level)
		{
			return 0;
		}
		return total(level + 1, rarity) - total(level, rarity);
	}

	private static List<GSLevelExperience> ByLevel()
	{
		if (s_ByLevel == null)
		{
			s_ByLevel = data.Values.OrderBy(x => x.level).ToList();
		}
		return s_ByLevel;
	}

	protected override void OnClearStaticCache()
	{
		s_ByLevel = null;
	}
}
