/*
 * Attribute rows tied to items, each holding three integer values and a string. ByItemId groups
 * rows by itemID on first use. Add inserts a new row into the table and also into the group index,
 * but only if that index is already built, so rows made at runtime reach lookups either way.
 * Clearing the static cache empties the index.
 */
using System;
using System.Collections.Generic;using System.Linq;using System.Text;

using Newtonsoft.Json;
using UnityEngine;

///
/// {"id":1,
/// "itemID":1,
/// "val1":810,
/// "val2":0,
/// "val3":0}
[Serializable]
public class GSItemAttributes : GSStaticData<GSItemAttributes>
{ 
	public int itemID;
	public int val1;
	public int val2;
	public int val3;
    public string stringValA;

    private static Dictionary<int, List<GSItemAttributes>> s_ByItemID = new Dictionary<int, List<GSItemAttributes>>();
    /// <summary>
    /// Returns the cached group list itself, or null with a logged error when no row has that item
    /// id.
    /// </summary>
    public static List<GSItemAttributes> ByItemId(int itemId)
    {
        if(data != null)
        {
            if(s_ByItemID.Count <= 0)
            {
                foreach(GSItemAttributes entry in data.Values)
                {
                    if(s_ByItemID.ContainsKey(entry.itemID))
                    {
                        s_ByItemID[entry.itemID].Add(entry);
                    }
                    else
                    {
                        s_ByItemID.Add(entry.itemID, new List<GSItemAttributes>());
                        s_ByItemID[entry.itemID].Add(entry);
                    }
                }
            }

            if(s_ByItemID.ContainsKey(itemId))
            {
                return s_ByItemID[itemId];
            }
            else
            {
                Debug.LogError("item id " + itemId + " was not found!");
            }
        }

        return null;
    }

    public override string ToString()
    {
        return string.Format("(itemID : {0}, stringValA : {1}, val1 : {2}, val2 : {3}, val3 : {4})", itemID, stringValA, val1, val2, val3);
    }

    public static void Add(GSItemAttributes attr)
    {
        data.Add(attr.id, attr);

        // An unbuilt index is left alone, because its first build will read the new row from data.
        if (s_ByItemID.Count > 0)
        {
            List<GSItemAttributes> list = null;
            // TryGetValue lets the first row for a new item id create its group list.
            if (!s_ByItemID.TryGetValue(attr.itemID, out list))
            {
                list = new List<GSItemAttributes>();
                s_ByItemID.Add(attr.itemID, list);
            }

            list.Add(attr);
        }
    }

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_ByItemID.Clear();
    }
}
