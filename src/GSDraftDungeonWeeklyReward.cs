using System;
using UnityEngine;

[Serializable]
public class GSDraftDungeonWeeklyReward : GSStaticData<GSDraftDungeonWeeklyReward>
{
    public int pvpTier;
    public int rank;

    // fixed quota of rewards (coins, crowns)
    public int coins;
    public int crowns;

    // fixed quota of rewards (Items (alternative))
    public int itemID;  // only used if reward is for an item (as opposed to coins)

    public GSDraftDungeonWeeklyReward () { }

    /// <summary>
    /// Only requires, per pvp tier 1-7, at least one row with rank at most 100; it does not check
    /// that each rank is covered.
    /// </summary>
    public override void PostEditorFillComplete()
    {
        for (int pvpTier = 1; pvpTier <= 7; pvpTier++)
        {
            bool found = false;
            foreach (GSDraftDungeonWeeklyReward reward in data.Values)
            {
                if (reward.pvpTier == pvpTier && reward.rank <= 100)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                Debug.LogError(string.Format("GSDraftDungeonWeeklyReward: Missing weekly reward for pvp tier {0}", pvpTier));
            }
        }
    }
}
