/*
 * Lists the items in each gacha box. Rows are grouped by box id on first use, and ByGachaBoxID
 * resolves a box's row ids into a new list sorted by sortOrder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Extensions;
using Newtonsoft.Json;
using UnityEngine;
using Core;

/// Runtime representation of static data defined for a "GSGachaList".
[Serializable]
public class GSGachaList : GSStaticData<GSGachaList>, IComparable<GSGachaList>
{
    /// <summary>
    /// Holds row ids, not rows, per box id; an empty map marks it as unbuilt.
    /// </summary>
    static Dictionary<string, List<string>> s_IdsByGachaBoxID = new Dictionary<string, List<string>>();

    public string BoxID;

    public int ItemID;

    public int Quantity;

    public int multiplier;

    public bool rare;

    public int sortOrder;

    // Access
    public static List<GSGachaList> ByGachaBoxID(string gachaBoxID)
    {
        if (s_IdsByGachaBoxID.Count <= 0)
        {
            Initialize();
        }

        if (s_IdsByGachaBoxID.ContainsKey(gachaBoxID))
        {
            // A new list is built on each call, so callers may sort or modify it without touching
            // the cache.
            var gachaLists = new List<GSGachaList>(s_IdsByGachaBoxID[gachaBoxID].Count);

            for (int i = 0; i < s_IdsByGachaBoxID[gachaBoxID].Count; i++)
            {
                gachaLists.Add(data[s_IdsByGachaBoxID[gachaBoxID][i]]);
            }

            // Sorts ascending by sortOrder through CompareTo. List.Sort is not stable, so rows
            // with equal sortOrder may come back in any order.
            gachaLists.Sort();

            return gachaLists;
        }

        // An unknown box logs an error and returns an empty list rather than null.
        Debug.LogError("GSGachaList.ByGachaBoxID: Cannot find gacha list for gacha box with id \"" + gachaBoxID + "\".");

        return new List<GSGachaList>();
    }

    public int CompareTo(GSGachaList other)
    {
        if (other == null)
        {
            // A null other sorts after this row.
            return -1;
        }

        return this.sortOrder.CompareTo(other.sortOrder);
    }


    // Runtime

    private static void Initialize()
    {
        s_IdsByGachaBoxID = new Dictionary<string, List<string>>(data.Count);

        foreach (var gs in data.Values)
        {
            if (!s_IdsByGachaBoxID.ContainsKey(gs.BoxID))
            {
                s_IdsByGachaBoxID.Add(gs.BoxID, new List<string>());
            }

            s_IdsByGachaBoxID[gs.BoxID].Add(gs.id);
        }
    }

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();

        s_IdsByGachaBoxID.Clear();
    }
}
