/*
 * Tracks one of the player's active quests and reads its static quest row through the quest DB,
 * caching that row for later calls.
 */
using Core;

public partial class LocalUser
{
    public class ActiveQuest
    {
        public string achievementID; // id of the achievement after the completed quest (ie second stage achievement id required)
        public int ID; // corresponds to the id in StaticData_QuestList table
        public int questID; // corresponds to the QuestID in StaticData_QuestList - int
        public int expireTs; // unix timestamp of when quest expires - double

        public float progress; // progress for this quest (out 1)
        private DB.QuestDB.QuestDaily questData;

        public bool IsComplete()
        {
            // The epsilon tolerance counts progress that falls a rounding error short of 1 as
            // complete.
            return progress >= 1 - Util.EPSILON;
        }

        public bool IsAchievementQuest()
        {
            return !Str.IsEmpty(achievementID);
        }

        public bool IsAchievement()
        {
            return GetQuestData().isAchievement == 1;
        }

        public bool IsVisible()
        {
            // Looks up the row afresh instead of using the cache; a missing row or display key 0
            // means always visible, otherwise the player must own that key.
            var questData = DB.QuestDB.GetDataForActiveQuest(this);
            var displayKey = questData != null ? questData.displayKey : 0;
            return displayKey == 0 || BlitzHelper.currentUser.keys.ContainsKey(displayKey);
        }

        public DB.QuestDB.QuestDaily GetQuestData()
        {
            if (questData == null)
            {
                // A null lookup is not cached, so the lookup repeats on the next call.
                questData = DB.QuestDB.GetDataForActiveQuest(this);
            }
            return questData;
        }
    }
}
