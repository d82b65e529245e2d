using System;
using ServerObjects;

/// <summary>
/// The achievements' messages (AchievementManager): the answer's activeQuests hold the player's
/// achievement progress, one entry an achievement (achievementID, progress 0..1).
/// </summary>
public partial class ServerManager
{
	public void SendMSG_getAchievementProgress(Action<ServerObj_Response> callback)
	{
		Send("getAchievementProgress", null, callback);
	}

	/// <summary>
	/// count more of what the achievement counts.
	/// </summary>
	public void SendMSG_recordAchievementProgress(string achievementID, int count, Action<ServerObj_Response> callback)
	{
		Send("recordAchievementProgress", new { achievementID, count }, callback);
	}
}
