/*
 * Looks up crafting data in the static GS tables and expands crafts, packs and multipurpose items
 * into flat lists of the leaf items they can yield. The plain Flatten methods and their QC
 * variants call one another by item category: crafts open through their crafting items, packs
 * through item attribute rows, and multipurpose items through their give and chance rows. On the
 * QC path each level multiplies chance and min/max quantity into the leaves below it.
 * RefineChanceGroups merges each chance group into one row with a display name, and the sort and
 * group methods order or merge flattened results for display. CraftCosts splits a craft's
 * requirements into item, key and currency cost lists, summing costs of the same type.
 */
namespace DB
{
    using Core;
    using Debug = UnityEngine.Debug;
    using Exception = System.Exception;
    using FileInfo = System.IO.FileInfo;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System;
    using UnityEngine;

    public class CraftingDB
    {
        /// <summary>
        /// Result record of the QC flatteners: one leaf item, its share of chance and the quantity
        /// range it can come in. Each flatten call builds new instances, and enclosing crafts and
        /// packs scale them in place as the recursion unwinds.
        /// </summary>
        public class QuantityChanceItem
        {
            public GSItem item;
            /// <summary>
            /// On the craft path this is a 0–1 fraction built from crafting item weights; on the
            /// multipurpose path it holds the row's raw weight, which is 100 when the row has none.
            /// </summary>
            public float chance;
            /// <summary>
            /// Both bounds start at the leaf's own count and are multiplied by each enclosing
            /// crafting item's min/max or pack row's val2/val3. For example, a 1..1 leaf inside a
            /// 2..4 crafting item inside a 3..3 pack row ends as 6..12.
            /// </summary>
            public int minQuantity;
            public int maxQuantity;
            /// <summary>
            /// Set only for entries built from a multipurpose currency row; every other constructor
            /// call leaves it at none.
            /// </summary>
            public LocalUser.CurrencyEnum currencyType;

            public QuantityChanceItem()
            {
            }

            public QuantityChanceItem(GSItem item, float chance, int min, int max, LocalUser.CurrencyEnum currencyType = LocalUser.CurrencyEnum.none)
            {
                this.item = item;
                this.chance = chance;
                minQuantity = min;
                maxQuantity = max;
                this.currencyType = currencyType;
            }
        }

        /// <summary>
        /// Generic display name ids that RefineChanceGroups writes into OverrideNameId when the
        /// rows of one chance group do not all show the same item.
        /// </summary>
        public const string GENERIC_LESSER_GEM_NAME = "RefItem_GenericRandom_lesserGem";
        public const string GENERIC_GIANT_GEM_NAME = "RefItem_GenericRandom_giantGem";
        public const string GENERIC_EPIC_GEM_NAME = "RefItem_GenericRandom_epicGem";
        public const string GENERIC_POTION_NAME = "RefItem_GenericRandom_potion";
        public const string GENERIC_TOKEN_NAME = "RefItem_GenericRandom_genericToken";
        public const string COMMON_TOKEN_NAME = "RefItem_GenericRandom_commonToken";
        public const string RARE_TOKEN_NAME = "RefItem_GenericRandom_rareToken";
        public const string VERYRARE_TOKEN_NAME = "RefItem_GenericRandom_veryrareToken";
        public const string EPIC_TOKEN_NAME = "RefItem_GenericRandom_epicToken";
        public const string LEGENDARY_TOKEN_NAME = "RefItem_GenericRandom_legendaryToken";

        public const string GENERIC_ITEM_NAME = "RefItem_GenericRandom_generic";

        /// <summary>
        /// Codes matched against craftingReqType in the CraftCosts constructor to decide which list
        /// a requirement row joins.
        /// </summary>
        public const int ITEM_CRAFTING_REQUIREMENT_TYPE = 1;
        public const int KEY_CRAFTING_REQUIREMENT_TYPE = 2;
        public const int CURRENCY_CRAFTING_REQUIREMENT_TYPE = 3;

        /// <summary>
        /// The currency kinds a craft cost names (CraftCost.type), numbered as CurrencyManager numbers them.
        /// </summary>
        public static class CurrencyType
        {
            public const int CROWNS = CurrencyManager.HARD_CURRENCY_TYPE;
            public const int COINS = CurrencyManager.SOFT_CURRENCY_TYPE;
        }

        /// <summary>
        /// structure to co-ordinate costs from all different locations in staticdata, extendable for future a
        /// new types
        /// </summary>
        [Serializable]
        public struct CraftCost
        {
            /// <summary>
            /// Holds the requirement's reqKey, read as an item, key or currency id depending on
            /// which CraftCosts list holds it.
            /// </summary>
            public int type;
            public int amount;

            public CraftCost(int type, int amount)
            {
                this.type = type;
                this.amount = amount;
            }
        }

        [Serializable]
        public class CraftCosts
        {
            /// <summary>
            /// Each list holds one craft's requirements of one kind, and AddCost keeps one entry
            /// per type in it by merging repeats.
            /// </summary>
            public List<DB.CraftingDB.CraftCost> m_ItemCosts;
            public List<DB.CraftingDB.CraftCost> m_KeyCosts;

            public List<DB.CraftingDB.CraftCost> m_CurrencyCosts;

