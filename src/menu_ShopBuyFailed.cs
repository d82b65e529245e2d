using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tells the player that a purchase did not go through (an unpaid app store purchase, or one the
/// server refused); its okay button closes it.
/// </summary>
public class menu_ShopBuyFailed : GameMenu, IGameMenu
{
	[SerializeField]
	private Text m_TxtMessage;
	[SerializeField]
	private Button m_ButtonOkay;

	private void Awake()
	{
		m_ButtonOkay.onClick.AddListener(CloseMenu);
	}

	public void Setup()
	{
		LocUtil.AssignText(m_TxtMessage, LocUtil.Localize("TXT_SCRIPTS_Shop_PurchaseFailed"));
	}

	public void ChangeTopConfig()
	{
	}
}
