using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The store of in-app purchases: it starts Unity IAP with the game's products (the product ids of
/// GSIAPDataAndroid, which every platform uses) and keeps the store controller once the store is
/// ready. It lives across scene loads and a restart (StartSceneManager keeps its object); a second
/// one, from a reloaded scene, removes itself. BuyProduct buys a product for the shop
/// (ShopPurchaseManager.BuyIAP): the store's answer, paid or declined, goes to the callbacks given.
/// </summary>
public class IAPPurchaser : MonoBehaviour, IStoreListener
{
	private IStoreController m_Controller;
	private readonly Dictionary<string, Action<Product>> m_OnPaid = new Dictionary<string, Action<Product>>();
	private readonly Dictionary<string, Action<Product, string>> m_OnFailed = new Dictionary<string, Action<Product, string>>();

	public static IAPPurchaser Instance { get; private set; }

	public bool IsInitialized()
	{
		return m_Controller != null;
	}

	/// <summary>
	/// Starts the purchase of the product: onPaid gets it once the store has taken the payment,
	/// onFailed gets it and the reason when the store declines or does not sell it.
	/// </summary>
	public void BuyProduct(string productID, Action<Product> onPaid, Action<Product, string> onFailed)
	{
		Product product = m_Controller == null ? null : m_Controller.products.WithID(productID);
		if (product == null)
		{
			onFailed(null, PurchaseFailureReason.ProductUnavailable.ToString());
			return;
		}
		m_OnPaid[productID] = onPaid;
		m_OnFailed[productID] = onFailed;
		m_Controller.InitiatePurchase(product);
	}

	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	private void Start()
	{
		if (Instance != this || m_Controller != null)
		{
			return;
		}
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (GSIAPDataAndroid product in GSIAPDataAndroid.data.Values)
		{
			builder.AddProduct(product.productID, ProductType.Consumable);
		}
		UnityPurchasing.Initialize(this, builder);
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		m_Controller = controller;
		Debug.Log("IAPPurchaser: store ready with " + controller.products.all.Length + " products");
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.LogWarning("IAPPurchaser: the store could not start: " + error);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		Debug.Log("IAPPurchaser: purchased " + e.purchasedProduct.definition.id);
		Action<Product> onPaid;
		if (m_OnPaid.TryGetValue(e.purchasedProduct.definition.id, out onPaid))
		{
			Forget(e.purchasedProduct.definition.id);
			onPaid(e.purchasedProduct);
		}
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		Debug.LogWarning("IAPPurchaser: the purchase of " + product.definition.id + " failed: " + reason);
		Action<Product, string> onFailed;
		if (m_OnFailed.TryGetValue(product.definition.id, out onFailed))
		{
			Forget(product.definition.id);
			onFailed(product, reason.ToString());
		}
	}

	private void Forget(string productID)
	{
		m_OnPaid.Remove(productID);
		m_OnFailed.Remove(productID);
	}
}