            public CraftCosts()
            {
                m_ItemCosts = new List<DB.CraftingDB.CraftCost>();
                m_KeyCosts = new List<DB.CraftingDB.CraftCost>();
                m_CurrencyCosts = new List<DB.CraftingDB.CraftCost>();
            }

            /// <summary>
            /// Builds the lists from the static requirement rows for craftID, and a null row list
            /// leaves all three empty. For example, item rows (key 7, val 2) and (key 7, val 3)
            /// become one item cost (7, 5), while a row with val 0 adds nothing.
            /// </summary>
            public CraftCosts(int craftID)
            {
                List<GSCraftingRequirement> reqs = DB.CraftingDB.GetCraftingRequirement(craftID);
                int reqCount = reqs != null ? reqs.Count : 0;
                m_ItemCosts = new List<DB.CraftingDB.CraftCost>(reqCount);
                m_KeyCosts = new List<DB.CraftingDB.CraftCost>(reqCount);
                m_CurrencyCosts = new List<DB.CraftingDB.CraftCost>(reqCount);
                for (int k = 0; k < reqCount; ++k)
                {
                    switch (reqs[k].craftingReqType)
                    {
                        case ITEM_CRAFTING_REQUIREMENT_TYPE:
                            AddCost(ref m_ItemCosts, reqs[k].reqKey, reqs[k].reqVal);
                            break;

                        case KEY_CRAFTING_REQUIREMENT_TYPE:
                            AddCost(ref m_KeyCosts, reqs[k].reqKey, reqs[k].reqVal);
                            break;

                        case CURRENCY_CRAFTING_REQUIREMENT_TYPE:
                            AddCost(ref m_CurrencyCosts, reqs[k].reqKey, reqs[k].reqVal);
                            break;

                        // An unknown requirement type is logged and skipped, so the craft still
                        // gets its recognized costs.
                        default:
                            Debug.LogError("CraftCosts.Constructor: Craft with id " + craftID + " has a requirement with the unrecognized type " + reqs[k].craftingReqType + ".");
                            break;
                    }
                }
            }

            public DB.CraftingDB.CraftCost firstCurrencyCost
            {
                // Returns (-1, 0) when there is no currency cost. Entries added through AddCost
                // always have a positive amount, so amount 0 marks the empty case.
                get { return (m_CurrencyCosts != null && m_CurrencyCosts.Count > 0) ? m_CurrencyCosts.First() : new DB.CraftingDB.CraftCost(-1, 0); }
            }

            public DB.CraftingDB.CraftCost firstItemCost
            {
                get { return (m_ItemCosts != null && m_ItemCosts.Count > 0) ? m_ItemCosts.First() : new DB.CraftingDB.CraftCost(-1, 0); }
            }

            /// <summary>
            /// Merges a cost into costs by type: a matching entry gets the amounts summed, and
            /// otherwise a new entry is appended. Amounts of zero or below are ignored. The ref
            /// parameter lets a null list be replaced by a new one that the field then holds.
            /// </summary>
            private void AddCost(ref List<DB.CraftingDB.CraftCost> costs, int costType, int costAmount)
            {
                if (costAmount > 0)
                {
                    int index, count = (costs != null ? costs.Count : 0);
                    for (index = 0; index < count; ++index)
                    {
                        if (costs[index].type == costType)
                        {
                            // CraftCost is a struct, so the list slot is overwritten with a new
                            // value; changing the copy that the indexer returns would not stick.
                            costs[index] = new DB.CraftingDB.CraftCost(costType, costs[index].amount + costAmount);
                            break;
                        }
                    }
                    // The loop breaks on a match, so index reaches count only when no entry had
                    // this type.
                    if (index == count)
                    {
                        if (costs == null)
                        {
                            costs = new List<DB.CraftingDB.CraftCost>();
                        }
                        costs.Add(new DB.CraftingDB.CraftCost(costType, costAmount));
                    }
                }
            }

            /// <summary>
            /// These public adders apply the same merge-by-type rule after construction.
            /// </summary>
            public void AddCurrencyCost(int costType, int costAmount)
            {
                AddCost(ref m_CurrencyCosts, costType, costAmount);
            }

            public void AddItemCost(int costType, int costAmount)
            {
                AddCost(ref m_ItemCosts, costType, costAmount);
            }

            public void AddKeyCost(int costType, int costAmount)
            {
                AddCost(ref m_KeyCosts, costType, costAmount);
            }
        }

        public static void Reset()
        {
        }

        public static void initFromEditor()
        {
        }
        public static void init()
        {
            TextAsset asset = DBFileHelper.TestLoadFromAB("CraftingDB");
        }
        private static void initFromJSON()
        {
        }

        /// <summary>
        /// CraftCosts and GetCraftingIDFromEggItem both read requirement rows through this
        /// pass-through.
        /// </summary>
        public static List<GSCraftingRequirement> GetCraftingRequirement(int craftID)
        {
            return GSCraftingRequirement.ByCraftingID(craftID);
        }

