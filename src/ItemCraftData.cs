using System.Collections.Generic;
using Mimenia.SDK.Items;

/// <summary> A recipe: the item made, its time, its level and the items it takes </summary>
public class ItemCraftData
{
    public Item Item;
    public List<Item> Components = new List<Item>();
    /// <summary> Seconds of work </summary>
    public int Time;
    public int Level = 1;

    public ItemCraftData(ItemData _item)
    {
        Item = new Item(_item, 1);
    }

    public ItemCraftData(JsonObject _data)
    {
        Item = new Item(_data.Get("item", -1), _data.Get("count", 1));
        Time = _data.Get("time", 0);
        Level = _data.Get("level", 1);
        foreach (JsonObject component in _data.Get("components", new JsonArray()))
            Components.Add(new Item(component));
    }
}
