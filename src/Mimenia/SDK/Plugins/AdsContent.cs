using System;
using System.Globalization;
using System.Reflection;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.Plugins
{
    /// <summary>
    /// Builds the rewarded-video service that the scene of Unity would hold, with the settings of
    /// Content/ads.json: the lowest level that sees videos, the refill time and the pool size (both
    /// formulas of L, the level, and S, the spending power). AdsMimenia's callers reach it.
    /// </summary>
    public static class AdsContent
    {
        public static GoogleAdsMimenia Create(GameObject _host)
        {
            var data = Content.Read("ads") ?? new JsonObject();
            var ads = _host.AddComponent<GoogleAdsMimenia>();
            ads.MinLevel = data.Get("minLevel", ads.MinLevel);
            Set(ads, "cooldownTimeExp", data.Get<object>("cooldown", "3600"));
            Set(ads, "poolSizeExp", data.Get<object>("pool", "3"));
            return ads;
        }

        private static void Set(AdsMimenia _ads, string _field, object _formula)
        {
            typeof(AdsMimenia).GetField(_field, BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(_ads, new Expression(Convert.ToString(_formula, CultureInfo.InvariantCulture)));
        }
    }
}