        /// <summary>
        /// Returns the first craft of craftingType 6 that has any requirement row whose reqKey
        /// equals itemID, whatever that row's requirement type. Crafts are checked in the order the
        /// crafting table enumerates them. 0 is returned when no craft matches.
        /// </summary>
        public static int GetCraftingIDFromEggItem(int itemID)
        {
            List<int> fusionCraftingIDs = new List<int>();

            foreach (GSCrafting crafting in GSStaticData<GSCrafting>.data.Values)
            {
                // Only crafts of this type are searched, so other crafts never match even if they
                // list the item.
                if (crafting.craftingType == 6)
                {
                    fusionCraftingIDs.Add(crafting.ID);
                }
            }

            if (fusionCraftingIDs.Count > 0)
            {
                //cycle through Fusion crafts, check against all requirements
                foreach (int craftID in fusionCraftingIDs)
                {
                    List<GSCraftingRequirement> reqs = GetCraftingRequirement(craftID);
                    if (reqs.Count >= 1)
                    {
                        foreach (GSCraftingRequirement req in reqs)
                        {
                            if (req.reqKey == itemID)
                            {
                                return req.craftingID;
                            }
                        }
                    }
                }
            }
            return 0; //no valid fusionID found
        }

        public static List<GSCraftingItem> GetCraftingItems(int craftingID)
        {
            // Scans the whole crafting item table on every call. The result keeps table order and
            // is an empty list, not null, for an unknown id.
            List<GSCraftingItem> cItems = new List<GSCraftingItem>();

            foreach (GSCraftingItem ci in GSStaticData<GSCraftingItem>.data.Values)
            {
                if (ci.craftingID == craftingID)
                {
                    cItems.Add(ci);
                }
            }
            return cItems;
        }

        public static List<int> GetCraftingItemItemIDs(int craftingID)
        {
            // Repeated item ids are kept, so FlattenCraft opens each crafting item row's contents
            // once per row.
            List<int> ids = new List<int>();

            foreach (GSCraftingItem ci in GetCraftingItems(craftingID))
            {
                ids.Add(ci.itemID);
            }

            return ids;
        }

        /// <summary>
        /// Expands every crafting item of the craft through FlattenItem, so nested crafts and packs
        /// are opened as well. Duplicates remain, and no chance or quantity is kept. When AddItem
        /// is given, it decides what each leaf contributes.
        /// </summary>
        public static List<GSItem> FlattenCraft(int craftingID, Func<GSItem, List<GSItem>> AddItem = null)
        {
            List<GSItem> items = new List<GSItem>();
            foreach (int itemID in GetCraftingItemItemIDs(craftingID))
            {
                items.AddRange(FlattenItem(itemID, AddItem));
            }
            return items;
        }

        /// <summary>
        /// Treats val1 of each item attribute row as the id of a contained item and expands it in
        /// turn.
        /// </summary>
        public static List<GSItem> FlattenPack(int itemID, Func<GSItem, List<GSItem>> AddItem = null)
        {
            List<GSItem> items = new List<GSItem>();
            foreach (GSItemAttributes item in ItemDB.GetItemAttributes(itemID))
            {
                items.AddRange(FlattenItem(item.val1, AddItem));
            }
            return items;
        }

        /// <summary>
        /// Skips consume rows. Each other row contributes its item_nameid item and recurses into
        /// its nested multipurpose name. Results are keyed by name_id, so an item reached through
        /// several rows or levels appears once.
        /// </summary>
        public static List<GSItem> FlattenMultipurpose(string nameid, Func<GSItem, List<GSItem>> AddItem = null)
        {
            Dictionary<string, GSItem> gsitems = new Dictionary<string, GSItem>();

            List<GSItemMultipurpose> mpitems = GSItemMultipurpose.ByNameID(nameid);

            for (int n = 0; n < mpitems.Count; n++)
            {
                if (mpitems[n].action_type != GSItemMultipurpose.ItemAction.consume)
                {
                    if (!string.IsNullOrEmpty(mpitems[n].item_nameid))
                    {
                        GSItem mpitem = GSItem.ByNameId(mpitems[n].item_nameid);
                        if (!gsitems.ContainsKey(mpitem.name_id))
                            gsitems.Add(mpitem.name_id, mpitem);
                    }
                    if (!string.IsNullOrEmpty(mpitems[n].multipurpose_name_id))
                    {
                        List<GSItem> gsmpitems = FlattenMultipurpose(mpitems[n].multipurpose_name_id);
                        for (int i = 0; i < gsmpitems.Count; i++)
                        {
                            if (!gsitems.ContainsKey(gsmpitems[i].name_id))
                                gsitems.Add(gsmpitems[i].name_id, gsmpitems[i]);
                        }
                    }
                }
            }
            return gsitems.Values.ToList();
        }

        /// <summary>
        /// Dispatches on category: a craft opens the crafting id held in val0, a pack opens its
        /// attribute rows, a multipurpose item opens by name_id, and every other category is a
        /// leaf. An id that ItemDB does not know yields an empty list. The craft and pack branches
        /// call back into this method, so the recursion ends only at leaves.
        /// </summary>
        public static List<GSItem> FlattenItem(int itemID, Func<GSItem, List<GSItem>> AddItem = null)
        {
            List<GSItem> items = new List<GSItem>();
            if (ItemDB.ItemExists(itemID))
            {
                GSItem item = ItemDB.GetItem(itemID);
                switch ((ItemCategory)item.category)
                {
                    case ItemCategory.Craft:
                        items.AddRange(FlattenCraft(item.val0, AddItem));
                        break;

                    case ItemCategory.Pack:
                        items.AddRange(FlattenPack(item.ID, AddItem));
                        break;
                    case ItemCategory.MultipurposeItem:
                        items.AddRange(FlattenMultipurpose(item.name_id, AddItem));
                        break;

                    default:
                        // Without AddItem the leaf itself is added. With it, the callback's list
                        // is added instead, which may hold several items or none.
                        if (AddItem == null)
                            items.Add(item);
                        else items.AddRange(AddItem(item));
                        break;
                }
            }

            return items;
        }

