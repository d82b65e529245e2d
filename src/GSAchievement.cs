using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// An achievement: a one-off goal that the quest screens show as a quest. Its row has the goal's
/// fields of a daily quest (DB.QuestDB.QuestDaily), and QuestDataFromAchievementID gives it in
/// that form.
///
///   {"id":"1",
///    "type":1,
///    "goalType":6,
///    "num":10,
///    "difficulty":0,
///    "reqClass":0,
///    "reqProperty":"",
///    "name":"Data_GSAchievement_name_1",
///    "description":"Data_GSAchievement_description_1",
///    "icon":"Ico_Quest_Battle",
///    "displayPriority":1,
///    "rewardItemIDs":[130001]}
/// </summary>
[Serializable]
public class GSAchievement : GSStaticData<GSAchievement>
{
	/// <summary>
	/// The battle type (DB.QuestDB.BattleType) a battle goal counts.
	/// </summary>
	public int type;
	/// <summary>
	/// DB.QuestDB.GoalType.
	/// </summary>
	public int goalType;
	public int num;
	public int difficulty;
	public int reqClass;
	public string reqProperty;
	public string name;
	public string description;
	public string icon;
	public int displayPriority;
	public List<int> rewardItemIDs = new List<int>();

	[JsonIgnore]
	private DB.QuestDB.QuestDaily m_QuestData;

	/// <summary>
	/// The achievement as quest data (one object an achievement, localized when first asked for);
	/// null for an unknown id. Its ID is the achievement's id when that is a number, else 0.
	/// </summary>
	public static DB.QuestDB.QuestDaily QuestDataFromAchievementID(string achievementID)
	{
		GSAchievement achievement = ByID(achievementID);
		if (achievement == null)
		{
			UnityEngine.Debug.LogError("GSAchievement.QuestDataFromAchievementID: no achievement \"" + achievementID + "\".");
			return null;
		}
		if (achievement.m_QuestData == null)
		{
			int number;
			int.TryParse(achievement.id, out number);
			achievement.m_QuestData = new DB.QuestDB.QuestDaily
			{
				ID = number,
				type = achievement.type,
				goalType = achievement.goalType,
				num = achievement.num,
				difficulty = achievement.difficulty,
				reqClass = achievement.reqClass,
				reqProperty = achievement.reqProperty,
				name = achievement.name,
				description = achievement.description,
				icon = achievement.icon,
				localizedName = LocUtil.Localize(achievement.name),
				localizedDescription = LocUtil.Localize(achievement.description),
				isAchievement = 1,
				displayPriority = achievement.displayPriority,
				rewardItemIDs = new List<int>(achievement.rewardItemIDs),
			};
		}
		return achievement.m_QuestData;
	}
}
