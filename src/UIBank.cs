using System.Text;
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
    [SerializeField] private Text bundles;
    [SerializeField] private Button buyButton;
    [SerializeField] private Button closeButton;

    public BankPage Page { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        buyButton.onClick.AddListener(Buy);
        closeButton.onClick.AddListener(Close);
    }

    /// <summary> Opens the bank on the page of the currency </summary>
    public static void ShowPage(int _itemId, StatisticTag _tag)
    {
        var bank = GUIManager.Instance.GetWindow<UIBank>();
        bank.Page = new BankPage(_itemId);
        bank.Open();

        bank.title.text = bank.Page.Title;
        var text = new StringBuilder();
        foreach (var good in bank.Page.Bundles)
            text.AppendLine(good._tag + ": " + good.amount + " " + bank.Page.Title + " - " + good.price);
        bank.bundles.text = text.ToString();
        bank.buyButton.gameObject.SetActive(bank.Page.Bundles.Count > 0);
    }

    /// <summary> Buys the first bundle of the page; the store grants it when paid </summary>
    private void Buy()
    {
        IAPWrapper.Purchase(Page.Bundles[0].ShopTag);
    }
}
