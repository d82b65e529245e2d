/*
 * Loads the PvP tables from the "PvpDB" text asset into one static object the first time any
 * lookup needs them, and localizes each tier's name. The tables hold win-count reward thresholds,
 * tournament reward rank bands and tiers keyed by trophy range. Tier, reward and chest lookups
 * search these arrays in stored order. Placement helpers swap the server's opponent list for a
 * fixed roster picked by placement progress. Tournament ranks users by trophy delta, with tied
 * users sharing a rank. BattleLog parses its stored JSON only when a side is first read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace DB
{
    public class PvpDB
    {
        /// <summary>
        /// Single cache for all PvP tables. Null means not loaded yet: every table lookup calls
        /// Init when it finds null, and Reset puts it back to null so the next lookup reloads the
        /// asset.
        /// </summary>
        static pvpObj s_Pvpdata = null;
        
        [Serializable]
        public class pvpObj
        {
            public pvpWinReward[] pvpWinRewards;
            public pvpTournyReward[] pvpTournyRewards;
            public pvpTier[] pvpTiers;
        }

        [Serializable]
        public class pvpWinReward
        {
            public int wins;
            public int craftingID;
            public int pvpTier;
        }
        
        [Serializable]
        public class pvpTier
        {
            public int ID;
            public int minTrophy;
            public int maxTrophy;
            public string name;
            public string localizedName;
            public string localizedNameToLower;
            public string icon;
            public string banner;
            public string badge;
            public string chest;
        }
        
        [Serializable]
        public class pvpTournyReward
        {
            public int tier;
            public int rankMin;
            public int rankMax;
            public pvpTournyRewardItem[] rewards;
            
            /// <summary>
            /// Builds a one-line text dump for error logs. Each item adds "[ itemID X, quantity Y
            /// ], ", so tier 2, ranks 1 to 3 with one item 5 x 10 gives "[ tier 2, rankMin 1,
            /// rankMax 3, rewards [ [ itemID 5, quantity 10 ], ], ]". With no items the rewards
            /// part is "rewards [ ], ]".
            /// </summary>
            public static string GenerateLog(pvpTournyReward reward)
            {
                string outputRewards = string.Empty;
                foreach (pvpTournyRewardItem item in reward.rewards)
                {
                    outputRewards += string.Format("[ itemID {0}, quantity {1} ], ", item.itemID, item.quantity);
                }
                return string.Format("[ tier {0}, rankMin {1}, rankMax {2}, rewards [ {3}], ]",
                    reward.tier, reward.rankMin, reward.rankMax, outputRewards);
            }
        }
        
        [Serializable]
        public class pvpTournyRewardItem
        {
            public int itemID;
            public int quantity;
        }
        
        public static void Reset()
        {
            s_Pvpdata = null;
        }
        
        //----------------------------------------------------
        // init from editor
        //----------------------------------------------------
        public static void InitFromEditor()
        {
            
        }
        
        //----------------------------------------------------
        // init from full DB
        //----------------------------------------------------
        public static void Init()
        {
            TextAsset textAsset = DBFileHelper.TestLoadFromAB("PvpDB");
            var pvpSerializer = new ObjectSerializer<pvpObj>();
            s_Pvpdata = pvpSerializer.GetSerializedObjectFromTextAsset(textAsset);
            
            // The localized fields are overwritten after deserialization, so they always come from
            // the tier name. The lower-case text uses the key name plus "_Lower"; a tier named
            // "Gold" is looked up as "Gold_Lower".
            foreach (pvpTier tier in s_Pvpdata.pvpTiers)
            {
                tier.localizedName = LocUtil.Localize(tier.name);
                tier.localizedNameToLower = LocUtil.Localize(tier.name + "_Lower");
            }
        }
        
        //----------------------------------------------------
        // init serialized object from json on server
        //----------------------------------------------------
        static void InitFromJSON()
        {
            
        }

        /// <summary>
        /// Marking the array readonly stops it from being reassigned, but its three elements can
        /// still be written.
        /// </summary>
        public static readonly int[] s_PlacementMatchkeys = new int[]
        {
            11, 12, 13
        };

        /// <summary>
        /// Builds a fresh roster on every call, keyed from 10 upward, and each key equals the first
        /// constructor argument of its unit. Progress 0 and 1 each give keys 10 to 12. Any other
        /// value, negative ones included, falls to the last branch and gives four units, keys 10 to
        /// 13.
        /// </summary>
        public static Dictionary<int, ServerObjects.pvpUnitObj> GetFakedOpponents(int placementProgress)
        {
            int fakedNumberStart = 10;
            Dictionary<int, ServerObjects.pvpUnitObj> opponents = new Dictionary<int, ServerObjects.pvpUnitObj>();
            if (placementProgress == 0)
            {
                // In the progress-0 roster only the first two units receive an int-to-int
                // dictionary, and the rest pass null.
                opponents.Add(fakedNumberStart, new ServerObjects.pvpUnitObj(fakedNumberStart, 278, 1, 1, 0, new Dictionary<int, int>() { { 101, 1 }, { 102, 1 }}));
                opponents.Add(fakedNumberStart + 1, new ServerObjects.pvpUnitObj(fakedNumberStart + 1, 183, 5, 1, 0, new Dictionary<int, int>() { { 101, 1 } }));
                opponents.Add(fakedNumberStart + 2, new ServerObjects.pvpUnitObj(fakedNumberStart + 2, 33, 5, 1, 0, null));

            }
            else if (placementProgress == 1)
            {
                opponents.Add(fakedNumberStart, new ServerObjects.pvpUnitObj(fakedNumberStart, 275, 5, 1, 0, null));
                opponents.Add(fakedNumberStart + 1, new ServerObjects.pvpUnitObj(fakedNumberStart + 1, 274, 1, 1, 0, null));
                opponents.Add(fakedNumberStart + 2, new ServerObjects.pvpUnitObj(fakedNumberStart + 2, 155, 1, 1, 0, null));
            }
            else
            {
                opponents.Add(fakedNumberStart, new ServerObjects.pvpUnitObj(fakedNumberStart, 276, 1, 1, 0, null));
                opponents.Add(fakedNumberStart + 1, new ServerObjects.pvpUnitObj(fakedNumberStart + 1, 30, 1, 1, 0, null));
                opponents.Add(fakedNumberStart + 2, new ServerObjects.pvpUnitObj(fakedNumberStart + 2, 193, 1, 1, 0, null));
                opponents.Add(fakedNumberStart + 3, new ServerObjects.pvpUnitObj(fakedNumberStart + 3, 180, 1, 1, 0, null));
            }
            return opponents;
        }

        /// <summary>
        /// Does nothing on an empty array. Otherwise it keeps only the first opponent entry, gives
        /// it the faked roster and username, and drops any further entries, so the caller always
        /// ends up with exactly one opponent.
        /// </summary>
        public static void ReplaceEnemiesWithFakes(ref ServerObjects.pvpOppData[] pvpdata, int placementProgress)
        {
            if (pvpdata.Length > 0)
            {
                ServerObjects.pvpOppData[] tempPvpdata = new ServerObjects.pvpOppData[1];
                Dictionary<int, ServerObjects.pvpUnitObj> opponents = PvpDB.GetFakedOpponents(placementProgress);

                tempPvpdata[0] = pvpdata[0];
                tempPvpdata[0].units = opponents;
                tempPvpdata[0].username = PvpDB.GetFakedUserName(placementProgress, pvpdata[0].username);
                // Because the parameter is ref, this replaces the caller's array variable with the
                // new one-element array.
                pvpdata = tempPvpdata;
            }
        }

        /// <summary>
        /// Only the first placement battle (progress 0) uses a localized name, whose key comes from
        /// the GSProperties entry "first pvp placement battle username key". Every other progress
        /// value keeps the server's name.
        /// </summary>
        static string GetFakedUserName(int placementProgress, string defaultName)
        {
            if (placementProgress == 0)
            {
                string locKey = GSProperties.ByIdAsString("first pvp placement battle username key");
                return DB.LocUtil.Localize(locKey);
            }
            else
            {
                return defaultName;
            }
        }

        /// <summary>
        /// This and the banner and badge getters return null when no tier has that ID. They go
        /// through GetPVPTier, so they load the data on first use.
        /// </summary>
        public static string GetLeagueAccountIcon(int leagueID)
        {
            pvpTier tier = GetPVPTier(leagueID);
            if (tier != null)
                return tier.icon;

            return null;
        }

        public static string GetLeagueAccountBanner(int leagueID)
        {
            pvpTier tier = GetPVPTier(leagueID);
            if (tier != null)
                return tier.banner;

            return null;
        }

        public static string GetLeagueAccountBadge(int leagueID)
        {
            pvpTier tier = GetPVPTier(leagueID);
            if (tier != null)
                return tier.badge;

            return null;
        }
        
        /// <summary>
        /// Falls back to "Img_LeagueStrawChest" when the tier is missing or its chest string counts
        /// as empty to Core.Str.IsEmpty.
        /// </summary>
        public static string GetLeagueChest(int leagueID)
        {
            pvpTier tier = GetPVPTier(leagueID);

            if (tier != null && !Core.Str.IsEmpty(tier.chest))
                return tier.chest;

            return "Img_LeagueStrawChest";
        }

        public static string GetSmallLeagueChest(int leagueID)
        {
            // The suffix is added to the fallback as well, giving "Img_LeagueStrawChest_Small".
            return GetLeagueChest(leagueID) + "_Small";
        }

        /// <summary>
        /// Checks every item in every band, not only the bands for the requested tier. An itemID or
        /// quantity below 1 is logged but does not stop its band from being returned. Matching
        /// bands come back in asset order, and a tier with no bands gives an empty list.
        /// </summary>
        public static List<pvpTournyReward> GetTournamentRewards(int tier)
        {
            if (s_Pvpdata == null)
                Init();

            List<pvpTournyReward> rewards = new List<pvpTournyReward>();
            int rewardIndex = 0;
            foreach (pvpTournyReward reward in s_Pvpdata.pvpTournyRewards)
            {
                // Incremented before the checks, so the index in the log counts from 1: the first
                // band is reported as index 1.
                rewardIndex++;

                foreach (pvpTournyRewardItem item in reward.rewards)
                {
                    if (item.itemID < 1)
                    {
                        Debug.LogError(string.Format("PvpDB.GetTournamentRewards: pvpTournyReward at index {0} " +
                            "has a reward item with the invalid itemID {1}.\npvpTournyReward object:\n{2}", 
                            rewardIndex, item.itemID, pvpTournyReward.GenerateLog(reward)));
                    }
                    if (item.quantity < 1)
                    {
                        Debug.LogError(string.Format("PvpDB.GetTournamentRewards: pvpTournyReward at index {0} " +
                            "has a reward item with the invalid quantity {1}.\npvpTournyReward object:\n{2}", 
                            rewardIndex, item.quantity, pvpTournyReward.GenerateLog(reward)));
                    }
                }

                if (reward.tier == tier)
                    rewards.Add(reward);
            }

            return rewards;
        }

        /// <summary>
        /// Linear search that returns the first tier whose ID matches, or null.
        /// </summary>
        public static pvpTier GetPVPTier(int tier)
        {
            if (s_Pvpdata == null)
                Init();

            foreach (pvpTier i in s_Pvpdata.pvpTiers)
            {
                if (i.ID == tier)
                {
                    return i;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Returns the array position of the first tier whose range holds the count, with both ends
        /// inclusive. With tiers 0–399 and 400–799, a count of 400 gives 1, and a count of 900
        /// gives -1.
        /// </summary>
        public static int GetTierIndexByTrophyCount(int tCount)
        {
            if (s_Pvpdata == null)
                Init();
            
            for (int i = 0; i < s_Pvpdata.pvpTiers.Length; i++)
            {
                if (tCount >= s_Pvpdata.pvpTiers[i].minTrophy &&
                    tCount <= s_Pvpdata.pvpTiers[i].maxTrophy)
                    return i;
            }

            return -1;
        }
        
        /// <summary>
        /// Same inclusive range test as GetTierIndexByTrophyCount, but it returns the tier object,
        /// or null when no range matches.
        /// </summary>
        public static pvpTier GetPVPTierByTrophyCount(int tCount)
        {
            if (s_Pvpdata == null)
                Init();

            foreach (pvpTier tier in s_Pvpdata.pvpTiers)
            {
                if (tCount >= tier.minTrophy && 
                    tCount <= tier.maxTrophy)
                    return tier;
            }

            return null;
        }

        static Dictionary<int, string> s_leagueAccountIconNames = new Dictionary<int, string>()
        {
            {1, "ID_1straw"},
            {2, "ID_2stone"},
            {3, "ID_3blackiron"},
            {4, "ID_4gold"},
            {5, "ID_5caernsteel"},
            {6, "ID_6jade"},
            {7, "ID_7bloodstone"}
        };
        
        /// <summary>
        /// Returns Key = wins made toward the next threshold and Value = wins that step needs. It
        /// stops at the first entry of this tier whose threshold is above totalWins. If tier 2 has
        /// adjacent entries at 5 and 12 wins, totalWins 8 gives (3, 7) and totalWins 3 gives (3,
        /// 5). If no threshold is left, the result is (0, 0).
        /// </summary>
        public static KeyValuePair<int, int> GetNextWinsRewardsValues(int totalWins, int tier)
        {
            if (s_Pvpdata == null)
                Init();
            
            int neededCount = 0;
            int progressWins = 0;
            for (int i = 0; i < s_Pvpdata.pvpWinRewards.Length; i++)
            {
                if (s_Pvpdata.pvpWinRewards[i].pvpTier == tier && 
                    s_Pvpdata.pvpWinRewards[i].wins > totalWins)
                {
                    // The step is measured from the previous threshold only when the entry just
                    // before it in the array belongs to the same tier. Otherwise the count starts
                    // from zero wins.
                    if(i > 0 && s_Pvpdata.pvpWinRewards[i-1].pvpTier == tier ) {
                        neededCount = s_Pvpdata.pvpWinRewards[i].wins - s_Pvpdata.pvpWinRewards[i - 1].wins;
                        progressWins = totalWins - s_Pvpdata.pvpWinRewards[i - 1].wins;
                    } else {
                        neededCount = s_Pvpdata.pvpWinRewards[i].wins;
                        progressWins = totalWins;
                    }
                    break;
                }
            }

            return new KeyValuePair<int, int>(progressWins, neededCount);
        }

        /// <summary>
        /// Ignores tier and returns the index of the first entry in the whole array whose threshold
        /// is above totalWins. With thresholds 3, 7, 15, totalWins 5 gives 1. If totalWins reaches
        /// every threshold, no entry matches and the result stays 0.
        /// </summary>
        public static int ChestTierForWins(int totalWins)
        {
            if (s_Pvpdata == null)
                Init();

            int chestTier = 0;
            for (int i = 0; i < s_Pvpdata.pvpWinRewards.Length; i++)
            {
                pvpWinReward reward=s_Pvpdata.pvpWinRewards[i];
                if (totalWins < reward.wins) {
                    chestTier = i;
                    break;
                }
            }

            return chestTier;
        }

        
        /// <summary>
        /// Ranking state for one tournament. Ranks come from trophyDelta, not total trophies, and
        /// are worked out once on first read of rankings.
        /// </summary>
        public class Tournament
        {
            public int tier;
            public int weekID;
            public TournamentUser[] users;
            public int endtime;

            Dictionary<int, List<int>> _rankings;
            public Dictionary<int, List<int>> rankings
            {
                get
                {
                    // After the first build the cached result is kept. AlterUserTrophyDelta
                    // changes deltas but does not clear this cache.
                    if (_rankings == null)
                        _rankings = this.Rankings();
                    return _rankings;
                }
            }

            public float SecondsRemaining()
            {
                return DBTimeHelper.SecondsUntilTimestamp(endtime);
            }

            public TournamentUser UserById(int ID)
            {
                if (users == null)
                    return null;

                for (int i = 0; i < users.Length; i++)
                {
                    if (users[i].ID == ID)
                        return users[i];
                }

                return null;
            }

            /// <summary>
            /// Adds the change to the first user with that ID. It does nothing when users is null
            /// or the ID is absent.
            /// </summary>
            public void AlterUserTrophyDelta(int userID, int tChange)
            {
                if (users == null)
                    return;

                for (int i = 0; i < users.Length; i++)
                {
                    if (users[i].ID == userID)
                    {
                        users[i].trophyDelta += tChange;
                        break;
                    }
                }
            }

            /// <summary>
            /// Groups user IDs by trophyDelta. Within a group, IDs keep the order of the users
            /// array, and a null users array gives an empty dictionary.
            /// </summary>
            public Dictionary<int, List<int>> UsersByTrophyCount()
            {
                var res = new Dictionary<int, List<int>>();

                if (users == null)
                    return res;
                
                foreach (TournamentUser user in users)
                {
                    int t = user.trophyDelta;
                    if (!res.ContainsKey(t))
                        res[t] = new List<int>();
                    res[t].Add(user.ID);
                }

                return res;
            }

            /// <summary>
            /// Sorts the distinct deltas from highest to lowest and gives each group a rank of 1
            /// plus the number of users ahead of it. Deltas 30, 30, 20 and 10 give rank 1 to the
            /// two users on 30, rank 3 to the user on 20 and rank 4 to the user on 10.
            /// </summary>
            Dictionary<int, List<int>> Rankings()
            {
                Dictionary<int, List<int>> usersByCount = UsersByTrophyCount();

                List<int> sortedCounts = new List<int>(usersByCount.Keys);
                sortedCounts.Sort((x, y) => { return (y.CompareTo(x)); });

                Dictionary<int, List<int>> res = new Dictionary<int, List<int>>();
                int rank = 1;
                foreach (int count in sortedCounts)
                {
                    res[rank] = usersByCount[count];
                    rank += res[rank].Count;
                }

                return res;
            }

            /// <summary>
            /// Finds which rank group holds the user. It returns 0 when the user is not in users.
            /// </summary>
            public int RankingForUser(int userID)
            {
                TournamentUser user = UserById(userID);
                if (this.rankings != null && user != null)
                {
                    foreach (KeyValuePair<int, List<int>> kvp in this.rankings)
                    {
                        foreach (int userInRank in kvp.Value)
                        {
                            if (userID == userInRank)
                                return kvp.Key;
                        }
                    }
                }
                return 0;
            }

            /// <summary>
            /// The new list holds the same TournamentUser objects, so setting trophies for the
            /// current user also changes the entry in users. It returns null when users is null.
            /// </summary>
            public List<TournamentUser> SortedUsers()
            {
                if (users == null)
                    return null;

                List<TournamentUser> arr = new List<TournamentUser>(this.users);
                for (int i = 0; i < arr.Count; i++)
                {
                    if(arr[i].ID == BlitzHelper.currentUser.ID)
                    {
                        arr[i].trophies = BlitzHelper.currentUser.pvpTrophies;
                        break;
                    }
                }
                // Ordered by trophyDelta, highest first. List.Sort is not stable, so users with
                // equal deltas may come out in any order.
                arr.Sort((a, b) => b.trophyDelta.CompareTo(a.trophyDelta));

                return arr;
            }
        }

        public class TournamentUser
        {
            public string name;
            public int ID;
            public int trophies;
            public int trophyDelta;
            public int exp;

            /// <summary>
            /// Worked out again from exp on every read through AccountLevelDB, never stored.
            /// </summary>
            public int level
            {
                get { return AccountLevelDB.GetAccountLevel(exp); }
            }
        }

        public class BattleLog
        {
            public int oppID;
            public int status;
            public int endTime;
            public string username;
            public int userlevel;
            public string json;
            public int avatarId;

            BattleLogUser _player;
            /// <summary>
            /// The json field must hold an object with a "user" key, and opponent reads "opp". Each
            /// property parses the whole string on its first read and caches its side. A missing
            /// key makes the dictionary indexer throw KeyNotFoundException.
            /// </summary>
            public BattleLogUser player
            {
                get 
                {
                    if (_player == null)
                    {
                        var jsonObj = JsonConvert.DeserializeObject<Dictionary<string, BattleLogUser>>(json);
                        _player = jsonObj["user"];
                    }
                    return _player; 
                }
            }

            BattleLogUser _opponent;
            public BattleLogUser opponent
            {
                get 
                {
                    if (_opponent == null)
                    {
                        var jsonObj = JsonConvert.DeserializeObject<Dictionary<string, BattleLogUser>>(json);
                        _opponent = jsonObj["opp"];
                    }
                    return _opponent; 
                }
            }
        }

        public class BattleLogUser {
            public List<BattleLogUnit> units;
            public int trophyChange;
            public int trophies;
            public List<savedPet> pets;
            /// <summary>
            /// Newtonsoft keeps these initial values when the JSON leaves the fields out, so an
            /// absent guild reads as an empty name and flag -1.
            /// </summary>
            public string enemyGuildName = string.Empty;
            public int enemyGuildFlag = -1;
        }

        public class BattleLogUnit {
            public int classID;
            public int lvl;
            public float hpPct;
            public int power;
            public float damageDealt;
            public int rank;
            public int awakenedLevel;
            public int pet;
            public int unitNumber;
        }

        public class savedPet
        {
            public int itemID;
            public int unitID;
            public int level;
            public int primaryStat;
            public int secondaryStat;
            public int tertiaryStat;
            public int petID;
            /// <summary>
            /// Likewise stays -1 when the stored pet JSON has no attachedUnit.
            /// </summary>
            public int attachedUnit = -1;
        }
    }

}
