/*
 * Loads a per-level account table from the "AccountLevelDB" asset into a static dictionary keyed
 * by level, and answers level and experience questions about BlitzHelper.currentUser.
 * GetAccountLevelData and GetAccountLevel call init on first use, and Reset clears the table so
 * the next lookup reloads it. The progress methods first find the user's level from total
 * experience, then compare it with the thresholds of that level and the next one.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DB
{
    [System.Serializable]
    public class AccountLevelObj
    {
        public int level;
        public int exp;
        public int maxStamPVE;
        public int maxStamQuickLoot;
        public int craftingID;
        public int keyID;
        public int maxStoreHeroCommon;
        public int maxStoreHeroRare;
        public int maxStoreHeroVRare;
        public int maxStoreHeroMythic;
        public int maxStoreHeroLegendary;
    }
    
    public class AccountLevelDB
    {
		/// <summary>
		/// Null until init runs or after Reset; most getters load it on demand.
		/// </summary>
		private static Dictionary<int, AccountLevelObj> s_AccountLevelData;

        public static string S_PlayerPctToLevelBeforeBattle = "Player_PCT_To_Level_Before_Battle";
        public static string S_PlayerTextToLevelBeforeBattle = "Player_Text_To_Level_Before_Battle";
        public static string S_PlayerLevelTextBeforeBattle = "Player_Level_Text_Before_Battle";
        
        public static void Reset()
        {
            s_AccountLevelData = null;
        }
        
        public static void initFromEditor()
        {
        }
        
        public static void init()
        {
			TextAsset itemDBFile = DBFileHelper.TestLoadFromAB("AccountLevelDB");
			ObjectSerializer<Dictionary<int, AccountLevelObj>> serializer = new ObjectSerializer<Dictionary<int, AccountLevelObj>>();
			s_AccountLevelData = serializer.GetSerializedObjectFromTextAsset(itemDBFile); 
        }

        private static void initFromJSON() {
        }
        
        public static AccountLevelObj GetAccountLevelData(int lvl)
        {
            if (s_AccountLevelData == null)
            {
                init();
            }
            // Returns null for a level with no entry, including the level one past the top.
            if (s_AccountLevelData.ContainsKey(lvl))
            {
                return s_AccountLevelData[lvl];
            }
            return null;
        }
        
        public static float GetExpPctToNextLevel()
        {
            int curLevel = GetAccountLevel(BlitzHelper.currentUser.exp);
            AccountLevelObj curObj = GetAccountLevelData(curLevel);
            AccountLevelObj nextObj = GetAccountLevelData(curLevel + 1);
            // Both rows are needed, so at the top level there is no next row and progress reads 0.
            // Example: level 2 starts at 100 exp, level 3 at 200, and the user has 150, giving
            // (150-100)/(200-100) = 0.5, which is then clamped into 0..1.
            if (curObj != null && nextObj != null)
            {
                float ret = Mathf.Clamp((BlitzHelper.currentUser.exp - curObj.exp) / (float)(nextObj.exp - curObj.exp), 0, 1);
                return ret;
            }
            return 0;
        }

        public static string GetExpTextToNextLevel()
        {
            int curLevel = GetAccountLevel(BlitzHelper.currentUser.exp);
            AccountLevelObj curObj = GetAccountLevelData(curLevel);
            AccountLevelObj nextObj = GetAccountLevelData(curLevel + 1);
            if (curObj != null && nextObj != null)
            {
                // Shows exp earned within the current level over the span to the next, e.g.
                // "50/100" for the case above; null at the top level.
                string ret = "" + (BlitzHelper.currentUser.exp - curObj.exp) + "/" + (nextObj.exp - curObj.exp);
                return ret;
            }
            return null;
        }

        public static int GetAccountLevel(long userExp)
        {
            if (s_AccountLevelData == null)
            {
                init();
            }
            // Starts at 1, so a user below every threshold still gets level 1.
            int retLevel = 1;
            // Scans every entry and keeps the highest level whose exp threshold the user has
            // reached, so dictionary order does not affect the result.
            foreach (int lvl in s_AccountLevelData.Keys)
            {
                if (s_AccountLevelData[lvl].exp <= (int)userExp && s_AccountLevelData[lvl].level > retLevel)
                {
                    retLevel = s_AccountLevelData[lvl].level;
                }
            }
            return retLevel;            
        }

        public static long ExpToLevel(int level)
        {
            long currentPoints = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.exp : 0;
            foreach (AccountLevelObj obj in s_AccountLevelData.Values)
            {
                if (obj.level == level)
                {
                    // Remaining exp needed to reach the given level; negative once the user has
                    // passed it. Uses 0 as current exp when there is no user.
                    return obj.exp - currentPoints;
                }
            }

            // -1 when no entry has that level.
            return -1;
        }
    }
}
