/*
 * Summon-key static rows, with an item-ID index that is built on first use and a search for all
 * keys whose summon group can produce a given character. ByItemID fills its dictionary from the
 * loaded data the first time it is called. OnClearStaticCache empties that dictionary, so the next
 * lookup rebuilds it from the current data.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class GSSummonKey : GSStaticData<GSSummonKey>
{
    public int itemID;
    public int storeItem;
    public string summonGroupID;
    public float commonChance;
    public float rareChance;
    public float veryRareChance;
    public float epicChance;
    public float legendaryChance;
    public string prefabName;
    public int hidden;
    public int sortOrder;

    static Dictionary<int, GSSummonKey> s_ByItemID = new Dictionary<int, GSSummonKey>();
    public static GSSummonKey ByItemID(int itemID)
    {
        // The index is built only while it is empty. If the data is not loaded yet, null is
        // returned and nothing is cached, so a later call tries again.
        if (s_ByItemID.Count <= 0)
        {
            if (GSStaticData<GSSummonKey>.data == null)
                return null;
            s_ByItemID = new Dictionary<int, GSSummonKey>(GSStaticData<GSSummonKey>.data.Count);
            foreach (GSSummonKey data in GSStaticData<GSSummonKey>.data.Values)
            {
                // Assigning through the indexer means a duplicate itemID keeps the last row seen
                // and throws no exception.
                s_ByItemID[data.itemID] = data;   
            }
        }

        if (s_ByItemID.ContainsKey(itemID))
            return s_ByItemID[itemID];
        // A missing ID logs an error and returns null; callers must check for null.
        Debug.LogError("itemID " + itemID + " was not found!");
        return null;
    }

    public static List<GSSummonKey> KeysThatSummonHero(string characterID)
    {
        List<GSSummonKey> summonKeys = new List<GSSummonKey>();
        List<GSSummonGroup> summonGroup = GSSummonGroup.GetSummonGroupsForCharaterID(characterID);
        foreach (var item in summonGroup)
        {
            foreach(var key in GSStaticData<GSSummonKey>.data.Values)
            {
                // The Contains check lists a key only once, even when more than one returned group
                // carries the same summonGroupID.
                if(Core.Str.Equals(key.summonGroupID,item.summonGroupID) && !summonKeys.Contains(key))
                {
                    summonKeys.Add(key);
                }
            }
        }
        return summonKeys;
    }

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_ByItemID.Clear();
    }
}
