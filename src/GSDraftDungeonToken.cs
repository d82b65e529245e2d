/*
 * Validates draft dungeon token rows in two passes after an editor fill. The first checks that
 * each reward type value from 1 to 15 has a token at every rarity. The second checks that each
 * token's characterID is a key in GSCharacter data. Gaps are only logged.
 */
using System;
using UnityEngine;

[Serializable]
public class GSDraftDungeonToken : GSStaticData<GSDraftDungeonToken>
{
    public DraftDungeonRewardType rewardType;
    public Rarity rarity;
    public string characterID;
    public float weight;
    
    /// <summary>
    /// last is not a real rarity; its value, 5, is the count of the real ones and serves as the
    /// exclusive bound of the rarity loop.
    /// </summary>
    public enum Rarity
    {
        common,
        rare,
        veryRare,
        epic,
        legendary,
        last
    }

    public GSDraftDungeonToken() { }

    public override void PostEditorFillComplete()
    {
        // Reward types are walked as integers cast to DraftDungeonRewardType, so value 0 is never
        // checked.
        for (int rewardType = 1; rewardType < 16; rewardType++)
        {
            for (int rarity = 0; rarity < (int)Rarity.last; rarity++)
            {
                bool found = false;
                foreach (GSDraftDungeonToken token in data.Values)
                {
                    if (token.rewardType == (DraftDungeonRewardType)rewardType && token.rarity == (Rarity)rarity)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    Debug.LogError(string.Format("GSDraftDungeonToken: Missing token for reward type {0} and rarity {1}", (DraftDungeonRewardType)rewardType, (Rarity)rarity));
                }
            }
        }
        foreach (GSDraftDungeonToken token in GSStaticData<GSDraftDungeonToken>.data.Values)
        {
            if (!GSStaticData<GSCharacter>.data.ContainsKey(token.characterID))
            {
                Debug.LogError(string.Format("GSDraftDungeonToken: {0} has invalid character id {1}", token.id, token.characterID));
            }
        }
    }
}
