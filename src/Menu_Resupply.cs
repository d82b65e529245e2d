using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;
using ServerObjects;

/*
 * Part of resupply hub
 * Shows single item and information about insuffisiant amount
 */
public class Menu_Resupply : GameMenu
{
	[SerializeField] SpriteSwapper			img;				//sprite of target item
	[SerializeField] SpriteSwapper			costImg;			//sprite of currency for craft
	[SerializeField] Text					txtName;			//name of missed item
	[SerializeField] Text					txtDesc;			//description of missed item
	[SerializeField] Text					txtQ;				//quantity of currently posseses item
	[SerializeField] Button					buttBuy;			//button to buy missing items
	[SerializeField] Button					buttGoShop;			//button to go to shop menu with correct filter
	[SerializeField] Button					buttBuyItem;	    //button to craft item
	[SerializeField]public Text				m_TxtCost;			//number of currency need to craft item
	[SerializeField] Text					m_TxtButtonHeader;	//message for cost button
	public SpriteSwapper		m_ImgCurrency;			// Sprite for the currency type to reflect that.
	KeyValuePair<int, int>		m_CurrentCost;			//key - type of currency, value - number of currency
	int							m_PurchaseQty = 1;
	int							m_PurchaseKey = -1;		// Key associated with crafting.

	int							m_SelectedItemCraftingID; //local crafting ID of crafted item
	GSItem						m_SelectedItem;			//reference to selected item to craft
	public GameMenu				m_Menu;					//reference to menu that opened resupply hub

	menu_Shop.StoreCategory		m_Category;				//store category
	int m_TotalCost = 0;								//total cost of resupply
	System.Action				m_CompleteCallback;		//called after a successful resupply

