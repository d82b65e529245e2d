/// <summary>
/// What menu_DraftDungeon's prefab holds that the game's code does not make, made when the menu is
/// made: the village's menu canvas has the UI camera the leaderboard's member popup places itself
/// through (menu_Guild.GiveCanvasACamera); the heroes tooltip's title, description and stuck note and the
/// note of no weekly reward yet are localized labels.
/// </summary>
public partial class menu_DraftDungeon
{
	public override void Initialize()
	{
		base.Initialize();
		menu_Guild.GiveCanvasACamera(transform);
		m_HeroesAvailableToolTip.m_DescriptionText.gameObject.AddComponent<I2.Loc.Localize>().mTerm = "TXT_UI_DraftDungeon_HeroesAvailableInfo";
		m_HeroesAvailableToolTip.m_TitleText.gameObject.AddComponent<I2.Loc.Localize>().mTerm = "TXT_UI_DraftDungeon_HeroesAvailable";
		m_HeroesAvailableToolTip.m_StuckText.gameObject.AddComponent<I2.Loc.Localize>().mTerm = "TXT_UI_DraftDungeon_HeroesAvailableStuck";
		m_NoRewardsText.gameObject.AddComponent<I2.Loc.Localize>().mTerm = "TXT_UI_DraftDungeon_NoRewards";
	}
}
