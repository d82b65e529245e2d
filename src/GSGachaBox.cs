/*
 * Describes gacha boxes sold as store items and finds a box from its store item id. The lookup
 * goes through a static map from store item id to box id, which is built on first use and cleared
 * with the static cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Extensions;
using Newtonsoft.Json;
using UnityEngine;
using Core;

/// Runtime representation of static data defined for a "GSGachaBox".
[Serializable]
public class GSGachaBox : GSStaticData<GSGachaBox>
{
    static Dictionary<int, string> s_IdByStoreItemID = new Dictionary<int, string>();

    public string Image;

    public int StoreItem;

    public int Resettable;

    public int Cost;

    public LocalUser.CurrencyEnum? CurrencyType;

    public int CostItem;

    public string Chest;

    public string GachaHeaderText;

    public string BelowChestText;

    public string AboveButtonText;

    public string bannerColorHex;

    public string backgroundColorHex;

    public string backgroundImage;

    public bool tabVisible;

    public string tabName;

    public string tabIcon;

    public float tabSortOrder;

    // Access
    public static bool IsGachaBox(int storeItemID)
    {
        // An empty map means unbuilt, so with no box rows every call rebuilds it.
        if (s_IdByStoreItemID.Count <= 0)
        {
            Initialize();
        }

        return s_IdByStoreItemID.ContainsKey(storeItemID);
    }

    public static GSGachaBox ByStoreItemID(int storeItemID)
    {
        if (s_IdByStoreItemID.Count <= 0)
        {
            Initialize();
        }

        if (s_IdByStoreItemID.ContainsKey(storeItemID))
        {
            // The mapped id indexes data directly, giving the loaded row.
            return data[s_IdByStoreItemID[storeItemID]];
        }

        // An unknown store item logs an error and returns null.
        Debug.LogError("GSGachaBox.ByStoreItemID: Cannot find gacha box for store item with id \"" + storeItemID + "\".");

        return null;
    }

    // Runtime

    private static void Initialize()
    {
        // Replaces the map; when two boxes share a StoreItem, the one enumerated later overwrites
        // the earlier one.
        s_IdByStoreItemID = new Dictionary<int, string>(data.Count);

        foreach (var gs in data.Values)
        {
            s_IdByStoreItemID[gs.StoreItem] = gs.id;
        }
    }

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();

        // Clearing empties the map so the next lookup rebuilds it.
        s_IdByStoreItemID.Clear();
    }
}
