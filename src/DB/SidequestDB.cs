/*
 * Loads side quests from the "SideQuestDB" asset into a dictionary keyed by quest ID the first
 * time one is requested. After loading, each quest runs PostRuntimeFill, which fills localized
 * name and description once the localization source is ready. Requirement entries keep a raw value
 * and offer string and int readings of it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    public class SideQuestDB
    {
        static Dictionary<int, SideQuest> sideQuests = null;

        [Serializable]
        public class SideQuest : GSStaticData<SideQuest>
        {
            public int ID;
            public string name;
            public string description;
            public int type;
            public string chest;
            public string area;
            public float duration;
            public int giveExp;
            public int rewardItemID;
            public int failItemdID;
            public int minLvl;
            public int maxLvl;
            public int hideKey;
            public int requiredKey1;
            public int requiredKey2;
            public int requiredKey3;
            public int winKey;
            public int nextQuest;
            public int weight;
            public float power;
            public int heroCount;
            public string story;
            public int slots;

            public List<SideQuestRequirements> reqs;

            public string localizedName;
            public string localizedDescription;

            /// <summary>
            /// Runs the base fill first. Localization happens only when I2's LocalizationManager
            /// reports postIntroSourceLoaded; otherwise the localized fields keep their current
            /// values.
            /// </summary>
            public override void PostRuntimeFill()
            {
                base.PostRuntimeFill();

                if( I2.Loc.LocalizationManager.postIntroSourceLoaded )
                {
                    localizedName = DB.LocUtil.Localize(name);
                    localizedDescription = DB.LocUtil.Localize(description);
                }
            }
        }

        [Serializable]
        public class SideQuestRequirements
        {
            public int sideQuestID;
            public string type;
            /// <summary>
            /// Holds whatever type the deserializer produced, so callers read it through the string
            /// or int accessors.
            /// </summary>
            public object value;

            public string valueAsString
            {
                get
                {
                    return value.ToString();
                }
            }

            public int valueAsInt
            {
                get
                {
                    // Parses the string form with int.TryParse. "5" gives 5, and text that is not
                    // an integer gives 0, the value TryParse writes on failure.
                    int val = -1;
                    int.TryParse(valueAsString, out val);
                    return val;
                }
            }
        }

        public static void Reset()
        {
            sideQuests = null;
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
            TextAsset textAsset = DBFileHelper.TestLoadFromAB("SideQuestDB");
            var questSerializer = new ObjectSerializer<Dictionary<int, SideQuest>>();
            sideQuests = questSerializer.GetSerializedObjectFromTextAsset(textAsset);

            // Skips the fill when deserialization gives no dictionary.
            if (sideQuests != null)
            {
                foreach (KeyValuePair<int, SideQuest> kv in sideQuests)
                {
                    kv.Value.PostRuntimeFill();
                }
            }
        }

        //----------------------------------------------------
        // init serialized object from json on server
        //----------------------------------------------------
        static void InitFromJSON()
        {
            
        }

        /// <summary>
        /// Return SideQuest instance by quest specified by questId.
        /// </summary>
        /// <returns>The side quest by identifier.</returns>
        /// <param name="questId">Quest identifier.</param>
        public static SideQuest GetSideQuestById(int questId)
        {
            if (sideQuests == null)
                Init();
            
            // Returns null for an unknown ID, and loads the data first if needed.
            return sideQuests.ContainsKey(questId) ? sideQuests[questId] : null;
        }
    }

}
