/// <summary>
/// The kinds of side quest (DB.SideQuestDB.SideQuest.type). A GoChallenge quest is offered as a
/// challenge: while the list to pick from holds one, that list cannot be refreshed.
/// </summary>
public enum SideQuestType
{
	Standard = 1,
	GoChallenge = 2,
}
