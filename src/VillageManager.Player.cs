using UnityEngine.UI;

/// <summary>
/// What the village shows of the player: the coins and diamonds on the top bar's readouts, and the
/// guild button, which leads to the player's guild or, without one, to the guild hub.
/// </summary>
public partial class VillageManager
{
	/// <summary>
	/// The category names whose readouts the bar is for (an event's, or the default); both that
	/// the menus use show the same readouts, so the bar is set as without it.
	/// </summary>
	public void SetTopVisible(bool stamina, bool accessories, bool coins, bool diamonds, bool gear, bool quests, bool relicHunt, bool re, bool speedUp, bool timer, ReadoutEvent.ReadoutCategory readoutCategory)
	{
		SetTopVisible(stamina, accessories, coins, diamonds, gear, quests, relicHunt, re, speedUp, timer);
	}

	public void ButtonGuilds()
	{
		OpenMenu(BlitzHelper.currentUser.guild != null ? MenuType.Menu_Guild : MenuType.Menu_GuildHub);
	}

	partial void RefreshReadouts()
	{
		m_ReadoutCoins.GetComponentInChildren<Text>(true).text = CurrencyManager.getCurrency(CurrencyManager.SOFT_CURRENCY_TYPE).ToString();
		m_ReadoutDiamonds.GetComponentInChildren<Text>(true).text = CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE).ToString();
	}
}
