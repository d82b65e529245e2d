/// <summary>
/// The village's goals button, which fetches the day's goals and opens the goals, achievements and
/// daily rewards menu. The goals menu holds the daily rewards calendar as its third tab, so it
/// stands under the daily rewards' menu type, from its own prefab.
/// </summary>
public partial class VillageManager
{
	private static readonly string GOALS_MENU_PREFAB = "menu_DailyGoalsAndAchievements";

	public void ButtonGoals()
	{
		QuestManager.Instance.RefreshQuestList(newQuests =>
		{
			OpenMenu<menu_DailyGoalsAndAchievements>(MenuType.Menu_DailyRewards, menu => menu.Setup(), prefabName: GOALS_MENU_PREFAB);
		});
	}
}
