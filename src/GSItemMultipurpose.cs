/*
 * Multipurpose item rows, each attaching one action (consume, give or chance) to a name_id, with
 * an optional currency, key, item, value range and weight. Three indexes are built from all rows
 * on first use: crafting costs per name_id from consume rows, all rows per name_id, and rows per
 * name_id and action. All three are emptied when the static cache is cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

///
///  {"id": "10",
/// 	"name_id": "mpitm_IAP1",
/// 	"action_type": 1,
/// 	"chance_group": null,
/// 	"currency_type": null,
/// 	"user_key": null,
/// 	"item_nameid": "overworld2_backimg_value",
/// 	"multipurpose_name_id": null,
/// 	"min_value": 1,
/// 	"max_value": 1,
/// 	"weight": null}]}
[Serializable]
public class GSItemMultipurpose : GSStaticData<GSItemMultipurpose>
{
	/// <summary>
	/// These numbers match the integer action_type values in the data; for example, 1 reads as
	/// consume.
	/// </summary>
	public enum ItemAction { consume = 1, give = 2, chance = 3 }

	public string name_id;
	public ItemAction action_type;
    /// <summary>
    /// Nullable fields let JSON null values load as no value instead of zero.
    /// </summary>
    public int? chance_group;
	public LocalUser.CurrencyEnum? currency_type;
	public int? user_key;
	public string item_nameid;
	public string multipurpose_name_id;

	/// <summary>
	/// The JSON names min_value and max_value are loaded into min and max.
	/// </summary>
	[Newtonsoft.Json.JsonProperty("min_value")]
	public int? min;
	[Newtonsoft.Json.JsonProperty("max_value")]
	public int? max;
    public int? weight;

    // Used for overriding name id's in MultimpurposeItems as they're needed for calculation in crafting, but may not be the actual name used for crafting.
    private string overrideNameId;
    /// <summary>
    /// Plain get and set around the field, which no method in this class reads.
    /// </summary>
    public string OverrideNameId
    {
        get{return overrideNameId;}
        set{overrideNameId = value;}
    }

    /// <summary>
    /// Cache used by Cost, where an empty dictionary means it has not been built yet.
    /// </summary>
    public static Dictionary<string, DB.CraftingDB.CraftCosts> s_Costs = new Dictionary<string, DB.CraftingDB.CraftCosts>();
    /// <summary>
    /// Collects each consume row's costs into one CraftCosts per name_id, using max as the amount;
    /// min is not used. For example, two consume rows for one name, one with user_key 3 and max 2
    /// and one with a currency and max 100, call AddKeyCost(3, 2) and AddCurrencyCost on the same
    /// object. A single row can add a key, a currency and an item cost together.
    /// </summary>
    public static DB.CraftingDB.CraftCosts Cost(string nameid)
    {
        if(data != null)
        {
            if(s_Costs.Count <= 0)
            {
                foreach(GSItemMultipurpose entry in data.Values)
                {
                    // Rows without max are skipped entirely, even if they name a key, a currency
                    // or an item.
                    if(entry.action_type == ItemAction.consume && entry.max.HasValue)
                    {
                        if(!s_Costs.ContainsKey(entry.name_id))
                        {
                            s_Costs.Add(entry.name_id, new DB.CraftingDB.CraftCosts());
                        }

                        if(entry.user_key.HasValue)
                        {
                            s_Costs[entry.name_id].AddKeyCost(entry.user_key.Value, entry.max.Value);
                        }

                        if(entry.currency_type.HasValue)
                        {
                            s_Costs[entry.name_id].AddCurrencyCost((int)entry.currency_type.Value, entry.max.Value);
                        }

                        if(!string.IsNullOrEmpty(entry.item_nameid))
                        {
                            var item = GSItem.ByNameId(entry.item_nameid);

                            // An item_nameid that GSItem cannot resolve adds no item cost, and
                            // ByNameId logs the miss.
                            if(item != null)
                            {
                                s_Costs[entry.name_id].AddItemCost(item.ID, entry.max.Value);
                            }
                        }
                    }
                }
            }

            if(s_Costs.ContainsKey(nameid))
            {
                return s_Costs[nameid];
            }
        }

        // An unknown name, or a call made before data loads, gets a new empty cost object rather
        // than null, and that object is not stored in the cache.
        return new DB.CraftingDB.CraftCosts();
    }

    private static Dictionary<string, List<GSItemMultipurpose>> s_ByNameId = new Dictionary<string, List<GSItemMultipurpose>>();
    public static List<GSItemMultipurpose> ByNameID(string nameId)
    {
        if(data != null)
        {
            if(s_ByNameId.Count <= 0)
            {
                foreach(GSItemMultipurpose entry in data.Values)
                {
                    // Rows with no name_id are left out of this index.
                    if (!string.IsNullOrEmpty(entry.name_id))
                    {
                        if (s_ByNameId.ContainsKey(entry.name_id))
                        {
                            s_ByNameId[entry.name_id].Add(entry);
                        }
                        else
                        {
                            s_ByNameId.Add(entry.name_id, new List<GSItemMultipurpose>());
                            s_ByNameId[entry.name_id].Add(entry);
                        }
                    }
                }
            }

            if(s_ByNameId.ContainsKey(nameId))
            {
                return s_ByNameId[nameId];
            }
            else
            {
                Debug.LogError("multipurpose item with name " + nameId + " was not found!");
            }
        }

        return null;
    }

    private static Dictionary<string, Dictionary<ItemAction, List<GSItemMultipurpose>>> s_ActionByNameId = new Dictionary<string, Dictionary<ItemAction, List<GSItemMultipurpose>>>();
    /// <summary>
    /// Looks up rows first by name and then by action, building the nested index on first use.
    /// </summary>
    public static List<GSItemMultipurpose> ActionByNameID(string nameId, ItemAction action)
    {
        if(data != null)
        {
            if(s_ActionByNameId.Count <= 0)
            {
                foreach(GSItemMultipurpose entry in data.Values)
                {
                    if(s_ActionByNameId.ContainsKey(entry.name_id))
                    {
                        if(s_ActionByNameId[entry.name_id].ContainsKey(entry.action_type))
                        {
                            s_ActionByNameId[entry.name_id][entry.action_type].Add(entry);
                        }
                        else
                        {
                            s_ActionByNameId[entry.name_id].Add(entry.action_type, new List<GSItemMultipurpose>());
                            s_ActionByNameId[entry.name_id][entry.action_type].Add(entry);
                        }
                    }
                    else
                    {
                        s_ActionByNameId.Add(entry.name_id, new Dictionary<ItemAction, List<GSItemMultipurpose>>());
                        s_ActionByNameId[entry.name_id].Add(entry.action_type, new List<GSItemMultipurpose>());
                        s_ActionByNameId[entry.name_id][entry.action_type].Add(entry);
                    }
                }
            }

            if(s_ActionByNameId.ContainsKey(nameId))
            {
                if(s_ActionByNameId[nameId].ContainsKey(action))
                {
                    return s_ActionByNameId[nameId][action];
                }

                // A known name with no rows for that action returns null without logging, unlike
                // an unknown name.
                return null;
            }
            else
            {
                Debug.LogError("multipurpose item with name " + nameId + " was not found!");
            }
        }

        return null;
    }

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_ByNameId.Clear();
        s_ActionByNameId.Clear();
        s_Costs.Clear();
    }
}
