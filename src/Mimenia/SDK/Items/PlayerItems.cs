using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Items
{
    /// <summary>
    /// The player's items and storage: counts, room, changes with their statistics, and the effects
    /// of the changes, which may be held back and played later.
    /// </summary>
    public class PlayerItems : PlayerStored
    {
        public new const string NameShort = "it";
        public new const string NameFull = "Items";

        /// <summary> Items were spent: the player, the item, the count removed, the reason </summary>
        public static event Action<Player, int, int, StatisticTag> ItemsUpdatedEventGlobal;
        /// <summary> A count changed: the item, the change, the object it came from or went to, the reason </summary>
        public static event Action<int, int, GameObject, StatisticTag> OnGlobalItemsUpdate;
        /// <summary> A bank bundle was bought and granted </summary>
        public static event Action<VirtualGood> OnGlobalPurchased;
        /// <summary> The effect of a change is shown; the counters follow it </summary>
        public static event Action<OnItemUpdateStack> OnItemEffect;

        /// <summary> The effect of one change </summary>
        public class OnItemUpdateStack
        {
            public int Id;
            public int Count;
            public GameObject Object;
            public DisplayType Type;

            public OnItemUpdateStack(int _id, int _count, GameObject _obj, DisplayType _type, bool _isCounted)
            {
                Id = _id;
                Count = _count;
                Object = _obj;
                Type = _type;
            }
        }

        /// <summary> The effects held back between EffectDelayBegin and EffectDelayEnd </summary>
        public class EffectDelay
        {
            public readonly List<OnItemUpdateStack> Stack = new List<OnItemUpdateStack>();
        }

        private readonly Dictionary<int, Item> items = new Dictionary<int, Item>();
        private readonly List<EffectDelay> delays = new List<EffectDelay>();
        private int capacity;

        private static ItemDatabase Database => ItemDatabase.instance;

        public Item Coins => GetItem(Database.basicCurrencyId);
        public Item Gems => GetItem(Database.bankCurrencyId);
        public Item Experience => GetItem(Database.experienceId);

        /// <summary> The room of the storage </summary>
        public int Capacity => capacity;

        /// <summary> The room that the items take: weightless items take none </summary>
        public int StorageUsed
        {
            get
            {
                int used = 0;
                foreach (var item in items.Values)
                    used += Room(item.id, item.Count);
                return used;
            }
        }

        private static int Room(int _id, int _count)
        {
            var data = Database[_id];
            return data != null && !data.Weightless ? _count : 0;
        }

        private Item GetItem(int _id)
        {
            if (!items.TryGetValue(_id, out var item))
                items[_id] = item = new Item(_id, 0);
            return item;
        }

        public int ItemCount(int _id)
        {
            return items.TryGetValue(_id, out var item) ? item.Count : 0;
        }

        #region Storage

        public bool CanAddItem(int _id, int _count, ProcessMethod _method = ProcessMethod.Reject)
        {
            return CanAddItems(new[] { new Item(_id, _count) }, _method);
        }

        /// <summary> Reject and ExpandStorage need room for all the items; the other methods add whatever the room </summary>
        public bool CanAddItems(IList<Item> _items, ProcessMethod _method)
        {
            if (_method != ProcessMethod.Reject && _method != ProcessMethod.ExpandStorage)
                return true;
            int needed = 0;
            foreach (var item in _items)
                needed += Room(item.id, item.Count);
            return needed <= 0 || StorageUsed + needed <= capacity;
        }

        /// <summary> Raises the room of the storage by the content's step </summary>
        public void ExtendStorage()
        {
            capacity += Database.storageExtendStep;
        }

        #endregion

        #region Adding and removing

        public bool AddItem(Item _item, GameObject _obj = null, StatisticTag tag = StatisticTag.None,
            ProcessMethod _method = ProcessMethod.NoCheck, DisplayType _display = DisplayType.Normal)
        {
            return AddItems(new[] { _item }, _obj, tag, _method, _display);
        }

        public bool AddItem(int _id, int _count, GameObject _obj = null, StatisticTag tag = StatisticTag.None,
            ProcessMethod _method = ProcessMethod.NoCheck, DisplayType _display = DisplayType.Normal)
        {
            return AddItems(new[] { new Item(_id, _count) }, _obj, tag, _method, _display);
        }

        /// <summary> Adds all the items or none; with ExpandStorage a refusal opens the storage window </summary>
        public bool AddItems(IList<Item> _items, GameObject _obj, StatisticTag _tag,
            ProcessMethod _method = ProcessMethod.NoCheck, DisplayType _display = DisplayType.Normal)
        {
            if (!CanAddItems(_items, _method))
            {
                if (_method == ProcessMethod.ExpandStorage)
                    UIStorage.Extend(_items);
                return false;
            }
            foreach (var item in _items)
                Change(item.id, item.Count, _obj, _tag, _display);
            return true;
        }

        public bool CanRemoveItem(Item _item)
        {
            return ItemCount(_item.id) >= _item.Count;
        }

        /// <summary> The same item listed twice is counted once with both counts </summary>
        public bool CanRemoveItems(IList<Item> _items)
        {
            foreach (var item in AddItemsToListWithoutDuplicates(_items))
                if (!CanRemoveItem(item))
                    return false;
            return true;
        }

        public bool RemoveItem(Item _item, GameObject _obj, StatisticTag _tag, DisplayType _display = DisplayType.Normal)
        {
            return RemoveItems(new[] { _item }, _obj, _tag, _display);
        }

        public bool RemoveItem(int _id, int _count, GameObject _obj, StatisticTag _tag, DisplayType _display = DisplayType.Normal)
        {
            return RemoveItems(new[] { new Item(_id, _count) }, _obj, _tag, _display);
        }

        /// <summary> Removes all the items, or none when some are short </summary>
        public bool RemoveItems(IList<Item> _items, GameObject _obj, StatisticTag _tag, DisplayType _display = DisplayType.Normal)
        {
            if (!CanRemoveItems(_items))
                return false;
            foreach (var item in _items)
            {
                Change(item.id, -item.Count, _obj, _tag, _display);
                if (item.Count > 0)
                    ItemsUpdatedEventGlobal.Execute(Player, item.id, (int)item.Count, _tag);
            }
            return true;
        }

        private void Change(int _id, int _delta, GameObject _obj, StatisticTag _tag, DisplayType _display)
        {
            if (_delta == 0)
                return;
            var item = GetItem(_id);
            item.Count = item.Count + _delta;
            OnGlobalItemsUpdate.Execute(_id, _delta, _obj, _tag);

            var effect = new OnItemUpdateStack(_id, _delta, _obj, _display, true);
            if (delays.Count > 0)
                delays[delays.Count - 1].Stack.Add(effect);
            else
                PlayEffect(effect);

            if (_id == Database.experienceId && _delta > 0)
                PlayerExperience.Check(Player);
        }

        /// <summary> Merges the items by id into _list (a new list when none is given), copying them </summary>
        public static List<Item> AddItemsToListWithoutDuplicates(IEnumerable<Item> _items, List<Item> _list = null)
        {
            if (_list == null)
                _list = new List<Item>();
            foreach (var item in _items)
            {
                var same = _list.Find(it => it.id == item.id);
                if (same != null)
                    same.Count += item.Count;
                else
                    _list.Add(new Item(item));
            }
            return _list;
        }

        /// <summary> Grants the contents of the bank bundle of the store's product id </summary>
        public static void Purchase(string _productId)
        {
            var good = BankBundles.getBySKU(_productId) ?? BankBundles.getByTag(_productId);
            if (good == null)
            {
                Debug.LogError("Unknown product " + _productId);
                return;
            }
            Player.Current.Items.AddItems(good.GetItems(), null, StatisticTag.PURCHASE, ProcessMethod.NoCheck, DisplayType.Normal);
            OnGlobalPurchased.Execute(good);
        }

        #endregion

        #region Effects

        /// <summary> From now on the effects of the changes are held back until EffectDelayEnd </summary>
        public void EffectDelayBegin()
        {
            delays.Add(new EffectDelay());
        }

        /// <summary> Stops holding back and returns the effects held since EffectDelayBegin </summary>
        public EffectDelay EffectDelayEnd()
        {
            var delay = delays[delays.Count - 1];
            delays.RemoveAt(delays.Count - 1);
            return delay;
        }

        /// <summary> Plays the effects held back </summary>
        public void EffectDelayExecute(EffectDelay _delay)
        {
            foreach (var effect in _delay.Stack)
                PlayEffect(effect);
            _delay.Stack.Clear();
        }

        private static void PlayEffect(OnItemUpdateStack _effect)
        {
            if (_effect.Type != DisplayType.DoNotShow)
                OnItemEffect.Execute(_effect);
        }

        #endregion

        #region Saving

        public override void BeforeDeserialize()
        {
            items.Clear();
            delays.Clear();
        }

        public override JsonObject Serialize()
        {
            var list = new JsonArray();
            foreach (var item in items.Values)
                if (item.Count != 0)
                    list.Add(item.Serialize());
            return new JsonObject { { "i", list }, { "cap", capacity } };
        }

        /// <summary> A new profile starts with the content's start items and storage room </summary>
        public override void Deserialize([CanBeNull] JsonObject _data)
        {
            items.Clear();
            capacity = _data != null ? _data.Get("cap", Database.storageCapacity) : Database.storageCapacity;
            var list = _data != null ? _data.Get("i", new JsonArray()) : null;
            if (list == null)
            {
                foreach (var item in Database.startItems)
                    GetItem(item.id).Count = item.Count + ItemCount(item.id);
                return;
            }
            foreach (JsonObject data in list)
            {
                var item = new Item(data);
                GetItem(item.id).Count = item.Count;
            }
        }

        #endregion
    }
}
