/*
 * Maps a unit's held keys to an awaken level, and looks up per-class awakening rows loaded as a
 * list from the "AwakenDB" asset. Lookups load the list on first use and return the first row that
 * matches both class and awaken level; Reset clears it for reload. Unmatched lookups fall back to
 * 0, false or an empty string.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DB
{
    [System.Serializable]
    public class AwakenObj
    {
        public int classID;
        public int awakeLvl;
        public int hp;
        public int att;
        public int def;
        public int spd;
        public int crit;
        public float critDmg;
        public float special;
        public float penetration;
        public int craftingID;
        public bool isNewSkill;
		public string skillDesc;
    }
    
    public class AwakenDB
    {
        private static List<AwakenObj> s_AwakenData = null;

        /// <summary>
        /// Awaken levels 1 through 9 are represented by holding keys 101 through 109.
        /// GetAwakendLevel reads this table for every level up to awakenLvlMax, so both must stay
        /// in step.
        /// </summary>
        public static Dictionary<int, int> s_AwakenKeys = new Dictionary<int, int> { {1, 101},
                                                                                     {2, 102},
                                                                                     {3, 103},
                                                                                     {4, 104},
                                                                                     {5, 105},
                                                                                     {6, 106},
                                                                                     {7, 107},
                                                                                     {8, 108},
                                                                                     {9, 109} };
        
        public static Color s_AwakenColor1 = Color.blue;
        public static Color s_AwakenColor2 = Color.cyan;
        public static Color s_AwakenColor3 = Color.red;
        const int awakenLvlMax = 9;
        
        public static void Reset()
        {
            s_AwakenData = null;
        }
        
        public static void initFromEditor()
        {
        }
        
        public static int GetAwakendLevel(Dictionary<int, int> unitKeys)
        {
            if (unitKeys == null)
            {
                return 0;
            }
            // Walks from the highest level down and returns the first key present, so the highest
            // held key wins: keys 101 and 103 give level 3. A null dictionary or no matching key
            // gives 0.
            for(int i = awakenLvlMax; i > 0; i--)
            {
                if (unitKeys.ContainsKey(s_AwakenKeys[i]))
                {
                    return i;
                }
            }
            return 0;
        }
        
        public static void init()
        {
			TextAsset itemDBFile = DBFileHelper.TestLoadFromAB("AwakenDB");
			ObjectSerializer<List<AwakenObj>> serializer = new ObjectSerializer<List<AwakenObj>>();
			s_AwakenData = serializer.GetSerializedObjectFromTextAsset(itemDBFile); 
        }

        private static void initFromJSON() {
        }
        
        public static int GetAwakeningCraftingID(int classID, int newAwakeLvl)
        {
            if (s_AwakenData == null)
            {
                init();
            }
            // Linear scan; if several rows share the same class and level, only the first counts.
            foreach(AwakenObj obj in s_AwakenData)
            {
                if (obj.awakeLvl == newAwakeLvl && obj.classID == classID)
                {
                    return obj.craftingID;
                }
            }
            // 0 means no row exists for this class and level.
            return 0;
        }
        
        public static bool AwakenSkillIsNew(int classID, int newAwakeLvl)
        {
            if (s_AwakenData == null)
            {
                init();
            }
            foreach(AwakenObj obj in s_AwakenData)
            {
                if (obj.awakeLvl == newAwakeLvl && obj.classID == classID)
                {
                    return obj.isNewSkill;
                }
            }
            return false;
        }
        
        public static string GetAwakenSkillDesc(int classID, int newAwakeLvl)
		{
			if (s_AwakenData == null)
			{
				init();
			}
			foreach(AwakenObj obj in s_AwakenData)
			{
				if (obj.awakeLvl == newAwakeLvl && obj.classID == classID)
				{
					return obj.skillDesc;
				}
			}
			// Missing rows yield an empty description rather than null.
			return string.Empty;
		}
	}
}
