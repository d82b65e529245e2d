/*
 * Maps a titan and level pair to up to three reward items and expands them into one flat list of
 * quantity-and-chance entries. A linear search over the loaded rows finds the matching record, and
 * each nonzero item slot goes through the crafting database's flattening call, appended in slot
 * order.
 */
using System;
using System.Collections.Generic;using System.Linq;using System.Text;

using Newtonsoft.Json;

/// <summary>
/// {"id":323,
/// "titanID":2,
/// "level":1,
/// "itemID_1":130005,
/// "itemID_2":0,
/// "itemID_3":0}
/// </summary>
/// 
[Serializable]
public class GSGuildTitanReward : GSStaticData<GSGuildTitanReward>
{ 
	public int titanID;
	public int level;
	public int itemID_1;
	public int itemID_2;
	public int itemID_3;

    // titan id and level are the key
    public static List<DB.CraftingDB.QuantityChanceItem> GetRewardQuantityChanceItemsForTitan(int titanID, int level)
    {
        // The method always returns a list. It is empty when no row matches or every slot is zero.
        List<DB.CraftingDB.QuantityChanceItem> o_qcItems = new List<DB.CraftingDB.QuantityChanceItem>();

        // If several rows share the same titanID and level, only the first in enumeration order is
        // used.
        GSGuildTitanReward guildTitanReward = data.Values.FirstOrDefault(x => x.titanID == titanID && x.level == level);
        if (guildTitanReward != null)
        {
            // Zero marks an empty slot. For example, itemID_1 130005 with the other two slots at 0
            // yields only the entries flattened from 130005.
            if (guildTitanReward.itemID_1 != 0)
            {
                o_qcItems.AddRange(DB.CraftingDB.FlattenItemQC(guildTitanReward.itemID_1));
            }

            if (guildTitanReward.itemID_2 != 0)
            {
                o_qcItems.AddRange(DB.CraftingDB.FlattenItemQC(guildTitanReward.itemID_2));
            }

            if (guildTitanReward.itemID_3 != 0)
            {
                o_qcItems.AddRange(DB.CraftingDB.FlattenItemQC(guildTitanReward.itemID_3));
            }
        }


        return o_qcItems;
    }
}
