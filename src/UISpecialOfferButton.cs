/*
 * Button for the current special offer: it shows while SpecialOffers reports an offer, hides when
 * the offer ends, and picks its icon by the offer's currency. A new offer also opens the offer
 * window, as a click does. While enabled, each clock tick updates the countdown, which switches to
 * a per-second display with a different color and particles during the last seconds.
 */
using Mimenia.SDK.IAP;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;

public class UISpecialOfferButton : MonoBehaviour
{
    public Button Button;

    [Header("Timer")]
    public Text Timer;
    
    [Header("Icon")] public Image Icon;
    public Sprite IconGems;
    public Sprite IconCoins;

    [Header("Last Seconds")] [Tooltip("Длительность \nПоследних секунд\n таймера")]
    public int LastSecondsLength = 600;

    [Tooltip("Количесто партиклей, выпускаемых каждую секунду в конце таймера")]
    public int LastSecondsEmit = 3;

    [Tooltip("Эффект, проигрываемый на последних секундах таймера")]
    public ParticleSystem LastSecondsEffect;

    public Color ColorNormal;
    public Color ColorLastSeconds;

    /// <summary>
    /// -1 forces the next tick to rewrite the minute text.
    /// </summary>
    private int lastMinute = -1;

    private void Awake()
    {
        SpecialOffers.OnOfferBegin += OnOfferBegin;
        SpecialOffers.OnOfferRefresh += OnOfferRefresh;
        SpecialOffers.OnOfferEnd += OnOfferEnds;

        Button.onClick.AddListener(() => GUIManager.Instance.OpenWindow<UISuperOfferInterface>());

        // Syncs with state present at creation; an offer already running also opens the offer
        // window through OnOfferBegin.
        if (SpecialOffers.Offer != null) OnOfferBegin(SpecialOffers.Offer, SpecialOffers.Timeout);
        else OnOfferEnds(0);
    }

    private void OnDestroy()
    {
        SpecialOffers.OnOfferBegin -= OnOfferBegin;
        SpecialOffers.OnOfferRefresh -= OnOfferRefresh;
        SpecialOffers.OnOfferEnd -= OnOfferEnds;
    }

    private void OnEnable()
    {
        Clocks.OnTick += ClockTick;
    }

    private void OnDisable()
    {
        Clocks.OnTick -= ClockTick;
    }

    private void OnOfferBegin(OfferType _offerType, long _l)
    {
        OnOfferRefresh(_offerType, _l);
        GUIManager.Instance.OpenWindow<UISuperOfferInterface>();
    }

    private void OnOfferRefresh(OfferType _offerType, long _l)
    {
        gameObject.SetActive(true);
        Icon.sprite = _offerType.myCurrency == ItemDatabase.instance.bankCurrencyId ? IconGems : IconCoins;

        // Reset so the following ClockTick rewrites the text at once.
        lastMinute = -1;

        ClockTick();
    }

    private void OnOfferEnds(long _l)
    {
        gameObject.SetActive(false);
    }

    private void ClockTick()
    {
        if (SpecialOffers.Offer == null) return;

        var seconds = (int)(SpecialOffers.Timeout - Clocks.time);

        // With LastSecondsLength 600, 599 seconds left switches to the last-seconds color, shows
        // every second and emits LastSecondsEmit particles on each tick.
        if (seconds < LastSecondsLength)
        {
            lastMinute = -1;
            LastSecondsEffect.Emit(LastSecondsEmit);
            Timer.color = ColorLastSeconds;
            Timer.text = Clocks.SecToTime(seconds);
        }
        else
        {
            Timer.color = ColorNormal;
            // Minutes are rounded up and the text changes only when that minute changes: 3601
            // seconds gives 61 and shows 3660 seconds until 3600 remain.
            var _min = Mathf.CeilToInt(seconds / 60f);
            if (_min != lastMinute)
            {
                lastMinute = _min;
                Timer.text = Clocks.SecToTime(60f * lastMinute);
            }
        }
    }
}
