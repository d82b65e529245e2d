using ServerObjects;

/// <summary>
/// The side quests' part of an answer's state changes: the player's quests (the answer's sideQuests
/// to getSideQuests and to the moves of a quest) go to SideQuestManager, so a menu that reloads
/// after a move shows it. The quests offered to pick from, which the pick messages answer in the
/// same field, follow the server's: a refresh's answer is the new list, and an accepted quest
/// (now among the player's) leaves it.
/// </summary>
public partial class ServerManager
{
	private static void ApplyQuests(ServerObj_Response response, string source)
	{
		if (response.sideQuests == null)
		{
			return;
		}
		SideQuestManager manager = Singleton<SideQuestManager>.Instance;
		switch (source)
		{
			case "refreshQuestsToPickFrom":
				manager.userSideQuestsToPickFrom = response.sideQuests;
				break;
			case "acceptSideQuest":
				if (manager.userSideQuestsToPickFrom != null)
				{
					manager.userSideQuestsToPickFrom.RemoveAll(offered => response.sideQuests.Exists(taken => taken.ID == offered.ID));
				}
				manager.userSideQuests = response.sideQuests;
				break;
			case "getSideQuests":
			case "hurrySideQuest":
			case "completeSideQuest":
			case "collectSideQuest":
				manager.userSideQuests = response.sideQuests;
				break;
		}
	}
}
