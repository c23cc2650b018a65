/*
 * Builds the store's runtime objects from JSON content in a fixed order: first the VIP asset, then
 * the BankBundles component, then the IAPMobileWrapper. CreateVIP makes bonuses first and keeps
 * them by name, so that each booster's list of bonus names can be resolved afterwards. CreateGood
 * and CreateBonus read counts and limits through Formula, which accepts either a number or a
 * string. SetField fills fields by reflection because they cannot be set directly from this class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Mimenia.SDK.Tools;
using Mimenia.SDK.VIPBonus;
using UnityEngine;

namespace Mimenia.SDK.IAP
{
    /// <summary>
    /// Builds what the scene and the assets of Unity would hold for the store: the bank bundles
    /// (Content/bank.json), the VIP asset with its boosters and bonuses (Content/vip.json) and the
    /// store wrapper. Call it before the Player is created, so that VIP loads with the profile.
    /// </summary>
    public static class StoreContent
    {
        public static void Create(GameObject _host)
        {
            // The returned VIP is not kept here, and a missing vip.json still yields a VIP with no
            // bonuses and one empty settings entry for each booster type.
            CreateVIP(Content.Read("vip") ?? new JsonObject());
            var bank = _host.AddComponent<BankBundles>();
            foreach (JsonObject good in (Content.Read("bank") ?? new JsonObject()).Get("bundles", new JsonArray()))
                bank.savedList.Add(CreateGood(good));
            _host.AddComponent<IAPMobileWrapper>();
        }

        private static VirtualGood CreateGood(JsonObject _data)
        {
            var good = new VirtualGood
            {
                _tag = _data.Get("tag", string.Empty),
                _price = _data.Get("price", 0f),
                page = _data.Get("page", string.Empty),
                showBanner = _data.Get("banner", string.Empty).Cast(bankPromoIcons.NONE),
                id = _data.Get("id", 0),
                Booster = _data.Get("booster", string.Empty).Cast(VIP.BoosterType.None)
            };
            foreach (JsonObject item in _data.Get("contents", new JsonArray()))
                good.contents.Add(new ItemDynamic {id = item.Get("i", 0), Count = Formula(item, "c", "1")});
            return good;
        }

        private static VIP CreateVIP(JsonObject _data)
        {
            var vip = ScriptableObject.CreateInstance<VIP>();
            vip.TagFormat = _data.Get("tagFormat", vip.TagFormat);
            // The value is a long, so the target field must also be a long or SetValue throws.
            SetField(vip, "unsufficientFundsCooldown", _data.Get("unsufficientFundsCooldown", 0L));

            var bonuses = new Dictionary<string, VIP.Bonus>();
            foreach (JsonObject data in _data.Get("bonuses", new JsonArray()))
            {
                var bonus = CreateBonus(data);
                bonus.name = data.Get("name", string.Empty);
                bonus.Owner = vip;
                // With a duplicate name, both bonuses go into vip.Bonuses, but boosters resolve
                // that name to the later one.
                bonuses[bonus.name] = bonus;
                vip.Bonuses.Add(bonus);
            }

            // One settings entry for each booster type, at the index of its value.
            var boosters = _data.Get("boosters", new JsonObject());
            var settings = new List<VIP.BoosterSettings>();
            foreach (VIP.BoosterType type in Enum.GetValues(typeof(VIP.BoosterType)))
            {
                if (type <= VIP.BoosterType.None)
                    continue;
                var booster = new VIP.BoosterSettings {BoosterType = type, Owner = vip};
                // A name with no matching bonus throws KeyNotFoundException, and a non-string
                // entry fails the cast.
                foreach (var name in boosters.Get(type.ToString(), new JsonArray()))
                    booster.Bonuses.Add(bonuses[(string) name]);
                settings.Add(booster);
            }
            vip.Settings = settings.ToArray();
            return vip;
        }

        private static VIP.Bonus CreateBonus(JsonObject _data)
        {
            // The "type" value must be exactly a class name, "BonusItem" or "BonusAbility";
            // anything else, including a missing type, throws.
            switch (_data.Get("type", string.Empty))
            {
                case nameof(BonusItem):
                    var item = ScriptableObject.CreateInstance<BonusItem>();
                    item.Item = ItemDatabase.instance[_data.Get("item", 0)];
                    // By default the maximum count is 2+L; the cooldown divides by max(L,1), so
                    // its divisor is at least 1 and the default cooldown is 3600 when L is 0.
                    SetField(item, "maxCountExp", Formula(_data, "maxCount", "2+L"));
                    SetField(item, "cooldownExp", Formula(_data, "cooldown", "3600/max(L,1)"));
                    return item;
                case nameof(BonusAbility):
                    var ability = ScriptableObject.CreateInstance<BonusAbility>();
                    SetField(ability, "title", new StringLocale(_data.Get("title", string.Empty)));
                    SetField(ability, "infoText", new StringLocale(_data.Get("info", string.Empty)));
                    return ability;
                default:
                    throw new ArgumentException("Unknown VIP bonus type: " + _data.Get("type", string.Empty));
            }
        }

        /// <summary> A formula of the data, written as a number or a string </summary>
        private static Expression Formula(JsonObject _data, string _key, string _default)
        {
            // A number such as 3600 becomes the text "3600"; the invariant culture keeps a decimal
            // point whatever the device's language.
            return new Expression(Convert.ToString(_data.Get<object>(_key, _default), CultureInfo.InvariantCulture));
        }

        /// <summary> Sets a serialized field, as Unity does when it loads an asset </summary>
        private static void SetField(object _target, string _name, object _value)
        {
            // A name that does not match any field gives null, and the following SetValue call
            // throws a NullReferenceException.
            _target.GetType().GetField(_name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(_target, _value);
        }
    }
}
