/*
 * Indexes reward chest records by league and returns one league's chests ordered by chestNum. init
 * walks every loaded record and maps each league to the ids of its chests. ChestsByLeague builds
 * that map lazily when it is empty, then resolves each id and insertion-sorts the chests. Clearing
 * the static cache empties the map, so the next lookup rebuilds it.
 */
using Core;
using System;
using System.Collections.Generic;

[Serializable]
public class GSPVPKillsReward : GSStaticData<GSPVPKillsReward>
{
	public int league;
	public int chestNum;
	public int itemID;

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		s_IdsByLeague.Clear();
	}

	public static void init()
	{
		s_IdsByLeague = new Dictionary<int, List<string>>(data.Count);

		foreach (var chest in data.Values)
		{
			if (!s_IdsByLeague.ContainsKey(chest.league))
			{
				s_IdsByLeague.Add(chest.league, new List<string>(5));
			}

			s_IdsByLeague[chest.league].Add(chest.id);
		}
	}

	public static List<GSPVPKillsReward> ChestsByLeague(int league)
	{
		if (s_IdsByLeague.Count <= 0)
		{
			init();
		}

		if (s_IdsByLeague.ContainsKey(league))
		{
			var list = new List<GSPVPKillsReward>(s_IdsByLeague[league].Count);

			for (int i = 0; i < s_IdsByLeague[league].Count; ++i)
			{
				var chest = GSPVPKillsReward.ByID(s_IdsByLeague[league][i]);
				if (chest == null)
				{
					continue;
				}

				int j;
				// j stops at the first chest with a strictly greater chestNum, so ties keep their
				// id-list order: with chestNums [1, 3], a new 3 is inserted at index 2.
				for (j = 0; j < list.Count; ++j)
				{
					if (list[j].chestNum > chest.chestNum)
					{
						break;
					}
				}

				list.Insert(j, chest);
			}

			return list;
		}

		// An unknown league gives null rather than an empty list.
		return null;
	}

	#region Private
	private static Dictionary<int, List<string>> s_IdsByLeague = new Dictionary<int, List<string>>();
	#endregion
}
