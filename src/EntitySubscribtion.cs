/*
 * Daily reward entity gated by the subscription booster. It shows as ready only while subscribed
 * and opens the bonus or subscribe window on first tap. It also makes the reward collectable again
 * when the booster becomes active outside loading.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;

public class EntitySubscribtion : EntityDaily
{
    /// <summary>
    /// Условия разблокировки сущности.
    /// </summary>
    public override bool IsUnlocked
    {
        get { return base.IsUnlocked && VIP.BoosterIsUnlocked(VIP.BoosterType.Subscribtion); }
    }

    /// <summary>
    /// Reports whether the base unlock rules pass, without the subscription check that IsUnlocked
    /// adds.
    /// </summary>
    public bool IsUnlockable
    {
        get
        {
            return base.IsUnlocked;
        }
    }

    protected override void Init()
    {
        base.Init();
        map.OnSelectFirst += OnSelectFirst;
        VIP.OnVIPBoosterActiveChanged += OnVIPBoosterActiveChanged;
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        base.Destroy(_isClearing, _removeViewObject);
        VIP.OnVIPBoosterActiveChanged -= OnVIPBoosterActiveChanged;
    }

    private void OnVIPBoosterActiveChanged(VIP.BoosterType _boosterType, bool _active, bool _load)
    {
        // A load replays the booster state, so the reward is made collectable again only on a live
        // activation.
        if (_active && !_load) IsCollected = false;

        if (!IsCollected)
        {
            ShowReady();

            if (_active)
            {
                map.OnObjectSelect();
            }
        }
        else
        {
            ShowCollected();
        }
    }

    /// <summary>
    /// Returns true for both windows, whichever one the subscription state picks.
    /// </summary>
    private bool OnSelectFirst(bool _b)
    {
        if (VIP.BoosterIsUnlocked(VIP.BoosterType.Subscribtion))
        {
            WindowBase.Open<UIDailyBonus>(this);
        }
        else
        {
            WindowBase.Open<UISubscribe>(this);
        }

        return true;
    }

    protected override void ShowReady()
    {
        if (VIP.BoosterIsUnlocked(VIP.BoosterType.Subscribtion))
        {
            if (anim != null)
                anim.SetBool("IsActive", true);

            base.ShowReady();
        }
        else
        {
            // Without the subscription, the entity is drawn as collected even if its reward is
            // pending.
            ShowCollected();
        }
    }

    protected override void ShowCollected()
    {
        base.ShowCollected();

        if (anim == null) return;

        // The IsActive flag mirrors the subscription, so a collected entity still animates as
        // active for subscribers.
        anim.SetBool("IsActive", VIP.BoosterIsUnlocked(VIP.BoosterType.Subscribtion));
    }
}
