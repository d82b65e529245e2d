/*
 * Android store rows for in-app purchases, with two lookups built lazily: one by internal purchase
 * id and one by store product id. Each index is filled on its first query from every loaded row,
 * and the first row wins when ids repeat. Clearing the static cache empties both indexes, so the
 * next query rebuilds them from fresh data. A missing key logs an error and returns null, and a
 * query before data is loaded returns null without logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using UnityEngine;

///
/// 	{"IAPID":1,
///         "displayName":"Bag of coins",
///         "descQuantity":"summon this amount of coins",
///         "desc":"description here"}

[Serializable]
public class GSIAPDataAndroid : GSStaticData<GSIAPDataAndroid>
{
    public int IAPID;
    public string productID;
    public string displayName;
    public int descQuantity;
    public string desc;
    
    /// <summary>
    /// This index is filled only by ByIAPId, and an empty index means it has not been built yet.
    /// </summary>
    private static Dictionary<int, GSIAPDataAndroid> s_ByIAPId = new Dictionary<int,GSIAPDataAndroid>();
    public static GSIAPDataAndroid ByIAPId(int IAPId)
    {
        if(data != null)
        {
            // An empty table leaves the index empty too, so the rows are scanned again on each
            // call.
            if(s_ByIAPId.Count <= 0)
            {
                foreach(GSIAPDataAndroid entry in data.Values)
                {
                    // When IAPID values repeat, the first row seen is kept and later ones are
                    // unreachable by id.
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
                Debug.LogError("Android IAP id " + IAPId + " was not found!");
            }
        }

        return null;
    }

    private static Dictionary<string, GSIAPDataAndroid> s_ByProductId = new Dictionary<string,GSIAPDataAndroid>();
    public static GSIAPDataAndroid ByProductId(string productId)
    {
        if(GSStaticData<GSIAPDataAndroid>.data != null)
        {
            if(s_ByProductId.Count <= 0)
            {
                foreach(GSIAPDataAndroid entry in data.Values)
                {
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
    /// Both indexes must be emptied here, or lookups after a reload would still return rows from
    /// the old data.
    /// </summary>
    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();

        s_ByIAPId.Clear();
        s_ByProductId.Clear();
    }
}