        /// <summary>
        /// Turns crafting item weights into chances and multiplies them into every leaf below. For
        /// example, weights 1 and 3 give 0.25 and 0.75, and a leaf inside the second item that
        /// already had chance 0.5 ends at 0.375.
        /// </summary>
        private static List<QuantityChanceItem> FlattenCraftQC(int craftingID, string debugPath)
        {
            // The trace string grows by one line per level and is handed to nested calls, so it
            // records the chain of crafts, packs and items that led here.
            string curPath = debugPath;
            debugPath = curPath + "\nFlattenCraftQC on craft with id " + craftingID + ".";
            List<QuantityChanceItem> items = new List<QuantityChanceItem>();

            int weightTotal = 0;
            var craftItems = GetCraftingItems(craftingID);
            // A craft with no crafting items returns an empty list before any weight is summed.
            if (craftItems == null || craftItems.Count <= 0) return items;

            foreach (GSCraftingItem craftItem in craftItems)
            {
                weightTotal += craftItem.weight;
            }

            foreach (GSCraftingItem craftItem in craftItems)
            {
                // Dividing by the float total keeps the result fractional. When every weight is 0,
                // each crafting item gets 1.0 instead of dividing by zero.
                float chance = (weightTotal == 0) ? 1.0f : (float)(craftItem.weight / (float)weightTotal);
                List<QuantityChanceItem> containedItems = FlattenItemQC(craftItem.itemID, debugPath + "\nFlattenItemQC on craft item " + craftItem + ".");
                foreach (QuantityChanceItem item in containedItems)
                {
                    // The leaves returned by FlattenItemQC are new for this call, so scaling them
                    // in place changes no other result. Min and max scale separately by the
                    // crafting item's min and max.
                    item.chance *= chance;
                    item.minQuantity *= craftItem.min;
                    item.maxQuantity *= craftItem.max;
                    items.Add(item);
                }
            }

            return items;
        }

        /// <summary>
        /// Flattens a craft and all crafts and pack items contained in the craft.
        /// Calculates the min, max quantity of all items, and the percent chance of getting any particular
        /// item.
        /// </summary>
        /// <param name="craftingID"></param>
        /// <returns>A flattened list of quantity-chance-items.</returns>
        public static List<QuantityChanceItem> FlattenCraftQC(int craftingID)
        {
            // The public overload only starts the trace string; the private overload does the
            // work.
            return FlattenCraftQC(craftingID, "\nDebug Trace:");
        }

        /// <summary>
        /// Flattens a pack and all crafts and pack items contained in the pack.
        /// Calculates the min, max quantity of all items, and the percent chance of getting any particular
        /// item.
        /// By default this is not sorted and may have some duplicates, 
        /// use SortItemsByCategory and GroupLikeItems to sort.
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns>A flattened list of quantity-chance-items.</returns>
        private static List<QuantityChanceItem> FlattenPackQC(int itemID, string debugPath)
        {
            string curPath = debugPath;
            // Each attribute row scales the leaves' min by val2 and max by val3 and leaves chance
            // unchanged. For example, a row with val2 2 and val3 5 turns a 1..1 leaf into 2..5.
            debugPath = curPath + "\nFlattenPackQC on pack with id " + itemID + ".";
            List<QuantityChanceItem> items = new List<QuantityChanceItem>();
            var packItems = ItemDB.GetItemAttributes(itemID);
            if (packItems == null || packItems.Count <= 0) return items;

            foreach (GSItemAttributes packItem in packItems)
            {
                //this is a specific item and quantity, so it'll be 100% and its quantity will come directly
                //from ItemAttributes
                List<QuantityChanceItem> containedItems = FlattenItemQC(packItem.val1, debugPath + "\nFlattenItemQC on attribute " + packItem + ".");
                foreach (QuantityChanceItem item in containedItems)
                {
                    item.minQuantity *= packItem.val2;
                    item.maxQuantity *= packItem.val3;
                    items.Add(item);
                }
            }
            return items;
        }

        public static List<QuantityChanceItem> FlattenStoreItemQC(GSStoreItems items)
        {
            // A positive craftingID sends that id down the item path. Otherwise the entry is
            // expanded as the multipurpose item named by mpNameID.
            if (items.craftingID > 0) return FlattenItemQC(items.craftingID);
            return FlattenMultipurposeQC(items.mpNameID);
        }

        /// <summary>
        /// Flatten a multipurpose item for details, using the existing ItemDB methods.
        /// </summary>
        /// <param name="nameID"></param>
        /// <returns>A quantity-chance-item list.</returns>
        public static List<QuantityChanceItem> FlattenMultipurposeQC(string nameID)
        {
            return FlattenMultipurposeQC(nameID, "\nDebug Trace:");
        }

