using System;
using ServerObjects;

/// <summary>
/// The messages of the hero menus and the shop that the game's other files do not send themselves:
/// experience items used on a hero and a rank-up (menu_HeroCollections), a tier of a tiered gacha
/// (Menu_TieredGacha) and a paid purchase the app store took (ShopPurchaseManager). Their answers
/// change the player through the managers (unitExp, unitData, removedItems, cur...), as every
/// answer does.
/// </summary>
public partial class ServerManager
{
	public void SendMSG_villageUseExpItems(int unitID, int itemID, int quantity, Action<ServerObj_Response> callback)
	{
		Send("villageUseExpItems", new { unitID, itemID, quantity }, callback);
	}

	public void SendMSG_villageRankUpUnit(int unitID, Action<ServerObj_Response> callback)
	{
		Send("villageRankUpUnit", new { unitID }, callback);
	}

	public void SendMSG_BuyTieredGacha(string tierID, Action<ServerObj_Response> callback)
	{
		Send("BuyTieredGacha", new { tierID }, callback);
	}

	public void SendMSG_storeIAPPurchase(string storeItemID, string productID, string receipt, Action<ServerObj_Response> callback)
	{
		Send("storeIAPPurchase", new { storeItemID, productID, receipt }, callback);
	}
}
