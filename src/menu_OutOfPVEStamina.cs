/*
 * Lets the player refill PVE stamina by buying one fixed store item. Setup loads the item, shows
 * its quantity and cost, and sets the stamina bar without animation. Update then polls
 * StaminaManager through UpdateDisplay about once a second and grows the bar toward its target
 * fill. Button_BuyEnergy checks the item's cost and sends a non-IAP purchase. On success it plays
 * the buy animation and flying stamina sprites, then starts a coroutine that closes the menu after
 * 2.5 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using System.Collections;

public class menu_OutOfPVEStamina : GameMenu , IGameMenu {

	[SerializeField]private Text m_TxtStamAmount;
	[SerializeField]private Text m_TxtCost;
	[SerializeField]private Text m_TxtRefillTime;
	[SerializeField]private Text m_TxtCurrentStam;
	[SerializeField]private Transform m_StamFlySpawn;
	[SerializeField]private Image m_ProgressBar;
	[SerializeField]private Button m_RefillButton;
	[SerializeField]private UIDesaturater m_RefillButtonDesaturator;

	[SerializeField]private SkeletonGraphic m_BuyAnimation;

	[SerializeField]private RectTransform m_RtransFlyTarget;

	/// <summary>
	/// The store item id that Setup looks up; the purchase error log also reports it.
	/// </summary>
	private const int staminaStoreItemID = 90301;
	private GSStoreItems m_StoreObj;
	private const float closeTimeAfterBuy = 2.5f;

	private const float updateCheckMax = 1f;
	/// <summary>
	/// Starts at the maximum, so the first Update refreshes the display at once.
	/// </summary>
	private float updateCheck = updateCheckMax;
	private float barFillCurrent;
	private float barFillTarget;
	private const float barFillSpeed = 1.3f;
	private float currStam;
	private float maxStam;

	public void Setup(){

		m_StoreObj = DB.StoreDB.GetStoreItem( staminaStoreItemID );

		m_TxtStamAmount.text = "x" + m_StoreObj.descQuantity;

		DB.CraftingDB.CraftCosts cost = DB.StoreDB.CalculateCraftCosts( m_StoreObj );
		DB.StoreDB.DisplayCost( cost, null, m_TxtCost );

		UpdateDisplay( false );
		barFillTarget = Mathf.Clamp( (currStam / maxStam), 0f, 1f );
		// The bar opens at the current fill with no animation.
		m_ProgressBar.fillAmount = barFillTarget;

	}

	private void Update(){
		updateCheck += Time.deltaTime;
		// The timer is reset to zero rather than reduced by the maximum, so any time past one
		// second is dropped before the next refresh.
		if( updateCheck >= updateCheckMax ){
			UpdateDisplay( true );
			updateCheck = 0f;
		}

		// The fill only moves upward here, at 1.3 per second, so an empty bar fills in about 0.77
		// s. A lower target takes effect only when UpdateDisplay runs with animateFill false.
		if( barFillCurrent < barFillTarget) {
			barFillCurrent = Mathf.Clamp( barFillCurrent + Time.deltaTime * barFillSpeed, 0f, 1f );
		}

		m_ProgressBar.fillAmount = barFillCurrent;
	}

	private IEnumerator StartClose(){

		// The delay lets the buy animation and flying sprites play before the menu closes.
		yield return new WaitForSeconds( closeTimeAfterBuy );
		CloseMenu();
		yield return null;
	}

	//	>>>>>> BUTTON FUNCTION <<<<<<<
	public void Button_BuyEnergy(){

		// Setup must have run, because m_StoreObj is set only there.
		if( m_StoreObj == null){
			return;
		}

		Singleton<AudioManager>.Instance.PlayButtonSound( AudioManager.ButtonType.GENERIC );

		// A purchase is attempted only for items that have a crafting id or an mp name; otherwise
		// an error is logged and nothing is sent.
		if( m_StoreObj.craftingID > 0 || !string.IsNullOrEmpty( m_StoreObj.mpNameID ) ){

			DB.CraftingDB.CraftCosts cost = DB.StoreDB.CalculateCraftCosts( m_StoreObj );

			if (DB.StoreDB.CanAfford (cost, false)) {

				// The button is disabled before the request, so repeated taps cannot send a second
				// purchase while it is pending.
				m_RefillButton.interactable = false;
				m_RefillButtonDesaturator.SetGreyscaled( true );

				ServerManager.Instance.SendMSG_storeNonIAPPurchase (m_StoreObj.id, "OutOfStaminaMenu", (ServerObjects.ServerObj_Response resp) => {
					if( resp.success ){

						Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_character_rankup_shine");
						this.m_BuyAnimation.gameObject.SetActive( true );
						this.m_BuyAnimation.AnimationState.SetAnimation( 0, "In", false );
						// Refreshes with animation, so the bar grows from the old fill to the new
						// one.
						UpdateDisplay( true );

						SpriteFlyer.CreateStaminaFlyingSprite (SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, m_StamFlySpawn, m_RtransFlyTarget, 15 );

						StartCoroutine( StartClose() );
					}
				});
			}

		}else{
			Debug.LogError( "[out of PVE stamina menu] no crafting ID found for storeItem: "+staminaStoreItemID );
		}

	}

	/// <summary>
	/// Reads the current and maximum stamina and sets the target fill. For example, 12.7 of 30
	/// shows "12/30" with a fill of about 0.42. A full bar disables and greys the refill button;
	/// otherwise the text shows the time until full.
	/// </summary>
	private void UpdateDisplay( bool animateFill ){

		currStam = Singleton<StaminaManager>.Instance.GetStamina();
		maxStam = Singleton<StaminaManager>.Instance.GetStaminaMax();
		m_TxtCurrentStam.text = Mathf.Floor( currStam ) + "/" + Mathf.Floor( maxStam );
		float currFill = Mathf.Clamp( (currStam / maxStam), 0f, 1f );
		barFillTarget = currFill;
		if( !animateFill){
			barFillCurrent = currFill;
		}
		if( barFillTarget >= 1f ){
			m_TxtRefillTime.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_OutOfStamina_EnergyFull.ToUpper();
			m_RefillButton.interactable = false;
			m_RefillButtonDesaturator.SetGreyscaled( true );
		}else{
			// The seconds are cut to whole seconds before formatting, and the countdown is
			// coloured with a rich-text tag.
			m_TxtRefillTime.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_OutOfStamina_FillsIn.ToUpper()+" <color=#00CCFF>"+ TimeStringConverter.SecToString( (int)Singleton<StaminaManager>.Instance.GetSecondsUntilFullStam(), TimeStringConverter.timeFormat.dayHourMinSec_Letters ) + "</color>";
		}
	}

	public void ChangeTopConfig() {
		if( VillageManager.Instance != null ) {
		}
	}



}
