/*
 * Loads unit class definitions and default class keys from two text assets through DBFileHelper
 * and ObjectSerializer, then caches them in static fields. getUnitClass, getAllClasses and
 * GetDefaultKeys call init when their cache is null, and Reset clears both caches so the next
 * access reloads. ClassHasProperty works on top of getUnitClass, while GetRankupItemClass reads
 * GSCharacter instead of these caches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace DB
{
    public static class ClassDB
    {
        static Dictionary<int,UnitClass> s_UnitClasses;
        static List<DefaultUnitKey> s_DefaultClassKeys;

        /// <summary>
        /// Clearing both fields makes the next lookup call init again, which reloads both assets.
        /// </summary>
        public static void Reset()
        {
            s_UnitClasses = null;
            s_DefaultClassKeys = null;
        }

        /// <summary>
        /// Gives null for an unknown ID, because TryGetValue leaves uc at its default when the key
        /// is missing.
        /// </summary>
        public static UnitClass getUnitClass(int classID)
        {
            if (s_UnitClasses == null)
                init();
            UnitClass uc = null;
            s_UnitClasses.TryGetValue(classID, out uc);
            return uc;
        }

        public static void initFromEditor()
        {
        }

        /// <summary>
        /// Reads both assets on every call, even when only one cache was null, and replaces both
        /// fields.
        /// </summary>
        public static void init()
        {
            TextAsset b = DBFileHelper.TestLoadFromAB("ClassDB_UnitClasses");

            ObjectSerializer<Dictionary<int, UnitClass>> classesHelper = new ObjectSerializer<Dictionary<int, UnitClass>>();
            s_UnitClasses = classesHelper.GetSerializedObjectFromTextAsset(b);  

            TextAsset c = DBFileHelper.TestLoadFromAB("ClassDB_DefaultClassKeys");

            ObjectSerializer<List<DefaultUnitKey>> keysHelper = new ObjectSerializer<List<DefaultUnitKey>>();
            s_DefaultClassKeys = keysHelper.GetSerializedObjectFromTextAsset(c);  
        }

        static void initFromJSON()
        {
            
        }

        /// <summary>
        /// Returns the cached dictionary itself, so any change a caller makes is seen by later
        /// lookups.
        /// </summary>
        public static Dictionary<int,UnitClass> getAllClasses()
        {
            if (s_UnitClasses == null)
                init();
            return s_UnitClasses;
        }

        /// <summary>
        /// Gives the classID of the character whose token ID equals itemID, or 0 when ByTokenID
        /// returns null.
        /// </summary>
        public static int GetRankupItemClass(int itemID) {
			GSCharacter character = GSCharacter.ByTokenID(itemID);
			if(character != null)
			return character.classID;
			return 0;
        }
        /// <summary>
        /// Scans the properties linearly and gives false for an unknown class or a null array. For
        /// example, with properties {3, 7} and property 7, the match comes on the second element.
        /// </summary>
        public static bool ClassHasProperty(int classID, int property)
        {
            var uClass = ClassDB.getUnitClass(classID);
            if (uClass != null && uClass.properties != null) {
                for (int i = 0; i < uClass.properties.Length; i++)
                    if (uClass.properties[i] == property)
                        return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a new list on each call, keeping stored order and duplicates, and returns an
        /// empty list when nothing matches. For example, with rows (1,10), (2,11) and (1,12),
        /// classID 1 gives [10, 12].
        /// </summary>
        public static List<int> GetDefaultKeys(int classID)
        {
            if (s_DefaultClassKeys == null)
                init();
            List<int> keys = new List<int>();
            foreach (DefaultUnitKey key in s_DefaultClassKeys) {
                if (key.classID == classID)
                    keys.Add(key.keyID);
            }
            return keys;
        }

        /// <summary>
        /// One row pairing a class with a key ID, and several rows may share the same class.
        /// </summary>
        [Serializable]
        public class DefaultUnitKey {
            public int classID;
            public int keyID;

            public DefaultUnitKey()
            {
                
            }
        }

        [Serializable]
		public class UnitClass
        {
			public int ID;
			public string name;
			public string resourceName;
			public string img;
			public string imgPiece;
			
			//Base Stats
			public int b_hp, b_att, b_level, b_def, b_spd; // Base stats that classes will have at level 0 star 0.
			public float b_crit, b_critDmg, b_spec, b_pen;
			
			//Stat Growth
			public float l_hp, l_att, l_def, l_spd, l_crit, l_critDmg, l_spec, l_pen; // multiplier for level growth ie level*m_hp at lvl 0 star.

            //Hidden characters dont show up in rankup menu
            public bool hidden;

            /// <summary>
            /// Property codes that ClassHasProperty matches against.
            /// </summary>
            public int[] properties;
            public rankBonus[] rankB;
            public rankUpObj[] rankUp;
            //For friend leader edit base stats for base class unit
            public friendBaseObj[] friendBase;
            public awakenBonus[] awakeB;
        }

        [Serializable]
        public class rankBonus
        {
            public int rank,att,hp,def,spd;
            public float crit,critDmg,special,penetration;
        }
        [Serializable]
        public class rankUpObj
        {
            public int rank, reqLevel, craftingID;
        }

        [Serializable]
        public class friendBaseObj
        {
            public int classID2, exp;
        }

        [Serializable]
        public class awakenBonus
        {
            public int awakeLvl, att, hp, def, spd;
            public float crit, critDmg, special, penetration;
        }

		/// <summary>
		/// Dark through Elemental take the values 2 to 5 by implicit numbering after Wyld = 1.
		/// </summary>
		public enum Affinity {
			NONE = 0,
			Wyld = 1,
		    Dark,
		    Gaea,
		    Mirror,
		    Elemental,
		}
    }
}
