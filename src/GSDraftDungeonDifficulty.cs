/*
 * Checks after an editor fill that every pvp tier from 1 to 7, floor from 1 to 20 and group from 1
 * up to DraftDungeonManager.MAX_BATTLES_PER_FLOOR has at least one difficulty row, and logs an
 * error for each missing combination without stopping.
 */
using System;
using UnityEngine;

[System.Serializable]
public class GSDraftDungeonDifficulty : GSStaticData<GSDraftDungeonDifficulty>
{
    public int pvpTier;
    public int floorNumber;
    public int group;
    public int power;
    public int awakenLevel;
    public float aiOverride;
    public float hpPercent;

    public GSDraftDungeonDifficulty () { }

    public override void PostEditorFillComplete()
    {
        for (int pvpTier = 1; pvpTier <= 7; pvpTier++)
        {
            for (int floorNumber = 1; floorNumber <= 20; floorNumber++)
            {
                for (int group = 1; group <= DraftDungeonManager.MAX_BATTLES_PER_FLOOR; group++)
                {
                    bool found = false;
                    // Each combination rescans all rows. A duplicated key still counts as found,
                    // and rows outside these ranges are neither reported nor rejected.
                    foreach (GSDraftDungeonDifficulty difficulty in data.Values)
                    {
                        if (difficulty.pvpTier == pvpTier && difficulty.floorNumber == floorNumber && difficulty.group == group)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        Debug.LogError(string.Format("GSDraftDungeonDifficulty: Missing difficulty for pvp tier {0}, floor {1}, group {2}", pvpTier, floorNumber, group));
                    }
                }
            }
        }
    }
}
