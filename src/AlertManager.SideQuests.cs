using System.Collections.Generic;
using ServerObjects;

/// <summary>
/// The side quests' alerts: a quest whose time is up and that waits to be collected has an action
/// available, under the quest's ID.
/// </summary>
public partial class AlertManager
{
	/// <summary>
	/// The side quest alerts made anew from the player's quests.
	/// </summary>
	public static void CleanUpdateSideQuestNotifications(List<UserSideQuest> sideQuests)
	{
		Get().ClearNotifications(AlertType.ActionAvailable, AlertCategory.SideQuest);
		UpdateSideQuestNotifications(sideQuests);
	}

	public static void UpdateSideQuestNotifications(List<UserSideQuest> sideQuests)
	{
		if (sideQuests == null)
		{
			return;
		}
		// A quest no longer among the player's (collected) takes its alert with it.
		foreach (Alert gone in Get().m_Alerts.FindAll(alert => alert.m_Category == AlertCategory.SideQuest && !sideQuests.Exists(quest => quest != null && quest.ID == alert.m_AssociatedID)))
		{
			Unnotify(gone.m_AssociatedID, gone.m_Type, AlertCategory.SideQuest);
		}
		long now = DBTimeHelper.GetCurrentDBTimestamp();
		foreach (UserSideQuest sideQuest in sideQuests)
		{
			if (sideQuest == null)
			{
				continue;
			}
			if (sideQuest.collected == 0 && (sideQuest.complete == 1 || sideQuest.endTS <= now))
			{
				if (Get().Find(sideQuest.ID, AlertType.ActionAvailable, AlertCategory.SideQuest) == null)
				{
					Notify(sideQuest.ID, AlertType.ActionAvailable, AlertCategory.SideQuest);
				}
			}
			else
			{
				Unnotify(sideQuest.ID, AlertType.ActionAvailable, AlertCategory.SideQuest);
			}
		}
	}
}