        /// <summary>
        /// Follows a chance row into its nested multipurpose name. Nested chance rows that name
        /// another item are followed again, and the other chance rows are returned as leaf chance
        /// rows. The nested name's give rows are appended to givenItems. Calls at depth 0 and 1
        /// expand, and a call at depth 2 logs an error and returns nothing, so at most two levels
        /// below the caller are read.
        /// </summary>
        private static List<GSItemMultipurpose> CheckChanceRecursion(GSItemMultipurpose item, ref List<GSItemMultipurpose> givenItems, int depth = 0)
        {
            List<GSItemMultipurpose> items = new List<GSItemMultipurpose>();

            List<GSItemMultipurpose> givers = GSItemMultipurpose.ActionByNameID(item.multipurpose_name_id, GSItemMultipurpose.ItemAction.give);
            List<GSItemMultipurpose> chancers = GSItemMultipurpose.ActionByNameID(item.multipurpose_name_id, GSItemMultipurpose.ItemAction.chance);

            // The check runs after the lookups but before anything is added, so a call that is too
            // deep contributes neither chance rows nor give rows.
            if (depth > 1)
            {
                Debug.LogError("depth 3 recursive multipurpose item detected. Plz stop");
                return items;
            }

            depth += 1;
            for (int i = 0; i < chancers.Count; i++)
            {
                GSItemMultipurpose c = chancers[i];
                if (!string.IsNullOrEmpty(c.multipurpose_name_id))
                    items.AddRange(CheckChanceRecursion(c, ref givenItems, depth));
                else items.Add(c);
            }

            // The givers list is passed by ref from FlattenMultipurposeQC, so this AddRange grows
            // the caller's list, which the caller flattens afterwards.
            if (givers != null)
                givenItems.AddRange(givers);
            return items;
        }

        /// <summary>
        /// Flatten a multipurpose item for details, using the existing ItemDB methods.
        /// </summary>
        /// <param name="nameID"></param>
        /// <returns>A quantity-chance-item list.</returns>
        private static List<QuantityChanceItem> FlattenMultipurposeQC(string nameID, string debugPath)
        {
            // Give rows become entries directly. A chance row without a nested name is flattened
            // on its own and keeps its own weight. A chance row with a nested name is walked by
            // CheckChanceRecursion: its leaf chance rows are merged per chance group, and the give
            // rows found on the way are listed as plain entries.
            List<GSItemMultipurpose> give = GSItemMultipurpose.ActionByNameID(nameID, GSItemMultipurpose.ItemAction.give);
            List<GSItemMultipurpose> chance = GSItemMultipurpose.ActionByNameID(nameID, GSItemMultipurpose.ItemAction.chance);

            List<QuantityChanceItem> items = new List<QuantityChanceItem>();

            //if gives, just list them. not going to call this method on curr multi's since github explicitly says no chance stuff there
            if (give != null && give.Count > 0)
            {
                items.AddRange(FlattenMultipurposeQCList(give));
            }

            //for chance, make sure there are no nested chance things, and merge them into a single chance roll
            if (chance != null)
            {
                for (int i = 0; i < chance.Count; i++)
                {
                    GSItemMultipurpose c = chance[i];
                    if (!string.IsNullOrEmpty(c.multipurpose_name_id))
                    {
                        // A new list for each chance row keeps the give rows found under different
                        // rows apart. CheckChanceRecursion fills it as a side effect.
                        List<GSItemMultipurpose> nestedGive = new List<GSItemMultipurpose>();
                        List<GSItemMultipurpose> refinedList = CheckChanceRecursion(c, ref nestedGive);
                        // This is the only call that passes chance = true, so only nested chance
                        // rows are grouped and renamed.
                        items.AddRange(FlattenMultipurposeQCList(refinedList, true));
                        items.AddRange(FlattenMultipurposeQCList(nestedGive));
                    }
                    else items.AddRange(FlattenMultipurposeQCList(new List<GSItemMultipurpose>() { c }));
                }
            }

            return items;
        }

        /// <summary>
        /// Converts multipurpose rows to QuantityChanceItems. One row can yield a currency entry,
        /// an item entry and the expansion of its nested name all at once. A missing max falls back
        /// to min, so a row with min 3 and no max gives 3..3.
        /// </summary>
        private static List<QuantityChanceItem> FlattenMultipurposeQCList(List<GSItemMultipurpose> list, bool chance = false)
        {
            if (chance)
            {
                //discard lower priority chance components, such generic gem chances, or single token gems
                list = RefineChanceGroups(list);
            }

            List<QuantityChanceItem> items = new List<QuantityChanceItem>();

            for (int i = 0; i < list.Count; i++)
            {
                GSItemMultipurpose item = list[i];

                if (item.currency_type != null)
                {
                    // The currency item is looked up with the row's min amount, and the entry
                    // keeps the currency type.
                    GSItem curr = GSItem.GetCurrency(item.currency_type.Value, item.min.Value);
                    QuantityChanceItem qci = new QuantityChanceItem(curr, item.weight != null ? item.weight.Value : 100, item.min.Value, item.max != null ? item.max.Value : item.min.Value,
                        item.currency_type != null ? item.currency_type.Value : LocalUser.CurrencyEnum.none);
                    items.Add(qci);
                }

                // In chance mode the display name from RefineChanceGroups selects the item, which
                // may be one of the generic names above. Otherwise the row's own item_nameid is
                // used.
                if (!string.IsNullOrEmpty(chance ? item.OverrideNameId : item.item_nameid))
                {
                    GSItem it = GSItem.ByNameId(chance ? item.OverrideNameId : item.item_nameid);
                    QuantityChanceItem qci = new QuantityChanceItem(it, item.weight != null ? item.weight.Value : 100, item.min.Value, item.max != null ? item.max.Value : item.min.Value);
                    items.Add(qci);
                }

                if (!string.IsNullOrEmpty(item.multipurpose_name_id))
                {
                    // Nested names go through the same give and chance handling, starting a new
                    // trace string.
                    items.AddRange(FlattenMultipurposeQC(item.multipurpose_name_id));
                }
            }
            return items;
        }

