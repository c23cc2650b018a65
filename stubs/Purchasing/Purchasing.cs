// Stands in for Unity IAP (UnityEngine.Purchasing): the members that the game's store wrapper
// calls. The store answers unpaid: every purchase fails as cancelled and nothing is subscribed.
// Only a test's own call (StandInStore.Paid = true) makes it pay.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    /// <summary> An answer of SubscriptionInfo </summary>
    public enum Result { True, False, Unsupported }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    /// <summary> The stand-in's settings; the tests set them </summary>
    public static class StandInStore
    {
        /// <summary> False (the default): purchases are cancelled. True: they are paid </summary>
        public static bool Paid;
        /// <summary> The length of a paid subscription period, in seconds </summary>
        public static float SubscriptionPeriod = 60f;
        /// <summary> Whether a paid subscription renews by itself at the end of each period (while Paid) </summary>
        public static bool AutoRenewing;

        /// <summary> Subscription end (Time.realtimeSinceStartup) by product id </summary>
        internal static readonly Dictionary<string, float> Subscriptions = new Dictionary<string, float>();

        public static void Reset()
        {
            Paid = false;
            AutoRenewing = false;
            SubscriptionPeriod = 60f;
            Subscriptions.Clear();
        }
    }

    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; }
        public ProductType type { get; }

        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public decimal localizedPrice;
        /// <summary>
        /// In this stub the currency is fixed and the price stays zero; Unity IAP fills the
        /// metadata from the store.
        /// </summary>
        public string isoCurrencyCode = "USD";
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        /// <summary>
        /// Always true in this stub; in Unity IAP it reflects what the store reports for the
        /// product.
        /// </summary>
        public bool availableToPurchase => true;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; }

        internal ProductCollection(Product[] all)
        {
            this.all = all;
        }

        public Product WithID(string id) => Array.Find(all, p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary> The stand-in knows every product asked for and answers at once </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.Products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var products = builder.Products.ConvertAll(d => new Product(d)).ToArray();
            foreach (var product in products)
            {
                // A subscription the store still holds comes back with its receipt.
                if (StandInStore.Subscriptions.ContainsKey(product.definition.id))
                    product.receipt = Receipt(product);
            }
            // This stub passes null for the extensions, unlike Unity IAP, which hands the listener
            // a provider of store extensions.
            listener.OnInitialized(new Controller(listener, new ProductCollection(products)), null);
        }

        internal static string Receipt(Product product) => "{\"Store\":\"StandIn\",\"Payload\":\"" + product.definition.id + "\"}";

        private class Controller : IStoreController
        {
            private readonly IStoreListener listener;
            public ProductCollection products { get; }

            public Controller(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public void InitiatePurchase(string productId) => InitiatePurchase(products.WithID(productId));

            public void InitiatePurchase(Product product)
            {
                if (product == null)
                {
                    listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (!StandInStore.Paid)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
                    return;
                }
                product.transactionID = Guid.NewGuid().ToString("N");
                product.receipt = Receipt(product);
                if (product.definition.type == ProductType.Subscription)
                    StandInStore.Subscriptions[product.definition.id] = Time.realtimeSinceStartup + StandInStore.SubscriptionPeriod;
                // This stub ignores the result of ProcessPurchase, so Pending holds nothing open,
                // unlike Unity IAP, which keeps a pending purchase until it is confirmed.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }
    }

    public class SubscriptionInfo
    {
        private readonly float end;

        internal SubscriptionInfo(float end)
        {
            this.end = end;
        }

        public Result isSubscribed() => end > Time.realtimeSinceStartup ? Result.True : Result.False;
        /// <summary>
        /// Always False in this stub; Unity IAP reads cancellation from the receipt.
        /// </summary>
        public Result isCancelled() => Result.False;
        public Result isAutoRenewing() => StandInStore.AutoRenewing && isSubscribed() == Result.True ? Result.True : Result.False;

        public TimeSpan getRemainingTime() => TimeSpan.FromSeconds(Math.Max(0f, end - Time.realtimeSinceStartup));
    }

    public class SubscriptionManager
    {
        private readonly Product product;

        /// <summary>
        /// This stub ignores intro_json; Unity IAP reads introductory price data from it.
        /// </summary>
        public SubscriptionManager(Product product, string intro_json)
        {
            this.product = product;
        }

        /// <summary> Like Unity IAP, it needs a subscription product with a receipt </summary>
        public SubscriptionInfo getSubscriptionInfo()
        {
            if (!product.hasReceipt || product.definition.type != ProductType.Subscription)
                throw new InvalidOperationException("Not a subscription product with a receipt: " + product.definition.id);
            var id = product.definition.id;
            StandInStore.Subscriptions.TryGetValue(id, out var end);
            while (StandInStore.AutoRenewing && StandInStore.Paid && end > 0f && end <= Time.realtimeSinceStartup)
                StandInStore.Subscriptions[id] = end += StandInStore.SubscriptionPeriod;
            return new SubscriptionInfo(end);
        }
    }
}
