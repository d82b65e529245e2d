/*
 * iOS counterpart of the Android purchase table, adding an Apple numeric id to each row. ByIAPId
 * and ByProductId each build a dictionary from all loaded rows on first use, and the first row
 * wins for a repeated key. An unknown key logs an error and returns null, and a query made before
 * data is loaded returns null silently. Both dictionaries are emptied with the static cache so
 * they rebuild on the next query.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using UnityEngine;

///
/// 	{"IAPID":1,
///         "productID":"iap_pack1",
///         "appleID":160,
///         "displayName":"Bag of coins",
///         "descQuantity":"Add this amount of coins",
///         "desc":"some developers say this is here!"}

[Serializable]
public class GSIAPDataIOS : GSStaticData<GSIAPDataIOS>
{
    public int IAPID;
    public string productID;
    public int appleID;
    public string displayName;
    public int descQuantity;
    public string desc;
    
    private static Dictionary<int, GSIAPDataIOS> s_ByIAPId = new Dictionary<int,GSIAPDataIOS>();
    public static GSIAPDataIOS ByIAPId(int IAPId)
    {
        if(data != null)
        {
            // Because the index is built only while empty, an empty table causes a fresh scan on
            // every call.
            if(s_ByIAPId.Count <= 0)
            {
                foreach(GSIAPDataIOS entry in data.Values)
                {
                    if(!s_ByIAPId.ContainsKey(entry.IAPID))
                    {
                        s_ByIAPId.Add(entry.IAPID, entry);
                    }
                }
            }

            if(s_ByIAPId.ContainsKey(IAPId))
            {
                return s_ByIAPId[IAPId];
            }
            else
            {
                Debug.LogError("IOS IAP id " + IAPId + " was not found!");
            }
        }

        return null;
    }

    private static Dictionary<string, GSIAPDataIOS> s_ByProductId = new Dictionary<string,GSIAPDataIOS>();
    public static GSIAPDataIOS ByProductId(string productId)
    {
        if(GSStaticData<GSIAPDataIOS>.data != null)
        {
            if(s_ByProductId.Count <= 0)
            {
                foreach(GSIAPDataIOS entry in data.Values)
                {
                    // If two rows share a productID, only the first one can be found through this
                    // lookup.
                    if(!s_ByProductId.ContainsKey(entry.productID))
                    {
                        s_ByProductId.Add(entry.productID, entry);
                    }
                }
            }

            if(s_ByProductId.ContainsKey(productId))
            {
                return s_ByProductId[productId];
            }
            else
            {
                Debug.LogError("product id " + productId + " was not found!");
            }
        }

        return null;
    }

    /// <summary>
    /// Clearing both caches keeps lookups in step with reloaded rows.
    /// </summary>
    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_ByProductId.Clear();
        s_ByIAPId.Clear();
    }
}
