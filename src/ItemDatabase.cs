using System.Collections.Generic;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>
/// All the items of the game, filled from Content/items.json: the items, which are the coins,
/// gems and experience, the experience needed for each level, and the storage's room.
/// </summary>
public class ItemDatabase : ScriptableObject
{
    private static ItemDatabase _instance;

    public static ItemDatabase instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = CreateInstance<ItemDatabase>();
                _instance.Load(Content.Read("items") ?? new JsonObject());
            }
            return _instance;
        }
    }

    public List<ItemData> entries = new List<ItemData>();
    public int basicCurrencyId;
    public int bankCurrencyId;
    public int experienceId;
    /// <summary> The experience needed for each level: [n] is the total to reach level n + 2 </summary>
    public List<int> levels = new List<int>();
    public int storageCapacity;
    public int storageExtendStep;
    public List<Mimenia.SDK.Items.Item> storageExtendPrice = new List<Mimenia.SDK.Items.Item>();
    /// <summary> The items of a new profile </summary>
    public List<Mimenia.SDK.Items.Item> startItems = new List<Mimenia.SDK.Items.Item>();
    public int coinsPerGem = 1;
    public int secondsPerGem = 60;

    private readonly Dictionary<int, ItemData> byId = new Dictionary<int, ItemData>();

    public ItemData this[int _id] => byId.GetOrDefault(_id, null);

    public ItemData bankCurrency => this[bankCurrencyId];

    public List<ItemData> getByCategory(ItemCategory _category)
    {
        return entries.FindAll(it => it.Category == _category);
    }

    private void Load(JsonObject _data)
    {
        foreach (JsonObject item in _data.Get("items", new JsonArray()))
        {
            var data = ItemData.Create(item);
            entries.Add(data);
            byId[data.id] = data;
        }
        basicCurrencyId = _data.Get("coins", 0);
        bankCurrencyId = _data.Get("gems", 1);
        experienceId = _data.Get("experience", 2);
        foreach (var level in _data.Get("levels", new JsonArray()))
            levels.Add(level.Cast(0));
        var storage = _data.Get("storage", new JsonObject());
        storageCapacity = storage.Get("capacity", 0);
        storageExtendStep = storage.Get("step", 0);
        foreach (JsonObject item in storage.Get("price", new JsonArray()))
            storageExtendPrice.Add(new Mimenia.SDK.Items.Item(item));
        foreach (JsonObject item in _data.Get("start", new JsonArray()))
            startItems.Add(new Mimenia.SDK.Items.Item(item));
        var pricing = _data.Get("pricing", new JsonObject());
        coinsPerGem = pricing.Get("coinsPerGem", coinsPerGem);
        secondsPerGem = pricing.Get("secondsPerGem", secondsPerGem);
    }
}
