/*
 * Rebuilds the whole festival window on every Refresh: the status line, the rows of goods to buy,
 * the rows of the player's goods that can be loaded, and the load summary with the sell and
 * speed-up buttons. OnOpen empties the load, hooks Refresh to the clock tick and to the festival
 * entity's reward event, and draws once; OnClose removes both hooks. Buying and loading go through
 * Act, which applies the change and then redraws. The `loaded` list is the only state the window
 * keeps between redraws.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The festival market, opened by a tap on the festival: the goods on sale to buy, and the player's
/// goods to load for a sale (up to MaxBuyItemsCount kinds), whose coins come after the wait.
/// </summary>
public class UIFestival : WindowBase
{
    [SerializeField] private Text info;
    [SerializeField] private GUIList goods;
    [SerializeField] private GUIList storage;
    [SerializeField] private Text load;
    [SerializeField] private Button sell;
    [SerializeField] private Button speedUp;
    [SerializeField] private Button closeButton;

    /// <summary>
    /// Goods picked for the next sale. Each one's count is fixed when it is picked, and an item id
    /// appears at most once because Refresh offers no load button for ids already here.
    /// </summary>
    private readonly List<Item> loaded = new List<Item>();

    private static FestivalManager Festival => FestivalManager.Instance;

    protected override void Awake()
    {
        base.Awake();
        sell.onClick.AddListener(Sell);
        speedUp.onClick.AddListener(SpeedUp);
        closeButton.onClick.AddListener(Close);
    }

    public override void OnOpen()
    {
        // The load starts empty on each opening, so goods picked before a close are not carried
        // over.
        loaded.Clear();
        Clocks.OnTick += Refresh;
        // OnClose removes the handler from the same entity; the two calls must stay paired.
        Player.Current.Entities.GetEntity<EntityFestival>().OnRewardTaken += Refresh;
        Refresh();
    }

    public override void OnClose()
    {
        Clocks.OnTick -= Refresh;
        Player.Current.Entities.GetEntity<EntityFestival>().OnRewardTaken -= Refresh;
    }

    private void Refresh()
    {
        var player = Player.Current;
        // The wait is clamped at zero, so a past NextAvailable shows 0 seconds rather than a
        // negative time.
        int wait = Mathf.Max(0, (int) (Festival.NextAvailable - Clocks.DateTimeNow).TotalSeconds);
        info.text = Festival.IsAvailable
            ? (Festival.IsPendingReward ? Language.Get("festival_reward", Festival.RewardCount.ToString()) : Language.Get("festival_open"))
            : Language.Get("festival_selling", Festival.RewardCount.ToString(), Clocks.SecToTime(wait));

        goods.Clear();
        for (int i = 0; i < Festival.Items.Count; i++)
        {
            var item = Festival.Items[i];
            // Bought goods get a null action, so UITradeRow hides their button. `item` is declared
            // inside the loop, so each lambda buys its own row's item.
            goods.GetItem<UITradeRow>().Init((i + 1).ToString(), item.IsBought ? Language.Get("festival_sold", item.Data.name, item.Count.ToString()) : Language.Get("festival_buy", item.Data.name, item.Count.ToString(), Festival.GetBuyPrice(item).Count.ToString()),
                item.IsBought ? (Action) null : () => Act(() => Festival.Buy(item)));
        }

        storage.Clear();
        foreach (var data in ItemDatabase.instance.entries)
        {
            // The offer is capped by the festival's limit: with 30 owned and a limit of 20, the
            // row offers 20.
            int count = Mathf.Min(player.Items.ItemCount(data.id), Festival.GetMaxBuyCount(data));
            // While the sale's wait runs, every entry is skipped, so the storage list stays empty.
            if (data.Category == ItemCategory.Currency || count <= 0 || !Festival.IsAvailable)
                continue;
            var entry = new Item(data, count);
            // Loading is refused once MaxBuyItemsCount kinds are loaded or this id is already in
            // the load.
            bool canLoad = loaded.Count < Festival.MaxBuyItemsCount && !loaded.Exists(_i => _i.id == data.id);
            storage.GetItem<UITradeRow>().Init(data.name, Language.Get("festival_sell", data.name, count.ToString(), Festival.GetSellPrice(entry).Count.ToString()),
                canLoad ? () => Act(() => loaded.Add(entry)) : (Action) null);
        }

        int price = 0;
        var names = new List<string>();
        foreach (var item in loaded)
        {
            price += (int) Festival.GetSellPrice(item).Count;
            names.Add(item.Data.name + " x" + item.Count);
        }
        // Shows the load summary if anything is loaded, otherwise nothing while the festival is
        // open, or the speed-up price while it waits.
        load.text = loaded.Count > 0 ? Language.Get("festival_load", string.Join(", ", names), price.ToString(), Clocks.SecToTime(Festival.GetWaitTime(loaded)))
            : Festival.IsAvailable ? string.Empty : Language.Get("festival_speedup", Festival.SpeedPrice.ToString());
        sell.gameObject.SetActive(loaded.Count > 0 && Festival.IsAvailable);
        speedUp.gameObject.SetActive(!Festival.IsAvailable);
    }

    private void Act(Action _action)
    {
        // The redraw after the action shows the result, for example a bought item's row turning
        // into a sold row.
        _action();
        Refresh();
    }

    /// <summary> Ends the sale's wait now for SpeedPrice gems </summary>
    private void SpeedUp()
    {
        Payment.Pay(new Item(ItemDatabase.instance.bankCurrencyId, Festival.SpeedPrice), StatisticTag.RECIPE_SPEEDUP, () =>
        {
            Festival.SpeedUp();
            // The festival's own wait ends with it
            Player.Current.Entities.GetEntity<EntityFestival>().GetData<Mimenia.SDK.Entities.ComponentJobQueueData>().ClearJobs();
            Refresh();
        }, null, gameObject);
    }

    private void Sell()
    {
        // The load is kept when Sell returns false, so the player can try the same load again.
        if (Festival.Sell(loaded))
            loaded.Clear();
        Refresh();
    }
}
