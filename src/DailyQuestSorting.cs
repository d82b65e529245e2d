using DB;

/// <summary>
/// The order in which daily goals are offered: by the goal's displayPriority (lower first), then
/// by the quest's ID so the order is the same every time.
/// </summary>
public static class DailyQuestSorting
{
	public static int CompareByPriority(ActiveQuest x, ActiveQuest y)
	{
		QuestDB.QuestDaily xData = x.GetQuestData();
		QuestDB.QuestDaily yData = y.GetQuestData();
		int xPriority = xData != null ? xData.displayPriority : int.MaxValue;
		int yPriority = yData != null ? yData.displayPriority : int.MaxValue;
		int compare = xPriority.CompareTo(yPriority);
		return compare != 0 ? compare : x.ID.CompareTo(y.ID);
	}
}
