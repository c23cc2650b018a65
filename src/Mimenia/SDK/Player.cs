/*
 * Holds one player profile as a Unity component that owns a set of PlayerStored scripts, each kept
 * on its own child folder object, and moves their data to and from string key/value caches and
 * PlayerPrefs slots. Loading runs as a coroutine that steps LoadingPhase forward: it reads scalar
 * fields such as level, version, session count and last save time, parses one JSON object per
 * component, calls BeforeDeserialize and then Deserialize on each component, and raises the load
 * events. Saving serializes each component into the static param dictionary, adds the scalar
 * fields and writes slot data_0, and an autosave coroutine repeats this every 180 seconds. The
 * static constructor wires CanSave, OnLoaded and OnSaved so that a non-forced save is refused for
 * 0.1 seconds after each save. Current is the first instance to Awake, while Active can be
 * switched later and raises OnActiveChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Editor;
using UnityEngine;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Quests;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using Debug = UnityEngine.Debug;
using System.Text;
using UnityEngine.Networking;
using static Mimenia.SDK.Networking.ServerDataTransfer;

namespace Mimenia.SDK
{
    /// <summary>
    /// Awake and OnValidate also run in the editor, so component folders are built outside play
    /// mode; AutosaveBegin checks Application.isPlaying before starting its coroutine.
    /// </summary>
    [ExecuteInEditMode]
    public class Player : MonoBehaviour
    {
        /// <summary>
        /// Seconds between autosaves. OnApplicationPause also uses it as the pause length after
        /// which a resume counts as a new session.
        /// </summary>
        private const float AutosaveInterval = 180;

        /// <summary>
        /// Backing field for Active; it can point to a different instance than Current.
        /// </summary>
        private static Player _active;

        #region Stored components

        /// <summary>
        /// PlayerStored subtypes that are not PlayerStoredOptional. Built in the static
        /// constructor, and CheckComponents adds each of them to every player.
        /// </summary>
        private static readonly List<Type> SerializersForced;
        /// <summary>
        /// All PlayerStored subtypes reported by ScriptInfo. CheckComponents removes any component
        /// whose exact type is not in this list.
        /// </summary>
        private static readonly List<Type> Serializers;

        #endregion

        #region Data

        /// <summary>
        /// Phase reached by doLoad so far; Loaded is true only at Success, and Save refuses to run
        /// until then.
        /// </summary>
        [BoxGroup("Save\\Load"), NonSerialized, ReadOnly, HideInEditorMode, ShowInInspector]
        public LoadPhase LoadingPhase;

        /// <summary>
        /// Version written under "ver" by Save; reset to VersionCurrent in Awake and at the start
        /// of every load.
        /// </summary>
        [NonSerialized]
        public GameVersion VersionSaving;

        #endregion

        /// <summary>
        /// Handlers get a flag that starts as true and may set it to false to block a non-forced
        /// save.
        /// </summary>
        public delegate void CanSaveDelegate(ref bool _canSave);

        public const bool ThrowExceptions = false;

        /// <summary>
        /// Hour of the day at which a new game day begins, used by IsDateChangedNow and by the day
        /// count in doLoad.
        /// </summary>
        private const int DateChangeHour = 5;

        public static event CanSaveDelegate CanSave;

        /// <summary>
        /// Values follow the order doLoad moves through; Failed is set when any error text was
        /// gathered during the load.
        /// </summary>
        public enum LoadPhase
        {
            NotLoaded,
            BeforeLoad,
            BeforeDeserialize,
            Deserialize,
            Load,
            AfterLoad,
            Success,
            Failed
        }

        #region Events

        /// <summary>
        /// The bool argument is firstLoad: true only for a local load made before this instance has
        /// ever loaded successfully.
        /// </summary>
        public static event Action<Player, bool> OnBeforeLoad;

        public static event Action<Player, bool> OnLoaded;

        public static event Action<Player, bool> OnAfterLoaded;

        /// <summary>
        /// Gets the version read from the save when it is older than the running version.
        /// </summary>
        public static event Action<Player, GameVersion> OnVersionChanged;

        public static event Action<Player> OnSaved;

        /// <summary>
        /// Raised from the level setter only when the level rises.
        /// </summary>
        public static event Action<Player> OnLevelUp;

        /// <summary>
        /// Raised once the experience counter animation ends after a level-up, via WaitForLvlUp.
        /// </summary>
        public static event Action<Player> OnLevelUpAnimation;

        #endregion

        #region Defaults

        [UnityEngine.Tooltip("Уровень, с которого доступны ФБ и друзья")]
        [UnityEngine.SerializeField]
        private int fbLevel = 5;

        /// <summary>
        /// doLoad writes this field directly, so a loaded level raises no level-up events.
        /// </summary>
        [HideInEditor]
        [UnityEngine.SerializeField]
        private int _level = 1;

        /// <summary>
        ///     Для дебага. Начальный уровень игрока
        /// </summary>
        [UnityEngine.Tooltip("Для дебага. Начальный уровень игрока")]
        [HideInPlay]
        public int LevelDefault = 1;

        #endregion

        #region current player and player activation

        /// <summary>
        /// Set by doLoad when at least one game day has passed since LastSave.
        /// </summary>
        [NonSerialized] public bool IsDateChanged = false;

        /// <summary>
        /// Set by doLoad when fewer than two game days have passed, meaning the player came back no
        /// later than the next game day.
        /// </summary>
        [NonSerialized] public bool IsDaily = false;

        /// <summary>
        /// LastSave is the time stored in the profile and read at load. LastSaveUpdated is set to
        /// the current time at load and after each successful save.
        /// </summary>
        public DateTime LastSave = new DateTime();
        public DateTime LastSaveUpdated = new DateTime();

        [NotNull]
        [HideInInspector]
        public Transform Transform;

        [HideInInspector][NotNull] public EntitiesController Entities;
        [HideInInspector][NotNull] public PlayerItems Items;
        [NotNull] [HideInInspector] public Tasks Tasks;
        [NotNull] [HideInInspector] public AchievementManager Achievements;
        [HideInInspector][NotNull] public Population Population;
        [HideInInspector][NotNull] public ClickerSavedata Clickers;
        [NotNull] [HideInInspector] public CBQuestManager Quests;
        [HideInInspector][NotNull] public PlayerValue LifeTimeValue;

        /// <summary>
        /// Reports whether the day boundary at the given hour has passed since LastSaveUpdated. A
        /// save made before the boundary hour gets one extra day added, because that day's boundary
        /// was still ahead of it.
        /// </summary>
        public bool IsTimeReachedNow(int hour)
        {
            try
            {
                // Example with hour 5: saved at 03:00 on day D and now D 06:00 gives 1 h + 1 day,
                // about 1.04, which is true. Saved at D 10:00 and now D+1 04:00 gives 18 h, which
                // is false. At D+1 05:00 it gives 19 h, still false, and it first turns true at
                // D+1 10:00.
                float totalDaysSinceLastDateChange = (float) (Clocks.DateTimeNow - new DateTime(LastSaveUpdated.Year, LastSaveUpdated.Month, LastSaveUpdated.Day, hour, 0, 0) +
                                                              new TimeSpan(LastSaveUpdated.Hour >= hour ? 0 : 1, 0, 0, 0)).TotalDays;
                return totalDaysSinceLastDateChange >= 1;
            }
            catch (Exception e)
            {
                Debug.LogError($"IsTimeReachedNow Error! {e}");
                // If the calculation throws, for example because the hour is outside 0–23 and
                // DateTime rejects it, the time counts as reached.
                return true;
            }
        }

        /// <summary>
        /// Measured from LastSaveUpdated, so every save or load in this session moves the starting
        /// point forward.
        /// </summary>
        public bool IsDateChangedNow => IsTimeReachedNow(DateChangeHour);

        /// <summary>
        /// Check if current time became bigger than time in the profile.
        /// That's should happen once per day
        /// </summary>
        public bool IsTimeReachedOffline(int hour)
        {
            // Same calculation as IsTimeReachedNow, but measured from LastSave, the time loaded
            // from the profile, so it counts from the previous session's save.
            try
            {
                float totalDaysSinceLastDateChange = (float) (Clocks.DateTimeNow - new DateTime(LastSave.Year, LastSave.Month, LastSave.Day, hour, 0, 0) +
                                                              new TimeSpan(LastSave.Hour >= hour ? 0 : 1, 0, 0, 0)).TotalDays;
                return totalDaysSinceLastDateChange >= 1;
            }
            catch (Exception e)
            {
                Debug.LogError($"IsTimeReachedOffline Error! {e}");
                return true;
            }
        }

        /// <summary>
        /// Set from doLoad's argument. It is null after a local load, so UserId falls back to the
        /// social id or the IMEI.
        /// </summary>
        private string userID;

        /// <summary>
        /// True when the load found no profile or threw away an old low-level one.
        /// </summary>
        public bool IsNewProfile { get; private set; }

        /// <summary>
        /// Both properties read Current rather than this instance, so a second Player still reports
        /// the main player's values.
        /// </summary>
        public static int FBLevel { get { return Current.fbLevel; } }

        public static bool FBAvailible { get { return Current.fbLevel <= Current.level; } }

        /// <summary>
        /// Set only in Awake, by the first Player that finds it empty.
        /// </summary>
        public static Player Current { get; private set; }

        // HOWTO: Вызывать каждый раз при переходе с сцены на сцену, FB/CLOUD LOAD/LоGIN
        public static Player Active
        {
            get { return _active; }
            set
            {
                // Assigning the same instance again raises no OnActiveChanged.
                if (_active == value)
                    return;
                _active = value;
                OnActiveChanged.Execute(_active);
            }
        }

        public static event Action<Player> OnActiveChanged;

        /// <summary>
        /// Loaded is false during a load in progress and after a failed one.
        /// </summary>
        public bool Loaded { get { return LoadingPhase == LoadPhase.Success; } }

        public string LastLoadError { get; private set; }

        public static GameVersion VersionCurrent { get { return GameVersion.Current; } }

        public GameVersion VersionLoaded { get; private set; }

        /// <summary>
        /// Depends on GameVersion ordering: true when the profile was saved by an older version
        /// than the running one.
        /// </summary>
        public bool IsVersionChanged { get { return VersionCurrent > VersionLoaded; } }

        /// <summary>
        /// Ивент обновляется каждый раз, когда идет обновление списка новостей
        /// </summary>
        public static event Action NewBuildingListUpdate;


        /// <summary>
        /// Entity ids not yet shown to the player as news. It is a Unity-serialized field, and Save
        /// does not write it into param.
        /// </summary>
        [IdAttribute(typeof(EntityDatabase))]
        [SerializeField]
        private List<int> NewBuildingList = new List<int>();

        /// <summary>
        /// Обновляем список новостей до текущего уровня игрока.
        /// </summary>
        private void UpdateNewsList()
        {
            // Collects the news for the current level, adds the ids of entities whose capacity
            // grew and of new entities while skipping ids already listed, then notifies listeners.
            // Awake subscribes it to PlayerExperience.LevelUpEvent for Current only.
            EntityDatabase.NewsReport report = EntityDatabase.GetNews(level);
            foreach (var vItem in report.IncreasedCapacity)
            {
                if (!NewBuildingList.Contains(vItem.Entity.id))
                    NewBuildingList.Add(vItem.Entity.id);
            }

            foreach (var vEntity in report.NewEntities)
            {
                if (!NewBuildingList.Contains(vEntity.id))
                    NewBuildingList.Add(vEntity.id);
            }

            if (NewBuildingListUpdate != null)
                NewBuildingListUpdate();
        }


        public void RemoveFromNews(List<int> shown)
        {
            // Removes every occurrence of each shown id, then tells listeners even if nothing was
            // removed.
            NewBuildingList.RemoveAll(i => shown.Contains(i));
            
            if (NewBuildingListUpdate != null)
                NewBuildingListUpdate();
        }

        [HideInInspector]
        public int level
        {
            get { return _level; }
            set
            {
                // Only an increase raises OnLevelUp. A lower or equal value is stored silently.
                if (value > _level)
                {
                    _level = value;
                    // Unsubscribing before subscribing keeps a single WaitForLvlUp subscription
                    // even after several level-ups in a row.
                    UIItemCountSlider.OnAnimationEnd -= WaitForLvlUp;
                    UIItemCountSlider.OnAnimationEnd += WaitForLvlUp;

                    OnLevelUp.Execute(this);
                }
                else
                {
                    _level = value;
                }
            }
        }

        public int NewsInList(List<int> tabContent)
        {
            int newsCount = 0;

            // An id that appears twice in tabContent is counted twice.
            foreach (var id in tabContent)
            {
                if (NewBuildingList.Contains(id))
                    ++newsCount;
            }

            return newsCount;
        }

        public bool IsNewBuilding(int id)
        {
            return NewBuildingList.Contains(id);
        }

        public string UserId
        {
            get
            {
                // Order of precedence: the explicit id given to Load, then the social platform id,
                // then the device IMEI.
                if (userID != null)
                    return userID;
                if (!string.IsNullOrEmpty(SocialManager.id))
                    return SocialManager.id;
                return IMEI;
            }
        }

        private string _IMEI;
        public string IMEI
        {
            get
            {
                // Cached after the first read. doLoad may replace _IMEI with the stored value or
                // reset it to null, and null makes the next read ask NativeTools again.
                if (_IMEI != null)
                    return _IMEI;
                _IMEI = NativeTools.IMEI;
                return _IMEI;
            }
        }

        /// <summary>
        /// Read from "sno" at load. It goes up on a first load and on a resume after a pause longer
        /// than AutosaveInterval.
        /// </summary>
        public int sessionNumber { get; private set; }

        #endregion

        public bool IsCurrent()
        {
            return ReferenceEquals(this, Current);
        }

        /// <summary>
        /// Set after each save through OnSaved. While it is non-null, OnCanSave blocks non-forced
        /// saves. It is cleared by its own callback or by OnLoad.
        /// </summary>
        private static Coroutine saveTimeout;

        /// <summary>
        /// Cancels a pending block when a load finishes, so a save right after loading is not
        /// refused. It stops the coroutine on Current, because OnSave started it there.
        /// </summary>
        private static void OnLoad(Player _player, bool _b)
        {
            if (saveTimeout != null)
            {
                Current.StopCoroutine(saveTimeout);
                saveTimeout = null;
            }
        }

        private static void OnSave(Player _player)
        {
            // The callback handed to CallTimeout with 0.1 only clears saveTimeout, which lifts the
            // block set by this save.
            saveTimeout = Current.CallTimeout(
                () =>
                {
                    saveTimeout = null;
                    return;
                }, .1f);
        }

        private static void OnCanSave(ref bool _canSave)
        {
            // Combines with AND, so a false already set by another CanSave handler stays false.
            _canSave = _canSave && saveTimeout == null;
        }

        private void WaitForLvlUp(Item _item)
        {
            // Reacts only to the experience item's animation, and unsubscribes after firing so
            // each level-up triggers the animation event once.
            if (_item.id == Current.Items.Experience.id)
            {
                OnLevelUpAnimation.Execute(this);
                UIItemCountSlider.OnAnimationEnd -= WaitForLvlUp;
            }
        }

        #region Components

        /// <summary>
        /// Components found under this player's child folders. doLoad pairs parsed JSON with this
        /// list by index, so its order matters during a load.
        /// </summary>
        private readonly List<PlayerStored> Components = new List<PlayerStored>();

        static Player()
        {
            // Serializers lists every PlayerStored subtype. SerializersForced starts as a copy and
            // then drops the optional ones.
            Serializers = ScriptInfo.Get(typeof(PlayerStored)).Subtypes;
            SerializersForced = new List<Type>(Serializers);

            // Walks backward so that RemoveAt does not shift entries that have not been checked
            // yet.
            for (int s = SerializersForced.Count - 1; s >= 0; s--)
            {
                if (typeof(PlayerStoredOptional).IsAssignableFrom(SerializersForced[s]))
                    SerializersForced.RemoveAt(s);
            }

            // These handlers add the short save block after each save and clear it on load for
            // every Player.
            CanSave += OnCanSave;
            OnLoaded += OnLoad;
            OnSaved += OnSave;
        }

        private void CheckComponents()
        {
            // Drops components whose type is no longer a known serializer. The i-- makes up for
            // the list shrinking under the loop index.
            for (int i = 0; i < Components.Count; i++)
            {
                Type type = Components[i].GetType();
                if (!Serializers.Contains(type))
                {
                    RemoveComponent(type);
                    i--;
                }
            }

            // AddComponent reuses a script already on the folder, so running this again creates no
            // duplicates.
            foreach (var serializer in SerializersForced)
                AddComponent(serializer);
        }

        public T GetComponent<T>()
        {
            // Matches by assignability, so a subclass of T also counts, and the first match in
            // list order wins.
            return Components.Find(_t => _t is T).Cast<T>();
        }

        public PlayerStored GetComponent(Type _type)
        {
            // Matches the exact runtime type only, unlike the generic overload.
            return Components.Find(_t => _t.GetType() == _type);
        }

        private TComponent AddComponent<TComponent>() where TComponent : PlayerStored
        {
            return (TComponent) AddComponent(typeof(TComponent));
        }

        /// <summary>
        /// Caches folder transforms by name so that GetFolder searches the hierarchy only once per
        /// name.
        /// </summary>
        private readonly Dictionary<string, Transform> folders = new Dictionary<string, Transform>();

        private PlayerStored AddComponent(Type _type)
        {
            // Abstract types cannot be added as Unity components, so they yield null instead.
            if (_type == null || _type.IsAbstract)
                return null;

            // Each PlayerStored type names its folder through a static NameFull field read by
            // reflection.
            string name = _type.GetStaticFieldValue<string>("NameFull");
            var folder = GetFolder(name);
            var script = (PlayerStored) (folder.gameObject.GetComponent(_type) ?? folder.gameObject.AddComponent(_type));

            if (script == null)
                return null;

            // Sets the back-reference to this player and adds the script to Components only once.
            script.Player = this;
            if (!Components.Contains(script))
                Components.Add(script);

            return script;
        }

        private void RemoveComponent(Type _type)
        {
            // RemoveFolder destroys the folder object immediately, and the script on it goes with
            // it.
            var script = GetComponent(_type);
            Components.Remove(script);

            RemoveFolder(_type.GetStaticFieldValue<string>("NameFull"));
        }

        #endregion

        #region Utils

        /// <summary>
        /// Parent transform taken from the first Player to Awake. Players made by Create are
        /// parented under it.
        /// </summary>
        private static Transform Group;

        public GameObject PlayerPrefab;

        /// <summary>
        /// Clones Current's PlayerPrefab when one is set, otherwise adds a Player to a new empty
        /// GameObject. Awake runs during that call, so Transform is already set when SetParent is
        /// called.
        /// </summary>
        public static Player Create()
        {
            Player instance;
            if (Current == null || Current.PlayerPrefab == null)
            {
                instance = new GameObject().AddComponent<Player>();
            }
            else
            {
                instance = Instantiate(Current.PlayerPrefab).GetComponent<Player>();
            }

            instance.Transform.SetParent(Group);
            return instance;
        }

        #region Main Logic

        private void Awake()
        {
            // Current is assigned before the IsCurrent check below, so the first Player to Awake
            // starts autosave and loads the local profile.
            VersionSaving = VersionCurrent;

            if (Current == null) Current = this;
            if (_active == null) _active = this;

            Transform = gameObject.transform;

            if (Group == null) Group = Transform.parent;

            // Builds the component folders before the object is re-parented, so the load below
            // sees a full Components list.
            OnValidate();
            gameObject.transform.SetParent(Group, false);

            if (IsCurrent())
            {
                AutosaveBegin();
                // A null user id means a local load. Passing true lets it go on with defaults when
                // no profile can be fetched.
                Load(null, true);

                PlayerExperience.LevelUpEvent += UpdateNewsList;
            }
        }

        /// <summary>
        /// Unity also calls this when inspector values change in the editor. It makes sure every
        /// forced component exists, fills the typed fields, and then rebuilds Components from the
        /// direct children.
        /// </summary>
        private void OnValidate()
        {
            Transform = gameObject.transform;
            CheckComponents();
            Entities = AddComponent<EntitiesController>();
            Items = AddComponent<PlayerItems>();
            Achievements = AddComponent<AchievementManager>();
            Clickers = AddComponent<ClickerSavedata>();
            Quests = AddComponent<CBQuestManager>();
            Population = AddComponent<Population>();
            LifeTimeValue = AddComponent<PlayerValue>();
            Tasks = AddComponent<Tasks>();

            // After the rebuild, Components follows the order of the child transforms, and only
            // children that carry a PlayerStored script are included.
            Components.Clear();
            foreach (Transform _t in Transform)
            {
                var script = _t.GetComponent<PlayerStored>();
                if (script != null)
                {
                    script.Player = this;
                    Components.Add(script);
                }
            }
        }

        public void SetEnabled(bool _isEnabled)
        {
            foreach (PlayerStored _script in Components)
            {
                // The activation hooks run before the enabled flag changes, in both directions.
                if (_isEnabled) _script.OnActivated();
                else _script.OnDeactivated();
                _script.enabled = _isEnabled;
            }
        }

        public Transform GetFolder(string _name)
        {
            Transform folder;
            // Looks first in the cache, then for an existing child with that name, and only then
            // creates a new object.
            if (!folders.TryGetValue(_name, out folder))
            {
                folder = Transform.Find(_name);
                if (folder == null)
                    folder = new GameObject(_name).transform;
                // Reparenting an existing child to the same parent has no effect, and a newly made
                // folder gets attached here.
                folder.SetParent(Transform, false);
                folders.Add(_name, folder);
            }

            return folder;
        }

        private void RemoveFolder(string _name)
        {
            // GetFolder creates the folder if it is missing, so this call always has an object to
            // destroy.
            var folder = GetFolder(_name);
            DestroyImmediate(folder.gameObject);
            folders.Remove(_name);
        }

        #endregion

        #region Autosave

        private void OnApplicationQuit()
        {
            // Non-forced, so a save block from CanSave or a load still in progress can skip this
            // save.
            Save(false);
        }

        private long pauseTime;

        private void OnApplicationPause(bool _isPaused)
        {
            // Every Player calls Save here, but Save returns at once unless this instance is
            // Current.
            Save(false);

            if (!IsCurrent())
                return;

            if (_isPaused)
            {
                // Example: a pause of 200 s is more than AutosaveInterval, so the resume below
                // adds one to sessionNumber. A 60 s pause does not.
                pauseTime = Clocks.UnixTime;
                AutosaveStop();
            }
            else
            {
                AutosaveBegin();
                if (pauseTime > 0 && Loaded && Clocks.UnixTime - pauseTime > (int) AutosaveInterval)
                {
                    pauseTime = Clocks.UnixTime;
                    sessionNumber++;
                }
            }
        }

        private void AutosaveBegin()
        {
            if (!Application.isPlaying)
                return;
            if (!IsCurrent())
                return;

            // Started by name so that StopCoroutine("Autosave") can find it. Stopping first keeps
            // only one loop running.
            StopCoroutine("Autosave");
            StartCoroutine("Autosave");
        }

        private void AutosaveStop()
        {
            if (!IsCurrent())
                return;
            StopCoroutine("Autosave");
        }

        private IEnumerator Autosave()
        {
            while (true)
            {
                // The first autosave comes one full interval after the start or resume, not right
                // away.
                yield return new WaitForSeconds(AutosaveInterval);
                Save();
            }
        }

        #endregion

        public Coroutine CheckUploadedProfile(Action<CloudInfo> _onComplete)
        {
            return StartCoroutine(checkUploadedProfile(_onComplete));
        }

        public class CloudInfo
        {
            public int Level;

            public DateTime SaveTime;
        }

        /// <summary>
        /// Asks the profile server for the stored profile's summary. A reply of three integers
        /// separated by colons gives server time, save time and level.
        /// </summary>
        private IEnumerator checkUploadedProfile(Action<CloudInfo> _onComplete)
        {
            string domain = ServerConfig.profileURL;
            ServerModeName mode = ServerModeName.getProfile;

            MessageArgs args = new MessageArgs();
            args.Add(StoreParamName.uid, UserId);

            WWW data = new WWW(domain, makeRequest(mode, args));
            yield return data;

            string[] elems = data.text.Split(':');
            {
                int serverTime, saveTime, savedLevel;
                // At least three parts must parse as integers, and any extra parts are ignored.
                // Otherwise the callback gets null.
                if (elems.Length > 2 && int.TryParse(elems[0], out serverTime) && int.TryParse(elems[1], out saveTime) && int.TryParse(elems[2], out savedLevel))
                {
                    DateTime now = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                    now = now.AddSeconds(serverTime);

                    DateTime old = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                    old = old.AddSeconds(saveTime);

                    var status = new CloudInfo();
                    status.Level = savedLevel;
                    // Moves the save time onto the local clock. If the device clock runs 60 s
                    // ahead of the server's, SaveTime is the server save time plus 60 s.
                    status.SaveTime = old + (Clocks.DateTimeNow - now);
                    _onComplete.Execute(status);
                    yield break;
                }
            }

            _onComplete.Execute(null);
        }


        public Coroutine Load(string _userID = null, bool _loadDefaultOnError = false)
        {
            // Runs on this instance, so stopping or destroying this object also stops the load.
            return StartCoroutine(doLoad(_userID, _loadDefaultOnError));
        }

        public byte[] ToByte(string pID)
        {
            zipLoader loader = new zipLoader();
            // Packs the shared param dictionary, which holds the last loaded or saved values, for
            // the given id.
            return loader.getZip(pID, param);
        }

        public static bool HaveSaves
        {
            get
            {
                // True when any of the slots data_0 to data_2 has a key, even one holding an empty
                // string.
                for (int i = 0; i < SavesCount; i++)
                {
                    if (PlayerPrefs.HasKey("data_" + i))
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Static, so every Player instance shares it. It holds the flat key/value profile: doLoad
        /// copies the cache into it for Current, and Save rewrites the component and scalar
        /// entries.
        /// </summary>
        private static Dictionary<string, string> param = new Dictionary<string, string>();
        
        private IEnumerator doLoad(string _userID = null, bool _loadDefaultOnError = false)
        {
            userID = _userID;
            // A local load uses the fixed key LocalProfileKey; a cloud load uses the user id as the cache
            // key.
            string saveKey = _userID ?? LocalProfileKey;

            bool isTryingToLoadCloudProfile = _userID != null;

            // A cloud load never counts as a first load, so slot rotation and the server upload
            // below happen only for the local profile.
            bool firstLoad = !Loaded && !isTryingToLoadCloudProfile;

            LoadingPhase = LoadPhase.NotLoaded;

            VersionSaving = VersionCurrent;
            VersionLoaded = VersionCurrent;

            string errorMessages = string.Empty;

            bool gotProfile = false;
            if (isTryingToLoadCloudProfile)
            {
                // The fetch counts as successful when it leaves lastUID non-empty. Without it, and
                // with no fallback requested, the coroutine ends with LoadingPhase still NotLoaded
                // and Active unchanged.
                yield return StartCoroutine( getDataFromServer(_userID));
                
                gotProfile = !string.IsNullOrEmpty(lastUID);
                if (!gotProfile && !_loadDefaultOnError)
                    yield break;
            }

            // This player becomes Active before any profile data is read.
            Active = this;

            // If the old format converts, LoadingPhase is set to Success only so that Save passes
            // its Loaded check. A forced save then writes the new format, and a fresh local Load
            // replaces this coroutine.
            if (firstLoad && ProfileConverter.OldProfile)
            {
                yield return null;
                bool converted = ProfileConverter.Load();

                if (converted)
                {
                    yield return null;
                    LoadingPhase = LoadPhase.Success;
                    Save(_forced: true);
                    LoadingPhase = LoadPhase.NotLoaded;
                    Load();
                    yield break;
                }
            }

            LoadingPhase = LoadPhase.BeforeLoad;
            // TryExecute returns text that counts as an error when non-empty, and it is added to
            // the load's error report.
            string tempError = OnBeforeLoad.TryExecute(this, firstLoad);
            if (!string.IsNullOrEmpty(tempError))
                errorMessages = errorMessages + "OnBeforeLoaded: \n" + tempError + "\n";

            yield return null;
            
            #region Offline profile

            if (!isTryingToLoadCloudProfile)
            {
                //load offline backups
                gotProfile = HaveSaves;
                if (gotProfile)
                {
                    // Tries data_0 first and then the older backups, stopping at the first slot
                    // for which getDataFromPref returns true.
                    for (int i = 0; i < SavesCount; i++)
                    {
                        bool isLoaded = false;
                        try
                        {
                            //try to load profile from pref
                            isLoaded = getDataFromPref(LocalProfileKey, $"data_{i}");
                        }
                        catch (Exception e)
                        {
                            isLoaded = false;
                            Debug.LogError("Err " + e.Message);
                        }

                        if (isLoaded)
                            break;

                        Debug.LogError("Failed to load Profile #" + i);
                    }
                }
            }

            #endregion

            string v;

            //player data
            v = getCachedString(saveKey, "lvl");
            // A missing level falls back to LevelDefault.
            _level = !string.IsNullOrEmpty(v) ? int.Parse(v) : LevelDefault;

            //version of the game on the client
            v = getCachedString(saveKey, "ver");
            // A stored version that is not defined becomes 2.18. With no stored version, an
            // existing local profile counts as 1.0, and anything else counts as the current
            // version.
            if (!string.IsNullOrEmpty(v))
            {
                VersionLoaded = new GameVersion(v);
                if (!VersionLoaded.IsDefined())
                    VersionLoaded = new GameVersion(2, 18);
            }
            else
                VersionLoaded = gotProfile && !isTryingToLoadCloudProfile ? new GameVersion(1, 0) : VersionCurrent;

            //for first time but for not new
            if (IsVersionChanged && _level < 4)
            {
                // Profiles below level 4 saved by an older version are thrown away. The cache is
                // cleared, the level is reset through the setter, which raises OnLevelUp only if
                // LevelDefault is higher, and the profile counts as new.
                GetCachedString(saveKey).Clear();

                level = LevelDefault;
                VersionLoaded = VersionCurrent;
                gotProfile = false;
            }

            IsNewProfile = !gotProfile;

            //session number
            v = getCachedString(saveKey, "sno");
            sessionNumber = !string.IsNullOrEmpty(v) ? int.Parse(v) : 0;
            if (firstLoad)
                sessionNumber++;

            //time being played in seconds
            v = getCachedString(saveKey, "time");
            // With no stored time, Clocks.totalTimeInGame keeps whatever value it already had.
            if (!string.IsNullOrEmpty(v))
                Clocks.totalTimeInGame = long.Parse(v);

            //IMEI
            v = getCachedString(saveKey, "imei");
            _IMEI = !string.IsNullOrEmpty(v) ? v : null;

            //last updated date
            v = getCachedString(saveKey, "last");
            // LastSaveUpdated becomes the load time, and the day count below measures from
            // LastSave up to this moment.
            LastSaveUpdated = Clocks.DateTimeNow;

            if (!string.IsNullOrEmpty(v))
            {
                // The value is the DateTime.ToBinary result that Save stores under "last".
                LastSave = DateTime.FromBinary(v.Cast<long>(Clocks.DateTimeNow.ToBinary()));

                float totalDaysSinceLastDateChange;
                try
                {
                    // Same boundary logic as IsTimeReachedOffline. Example with boundary 05:00:
                    // LastSave D 03:00 and load at D+1 06:00 gives 1 h + 1 day + 1 day, about 2.04
                    // days.
                    totalDaysSinceLastDateChange = (float) (LastSaveUpdated - new DateTime(LastSave.Year, LastSave.Month, LastSave.Day, DateChangeHour, 0, 0) + new TimeSpan(LastSave.Hour >= DateChangeHour ? 0 : 1, 0, 0, 0))
                       .TotalDays;
                }
                catch (Exception e)
                {
                    Debug.LogError($"Date Parse Error! {e}");
                    // If the date cannot be rebuilt, 1.1 days is used, which sets both
                    // IsDateChanged and IsDaily to true.
                    totalDaysSinceLastDateChange = 1.1f;
                }

                // Examples: 0.4 days sets neither flag, 1.5 sets both, and 2.3 sets IsDateChanged
                // without IsDaily.
                IsDateChanged = totalDaysSinceLastDateChange >= 1;
                IsDaily = totalDaysSinceLastDateChange < 2;

                // A negative count means the device clock is earlier than the stored save. It is
                // only logged, and only for local loads.
                if (totalDaysSinceLastDateChange < 0 && !isTryingToLoadCloudProfile)
                {
                    if (SocialManager.player == null)
                        Debug.LogError("Clock is going backward. Probably a cheater: " + UserId);
                    else
                        Debug.LogError("Clock is going backward. Probably a cheater: " + SocialManager.player.id);
                }
            }
            else
            {
                // No stored time means the date counts as changed but not daily.
                LastSave = Clocks.DateTimeNow;
                IsDateChanged = true;
                IsDaily = false;
            }

            // Indexes match Components. A component with no stored entry gets null, and that null
            // is passed to its Deserialize.
            var parsedProfile = new JsonObject[Components.Count];

            for (int i = Components.Count - 1; i >= 0; i--)
            {
                PlayerStored comp = Components[i];
                string name = comp.GetNameShort();
                JsonObject exportedObject = null;

                string nameJson = getCachedString(saveKey, name);

                if (!string.IsNullOrEmpty(nameJson))
                    exportedObject = JsonObject.FromJson(nameJson);

                parsedProfile[i] = exportedObject;
            }

            #region Deserialization

            LoadingPhase = LoadPhase.BeforeDeserialize;

            // Every component finishes BeforeDeserialize before any Deserialize begins. Exceptions
            // are collected so that one failing component does not stop the others.
            for (int i = 0; i < Components.Count; i++)
            {
                PlayerStored comp = Components[i];
                try
                {
                    comp.BeforeDeserialize();
                }
                catch (Exception e)
                {
                    string s = $"BeforeDeserialization error for component {comp.GetNameFull()}: ";
                    // Building the message can itself throw, and in that case only the component
                    // name is logged.
                    try
                    {
                        errorMessages = errorMessages + s + e + "\n";
                    }
                    catch
                    {
                        Debug.LogError(s + "Failed to read error message");
                    }
                }
            }

            LoadingPhase = LoadPhase.Deserialize;

            for (int i = 0; i < Components.Count; i++)
            {
                PlayerStored comp = Components[i];
                try
                {
                    comp.Deserialize(parsedProfile[i]);
                }
                catch (Exception e)
                {
                    string s = $"Deserialization error for component {comp.GetNameFull()}: ";
                    try
                    {
                        errorMessages = errorMessages + s + e + "\n";
                    }
                    catch
                    {
                        Debug.LogError(s + "Failed to read error message");
                    }
                }
            }

            #endregion

            if (IsCurrent())
            {
                // Only Current copies the loaded cache into the shared param, so a later Save
                // keeps keys that no component rewrites.
                if (GetCachedString(saveKey) != null)
                {
                    foreach (var cachePairs in GetCachedString(saveKey))
                        param[cachePairs.Key] = cachePairs.Value;
                }
            }

            yield return null;

            // Captured before the event rounds below, so errors collected after this point do not
            // appear in LastLoadError.
            LastLoadError = errorMessages;

            try
            {
                // Handlers on OnLoaded run here with exceptions only logged, and run again in the
                // Load phase below through TryExecute with errors collected.
                OnLoaded.Execute(this, firstLoad);
            }
            catch (Exception e)
            {
                Debug.LogError("OnLoaded error: " + e);
            }

            yield return null;

            try
            {
                OnAfterLoaded.Execute(this, firstLoad);
            }
            catch (Exception e)
            {
                Debug.LogError("OnAfterLoaded error: " + e);
            }

            // OnVersionChanged is raised here and once more after the final phase is set.
            if (IsVersionChanged)
                OnVersionChanged.Execute(this, VersionLoaded);

            LoadingPhase = LoadPhase.Load;

            tempError = OnLoaded.TryExecute(this, firstLoad);
            if (!string.IsNullOrEmpty(tempError))
                errorMessages = errorMessages + "OnLoaded: \n" + tempError + "\n";

            yield return null;

            LoadingPhase = LoadPhase.AfterLoad;

            tempError = OnAfterLoaded.TryExecute(this, firstLoad);
            if (tempError != null)
                errorMessages = errorMessages + "OnAfterLoaded: \n" + tempError + "\n";

            // Success requires that no error text was gathered at any step.
            LoadingPhase = !string.IsNullOrEmpty(errorMessages) ? LoadPhase.Failed : LoadPhase.Success;

            if (IsVersionChanged)
                OnVersionChanged.Execute(this, VersionLoaded);

            if (!string.IsNullOrEmpty(errorMessages))
                Debug.LogError(errorMessages);

            // A failed local load shows the report dialog and stops before the backup slots are
            // rotated.
            if (!Loaded && !isTryingToLoadCloudProfile)
            {
                ShowReportDialog(errorMessages);
                yield break;
            }

            yield return null;
            
            if (firstLoad)
            {
                // Copies from the oldest end so that no slot is overwritten before it has been
                // copied. With SavesCount 3: data_2 takes data_1, then data_1 takes data_0, and
                // data_0 stays until the next Save.
                for (int i = SavesCount - 2; i >= 0; i--)
                {
                    if (!PlayerPrefs.HasKey("data_" + i))
                        continue;
                    PlayerPrefs.SetString("data_" + (i + 1), PlayerPrefs.GetString("data_" + i));
                }

                PlayerPrefs.Save();

                //сохраняем профиль на сервере
                if (SocialManager.player != null && !string.IsNullOrEmpty(SocialManager.player.id))
                {
                    var serverArgs = new MessageArgs();
                    serverArgs.Add(StoreParamName.uid, UIDatServer);
                    serverArgs.Add(StoreParamName.level, level.ToString());
                    StartCoroutine(SaveDataOnServer(UIDatServer, new Dictionary<string, string>(param), serverArgs));
                }
            }
        }

        #region Player Level

        /// <summary>Сообщает игроку, что загрузка пошла по пизде</summary>
        public static void ShowReportDialog(string _message = null, bool _useBackup = true)
        {
            UIDialog.ShowQueued("Error".Localize(), "LoadError".Localize(),
                new UIDialog.ButtonBlue("make_report".Localize(), () =>
                {
                    UISettingsInterface.MakeReport(_message);
                }),
                new UIDialog.ButtonDefault("fix".Localize(), () =>
                {
                    TryFix(_useBackup);
                }));
        }

        private static void TryFix(bool _useBackup = true)
        {
            // Rotates the slots one step toward the front so the next load tries the previous
            // backup first. Example: [A, B, C] becomes [B, C, A]. A missing slot is skipped and
            // the slot before it keeps its content.
            if (_useBackup)
            {
                string newestSave = PlayerPrefs.GetString("data_" + 0);
                for (int i = 1; i < SavesCount; i++)
                {
                    if (!PlayerPrefs.HasKey("data_" + i))
                        continue;
                    PlayerPrefs.SetString("data_" + (i - 1), PlayerPrefs.GetString("data_" + i));
                }
                PlayerPrefs.SetString("data_" + (SavesCount - 1), newestSave);
                PlayerPrefs.Save();
            }
            // Always reloads the local profile of Current, whichever player the dialog was shown
            // for.
            Current.Load();
        }
        #endregion

        public void Save(bool _forced = false, bool _toServer = false)
        {
            if (!IsCurrent())
                return;

            if (!Loaded)
            {
                Debug.LogError("Can't save - not loaded yet.");
                return;
            }

            // Forced saves skip the CanSave handlers, including the short block kept in
            // saveTimeout after a save.
            if (!_forced && CanSave != null)
            {
                bool canSave = true;
                CanSave(ref canSave);
                if (!canSave)
                {
                    Debug.LogWarning("Saving was blocked. Not really an error.");
                    return;
                }
            }


            foreach (var comp in Components)
            {
                // A component that cannot save, or whose serialization throws, keeps its previous
                // entry in param.
                if (!comp.CanSave())
                    continue;

                try
                {
                    var exported = comp.Serialize();
                    // A null Serialize result is stored as an empty string under the component's
                    // short name.
                    string compData = exported != null ? exported.ToJson() : string.Empty;
                    if (compData == null)
                    {
                        Debug.LogError("Json Serialization error for component " + comp.GetNameFull());
                        continue;
                    }

                    param[comp.GetNameShort()] = compData;
                }
                catch (Exception e)
                {
                    Debug.LogError("Attention! Serialization error in " + comp.GetNameFull() + " " + e.Message);
                }
            }
            
            // Nothing is written and OnSaved is not raised unless the "en" and "it" entries, which
            // the messages call entities and items, each hold at least two characters.
            if (!param.ContainsKey("en") || param["en"].Length < 2)
                Debug.LogError("Warning! Empty Entities!");
            else if (!param.ContainsKey("it") || param["it"].Length < 2)
                Debug.LogError("Warning! Empty Items!");
            else
            {
                // These keys match the ones doLoad reads back.
                param["lvl"] = level.ToString();
                param["time"] = Clocks.totalTimeInGame.ToString();
                param["last"] = Clocks.DateTimeNow.ToBinary().ToString();
                param["imei"] = IMEI;
                param["sno"] = sessionNumber.ToString();
                param["ver"] = VersionSaving.ToString();
                param["zip"] = "fix";


                // Writes only the newest slot. The backups are rotated only on the first local
                // load.
                SaveDataOnPref(LocalProfileKey, param, "data_0");
                
                PlayerPrefs.Save();
                // Moves the starting point of IsDateChangedNow to this save.
                LastSaveUpdated = Clocks.DateTimeNow;

                // Its OnSave handler blocks further non-forced saves for 0.1 s.
                OnSaved.Execute(this);
            }
        }

        public void Delete()
        {
            // In play mode the slots are set to empty strings, so the keys still exist; outside
            // play mode they are deleted.
            for (int i = SavesCount - 1; i >= 0; i--)
            {
                if (Application.isPlaying)
                    PlayerPrefs.SetString("data_" + i, string.Empty);
                else
                    PlayerPrefs.DeleteKey("data_" + i);
            }
            PlayerPrefs.Save();
        }

        public static void DeleteFull()
        {
            // Removes every PlayerPrefs key of the application, not only the profile slots.
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
        }

        public void Print()
        {
            // Reads top-level PlayerPrefs keys named after the fields, not the data_ slots that
            // Save writes.
            Debug.Log("Level:" + (PlayerPrefs.HasKey("lvl") ? PlayerPrefs.GetInt("lvl") : LevelDefault));

            foreach (PlayerStored comp in Components)
            {
                if (PlayerPrefs.HasKey(comp.GetNameShort()))
                    Debug.Log(comp.GetNameShort() + " : " + PlayerPrefs.GetString(comp.GetNameShort(), "null"));
            }
        }

        #endregion

        /// <summary>
        /// Number of PlayerPrefs slots, data_0 to data_2, with data_0 the newest.
        /// </summary>
        public const int SavesCount = 3;
        /// <summary>
        /// Cache key under which the local profile is loaded and saved. A cloud load uses the user
        /// id instead.
        /// </summary>
        private const string LocalProfileKey = "NewFarmTown";

    }
}
