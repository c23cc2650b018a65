/*
 * Turns the offers content into a SpecialOffers component on the host: a missing file falls back
 * to an empty object, so the cooldown is 43200 and all three lists stay empty. Fill walks one JSON
 * array per list and uses Good to build both the sold good and the base good of each offer. Each
 * sold good is also appended to the static BankBundles.list, which the store searches when a
 * purchase arrives.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.IAP
{
    /// <summary>
    /// Builds the special offers that the scene of Unity would hold (Content/offers.json): the
    /// cooldown and the three offer lists. Each offered good joins the bank bundles, so that the
    /// store sells it and its purchase ends the offer. Call it after StoreContent.Create and before
    /// the Player is created.
    /// </summary>
    public static class OfferContent
    {
        public static SpecialOffers Create(GameObject _host)
        {
            var data = Content.Read("offers") ?? new JsonObject();
            var offers = _host.AddComponent<SpecialOffers>();
            // The cooldown is a non-public field, so it is set by reflection; if the field is
            // renamed, GetField returns null and SetValue throws.
            typeof(SpecialOffers).GetField("offerCooldown", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(offers, data.Get("cooldown", 43200));
            Fill(offers.offers_ruby, data.Get("ruby", new JsonArray()));
            Fill(offers.offers_coin, data.Get("coin", new JsonArray()));
            Fill(offers.offers, data.Get("booster", new JsonArray()));
            return offers;
        }

        private static void Fill(List<OfferType> _list, JsonArray _data)
        {
            foreach (JsonObject offer in _data)
            {
                // A missing "good" gives an empty good: id 0, empty tag, price 0.
                var good = Good(offer.Get("good", new JsonObject()));
                BankBundles.list.Add(good);
                // The tag falls back to the sold good's tag and the currency to its id, so an
                // offer for id 5 with no "currency" gives currency 5.
                _list.Add(new OfferType
                {
                    _tag = offer.Get("tag", good._tag),
                    myGood = good,
                    baseGood = Good(offer.Get("base", new JsonObject())),
                    sale = offer.Get("sale", 0),
                    myCurrency = offer.Get("currency", good.id),
                    offerTime = offer.Get("time", 0L),
                    spending = offer.Get("spending", string.Empty).Cast((PlayerValue.SpendingType) 0),
                    LevelStart = offer.Get("level", 0)
                });
            }
        }

        private static VirtualGood Good(JsonObject _data)
        {
            // The page is always "offer", so BankPage, which keeps only bundles whose page is the
            // currency's name, never lists these goods.
            var good = new VirtualGood
            {
                _tag = _data.Get("tag", string.Empty),
                _price = _data.Get("price", 0f),
                page = "offer",
                id = _data.Get("id", 0),
                Booster = _data.Get("booster", string.Empty).Cast(VIP.BoosterType.None)
            };
            // "c" may be a number or a string; the invariant culture turns 2.5 into "2.5" for
            // Expression, and a missing count means 1.
            foreach (JsonObject item in _data.Get("contents", new JsonArray()))
                good.contents.Add(new ItemDynamic
                {
                    id = item.Get("i", 0),
                    Count = new Expression(Convert.ToString(item.Get<object>("c", "1"), CultureInfo.InvariantCulture))
                });
            return good;
        }
    }
}
