/*
 * A VIP bonus that refills one item up to MaxCount, adding one every Cooldown seconds. Both values
 * are evaluated from expressions of the bonus level L. On activation it restores the saved timer
 * "t", grants refills earned while away, then CheckCount starts or stops a Clocks subscription.
 * Item change events and level changes rerun that check. A static per-item registry lets
 * GetTimerInfo report the soonest running timer and the shortest cooldown across active bonuses
 * for the same item.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.VIPBonus
{
    public class BonusItem : VIP.Bonus
    {
        [Required]
        public ItemData Item = null;
        [UnityEngine.SerializeField, ExpressionArgument("L", 1d, "Уровень бонуса")]
        private Expression maxCountExp = new Expression("2+L");
        [UnityEngine.SerializeField, ExpressionArgument("L", 1d, "Уровень бонуса")]
        private Expression cooldownExp = new Expression("3600/max(L,1)");

        /// <summary>
        /// A Clocks time for the next refill, or -1 when no refill is pending.
        /// </summary>
        public long NextTimer { get; private set; } = -1;
        public int Cooldown { get; private set; }
        public int MaxCount { get; private set; }

        public override Sprite Icon => Item ? Item.icon : null;
        public override string Title => Item ? Item.name.Localize() : null;
        public override string Description { get => Item ? Item.GetDecription(ItemDescription.Type.Short) : "No item set"; }
        public override string ExtraDescription { get => Application.isPlaying ? Language.Get("BonusItem", Level.ToString(), MaxCount.ToString(), Cooldown.ToString()) : Language.Get("BonusItem", "<Level>", "<MaxCount>", "<Cooldown>"); }
        public int Count { get => Player.Current.Items.ItemCount(Item.id); }

        protected override void OnActivate(JsonObject _data)
        {
            Items.PlayerItems.OnGlobalItemsUpdate += OnItemsChanged;

            NextTimer = JSONHelper.Get<long>(_data, "t", -1);
            // The cached values must be ready before MaxCount and Cooldown are used below.
            CacheExpressions();
            TimerListAdd();

            int count = Player.Current.Items.ItemCount(Item.id);
            if (count < MaxCount)
            {
                int newCount = 0;
                // With no saved data, this is a first activation and the stock is filled at once.
                if (_data == null)
                {
                    newCount = MaxCount - count;
                }
                else
                {
                    if (NextTimer <= 0)
                    {
                        NextTimer = Clocks.time - 1;
                    }
                    // Example: MaxCount 3, count 0, Cooldown 3600, timer 5000 seconds in the past
                    // gives 1 + floor(5000/3600) = 2 items, and the timer ends up 2200 seconds
                    // ahead.
                    if (Clocks.time >= NextTimer)
                        newCount = Mathf.Min(MaxCount - count, 1 + Mathf.FloorToInt((float)(Clocks.time - NextTimer) / Cooldown));
                    // The granted refills are spent from the timer, so the next one keeps the time already waited.
                    NextTimer += (long)newCount * Cooldown;
                }
                Player.Current.Items.AddItem(Item.id, newCount, tag: StatisticTag.GameReward);
                Debug.Log($"Added {newCount} items on load");
            }
            else
            {
                // At or above the cap no refill is pending.
                NextTimer = -1;
            }
            // CheckCount keeps a future timer left over from the catch-up and subscribes it.
            CheckCount();
        }
        private void CacheExpressions()
        {
            // Both expressions are evaluated with L bound to the current bonus level.
            MaxCount = maxCountExp.EvaluateToInt(new Expression.Arg("L", Level));
            Cooldown = cooldownExp.EvaluateToInt(new Expression.Arg("L", Level));
        }
        protected override void OnLevelChanged()
        {
            CacheExpressions();
            CheckCount();
        }
        protected override void OnDeactivate()
        {
            // Removal mirrors OnActivate, so a deactivated bonus neither reacts to items nor fires
            // refills.
            Items.PlayerItems.OnGlobalItemsUpdate -= OnItemsChanged;

            Clocks.Unsubscribe(this);
            TimerListRemove();
        }

        private void OnItemsChanged(int _id, int _count, GameObject _obj, StatisticTag _tag)
        {
            // Only changes to this bonus's item trigger a recheck.
            if (_id == Item.id)
                CheckCount();
        }

        private void CheckCount()
        {
            var count = Player.Current.Items.ItemCount(Item.id);
            if (count < MaxCount)
            {
                StartTimer();
            }
            else
            {
                NextTimer = -1;
                Clocks.Unsubscribe(this);
            }
        }
        private void StartTimer()
        {
            // A timer still in the future is kept; an expired or unset one starts a full cooldown
            // from now.
            if (NextTimer <= Clocks.time)
                NextTimer = Clocks.time + Cooldown;

            // Registers AddItem with Clocks at NextTimer.
            Clocks.Subscribe(this, NextTimer, AddItem);
        }
        private void AddItem()
        {
            // The timer advances before the grant so that CheckCount schedules the following
            // refill one cooldown after this one.
            NextTimer += Cooldown;
            Player.Current.Items.AddItem(Item.id, 1, tag: StatisticTag.GameReward);
            CheckCount();
        }

        /// <summary>
        /// Shared by all instances and keyed by item id, so several bonuses for the same item are
        /// tracked together.
        /// </summary>
        private static Dictionary<int, List<BonusItem>> bonusTimers = new Dictionary<int, List<BonusItem>>();
        private void TimerListAdd()
        {
            if (!bonusTimers.TryGetValue(Item.id, out var list))
            {
                list = new List<BonusItem>();
                bonusTimers.Add(Item.id, list);
            }
            list.AddOnce(this);
        }
        private void TimerListRemove()
        {
            if (!bonusTimers.TryGetValue(Item.id, out var list))
                return;

            list.Remove(this);
            // Empty lists are dropped, so an id stays in the registry only while some bonus for it
            // is listed.
            if (list.Count == 0)
                bonusTimers.Remove(Item.id);
        }
        /// <summary>
        /// Returns false when no bonus is registered for the item. Otherwise the timer is the
        /// earliest NextTimer among bonuses subscribed to Clocks, or -1 if none are, and the
        /// cooldown is the shortest among all listed bonuses.
        /// </summary>
        public static bool GetTimerInfo(int _itemId, out long _timer, out int _cooldown)
        {
            _timer = -1;
            _cooldown = -1;
            if (!bonusTimers.TryGetValue(_itemId, out var list))
                return false;
            _timer = long.MaxValue;
            _cooldown = int.MaxValue;
            foreach (var bonus in list)
            {
                if (Clocks.IsSubscribed(bonus))
                    _timer = Math.Min(_timer, bonus.NextTimer);
                _cooldown = Mathf.Min(_cooldown, bonus.Cooldown);
            }
            if (_timer == long.MaxValue) _timer = -1;
            return true;
        }

        public override JsonObject Serialize()
        {
            JsonObject _data = new JsonObject();
            // Only the timer is saved; OnActivate reads it back from "t".
            _data["t"] = NextTimer;
            return _data;
        }
    }
}