	/*
	 * sets ups resupply hub menu with corrent data
	 */
	public void Setup(GSItem targetItem, menu_Shop.StoreCategory category, int missingQty, bool isBuyabble = true, GameMenu menu = null, bool shop = true, System.Action completeCallback = null)
	{
		//check if user actually missing item
		if(missingQty <= 0)
		{
			Debug.Log("missing quantaty is 0!!");
			CloseMenu();
		}
		m_Menu = menu;
		//fill variables with input data
		m_Category = category;
		m_SelectedItem = targetItem;
		img.SetSprite(targetItem.img);

		//fill info about item
		txtDesc.text = LocUtil.Localize("TXT_OutOfItem_Desc", targetItem.localizedDisplayName, missingQty.ToString());
		m_CompleteCallback = completeCallback;
		
		if(!BlitzHelper.currentUser.items.ContainsKey(targetItem.ID))
		{
			txtQ.text = "x0";
		}
		else
		{
			// Shows the owned count; items absent from the user's inventory read x0.
			txtQ.text = "x" + BlitzHelper.currentUser.items[targetItem.ID];
		}
		
		buttBuy.transform.parent.gameObject.SetActive(isBuyabble);
		// The shop button needs both isBuyabble and shop; the craft button needs only isBuyabble
		// and is hidden again if nothing can be crafted.
		buttGoShop.transform.parent.gameObject.SetActive(isBuyabble && shop);

		//if player can buy that item
		if(isBuyabble)
		{
			//itemsDB.GetCraftingRequirements gives number of crowns/coins need to make item
			List<GSCraftingItem> listOfCrafts = DB.CraftingDB.GetCraftingItems(targetItem.ID);
			List<GSCraftingRequirement> listOfReqs = DB.CraftingDB.GetCraftingRequirement(targetItem.ID);
			if(listOfCrafts != null && listOfCrafts.Count > 0)
			{
				//fill data for craft
				m_SelectedItemCraftingID = targetItem.ID;
				// Integer division rounds down; e.g. missing 7 with min 3 gives 2 crafts, so cost
				// is reqVal times 2, and missing below min gives 0.
				m_PurchaseQty = missingQty / Mathf.Max(1, listOfCrafts[0].min);
				// Uses only the first requirement and assumes listOfReqs has one whenever a craft
				// exists.
				m_TotalCost = listOfReqs[0].reqVal * m_PurchaseQty;
				m_PurchaseKey = listOfReqs[0].reqKey;

				// Update the UI for this
				m_TxtCost.text = m_TotalCost.ToString();

				m_TxtCost.color = (BlitzHelper.currentUser.UserHasResources(m_PurchaseKey, m_TotalCost)) ? Color.white : ColorConstants.outOfResources;

				// Key 1 shows crowns, key 2 coins; any other key keeps the current sprite.
				if (m_PurchaseKey == 1)
				{
					m_ImgCurrency.SetSprite("UI_Eco_Crowns");
				}
				else if (m_PurchaseKey == 2)
				{
					m_ImgCurrency.SetSprite("UI_Eco_Coin");
				}

			}
			else
			{
				//remove craft button if there are no crafting available
				buttBuy.transform.parent.gameObject.SetActive(false);

				Debug.Log("craft containing item id " + targetItem.ID + " was not found");
			}
		}
	}
	public void ButtonInfo()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
	}

	//opens shop menu with correct filter options
	public void Button_OpenShop()
	{
		//close initial reward menu
		VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroSummoner);
		VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, menu =>
			{
				menu.Setup(menu_Shop.StoreCategory.deals, false);
				menu.SetMenuState(m_Category, false);

				// The opener is closed only once the shop callback runs.
				if (m_Menu)
				{
					// Workaround for bugs on summon result menu which are fixed by restart battles in item lab, do not change
					m_Menu.CloseMenu();
				}
			});

		//after choosing filter menu will be automatically closed
		CloseMenu();
	}



	/*
	 * push craft button
	 * item amount wil increase by craft costs time minimal amount from crafting
	 */
	public void Button_BuyItem()
	{
		// The third argument differs from the display-only checks elsewhere.
		if (BlitzHelper.currentUser.UserHasResources(m_PurchaseKey, m_TotalCost, true))
		{
			Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, null, -1f);
			// Disabled until the server reply so repeated taps cannot send more crafts.
			buttBuyItem.interactable = false;
			
			// m_PurchaseQty is the craft count worked out in Setup.
			ServerManager.Instance.SendMSG_villageCraft(m_SelectedItemCraftingID, "Out Of Resources", -10, (ServerObjects.ServerObj_Response resp)=>{
				Singleton<LoadingManager>.Instance.HideSmallLoad();
				UpdateQuantity();
				if (m_Menu)
				{
					// Workaround for bugs on summon result menu which are fixed by restart battles in item lab, do not change
					m_Menu.UpdateAfterRessuply();
				}

				// Re-enable the buy button 
				buttBuyItem.interactable = true;
				CloseMenu();

				// Alert the user to the credit removal
				CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "Resupply");
				if (m_CompleteCallback != null)
				{
					m_CompleteCallback();
				}
			}, m_PurchaseQty);
		}
	}

	//opens shop menu on the deals page
	public void Button_BuyMissing()
	{
		VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, menu =>
			{
				menu.Setup(menu_Shop.StoreCategory.deals, false);
			});

		CloseMenu();
	}

	/*
	 * recounting cost and quantity in UI 
	 */
	public void UpdateQuantity()
	{
		bool userHasResources = BlitzHelper.currentUser.UserHasResources(m_PurchaseKey, m_TotalCost);
		m_TxtCost.color = (userHasResources) ? Color.white : ColorConstants.outOfResources;
		if(!BlitzHelper.currentUser.items.ContainsKey(m_SelectedItem.ID))
		{
			txtQ.text = "x0";
		}
		else
		{
			txtQ.text = "x" + BlitzHelper.currentUser.items[m_SelectedItem.ID];
		}
	}
	public void CurrencyChanged(long crownChange, long coinChange, string source)
	{
		UpdateQuantity();
	}

	protected override void OnEnable()
	{
		// Subscribed only while enabled so currency changes refresh cost color and count; the
		// matching removal is in OnDisable.
		CurrencyManager.OnCurrencyUpdate+= new CurrencyManager.currencyUpdated(this.CurrencyChanged);
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		CurrencyManager.OnCurrencyUpdate-= new CurrencyManager.currencyUpdated(this.CurrencyChanged);
		base.OnDisable();
	}

	/*
	 * show resupply hub
	 */
	public void Open()
	{
		gameObject.SetActive(true);
	}

	//implement IGameMenu
	public void ChangeTopConfig()
	{
		if(VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(true, false, true, false, false,  false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);		
		}
	}
}
