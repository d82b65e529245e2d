/// <summary>
/// The goal's Go button: DailyGoalGoButtonHandler opens the menu where the goal is played.
/// </summary>
public partial class listItem_DailyGoal
{
	private readonly DailyGoalGoButtonHandler m_GoButtonHandler = new DailyGoalGoButtonHandler();

	partial void GoToGoal(DB.QuestDB.QuestDaily questData)
	{
		m_GoButtonHandler.OnGoButtonClicked(questData);
	}
}
