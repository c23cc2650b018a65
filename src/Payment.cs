/*
 * Charges item prices from Player.Current.Items and routes shortfalls to the bank or a buy dialog.
 * Pay removes an affordable price at once; a gem or coin shortfall opens the bank, and other
 * shortfalls offer to cover the missing amounts with bank currency through TryPay.
 * PurchaseShortage instead buys only the missing items into the inventory. GetHardPrice converts
 * items into that bank-currency price, and DidPaid reports a recent payment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

public static class Payment {

    static GUIManager gui
    {
        get {
            return GUIManager.Instance;
        }
    }

    public static bool DidPaid { get; private set; }

    private static Coroutine payment;

    private static void DoPay()
    {
        DidPaid = true;
        // Hosted on Player.Current because a static class cannot run coroutines; a new payment
        // restarts the 0.5-second DidPaid window.
        if (payment != null)
            Player.Current.StopCoroutine(payment);
        payment = Player.Current.StartCoroutine(PayTimeout());
    }

    private static IEnumerator PayTimeout()
    {
        yield return new WaitForSeconds(0.5f);
        DidPaid = false;
        payment = null;
    }

    /// <summary>
    /// Only a single gem or coin price is charged here; any other item goes to the list overload.
    /// </summary>
    public static void Pay(Item _items, StatisticTag _statisticTag, Action _payAcceptedFunc, Action _payDeclinedFunc, GameObject obj)
    {
        var itemsObj = Player.Current.Items;

        if (_items.id == itemsObj.Gems.id || _items.id == itemsObj.Coins.id)
        {
            var shortage = new List<Item>() { _items };

            // The whole amount is taken or nothing is: a shortfall opens the bank page for that
            // currency and declines.
            if (Player.Current.Items.CanRemoveItems(shortage))
            {
                Player.Current.Items.RemoveItems(shortage, obj, _statisticTag);
                Payment.DoPay();
                _payAcceptedFunc.Execute();
                return;
            }
            else
            {
                ShowBank(_items.id, _statisticTag);
                _payDeclinedFunc.Execute();
                return;
            }
        }
        else
        {
            List<Item> items = new List<Item>() { _items };
            Pay(items, _statisticTag, _payAcceptedFunc, _payDeclinedFunc, obj);
            return;
        }
    }

    public static void Pay(IList<Item> _items, StatisticTag _statisticTag, Action _payAcceptedFunc, Action _payDeclinedFunc, GameObject _obj)
    {
        // Repeats the single-currency rule for one-item lists, so both overloads behave alike.
        if (_items.Count == 1)
        {
            var item = _items[0];
            var itemsObj = Player.Current.Items;

            if (item.id == itemsObj.Gems.id || item.id == itemsObj.Coins.id)
            {
                var shortage = new List<Item>() { item };

                if (Player.Current.Items.CanRemoveItems(shortage))
                {
                    Player.Current.Items.RemoveItems(shortage, _obj, _statisticTag);
                    Payment.DoPay();
                    _payAcceptedFunc.Execute();
                    return;
                }
                else
                {
                    ShowBank(item.id, _statisticTag);
                    _payDeclinedFunc.Execute();
                    return;
                }
            }
        }

        // On this path DoPay is not called, so DidPaid stays as it was.
        var shortages = GetResourceShortage(_items);

        if (shortages.Count == 0)
        {
            Player.Current.Items.RemoveItems(_items, _obj, _statisticTag);
            _payAcceptedFunc.Execute();
        }
        else
        {
            var itemsObjPage = Player.Current.Items;
            // Gems are checked before coins: a price of 50 gems and 10 coins with 20 gems owned
            // opens the gem bank even if coins are also short; a coin shortfall opens the bank at
            // basicCurrencyId.
            if (shortages.Find(it => it.id == itemsObjPage.Gems.id) != null)
            {
                ShowBank(itemsObjPage.Gems.id, _statisticTag);
                _payDeclinedFunc.Execute();
                return;
            }

            if (shortages.Find(it => it.id == itemsObjPage.Coins.id) != null)
            {
                ShowBank(ItemDatabase.instance.basicCurrencyId, _statisticTag);
                _payDeclinedFunc.Execute();
                return;
            }

            GUIManager.Instance.CloseAllWindows(false);
            // The price covers only what is missing: needing 10 wood with 4 owned prices 6 wood.
            var gemPrice = new Item( ItemDatabase.instance.bankCurrency, GetHardPrice(shortages));
            Payment.ShowBuyDialog(shortages, () => TryPay(_items, gemPrice, _statisticTag, _payAcceptedFunc, _payDeclinedFunc, _obj), _payDeclinedFunc, gemPrice);
        }
    }

    private static void TryPay(IList<Item> _items, Item _price, StatisticTag _statisticTag, Action _payAcceptedFunc, Action _payDeclinedFunc, GameObject _obj)
	{
		if (Player.Current.Items.CanRemoveItem(_price))
		{
            // DidPaid is set without the DoPay timeout, so it stays true until a later DoPay timer
            // clears it.
            Payment.DidPaid = true;
            Player.Current.Items.RemoveItem(_price, _obj, _statisticTag);

             
            foreach (var item in _items)
            {
                // Only owned units are taken, capped at the price, because the shortfall was paid
                // in bank currency: needing 10 wood with 4 owned removes 4, and the Min also
                // covers holdings that changed while the dialog was open.
                int count = Mathf.Min(Player.Current.Items.ItemCount(item.id), (int)item.Count);
                Player.Current.Items.RemoveItem(item.id, count, _obj, _statisticTag);
            }

            _payAcceptedFunc.Execute();
		}
		else
		{
            // TryPay's failure opens the bank at bankCurrencyId, while TryPurchaseShortage opens
            // it at basicCurrencyId.
            ShowBank(ItemDatabase.instance.bankCurrencyId, _statisticTag);
			_payDeclinedFunc.Execute();
		}
	}

    public static void PurchaseShortage(Item _item, StatisticTag _statisticTag, Action _payAcceptedFunc, Action _payDeclinedFunc, GameObject _obj, bool _showBuyDialog = true)
    {
        PurchaseShortage(new[] { _item }, _statisticTag, _payAcceptedFunc, _payDeclinedFunc, _obj, _showBuyDialog);
    }

    public static void PurchaseShortage(IList<Item> _items, StatisticTag _statisticTag, Action _payAcceptedFunc, Action _payDeclinedFunc, GameObject _obj, bool _showBuyDialog = true)
    {
        var shortage = GetResourceShortage(_items);

        // Nothing missing means acceptance with no charge and no dialog.
        if (shortage == null || shortage.Count == 0)
        {
            _payAcceptedFunc.Execute();
        }
        else
        {
            var gemPrice = new Item(ItemDatabase.instance.bankCurrency, GetHardPrice(shortage));
            
            // Skipping the dialog charges bank currency at once.
            if (_showBuyDialog)
            {
                GUIManager.Instance.CloseAllWindows(false);
                ShowBuyDialog(shortage, () => TryPurchaseShortage(shortage, gemPrice, _statisticTag, _payAcceptedFunc, _payDeclinedFunc, _obj), _payDeclinedFunc, gemPrice);
            }
            else
            {
                TryPurchaseShortage(shortage, gemPrice, _statisticTag, _payAcceptedFunc, _payDeclinedFunc, _obj);
            }
        }
    }

    private static void TryPurchaseShortage(IList<Item> _shortage, Item _price, StatisticTag _statisticTag, Action _payAcceptedFunc, Action _payDeclinedFunc, GameObject _obj)
    {
        if (Player.Current.Items.CanRemoveItem(_price))
        {
            Payment.DidPaid = true;
            Player.Current.Items.RemoveItem(_price, _obj, _statisticTag);
            // Unlike TryPay, the missing items are added to the inventory and the original price
            // is left for the caller to spend.
            Player.Current.Items.AddItems(_shortage, null, _statisticTag, ProcessMethod.NoCheck, DisplayType.Hidden);
           _payAcceptedFunc.Execute();
        }
        else
        {
            ShowBank(ItemDatabase.instance.basicCurrencyId, _statisticTag);
            _payDeclinedFunc.Execute();
        }
    }

    private static List<Item> GetResourceShortage(IList<Item> price)
    {
        var res = new List<Item>();

        foreach (var item in price)
        {
            // Needing 10 wood with 4 owned gives 6; with 12 owned it gives -2 and the item is left
            // out, so the list holds only missing counts.
            int shortage = (int)item.Count - Player.Current.Items.ItemCount(item.id);
            if (shortage > 0)
            {
                res.Add(new Item(item.id, shortage));
            }
        }

        return res;
    }

    public static int GetHardPrice(List<Item> items)
    {
        int sum = 0;

        foreach (var item in items)
            sum += GetHardPrice(item);

        return sum;
    }

    public static int GetHardPrice(Item item)
    {
        if (item == null || item.Data == null)
            return 0;

        int alternative = 0;
        // The result is the larger of CoinPrice of the total basic value and, for categories
        // ordered at or after Supply in the enum, the count itself: 3 such items whose CoinPrice
        // is 1 cost 3.
        if (item.Category >= ItemCategory.Supply)
            alternative = (int)item.Count;

        return Mathf.Max(GamePricing.CoinPrice((int)item.Count * item.Data.BasicPrice), alternative);
    }

    public static int GetShortageHardPrice(List<Item> items)
    {
        var shortage = GetResourceShortage(items);
        return GetHardPrice(shortage);
    }

    private static void ShowBuyDialog(List<Item> _items, Action _onAccept, Action _onDecline, Item _price)
	{
        // A video offer of one unit is added for the first non-currency item; a list of only
        // currency gets none.
        var item = _items.Find(it => it.Category != ItemCategory.Currency);
		if (item != null)
		{
            // display with video option
            UIDialog.Show(Language.Get("naw_title"),
                          _onDecline, 
                          new UIDialog.Label(Language.Get("naw_text")),
                          new UIDialog.ItemList(_items),
                          new UIDialog.VideoButton(new Item(item.id, 1), "item"),
                          new UIDialog.ButtonDefault(Language.Get("naw_button"), _onAccept, false, _price));
		}
		else
		{
            // display withOUT video option
            UIDialog.Show(Language.Get("naw_title"),
                          _onDecline, 
                          new UIDialog.Label(Language.Get("naw_text")),
                          new UIDialog.ItemList(_items),
                          new UIDialog.ButtonDefault(Language.Get("naw_button"), _onAccept, false, _price));
        }
	}

    private static void RemoveItems(IList<Item> items, GameObject pObj, StatisticTag pStatisticTag)
    {
        foreach (var item in items)
        {
            // Removes the full count when owned, otherwise everything owned: needing 10 with 4
            // owned removes 4.
            int count = (int)item.Count - Player.Current.Items.ItemCount(item.id);

            if (count <= 0)
            {
                Player.Current.Items.RemoveItems(new Item[] { new Item(item.id, (int)item.Count) }, pObj, pStatisticTag);
            }
            else
            {
                Player.Current.Items.RemoveItems(new Item[] { new Item(item.id, Player.Current.Items.ItemCount(item.id)) }, pObj, pStatisticTag);
            }
        }
    }

    public static void ShowBank(int _itemId, StatisticTag _tag)
    {
        // The special offer window takes over when the running offer covers this item; otherwise
        // the bank opens at its page.
        if (SpecialOffers.Offer != null && SpecialOffers.Offer.myGood.Contains(_itemId))
        {
            WindowBase.Open<UISuperOfferInterface>();
        }
        else
        {
            UIBank.ShowPage(_itemId, _tag);
        }
    }
}
