using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The store of in-app purchases: it starts Unity IAP with the game's products (the product ids of
/// GSIAPDataAndroid, which every platform uses) and keeps the store controller once the store is
/// ready. It lives across scene loads and a restart (StartSceneManager keeps its object); a second
/// one, from a reloaded scene, removes itself.
/// </summary>
public class IAPPurchaser : MonoBehaviour, IStoreListener
{
	private IStoreController m_Controller;

	public static IAPPurchaser Instance { get; private set; }

	public bool IsInitialized()
	{
		return m_Controller != null;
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
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		Debug.LogWarning("IAPPurchaser: the purchase of " + product.definition.id + " failed: " + reason);
	}
}
