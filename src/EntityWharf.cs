/*
 * Runs a map port with a board of generated orders and a ship that leaves and returns on timers.
 * Orders come from a task table. Filling one raises OnRequestComplete, and once every order is
 * done the pooled rewards are granted through a dialog. A coroutine on the view waits until
 * NextArriveTime, then either summons the ship back through ShipReturn or sends it out again;
 * IsTask tells which of the two comes next. The whole state is written to and read from JSON.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Plugins.PushNotifications;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[RequireComponent(typeof(ComponentMapObject))]
public class EntityWharf : EntityPort
{
    /// <summary>
    /// Size of each generated order set; zero makes Generate produce an empty board.
    /// </summary>
    [SerializeField] private int requestCount = 0;
    [SerializeField, Id(typeof(TaskDatabase)), Tooltip("Генератор заказов доски")]
    private int taskGenerator = 0;

    // Чем больше кораблей отправляет порт, тем дольше перезарядка.

    [SerializeField, ExpressionArgument("C", 0d, "Суммарное количество отправленных кораблей")]
    private Expression cooldownOut = new Expression("min( 60 + C * 60, 18000)");
    /// <summary>
    /// Uses the same formula as the outbound cooldown: C = 3 gives min(60 + 180, 18000) = 240
    /// seconds, and from C = 299 on the result stays at the 18000 cap.
    /// </summary>
    [SerializeField, ExpressionArgument("C", 0d, "Суммарное количество отправленных кораблей")]
    private Expression cooldownIn = new Expression("min( 60 + C * 60, 18000)");


    /// <summary>
    /// Ships sent so far, used as C in both cooldown formulas and saved under "s".
    /// </summary>
    [NonSerialized] public int SendCount = 0;
    /// <summary>
    /// Clocks.time at which the current wait ends; zero means no wait is pending.
    /// </summary>
    [NonSerialized] public long NextArriveTime = 0;

    /// <summary>
    /// ShipReturn invokes this; OnViewEnable replaces it rather than adding to it.
    /// </summary>
    public Action OnShipReturn;

    public int RequiredLevel = 1;
    public EntityPort.Request[] Requests = new EntityPort.Request[0];
    public Vehicle Vehicle { get; private set; }
    public bool IsUnlocked => Player.level >= RequiredLevel;
    public override int Level => RequiredLevel;
    /// <summary> Сколько заявок генерирует. Не учитывает очищение очереди прокачкой. </summary>
    public int RequestCount => requestCount;
    /// <summary>Ссылка на Database таблицу заказов доски.</summary>
    public TaskData TaskGenerator => TaskDatabase.instance[taskGenerator];
    /// <summary>Сколько времени уходит на отправку корабля из кулдауна.</summary>
    public int CooldownOut => cooldownOut.EvaluateToInt(new Expression.Arg("C", SendCount));
    /// <summary>Сколько времени уходит на ожидание нового корабля после кулдауна.</summary>
    public int CooldownIn => cooldownIn.EvaluateToInt(new Expression.Arg("C", SendCount));
    /// <summary> Возвращает сколько секунд до корабля. </summary>
    public int SecondsTillArrival => NextArriveTime > 0 ? Mathf.Max(0, (int)(NextArriveTime - Clocks.time)) : 0;


    public FlyingShip Ship { get; private set; }



    public event Action OnGenerate;
    public event Action<EntityPort.Request> OnRequestComplete;
    public event Action OnShipSend;
    public event Action OnGotReward;

    public bool IsAvailible => RequiredLevel <= Player.level;
    /// <summary>
    /// True while the ship is docked with orders: ShipReturn sets it and SendShip clears it. When
    /// the wait timer ends, it decides whether the ship is summoned or sent.
    /// </summary>
    public bool IsTask { get; set; }

    /// <summary>
    /// Pins the wharf in place and routes the first selection of its map object into OnSelect.
    /// </summary>
    protected override void Init()
    {
        base.Init();
        var data = GetData<ComponentMapObjectData>();
        data.IsDraggable = false;
        data.OnSelectFirst += OnSelect;
    }

    /// <summary>
    /// Only a current selection counts. Below RequiredLevel it shows the required level as floating
    /// text instead of opening the wharf window.
    /// </summary>
    public override bool OnSelect(bool isCurrent)
    {
        if (!isCurrent) return false;

        if (RequiredLevel > Player.level)
        {
            SoaringText.instance.Init(RequiredLevel);
            return false;
        }

        WindowBase.Open<UIWharf>(this);

        return true;
    }



    /// <summary> Fills the request with the player's goods; the board hears of it once it is complete </summary>
    public void Fill(EntityPort.Request _request)
    {
        _request.Quest.Fill(ViewGameObject, () => OnRequestComplete.Execute(_request));
    }

    public bool HaveCompleteQuests()
    {
        foreach (var request in Requests)
        {
            if (request.IsComplete) return true;
        }
        return false;
    }

    public event Action OnRewardTaken;

    /// <summary>
    /// Before adding anything, it checks with ProcessMethod.Reject that the merged rewards of every
    /// request fit. So on false the inventory is untouched, and the later add uses NoCheck.
    /// </summary>
    public bool TakeRewards()
    {
        List<Item> itemsSum = new List<Item>();
        foreach (var request in Requests)
        {
            PlayerItems.AddItemsToListWithoutDuplicates(request.Rewards, itemsSum);
        }
        if (!Player.Items.CanAddItems(itemsSum, ProcessMethod.Reject)) return false;

        Item exp = new Item(Player.Items.Experience.id);
        // Experience rewards of non-null requests are gathered onto one experience item and
        // dropped from the ship together with the other rewards.
        foreach (EntityPort.Request request in Requests)
        {
            if (request != null) exp += request.ExpReward;
        }
        itemsSum.Add(exp);
        Player.Items.AddItems(itemsSum, Ship.gameObject, StatisticTag.RECIPE, ProcessMethod.NoCheck, DisplayType.Drop);

        OnRewardTaken.Execute();
        return true;
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        base.Destroy(_isClearing, _removeViewObject);
    }

    /// <summary>
    /// Returns true when Requests is empty.
    /// </summary>
    public bool IsAllCompleted()
    {
        foreach (var request in Requests)
        {
            if (!request.IsComplete) return false;
        }
        return true;
    }


    /// <summary> Генерирует новый набор заявок. </summary>
    public void Generate()
    {
        // A locked wharf keeps its current orders.
        if (!IsAvailible) return;

        // Clears the wait; OnShipReturn sets a new arrival time right after calling this.
        NextArriveTime = 0;
        Requests = new EntityPort.Request[RequestCount];
        for (int i = 0; i < Requests.Length; i++)
        {
            // Each order is registered as a new quest in the player's tasks, drawn from the
            // generator table.
            QuestInfo quest = Player.Tasks.AddQuest(TaskGenerator);
            Requests[i] = new EntityPort.Request(quest);
        }
        OnGenerate.Execute();
    }

    /// <summary>
    /// Only the wait coroutine calls this, once the docked cooldown ends. SendCount rises before
    /// CooldownOut is read, so the first departure uses C = 1, which gives 120 seconds.
    /// </summary>
    private void SendShip()
    {
        SendCount++;
        NextArriveTime = Clocks.time + CooldownOut;
        Ship.ReturnTime = NextArriveTime;

        Ship.Send();

        OnShipSend?.Invoke();
        IsTask = false;

        // The restarted timer covers the outbound trip; IsTask is false by now, so its end summons
        // the ship back.
        StartWaitTimer();
    }

    /// <summary>
    /// Ends the current wait at once. Arrival becomes now, the ship hurries back with ShipReturn as
    /// its callback, and the polling coroutine stops so it cannot fire a second time. Returns false
    /// when nothing is pending.
    /// </summary>
    public bool SpeedUp()
    {
        if (SecondsTillArrival <= 0) return false;

        NextArriveTime = Clocks.time;
        if (Ship != null) Ship.SpeedUp(ShipReturn);

        StopWaitTimer();

        return true;
    }

    void StopWaitTimer()
    {
        if (waitRoutine != null && ViewObject != null) ViewObject.StopCoroutine(waitRoutine);
        waitRoutine = null;
    }

    void StartWaitTimer()
    {
        // Without a view no timer runs; OnViewEnable starts one when the view appears.
        if (ViewObject == null) return;

        // Stops any previous routine so only one wait runs at a time.
        if (waitRoutine != null) ViewObject.StopCoroutine(waitRoutine);
        waitRoutine = ViewObject.StartCoroutine(RWaitForTime());
    }

    Coroutine waitRoutine;
    IEnumerator RWaitForTime()
    {
        // Skips a frame before polling. After that the time is checked once a second, so the
        // action can trail NextArriveTime by up to a second.
        yield return null;
        WaitForSeconds waiter = new WaitForSeconds(1);
        while (Clocks.time < NextArriveTime) yield return waiter;

        // Cleared before acting because SendShip calls StartWaitTimer, which would otherwise stop
        // this still running routine.
        waitRoutine = null;
        if (!IsTask) Ship.Summon(ShipReturn);
        else SendShip();
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();
        Ship = ViewObject.GetComponentInChildren<FlyingShip>();
        // A ship that was away when saved stays away until it is due back.
        if (!IsTask) Ship.ReturnTime = NextArriveTime;

        OnGotReward += Ship.StopRewardEffect;


        if (IsAvailible)
        {
            // A wait that ended while the view was away finishes at once through Ship.SpeedUp;
            // otherwise the timer resumes.
            if (Clocks.time > NextArriveTime)
            {
                Ship.SpeedUp(ShipReturn);
            }
            else
            {
                StartWaitTimer();
            }

            // Set, not added, on every view enable, so repeated enables keep a single handler.
            OnShipReturn = () =>
            {
                // New orders are made and the docked cooldown begins. ShipReturn then sets IsTask,
                // so when this timer ends the ship is sent out.
                Generate();
                NextArriveTime = Clocks.time + CooldownIn;
                StartWaitTimer();
            };
        }

        // Added on each enable and removed in OnViewDisable, so completions grant rewards only
        // while the view exists.
        OnRequestComplete += TryTakeReward;
    }

    void TryTakeReward(EntityPort.Request _request)
    {
        // Rewards are granted only when the last outstanding request completes.
        if (IsAllCompleted())
        {
            Dictionary<int, Item> rewardsById = new Dictionary<int, Item>();
            foreach (var request in Requests)
            {
                foreach (Item item in request.Rewards)
                {
                    // Merges counts by item id: one request giving 2 and another giving 3 of the
                    // same id become one entry of 5.
                    if (rewardsById.ContainsKey(item.id))
                    {
                        Item it = rewardsById[item.id];
                        it.Count += item.Count;
                    }
                    else
                    {
                        rewardsById[item.id] = new Item(item);
                    }
                }
            }

            var items= new List<Item>();
            items.AddRange(rewardsById.Values);

            // The items are added now, but their effect is held back until the dialog's collect
            // button runs it.
            Player.Current.Items.EffectDelayBegin();
            Player.Current.Items.AddItems(items, ViewGameObject, StatisticTag.QUEST, ProcessMethod.NoCheck, DisplayType.Normal);
            var itemEffect = Player.Current.Items.EffectDelayEnd();

            UIDialog.ShowQueued(
                Language.Get("gift_default_title"),
                new UIDialog.Label(Language.Get("gift_text")),
                new UIDialog.ItemList(items, null),
                new UIDialog.ButtonBlue(Language.Get("collect"), () => Player.Current.Items.EffectDelayExecute(itemEffect))
            );

        }
    }

    public void ShipReturn()
    {
        // Plays the reward effect if any order is already filled, then runs OnShipReturn.
        if (HaveCompleteQuests()) Ship.PlayRewardEffect();

        if (OnShipReturn != null) OnShipReturn.Execute();

        // Set after OnShipReturn starts the timer. The coroutine reads IsTask only after a frame
        // and the whole cooldown.
        IsTask = true;
    }

    protected override void OnViewDisable()
    {
        // Must run before Ship is nulled, since the handler belongs to that ship instance.
        OnGotReward -= Ship.StopRewardEffect;
        OnRequestComplete -= TryTakeReward;
        Ship = null;

        StopWaitTimer();
    }

    public override JsonObject Serialize()
    {
        var data = base.Serialize();

        JsonArray reqs = new JsonArray(Requests.Length);
        foreach (var request in Requests)
        {
            reqs.Add(request.Serialize());
        }
        // Keys are r for orders, s for send count, in for the docked flag and a for arrival; a is
        // left out at zero and reads back as 0.
        data["r"] = reqs;
        data["s"] = SendCount;
        data["in"] = IsTask;

        if (NextArriveTime > 0) data["a"] = NextArriveTime;

        return data;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        NextArriveTime = JSONHelper.Get(_data, "a", 0L);
        SendCount = JSONHelper.Get(_data, "s", 0);
        IsTask = JSONHelper.Get(_data, "in", false);

        // Without saved orders a fresh set is generated, but only if the wharf is unlocked.
        JsonArray reqs = JSONHelper.Get(_data, "r", (JsonArray)null);
        if (reqs != null)
        {
            Requests = new EntityPort.Request[reqs.Count];
            for (int i = Requests.Length - 1; i >= 0; i--)
            {
                Requests[i] = new EntityPort.Request((JsonObject)reqs[i], Player);
            }
        }
        else
        {
            Requests = new EntityPort.Request[0];
            Generate();
        }
    }

    public Message PushMessage()
    {
        // Gives a notification due in the remaining seconds, or null when no arrival is pending.
        int time = SecondsTillArrival;
        if (SecondsTillArrival > 0) return new Message("port", time, "NOTIF_PORT");
        return null;
    }
}
