using System;
using UnityEngine;

[Serializable]
public class GSDraftDungeonReward : GSStaticData<GSDraftDungeonReward>
{
    // row identifiers
    public int pvpTier;
    public int floorNumber;

    /// <summary>
    /// fixed quota of rewards (Coins only)
    /// </summary>
    public int coins;

    // fixed quota of rewards (Items (alternative), UniqueCharacter, RandomRoster)
    public int itemID;  // only used if reward is for an item (as opposed to coins)
    public DraftDungeonRewardType rewardType;

    // reward tables (tokens)
    public float commonChance, rareChance, veryRareChance, epicChance, legendaryChance;

    // Default generated in PostEditorFill
    public float[] tokenChances;
    
    public GSDraftDungeonReward() { }

    /// <summary>
    /// Packs the five rarity chances into an array in Rarity enum order (common to legendary), so
    /// tokenChances[(int)rarity] picks the matching chance; keep both orders aligned.
    /// </summary>
    public override void PostEditorFill()
    {
        tokenChances = new float[] { commonChance, rareChance, veryRareChance, epicChance, legendaryChance };
    }

    /// <summary>
    /// Logs each pvp tier 1-7 and floor 1-20 pair without a reward row; duplicates for a pair are
    /// not reported.
    /// </summary>
    public override void PostEditorFillComplete()
    {
        for (int pvpTier = 1; pvpTier <= 7; pvpTier++)
        {
            for (int floorNumber = 1; floorNumber <= 20; floorNumber++)
            {
                bool found = false;
                foreach (GSDraftDungeonReward reward in data.Values)
                {
                    if (reward.pvpTier == pvpTier && reward.floorNumber == floorNumber)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    Debug.LogError(string.Format("GSDraftDungeonReward: Missing reward for pvp tier {0}, floor {1}", pvpTier, floorNumber));
                }
            }
        }
    }
}
