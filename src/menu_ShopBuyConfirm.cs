using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shop's confirmation of one store item: its name, what it gives and its price; the buy
/// button ("m_ButtonBuy") hands the item back to the shop to buy, the cancel button closes it.
/// </summary>
public class menu_ShopBuyConfirm : SubMenu
{
	[SerializeField]
	private Text m_TxtName;
	[SerializeField]
	private Text m_TxtQuantity;
	[SerializeField]
	private Text m_TxtCost;
	[SerializeField]
	private SpriteSwapper m_CostIcon;
	[SerializeField]
	private Button m_ButtonBuy;
	[SerializeField]
	private Button m_ButtonCancel;

	private GSStoreItems m_Item;
	private Action<GSStoreItems> m_OnBuy;
	private bool m_TutorialState = false;
	private bool m_TutorialButtonPressed = false;

	/// <summary>
	/// In the tutorial: the buy button was pressed.
	/// </summary>
	public bool tutorialButtonPressed
	{
		get { return m_TutorialButtonPressed; }
	}

	private void Awake()
	{
		m_ButtonBuy.onClick.AddListener(ButtonBuy);
		m_ButtonCancel.onClick.AddListener(ButtonCancel);
	}

	public void Setup(GSStoreItems item, Action<GSStoreItems> onBuy)
	{
		m_Item = item;
		m_OnBuy = onBuy;
		m_TutorialButtonPressed = false;
		gameObject.SetActive(true);
		m_TxtName.text = LocUtil.Localize(item.name);
		m_TxtQuantity.text = "x" + item.descQuantity;
		if (item.IAPID > 0)
		{
			m_CostIcon.gameObject.SetActive(false);
			m_TxtCost.text = DB.StoreDB.getDevReferencePrice(item.IAPID).ToString("0.00");
		}
		else
		{
			DB.StoreDB.DisplayCost(DB.StoreDB.CalculateCraftCosts(item), m_CostIcon, m_TxtCost);
		}
	}

	public Button GetBuyButton()
	{
		return m_ButtonBuy;
	}

	public void SetupTutorialState()
	{
		m_TutorialState = true;
		m_ButtonCancel.gameObject.SetActive(false);
	}

	public void ButtonBuy()
	{
		if (m_TutorialState)
		{
			m_TutorialButtonPressed = true;
		}
		gameObject.SetActive(false);
		if (m_OnBuy != null && m_Item != null)
		{
			m_OnBuy(m_Item);
		}
	}

	public void ButtonCancel()
	{
		gameObject.SetActive(false);
	}
}
