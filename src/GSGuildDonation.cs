/*
 * Finds the donation points and coin reward for a rarity through a map from rarity to row, built
 * on first lookup and emptied with the static cache.
 */
using System;
using System.Collections.Generic;

/// Runtime representation of static data defined for a "GSGuildDonation".
[Serializable]
public class GSGuildDonation : GSStaticData<GSGuildDonation>
{
    static Dictionary<int, GSGuildDonation> s_ByRarity = new Dictionary<int, GSGuildDonation>();

    // Data

    public float rarity;

    public float points;

    public long coinReward;

    // Access

    /// Returns named item or null if not found.
    public static GSGuildDonation ByRarity(int rarity)
    {
        if (data != null)
        {
            if (s_ByRarity.Count <= 0)
            {
                foreach (var gs in data.Values)
                {
                    // The float rarity is truncated to an int key, so 2.7 becomes 2; two rows with
                    // the same key make Add throw.
                    s_ByRarity.Add((int) gs.rarity, gs);
                }
            }

            if (s_ByRarity.ContainsKey(rarity))
            {
                return s_ByRarity[rarity];
            }
            else
            {
                // A missing rarity logs an error and returns null.
                UnityEngine.Debug.LogError("Rarity " + rarity + " was not found!");
            }
        }

        return null;
    }

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_ByRarity.Clear();
    }
}
