using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shop: the store items (GSStoreItems) of one category (a tab of the store, StoreCategory =
/// GSStoreItems.tabID) that the player may see (DB.StoreDB.GetStoreItems). Tapping an item opens a
/// gacha box or tiered gacha menu (DB.StoreDB.OpenStoreMenu) or the buy confirmation, whose buy
/// button buys it through ShopPurchaseManager: in the app store for a paid item (IAPID), else for
/// currency or items. Each item's entry is named "StoreItem_&lt;store item ID&gt;".
/// </summary>
public class menu_Shop : GameMenu, IGameMenu
{
	/// <summary>
	/// The store's tabs, numbered as GSStoreItems.tabID numbers them.
	/// </summary>
	public enum StoreCategory
	{
		currencies = 1,
		keys = 2,
		deals = 3,
		packs = 4,
	}

	[SerializeField]
	private ScrollBox m_ItemList;
	[SerializeField]
	private GameObject m_ItemSample;
	[SerializeField]
	private Text m_TxtCategory;
	[SerializeField]
	private menu_ShopBuyConfirm m_ConfirmMenu;

	[System.NonSerialized]
	public bool isTutorial = false;

	private StoreCategory m_Category = StoreCategory.deals;
	private bool m_TutorialKeyBought = false;

	/// <summary>
	/// In the tutorial: a key was bought.
	/// </summary>
	public bool tutorialKeyBought
	{
		get { return m_TutorialKeyBought; }
	}

	private void Awake()
	{
		m_ConfirmMenu.gameObject.SetActive(false);
	}

	/// <summary>
	/// Opened without a Setup (the village's store button), the shop shows the category it last
	/// showed.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		SetMenuState(m_Category, false);
	}

	public StoreCategory GetCategory()
	{
		return m_Category;
	}

	public void Setup(StoreCategory category, bool fromTutorial)
	{
		isTutorial = isTutorial || fromTutorial;
		m_TutorialKeyBought = false;
		m_ConfirmMenu.gameObject.SetActive(false);
		SetMenuState(category, false);
	}

	public void SetMenuState(StoreCategory category)
	{
		SetMenuState(category, true);
	}

	/// <summary>
	/// Shows the category's items.
	/// </summary>
	public void SetMenuState(StoreCategory category, bool animate)
	{
		m_Category = category;
		LocUtil.LocalizeAndAssignText(m_TxtCategory, I2.Loc.Localize.TermModification.ToUpper, "TXT_UI_Shop_Category_" + category);
		m_ItemSample.SetActive(false);
		m_ItemList.Clear();
		foreach (GSStoreItems storeItem in DB.StoreDB.GetStoreItems((int)category))
		{
			GSStoreItems item = storeItem;
			GameObject entry = Instantiate(m_ItemSample);
			entry.name = "StoreItem_" + item.ID;
			entry.SetActive(true);
			entry.GetComponentInChildren<Text>().text = LocUtil.Localize(item.name);
			entry.GetComponent<Button>().onClick.AddListener(() => ItemSelected(item));
			m_ItemList.AddItem(entry.GetComponent<RectTransform>());
		}
		m_ItemList.Sort(animate);
	}

	/// <summary>
	/// Shop tab buttons.
	/// </summary>
	public void ButtonCategory(int category)
	{
		SetMenuState((StoreCategory)category);
	}

	public void ItemSelected(GSStoreItems item)
	{
		if (GSTieredGacha.IsTiered(item.ID) || GSGachaBox.IsGachaBox(item.ID))
		{
			DB.StoreDB.OpenStoreMenu(item);
			return;
		}
		m_ConfirmMenu.Setup(item, Buy);
	}

	/// <summary>
	/// The buy confirmation while it is open, else null.
	/// </summary>
	public menu_ShopBuyConfirm GetConfirmMenu()
	{
		return m_ConfirmMenu != null && m_ConfirmMenu.gameObject.activeInHierarchy ? m_ConfirmMenu : null;
	}

	/// <summary>
	/// Buys the confirmed item: in the app store when it is paid for there, else with what it costs
	/// (the server refuses it when the player is short).
	/// </summary>
	public void Buy(GSStoreItems item)
	{
		if (item.IAPID > 0)
		{
			ShopPurchaseManager.Instance.BuyIAP(item, paid => PurchaseDone(item, paid));
			return;
		}
		if (!DB.StoreDB.CanAfford(DB.StoreDB.CalculateCraftCosts(item), true))
		{
			return;
		}
		ShopPurchaseManager.Instance.BuyItem(item, m_Category, PurchaseSucceeded, PurchaseFailed, PurchaseCompleted);
	}

	private void PurchaseSucceeded(GSStoreItems item, ServerObjects.ServerObj_Response response)
	{
		PurchaseDone(item, true);
	}

	private void PurchaseFailed(GSStoreItems item, ServerObjects.ServerObj_Response response)
	{
		PurchaseDone(item, false);
	}

	private void PurchaseCompleted(GSStoreItems item, ServerObjects.ServerObj_Response response)
	{
	}

	private void PurchaseDone(GSStoreItems item, bool success)
	{
		if (!success)
		{
			VillageManager.Instance.OpenMenu<menu_ShopBuyFailed>(VillageManager.MenuType.Menu_ShopBuyFailed, menu => menu.Setup());
			return;
		}
		if (isTutorial && m_Category == StoreCategory.keys)
		{
			m_TutorialKeyBought = true;
		}
		VillageManager.Instance.UpdateReadout();
		SetMenuState(m_Category, false);
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(true, false, true, true);
		}
	}
}
