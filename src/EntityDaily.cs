/*
 * Implements a daily bonus that offers one reward per day and moves through a reward list over
 * successive days. Rewards come from the intro list until it has been run through once, then from
 * the default list. BonusPosition indexes the current list, and IsCollected marks today's reward
 * as taken. Setting IsCollected to true pays the reward between OnBeforeCollected and OnCollected
 * and updates the bubble and animator. SkipToNextDay runs on load or save when the player's date
 * has changed, and forced hiding is stored as the BROKEN entity state, which removes or recreates
 * the view object.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Items;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;

public class EntityDaily : Mimenia.SDK.Entities.EntityBase, IEntityHidden
{
    [SerializeField, Tooltip("Если истина - сущность будет принудительно скрыта пока значение не будет изменено вручную")]
    private bool isForcedHidden = false;
    private bool isCollected = false;

    protected Mimenia.SDK.Entities.ComponentAnimatorData anim = null;
    protected Mimenia.SDK.Entities.ComponentMapObjectData map = null;

    public int LevelRequired = 1;
    [Id(typeof(QuestDatabase))]
    public int QuestRequired = -1;

    [SerializeField]
    [ExpressionArgument("L", 1, "Уровень игрока")]
    private ItemDynamic[] bonusListIntro = new ItemDynamic[0];
    [SerializeField]
    private ItemDynamic[] bonusListDefault = new ItemDynamic[0];

    /// <summary>
    /// Starts true and becomes false in Init when the intro list is empty, in Deserialize when
    /// saved data lacks the "in" key, or when SkipToNextDay wraps past the end of a list.
    /// </summary>
    private bool useIntroList = true;

    public virtual bool IsUnlocked
    {
        get
        {
            // Проверяем, открыто ли пользователю
            return Player.level >= LevelRequired && (QuestRequired < 0 || Player.Quests.IsPlayingOrComplete(QuestDatabase.Instance[QuestRequired]));
        }
    }

    public bool IsForcedHidden
    {
        get
        {
            // The serialized isForcedHidden is only the starting value, and the live flag is
            // whether the entity state is BROKEN.
            return CurrentEntityState == Mimenia.SDK.Entities.EntityState.BROKEN;
        }
        set
        {
            if (IsForcedHidden == value)
                return;

            // Unhiding always resets the state to NONE and then recreates the view.
            CurrentEntityState = value ? Mimenia.SDK.Entities.EntityState.BROKEN : Mimenia.SDK.Entities.EntityState.NONE;

            if (value)
                ViewObjectDestroy();
            else
                ViewObjectCreate();
        }
    }

    public Item[] BonusList
    {
        get
        {
            // The item array is rebuilt on every read, with the player level passed as L and the
            // friend count as F.
            return ItemDynamic.AsItems(useIntroList ? bonusListIntro : bonusListDefault, new Expression.Arg("L", Player.level), new Expression.Arg("F", SocialManager.friends.Count));
        }
    }

    public int BonusPosition { get; private set; }

    public bool IsCollected
    {
        get
        {
            return isCollected;
        }
        set
        {
            if (IsCollected == value)
                return;

            isCollected = value;

            if (isCollected)
            {
                OnBeforeCollected.Execute();

                // The reward is granted after OnBeforeCollected and before OnCollected, so a view
                // can record the resulting item effects and replay them.
                Player.Items.AddItem(BonusList[BonusPosition], ViewGameObject, StatisticTag.BONUS, ProcessMethod.NoCheck, DisplayType.Drop);

                OnCollected.Execute();

                ShowCollected();
            }
            else
                ShowReady();
        }
    }

    public event System.Action OnBeforeCollected;
    public event System.Action OnCollected;

    public void DoCollect()
    {
        IsCollected = true;
    }

    protected override void Init()
    {
        base.Init();

        anim = GetData<Mimenia.SDK.Entities.ComponentAnimatorData>();
        map = GetData<Mimenia.SDK.Entities.ComponentMapObjectData>();

        map.IsClickableSet(this, true, 10);

        // Going through the property applies the BROKEN state and destroys the view when the flag
        // is true.
        IsForcedHidden = isForcedHidden;

        if (bonusListIntro.Length == 0)
            useIntroList = false;
    }

    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        // A hidden entity creates no view object at all, so later code may find no view.
        if (IsForcedHidden)
            return null;

        return base.ViewObjectInstantiate(_entity);
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();

        if (!IsCollected)
            ShowReady();
        else
            ShowCollected();

        // For the current player only, an unlocked and uncollected bonus selects its map object
        // through the GUI queue after 2.5 seconds.
        if(Player.IsCurrent())
        {
            if (IsUnlocked && !IsCollected)
            {
                GUIManager.Instance.CallTimeout(() =>
                {
                    GUIManager.Instance.CallInQueue(map.OnObjectSelect, false);
                }, 2.5f);
            }
        }   
    }

    protected virtual void ShowReady()
    {
        var itm = BonusList[BonusPosition];

        Bubbles.ShowCustom(this.BubbleNode, "coin", Bubbles.BDrop(itm.Data.icon));

        if (anim != null)
        {
            anim.SetBool("isReady", true);
            anim.SwitchToState("full");
        }
    }

    protected virtual void ShowCollected()
    {
        Bubbles.HideAll(this.BubbleNode, true);

        if (anim != null)
            anim.SetBool("isReady", false);
    }

    #region Save / Load
    public override JsonObject Serialize()
    {
        var data = base.Serialize();

        // When the player's date changes at the moment of saving, the day is advanced first so the
        // stored position and flag describe the new day.
        if (Mimenia.SDK.Player.Current.IsDateChangedNow)
            SkipToNextDay();

        data["cl"] = IsCollected;
        data["b"] = BonusPosition;

        // The "in" key is written only while the intro list is in use, and its absence on load
        // switches to the default list.
        if (useIntroList)
            data["in"] = true;

        return data;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);

        isCollected = JSONHelper.Get<bool>(_data, "cl");

        // Null data is treated as a fresh entity that starts on the intro list.
        useIntroList = _data == null || _data.ContainsKey("in");

        BonusPosition = JSONHelper.Get<int>(_data, "b");

        // The forced-hidden flag is applied only when the data has an "h" key; otherwise it is
        // left as it was.
        if (_data != null && _data.ContainsKey("h"))
            IsForcedHidden = JSONHelper.Get<bool>(_data, "h");

        if (Mimenia.SDK.Player.Current.IsDateChanged)
            SkipToNextDay();
    }

    public void SkipToNextDay()
    {
        // Example with a 3-item list: a collected position 1 becomes 2, and a collected position 2
        // becomes 3, which wraps to 0 and switches to the default list. An uncollected day keeps
        // its position, so the same reward is offered again. A stored position already beyond the
        // list is also reset to 0.
        if (BonusPosition >= BonusList.Length || (IsCollected && ++BonusPosition >= BonusList.Length))
        {
            BonusPosition = 0;
            useIntroList = false;
        }

        // Resetting through the property shows the ready bubble and animator state.
        IsCollected = false;
    }


    #endregion
}
