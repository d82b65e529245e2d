// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing stand-in that answers unpaid.
// UnityPurchasing.Initialize makes the configured products and reports the store ready in the next
// frame; every purchase then fails in the next frame with PurchaseFailureReason.PaymentDeclined,
// unless a test's own call sets BillingStandIn.PaymentsAccepted, in which case the purchase is
// handed to ProcessPurchase with a receipt. No store or payment service is reached.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
    }

    public enum PurchaseProcessingResult { Complete, Pending }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public ProductDefinition(string id, ProductType type) : this(id, id, type)
        {
        }
    }

    // No store answers here, so the price and texts stay empty.
    public class ProductMetadata
    {
        public string localizedPriceString = string.Empty;
        public string localizedTitle = string.Empty;
        public string localizedDescription = string.Empty;
        public string isoCurrencyCode = string.Empty;
        public decimal localizedPrice;
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

        public Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
            availableToPurchase = true;
        }
    }

    public class ProductCollection
    {
        readonly List<Product> mProducts;

        internal ProductCollection(List<Product> products)
        {
            mProducts = products;
        }

        public Product[] all { get { return mProducts.ToArray(); } }

        public Product WithID(string id)
        {
            return mProducts.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule sInstance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return sInstance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> mProducts = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules are ignored and no store is chosen, whereas in Unity IAP they pick the
            // store that Initialize talks to.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            mProducts.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = new List<Product>();
            foreach (ProductDefinition definition in builder.mProducts)
                products.Add(new Product(definition));
            BillingStandIn.Store store = new BillingStandIn.Store(listener, new ProductCollection(products));
            // OnInitializeFailed is never raised, even when no products were added, whereas Unity
            // IAP reports NoProductsAvailable when none can be fetched.
            BillingStandIn.NextFrame(() => listener.OnInitialized(store, store));
        }
    }

    // The billing service in place of a store. Tests only: PaymentsAccepted lets purchases succeed.
    public static class BillingStandIn
    {
        public static bool PaymentsAccepted;

        // Every purchase started, in order (product ids), paid or not.
        public static readonly List<string> PurchasesStarted = new List<string>();

        static readonly List<Action> sPending = new List<Action>();
        static int sTransactions;

        static BillingStandIn()
        {
            PlayerLoop.OnFrame += RunPending;
            PlayerLoop.OnReset += () =>
            {
                PaymentsAccepted = false;
                PurchasesStarted.Clear();
                sPending.Clear();
                sTransactions = 0;
            };
        }

        internal static void NextFrame(Action action)
        {
            sPending.Add(action);
        }

        static void RunPending()
        {
            if (sPending.Count == 0)
                return;
            Action[] actions = sPending.ToArray();
            sPending.Clear();
            foreach (Action action in actions)
                action();
        }

        internal class Store : IStoreController, IExtensionProvider
        {
            readonly IStoreListener mListener;

            public Store(IStoreListener listener, ProductCollection products)
            {
                mListener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                if (product == null)
                {
                    PurchasesStarted.Add(productId);
                    Product unknown = new Product(new ProductDefinition(productId, ProductType.Consumable));
                    unknown.availableToPurchase = false;
                    NextFrame(() => mListener.OnPurchaseFailed(unknown, PurchaseFailureReason.ProductUnavailable));
                    return;
                }
                InitiatePurchase(product);
            }

            /// <summary>
            /// availableToPurchase is not checked here, whereas Unity IAP fails a product that is
            /// not available with ProductUnavailable.
            /// </summary>
            public void InitiatePurchase(Product product)
            {
                PurchasesStarted.Add(product.definition.id);
                if (!PaymentsAccepted)
                {
                    NextFrame(() => mListener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                    return;
                }
                sTransactions++;
                product.transactionID = "standin-" + sTransactions;
                product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + product.definition.id + "\"}";
                // The PurchaseProcessingResult that ProcessPurchase returns is dropped, so a
                // Pending result is never kept or handed over again, whereas Unity IAP redelivers
                // it until ConfirmPendingPurchase.
                NextFrame(() => mListener.ProcessPurchase(new PurchaseEventArgs(product)));
            }

            /// <summary>
            /// This does nothing, whereas Unity IAP finishes the pending transaction with the
            /// store.
            /// </summary>
            public void ConfirmPendingPurchase(Product product)
            {
            }
        }
    }
}
