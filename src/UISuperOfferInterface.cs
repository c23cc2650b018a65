/*
 * Window for the running special offer from SpecialOffers: it opens only while an offer exists,
 * fills price, description and item list on open, and its buy button starts the purchase of the
 * offer's good through IAPWrapper before closing. Plain offers show the old price, discount and
 * currency amount; booster offers show the booster's icon and level instead. Each clock tick
 * updates the countdown and closes the window once the offer is gone.
 */
using Mimenia.SDK;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using Mimenia.SDK.GUI;
using static Mimenia.SDK.VIP;
using UnityEngine;
using UnityEngine.UI;

public class UISuperOfferInterface : WindowBase
{
    [Header("Basics")] [SerializeField] private Button closeButton;
    [SerializeField] private Button buyNowButton;
    [SerializeField] private Text timeText;
    [SerializeField] private Text newPrice;
    [SerializeField] private Text description;

    [SerializeField] private GUIList items;

    [SerializeField] private ModeSwitcher mode;

    [Header("Discount")] [SerializeField] private GameObject oldPricePanel;
    [SerializeField] private Text oldPrice;
    [SerializeField] private Text salePercent;
    [SerializeField] private Image icon;
    [SerializeField] private Text saleValueText;

    private const string defaultDescriptionTag = "superoffer_text";

    private GameObject currentPrefab;
    private string currentBundle;

    /// <summary>
    /// Read from the shared static each time, so it can turn null while the window is open;
    /// ClockTick closes the window then.
    /// </summary>
    private OfferType myOffer
    {
        get { return SpecialOffers.Offer; }
    }

    private void BuyDiamondsNow()
    {
        if (this.myOffer != null && myOffer.myGood != null)
        {
            IAPWrapper.Purchase(myOffer.myGood.tag);
        }
        else
        {
            Debug.LogError("offer is null");
        }

        // Closes whether the purchase started or the offer was missing.
        Close();
    }

    protected override bool TryOpen()
    {
        return this.myOffer != null;
    }

    public override void OnOpen()
    {
        buyNowButton.onClick.AddListener(BuyDiamondsNow);
        closeButton.onClick.AddListener(Close);
        newPrice.text = myOffer.myGood.price;

        // Item entries are numbered from 1, and a booster entry takes the first number.
        int idx = 1;
        items.Clear(0);

        if (myOffer.myGood.Booster == BoosterType.None)
        {
            mode.Mode = 0;
            oldPrice.text = myOffer.baseGood.price;

            oldPricePanel.SetActive(true);
            salePercent.text = "-" + myOffer.sale + "%";
            description.text = defaultDescriptionTag.Localize();

            icon.sprite = ItemDatabase.instance[myOffer.myCurrency].icon;
            saleValueText.text = myOffer.myGood.amount.ToString();
        }
        else
        {
            // Fertilizer uses mode 1, any other booster mode 2, and plain offers mode 0.
            mode.Mode = myOffer.myGood.Booster == BoosterType.Fertilizer ? 1 : 2;
            var boosterSettings = GetSettings(myOffer.myGood.Booster);
            description.text = boosterSettings.Description;
            oldPricePanel.SetActive(false);

            var boosterPrefab = items.GetItem<ItemPrefab>();
            boosterPrefab.index = idx++;
            boosterPrefab.Init(boosterSettings.Icon, Color.clear,
                Language.Get("level_num", (boosterSettings.Bonuses[0].Level + 1).ToString()));
        }

        foreach (var item in myOffer.myGood.GetItems())
        {
            // In plain offers the offer currency is skipped in the list, since the icon and amount
            // above already show it.
            if (myOffer.myGood.Booster == BoosterType.None && item.id == myOffer.myCurrency)
                continue;

            var itemPrefab = items.GetItem<ItemPrefab>();
            itemPrefab.index = idx++;
            itemPrefab.Init(item.Data, Color.clear, item.Count.ToString(), true);
        }

        ClockTick();
        // Removing before adding keeps a repeated open from registering the tick handler twice.
        Clocks.OnTick -= ClockTick;
        Clocks.OnTick += ClockTick;

        base.OnOpen();
    }

    public override void OnClose()
    {
        buyNowButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();

        Clocks.OnTick -= ClockTick;

        base.OnClose();
    }

    private void ClockTick()
    {
        if (SpecialOffers.Offer == null)
        {
            Close();
            return;
        }

        // Remaining seconds until the offer's Timeout; 90 left displays SecToTime(90).
        var seconds = (int) (SpecialOffers.Timeout - Clocks.time);
        timeText.text = Clocks.SecToTime(seconds);
    }
}