        /// <summary>
        /// Merges rows that share a chance_group into one row per group and widens its min and max
        /// to cover every row. The first row seen in a group is the one kept, edited in place and
        /// given a display name in OverrideNameId, and each later row is compared with it alone.
        /// For example, group 4 rows (min 1, no max) and (min 5, max 10) merge into one 1..10 row.
        /// </summary>
        public static List<GSItemMultipurpose> RefineChanceGroups(List<GSItemMultipurpose> list, int depth = 0)
        {
            //store mp refinements
            Dictionary<int, GSItemMultipurpose> cg = new Dictionary<int, GSItemMultipurpose>();
            Dictionary<int, string> names = new Dictionary<int, string>();

            for (int i = 0; i < list.Count; i++)
            {
                // A null weight counts as 100, so only rows with an explicit weight of zero or
                // below are dropped.
                if ((list[i].weight ?? 100) <= 0) continue; //ignore lineup only entries

                // Every row with a positive weight must carry a chance_group, because reading
                // Value from a null one throws InvalidOperationException.
                int group = list[i].chance_group.Value;
                if (!cg.ContainsKey(group))
                {
                    cg.Add(group, list[i]);
                    // The group's name starts as the first row's name_id and changes only when a
                    // later row differs from that first row.
                    names.Add(group, list[i].name_id);
                }
                else
                {
                    // Filling max from min first lets the check below widen max even when the
                    // first row had only a min.
                    if (cg[group].max == null) cg[group].max = cg[group].min.Value;
                    if (cg[group].min.Value > list[i].min.Value) cg[group].min = list[i].min.Value;
                    if (cg[group].max.Value < (list[i].max ?? list[i].min.Value)) cg[group].max = list[i].max ?? list[i].min.Value;

                    //dont recheck this
                    if (Core.Str.Equals(names[group], GENERIC_ITEM_NAME)) continue;

                    //types: goldreward, gems, token, campaign keys
                    if (list[i].currency_type != null) //if its not the same currency, then generic it
                    {
                        // A currency row makes the group generic when the first row has no
                        // currency or a different currency type.
                        if (cg[group].currency_type == null || list[i].currency_type.Value != cg[group].currency_type.Value)
                        {
                            names[group] = CraftingDB.GENERIC_ITEM_NAME;
                        }
                    }

                    // Items are compared only when both rows name one; a row without item_nameid
                    // leaves the name as it is.
                    if (!string.IsNullOrEmpty(list[i].item_nameid) && !string.IsNullOrEmpty(cg[group].item_nameid))
                    {
                        GSItem curr = GSItem.ByNameId(cg[group].item_nameid);
                        GSItem item = GSItem.ByNameId(list[i].item_nameid);

                        if (curr.category == item.category)
                        {
                            switch ((ItemCategory)item.category)
                            {
                                // Two different giveItem items are shown under the generic potion
                                // name.
                                case ItemCategory.giveItem:
                                    //same item but different variations, check to see if its a potion
                                    if (curr.id != item.id)
                                    {
                                        names[group] = CraftingDB.GENERIC_POTION_NAME;
                                    }
                                    break;

                                // A different rarity makes the group generic. With the same rarity
                                // but a different property, rarity 0, 1 or 2 picks the lesser,
                                // giant or epic gem name, and any other rarity leaves the name
                                // empty.
                                case ItemCategory.awakeGem:
                                    //make sure its the same gem type and level
                                    if (curr.rarity != item.rarity)
                                    {
                                        names[group] = CraftingDB.GENERIC_ITEM_NAME;
                                    }
                                    else if (curr.property != item.property)
                                    {
                                        //means its the same level gem, but a different type of gem
                                        //skip potions for now, since there are diff element potions and also items
                                        string gemName = string.Empty;
                                        switch (curr.rarity)
                                        {
                                            case 0: gemName = CraftingDB.GENERIC_LESSER_GEM_NAME; break;
                                            case 1: gemName = CraftingDB.GENERIC_GIANT_GEM_NAME; break;
                                            case 2: gemName = CraftingDB.GENERIC_EPIC_GEM_NAME; break;
                                        }

                                        names[group] = gemName;
                                    }
                                    break;

                                // SummonKey groups keep their current name.
                                case ItemCategory.SummonKey:
                                    //no support, skip these entries altogether, might have issues with keys and their max summon counts
                                    //bleh, no support for PvPKeys/MetalsKeys for this at all
                                    break;

                                // Different token items are compared by the rarity of the
                                // characters found through ByTokenID. Equal rarity 1 to 5 picks
                                // the matching token name, another equal rarity leaves the name
                                // empty, and unequal rarities give the generic token name.
                                case ItemCategory.UnitPiece:
                                    //make sure its the same unit, or the same unit rarityassumed on staticdata)
                                    if (curr.id != item.id)
                                    {
                                        GSCharacter unit = GSCharacter.ByTokenID(curr.ID);
                                        GSCharacter lineupUnit = GSCharacter.ByTokenID(item.ID);

                                        if (unit.rarity == lineupUnit.rarity)
                                        {
                                            string tokenName = string.Empty;
                                            switch (unit.rarity) //this is actually the CHARACTER RARITY, not the TOKEN RARITY, which is too fething inconsistent right now to probe..
                                            {
                                                case 1: tokenName = CraftingDB.COMMON_TOKEN_NAME; break;
                                                case 2: tokenName = CraftingDB.RARE_TOKEN_NAME; break;
                                                case 3: tokenName = CraftingDB.VERYRARE_TOKEN_NAME; break;
                                                case 4: tokenName = CraftingDB.EPIC_TOKEN_NAME; break;
                                                case 5: tokenName = CraftingDB.LEGENDARY_TOKEN_NAME; break;
                                            }
                                            names[group] = tokenName;
                                        }
                                        else
                                        {
                                            names[group] = CraftingDB.GENERIC_TOKEN_NAME;
                                        }
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            //different category
                            names[group] = CraftingDB.GENERIC_ITEM_NAME;
                        }
                    }
                }
            }

            //assign generated names for display
            foreach (KeyValuePair<int, GSItemMultipurpose> g in cg)
            {
                // Names are written only here, after every row has been seen, so within a group
                // the last rename wins.
                cg[g.Key].OverrideNameId = names[g.Key];
            }

            return cg.Values.ToList();
        }

        /// <summary>
        /// Flattens a pack and all crafts and pack items contained in the pack.
        /// Calculates the min, max quantity of all items, and the percent chance of getting any particular
        /// item.
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns>A flattened list of quantity-chance-items.</returns>
        public static List<QuantityChanceItem> FlattenPackQC(int itemID)
        {
            return FlattenPackQC(itemID, "\nDebug Trace:");
        }

        /// <summary>
        /// Flattens a craft, pack, or other item and provides the min, max, and chance of all foundation item.
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns></returns>
        private static List<QuantityChanceItem> FlattenItemQC(int itemID, string debugPath)
        {
            string curPath = debugPath;
            debugPath = curPath + "\nFlattenItemQC on item with id " + itemID + ".";
            List<QuantityChanceItem> items = new List<QuantityChanceItem>();
            if (ItemDB.ItemExists(itemID))
            {
                GSItem item = ItemDB.GetItem(itemID);
                switch ((ItemCategory)item.category)
                {
                    case ItemCategory.Craft:
                        items.AddRange(FlattenCraftQC(item.val0, debugPath));
                        break;

                    case ItemCategory.Pack:
                        items.AddRange(FlattenPackQC(item.ID, debugPath));
                        break;
                    case ItemCategory.MultipurposeItem:
                        items.AddRange(FlattenMultipurposeQC(item.name_id));
                        break;

                    default:
                        QuantityChanceItem qitem = new QuantityChanceItem(item, 1.0f, 1, 1);
                        items.Add(qitem);
                        break;
                }
            }
            return items;
        }

        /// <summary>
        /// Flattens a pack, crafting, or other *item* in which that item may be multiple items
        /// as opposed to one item. YAY!
        /// By default this is not sorted and may have some duplicates, 
        /// use SortItemsByCategory and GroupLikeItems to sort.
        /// </summary>
        /// <param name="itemID">The craftingID or pack itemID</param>
        /// <returns></returns>
        public static List<QuantityChanceItem> FlattenItemQC(int itemID)
        {
            return FlattenItemQC(itemID, "\nDebug Trace:");
        }

        /// <summary>
        /// Display order used by SortItemsByCategory. Items whose category is not in this array are
        /// left out of its result.
        /// </summary>
        private static ItemCategory[] sortOrder = new ItemCategory[]{
            ItemCategory.Unit,
            ItemCategory.Dice,
            ItemCategory.KeyDust,
            ItemCategory.Event_Tracked_Item,
            ItemCategory.DoNothing,
            ItemCategory.GuildGift,
            ItemCategory.PvPPoint,
            ItemCategory.UnitPiece,
            ItemCategory.SummonKey,
            ItemCategory.SpiritPet,
            ItemCategory.awakeGem,
            ItemCategory.GiveCurrency,

            ItemCategory.MultipurposeItem,
            ItemCategory.staminaItem,
            ItemCategory.UnitKey,

            ItemCategory.Craft,
            ItemCategory.UnitExpItem,
            ItemCategory.Xp,
            ItemCategory.petEgg,
            ItemCategory.PvPChest,
            ItemCategory.giveItem,
            ItemCategory.Key,
            ItemCategory.Pack
        };

        /// <summary>
        /// Sort the items based on category, the order of which the categories is defined by sortOrder
        /// defined here.
        /// </summary>
        /// <param name="items"></param>
        /// <returns>A new list with items sorted by category.</returns>
        public static List<QuantityChanceItem> SortItemsByCategory(List<QuantityChanceItem> items)
        {
            // Buckets items by category, keeping input order inside each bucket, then joins the
            // buckets in sortOrder order. The result can therefore be shorter than the input.
            Dictionary<int, List<QuantityChanceItem>> categories = new Dictionary<int, List<QuantityChanceItem>>();

            for (int i = 0; i < items.Count; i++)
            {
                if (!categories.ContainsKey(items[i].item.category))
                {
                    categories.Add(items[i].item.category, new List<QuantityChanceItem>());
                }
                categories[items[i].item.category].Add(items[i]);
            }

            List<QuantityChanceItem> sortedItems = new List<QuantityChanceItem>();
            for (int i = 0; i < sortOrder.Length; i++)
            {
                if (categories.ContainsKey((int)sortOrder[i]))
                {
                    sortedItems.AddRange(categories[(int)sortOrder[i]]);
                }
            }

            return sortedItems;
        }

        /// <summary>
        /// Groups like items by some criteria. Probably wot you want to do if you're just going to
        /// load the info into a list or something.
        /// Presently: item id, sale prices for currency, and roll item id based on gem rarity.
        /// Currency: We provide the localized name as the ID arrgh.
        /// </summary>
        /// <param name="items"></param>
        /// <returns>A grouped dictionary containing a GSItem, PERCENT CHANCE (0 - 1.0f) as its value,</returns>
        public static Dictionary<string, QuantityChanceItem> GroupLikeItems(List<QuantityChanceItem> items, bool groupChanges = false)
        {
            // Merges items under a string key, normally the item ID. The first item with a key is
            // stored itself, not a copy, and its min and max are overwritten with its amount.
            // Later items with that key only widen that range, and chance and the other fields
            // stay those of the first item.
            Dictionary<string, QuantityChanceItem> likeItems = new Dictionary<string, QuantityChanceItem>();

            for (int i = 0; i < items.Count; i++)
            {
                string likeID = items[i].item.ID.ToString();
                // The range is built from each item's minQuantity, or from its currency amount,
                // and not from its maxQuantity.
                int amount = items[i].minQuantity;
                switch ((ItemCategory)items[i].item.category)
                {
                    case ItemCategory.GiveCurrency:
                        //localizedDisplayName is the localized name as of creation, please use
                        //text re-lookup based on giveType
                        likeID = items[i].item.localizedDisplayName;
                        amount = ItemDB.CurrencyAmount(items[i].item.ID);
                        break;

                    case ItemCategory.awakeGem:
                        // With groupChanges, a gem whose chance is not exactly 1 is keyed by
                        // rarity alone, so gems with different properties can merge. If a key that
                        // also includes this gem's property already exists, that key is used.
                        if (items[i].chance != 1 && groupChanges)
                        {
                            likeID = Core.Str.Build("gem", items[i].item.rarity.ToString()); //skip properties so they group with EX gems
                            string affID = Core.Str.Build("gem", items[i].item.rarity.ToString(), "aff", items[i].item.property.ToString());
                            if (likeItems.ContainsKey(affID)) likeID = affID;
                            else if (likeItems.ContainsKey(likeID) && likeItems[likeID].item.property != items[i].item.property)
                            {
                                // When the plain rarity key holds a gem of another property, that
                                // stored gem moves to a key that includes its property, and the
                                // new gem takes the plain key. For example, with rarity 1 gems of
                                // property A, B, A: A takes the plain key; B moves A to A's key
                                // and takes the plain key; the second A merges under A's key.
                                string lastID = likeID;
                                likeID = Core.Str.Build("gem", items[i].item.rarity.ToString(), "aff", likeItems[lastID].item.property.ToString());
                                likeItems.Add(likeID, likeItems[lastID]);
                                likeItems.Remove(lastID);
                                likeID = lastID;
                            }
                        }
                        break;

                    default:
                        break;
                }

                if (likeItems.ContainsKey(likeID))
                {
                    if (likeItems[likeID].minQuantity > amount)
                        likeItems[likeID].minQuantity = amount;
                    if (likeItems[likeID].maxQuantity < amount)
                        likeItems[likeID].maxQuantity = amount;
                }
                else
                {
                    likeItems.Add(likeID, items[i]);
                    likeItems[likeID].minQuantity = amount;
                    likeItems[likeID].maxQuantity = amount;
                }
            }
            return likeItems;
        }

        public static List<QuantityChanceItem> GroupLikeItemsByName(List<QuantityChanceItem> items)
        {

            // Buckets items by localized display name, falling back to name when it is empty, then
            // joins the buckets. Nothing is merged: every input item is returned, with same-named
            // entries placed next to each other.
            Dictionary<string, List<QuantityChanceItem>> likeItems = new Dictionary<string, List<QuantityChanceItem>>();
            for (int i = 0; i < items.Count; i++)
            {
                string likeName = string.IsNullOrEmpty(items[i].item.localizedDisplayName) ? items[i].item.name : items[i].item.localizedDisplayName;
                if (!likeItems.ContainsKey(likeName))
                {
                    likeItems.Add(likeName, new List<QuantityChanceItem>());
                }
                likeItems[likeName].Add(items[i]);
            }
            List<QuantityChanceItem> combinedLikeItems = likeItems.SelectMany(o => o.Value).ToList();

            return combinedLikeItems;
        }
    }
}
