using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary> Kinds of items, ordered: from Supply on an item costs at least one gem a piece </summary>
public enum ItemCategory
{
    None,
    Currency,
    Resource,
    Supply,
    Tool,
    Unique,
    Offers
}

/// <summary> The texts that describe an item </summary>
public static class ItemDescription
{
    public enum Type
    {
        Short
    }
}

/// <summary> One kind of item as the content describes it </summary>
public class ItemData : DatabaseEntry
{
    public ItemCategory Category;
    /// <summary> Its worth in coins </summary>
    public int BasicPrice;
    /// <summary> The player's level from which the item is traded </summary>
    public int Level = 1;
    /// <summary> Takes no room in the storage </summary>
    public bool Weightless;
    /// <summary> The quest that unlocks the item, or -1 </summary>
    public int QuestRequired = -1;
    public List<string> Tags = new List<string>();

    public bool GotTag(string _tag)
    {
        return Tags.Contains(_tag);
    }

    public string GetDecription(ItemDescription.Type _type)
    {
        return Language.Get(name + (_type == ItemDescription.Type.Short ? "_short" : "_desc"));
    }

    public bool QuestUnlocked(Player _player)
    {
        return QuestRequired < 0 || _player.Quests.IsPlayingOrComplete(QuestDatabase.Instance[QuestRequired]);
    }

    /// <summary> The recipe of this item among the recipes of a producer </summary>
    public ItemCraftData GetRecipe(EntityData _producer)
    {
        return _producer.GetSettings<ComponentJobQueueSettings>().RecipeList.Find(it => it.Item.id == id);
    }

    public static ItemData Create(JsonObject _data)
    {
        var data = ScriptableObject.CreateInstance<ItemData>();
        data.id = _data.Get("id", -1);
        data.name = _data.Get("name", string.Empty);
        data.Category = _data.Get("category", string.Empty).Cast(ItemCategory.None);
        data.BasicPrice = _data.Get("price", 0);
        data.Level = _data.Get("level", 1);
        data.Weightless = _data.Get("weightless", data.Category == ItemCategory.Currency);
        data.QuestRequired = _data.Get("quest", -1);
        foreach (var tag in _data.Get("tags", new JsonArray()))
            data.Tags.Add((string)tag);
        return data;
    }
}
