using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The end-of-season reward of the arena for a band of ranks: ranks rankMin to rankMax (rankMax 0:
/// and every rank below rankMin) earn the item. The row with rankMin 0 is for every ranked player
/// that no other row covers.
///
///   {"id":"1",
///    "seasonID":1,
///    "rankMin":1,
///    "rankMax":1,
///    "itemID":130003}
/// </summary>
[Serializable]
public class GSBigTournamentWeekReward : GSStaticData<GSBigTournamentWeekReward>
{
	public int seasonID;
	public int rankMin;
	public int rankMax;
	public int itemID;

	/// <summary>
	/// The rewards of one season.
	/// </summary>
	public class SeasonRewards
	{
		public readonly List<GSBigTournamentWeekReward> rewards;

		public SeasonRewards(List<GSBigTournamentWeekReward> rewards)
		{
			this.rewards = rewards;
		}

		/// <summary>
		/// The item a rank earns: its band's item, else the rankMin 0 row's; 0 for none (or for no
		/// rank, 0 and below).
		/// </summary>
		public int GetRewardIDForRank(int rank)
		{
			if (rank <= 0)
			{
				return 0;
			}
			GSBigTournamentWeekReward band = rewards.FirstOrDefault(x => x.rankMin > 0 && rank >= x.rankMin && (x.rankMax <= 0 || rank <= x.rankMax));
			if (band == null)
			{
				band = rewards.FirstOrDefault(x => x.rankMin == 0);
			}
			return band == null ? 0 : band.itemID;
		}
	}

	private static Dictionary<int, SeasonRewards> s_BySeason;

	/// <summary>
	/// Null for a season with no rewards.
	/// </summary>
	public static SeasonRewards GetRewardsForSeason(int seasonID)
	{
		if (s_BySeason == null)
		{
			s_BySeason = data.Values.GroupBy(x => x.seasonID).ToDictionary(x => x.Key, x => new SeasonRewards(x.ToList()));
		}
		SeasonRewards season;
		return s_BySeason.TryGetValue(seasonID, out season) ? season : null;
	}

	protected override void OnClearStaticCache()
	{
		s_BySeason = null;
	}
}
