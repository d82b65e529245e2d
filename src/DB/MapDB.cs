using System;
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    /// <summary>
    /// The battle maps (areas), read from the "bindata" bundle (MapDB: map ID -> MapItem): the
    /// environment a battle loads, and the area's rules (a round limit, a weather skill).
    /// </summary>
    public static class MapDB
    {
        [Serializable]
        public class MapItem
        {
            public int ID;
            public string name;
            /// <summary>
            /// The environment prefab of the area.
            /// </summary>
            public string assetName;
            /// <summary>
            /// The rounds a battle may last; 0 for no limit.
            /// </summary>
            public int roundLimit;
            /// <summary>
            /// A skill (GSSkill id) the area casts each round, for weatherDuration rounds (below 0:
            /// the whole battle); empty for none.
            /// </summary>
            public string weatherSkillID;
            public int weatherDuration;
            /// <summary>
            /// The tooltip (GSTooltip id) that explains the area's rule; empty for none.
            /// </summary>
            public string ruleTooltipID;

            public bool HasRoundLimit()
            {
                return roundLimit > 0;
            }

            public bool HasRuleToShow()
            {
                return !Core.Str.IsEmpty(ruleTooltipID);
            }
        }

        static Dictionary<int, MapItem> s_Maps = null;

        public static void Reset()
        {
            s_Maps = null;
        }

        public static void Init()
        {
            TextAsset textAsset = DBFileHelper.TestLoadFromAB("MapDB");
            var serializer = new ObjectSerializer<Dictionary<int, MapItem>>();
            s_Maps = serializer.GetSerializedObjectFromTextAsset(textAsset);
            if (s_Maps == null)
            {
                Debug.LogError("MapDB.Init: no maps in the bindata bundle.");
                s_Maps = new Dictionary<int, MapItem>();
            }
        }

        public static Dictionary<int, MapItem> getAllMaps()
        {
            if (s_Maps == null)
            {
                Init();
            }
            return s_Maps;
        }

        /// <summary>
        /// Null for an unknown map.
        /// </summary>
        public static MapItem getMap(int mapID)
        {
            MapItem map;
            getAllMaps().TryGetValue(mapID, out map);
            return map;
        }

        /// <summary>
        /// The map of that name; null for an empty or unknown name.
        /// </summary>
        public static MapItem getMap(string name)
        {
            if (Core.Str.IsEmpty(name))
            {
                return null;
            }
            foreach (MapItem map in getAllMaps().Values)
            {
                if (map.name == name)
                {
                    return map;
                }
            }
            return null;
        }
    }
}
