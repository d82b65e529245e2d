/// <summary>
/// The daily rewards' hero window, which stands in the village beside the daily rewards calendar
/// (menu_DailyRewards, alone or as the goals menu's tab).
/// </summary>
public partial class VillageManager
{
	public DailyRewardsHeroWindow m_DailyRewardsHeroWindow;
}
