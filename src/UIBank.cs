using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items.Store;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

/// <summary> The bank: each page lists the bank bundles of one currency and buys them through the store </summary>
public class UIBank : WindowBase
{
    [SerializeField] private Text title;
    [SerializeField] private GUIList bundles;
    [SerializeField] private Button closeButton;

    public BankPage Page { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        closeButton.onClick.AddListener(Close);
    }

    /// <summary> Opens the bank on the page of the currency </summary>
    public static void ShowPage(int _itemId, StatisticTag _tag)
    {
        var bank = GUIManager.Instance.GetWindow<UIBank>();
        bank.Page = new BankPage(_itemId);
        bank.Open();

        bank.title.text = bank.Page.Title;
        bank.bundles.Clear();
        // Each bundle of the page on its own line, bought through the store, which grants it when paid
        foreach (var good in bank.Page.Bundles)
            bank.bundles.GetItem<UITradeRow>().Init(good._tag, good._tag + ": " + good.amount + " " + bank.Page.Title + " - " + good.price, () => IAPWrapper.Purchase(good.ShopTag));
    }
}
