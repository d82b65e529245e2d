/*
 * Shows one raid-event rage potion with its icon, name, description and owned count, and handles
 * taps on it. Setup reads the item's data and the current user's stock for it. A tap with zero
 * stock opens the resupply menu. Otherwise the tap shows a tooltip if the event's boost is already
 * at its max level, or calls the supplied use callback and lowers the local count by one.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DB;
using Core.UI;

public class listItem_EventRaidRagePotion : MonoBehaviour {
	
	[SerializeField] private ButtonBehaviour m_Button;

	[SerializeField] private SpriteSwapper m_Icon;
	[SerializeField] private Text m_TxtQuantity;
	[SerializeField] private Text m_TxtName;
	[SerializeField] private Text m_TxtDesc;

	private const float POTIONS_PER_SECOND = 10;
	private Action<int> m_UsePotionAction;
	private string m_EventID;
	private int m_ItemID;
	/// <summary>
	/// Starts at -1 so the first SetQuantity call, even with 0, gets past the equality check and
	/// refreshes the label.
	/// </summary>
	private int m_Quantity = -1;
	private int m_BoostAmount;
	private bool m_Hold;
	private float m_Timer;

	public void Setup(string eventID, int itemID, Action<int> usePotionAction) {

		m_EventID = eventID;
		m_UsePotionAction = usePotionAction;

		GSItem itemInfo = ItemDB.GetItem(itemID);
		m_BoostAmount = itemInfo.val0;
		m_Icon.SetSprite(itemInfo.img, false);
		m_TxtName.text = itemInfo.localizedDisplayName;
		m_TxtDesc.text = itemInfo.localizedDisplayDescription;
		m_ItemID = itemID;

		int quantity = 0;
		// When the user owns none of the item, TryGetValue leaves quantity at 0.
		BlitzHelper.currentUser.items.TryGetValue(itemID, out quantity);
		SetQuantity(quantity);
	}

	public void ButtonPressed() {
		//attempt to use if quantity > 0, otherwise open resupply menu
		if (m_Quantity == 0) {
			//open resupply popup
			GSItem item = ItemDB.GetItem(m_ItemID);
			int dif = 1;
			// The parent menu and the enclosing boost submenu are found at click time and handed
			// to the resupply menu.
			GameMenu parentMenu = GetComponentInParent<GameMenu>();
			submenu_BoostItems boostMenu = GetComponentInParent<submenu_BoostItems>();
			VillageManager.Instance.OpenMenu<Menu_Resupply>(
					VillageManager.MenuType.Menu_Resupply, (Menu_Resupply menu) => {
					menu.Setup(item, menu_Shop.StoreCategory.currencies, dif, true, parentMenu, true, boostMenu.Refresh);
				}
				);
		}
		else {
			if (Singleton<RaidEventManager>.Instance.GetCachedBoost(m_EventID).GetCurrentLevel() >=
			    GSRaidEventBoostTier.GetMaxLevelForEvent(m_EventID)) {
				Tooltip.Get().OpenTooltip("RaidEvent_MaxRageReached");
				return;
			}
			else {
				m_UsePotionAction(m_ItemID);
				// The count is lowered locally after the callback, so the label changes without
				// rereading the user's items.
				SetQuantity(m_Quantity - 1);
			}
		}
	}

	private void SetQuantity(int quantity) {
		if (m_Quantity == quantity) {
			return;
		}
		
		// Negative input clamps to 0; the label reads "x3" in blue, or "x0" in grey.
		m_Quantity = Mathf.Max(quantity, 0);
		m_TxtQuantity.text = "x" + m_Quantity;
		if (m_Quantity == 0) {
			m_TxtQuantity.color = Color.grey;
		}
		else {
			m_TxtQuantity.color = ColorConstants.potionQtyBlue;
		}
	}

	private void Update()
	{
		
	}
}
