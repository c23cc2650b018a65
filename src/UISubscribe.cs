/*
 * Window for the subscription booster. TryOpen finds the subscription bundle and its entity; it
 * refuses to open when either is missing or the entity is still locked, showing the required level
 * in that case. Otherwise Init fills the bonus list, the price text, the display mode and the
 * remaining-time countdown. OnOpen wires the buttons, and OnClose removes those listeners and the
 * tick handler. Subscribing buys the bundle through IAP, while unsubscribing opens the app's store
 * link.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Config;
using Mimenia.SDK.GUI;
using static Mimenia.SDK.VIP;

public class UISubscribe : WindowBase
{
    [SerializeField] private ModeSwitcher modeSwitcher = null;
    [SerializeField] private Button subscribeButton = null;
    [SerializeField] private Button unsubscribeButton = null;
    [SerializeField] private Button closeButton = null;
    [SerializeField] private Text timeText = null;
    [SerializeField] private GUIList bonusItems = null;
    [SerializeField] private Image unclickableBG = null;
    [SerializeField] private Text subscribeText = null;
    [SerializeField] private string subscribeTag = null;

    VirtualGood good;
    float openTime;

    protected override void Awake()
    {
        base.Awake();
        openTime = Time.realtimeSinceStartup + 0.1f;
    }
    protected override bool TryOpen()
    {
        if (!base.TryOpen())
            return false;
        good = BankBundles.list.Find(vg => vg.Booster == BoosterType.Subscribtion);
        if (good == null)
            return false;
        var entity = Mimenia.SDK.Player.Current.Entities.GetEntity<EntitySubscribtion>();
        if (entity == null)
            return false;
        if (!entity.IsUnlockable)
        {
            // Shows the required level as floating text instead of opening the window.
            SoaringText.instance.Init(entity.LevelRequired, 1);
            return false;
        }
        Init();
        return true;
    }
    public override void OnOpen()
    {
        base.OnOpen();
        subscribeButton.onClick.AddListener(Subscribe);
        unsubscribeButton.onClick.AddListener(Unsuscribe);
        closeButton.onClick.AddListener(Close);
    }
    public override void OnClose()
    {
        base.OnClose();
        // RemoveAllListeners clears every runtime listener on these buttons, not only the ones
        // added in OnOpen.
        subscribeButton.onClick.RemoveAllListeners();
        unsubscribeButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
        // Removing a handler that was never added leaves the event unchanged, so this is harmless
        // when Init took the inactive branch.
        Clocks.OnTick -= UpdateTimer;
    }

    private void Init()
    {
        int i = 0;
        bonusItems.Clear(0);
        if (good.Booster != BoosterType.None)
        {
            foreach (var bonus in Mimenia.SDK.VIP.GetBonuses(good.Booster))
            {
                UISubscribeItem item = bonusItems.GetItem<UISubscribeItem>(null, true);
                // Rows are numbered from 0 in the order the bonuses are returned.
                item.index = i++;
                item.Init(bonus);
            }
        }
        // The localized subscribeTag text is formatted with the bundle price.
        subscribeText.text = Language.Get(subscribeTag, good.price);

        if (Mimenia.SDK.VIP.BoosterIsUnlocked(BoosterType.Subscribtion))
        {
            modeSwitcher.SetMode("active");
            timeText.text = Clocks.SecToTime(Mimenia.SDK.VIP.GetLeftTime(BoosterType.Subscribtion));
            // The countdown is refreshed on every Clocks tick until OnClose removes the handler.
            Clocks.OnTick += UpdateTimer;
            // While active, the subscribe button is shown only when NextPeriodUnavailable is true.
            subscribeButton.gameObject.SetActive(Mimenia.SDK.VIP.NextPeriodUnavailable);
        }
        else
        {
            subscribeButton.gameObject.SetActive(true);
            // An inactive subscription shows "over" when funds were insufficient, otherwise
            // "inactive".
            modeSwitcher.SetMode(Mimenia.SDK.VIP.Instance.UnsufficientFunds ? "over" : "inactive");
        }
    }
    private void UpdateTimer()
    {
        timeText.text = Clocks.SecToTime(Mimenia.SDK.VIP.GetLeftTime(BoosterType.Subscribtion));
    }
    private void Subscribe()
    {
        // The purchase is identified by the bundle's shop tag.
        IAPWrapper.Purchase(good.ShopTag);
    }
    private void Unsuscribe()
    {
        // Unsubscribing is not done in the app; it only opens the link from BundleManager.AppLink.
        NativeTools.OpenURL(BundleManager.AppLink());
    }
    public void ShowHint(UISubscribeItem _parentItem, string _info)
    {
        var window = GUIManager.Instance.GetWindow<UIItemHint>();
        // The hint is anchored to the row that requested it.
        window.Init(null, _info, null, _parentItem.transform);
    }
    public void HideHint()
    {
        GUIManager.Instance.GetWindow<UIItemHint>().Close();
    }
}
