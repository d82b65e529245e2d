// Part of the game server stand-in: the messages of the start that Messages.cs does not answer.
// The player's achievement progress (AchievementManager): each GSAchievement counts up to its
// "num"; an answer's activeQuests list every achievement with its progress (count / num, at most 1).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public partial class Messages
{
	private partial class User
	{
		// GSAchievement id -> what the player has counted of it.
		public Dictionary<string, int> achievementCounts = new Dictionary<string, int>();
		// Rich notifications scheduled (PushNotificationManager): type -> when it is due. The real
		// server pushes them to the player's device; the stand-in only keeps them.
		public Dictionary<string, long> notifications = new Dictionary<string, long>();
	}

	// data: notificationType, periodSeconds, message, image.
	private JObject Msg_scheduleRichIOSNotification(User user, JObject data)
	{
		user.notifications[(string)data["notificationType"]] = Now() + (int)data["periodSeconds"];
		return Ok();
	}

	// data: notificationID (its type).
	private JObject Msg_cancelRichIOSNotification(User user, JObject data)
	{
		user.notifications.Remove((string)data["notificationID"]);
		return Ok();
	}

	private JObject Msg_getAchievementProgress(User user, JObject data)
	{
		JObject answer = Ok();
		answer["activeQuests"] = AchievementProgress(user);
		return answer;
	}

	// data: achievementID, count (more than 0).
	private JObject Msg_recordAchievementProgress(User user, JObject data)
	{
		string id = (string)data["achievementID"];
		int count = (int)data["count"];
		if (m_Data.Row("GSAchievement", id) == null) return Error(UNKNOWN_ID, "no achievement " + id);
		if (count <= 0) return Error(BAD_REQUEST, "recordAchievementProgress: count " + count);
		user.achievementCounts[id] = (user.achievementCounts.TryGetValue(id, out int n) ? n : 0) + count;
		JObject answer = Ok();
		answer["activeQuests"] = AchievementProgress(user);
		return answer;
	}

	private JArray AchievementProgress(User user)
	{
		JArray quests = new JArray();
		foreach (JToken row in m_Data.Table("GSAchievement"))
		{
			string id = (string)row["id"];
			int num = Math.Max(1, (int?)row["num"] ?? 1);
			int count = user.achievementCounts.TryGetValue(id, out int n) ? n : 0;
			int.TryParse(id, out int number);
			quests.Add(new JObject
			{
				["achievementID"] = id,
				["ID"] = number,
				["questID"] = number,
				["progress"] = Math.Min(1f, (float)count / num),
			});
		}
		return quests;
	}
}
