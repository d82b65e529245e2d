/*
 * Static purchase records, each naming a granted item and a reference price. The numeric id is
 * turned into a store product id through the Android purchase table. IAPExists fills its
 * product-id list on its first call with loaded records, then answers by list membership.
 */
using System;
using System.Collections.Generic;using System.Linq;using System.Text;

using Newtonsoft.Json;

///
/// 	{"id":"1",
///         "name":"IAP",
///         "giveItemID":130002,
///         "priceDevReference":0.01}
[Serializable]
public class GSIAP : GSStaticData<GSIAP>
{ 
	public string name;
    public int giveItemID;
    public float priceDevReference;

    public int ID
    {
        // The id must be numeric text, because int.Parse throws on anything else.
        get{ return int.Parse(id); }
    }

    public string localizedName
    {
		get{ return LocUtil.Localize(name); }
    }

    private static List<string> s_IAPNames = new List<string>();
    public static bool IAPExists(string id)
    {
        if(s_IAPNames.Count <= 0)
        {
            foreach(GSIAP iap in GSIAP.data.Values)
            {
                s_IAPNames.Add(iap.ProductID());
            }
        }

        return s_IAPNames.Contains(id);
    }

    public string ProductID()
    {
        return GSIAPDataAndroid.ByIAPId(ID).productID;
    }
}
