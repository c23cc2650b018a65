using System;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Mimenia.SDK.IAP
{
    /// <summary>
    /// The store of the mobile platforms (Unity IAP). Once the profile has loaded it asks the store
    /// for the products of BankBundles.AssetsList() and raises IAPWrapper.OnLoaded. A paid purchase
    /// grants the bundle and records it in the life-time value; a failed one grants nothing.
    /// </summary>
    public class IAPMobileWrapper : IAPWrapper, IStoreListener
    {
        private IStoreController controller;
        private Action onInitialized;

        private void Awake()
        {
            Instance = this;
            Player.OnLoaded += OnPlayerLoaded;
        }

        private void OnDestroy()
        {
            Player.OnLoaded -= OnPlayerLoaded;
            if (Instance == this)
                Instance = null;
        }

        /// <summary> The boosters that the profile holds are checked against the store after each load </summary>
        private void OnPlayerLoaded(Player _player, bool _firstLoad)
        {
            if (_player.IsCurrent())
                ReInitWrapper(null);
        }

        public override void ReInitWrapper(Action _onInitialized)
        {
            onInitialized = _onInitialized;
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (var product in BankBundles.AssetsList())
                builder.AddProduct(product.Item1, product.Item2);
            UnityPurchasing.Initialize(this, builder);
        }

        public void OnInitialized(IStoreController _controller, IExtensionProvider _extensions)
        {
            controller = _controller;
            var call = onInitialized;
            onInitialized = null;
            call.Execute();
            OnLoaded.Execute();
        }

        public void OnInitializeFailed(InitializationFailureReason _error)
        {
            Debug.LogWarning("Store initialization failed: " + _error);
        }

        public override void Buy(string pBundle)
        {
            var product = controller?.products.WithID(pBundle);
            if (product == null || !product.availableToPurchase)
            {
                Debug.LogError("Product is not available: " + pBundle);
                return;
            }
            controller.InitiatePurchase(product);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs _args)
        {
            var product = _args.purchasedProduct;
            PlayerItems.Purchase(product.definition.id);
            Player.Current.LifeTimeValue.RegisterPurchase(new PlayerValue.PurchaseData(product.receipt, product.transactionID,
                product.definition.id, product.metadata.isoCurrencyCode, (float) product.metadata.localizedPrice));
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product _product, PurchaseFailureReason _reason)
        {
            Debug.Log("Purchase failed: " + _product?.definition.id + " " + _reason);
        }

        /// <summary> The subscription state of a bought subscription product; null for any other </summary>
        private SubscriptionInfo GetInfo(string _bundle)
        {
            var product = controller?.products.WithID(_bundle);
            if (product == null || !product.hasReceipt || product.definition.type != ProductType.Subscription)
                return null;
            return new SubscriptionManager(product, null).getSubscriptionInfo();
        }

        /// <summary> Seconds left in the current period; -1 when not subscribed </summary>
        public override long RemainingSubTime(string pBundle)
        {
            var info = GetInfo(pBundle);
            return info == null || info.isSubscribed() != Result.True ? -1 : (long) info.getRemainingTime().TotalSeconds;
        }

        public override Result IsAutoRenewing(string _bundle)
        {
            return GetInfo(_bundle)?.isAutoRenewing() ?? (controller == null ? Result.Unsupported : Result.False);
        }

        public override Result IsSubscribed(string _bundle)
        {
            return GetInfo(_bundle)?.isSubscribed() ?? (controller == null ? Result.Unsupported : Result.False);
        }

        public override Result IsCanceled(string _bundle)
        {
            return GetInfo(_bundle)?.isCancelled() ?? (controller == null ? Result.Unsupported : Result.False);
        }
    }
}
