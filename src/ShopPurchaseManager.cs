using System;
using ServerObjects;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The shop's purchases. A paid item (IAPID) is bought in the app store through IAPPurchaser; a
/// purchase the store takes is then handed to the server with its receipt (storeIAPPurchase),
/// one it declines changes nothing. Any other item is bought from the server with what it costs
/// (storeNonIAPPurchase); a gacha box's draw arrives as the answer of its own message (BoxBought).
/// OnPurchase tells of each purchase that went through. Its object lives across a restart
/// (StartSceneManager keeps it).
/// </summary>
public class ShopPurchaseManager : Singleton<ShopPurchaseManager>
{
	public delegate void Purchase(GSStoreItems item);

	public static event Purchase OnPurchase;

	/// <summary>
	/// Buys a paid item in the app store; onComplete gets whether it was paid and given.
	/// </summary>
	public void BuyIAP(GSStoreItems item, Action<bool> onComplete)
	{
		GSIAPDataAndroid product = GSIAPDataAndroid.ByIAPId(item.IAPID);
		if (product == null || IAPPurchaser.Instance == null || !IAPPurchaser.Instance.IsInitialized())
		{
			Debug.LogWarning("ShopPurchaseManager.BuyIAP: the store cannot sell store item " + item.ID + " now.");
			Done(onComplete, false);
			return;
		}
		VALBEVIK.PurchaseOperation operation = new VALBEVIK.PurchaseOperation();
		operation.storeItem = item;
		operation.onComplete = (Product bought, ServerObj_Response response) =>
		{
			bool given = response != null && response.success;
			if (given)
			{
				Purchased(item);
			}
			Done(onComplete, given);
		};
		operation.onFailure = (Product declined, string reason, string message) =>
		{
			Debug.Log("ShopPurchaseManager.BuyIAP: store item " + item.ID + " not bought: " + reason + " " + message);
			Done(onComplete, false);
		};
		IAPPurchaser.Instance.BuyProduct(product.productID, paid =>
		{
			// Paid: the server gives what the item gives, on the store's receipt.
			operation.product = paid;
			ServerManager.Instance.SendMSG_storeIAPPurchase(item.id, paid.definition.id, paid.receipt, response => operation.onComplete(paid, response));
		},
		(declined, reason) => operation.onFailure(declined, reason, product.productID));
	}

	/// <summary>
	/// Buys an item with what it costs; the server refuses it when the player is short.
	/// </summary>
	public void BuyItem(GSStoreItems item, menu_Shop.StoreCategory category, Action<GSStoreItems, ServerObj_Response> onSuccess, Action<GSStoreItems, ServerObj_Response> onFailure, Action<GSStoreItems, ServerObj_Response> onComplete)
	{
		ServerManager.Instance.SendMSG_storeNonIAPPurchase(item.id, category.ToString(), response =>
		{
			if (response.success)
			{
				Purchased(item);
				if (onSuccess != null)
				{
					onSuccess(item, response);
				}
			}
			else if (onFailure != null)
			{
				onFailure(item, response);
			}
			if (onComplete != null)
			{
				onComplete(item, response);
			}
		});
	}

	/// <summary>
	/// The answer of a gacha box's purchase (BuyGacha).
	/// </summary>
	public void BoxBought(GSGachaBox box, ServerObj_Response response, menu_Shop.StoreCategory category, Action<ServerObj_Response> onSuccess, Action<ServerObj_Response> onFailure, Action<ServerObj_Response> onComplete)
	{
		if (response != null && response.success)
		{
			Purchased(DB.StoreDB.GetStoreItemFaster(box.StoreItem));
			if (onSuccess != null)
			{
				onSuccess(response);
			}
		}
		else if (onFailure != null)
		{
			onFailure(response);
		}
		if (onComplete != null)
		{
			onComplete(response);
		}
	}

	private static void Purchased(GSStoreItems item)
	{
		VillageManager village = VillageManager.Instance;
		if (village != null)
		{
			village.UpdateReadout();
		}
		if (OnPurchase != null)
		{
			OnPurchase(item);
		}
	}

	private static void Done(Action<bool> onComplete, bool success)
	{
		if (onComplete != null)
		{
			onComplete(success);
		}
	}
}
