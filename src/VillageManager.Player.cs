using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the village shows of the player: the PvE stamina (now/most, as the stamina refill shows
/// it), the coins and the gold (diamonds) on the top bar's readouts, and the guild button, which
/// leads to the player's guild or, without one, to the guild hub.
/// </summary>
public partial class VillageManager
{
	public void ButtonGuilds()
	{
		OpenGuildMenu();
	}

	/// <summary>
	/// The player's guild, or without one the guild hub (VillageManager.Guild.cs).
	/// </summary>
	partial void OpenGuildMenu();

	partial void RefreshReadouts()
	{
		m_ReadoutStamina.GetComponentInChildren<Text>(true).text = Mathf.Floor(Singleton<StaminaManager>.Instance.GetStamina()) + "/" + Mathf.Floor(Singleton<StaminaManager>.Instance.GetStaminaMax());
		m_ReadoutCoins.GetComponentInChildren<Text>(true).text = CurrencyManager.getCurrency(CurrencyManager.SOFT_CURRENCY_TYPE).ToString();
		m_ReadoutDiamonds.GetComponentInChildren<Text>(true).text = CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE).ToString();
	}
}
