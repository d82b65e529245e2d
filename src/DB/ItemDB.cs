using System;
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    /// <summary>
    /// Item lookups over the GSItem and GSItemAttributes tables (currency items, loot tokens,
    /// sprites, counts), and the daily login rewards, which it reads from the "bindata" bundle
    /// (ItemDB_DailyRewards: a list of DailyItemReward).
    /// </summary>
    public static class ItemDB
    {
        /// <summary>
        /// Item categories by the names of the first item table. CURRENCY, EXPERIENCE and the
        /// categories of the current table (ItemCategory) share their numbers; the others are
        /// numbers no current item has.
        /// </summary>
        public static class ItemCategory
        {
            public const int EXPERIENCE = (int)global::ItemCategory.UnitExpItem;
            public const int CURRENCY = (int)global::ItemCategory.GiveCurrency;
            public const int COIN = 101;
            public const int CRYSTAL = 102;
            public const int RECIPE = 103;
            public const int ADVANCED_RECIPE = 104;
            public const int MATCH_1 = 105;
            public const int MATCH_2 = 106;
            public const int MATCH_3 = 107;
            public const int MANA_BLUE = 108;
            public const int MANA_GREEN = 109;
            public const int MANA_RED = 110;
            public const int MATERIAL = 111;
        }

        public static class ItemCat
        {
            public const int HERO_PIECE = (int)global::ItemCategory.UnitPiece;
        }

        /// <summary>
        /// The item a login day gives in a daily reward calendar (dailyRewardID); isBonus 1 marks
        /// the calendar's bonus days.
        /// </summary>
        [Serializable]
        public class DailyItemReward
        {
            public int dailyRewardID;
            public int day;
            public int itemID;
            public int isBonus;
        }

        static List<DailyItemReward> s_DailyRewards = null;

        public static void Reset()
        {
            s_DailyRewards = null;
        }

        public static void Init()
        {
            TextAsset textAsset = DBFileHelper.TestLoadFromAB("ItemDB_DailyRewards");
            var serializer = new ObjectSerializer<List<DailyItemReward>>();
            s_DailyRewards = serializer.GetSerializedObjectFromTextAsset(textAsset);
            if (s_DailyRewards == null)
            {
                Debug.LogError("ItemDB.Init: no daily rewards in the bindata bundle.");
                s_DailyRewards = new List<DailyItemReward>();
            }
        }

        /// <summary>
        /// The calendar's rewards by day; null for a calendar with none.
        /// </summary>
        public static List<DailyItemReward> GetDailyRewards(int dailyRewardID)
        {
            if (s_DailyRewards == null)
            {
                Init();
            }
            List<DailyItemReward> rewards = s_DailyRewards.FindAll(x => x.dailyRewardID == dailyRewardID);
            if (rewards.Count == 0)
            {
                return null;
            }
            rewards.Sort((a, b) => a.day.CompareTo(b.day));
            return rewards;
        }

        /// <summary>
        /// Null for an unknown item.
        /// </summary>
        public static GSItem GetItem(int itemID)
        {
            return GSStaticData<GSItem>.ByID(itemID.ToString());
        }

        public static bool ItemExists(int itemID)
        {
            return GSStaticData<GSItem>.IDExists(itemID.ToString());
        }

        /// <summary>
        /// The item's attribute rows; empty, never null, for an item with none.
        /// </summary>
        public static List<GSItemAttributes> GetItemAttributes(int itemID)
        {
            List<GSItemAttributes> attributes = GSItemAttributes.ByItemId(itemID);
            return attributes != null ? attributes : new List<GSItemAttributes>();
        }

        /// <summary>
        /// The currency a currency item gives (its first attribute's val1: 1 crowns, 2 coins); 0 for
        /// an item with no attributes.
        /// </summary>
        public static int CurrencyType(int itemID)
        {
            List<GSItemAttributes> attributes = GetItemAttributes(itemID);
            return attributes.Count > 0 ? attributes[0].val1 : 0;
        }

        /// <summary>
        /// The amount a currency item gives (its first attribute's val2).
        /// </summary>
        public static int CurrencyAmount(int itemID)
        {
            List<GSItemAttributes> attributes = GetItemAttributes(itemID);
            return attributes.Count > 0 ? attributes[0].val2 : 0;
        }

        /// <summary>
        /// What a loot token (an experience item) gives: the sum of its attributes' val1.
        /// </summary>
        public static int LootTokenAmount(int itemID)
        {
            int amount = 0;
            foreach (GSItemAttributes attribute in GetItemAttributes(itemID))
            {
                amount += attribute.val1;
            }
            return amount;
        }

        /// <summary>
        /// The icon of the currency that a currency item gives.
        /// </summary>
        public static string CurrencySpritePath(int itemID, bool logMissing = true)
        {
            string path = UI.Util.GetCurrencyIconPath(CurrencyType(itemID));
            if (path == null && logMissing)
            {
                Debug.LogError("ItemDB.CurrencySpritePath: item " + itemID + " gives no known currency.");
            }
            return path;
        }

        public static string CurrencySpritePath(LocalUser.CurrencyEnum currency, bool logMissing = true)
        {
            string path = UI.Util.GetCurrencyIconPath((int)currency);
            if (path == null && logMissing)
            {
                Debug.LogError("ItemDB.CurrencySpritePath: no icon for currency " + currency + ".");
            }
            return path;
        }

        /// <summary>
        /// The sprite that shows an item: a currency item shows its currency's icon, any other item
        /// its own image; null for an unknown item.
        /// </summary>
        public static string LoadSpriteImageName(int itemID, bool logMissing = true)
        {
            GSItem item = GetItem(itemID);
            if (item == null)
            {
                if (logMissing)
                {
                    Debug.LogError("ItemDB.LoadSpriteImageName: no item " + itemID + ".");
                }
                return null;
            }
            if (item.category == ItemCategory.CURRENCY)
            {
                return CurrencySpritePath(itemID, logMissing);
            }
            return item.img;
        }

        /// <summary>
        /// How many times each item id stands in the list.
        /// </summary>
        public static Dictionary<int, int> ItemCounts(List<GSItem> items)
        {
            Dictionary<int, int> counts = new Dictionary<int, int>();
            if (items == null)
            {
                return counts;
            }
            foreach (GSItem item in items)
            {
                int count;
                counts.TryGetValue(item.ID, out count);
                counts[item.ID] = count + 1;
            }
            return counts;
        }
    }
}
