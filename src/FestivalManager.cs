/*
 * Runs a festival trade stall with two sides. The player buys from a short list of flagged offer
 * items, and items the player sells turn into a pending coin reward. Selling starts a job on the
 * EntityFestival whose length comes from the WaitTime formula. A one-second coroutine raises
 * OnAvailable once NextAvailable passes, and the entity then claims the coins through GetReward.
 * Offers are regenerated at restock hours, either by the RefreshImport coroutine or on save and
 * load. The festival field is assigned only in Player_OnAfterLoaded, so buying, selling and
 * IsAvailable depend on that having run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using UnityEngine;

public class FestivalManager : MonoBehaviour
{
    /// <summary>
    /// Outcome of CanBuy; checks run in the order list membership, storage space, then money, so
    /// only the first failure is reported.
    /// </summary>
    public enum Result
    {
        Success,
        NotInTheList,
        NotEnoughSpace,
        NotEnoughMoney,
    }

    /// <summary>
    /// Shop entry that also records whether it was bought; the flag travels under key "b" next to
    /// the base item fields and defaults to false when absent.
    /// </summary>
    public class ItemFlagged : Item
    {
        public bool IsBought;

        public ItemFlagged(int id, int pCount) : base(id, pCount) { }

        public ItemFlagged(Item _item) : base(_item) { }

        public ItemFlagged(ItemData _data, int _count) : base(_data, _count) { }

        public ItemFlagged(JsonObject jData) : base(jData) => IsBought = jData.Get("b", false);

        public override JsonObject Serialize()
        {
            JsonObject json = base.Serialize();
            json["b"] = IsBought;
            return json;
        }
    }

    [Tooltip("Ключ для сохранения.")]
    public string SaveKey = "festival";
    [Tooltip("Товары, которые будут включены в список при первой генерации")]
    public Item[] FirstGenerationItems;
    [Tooltip("Количество предметов, которые можно купить")]
    public int SellItemsCount = 4;
    [Tooltip("Максимальное количество предметов, которые можно продать.")]
    public int MaxBuyItemsCount = 4;
    [Tooltip("Уровень, с которого будет доступен фестиваль")]
    public int Level = 1;
    [SerializeField, Tooltip("Коэффициент покупки предмета")]
    private float buyKoef = 1.1f;
    [SerializeField, Tooltip("Коэффициент продажи предмета")]
    private float sellKoef = 0.9f;
    [SerializeField, Tooltip("Коэффициент покупки инструмента")]
    private float toolBuyKoef = 5;
    [SerializeField, Tooltip("Коэффициент продажи инструмента")]
    private float toolSellKoef = 4;
    [Tooltip("Формула для нахождения времени продажи загруженных товаров. p - общая выручка с продажи товаров, l - уровень игрока")]
    public Expression WaitTime = new Expression("round(p / (1 + 0.1 * l)) * 30");
    [Tooltip("Часы обновления товаров")]
    public int[] RestockHours;
    [Tooltip("количество рубинов для ускорения")]
    public int SpeedPrice = 5;

    /// <summary>
    /// End of the current sale wait; it is written to the save only while still in the future.
    /// </summary>
    public DateTime NextAvailable = Clocks.DateTimeNow;

    private EntityFestival festival;

    /// <summary>
    /// Distinct item types from the most recent sale, rebuilt by each Sell and saved as ids under
    /// "rl".
    /// </summary>
    private List<ItemData> itemsSelling = new List<ItemData>();

    public event Action OnAvailable;

    public static event Action OnFestivalStart;

    /// <summary>
    /// Created lazily by Items, so it can still be null when OnSerialize checks it.
    /// </summary>
    protected List<ItemFlagged> items;

    private Coroutine routine;
    private Coroutine refreshRoutine;
    /// <summary>
    /// Kept so OnDestroy can unsubscribe the same delegate that Awake added.
    /// </summary>
    private Action<Player> onLevelUp;
    private int closestHour;
    /// <summary>
    /// Stays true until the first generation has used FirstGenerationItems; it is saved only once
    /// false, so the mere presence of "isfirst" on load means false.
    /// </summary>
    private bool isFirst = true;

    public static FestivalManager Instance { get; set; }

    public List<ItemFlagged> Items => items ?? (items = new List<ItemFlagged>(SellItemsCount));

    public bool IsAvailable => !festival.GotJob();

    private void StartFestival()
    {
        if (!IsAvailable)
            return;

        // Both the deadline and the entity job take their duration from the whole accumulated
        // RewardCount, not only the latest sale.
        NextAvailable = Clocks.DateTimeNow.AddSeconds(GetWaitTimeForReward());
        festival.StartJob(GetWaitTimeForReward());
        StartTimer();
        OnFestivalStart.Execute();
    }

    /// <summary>
    /// Previews the wait for a prospective sale. For example, sell prices 20 and 30 give p = 50; at
    /// level 5 the default formula gives round(50 / 1.5) * 30 = 33 * 30 = 990 seconds.
    /// </summary>
    public int GetWaitTime(IList<Item> _items)
    {
        int sum = 0;
        for (int i = _items.Count - 1; i >= 0; i--)
            sum += (int)GetSellPrice(_items[i]).Count;
        return GetWaitTimeForReward(sum);
    }

    private int GetWaitTimeForReward() => GetWaitTimeForReward(RewardCount);

    private int GetWaitTimeForReward(int cost)
    {
        int time = (int)WaitTime.Evaluate(new Expression.Arg("p", cost), new Expression.Arg("l", Player.Current.level));
        // Clamped to at least one second, so a zero or negative formula result still starts a real
        // job.
        return Mathf.Max(1, time);
    }

    public bool IsPendingReward => RewardCount > 0;
    public int RewardCount { get; set; }

    private void StartTimer()
    {
        // Prevents a second timer while one is running and skips starting one when the deadline
        // has already passed.
        if (NextAvailable > Clocks.DateTimeNow && routine == null)
            routine = StartCoroutine(Timer());
    }

    private IEnumerator Timer()
    {
        // Waiting one frame first keeps OnAvailable from being raised inside the StartTimer call.
        yield return null;
        WaitForSeconds waiter = new WaitForSeconds(1f);
        while (NextAvailable > Clocks.DateTimeNow)
            yield return waiter;
        routine = null;
        OnAvailable.Execute();
    }

    public int GetMaxBuyCount(ItemData _item)
    {
        if (!_item)
            return 0;
        switch (_item.Category)
        {
            case ItemCategory.None:
                return 0;
            case ItemCategory.Resource:
                return 5;
            default:
                return 3;
        }
    }

    protected int GetSellCount(ItemData _item)
    {
        // Items above the player's level and weightless items are never offered.
        if (!_item || _item.Level > Player.Current.level || _item.Weightless)
            return 0;
        switch (_item.Category)
        {
            case ItemCategory.None:
            case ItemCategory.Currency:
            case ItemCategory.Unique:
                return 0;
            case ItemCategory.Tool:
                return 1;
            default:
                // The quantity grows with the player's lead over the item level, using integer
                // division. For example, player level 10 and item level 3 give 1 + 7 / 3 = 3, kept
                // within 1 to 5.
                return Mathf.Clamp(1 + (Player.Current.level - _item.Level) / 3, 1, 5);
        }
    }

    /// <summary>
    /// The price in basic currency is BasicPrice times the buy factor times the count, rounded and
    /// at least 1. Tools use toolBuyKoef and everything else uses buyKoef; for example, BasicPrice
    /// 10, count 3 and factor 1.1 give 33.
    /// </summary>
    public Item GetBuyPrice(Item _item) =>
        new Item(ItemDatabase.instance.basicCurrencyId, Mathf.Max(1, Mathf.RoundToInt(_item.Data.BasicPrice *
                                                                                      (_item.Category == ItemCategory.Tool ? toolBuyKoef : buyKoef) *
                                                                                      (int)_item.Count), (int)_item.Count));

    /// <summary>
    /// This uses the same formula with the sell factors. For example, BasicPrice 10, count 3 and
    /// sellKoef 0.9 give 27, against 33 to buy the same stack.
    /// </summary>
    public Item GetSellPrice(Item _item) =>
        new Item(ItemDatabase.instance.basicCurrencyId, Mathf.Max(1, Mathf.RoundToInt(_item.Data.BasicPrice *
                                                                                      (_item.Category == ItemCategory.Tool ? toolSellKoef : sellKoef) *
                                                                                      (int)_item.Count), (int)_item.Count));

    public Result CanBuy(ItemFlagged _item)
    {
        if (!Items.Contains(_item))
            return Result.NotInTheList;
        Item price = GetBuyPrice(_item);
        if (!Player.Current.Items.CanAddItem(_item.id, (int)_item.Count, ProcessMethod.Reject))
            return Result.NotEnoughSpace;
        if (!Player.Current.Items.CanRemoveItem(price))
            return Result.NotEnoughMoney;
        return Result.Success;
    }

    /// <summary>
    /// Without _forced, failed checks send the player elsewhere and return false at once. Missing
    /// money opens Payment with a callback that repeats Buy as forced, and missing space opens
    /// storage extension.
    /// </summary>
    public bool Buy(ItemFlagged _item, bool _forced = false)
    {
        Item price = GetBuyPrice(_item);

        if (!_forced)
        {
            switch (CanBuy(_item))
            {
                case Result.NotEnoughMoney:
                    Payment.Pay(price, StatisticTag.OutJob, () => Buy(_item, true), null, festival.MapObject);
                    return false;
                case Result.NotEnoughSpace:
                    UIStorage.Extend(_item);
                    return false;
                case Result.NotInTheList:
                    return false;
            }
        }

        // A forced call reaches here without running CanBuy.
        Player.Current.Items.AddItem(_item, festival.MapObject, StatisticTag.OutJob, ProcessMethod.Reject);
        Player.Current.Items.RemoveItem(price, festival.MapObject, StatisticTag.OutJob);

        // The entry stays in Items; only its flag marks it as bought.
        _item.IsBought = true;
        return true;
    }

    public bool CanSell(Item _item) => Player.Current.Items.CanRemoveItem(_item);

    public bool CanSell(IList<Item> _item)
    {
        if (_item.Count == 0)
            return false;
        List<Item> merged = PlayerItems.AddItemsToListWithoutDuplicates(_item);
        foreach (Item item in merged)
            if (!CanSell(item))
                return false;
        return true;
    }

    [NotNull]
    public List<ItemData> ItemsSelling => itemsSelling;

    /// <summary>
    /// Each item is removed and its sell price added to RewardCount. Because the reward
    /// accumulates, any unclaimed reward from an earlier sale is added into the new one.
    /// </summary>
    public bool Sell(IList<Item> _items, bool _forced = false)
    {
        if (!_forced && !CanSell(_items))
            return false;

        foreach (Item item in _items)
        {
            Item price = GetSellPrice(item);
            Player.Current.Items.RemoveItem(item, festival.MapObject, StatisticTag.InJob);
            RewardCount += (int)price.Count;
        }

        itemsSelling.Clear();
        foreach (Item item in _items)
            itemsSelling.AddOnce(item.Data);

        // StartFestival returns without starting anything if a job is still running.
        StartFestival();
        return true;
    }

    public bool GetReward(Item _item)
    {
        if (!Player.Current.Items.AddItem(_item, festival.MapObject, StatisticTag.Mine, ProcessMethod.ExpandStorage))
            return false;
        return true;
    }

    /// <summary>
    /// Pays the whole RewardCount as coins, expanding storage if needed; the count is zeroed only
    /// after AddItem succeeds, so a failed add leaves the reward pending.
    /// </summary>
    public bool GetReward()
    {
        Item item = new Item(Player.Current.Items.Coins.id, RewardCount);
        if (!Player.Current.Items.AddItem(item, festival.MapObject, StatisticTag.Mine, ProcessMethod.ExpandStorage))
            return false;
        RewardCount = 0;
        return true;
    }

    public bool GotReward() => RewardCount > 0;

    /// <summary>
    /// Ends the wait at once; OnAvailable fires here only if a timer coroutine was running.
    /// </summary>
    public void SpeedUp()
    {
        if (NextAvailable < Clocks.DateTimeNow)
            return;
        NextAvailable = Clocks.DateTimeNow;
        if (routine != null)
        {
            StopCoroutine(routine);
            routine = null;
            OnAvailable.Execute();
        }
    }

    public void GenerateItems()
    {
        // The first run fills the list from FirstGenerationItems; later runs start with one random
        // Offers item at or below the player's level, if one exists.
        Items.Clear();

        if (isFirst)
        {
            isFirst = false;

            foreach (Item item in FirstGenerationItems)
                AddItem(new ItemFlagged(item));
        }
        else
        {
            ItemData offer = ItemDatabase.instance.getByCategory(ItemCategory.Offers)
                                                 .FindAll(item => item.Level <= Player.Current.level)
                                                 .GetRandom();
            if (offer != null)
                AddItem(new ItemFlagged(offer, 1));
        }
        // Candidates are every non-tool item that GetSellCount allows, each at its computed
        // quantity. They are drawn at random without repeats until SellItemsCount is reached or
        // GetRandom returns null.
        List<Item> candidates = new List<Item>(ItemDatabase.instance.entries.Count);

        foreach (ItemData itemData in ItemDatabase.instance.entries)
        {
            int sell = GetSellCount(itemData);
            if (sell > 0 && itemData.Category != ItemCategory.Tool)
                candidates.Add(new Item(itemData, sell));
        }

        while (Items.Count < SellItemsCount)
        {
            Item rand = candidates.GetRandom();
            if (rand == null)
                break;
            candidates.Remove(rand);
            if (!AddItem(new ItemFlagged(rand)))
                break;
        }
    }

    private bool AddItem(ItemFlagged _item)
    {
        // Enforces the SellItemsCount cap, so extra FirstGenerationItems are dropped.
        if (Items.Count >= SellItemsCount)
            return false;
        Items.Add(_item);
        return true;
    }

    /// <summary>
    /// Returns null, writing nothing, for a non-current player or one below the unlock Level.
    /// </summary>
    private JsonObject OnSerialize(Player _player)
    {
        if (!_player.IsCurrent() || _player.level < Level)
            return null;
        JsonObject json = new JsonObject();
        if (NextAvailable > Clocks.DateTimeNow)
            json["t"] = NextAvailable.ToBinary();
        // If any restock hour has been reached, the list is regenerated before it is written.
        foreach (int t in RestockHours)
        {
            if (_player.IsTimeReachedNow(t))
            {
                GenerateItems();
                break;
            }
        }
        if (items != null && items.Count > 0)
        {
            JsonArray savedItems = new JsonArray(items.Count);
            foreach (Item item in items)
                savedItems.Add(item.Serialize());
            json["g"] = savedItems;
        }
        json["r"] = RewardCount;

        JsonArray sellingIds = new JsonArray(itemsSelling.Count);
        foreach (ItemData i in itemsSelling)
            sellingIds.Add(i.id);
        json["rl"] = sellingIds;
        if (!isFirst)
            json["isfirst"] = isFirst;

        return json;
    }

    /// <summary>
    /// The deadline falls back to now when "t" is missing, which is the case whenever the wait had
    /// already ended at save time.
    /// </summary>
    private void OnDeserialize(Player _player, JsonObject _jsonObject)
    {
        itemsSelling.Clear();
        if (!_player.IsCurrent())
            return;
        if (routine != null)
        {
            StopCoroutine(routine);
            routine = null;
        }
        NextAvailable = _jsonObject != null && _jsonObject.ContainsKey("t") ? DateTime.FromBinary(_jsonObject.Get("t", 0L)) : Clocks.DateTimeNow;
        if (_player.level < Level)
            return;
        if (_jsonObject != null && _jsonObject.ContainsKey("isfirst"))
            isFirst = false;

        // If any restock hour passed while offline, the saved offers are discarded and a fresh
        // list is generated.
        bool clear = false;
        foreach (int t in RestockHours)
        {
            if (_player.IsTimeReachedOffline(t))
            {
                clear = true;
                break;
            }
        }
        if (!clear && _jsonObject != null)
        {
            Items.Clear();
            JsonArray savedItems = _jsonObject.Get<JsonArray>("g", null);
            if (savedItems != null)
                foreach (JsonObject item in savedItems)
                    Items.Add(new ItemFlagged(item));

        }
        else
            GenerateItems();
        RewardCount = _jsonObject.Get("r", 0);

        JsonArray sellingIds = _jsonObject.Get<JsonArray>("rl", null);
        if (sellingIds != null)
            foreach (object o in sellingIds)
            {
                // Ids whose lookup yields no ItemData are skipped.
                ItemData itemData = ItemDatabase.instance[o.Cast(-1)];
                if (itemData)
                    itemsSelling.Add(itemData);
            }
        TryCall();
        // Restarts the restock watcher from the closest restock hour, stopping any previous one so
        // only one runs.
        closestHour = Clocks.GetClosestHour(Instance.RestockHours);
        if (refreshRoutine != null)
            StopCoroutine(refreshRoutine);
        refreshRoutine = StartCoroutine(RefreshImport(closestHour));
    }


    /// <summary>
    /// Either resumes the wait timer, or, when the stall is free, ensures an offer list exists and
    /// announces availability.
    /// </summary>
    private void TryCall()
    {
        if (NextAvailable > Clocks.DateTimeNow)
            StartTimer();
        else
        {
            if (Items == null || Items.Count == 0)
                GenerateItems();
            OnAvailable.Execute();
        }
    }

    /// <summary>
    /// Registers the singleton and the save hooks.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        if (!string.IsNullOrEmpty(SaveKey))
            PlayerData.SerializationSubscribe(SaveKey, OnSerialize, OnDeserialize);

        OnAvailable.Execute();

        Player.OnAfterLoaded += Player_OnAfterLoaded;
        // Offers are generated and availability announced exactly when the player reaches the
        // unlock Level.
        Player.OnLevelUp += onLevelUp = _player =>
        {
            if (_player.level == Level)
            {
                GenerateItems();
                TryCall();
            }
        };
    }

    private void Player_OnAfterLoaded(Player _player, bool _firstLoad)
    {
        festival = Player.Current.Entities.GetEntity<EntityFestival>();
        if (festival == null)
            Debug.LogError("Festival not found");
    }

    /// <summary>
    /// Polls every second; once the target hour is reached it regenerates the offers and moves on
    /// to the next closest restock hour.
    /// </summary>
    public IEnumerator RefreshImport(int closestHour)
    {
        WaitForSeconds sec = new WaitForSeconds(1f);
        while (true)
        {
            if (Player.Current.IsTimeReachedNow(closestHour))
            {
                GenerateItems();
                closestHour = Clocks.GetClosestHour(RestockHours);
            }
            yield return sec;
        }
    }

    /// <summary>
    /// Undoes every subscription that Awake made.
    /// </summary>
    private void OnDestroy()
    {
        if (!string.IsNullOrEmpty(SaveKey))
            PlayerData.SerializationUnsubscribe(SaveKey);
        Player.OnAfterLoaded -= Player_OnAfterLoaded;
        Player.OnLevelUp -= onLevelUp;
    }
}
