/*
 * Answers store queries over static game tables: it lists store items filtered by the current
 * user's keys and by other items' hide IDs, looks up single items by ID or by Android product ID,
 * finds platform IAP rows, works out craft costs, checks whether they are affordable and shows
 * them, and opens gacha menus. Every member is static. The item data is read from GSStaticData
 * tables and the user state from BlitzHelper.currentUser. The Reset and Init methods have empty
 * bodies, so no call order is needed before a query.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DB
{
	public class StoreDB
	{
		[Serializable]
		public class StoreItemIAP
		{
			public int IAPID = 0;
			public int tabID = 0;
			public string image;
			public int expireTS = 0;
				
		}

		public StoreDB()
		{}

		public static void Reset()
		{
		}

		public static void InitFromEditor()
		{
		}

		public static void Init()
		{
		}

		static void InitFromJSON()
		{
		}

        /// <summary>
        /// Returns the visible items of one tab; a tab with no rows gives a new empty list instead
        /// of null.
        /// </summary>
        public static List<GSStoreItems> GetStoreItems(int tabID)
        {
            List<GSStoreItems> storeItems = GSStoreItems.ByTabId(tabID);
            if (storeItems == null)
            {
                return new List<GSStoreItems>();
            }

            storeItems = FilterStoreItems(storeItems);

            return storeItems;
        }

        /// <summary>
        /// Filters every store item in the static table, across all tabs.
        /// </summary>
        public static List<GSStoreItems> GetStoreItems()
        {
            List<GSStoreItems> storeItems = FilterStoreItems(GSStaticData<GSStoreItems>.data.Values);
            return storeItems;
        }

        /// <summary>
        /// Runs in two passes. The first keeps only items that IsItemVisible accepts. The second
        /// collects the nonzero hideStoreItemID of each kept item and drops any kept item whose ID
        /// is in that set. Example: A (ID 5, hide 7) and B (ID 7) are both visible, so B is
        /// removed. Hidden items add no hide IDs, and the set is built before anything is removed,
        /// so an item that gets removed still hides others.
        /// </summary>
        private static List<GSStoreItems> FilterStoreItems(ICollection <GSStoreItems> items)
        {
            // Sized to the input count, which is the most the list can hold.
            List<GSStoreItems> storeItems = new List<GSStoreItems>(items.Count);

            foreach (GSStoreItems item in items)
            {
                if (IsItemVisible(item))
                {
                    storeItems.Add(item);
                }
            }

            HashSet<int> hideIDs = new HashSet<int>();
            foreach (GSStoreItems storeItem in storeItems)
            {
                // if store item has any hideStoreItemIDs, add them to the new hideList
                if (storeItem.hideStoreItemID != 0 && !(hideIDs.Contains(storeItem.hideStoreItemID))) 
                {
                    hideIDs.Add(storeItem.hideStoreItemID);                    
                }
            }

            // remove any items from the returned list if they are flagged to be hidden by other items
            if (hideIDs.Count > 0)
            {
                for (int i = 0; i < storeItems.Count; i++)
                {
                    GSStoreItems storeItem = storeItems[i];
                    if (hideIDs.Contains(storeItem.ID))
                    {
                        storeItems.RemoveAt(i);
                        // Steps the index back so that the element shifted into slot i is checked
                        // too.
                        --i;
                    }
                }
            }

            return storeItems;
        }
		
		public static GSStoreItems GetStoreItem(int storeItemID)
        {
            GSStoreItems storeItem = GSStaticData<GSStoreItems>.ByID(storeItemID.ToString());

            if (storeItem != null)
                return storeItem;

            return null;
		}

        public static GSStoreItems GetStoreItemFaster(int storeItemID)
        {
            return GSStaticData<GSStoreItems>.ByID(storeItemID.ToString());
        }

        /// <summary>
        /// An unknown product ID, or an IAP with no store item, gives null.
        /// </summary>
        public static GSStoreItems GetStoreItem(string productId)
        {
            // Do an inverse-lookup on the IAP data to find a compatible IAP ID,
            // then use that ID to find the store item.
            GSIAPDataAndroid iapDataAndroid = GSIAPDataAndroid.ByProductId(productId);

            if (iapDataAndroid != null)
            {
                GSStoreItems storeItem = GSStoreItems.ByIAPId(iapDataAndroid.IAPID);

                if (storeItem != null)
                    return storeItem;
            }

            return null;
        }

		/// <summary>
		/// A positive reqKey must be among the user's keys, and a positive hideKey must not be. A
		/// zero or negative key skips its check. Only when both pass does the item's own isVisible
		/// flag decide.
		/// </summary>
		public static bool IsItemVisible(GSStoreItems storeItem)
		{
			// Sanity check.
			if(storeItem == null)
			{
				return false;
			}

			if((storeItem.reqKey > 0 && !BlitzHelper.currentUser.keys.ContainsKey(storeItem.reqKey)) || (storeItem.hideKey > 0 && BlitzHelper.currentUser.keys.ContainsKey(storeItem.hideKey)))
			{
				return false;
			}

			// We've passed all the tests.. return the item's visibility setting.
			return storeItem.isVisible;
		}

		public static GSIAPDataAndroid GetAndroidIAP(int IAPID)
		{
            GSIAPDataAndroid IAPAndroid = GSIAPDataAndroid.ByIAPId(IAPID);

            if (IAPAndroid != null)
                return IAPAndroid;

			return null;
		}

		public static GSIAPDataIOS GetIOSIAP(int IAPID)
		{
            GSIAPDataIOS IAPIos = GSIAPDataIOS.ByIAPId(IAPID);

            if (IAPIos != null)
                return IAPIos;

			return null;		
		}				

		/// <summary>
		/// Currency costs go through UserHasResources, which gets canOpenOORPopup as passed. Item
		/// costs need an entry in the user's items with a count of at least the amount. A missing
		/// key fails at once. Null cost lists count as empty, so a cost with no entries is
		/// affordable.
		/// </summary>
		public static bool CanAfford( CraftingDB.CraftCosts costs, bool canOpenOORPopup=false )
		{
            int count = (costs.m_CurrencyCosts != null) ? costs.m_CurrencyCosts.Count : 0;
			for( int i=0; i<count; ++i )
			{
				if( !BlitzHelper.currentUser.UserHasResources( (LocalUser.UserResoureType)costs.m_CurrencyCosts[i].type, costs.m_CurrencyCosts[i].amount, canOpenOORPopup ) )
				{
					return false;
				}
			}

            count = (costs.m_ItemCosts != null) ? costs.m_ItemCosts.Count : 0;
			for( int i=0; i<count; ++i )
			{
				if( BlitzHelper.currentUser.items.ContainsKey( costs.m_ItemCosts[i].type ) )
				{
					if( BlitzHelper.currentUser.items[costs.m_ItemCosts[i].type] >= costs.m_ItemCosts[i].amount )
						continue;
				}
				return false;
			}
			return true;
		}

        /// <summary>
        /// Shows only the first currency cost, or the first item cost when there is no currency
        /// cost. The icon is hidden when no path is found. A zero cost shows the localized FREE
        /// text. The text is tinted white or outOfResources by CanAfford, which is called without
        /// the popup flag.
        /// </summary>
        public static void DisplayCost( CraftingDB.CraftCosts costs, SpriteSwapper costIcon, UnityEngine.UI.Text costText )
        {
            string iconPath = null;
            int cost = 0;
            if( costs.m_CurrencyCosts != null && costs.m_CurrencyCosts.Count > 0 )
            {
                iconPath = UI.Util.GetCurrencyIconPath( costs.firstCurrencyCost.type );
                cost = costs.firstCurrencyCost.amount;
            }
            else if( costs.m_ItemCosts != null && costs.m_ItemCosts.Count > 0 )
            {
                GSItem item = ItemDB.GetItem( costs.firstItemCost.type );
                iconPath = item != null ? item.img : null;
                cost = costs.firstItemCost.amount;
            }
            if( costIcon != null )
            {
                costIcon.SetSprite( iconPath );
                costIcon.gameObject.SetActive( iconPath != null );
            }
            if( costText != null )
            {			
                LocUtil.AssignText( costText, cost != 0 ? GameUtil.FormatNumber( cost ) : I2.Loc.ScriptLocalization.TXT_UI_Village_FREE);
                UITintable.SetBaseColor( costText, CanAfford( costs ) ? Color.white : ColorConstants.outOfResources );
            }
        }
		
		/// <summary>
		/// Returns null when the crafting ID has no rows. Only the first row's item is looked at.
		/// If that item is of the inventoryItemType.id category and has a multipurpose entry, that
		/// entry's cost is used; otherwise the costs are built from the crafting ID.
		/// </summary>
		public static CraftingDB.CraftCosts CalculateCraftCosts(int craftID)
		{
            List<GSCraftingItem> craftingItems = GSCraftingItem.ByCraftingId(craftID);
            if (craftingItems == null || 1 > craftingItems.Count)
				return null;

            GSCraftingItem craftingItem = craftingItems.First();
            GSItem craftItemData = GSStaticData<GSItem>.ByID(craftingItem.itemID.ToString());

            if (craftItemData != null && craftItemData.category == (int)inventoryItemType.id && GSItemMultipurpose.ByNameID(craftItemData.name_id) != null) {
                return GSItemMultipurpose.Cost(craftItemData.name_id);
			}

			return new CraftingDB.CraftCosts(craftID);
		}

		/// <summary>
		/// A positive craftingID takes the crafting path; otherwise mpNameID is priced through the
		/// string overload.
		/// </summary>
		public static CraftingDB.CraftCosts CalculateCraftCosts( GSStoreItems item )
		{
			if (item.craftingID > 0)
			{
				return CalculateCraftCosts(item.craftingID);
			}
			else
			{
				return CalculateCraftCosts(item.mpNameID);
			}
		}

		public static CraftingDB.CraftCosts CalculateCraftCosts(string mpItemID)
		{
			return GSItemMultipurpose.Cost(mpItemID);
		}

		/// <summary>
		/// Returns 0 when the IAP ID is not in the table.
		/// </summary>
		public static float getDevReferencePrice(int iapID)
		{
			GSIAP iap = GSStaticData<GSIAP>.ByID(iapID.ToString());
			if ( iap != null ) {
				return iap.priceDevReference;
			} else {
				return 0;
			}
		}

		/// <summary>
		/// The tiered-gacha check runs first, so an ID that counts as both opens only the tiered
		/// menu. An ID that is neither opens nothing.
		/// </summary>
		public static void OpenStoreMenu( GSStoreItems storeObject )
		{
			if ( GSTieredGacha.IsTiered( storeObject.ID ) ) {
				VillageManager.Instance.OpenMenu<Menu_TieredGacha>( VillageManager.MenuType.Menu_EventTieredGacha, (Menu_TieredGacha menu) => {
					menu.Init(storeObject.name);
				});
			}
			else if ( GSGachaBox.IsGachaBox( storeObject.ID ) ) {
				VillageManager.Instance.OpenMenu<menu_GachaBox>( VillageManager.MenuType.Menu_EventGachaBox, (menu_GachaBox menu) => {
					menu.Setup(storeObject);
				});
			}
		}
	}
}
