/*
 * Shows the out-of-chips message and lets the player buy the chips they are short of with gold.
 * Setup stores the shortfall, and Update turns it into a crown cost using an exchange-rate
 * property. The buy button recomputes that cost and checks that the player can afford it before
 * sending the purchase request. The request's callback plays a sound on success, then closes the
 * menu and hides the loading indicator.
 */
using UnityEngine;
using UnityEngine.UI;

public class menu_OutOfKitsuneChips : GameMenu, IGameMenu {
	public Text m_MessageText;

	private int m_RequiredKitsuneChips;
	private int m_MissingKitsuneChips;
	/// <summary>
	/// Gold price of the missing chips, recomputed by Update; it is zero until Update has run with
	/// a nonzero shortfall.
	/// </summary>
	private int m_CrownCost;

	private static readonly string EXCHANGE_RATE_PROPERTY_ID = "crowns per kitsune chip";

	// ------------------------------------------------- //

	public void Setup( int amount ) {
		// The amount is the chips the player is short of (LocalUser.UserHasResources); the cost is
		// derived from it.
		m_RequiredKitsuneChips = amount;
		m_MissingKitsuneChips = amount;

		Update();
	}
	public void Setup() {
		m_RequiredKitsuneChips = 0;

		Update();
	}

	// Button function for the "buy kitsune chips" button
	public void ButtonBuyKitsuneChips() {
		// Recomputes the cost first, so the affordability check and the request use the current
		// exchange rate.
		Update();
		if( m_MissingKitsuneChips > 0 && BlitzHelper.currentUser.UserHasResources( LocalUser.UserResoureType.gold, m_CrownCost, true ) ) {
			Singleton<AudioManager>.Instance.PlayButtonSound( AudioManager.ButtonType.GENERIC );
			Singleton<LoadingManager>.Instance.ShowSmallLoad();
			ServerManager.Instance.SendMSG_buyKitsuneChips( m_MissingKitsuneChips, OnKistuneChipsPurchased );
		}
	}

	// Close the menu when we tap the shop button
	public void ButtonShop() {
		Singleton<AudioManager>.Instance.PlayButtonSound( AudioManager.ButtonType.GENERIC );
		CloseMenu();
	}

	private void OnKistuneChipsPurchased( ServerObjects.ServerObj_Response response ) {
		if( response != null && response.success ) {
			Singleton<AudioManager>.Instance.PlaySoundAndForget( "ui_quest_rewards_scoop" );
		}

		CloseMenu();

		// Pairs with the ShowSmallLoad call in the buy button, and also runs when the purchase
		// fails, so the loader never stays up.
		Singleton<LoadingManager>.Instance.HideSmallLoad();
	}

	void Update() {
		m_MessageText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_OutOfCurrency_KitsuneMessage;
		// The cost is rounded up, so 7 missing chips at 1.5 crowns each cost 10.5, which becomes
		// 11 crowns.
		m_CrownCost = Mathf.CeilToInt( m_MissingKitsuneChips * GSProperties.ByIdAsFloat( EXCHANGE_RATE_PROPERTY_ID ) );
	}

	public void ChangeTopConfig() {
		if( VillageManager.Instance != null ) {
		}
	}
}
