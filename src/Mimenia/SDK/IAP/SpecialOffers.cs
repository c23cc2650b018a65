/*
 * Runs one timed special offer through static state: Offer is the running offer or null, and
 * Timeout is the clock time when the current phase ends, either the offer's end or the cooldown's
 * end. After a level up, once no offer runs and Timeout has passed, it waits five seconds, defers
 * through the GUI queue while other windows block the offer window, then picks a random eligible
 * offer and starts its timer. An offer ends at Timeout or when its good is bought, and Timeout
 * then moves on by the cooldown. Clocks callbacks drive these phase changes, static events inform
 * the UI, and state is saved under the "offers" key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using UnityEngine;
using Mimenia.SDK.GUI;
using Pathfinding.Util;

namespace Mimenia.SDK.IAP
{
    public class SpecialOffers : MonoBehaviour
    {
        /// <summary>
        /// Added to Timeout when an offer ends; since StopOffer adds it to the existing Timeout, an
        /// offer bought early still has its cooldown counted from the offer's scheduled end.
        /// </summary>
        [SerializeField, Tooltip("Время между офферами")]
        private int offerCooldown = 43200;

        [CanBeNull] public static OfferType Offer;
        /// <summary>
        /// -1 means no deadline; Save omits values that are not positive and Load restores -1 when
        /// the key is missing.
        /// </summary>
        public static long Timeout = -1;

        [SerializeField, ListDrawerSettings(NumberOfItemsPerPage = 6, Expanded = true, ListElementLabelName = "_tag"),
         LabelText("Ruby offers")]
        public List<OfferType> offers_ruby = new List<OfferType>();

        [SerializeField, ListDrawerSettings(NumberOfItemsPerPage = 6, Expanded = true, ListElementLabelName = "_tag"),
         LabelText("Coin offers")]
        public List<OfferType> offers_coin = new List<OfferType>();

        [SerializeField, ListDrawerSettings(NumberOfItemsPerPage = 6, Expanded = true, ListElementLabelName = "_tag"),
         LabelText("Booster offers")]
        public List<OfferType> offers = new List<OfferType>();

        private bool Active => Offer != null;

        /// <summary>
        /// Begin and refresh carry the offer and its end time; OnOfferEnd carries the time the
        /// cooldown ends.
        /// </summary>
        public static event Action<OfferType, long> OnOfferBegin;
        public static event Action<OfferType, long> OnOfferRefresh;
        public static event Action<long> OnOfferEnd;

        private void Awake()
        {
            Player.OnLoaded += OnLoaded;
            Player.OnLevelUp += LevelUp;
            PlayerItems.OnGlobalPurchased += OnGlobalPurchased;

            PlayerData.SerializationSubscribe("offers", Save, Load, false);
        }

        private void OnDestroy()
        {
            Player.OnLoaded -= OnLoaded;
            Player.OnLevelUp -= LevelUp;
            PlayerItems.OnGlobalPurchased -= OnGlobalPurchased;

            PlayerData.SerializationUnsubscribe("offers");
        }

        private void OnGlobalPurchased(VirtualGood _good)
        {
            if (Offer != null && _good.Equals(Offer.myGood))
                StopOffer();
        }

        public void LevelUp(Player pPlayer)
        {
            TryTakeOffer();
        }

        private void OnLoaded(Player _player, bool _b)
        {
            RefreshEvents();
        }

        private void OnApplicationPause(bool _isPaused)
        {
            RefreshEvents();
        }

        /// <summary>
        /// Re-subscribes the timer at the current Timeout and re-broadcasts the current state, so
        /// UI listeners catch up after loading or an application pause change.
        /// </summary>
        private void RefreshEvents()
        {
            Clocks.Subscribe(this, Timeout, TimerReached);

            if (Offer != null) Extensions.Execute(OnOfferRefresh, Offer, Timeout);
            else Extensions.Execute(OnOfferEnd, Timeout);
        }

        private void TimerReached()
        {
            // Ignores timer callbacks that arrive before Timeout.
            if (Clocks.time < Timeout) return;

            // With no offer, reaching Timeout means the cooldown is over; with an offer, it means
            // the offer has expired.
            if (Offer == null) TryTakeOffer();
            else StopOffer();
        }

        private void TryTakeOffer()
        {
            // Does nothing while an offer runs or while the cooldown has not yet passed.
            if (Offer != null || Timeout > Clocks.time) return;

            Clocks.CallIn(() =>
            {
                // If any window is open or the offer window cannot open, the attempt is queued in
                // the GUI manager so TryTakeOffer runs again later, with all its checks repeated.
                if (GUIManager.Instance.AnyWindowsOpened(false, false, false, false) ||
                    !GUIManager.Instance.GetWindow<UISuperOfferInterface>().CanBeOpened(false, true))
                {
                    GUIManager.Instance.CallInQueue(TryTakeOffer, false, false, false, true);
                    return;
                }

                TakeOffer();
            }, 5f);
        }

        private void TakeOffer()
        {
            // Checked again because an offer may have started during the five second delay.
            if (Offer != null) return;

            double coins = (int) Player.Current.Items.Coins.Count / Player.Current.LifeTimeValue.CoinStoringNorm;
            double gems = (int) Player.Current.Items.Gems.Count / Player.Current.LifeTimeValue.GemStoringNorm;
            
            List<OfferType> potentialOffers = new List<OfferType>();
            // Chooses the pool from the stock ratios: coins 3 and gems 3 gives booster offers,
            // coins 1.5 and gems 0.5 gives ruby offers, and coins 1 with gems 1 gives coin offers.
            if (coins > 2d && gems > 2d)
            {
                potentialOffers.AddRange(offers);
            }
            else if (coins > gems)
            {
                potentialOffers.AddRange(offers_ruby);
            }
            else
            {
                potentialOffers.AddRange(offers_coin);
            }
            
            // Drops offers whose spending bitmask shares no bit with the player's spending, or
            // whose start level is above the player's level; spending 0b010 against a player's
            // 0b011 is kept.
            potentialOffers.RemoveAll((o =>
            {
                bool sharesNoSpending = (o.spending & Player.Current.LifeTimeValue.Spending) == 0;
                bool belowStartLevel = o.LevelStart > Player.Current.level;
                return sharesNoSpending || belowStartLevel;
            }));
            
            // With nothing eligible, Offer and Timeout stay unchanged, so the next level up tries
            // again.
            if (potentialOffers.Count == 0) return;
            
            Offer = potentialOffers.GetRandom();
            Timeout = Clocks.time + Offer.offerTime;

            Clocks.Subscribe(this, Timeout, TimerReached);
            Extensions.Execute(OnOfferBegin, Offer, Timeout);
        }

        private void StopOffer()
        {
            if (Offer == null) return;

            Timeout += offerCooldown;
            Offer = null;

            Clocks.Subscribe(this, Timeout, TimerReached);
            Extensions.Execute(OnOfferEnd, Timeout);
        }

        private JsonObject Save(Player _player)
        {
            // Only the current player's data is written: the offer tag under "o" and the timeout
            // under "t".
            if (!_player.IsCurrent()) return null;

            var data = new JsonObject();

            if (Offer != null) data["o"] = Offer._tag;
            if (Timeout > 0) data["t"] = Timeout;

            return data;
        }

        private void Load(Player _player, JsonObject _data)
        {
            if (!_player.IsCurrent()) return;

            // Drops any timer subscription tied to the state being replaced.
            Clocks.Unsubscribe(this);

            Timeout = _data.Get("t", -1L);
            var tag = _data.Get<string>("o");

            Offer = null;
            // Finds the saved offer by tag in the three lists in order, and the first match wins;
            // an unknown or missing tag leaves Offer null.
            foreach (var offer in offers.Concat(offers_ruby).Concat(offers_coin))
            {
                if (offer._tag != tag) continue;

                Offer = offer;
                break;
            }

            // An offer that expired while saved is ended here the same way StopOffer does, without
            // raising any event.
            if (Offer != null && Timeout < Clocks.time)
            {
                Timeout += offerCooldown;
                Offer = null;
            }
        }
    }
}
