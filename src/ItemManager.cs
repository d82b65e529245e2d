using System.Collections.Generic;
using UnityEngine;
using DB;

public class ItemManager {
	/// <summary>
	/// Invoked every time a change in items occurs.
	/// [Item][New Quantity]
	/// </summary>
	public static event ItemsUpdated OnItemsUpdate;
	public delegate void ItemsUpdated(Dictionary<int, int> newItems, string source);

	/// <summary>
	/// Cached items from the reward group chosen to be rewarded
	/// </summary>
	private static SummonItemsCache s_SummonItemCache = null;
	public static SummonItemsCache summonItemCache {
		get {
			if(s_SummonItemCache == null) {
				s_SummonItemCache = new SummonItemsCache();
			} 
			return s_SummonItemCache;
		}
	}

	/// <summary>
	/// Handles updating both the UI and the updates in the currentUser obj.
	/// </summary>
	/// <param name="itemUpdates">Item updates.</param>
	public static void UpdateItems(Dictionary<int, int> itemUpdates, string source) {
		
		if(BlitzHelper.currentUser.items == null)
			BlitzHelper.currentUser.items = new Dictionary<int, int>();
		
		if(s_SummonItemCache == null) {
			s_SummonItemCache = new SummonItemsCache();
		}
		
		List<int> itemsToRemove = new List<int>();
		bool upgradeItemsUpdated = false;

		//Update inventory.
		foreach(KeyValuePair<int, int> kvp in itemUpdates) {
			int itemID = kvp.Key;
			int newItemQuantity = kvp.Value;

			// The slot is set to 0 before the += below, because indexing a missing key would
			// throw.
			if(!BlitzHelper.currentUser.items.ContainsKey(itemID)) {
				//if it doesn't exist in the user's items, and it's going to be reduced anyway, skip it.
				if(newItemQuantity < 0) {
					continue;
				}
				//otherwise, add it, and set the quantity to 0.
				BlitzHelper.currentUser.items[itemID] = 0;
			}

			BlitzHelper.currentUser.items[itemID] += newItemQuantity;

			GSItem item = ItemDB.GetItem(kvp.Key);
			if(item != null) {
				upgradeItemsUpdated = true;
			}
		}
		
		foreach(int itemToRemove in itemsToRemove) {
			BlitzHelper.currentUser.items.Remove(itemToRemove);
		}
		
		//Item manager helper class update items from a given chard
		s_SummonItemCache.UpdateItems(itemUpdates);
		
		if(OnItemsUpdate != null) {
			OnItemsUpdate(itemUpdates, source);
		}
		
		// Upgrade alerts refresh if any updated id is found in ItemDB.
		if(upgradeItemsUpdated) {
			AlertManager.UpdateUpgradeNotifications();
		}
	}
}
