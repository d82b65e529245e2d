/*
 * Loads battles and battle zones from the "BattleDB" asset into two static dictionaries keyed by
 * ID, fills in their localized text, and answers questions about rewards, unlock state and
 * progression for BlitzHelper.currentUser. Most getters call init when s_Battles is null, and init
 * assigns both dictionaries together. Reward flattening combines the battle's own crafting entries
 * with area rewards driven by GSProperties keys built from the zone number. Unlock and completion
 * checks compare a battle's needKey, needKeyQuickLoot and winKey against the user's keys
 * dictionary.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using DB;

namespace DB
{
    public class BattleDB
    {
        /// <summary>
        /// Keyed by zone ID; init fills in the localized name, chapter and description.
        /// </summary>
        public static Dictionary<int, BattleZone> s_BattleZones;
        /// <summary>
        /// Keyed by battle ID.
        /// </summary>
        public static Dictionary<int, BattleDBItem> s_Battles;

        public static readonly int DIFFICULTY_COUNT = 3;
        
        public static readonly int EASY_BATTLE_ID_REAVER_CLEAVER = 107;
        public static readonly int EASY_BATTLE_ID_CAERNHOLME_1 = 203;
        public static readonly int EASY_BATTLE_ID_HOUND_MISTRESS = 207;
         public static readonly int EASY_BATTLE_ID_TUMBLEDOWNS_3 = 303;
        public static readonly int EASY_BATTLE_ID_STORMFUR_2 = 402;
        public static readonly int HARD_BATTLE_ID_SKEIN_1 = 115;

        /// <summary>
        /// Shape of the asset: flat arrays of battles and zones that init turns into the two
        /// dictionaries.
        /// </summary>
        [Serializable]
        public class BattleImport
        {
            public BattleDBItem[] battles;
            public BattleZone[] battleZones;
        }

        [Serializable]
        public class BattleDBItem
        {
            public int ID;
            public string name;
            public string displayName;
            public string desc;

            /// <summary>
            /// Filled by init from displayName and desc; left unset when the source text is empty.
            /// </summary>
            public string localizedDisplayName;
            public string localizedDesc;

            public int zoneID;
            public int mapID;
            /// <summary>
            /// GetBattlesInZone and the progression helpers default to difficulty 0.
            /// </summary>
            public int difficulty;
            /// <summary>
            /// 0 means no key is needed; otherwise the user must hold this key for BattleIsUnlocked
            /// to return true.
            /// </summary>
            public int needKey;
            public int needKeyQuickLoot;

            /// <summary>
            /// Key granted for a win. BattleIsBeaten checks it, and BattleIsLastInZone compares it
            /// with the needKey of other battles.
            /// </summary>
            public int winKey;
            public int staminaCost;

            public BattleUnitDBItem[] units;
            public BattleRewardObj reward;

            public int quickLootCost;
        }

        [Serializable]
        public class BattleZone
        {
            public int ID;
            public int lvlReq;
            public string name = Core.Str.EMPTY;
            public string chapterName = Core.Str.EMPTY;
            public string desc = Core.Str.EMPTY;
            public string bgSprite = Core.Str.EMPTY;

            public string localizedName = Core.Str.EMPTY;
            public string localizedChapterName = Core.Str.EMPTY;
            public string localizedDescription = Core.Str.EMPTY;
        }

        [Serializable]
        public class BattleUnitDBItem
        {
            public int ID;
            public string name;
            public float power;
            public int classID;
            public int level;
            public int awakenLvl;
            public float statMultiplier;
            public int rank;
            public int group;
            public BattleInitChar.BossType isBoss;
            public string skill1Override;
            public string skill2Override;
            public string skill3Override;
            public string skill4Override;
            public int useSkillsInSequence;
            public float aiOverride;
        }

        [Serializable]
        public class BattleRewardObj
        {
            public int minExp;
            public int maxExp;
            public int minCurrency;
            public int maxCurrency;
            public int currencyType;
            public int heroPieceCraftingID;
            /// <summary>
            /// Multiplies the chance of every item flattened from heroPieceCraftingID; the default
            /// of 1 keeps full chance when the asset leaves it out.
            /// </summary>
            public float heroPieceDropPct = 1.0f;
            public int craftingID2;
            public int craftingID3;
            public int userExp;
            public int firstWinItemID;
        }

        public static void Reset()
        {
            s_BattleZones = null;
            s_Battles = null;
        }

        public static void initFromEditor()
        {
        }

        public static void init()
        {
			TextAsset battleTextAsset = DBFileHelper.TestLoadFromAB ("BattleDB");
            ObjectSerializer<BattleImport> serializer = new ObjectSerializer<BattleImport>();
            BattleImport battleImport = serializer.GetSerializedObjectFromTextAsset(battleTextAsset);

            s_Battles = new Dictionary<int, BattleDBItem>();
            s_BattleZones = new Dictionary<int, BattleZone>();

            foreach (BattleDBItem batteItem in battleImport.battles)
            {
                // Dictionary.Add throws on a duplicate key, so every battle and zone ID must be
                // unique in the asset.
                s_Battles.Add(batteItem.ID, batteItem);
            }

            foreach (BattleZone zone in battleImport.battleZones)
            {
                s_BattleZones.Add(zone.ID, zone);
            }

            // Localization runs after both dictionaries are built. Zone text is localized
            // unconditionally, battle text only when present.
            foreach (BattleZone zone in s_BattleZones.Values)
            {
                zone.localizedName = LocUtil.Localize(zone.name);
                zone.localizedChapterName = LocUtil.Localize(zone.chapterName);
                zone.localizedDescription = LocUtil.Localize(zone.desc);
            }

            foreach (BattleDBItem battle in s_Battles.Values)
            {
                if (!Core.Str.IsEmpty(battle.displayName))
                {
                    battle.localizedDisplayName = LocUtil.Localize(battle.displayName);
                }
                if (!Core.Str.IsEmpty(battle.desc))
                {
                    battle.localizedDesc = LocUtil.Localize(battle.desc);
                }
            }
        }


        private static void initFromJSON()
        {

        }

        public static Dictionary<int, BattleDBItem> GetAllBattles()
        {
            if (s_Battles == null)
            {
                init();
            }
            return s_Battles;
        }

        public static Dictionary<int, BattleZone> GetAllBattleZones()
        {
            if (s_BattleZones == null)
            {
                init();
            }
            return s_BattleZones;
        }

        public static List<BattleDBItem> GetBattlesInZone(int zoneID, int difficulty = 0) 
        {
            if (s_Battles == null)
            {
                init();
            }
            List<BattleDBItem> retItems = new List<BattleDBItem>();
            foreach (BattleDBItem item in s_Battles.Values)
            {
                if (item.zoneID == zoneID)
                {
                    // A negative difficulty returns battles of every difficulty; the default of 0
                    // keeps only difficulty 0.
                    if (difficulty < 0 || item.difficulty == difficulty)
                    { 
                        retItems.Add(item);
                    }
                }
            }
            return retItems;
        }
        
        /// <summary>
        /// Reads s_Battles directly, so init must have run before this is called.
        /// </summary>
        public static BattleDBItem GetBattleByName(string name)
        {
            foreach (BattleDBItem item in s_Battles.Values)
            {
                if (item.name == name)
                {
                    return item;
                }
            }
            return null;
        }

        public static BattleDBItem GetBattleByID(int id)
        {
            BattleDBItem ret = null;
            // TryGetValue leaves ret null when the ID is absent; like GetBattleByName, this needs
            // init to have run.
            s_Battles.TryGetValue(id, out ret);
            return ret;
        }

        public static BattleDBItem GetNextBattleByID(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }
            bool foundCurrent = false;
            // Walks the difficulty-0 battles zone by zone in dictionary enumeration order and
            // returns the one right after battleID, crossing into the next zone when battleID ends
            // a zone. If battleID is the final one or is not found, it logs an error and returns
            // null.
            foreach (BattleZone zone in s_BattleZones.Values)
            {
                foreach (BattleDBItem item in GetBattlesInZone(zone.ID, 0))
                {
                    if (foundCurrent)
                    {
                        return item;
                    }
                    if (item.ID == battleID)
                    {
                        foundCurrent = true;
                    }
                }
            }
            Debug.LogError("BattleDB.GetNextBattleByID: Could not find a battle after the battle with id " + battleID  + ".");
            return null;
        }

        public static int GetBattleHeroPieceID(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }
            BattleRewardObj obj = GetBattleRewards(battleID);
            if (obj != null && obj.heroPieceCraftingID > 0)
            {
                // Resolves the reward's crafting entry to item IDs and returns the first one that
                // ItemDB classes as HERO_PIECE; returns 0 when there is none.
                List<int> ids = CraftingDB.GetCraftingItemItemIDs(obj.heroPieceCraftingID);
                if (ids.Count > 0)
                { 
                    foreach(int id in ids)
                    {
                        if (ItemDB.GetItem(id).category == (int)ItemDB.ItemCat.HERO_PIECE)
                            return id;
                    }
                }
            }
            return 0;
        }

        public static BattleRewardObj GetBattleRewards(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }
            // Returns null when the battle is unknown or has no reward block.
            if (s_Battles.ContainsKey(battleID))
            {
                if (s_Battles[battleID].reward != null)
                {
                    return s_Battles[battleID].reward;
                }
            }
            return null;
        }

        public static List<CraftingDB.QuantityChanceItem> FlattenBattleRewardsIntoQCI(int battleID, bool firstBattleRewards = false)
        {
            BattleRewardObj obj = GetBattleRewards(battleID);

            List<CraftingDB.QuantityChanceItem> qciList = new List<CraftingDB.QuantityChanceItem>();

            // Only hero-piece entries are in the list at this point, so the scaling loop touches
            // them alone. For example, a chance of 0.5 with heroPieceDropPct 0.2 becomes 0.1.
            qciList.AddRange(CraftingDB.FlattenCraftQC(obj.heroPieceCraftingID));
            foreach(CraftingDB.QuantityChanceItem qci in qciList)
            {
                qci.chance *= obj.heroPieceDropPct;
            }

            // Added after the scaling loop, so these entries keep their own chances.
            qciList.AddRange(CraftingDB.FlattenCraftQC(obj.craftingID2));
            qciList.AddRange(CraftingDB.FlattenCraftQC(obj.craftingID3));

            //AWARDS PETS
            //AWARDS GEMS
            //AWARDS KEYS
            //AWARDS POTIONS
            List<String> petTypes = new List<string>();
            // Collects rarityNames 1 through 5. The list is reversed below, so pet rewards are
            // added from index 5 down to index 1.
            for (int i = 1; i < 6; ++i)
            {
                petTypes.Add(GSCharacter.rarityNames[i]);
            }

            // Area rewards are keyed by the battle ID with its last digit dropped by integer
            // division, so battle 203 reads the "area rewards ... 20 ..." properties.
            int basezoneID = battleID / 10;

            petTypes.Reverse();
            foreach (string petType in petTypes)
            {
                 // The property value only gates the reward; it is never used as a chance.
                 float value = GSProperties.ByIdAsFloat("area rewards pets "+ (basezoneID.ToString()) + " " + petType);
                if (value > 0)
                {
                            // The pet item ID is the area's start ID times ten plus the rarity
                            // number, e.g. start 50 with rarity number 3 gives item 503.
                            int itemID = GSProperties.ByIdAsInt("area rewards pets " + basezoneID.ToString() +" item id start") * 10 + GSCharacter.rarityNumberForName(petType);
                            List<CraftingDB.QuantityChanceItem> qciListTemp = CraftingDB.FlattenItemQC(itemID);
                            qciList.AddRange(qciListTemp);
                }
            }

            List<String> gemTypes = new List<string> { "dark", "gaea", "mirror", "elemental", "wyld" };



            foreach (string gemType in gemTypes)
            {
                float value = GSProperties.ByIdAsFloat("area rewards gems " + basezoneID.ToString() + " " + gemType);
                if (value > 0)
                {
                    int itemID = GSProperties.ByIdAsInt("area rewards gems " + basezoneID.ToString() +" " + gemType + " itemID");
                    List<CraftingDB.QuantityChanceItem> qciListTemp = CraftingDB.FlattenItemQC(itemID);
                    qciList.AddRange(qciListTemp);
                    
                }
            }

            List<String> keyTypes = new List<string> { "golden", "silver", "basic" };
            // Paired with keyTypes by index, so the two lists must keep the same length and order.
            List<int> keyItemIDs = new List<int> { 202, 204, 201 };

            for (int i = 0; i < keyTypes.Count; ++i)
            {
                float value = GSProperties.ByIdAsFloat("area rewards keys " + basezoneID.ToString() + " " + keyTypes[i]);
                if (value > 0)
                {
					List<CraftingDB.QuantityChanceItem> qciListTemp = CraftingDB.FlattenItemQC(keyItemIDs[i]);
                    qciList.AddRange(qciListTemp);
				}
            }

            // Potions use a single "all" property pair per area rather than one pair per type.
            float potionValue = GSProperties.ByIdAsFloat("area rewards potions " + basezoneID.ToString() + " all");
            if (potionValue > 0)
            { 
                int itemID = GSProperties.ByIdAsInt("area rewards potions " + basezoneID.ToString() +" all itemID");
                List<CraftingDB.QuantityChanceItem> qciListTemp = CraftingDB.FlattenItemQC(itemID);
                qciList.AddRange(qciListTemp);
            }

            return qciList;
        }

        public static int GetBattlePieceResetTime(int bID)
        {
            // Returns the stored reset timestamp from this battle's daily hero-piece entry, or -1
            // when the array is null or holds no entry for bID.
            if (BlitzHelper.currentUser.dailyHeroPiecesNew != null)
            {
                for (int i = 0; i < BlitzHelper.currentUser.dailyHeroPiecesNew.Length; i++)
                {
                    if (BlitzHelper.currentUser.dailyHeroPiecesNew[i].bID == bID)
                    {
                        return BlitzHelper.currentUser.dailyHeroPiecesNew[i].resetTS;
                    }
                }
            }

            return -1;
        }

        public static bool BattleIsUnlocked(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }
            if (s_Battles.ContainsKey(battleID))
            {
                if (s_Battles[battleID].needKey == 0)
                {
                    return true;
                }
                else
                {
                    // A current user is required only when a key is needed; without one the battle
                    // counts as locked.
                    if (BlitzHelper.currentUser == null)
                    {
                        return false;
                    }
                    return BlitzHelper.currentUser.keys.ContainsKey(s_Battles[battleID].needKey);
                }
            }
            return false;
        }

        /// <summary>
        /// Same rule as BattleIsUnlocked, but checks needKeyQuickLoot.
        /// </summary>
        public static bool BattleQuickLootUnlocked(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }
            if (s_Battles.ContainsKey(battleID))
            {
                if (s_Battles[battleID].needKeyQuickLoot == 0)
                {
                    return true;
                }
                else
                {
                    if (BlitzHelper.currentUser == null)
                    {
                        return false;
                    }
                    return BlitzHelper.currentUser.keys.ContainsKey(s_Battles[battleID].needKeyQuickLoot);
                }
            }
            return false;
        }

        public static bool BattleIsLastInZone(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }

            // Indexes s_Battles directly, so an unknown battleID throws here.
            List<BattleDBItem> battles = GetBattlesInZone(s_Battles[battleID].zoneID, 0);

            List<int> winKeyList = new List<int>();

            // Gathers every key that the difficulty-0 battles in this zone require.
            foreach (BattleDBItem battle in battles)
            {
                if (battle.needKey > 0 && !winKeyList.Contains(battle.needKey))
                {
                    winKeyList.Add(battle.needKey);
                }
            }

            // Check to see if this zone is the last zone in a chapter, dont show win screen.
            if (!winKeyList.Contains(s_Battles[battleID].winKey))
            {
                // If this battle's winKey opens no other battle in the zone, nothing in the zone
                // follows it, so it counts as the last.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns 0 for an unknown battle, as GetQuickLootCost does.
        /// </summary>
        public static int GetBattleStaminaCost(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }
            if (s_Battles.ContainsKey(battleID))
            {
                return s_Battles[battleID].staminaCost;
            }
            return 0;
        }

        public static int GetQuickLootCost(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }
            if (s_Battles.ContainsKey(battleID))
            {
                return s_Battles[battleID].quickLootCost;
            }
            return 0;
        }

        public static bool BattleIsBeaten(int battleID)
        {
            if (s_Battles == null)
            {
                init();
            }
            if (s_Battles.ContainsKey(battleID))
            {
                int winKey = s_Battles[battleID].winKey;
                // The key must both be present and have a count above zero.
                return BlitzHelper.currentUser.keys.ContainsKey(winKey) && BlitzHelper.currentUser.keys[winKey] > 0;
            }
            return false;
        }
    }
}
