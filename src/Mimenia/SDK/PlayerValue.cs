/*
 * Tracks a player's money value: in-app purchases join a list as Pending and are checked by the
 * Firebase callable "validate". On a "1" reply a purchase becomes Valid and adds its bank bundle's
 * price, or 1, to the lifetime total; any other reply makes it NotValid. Pending purchases that
 * still hold a receipt are retried when the app resumes and after loads that are not the first.
 * Gems spent are summed from item-update events and, with the player level, feed serialized
 * expressions for spending power and storing norms. Remote Config flags set the staying and
 * spending predictions, and Serialize/Deserialize persist the total, the gem count and the
 * purchase list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.Functions;
using Firebase.RemoteConfig;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Items.Store;
using JetBrains.Annotations;
using UnityEngine;

namespace Mimenia.SDK
{
    public class PlayerValue : PlayerStored
    {
        /// <summary>
        /// Key under which Serialize stores the lifetime total; it hides the base class constant.
        /// </summary>
        public new const string NameShort = "ltv";
        public new const string NameFull = "Life Time Value";

        /// <summary>
        /// Raised with package id, local price and currency code when a purchase validates as "1".
        /// </summary>
        public static Action<string, float, string> OnPurchaseValidated;

        protected float crudeLTV;
        /// <summary>
        /// Running sum of bank-currency counts from item updates for the current player, persisted
        /// under "gem".
        /// </summary>
        private int gemsSpent;

        /// <summary>
        /// Takes L and S, with defaults 1 and 0; its result, multiplied by 5 for paying players, is
        /// SpendingPower.
        /// </summary>
        [ExpressionArgument("L", 1d, "Player level")]
        [ExpressionArgument("S", 0d, "Gems spent")]
        [SerializeField]
        private Expression whaleDefiner;

        /// <summary>
        /// Evaluated by GemStoringNorm with the current level as L and SpendingPower as SP.
        /// </summary>
        [ExpressionArgument("SP", 0d, "Spending power")]
        [ExpressionArgument("L", 1d, "Player level")]
        [SerializeField]
        private Expression gemStoringNorm;

        [SerializeField]
        [ExpressionArgument("L", 1d, "Player level")]
        private Expression coinStoringNorm;

        /// <summary>
        /// Holds every registered or loaded purchase whatever its status; isPaying, isCheating and
        /// GetBuyCount all read it.
        /// </summary>
        protected List<PurchaseData> PurchaseList = new List<PurchaseData>();

        /// <summary>
        /// Both stay Unknown until Remote Config returns their key; a missing key leaves them
        /// unchanged.
        /// </summary>
        private StayingType willStay = StayingType.Unknown;
        private SpendingType willPay = SpendingType.Unknown;

        private const string willStayKey = "predicted_stable";
        private const string willPayKey = "predicted_spend";

        /// <summary>
        /// CheckOldPurchases takes the loaded player and the first-load flag through its optional
        /// parameters, so it can be an OnLoaded handler.
        /// </summary>
        private void Awake()
        {
            PlayerItems.ItemsUpdatedEventGlobal += updateSpending;
            Player.OnLoaded += CheckOldPurchases;
            updatePredictions();
        }

        /// <summary>
        /// Runs on resume only (pause is false): retries pending receipts and fetches the
        /// predictions again.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (pause) return;

            CheckOldPurchases();
            updatePredictions();
        }

        #region Value
        public float CrudeLTV => crudeLTV;

        /// <summary>
        /// True once any purchase is Valid; isCheating is true in the same way once any purchase is
        /// NotValid.
        /// </summary>
        public bool isPaying => PurchaseList.FindAll(p => p.status == PurchaseStatus.Valid).Count > 0;
        public bool isCheating => PurchaseList.FindAll(p => p.status == PurchaseStatus.NotValid).Count > 0;

        /// <summary>
        /// Forces the entry to Pending before adding it, so a purchase with a receipt passes
        /// Validate's guard.
        /// </summary>
        public void RegisterPurchase(PurchaseData _product)
        {
            _product.status = PurchaseStatus.Pending;
            PurchaseList.Add(_product);

            Validate(_product);
        }

        /// <summary>
        /// The guard runs before and after the await: if RegisterPurchase and CheckOldPurchases
        /// both start a call for the same entry, the first reply clears the receipt and sets the
        /// status, and the later reply returns without adding the price twice.
        /// </summary>
        private async void Validate(PurchaseData _product)
        {
            if (_product.status != PurchaseStatus.Pending || string.IsNullOrEmpty(_product.receipt)) return;

            var func = FirebaseFunctions.DefaultInstance.GetHttpsCallable("validate");
            // The callable's Data is cast to string; only the exact reply "1" counts as valid.
            var res = await func.CallAsync(_product.receipt)
                .ContinueWith(task => (string) task.Result.Data);

            if (_product.status != PurchaseStatus.Pending || string.IsNullOrEmpty(_product.receipt)) return;

            // Clearing the receipt stops any retry and keeps the receipt out of the saved JSON.
            _product.receipt = string.Empty;
            if (res == "1")
            {
                OnPurchaseValidated.Execute(_product.packageId, _product.localizedPrice, _product.isoCurrencyCode);
                _product.status = PurchaseStatus.Valid;

                // Example: a bundle priced 4.99 raises crudeLTV from 0 to 4.99; a package id with
                // no bundle adds a flat 1.
                var bankBundle = BankBundles.getByTag(_product.packageId);
                if (bankBundle != null)
                    crudeLTV += bankBundle._price;
                else
                    crudeLTV += 1f;
            }
            else
            {
                _product.status = PurchaseStatus.NotValid;
            }

            // Persists the new status for both outcomes.
            Player.Save(true);
        }

        /// <summary>
        /// Skips the first load and offline devices; otherwise it restarts Validate for each
        /// Pending entry that still holds a receipt.
        /// </summary>
        private void CheckOldPurchases(Player dummy = null, bool isFirstLoad = false)
        {
            if (isFirstLoad || Application.internetReachability == NetworkReachability.NotReachable) return;

            foreach (var product in PurchaseList)
            {
                if (product.status != PlayerValue.PurchaseStatus.Pending ||
                    string.IsNullOrEmpty(product.receipt)) continue;
                Validate(product);
            }
        }

        /// <summary>
        /// Counts entries with this package id whose validation has finished, so both Valid and
        /// NotValid entries count and Pending ones do not.
        /// </summary>
        public int GetBuyCount(string _tag)
        {
            var count = 0;
            foreach (var purchase in PurchaseList)
            {
                if (purchase.status == PlayerValue.PurchaseStatus.Pending) continue;
                if (purchase.packageId == _tag) count++;
            }

            return count;
        }

        #endregion

        #region Spending

        /// <summary>
        /// A validated purchase overrides the Remote Config prediction.
        /// </summary>
        public SpendingType Spending => isPaying ? SpendingType.IsPaying : willPay;

        public StayingType Staying => willStay;

        /// <summary>
        /// Only bank-currency changes for the current player are summed, and the count is added as
        /// given.
        /// </summary>
        private void updateSpending(Player _player, int _id, int _count, Plugins.StatisticTag _tag)
        {
            if (!_player.IsCurrent() || _id != ItemDatabase.instance.bankCurrency.id) return;
            gemsSpent += _count;
        }

        /// <summary>
        /// Example: if whaleDefiner gives 3 for the current level and gemsSpent, a paying player's
        /// SpendingPower is 15, otherwise 3.
        /// </summary>
        public double SpendingPower
            => whaleDefiner.Evaluate(new Expression.Arg("L", Player.Current.level), new Expression.Arg("S", gemsSpent)) *
               (isPaying ? 5d : 1d);

        public double GemStoringNorm =>
            gemStoringNorm.Evaluate(new Expression.Arg("L", Player.Current.level), new Expression.Arg("SP", SpendingPower));

        public double CoinStoringNorm => coinStoringNorm.Evaluate(new Expression.Arg("L", Player.Current.level));

        /// <summary>
        /// Whatever state the fetch task ends in, it activates the fetched values and maps each of
        /// the two boolean keys to WillStay/NotStay or WillSpend/NotSpend.
        /// </summary>
        private void updatePredictions()
        {
            FirebaseRemoteConfig.FetchAsync().ContinueWith(Task =>
            {
                if (Task.IsFaulted) Debug.Log("params fetching fault ");
                else if (Task.IsCompleted) Debug.Log("params fetching completed ");
                else if (Task.IsCanceled) Debug.Log("params fetching cancelled ");
                FirebaseRemoteConfig.ActivateFetched();

                foreach (var k in FirebaseRemoteConfig.Keys)
                {
                    if (k == willStayKey)
                        willStay = FirebaseRemoteConfig.GetValue(k).BooleanValue
                            ? StayingType.WillStay
                            : StayingType.NotStay;
                    else if (k == willPayKey)
                        willPay = FirebaseRemoteConfig.GetValue(k).BooleanValue
                            ? SpendingType.WillSpend
                            : SpendingType.NotSpend;
                }
            });
        }

        /// <summary>
        /// Stored as its int under "st"; 0 is Pending, so an entry saved without "st" loads as
        /// Pending.
        /// </summary>
        public enum PurchaseStatus
        {
            Pending,
            Valid,
            NotValid
        }

        /// <summary>
        /// Each member is a distinct power of two, so values can be tested as bits.
        /// </summary>
        public enum StayingType
        {
            Unknown = 1,
            NotStay = 2,
            WillStay = 4
        }

        public enum SpendingType
        {
            Unknown = 1,
            NotSpend = 2,
            WillSpend = 4,

            IsPaying = 8
        }

        /// <summary>
        /// One purchase entry; it keeps its receipt only until validation clears it.
        /// </summary>
        public class PurchaseData
        {
            public string receipt;

            public string transactionId;
            public string packageId;

            public string isoCurrencyCode;
            public float localizedPrice;

            public PurchaseStatus status;

            /// <summary>
            /// Missing keys give empty strings, the currency "USD", price 0 and status 0 (Pending).
            /// </summary>
            public PurchaseData(JsonObject data)
            {
                receipt = JSONHelper.Get(data, "r", string.Empty);
                transactionId = JSONHelper.Get(data, "id", string.Empty);
                packageId = JSONHelper.Get(data, "pack", string.Empty);
                isoCurrencyCode = JSONHelper.Get(data, "iso", "USD");
                localizedPrice = JSONHelper.Get(data, "price", 0f);
                status = (PurchaseStatus) JSONHelper.Get(data, "st", 0);
            }

            /// <summary>
            /// Maps the store SKU to its bank bundle's tag when one exists, so Validate's getByTag
            /// lookup finds the bundle; otherwise the SKU itself is the package id.
            /// </summary>
            public PurchaseData(string _receipt, string _transactionId, string _packageSKU, string _currency,
                float _price)
            {
                receipt = _receipt;
                transactionId = _transactionId;
                isoCurrencyCode = _currency;
                localizedPrice = _price;
                status = PurchaseStatus.Pending;

                var bankBundle = BankBundles.getBySKU(_packageSKU);
                if (bankBundle != null)
                    packageId = bankBundle._tag;
                else
                    packageId = _packageSKU;
            }

            public JsonObject Serialize()
            {
                var data = new JsonObject();
                // An empty receipt is left out, and the loading constructor turns its absence back
                // into an empty string.
                if (!string.IsNullOrEmpty(receipt)) data.Add("r", receipt);
                data.Add("id", transactionId);
                data.Add("pack", packageId);
                data.Add("iso", isoCurrencyCode);
                data.Add("price", localizedPrice);
                data.Add("st", (int) status);

                return data;
            }
        }
        #endregion

        /// <summary>
        /// The "iaps" array is written only when the list has entries.
        /// </summary>
        public override JsonObject Serialize()
        {
            var data = new JsonObject();
            data.Add(NameShort, crudeLTV);

            data.Add("gem", gemsSpent);

            if (PurchaseList.Count > 0)
            {
                var list = new JsonArray();
                foreach (var product in PurchaseList) list.Add(product.Serialize());
                data.Add("iaps", list);
            }

            return data;
        }

        public override void Deserialize([CanBeNull] JsonObject _data)
        {
            if (_data == null) return;
            crudeLTV = JSONHelper.Get(_data, NameShort, 0f);
            
            // A save without "gem" starts the sum at twice the current level, e.g. 20 at level 10;
            // this reads Player.Current.
            gemsSpent = JSONHelper.Get(_data, "gem", Player.Current.level * 2);

            // The list is replaced only when "iaps" holds an array; otherwise the entries in
            // memory are kept, as also happens for a save written with no purchases.
            if (_data.ContainsKey("iaps"))
            {
                var list = JSONHelper.Get<JsonArray>(_data, "iaps", null);
                if (list != null)
                {
                    PurchaseList.Clear();
                    foreach (JsonObject iap in list) PurchaseList.Add(new PurchaseData(iap));
                }
            }
        }
    }
}
