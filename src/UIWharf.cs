using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The wharf's order board, opened by a tap on the wharf or its ship: the orders with their goods and
/// rewards, a fill button for each open order, and the ship's state with a speed-up while it is away.
/// </summary>
public class UIWharf : WindowBase
{
    [SerializeField] private Text info;
    [SerializeField] private GUIList orders;
    [SerializeField] private Button speedUp;
    [SerializeField] private Button closeButton;

    private EntityWharf wharf;

    protected override void Awake()
    {
        base.Awake();
        speedUp.onClick.AddListener(SpeedUp);
        closeButton.onClick.AddListener(Close);
    }

    protected override bool TryOpen()
    {
        return Sender is EntityWharf;
    }

    public override void OnOpen()
    {
        wharf = (EntityWharf) Sender;
        wharf.OnGenerate += Refresh;
        wharf.OnShipSend += Refresh;
        Clocks.OnTick += Refresh;
        Refresh();
    }

    public override void OnClose()
    {
        wharf.OnGenerate -= Refresh;
        wharf.OnShipSend -= Refresh;
        Clocks.OnTick -= Refresh;
    }

    private void Refresh()
    {
        bool away = !wharf.IsTask && wharf.SecondsTillArrival > 0;
        info.text = wharf.IsTask ? Language.Get("wharf_in", Clocks.SecToTime(wharf.SecondsTillArrival))
            : away ? Language.Get("wharf_away", Clocks.SecToTime(wharf.SecondsTillArrival)) : Language.Get("wharf_coming");
        speedUp.gameObject.SetActive(away);

        orders.Clear();
        for (int i = 0; i < wharf.Requests.Length; i++)
        {
            var request = wharf.Requests[i];
            var asked = new List<string>();
            foreach (var item in request.Items)
                asked.Add(item.Data.name + " " + wharf.Player.Items.ItemCount(item.id) + "/" + item.Count);
            var rewards = new List<string>();
            foreach (var item in request.Quest.Rewards)
                rewards.Add(request.Quest.IsHidden(item) ? "?" : item.Data.name + " x" + item.Count);
            string text = string.Join(", ", asked) + " -> " + string.Join(", ", rewards) + (request.IsComplete ? Language.Get("order_done") : string.Empty);
            orders.GetItem<UITradeRow>().Init("order" + (i + 1), text, request.IsComplete ? (System.Action) null : () =>
            {
                wharf.Fill(request);
                Refresh();
            });
        }
    }

    /// <summary> Brings the ship back now for the gems that the time left is worth </summary>
    private void SpeedUp()
    {
        var price = new Item(ItemDatabase.instance.bankCurrencyId, GamePricing.SpeedUpPrice(wharf.SecondsTillArrival));
        Payment.Pay(price, StatisticTag.RECIPE_SPEEDUP, () =>
        {
            wharf.SpeedUp();
            Refresh();
        }, null, gameObject);
    }
}
