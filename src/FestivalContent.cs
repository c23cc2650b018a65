using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>
/// The festival's settings that the scene holds on its FestivalManager, from Content/festival.json:
/// {"level", "sellItemsCount", "maxBuyItemsCount", "restockHours": [hours], "wait": formula of p and l,
/// "speedPrice", "first": [{"i", "c"}]}
/// </summary>
public static class FestivalContent
{
    /// <summary> Makes the scene's FestivalManager with the content's settings; before the player loads </summary>
    public static FestivalManager Create()
    {
        var manager = new GameObject("FestivalManager").AddComponent<FestivalManager>();
        var content = Content.Read("festival") ?? new JsonObject();
        manager.Level = content.Get("level", manager.Level);
        manager.SellItemsCount = content.Get("sellItemsCount", manager.SellItemsCount);
        manager.MaxBuyItemsCount = content.Get("maxBuyItemsCount", manager.MaxBuyItemsCount);
        manager.SpeedPrice = content.Get("speedPrice", manager.SpeedPrice);
        manager.WaitTime = new Expression(content.Get("wait", manager.WaitTime.ToString()));
        var hours = new List<int>();
        foreach (var hour in content.Get("restockHours", new JsonArray()))
            hours.Add(hour.Cast(0));
        manager.RestockHours = hours.ToArray();
        var first = new List<Item>();
        foreach (JsonObject item in content.Get("first", new JsonArray()))
            first.Add(new Item(item));
        manager.FirstGenerationItems = first.ToArray();
        return manager;
    }
}
