/*
 * Per-tier rows of tiered gacha events: each row names its event, its gacha box and the cost of a
 * pull as a required item, crowns or coins. Static lookups group rows into lists by event ID and
 * by box ID, and total the quantity per event. Each index is filled from the loaded data on first
 * use and emptied by OnClearStaticCache. Instance helpers pick the icon, tooltip, owned amount and
 * required amount from whichever cost applies: a required item first, then crowns, otherwise
 * coins.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GSTieredGachaItems : GSStaticData<GSTieredGachaItems>
{
    public string event_id;
    public string gacha_id;
    public int quantity;
    public int item_required_id;
    public int item_required_qty;
    public int coin_cost;
    public int crown_cost;
    public string object_image;
    public string spine_animation;
    public string sequence_box;

    static Dictionary<string, List<GSTieredGachaItems>> s_ByEventId = new Dictionary<string, List<GSTieredGachaItems>>();
    static Dictionary<string, List<GSTieredGachaItems>> s_ByBoxId = new Dictionary<string, List<GSTieredGachaItems>>();
    static Dictionary<string, int> s_ByQuantity = new Dictionary<string, int>();

	public static List<GSTieredGachaItems> ByEventId(string eventId)
    {
        if (GSStaticData<GSTieredGachaItems>.data != null)
        {
            if (s_ByEventId.Count <= 0)
            {
                foreach (GSTieredGachaItems data in GSStaticData<GSTieredGachaItems>.data.Values)
                {
                    // Rows are appended in the order data.Values yields them. The returned list is
                    // the cached one, so a caller that changes it changes the index.
                    if (s_ByEventId.ContainsKey(data.event_id))
                        s_ByEventId[data.event_id].Add(data);
                    else
                    {
                        s_ByEventId.Add(data.event_id, new List<GSTieredGachaItems>());
                        s_ByEventId[data.event_id].Add(data);
                    }
                }
            }

            if (s_ByEventId.ContainsKey(eventId))
                return s_ByEventId[eventId];
            Debug.LogError("eventID " + eventId + " was not found!");
        }

        return null;
    }

    public static List<GSTieredGachaItems> ByBoxId(string boxId)
    {
        if (GSStaticData<GSTieredGachaItems>.data != null)
        {
            if (s_ByBoxId.Count <= 0)
            {
                foreach (GSTieredGachaItems data in GSStaticData<GSTieredGachaItems>.data.Values)
                {
                    // Rows are grouped by gacha_id, which IsTiered matches against the gacha box
                    // id.
                    if (s_ByBoxId.ContainsKey(data.gacha_id))
                        s_ByBoxId[data.gacha_id].Add(data);
                    else
                    {
                        s_ByBoxId.Add(data.gacha_id, new List<GSTieredGachaItems>());
                        s_ByBoxId[data.gacha_id].Add(data);
                    }
                }
            }

            if (s_ByBoxId.ContainsKey(boxId))
                return s_ByBoxId[boxId];
        }

        return null;
    }

    /// <summary>
    /// Returns the event ID of the first tier row tied to this store item's gacha box. It returns
    /// null when the store item is not a gacha box or when its box has no tier rows, so the result
    /// is a string or null, not a bool.
    /// </summary>
    public static string IsTiered(int storeID)
    {
        string eventID = null;

        if (GSGachaBox.IsGachaBox(storeID))
        {
            GSGachaBox gachaBox = GSGachaBox.ByStoreItemID(storeID);
            // ByBoxId returns null without logging for an unknown box, and the check below handles
            // that case.
            var v = ByBoxId(gachaBox.id);
            if (v != null && v.Count > 0)
            {
                eventID = v[0].event_id;
            }
        }

        return eventID;
    }

    public static int ByQuantity(string eventId)
    {
        if (GSStaticData<GSTieredGachaItems>.data != null)
        {
            if (s_ByQuantity.Count <= 0)
            {
                foreach (GSTieredGachaItems data in GSStaticData<GSTieredGachaItems>.data.Values)
                {
                    // Quantities of all rows that share an event ID are summed. For example, rows
                    // of 1, 10 and 50 for one event give 61.
                    if (s_ByQuantity.ContainsKey(data.event_id))
                        s_ByQuantity[data.event_id] += data.quantity;
                    else
                    {
                        s_ByQuantity.Add(data.event_id, data.quantity);
                    }
                }
            }

            if (s_ByQuantity.ContainsKey(eventId))
                return s_ByQuantity[eventId];
            Debug.LogError("eventID " + eventId + " was not found!");
        }

        // The result is 0 both when the data is not loaded and when the event is unknown; only the
        // second case logs.
        return 0;
    }

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_ByBoxId.Clear();
        s_ByEventId.Clear();
        s_ByQuantity.Clear();
    }
    public string GetIcon()
    {
        if (item_required_id > 0)
        {
            return DB.ItemDB.GetItem(item_required_id).img;
        }
        // With no required item, crowns are shown when crown_cost is positive, otherwise coins,
        // even if coin_cost is also 0.
        return DB.ItemDB.CurrencySpritePath(crown_cost > 0 ? LocalUser.CurrencyEnum.crown : LocalUser.CurrencyEnum.coin, false);
    }



    public void SetTooltip(TooltipButton tt)
    {
        if (item_required_id > 0)
        {
            tt.GenerateFromItem(DB.ItemDB.GetItem(item_required_id));
        }
        else
        {
            // The currency enum is passed to the tooltip as its int value, with the same
            // crown-or-coin choice as GetIcon.
            tt.GenerateFromCurrency((int)(crown_cost > 0 ? LocalUser.CurrencyEnum.crown : LocalUser.CurrencyEnum.coin));
        }
    }

    public int GetOwnedAmount()
    {
        if (item_required_id > 0)
        {
            // An item the user has never owned has no entry and falls through to 0.
            if (BlitzHelper.currentUser.items.ContainsKey(item_required_id))
            {
                return BlitzHelper.currentUser.items[item_required_id];
            }
        }
        else
        {
            // The currency amount is cast to int for the return.
            return (int)CurrencyManager.getCurrency((int)(crown_cost > 0 ? LocalUser.CurrencyEnum.crown : LocalUser.CurrencyEnum.coin));
        }
        return 0;
    }

    public int GetAmountRequired()
    {
        // item_required_qty is checked before crowns and coins. A row with both an item quantity
        // and a crown cost reports the item quantity, and a row with no positive cost reports 0.
        if (item_required_qty > 0)
        {
            return item_required_qty;
        }
        else if (crown_cost > 0)
        {
            return crown_cost;
        }
        else if (coin_cost > 0)
        {
            return coin_cost;
        }
        return 0;
    }
}
