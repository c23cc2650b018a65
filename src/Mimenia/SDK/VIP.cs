/*
 * Keeps booster levels and expiry times in static arrays indexed by BoosterType, and turns them
 * into active bonuses through per-booster BoosterSettings. Buying a virtual good that carries a
 * booster raises its level and starts a Clocks timer from the store's remaining subscription time.
 * When the timer fires, the store wrapper is re-initialised and OnTimerCompleted either restarts
 * the timer or removes the level. Player loading calls DisableAll before and EnableAll after, and
 * the "bstr" save section holds levels, timers, bonus data and the funds cooldown end.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Tools;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Purchasing;


namespace Mimenia.SDK
{
    [CreateAssetMenu(order = 1000)]
    [HideMonoScript]
    public class VIP : ScriptableObject
    {
        /// <summary>
        /// None is -1 and the rest count up from 0; those values index boosterLevels, boosterTimers
        /// and Settings.
        /// </summary>
        public enum BoosterType
        {
            None = -1,
            Multitool, Fertilizer, Subscribtion
        }

        /// <summary>
        /// Static, so levels outlive any single VIP instance; there is one entry per non-negative
        /// BoosterType value.
        /// </summary>
        private static int[] boosterLevels;
        private static long[] boosterTimers;
        /// <summary>
        /// Added to Clocks.time to set unsufficientFundsEndTime when an auto-renewing subscription
        /// is no longer active.
        /// </summary>
        [SerializeField] private long unsufficientFundsCooldown;
        private long unsufficientFundsEndTime;

        /// <summary>
        /// Array length is the largest enum value plus one: values -1, 0, 1, 2 give 3, so None
        /// takes no slot.
        /// </summary>
        static VIP()
        {
            var length = 0;
            var values = Enum.GetValues(typeof(BoosterType));
            for (var i = values.Length - 1; i >= 0; i--)
            {
                length = Mathf.Max(length, (int)values.GetValue(i) + 1);
            }
            boosterLevels = new int[length];
            boosterTimers = new long[length];
        }

        /// <summary>
        /// Formats the localization key for BoosterSettings.Description, for example
        /// "booster_Fertilizer" for Fertilizer.
        /// </summary>
        public string TagFormat = "booster_{0}";


        /// <summary> Настройки бустеров </summary>
        [ListDrawerSettings(DraggableItems = false, HideAddButton = true, HideRemoveButton = true, Expanded = true)]
        [DisableContextMenu(true, true)]
        public BoosterSettings[] Settings = new BoosterSettings[0];

        /// <summary> Список бонусов </summary>
        [ListDrawerSettings(HideAddButton = true, CustomRemoveIndexFunction = "BonusRemove", ShowItemCount = false, OnTitleBarGUI = "DrawTitlebar")]
       [LabelText("Bonuses")]
       [InlineEditor(InlineEditorModes.GUIOnly, InlineEditorObjectFieldModes.Hidden)]
        [DisableContextMenu(true, true)]
        public List<Bonus> Bonuses = new List<Bonus>();

        /// <summary>
        /// Bonus save data keyed by bonus name; OnDeserialize rebuilds it, OnSerialize updates it,
        /// and each Bonus reads it on its first Activate.
        /// </summary>
        private Dictionary<string, JsonObject> saveData = new Dictionary<string, JsonObject>();

        /// <summary> Текущий экземпляр </summary>
        public static VIP Instance { get; private set; }

        /// <summary>
        /// The last enabled VIP becomes Instance; the static helpers reach Settings and the
        /// cooldown through it.
        /// </summary>
        private void OnEnable()
        {
            Instance = this;
            Items.PlayerItems.OnGlobalPurchased += OnGoodPurches;
            Player.OnBeforeLoad += DisableAll;
            Player.OnLoaded += EnableAll;
            PlayerData.SerializationSubscribe<JsonObject>("bstr", OnSerialize, OnDeserialize, false);
        }

        /// <summary>
        /// Also drops OnIapLoaded, which OnDeserialize may have added; Instance is left set.
        /// </summary>
        private void OnDisable()
        {
            Items.PlayerItems.OnGlobalPurchased -= OnGoodPurches;
            Player.OnBeforeLoad -= DisableAll;
            Player.OnLoaded -= EnableAll;
            PlayerData.SerializationUnsubscribe("bstr");
            IAPWrapper.OnLoaded -= OnIapLoaded;
        }

        /// <summary> Покупка бустера </summary>
        private static void OnGoodPurches(VirtualGood _virtualGood)
        {
            // Goods without a booster are ignored.
            if (_virtualGood == null || _virtualGood.Booster <= BoosterType.None)
            {
                return;
            }
            if (!BoosterIsUnlocked(_virtualGood.Booster))
            {
                // A booster that is not yet unlocked gets one level, fires the change event and
                // starts its timer.
                BoosterAddLevel(_virtualGood.Booster);
                OnVIPBoosterActiveChanged.Execute(_virtualGood.Booster, true, false);
                StartTimer(_virtualGood);
            }
            else if (IAPWrapper.Instance.IsAutoRenewing(_virtualGood.ShopTag) == Result.False)
            {
                // If the booster is already unlocked and not auto-renewing, the timer restarts
                // from the store's new remaining time; any other Result leaves the running timer
                // as it is.
                StartTimer(_virtualGood);
            }
        }

        /// <summary> Получить бонус бустера </summary>
        public static T GetBonusInfo<T>(BoosterType _type, Predicate<Bonus> _predicate = null) where T : Bonus
        {
            if (Instance == null)
            {
                return null;
            }
            var settings = GetSettings(_type);
            if (settings == null)
            {
                return null;
            }
            // Returns the first bonus of type T that passes the predicate. It returns null when
            // none does, when there is no Instance, or when there are no settings.
            return (T)settings.Bonuses.Find(_t => _t is T && (_predicate == null || _predicate(_t)));
        }

        /// <summary> Получить бонусы бустера </summary>
        public static List<Bonus> GetBonuses(BoosterType _type)
        {
            if (Instance == null)
            {
                return null;
            }
            var settings = GetSettings(_type);
            if (settings == null)
            {
                return null;
            }
            // Returns the settings' own list, so changes made by the caller affect the booster.
            return settings.Bonuses;
        }

        /// <summary> Получить настройки бустера </summary>
        public static BoosterSettings GetSettings(BoosterType _type)
        {
            // Null when no Instance exists; otherwise Settings is looked up at the enum value,
            // with null as the fallback.
            return Instance?.Settings.Get((int)_type, null);
        }

        /// <summary> Событие активации бустера </summary>
        public static event Action<BoosterType, bool, bool> OnVIPBoosterActiveChanged;

        /// <summary> Время, через которое будет доступна попытка возобновления подписки в случае возникновения ошибки платежа </summary>
        public bool UnsufficientFunds
        {
            get
            {
                // True until Clocks.time reaches the end time; the -1 written by StartTimer and
                // the 0 loaded by default both read as false.
                return unsufficientFundsEndTime > Clocks.time;
            }
        }

        public static bool NextPeriodUnavailable
        {
            get
            {
                // True when subscribed but not confirmed as auto-renewing, for the bank bundle
                // bound to the Subscribtion booster.
                var bundle = BankBundles.list.Find(vg => vg.Booster == BoosterType.Subscribtion);
                return IAPWrapper.Instance.IsSubscribed(bundle.ShopTag) == Result.True && IAPWrapper.Instance.IsAutoRenewing(bundle.ShopTag) != Result.True;
            }
        }

        /// <summary> Запуск таймера </summary>
        public static void StartTimer(VirtualGood _bundle)
        {
            var index = (int)_bundle.Booster;
            // Starting a timer ends any funds cooldown, because the end time is reset first.
            Instance.unsufficientFundsEndTime = -1L;
            var duration = IAPWrapper.Instance.RemainingSubTime(_bundle.ShopTag);
            // A negative remaining time schedules nothing and leaves the stored end time
            // unchanged.
            if (duration < 0)
                return;

            // Example: at Clocks.time 1000 with 600 remaining, the timer is set for 1600, and 1600
            // is stored for saving and for GetLeftTime.
            var completeTime = Clocks.time + duration;
            Clocks.Subscribe(_bundle.Booster, completeTime, () =>
            {
				// When the timer fires, the wrapper is re-initialised before OnTimerCompleted
				// reads subscription state; with no wrapper, nothing happens.
				if (IAPWrapper.Instance == null) 
					return;

				IAPWrapper.Instance.ReInitWrapper(() => {
					Instance.OnTimerCompleted(_bundle);
				});
            });

            // An index outside the array skips storing the end time, though the Clocks timer is
            // still registered.
            if (boosterTimers.IsInRange(index))
            {
                boosterTimers[index] = completeTime;
            }
        }

        /// <summary> Завершение времени подписки </summary>
        private void OnTimerCompleted(VirtualGood _bundle)
        {
            // There are four outcomes. Auto-renewing and still subscribed restarts the timer.
            // Auto-renewing but no longer subscribed removes the booster, starts the funds
            // cooldown and queues the UISubscribe window. Not auto-renewing but subscribed and not
            // canceled restarts the timer. Anything else removes the booster.
            if (IAPWrapper.Instance.IsAutoRenewing(_bundle.ShopTag) == Result.True)
            {
                if (IAPWrapper.Instance.IsSubscribed(_bundle.ShopTag) == Result.True)
                {
                    StartTimer(_bundle);
                    return;
                }
                RemoveSubscribtionBonuses(_bundle.Booster);
                // Example: with Clocks.time 1000 and a cooldown of 300, UnsufficientFunds stays
                // true until time 1300.
                Instance.unsufficientFundsEndTime = Clocks.time + Instance.unsufficientFundsCooldown;
                GUI.GUIManager.Instance.OpenWindowQueued<UISubscribe>(false, false, false, true);
            }
            else if (IAPWrapper.Instance.IsSubscribed(_bundle.ShopTag) == Result.True && IAPWrapper.Instance.IsCanceled(_bundle.ShopTag) == Result.False)
            {
                StartTimer(_bundle);
                return;
            }
            else
            {
                RemoveSubscribtionBonuses(_bundle.Booster);
            }
        }

        /// <summary> Проверка на отписку </summary>
        public static void CheckUnsubscribe(BoosterType _boosterType)
        {
            // Acts only when the booster is unlocked or still has a Clocks timer; it drops the
            // running timer and runs the expiry check at once.
            if (BoosterIsUnlocked(_boosterType) || Clocks.IsSubscribed(_boosterType))
            {
                var bundle = BankBundles.list.Find(vg => vg.Booster == _boosterType);
                // A booster with no bank bundle is left untouched.
                if (bundle == null)
                    return;

                Clocks.Unsubscribe(_boosterType);
                Instance.OnTimerCompleted(bundle);
            }
        }

        /// <summary> Удаление макросов подписки </summary>
        public static void RemoveSubscribtionBonuses(BoosterType _type)
        {
            // The level drops only while unlocked, so repeated calls here do not push it below
            // zero; the inactive event fires either way.
            Clocks.Unsubscribe(_type);
            if (BoosterIsUnlocked(_type))
            {
                RemoveLevel((int)_type);
            }
            OnVIPBoosterActiveChanged?.Execute(_type, false, false);
        }

        private static void RemoveLevel(int index)
        {
            if (boosterLevels.IsInRange(index))
            {
                // Decrements by one rather than clearing, then calls SetLevel without silent,
                // which re-evaluates every bonus of that booster.
                boosterLevels[index]--;
                if (Instance != null)
                {
                    Instance.Settings[index].SetLevel(boosterLevels[index]);
                }
            }
        }

        public static long GetLeftTime(BoosterType _type)
        {
            if (BoosterIsUnlocked(_type))
            {
                // Stored end time minus now; it goes negative once the end has passed while the
                // level is still held, and is 0 for a locked booster.
                return boosterTimers[(int)_type] - Clocks.time;
            }
            return 0;
        }

        /// <summary> Обновление бустера </summary>
        public static void BoosterAddLevel(BoosterType _item)
        {
            var index = (int)_item;
            if (boosterLevels.IsInRange(index))
            {
                // Adds one level; SetLevel then re-evaluates the booster's bonuses, which may call
                // their OnActivate.
                boosterLevels[index]++;
                if (Instance != null)
                {
                    Instance.Settings[index].SetLevel(boosterLevels[index]);
                }
            }
        }
        /// <summary> Получить уровень бустера </summary>
        public static bool BoosterIsUnlocked(BoosterType _item)
        {
            // Unlocked means a level above zero.
            return BoosterGetLevel(_item) > 0;
        }

        /// <summary> Получить уровень бустера </summary>
        public static int BoosterGetLevel(BoosterType _item)
        {
            // Reads the stored level, with 0 as the fallback.
            return boosterLevels.Get((int)_item, 0);
        }

        private void OnIapLoaded()
        {
            // Enum.GetValues sorts by unsigned value, so None (-1) comes last and index i maps to
            // the booster whose value is i.
            var values = Enum.GetValues(typeof(BoosterType));
            for (var i = 0; i < boosterTimers.Length; i++)
            {
                // Only boosters with a saved end time get the active event (with true as its last
                // argument) and a fresh Clocks timer at that time. Unlike in StartTimer, this
                // callback does not re-initialise the wrapper.
                if (boosterTimers[i] > 0)
                {
                    var boosterType = (BoosterType)values.GetValue(i);
                    OnVIPBoosterActiveChanged?.Execute(boosterType, true, true);
                    var bundle = BankBundles.list.Find(vg => vg.Booster == boosterType);
                    Clocks.Subscribe(boosterType, boosterTimers[i], () =>
                   {
                       OnTimerCompleted(bundle);
                   });
                }
            }
        }

        private void EnableAll(Player _player, bool _b)
        {
            // Only the current player's load affects boosters.
            if (!_player.IsCurrent())
            {
                return;
            }
            for (var i = 0; i < boosterLevels.Length; i++)
            {
                if (boosterLevels[i] <= 0)
                {
                    continue;
                }
                // A silent SetLevel only stores the level. Activation comes from the VIP Bonuses
                // list below, where each Activate sums the levels of every setting that lists the
                // bonus.
                Settings[i].SetLevel(boosterLevels[i], true);
            }
            for (var index = Bonuses.Count - 1; index >= 0; index--)
            {
                // Activate reads Owner, so each bonus here needs Owner set.
                Bonuses[index].Activate();
            }
        }

        private void DisableAll(Player _player, bool _b)
        {
            if (!_player.IsCurrent())
            {
                return;
            }
            foreach (var settings in Settings)
            {
                // Zeroes the level of each settings entry and deactivates its bonuses; the static
                // boosterLevels stay as they are for EnableAll.
                settings.Deactivate();
            }
        }

        #region Serialization

        private void OnDeserialize(Player _player, JsonObject _data)
        {
            // Levels and timers are zeroed first, so entries missing from the save stay 0, and
            // saved entries beyond the array are ignored. For example, a 2-entry "l" with 3
            // boosters leaves index 2 at 0.
            for (var index = boosterLevels.Length - 1; index >= 0; index--)
            {
                boosterLevels[index] = 0;
            }
            var array = _data.Get("l", (JsonArray)null);

            if (array != null)
            {
                for (var index = Mathf.Min(array.Count, boosterLevels.Length) - 1; index >= 0; index--)
                {
                    boosterLevels[index] = array[index].Cast(0);
                }
            }
            for (var index = boosterTimers.Length - 1; index >= 0; index--)
            {
                boosterTimers[index] = 0;
            }
            array = _data.Get("t", (JsonArray)null);
            if (array != null)
            {
                for (var index = Mathf.Min(array.Count, boosterTimers.Length) - 1; index >= 0; index--)
                {
                    boosterTimers[index] = array[index].Cast(0L);
                }
                // Timers are restored only once IAPWrapper reports loaded; removing the handler
                // before adding it keeps a single subscription across repeated loads.
                IAPWrapper.OnLoaded -= OnIapLoaded;
                IAPWrapper.OnLoaded += OnIapLoaded;
            }
            // saveData is replaced from "bd", skipping entries that lack a name or data.
            saveData.Clear();
            array = _data.Get("bd", (JsonArray)null);
            if (array != null)
            {
                for (var index = 0; index < array.Count; index++)
                {
                    var item = (JsonObject)array[index];
                    var name = item.Get("n", (string)null);
                    var data = item.Get("d", (JsonObject)null);
                    if (name != null && data != null)
                    {
                        saveData[name] = data;
                    }
                }
            }

            // A missing "uf" loads as 0, which UnsufficientFunds reads as no cooldown.
            unsufficientFundsEndTime = _data.Get("uf", 0L);
        }

        private JsonObject OnSerialize(Player _player)
        {
            var json = new JsonObject();
            // Levels and timers are written in index order, matching the index-based reads in
            // OnDeserialize.
            var array = new JsonArray(boosterLevels.Length);
            foreach (var level in boosterLevels)
            {
                array.Add(level);
            }
            json["l"] = array;
            array = new JsonArray(boosterTimers.Length);
            foreach (var time in boosterTimers)
            {
                array.Add(time);
            }
            json["t"] = array;
            array = new JsonArray();

            foreach (var settings in Settings)
            {
                foreach (var bonus in settings.Bonuses)
                {
                    // Only active bonuses are written; their fresh data also updates saveData,
                    // where a null result replaces any older entry.
                    if (!bonus.IsActive)
                    {
                        continue;
                    }
                    var data = bonus.Serialize();
                    saveData[bonus.name] = data;
                    if (data == null)
                    {
                        continue;
                    }
                    // A bonus listed under several settings is written once per listing; on load,
                    // later entries with the same name overwrite earlier ones.
                    array.Add(new JsonObject
                    {
                        {"n", bonus.name},
                        {"d", data}
                    });
                }
            }
            json["bd"] = array;
            json["uf"] = unsufficientFundsEndTime;

            return json;
        }

        #endregion

        #region BoosterSettingsClass


        // ReSharper disable once InconsistentNaming
        [FoldoutClass("BonusFoldout", "DrawTitle")]
        public abstract class Bonus : ScriptableObject
        {
            /// <summary>
            /// Owner's saveData and Settings are read on the first Activate.
            /// </summary>
            [HideInInspector]
            public VIP Owner;
            public abstract Sprite Icon { get; }
            public abstract string Title { get; }
            public abstract string Description { get; }
            public abstract string ExtraDescription { get; }

            /// <summary>
            /// Sum of the levels of every BoosterSettings whose Bonuses list contains this bonus;
            /// any level above zero counts as active.
            /// </summary>
            public int Level { get; private set; }
            public bool IsActive => Level > 0;
            /// <summary>
            /// Found once, on the first Activate; later changes to the Settings lists are not
            /// picked up.
            /// </summary>
            [NonSerialized]
            private BoosterSettings[] activeBoosters;
            /// <summary>
            /// Save handed to OnActivate: first the loaded data, later the Serialize result taken
            /// when the level falls to zero.
            /// </summary>
            [NonSerialized]
            private JsonObject currentSave;
            [NonSerialized]
            private bool isInitialized;

            private void CalculateLevel()
            {
                Level = 0;
                // Example: a bonus listed under two settings at levels 1 and 2 gets Level 3.
                for (var index = activeBoosters.Length - 1; index >= 0; index--)
                {
                    Level += activeBoosters[index].Level;
                }
            }

            public void Activate()
            {
                if (!isInitialized)
                {
                    currentSave = Owner.saveData.GetOrDefault(name, null);
                    activeBoosters = Array.FindAll(Owner.Settings, t => t.Bonuses.Contains(this));
                    isInitialized = true;
                }
                var isActive = IsActive;
                var level = Level;
                CalculateLevel();
                // An unchanged level calls no hook.
                if (level == Level)
                {
                    return;
                }

                // Rising from zero calls OnActivate with the held save, and moving between
                // positive levels calls OnLevelChanged. Falling to zero stores Serialize before
                // OnDeactivate, so a later activation gets that data back.
                if (IsActive)
                {
                    if (isActive)
                    {
                        OnLevelChanged();
                    }
                    else
                    {
                        OnActivate(currentSave);
                    }
                }
                else if (isActive)
                {
                    currentSave = Serialize();
                    OnDeactivate();
                }
            }

            public void Deactivate()
            {
                // Zeroes the level without a Serialize call, so currentSave keeps its previous
                // data; the next Activate recalculates the level from the settings.
                if (!IsActive)
                {
                    return;
                }
                Level = 0;
                OnDeactivate();
            }

            protected virtual void OnActivate(JsonObject _data)
            {

            }

            protected virtual void OnDeactivate()
            {

            }

            protected virtual void OnLevelChanged()
            {

            }

            public virtual JsonObject Serialize()
            {
                // The default is null, which OnSerialize skips.
                return null;
            }
        }

        [Serializable]
        public class BoosterSettings
        {
            [HideInInspector]
            public BoosterType BoosterType;
            [HideInInspector]
            public VIP Owner;
            [HideLabel]
            [FoldoutGroup("$ToString", 0)]
            [HorizontalGroup("$ToString/title", 32, 0, 0, 0)]
            [PreviewField(32, ObjectFieldAlignment.Left)]
            public Sprite Icon;
            [FoldoutGroup("$ToString")]
            [ListDrawerSettings(ShowItemCount = false, Expanded = true, AlwaysAddDefaultValue = true)]
            [ValueDropdown("GetAllBonuses")]
            [DisableContextMenu(true, true)]
            [LabelText("Bonuses")]
            public List<Bonus> Bonuses = new List<Bonus>();

            /// <summary>
            /// The key is built from Owner.TagFormat and the enum name, so Owner must be set.
            /// </summary>
            public string Description => Language.Get(string.Format(Owner.TagFormat, BoosterType.ToString()));
            public int Level { get; private set; }


            public void SetLevel(int _level, bool _silent = false)
            {
                Level = _level;
                // Silent calls only store the level; otherwise each bonus re-sums its level
                // through Activate.
                if (!_silent)
                {
                    for (var i = 0; i < Bonuses.Count; i++)
                    {
                        Bonuses[i].Activate();
                    }
                }
            }
            public void Deactivate()
            {
                // Each bonus is zeroed through Bonus.Deactivate, which does nothing for bonuses
                // that are already inactive.
                Level = 0;
                for (var i = 0; i < Bonuses.Count; i++)
                {
                    Bonuses[i].Deactivate();
                }
            }
        }
    }
    #endregion
}
