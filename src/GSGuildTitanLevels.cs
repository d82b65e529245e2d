/*
 * Looks up a titan level's chest points and required experience through a level-keyed map built on
 * first lookup and emptied with the static cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// Runtime representation of static data defined for a "GSGuildTitanLevels".
[Serializable]
public class GSGuildTitanLevels : GSStaticData<GSGuildTitanLevels>
{
    static Dictionary<int, GSGuildTitanLevels> s_ByLevel = new Dictionary<int, GSGuildTitanLevels>();

    // Data

    public int level;

    public int points_per_chest;

    public int exp_required;

    // Access

    /// Returns named item or null if not found.
    public static GSGuildTitanLevels ByLevel(int level)
    {
        if (data != null)
        {
            if (s_ByLevel.Count <= 0)
            {
                foreach (var gs in data.Values)
                {
                    // Duplicate level values make Add throw.
                    s_ByLevel.Add(gs.level, gs);
                }
            }

            // Levels are clamped to the range 0 to row count minus one before lookup: with 10
            // rows, level 15 becomes 9 and level -2 becomes 0. Levels must therefore run from 0
            // without gaps for all of them to be reachable.
            level = Mathf.Clamp(level, 0, data.Count - 1);

            if (s_ByLevel.ContainsKey(level))
            {
                return s_ByLevel[level];
            }
            else
            {
                UnityEngine.Debug.LogError("Level " + level + " was not found!");
            }
        }

        return null;
    }

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_ByLevel.Clear();
    }
}
