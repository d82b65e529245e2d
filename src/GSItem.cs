/*
 * Item definitions with localized display text, lookups built lazily by category and by name id,
 * and on-demand creation of currency items. GetCurrency derives an id from the currency type and
 * amount, and returns the stored item if that id already exists. Otherwise it clones a base
 * currency item, registers the clone in the item table and, if built, in the name index, and adds
 * a matching attribute row. OnClearStaticCache empties both indexes so they rebuild on next use.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using UnityEngine;

/// {"id":1011,
/// "name_id":"bag of key fragments2",
/// "name":"itmName_key1",
/// "description":"key frag desc1",
/// "category":4,
/// "property":1,
/// "rarity":1,
/// "level":1,
/// "val0":1,
/// "img":"spr_ItemIcon_Key_Frag_01"
///}
[Serializable]

public class GSItem : GSStaticData<GSItem>
{
    public string name_id;
    public string name;
    public string displayName;
    public string description;
    public string displayDescription;
    public int category;
	public int property;
	public int rarity;
	public int level;
	public int val0;
	public string img;

	/// <summary>
	/// This parses the string id, and int.Parse throws for a non-numeric id.
	/// </summary>
	public int ID
	{
		get{ return int.Parse(id); }
	}

    public string localizedDisplayName
    {
		get{ return LocUtil.Localize(displayName); }
    }

    public string localizedDisplayDescription
    {
		get{ return LocUtil.Localize(displayDescription); }
    }


    private static Dictionary<int, List<GSItem>> byCategoryID = new Dictionary<int, List<GSItem>>();
    public static List<GSItem> ByCategoryId(int category)
    {
        if(data != null)
        {
            // The index is built once from all items, so an item added to data later appears only
            // if the index was still empty at that point.
            if(byCategoryID.Count <= 0)
            {
                foreach(GSItem entry in data.Values)
                {
                    if(byCategoryID.ContainsKey(entry.category))
                    {
                        byCategoryID[entry.category].Add(entry);
                    }
                    else
                    {
                        byCategoryID.Add(entry.category, new List<GSItem>());
                        byCategoryID[entry.category].Add(entry);
                    }
                }
            }

            if(byCategoryID.ContainsKey(category))
            {
                return byCategoryID[category];
            }
            else
            {
                Debug.LogError("category " + category + " was not found!");
            }
        }

        return null;
    }

    private static Dictionary<string, GSItem> byNameId = new Dictionary<string, GSItem>();
    public static GSItem ByNameId(string nameId)
    {
        if(data != null)
        {
            if(byNameId.Count <= 0)
            {
                foreach(GSItem entry in data.Values)
                {
                    // When name_id values repeat, the first item is kept.
                    if(!byNameId.ContainsKey(entry.name_id))
                    {
                        byNameId.Add(entry.name_id, entry);
                    }
                }
            }

            if(byNameId.ContainsKey(nameId))
            {
                return byNameId[nameId];
            }
            else
            {
                Debug.LogError("item with name " + nameId + " was not found!");
            }
        }

        return null;
    }

    public static GSItem GetCurrency(LocalUser.CurrencyEnum currency, int quanitity)
    {
        // Worked example: a currency whose enum value is 1 with quantity 50 gives -1 * 100000000 *
        // 1 + 50 = -99999950, so the id is "-99999950".
        int itemId = -1 * 100000000 * (int)currency + quanitity;
        string id = itemId.ToString();

        // Repeat calls with the same currency and quantity return here and reuse the item made
        // earlier.
        if (GSItem.IDExists(id))
            return GSItem.ByID(id);

        GSItem baseItem = null;

        // Only crowns and coins have a base item; any other currency logs an error and returns
        // null.
        switch (currency)
        {
            case LocalUser.CurrencyEnum.crowns:
                baseItem = GSItem.ByID("71001");
                break;
            case LocalUser.CurrencyEnum.coins:
                baseItem = GSItem.ByID("70001");
                break;
        }

        if (baseItem == null)
        {
            Debug.LogError("GSItem.GetCurrency() Unable to find base item for currency type " + currency);
            return null;
        }

        // The shallow copy keeps the base item's name, description and image, and only the
        // identifiers are changed.
        GSItem newItem = (GSItem)baseItem.MemberwiseClone();
        newItem.id = id;
        newItem.name_id = id;
        GSItem.data.Add(newItem.id, newItem);

        // Only an index that is already built is updated here; an unbuilt one will pick up the
        // clone from data when it is first built.
        if (byNameId.Count > 0)
            byNameId.Add(newItem.name_id, newItem);

        // The attribute row puts the currency value in val1 and the quantity in val2, under the
        // same string id and derived numeric id as the item.
        GSItemAttributes.Add(new GSItemAttributes()
        {
            id = id,
            itemID = itemId,
            val1 = (int)currency,
            val2 = quanitity,
            val3 = 1
        });

        return newItem;
    }

    protected override void OnClearStaticCache()
    {
        byCategoryID.Clear();
        byNameId.Clear();
    }
}
