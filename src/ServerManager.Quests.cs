using ServerObjects;

/// <summary>
/// The side quests' part of an answer's state changes: the player's quests (the answer's sideQuests
/// to getSideQuests and to the moves of a quest) go to SideQuestManager, so a menu that reloads
/// after a move shows it. The quests offered to pick from, which the pick messages answer in the
/// same field, are the manager's to keep (SideQuestManager.GetSideQuestsToPickFrom).
/// </summary>
public partial class ServerManager
{
	private static void ApplyQuests(ServerObj_Response response, string source)
	{
		if (response.sideQuests == null)
		{
			return;
		}
		switch (source)
		{
			case "getSideQuests":
			case "acceptSideQuest":
			case "hurrySideQuest":
			case "completeSideQuest":
			case "collectSideQuest":
				Singleton<SideQuestManager>.Instance.userSideQuests = response.sideQuests;
				break;
		}
	}
}
