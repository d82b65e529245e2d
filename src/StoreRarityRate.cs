/*
 * Hero token pricing per rarity. ByRarity reads a max cost, an exponent and a base cost from
 * properties named after the rarity's suffix. RarityRate.Cost then scales between the base and the
 * max by how much of the daily limit the user has already bought.
 */
using System.Collections.Generic;
using UnityEngine;

public class PetItem
{
    public Pet m_Pet;
    string m_Img;

    public PetItem(Pet aPet, string img)
    {
        m_Pet = aPet;
        m_Img = img;
    }
}

[System.Serializable]
public class StoreRarityRate
{
    public static string s_TOKENCOSTMAX = "TokenCostMax";
    public static string s_TOKENCOSTEXP = "TokenCostExp";
    public static string s_TOKENCOSTBASE = "TokenCostBase";

    static Dictionary<int, StoreRarityRate> s_ByRarity = new Dictionary<int, StoreRarityRate>();

    /// <summary>
    /// A new RarityRate is built on each call. Each property id is the rarity's suffix followed by
    /// one of the three names above.
    /// </summary>
    public static RarityRate ByRarity(int rarity)
    {
        return new RarityRate
        {
            m_rarity = rarity,
            m_costMax = GSProperties.ByIdAsInt(GSCharacter.localizeRarityIDSuffix[rarity] + s_TOKENCOSTMAX),
            m_costExp = GSProperties.ByIdAsFloat(GSCharacter.localizeRarityIDSuffix[rarity] + s_TOKENCOSTEXP),
            m_costBase = GSProperties.ByIdAsInt(GSCharacter.localizeRarityIDSuffix[rarity] + s_TOKENCOSTBASE)
        };
    }
}


public class RarityRate
{
    public int m_rarity;
    public int m_costMax;
    public float m_costExp;
    public int m_costBase;

    /// <summary>
    /// The price depends on the current user's bought quantity for this class and on the rarity's
    /// daily limit.
    /// </summary>
    public int Cost(int classID)
    {
        float q = BlitzHelper.currentUser.dailyShopHero.GetBoughtQ(classID);
        float maxQ = GSStoreHeroRarityDayLimit.ByRarity(m_rarity).maxQ;

        // For example, with q 2, maxQ 5 and exponent 2: (2/4)^2 = 0.25. With base 100 and max 500:
        // 0.25 × 400 + 100 = 200. A q of 0 gives the base cost, a q of maxQ − 1 gives the max, and
        // the int cast truncates.
        float costChange = Mathf.Pow(q / (maxQ - 1),m_costExp);
        return (int)(costChange * (m_costMax - m_costBase) + m_costBase);
    }
}
