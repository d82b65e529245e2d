/*
 * Loads three quest tables on demand: daily quests keyed by quest ID, and the quest-type and
 * goal-type lists, each from its own text asset. Init fills the localized name and description of
 * each daily quest after loading. Lookups call Init when the daily-quest cache is null, and Reset
 * clears all three caches. A quest carrying an achievement ID is answered by GSAchievement instead
 * of the daily table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
    public class QuestDB
    {
        /// <summary>
        /// Only this field is tested before lookups call Init, so the type lists are reloaded only
        /// together with it.
        /// </summary>
        private static Dictionary<int, QuestDaily> dailyQuests = null;

        static QuestType[] questTypes;

        static QuestGoalType[] questGoalTypes;

        [Serializable]
        public class QuestImportObj
        {
            public QuestDaily[] quests;
            public QuestType[] questTypes;
            public QuestGoalType[] questGoalTypes;
        }

        [Serializable]
        public class QuestDaily //Daily Quests
        {
            public int ID;
            public int type;
            public int goalType;
            public int difficulty;
            public int num;
            public int reqClass;
            public int reqBattleDifficulty;
            public int var3;
            public int minLvl;
            public int maxLvl;
            public int ignoreKey;
            public int displayKey;
            public float weight;
            public int useCount;
            public int useRarity;
            public int battleZoneID;
            public int requiredKey2;

            public string name;
            public string smallName;
            public string description;
            public string icon;
            public string reqProperty;
            public string useProperty;
            public string useSummonKeyID;

            public string localizedName;
            public string localizedSmallName;
            public string localizedDescription;

            public int isAchievement;
            public int refreshAfterCollect;
            public int displayPriority;

            public List<int> rewardItemIDs;
        }

        [Serializable]
        public class QuestType
        {
            public int ID;
            public string type;
        }

        public enum BattleType 
        {
            Any = 0,
            PVE = 1,
            PVP = 2,
            Draft = 3,
            Tournament = 4,
            Raid = 5
        }

        [Serializable]
        public class QuestGoalType
        {
            public int ID;
            public string type;
        }

        //these enum assignments correspond to the ID in QuestDB_QuestGoalTypes
        public enum GoalType
        {
            /// <summary>
            /// Only the first value is set explicitly, and each later member is one higher, so
            /// LevelCharacter is 20. Inserting or reordering members shifts every value after that
            /// point.
            /// </summary>
            KillMonsters = 1,
            TypeHunt,
            Summon,
            Awakening,
            LevelSkill,
            WinBattle,
            UseExp,
            LevelPet,
            RankupHero,
            FriendshipCombo,
            BrawlComplete,
            BrawlChampion,
            DealDamage,
            CompleteOtherGoals,
            QuickLoot,
            EquipPet,
            CreateOrJoinGuild,
            CompleteSideQuest,
            CompleteDungeonFloor,
            LevelCharacter
        }

        public static void Reset()
        {
            dailyQuests = null;
            questTypes = null;
            questGoalTypes = null;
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
            //dailyQuests
            TextAsset textAsset = DBFileHelper.TestLoadFromAB("QuestDB_DailyQuests");
            // The asset is read as a dictionary keyed by int quest ID, so lookups go by ID and not
            // by array position.
            var questSerializer = new ObjectSerializer<Dictionary<int, QuestDaily>>();
            dailyQuests = questSerializer.GetSerializedObjectFromTextAsset(textAsset);

            //quest types
            TextAsset questTypeTextAsset = DBFileHelper.TestLoadFromAB("QuestDB_QuestTypes");
            var questTypeSerializer = new ObjectSerializer<QuestType[]>();
            questTypes = questTypeSerializer.GetSerializedObjectFromTextAsset(questTypeTextAsset);

            TextAsset questGoalTypeTextAsset = DBFileHelper.TestLoadFromAB("QuestDB_QuestGoalTypes");
            var questGoalTypeSerializer = new ObjectSerializer<QuestGoalType[]>();
            questGoalTypes = questGoalTypeSerializer.GetSerializedObjectFromTextAsset(questGoalTypeTextAsset);

            // Only name and description are localized here. localizedSmallName keeps whatever the
            // asset supplied.
            foreach(var daily in dailyQuests.Values)
            {
                daily.localizedName = LocUtil.Localize(daily.name);
                daily.localizedDescription = LocUtil.Localize(daily.description);
            }
        }

        //----------------------------------------------------
        // init serialized object from json on server
        //----------------------------------------------------
        static void InitFromJSON()
        {
            
        }

        /// <summary>
        /// A non-empty achievementID takes priority, and questID is then ignored. Init still runs
        /// first, even on that path. An unknown questID returns null.
        /// </summary>
        public static QuestDaily GetDataForActiveQuest(ActiveQuest activeQuest)
        {
            if (dailyQuests == null)
                Init();

            if (!Core.Str.IsEmpty(activeQuest.achievementID))
                return GSAchievement.QuestDataFromAchievementID(activeQuest.achievementID);

            return dailyQuests.ContainsKey(activeQuest.questID) ? dailyQuests[activeQuest.questID] : null;
        }

        public static bool QuestExists(int questID)
        {
            if (dailyQuests == null)
                Init();

            // Returns false if the cache is still null after Init.
            return dailyQuests != null && dailyQuests.ContainsKey(questID);
        }
    }
}
