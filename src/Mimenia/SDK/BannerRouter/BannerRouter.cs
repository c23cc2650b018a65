/*
 * Runs a singleton that downloads a tab-separated table of promotional art, keeps the listed
 * banner and icon files cached through a FileLoader, serves weighted random picks of them, and
 * rewards the player once a game reached through a click shows up as installed. Control starts in
 * Awake: once the player is loaded and has reached Level, LoadConfigRoutine downloads the table
 * and parses it on a worker task into LoadedFile entries. It then hands off to
 * ValidateConfigRoutine, which refreshes the lists, checks installs, saves state and starts file
 * downloads. IsInitialized becomes true when nothing needs downloading or when at least one banner
 * and one icon have loaded. Per-bundle install state is static, shared by the click handlers and
 * the install check, and saved to PlayerPrefs together with the file list.
 */
using System;
using System.Text;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;

using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

using Mimenia.SDK.Networking;
using Mimenia.SDK.Tools;

using RewardFor = Mimenia.SDK.Plugins.StatisticTag;

using Mimenia.SDK.GUI;

namespace Mimenia.SDK.BannerRouter
{
    public class BannerRouter : MonoBehaviour
    {
        public static bool IsInitialized { get; private set; } = false;
        
        /// <summary>
        /// Minimum player level at which the table is requested; LoadConfig and OnLevelUp both
        /// check it.
        /// </summary>
        [Sirenix.OdinInspector.BoxGroup("Conditions")]
        public int Level = 5;
        /// <summary>
        /// Reward templates; each item's count is multiplied by the number of games rewarded in one
        /// install check.
        /// </summary>
        [Sirenix.OdinInspector.BoxGroup("Rewards")]
        public Items.Item[] InstallRewards = new Items.Item[1];
        
        /// <summary>
        /// Start of both the table address and the art addresses; the platform name follows it
        /// directly.
        /// </summary>
        [SerializeField]
        [Sirenix.OdinInspector.BoxGroup("Server")]
        private string serverURL = "http://promo-content.example/content/";
        /// <summary>
        /// Passed only to the FileLoader; it is not part of either address.
        /// </summary>
        [SerializeField]
        [Sirenix.OdinInspector.BoxGroup("Server")]
        private string folderName = "twist";

        /// <summary>
        /// Filled by UpdateLists with PICTURE and ICON entries; nothing in this class removes
        /// entries from these lists.
        /// </summary>
        private readonly List<LoadedFile> banners = new List<LoadedFile>();
        private readonly List<LoadedFile> icons = new List<LoadedFile>();
        private FileLoader files;

        /// <summary>
        /// Saved as its integer value, so reordering the members changes the meaning of data
        /// already stored in PlayerPrefs.
        /// </summary>
        private enum InstallState
        {
            NotInstalled,
            ClickedBanner,
            ClickedIcon,
            GotReward,
        }

        /// <summary>
        /// Keyed by the BUNDLE value of the art; UpdateLists adds unseen bundles as NotInstalled,
        /// and the clicks and the install check move them on.
        /// </summary>
        private static Dictionary<string, InstallState> installState = new Dictionary<string, InstallState>();
        /// <summary>
        /// Set when LoadConfigRoutine starts and cleared only in FinalizeConfigLoad, so LoadConfig
        /// is ignored until a running load finalizes.
        /// </summary>
        private static bool isConfigLoading = false;

        /// <summary>
        /// Whether at least one picture or icon has loaded during the current load; both must be
        /// true to finalize.
        /// </summary>
        private static bool gotLoadedBanners;
        private static bool gotLoadedIcons;
        /// <summary>
        /// Raw table text, emptied at the start of each load and read by ParseConfig on the worker
        /// task.
        /// </summary>
        private static string config;
        /// <summary> The table being read off the game's thread (it takes real time) </summary>
        internal static System.Threading.Tasks.Task parsing;
        
        /// <summary>
        /// Maps enum member names to values so table headers can be matched.
        /// </summary>
        private static Dictionary<string, FileParam> fileParamKeys;
        /// <summary>
        /// Scratch dictionary reused for every row; RegisterFile copies its entries into the file
        /// before the next row clears it.
        /// </summary>
        private static Dictionary<FileParam, string> tempFileData;

        /// <summary>
        /// Enum.GetNames and Enum.GetValues list members in the same order, so index i pairs each
        /// name with its own value.
        /// </summary>
        static BannerRouter()
        {
            string[] paramNames = Enum.GetNames(typeof(FileParam));
            Array paramEnums = Enum.GetValues(typeof(FileParam));
                        
            fileParamKeys = new Dictionary<string, FileParam>(paramNames.Length);
                        
            for (int i = paramNames.Length - 1; i >= 0; i--)
            {
                string paramName = paramNames[i];
                FileParam paramEnum = (FileParam)paramEnums.GetValue(i);
                fileParamKeys.Add(paramName, paramEnum);
            }

            tempFileData = new Dictionary<FileParam, string>(fileParamKeys.Count);
        }

        private static string serverAddress = null;
        /// <summary>
        /// Built once and cached as serverURL + platform + "/" + bundle identifier +
        /// "/banners.php". It stays null while no instance exists and nothing is cached.
        /// </summary>
        public static string ServerAddress
        {
            get
            {
                if (string.IsNullOrEmpty(serverAddress) && Instance != null)
                {
                    serverAddress = Instance.serverURL + Config.BundleManager.platform.ToString() + "/" + Config.CurrentBundle.identifier + "/banners.php";
                }

                return serverAddress;
            }
        }

        private static string artURLPrefix = null;
        /// <summary>
        /// Joins the cached prefix (serverURL, platform, slash) with the game bundle and checksum,
        /// e.g. prefix + "com.game/ab12.jpg". If no instance existed when first called, the prefix
        /// is null and the result starts at the bundle.
        /// </summary>
        public static string ArtURL(string _checksum, string _gameBundle)
        {
            if (string.IsNullOrEmpty(artURLPrefix) && Instance != null)
            {
                artURLPrefix = Instance.serverURL + Config.BundleManager.platform.ToString() + "/";
            }

            return artURLPrefix + _gameBundle + "/" + _checksum + ".jpg";
        }

        public static BannerRouter Instance { get; private set; }

        public static event Action OnInitialized;
        /// <summary>
        /// Raised for every file load result, success or failure, after the finalize check in
        /// FileLoadedCallback.
        /// </summary>
        public static event Action<LoadedFile, bool> OnFileLoaded;

        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                // ServerAddress is read after Instance is set, so it can be built here.
                files = new FileLoader(folderName, this, ServerAddress);

                Player.OnAfterLoaded += OnLoaded;
                Player.OnLevelUp += OnLevelUp;

                // If the player finished loading before this object woke, the event has already
                // fired, so OnLoaded is called directly as a first load.
                if (Player.Current.LoadingPhase >= Player.LoadPhase.Success)
                {
                    OnLoaded(Player.Current, true);
                }
            }
            else
            {
                // A second router destroys its whole game object and leaves the first as Instance.
                Destroy(gameObject);
            }
        }

        private void OnApplicationPause(bool _isPaused)
        {
            // On resume, a new day or an unfinished load reloads the table; otherwise only
            // installs are rechecked. Pausing does nothing.
            if (!_isPaused && (Player.Current.IsDateChangedNow || !IsInitialized))
            {
                LoadConfig();
            }
            else if (!_isPaused && IsInitialized)
            {
                StartCoroutine(CheckInstalledGames());
            }
        }

        private void OnLoaded(Player _player, bool _isFirstLoad)
        {
            if (_player.IsCurrent() && _isFirstLoad)
            {
                // Restores the cached file list and install states before deciding whether a new
                // table is needed.
                Deserialize();

                // A new day or an empty cache requests a fresh table after 3 seconds; otherwise
                // the cached entries go straight to validation.
                if (_player.IsDateChanged || files.Files.Count == 0)
                {
                    LoadConfig(3.0f);
                }
                else
                {
                    StartCoroutine(ValidateConfigRoutine());
                }
            }
        }

        private void OnLevelUp(Player _player)
        {
            if (_player.IsCurrent() && _player.level >= Level && !IsInitialized)
            {
                LoadConfig();
            }
        }

        private void LoadConfig(float _delay = 0.0f)
        {
            // Does nothing below Level or while a load runs; OnLevelUp calls again once the level
            // is reached.
            if (Player.Current.level >= Level && !isConfigLoading)
            {
                StartCoroutine(LoadConfigRoutine(_delay));
            }
        }

        private IEnumerator LoadConfigRoutine(float _delay = 0f)
        {
            isConfigLoading = true;
            // With IsInitialized false, Banners and Icons return null until this load finalizes.
            IsInitialized = false;
            config = string.Empty;

            if (_delay > 0.0f)
            {
                yield return new WaitForSeconds(_delay);
            }

            // Waits until a usable table arrives; the download retries without limit.
            yield return StartCoroutine(DownloadConfigFile());
            // Actualize(false) runs before parsing; RegisterFile then sets FileActual on each
            // entry named in the new table, and DeleteInactual runs after parsing.
            files.Actualize(false);

            // ParseConfig runs on the thread pool and the task is also stored in the static
            // parsing field; the coroutine polls it once per frame.
            var task = parsing = System.Threading.Tasks.Task.Run(ParseConfig);
            while (!task.IsCompleted) { yield return null; }
            yield return null;

            // A table that failed to parse drops nothing from the cache.
            if (!task.IsFaulted)
                files.DeleteInactual();
            yield return null;

            StartCoroutine(ValidateConfigRoutine());
        }

        /// <summary>
        /// Order matters: lists are rebuilt before installs are checked, since the check looks up
        /// art in them, and state is saved before downloads start.
        /// </summary>
        private IEnumerator ValidateConfigRoutine()
        {
            UpdateLists();
            yield return null;

            yield return StartCoroutine(CheckInstalledGames());
            yield return null;
            
            Serialize();
            yield return null;

            // Starts downloads with FileLoadedCallback called per file; a false result means
            // nothing needs downloading, so the load finalizes now.
            bool needDownload = files.UpdateFiles(null, FileLoadedCallback);

            if (!needDownload)
            {
                FinalizeConfigLoad();
                yield break;
            }

            // Files already loaded count toward finalizing; if neither this nor the line above
            // ends the load, FileLoadedCallback ends it when the missing kind arrives.
            gotLoadedBanners = banners.FindAll(t => t.IsLoaded).Count > 0;
            gotLoadedIcons = icons.FindAll(t => t.IsLoaded).Count > 0;

            if (gotLoadedBanners && gotLoadedIcons)
            {
                FinalizeConfigLoad();
                yield break;
            }
        }

        private void FileLoadedCallback(LoadedFile _loadedFile, bool _isLoaded)
        {
            if (!IsInitialized)
            {
                TryFinalizeConfigLoad(_loadedFile, _isLoaded);
            }

            OnFileLoaded.Execute(_loadedFile, _isLoaded);
        }

        /// <summary>
        /// Failed loads are ignored, and types other than ICON and PICTURE change no flag; one
        /// success of each kind finalizes.
        /// </summary>
        private void TryFinalizeConfigLoad(LoadedFile _loadedFile, bool _isLoaded)
        {
            if (!_isLoaded)
            {
                return;
            }
            else
            {
                switch (_loadedFile.Type)
                {
                    case FileType.ICON: gotLoadedIcons = true; break;
                    case FileType.PICTURE: gotLoadedBanners = true; break;
                }

                if (gotLoadedBanners && gotLoadedIcons)
                {
                    // Removing a handler that was never added leaves the event unchanged.
                    OnFileLoaded -= TryFinalizeConfigLoad;
                    FinalizeConfigLoad();
                }
            }
        }

        private void FinalizeConfigLoad()
        {
            IsInitialized = true;
            isConfigLoading = false;

            OnInitialized.Execute();
        }

        /// <summary>
        /// Bodies of five characters or fewer are treated like HTTP or network errors: wait 20
        /// seconds and request again.
        /// </summary>
        private IEnumerator DownloadConfigFile()
        {
            while (true)
            {
                // The using declaration disposes each request at the end of its loop pass.
                using var request = UnityEngine.Networking.UnityWebRequest.Get(ServerAddress);

                yield return request.SendWebRequest();

                if (!request.isHttpError && !request.isNetworkError)
                {
                    var downloadedConfig = request.downloadHandler.text;

                    if (!string.IsNullOrEmpty(downloadedConfig) && downloadedConfig.Length > 5)
                    {
                        config = downloadedConfig;
                        yield break;
                    }
                }

                yield return new WaitForSeconds(20.0f);
            }
        }

        /// <summary>
        /// Row 0 holds tab-separated headers; each later row describes one game. E.g. headers NAME,
        /// BUNDLE, BANNER, ICON with row Foo, com.foo, ab12, cd34 register a PICTURE with checksum
        /// ab12 and an ICON with cd34, both carrying NAME and BUNDLE. Any exception faults the
        /// task.
        /// </summary>
        async System.Threading.Tasks.Task ParseConfig()
        {
            string[] dataRows = config.Split('\n');
            FileParam[] columns = this.ParseColumns(dataRows[0].Split('\t'));

            for (int i = 1; i < dataRows.Length; i++)
            {
                if (string.IsNullOrEmpty(dataRows[i]))
                {
                    continue;
                }

                this.ParseFile(columns, dataRows[i].Split('\t'));
                // The 100 ms pause per row means a 50-row table takes at least 5 seconds to parse.
                await System.Threading.Tasks.Task.Delay(100);
            }
        }

        /// <summary>
        /// Rows whose cell count differs from the header count are skipped, and logged only when
        /// some cell has text.
        /// </summary>
        private void ParseFile(FileParam[] _columns, string[] _data)
        {
            if (_columns != null && _data != null && _columns.Length == _data.Length)
            {
                tempFileData.Clear();
                for (int j = 0; j < _columns.Length; j++)
                {
                    // Add throws if two columns map to the same FileParam, including two
                    // unrecognized headers, which faults the parse task.
                    tempFileData.Add(_columns[j], _data[j].Trim());
                }

                // A missing BANNER, ICON or BUNDLE column throws KeyNotFoundException here.
                string banner = tempFileData[FileParam.BANNER];
                string icon = tempFileData[FileParam.ICON];
                string bundle = tempFileData[FileParam.BUNDLE];

                // Removed so checksums are not copied into file values; NAME, BUNDLE and any other
                // columns stay.
                tempFileData.Remove(FileParam.BANNER);
                tempFileData.Remove(FileParam.ICON);

                RegisterFile(banner, bundle, FileType.PICTURE, tempFileData);
                RegisterFile(icon, bundle, FileType.ICON, tempFileData);
            }
            else if (_data != null && _data.Length > 0)
            {
                string errMessage = string.Empty;
                bool haveAnyData = false;

                foreach (string s in _data)
                {
                    errMessage += s + "|";
                    if (!string.IsNullOrEmpty(s))
                    {
                        haveAnyData = true;
                    }
                }

                if (haveAnyData)
                {
                    Debug.LogError("error parcing " + errMessage);
                }

                return;
            }
        }

        /// <summary>
        /// Headers are trimmed and upper-cased before lookup; headers matching no FileParam name
        /// keep the enum's default value.
        /// </summary>
        private FileParam[] ParseColumns(string[] _columnsNames)
        {
            FileParam[] result = new FileParam[_columnsNames.Length];

            for (int i = result.Length - 1; i >= 0; i--)
            {
                string paramName = _columnsNames[i].Trim().ToUpper();

                if (fileParamKeys.TryGetValue(paramName, out FileParam paramEnum))
                {
                    result[i] = paramEnum;
                }
            }

            return result;
        }

        /// <summary>
        /// Rows whose NAME and type match no entry in the loader are dropped. A changed checksum
        /// gives the entry a new art address and calls Clear on it before the row's values are
        /// copied in.
        /// </summary>
        private void RegisterFile(string _checksum, string _gameBundle, FileType _type, Dictionary<FileParam, string> _values)
        {
            LoadedFile file = null;

            // This runs on the parse task rather than the main thread, so the loader and each file
            // are locked while read or written.
            lock (files)
            {
                file = files.GetFile(_values[FileParam.NAME], _type);
            }

            if (file == null)
            {
                return;
            }

            lock (file)
            {
                if (file.Checksum != _checksum)
                {
                    file.Checksum = _checksum;
                    file.url = ArtURL(_checksum, _gameBundle);
                    file.Clear();
                }

                foreach (var pair in _values)
                {
                    file.SetValue(pair.Key, pair.Value);
                }

                file.FileActual = true;
            }
        }

        private void UpdateLists()
        {
            foreach (var file in files.Files)
            {
                List<LoadedFile> list;

                switch (file.Type)
                {
                    case FileType.PICTURE: list = banners; break;
                    case FileType.ICON: list = icons; break;
                    default: list = null; break;
                }

                if (list != null && !list.Contains(file))
                {
                    list.Add(file);

                    // One install entry per bundle, however many files share it; states restored
                    // by Deserialize are kept.
                    if (!installState.ContainsKey(file.GetValue(FileParam.BUNDLE)))
                    {
                        installState.Add(file.GetValue(FileParam.BUNDLE), InstallState.NotInstalled);
                    }
                }
            }
        }

        public static bool IsRewardRecieved(string _gameId)
        {
            // Unknown ids count as NotInstalled, so they return false.
            return installState.GetOrDefault(_gameId, InstallState.NotInstalled) == InstallState.GotReward;
        }

        /// <summary>
        /// Reads Instance and installState, so it needs a live router; rewards from one pass are
        /// granted together in a single dialog.
        /// </summary>
        private static IEnumerator CheckInstalledGames()
        {
            string gameList = string.Empty;
            // Keys are copied so installState can be written inside the loop.
            List<string> keys = new List<string>(installState.Keys);
            List<string> rewards = new List<string>();

            foreach (var bundle in keys)
            {
                if ((installState[bundle] == InstallState.GotReward))
                {
                    continue;
                }

                if (NativeTools.CheckPackageAppIsPresent(bundle, false))
                {
                    // Only a click recorded before the install earns a reward; a game found
                    // installed without a click becomes GotReward with nothing granted, which also
                    // drops its banners from GetRandom.
                    if ((installState[bundle] == InstallState.ClickedBanner) || (installState[bundle] == InstallState.ClickedIcon))
                    {
                        // The latest click decides which list is searched, since ClickBanner and
                        // ClickIcon overwrite each other's state.
                        var artsList = installState[bundle] == InstallState.ClickedBanner ? Instance.banners : Instance.icons;

                        var file = artsList.Find(b => b.GetValue(FileParam.BUNDLE) == bundle);

                        if (file != null)
                        {
                            // Names are joined by newlines, e.g. "Foo\nBar" for two games.
                            gameList += (rewards.Count > 0 ? "\n" : string.Empty) + file.GetValue(FileParam.NAME);
                            rewards.Add(bundle);
                            Statistics.SetEvent(
                                installState[bundle] == InstallState.ClickedBanner ? "BANNER_INSTALL" : "ICON_INSTALL",
                                file.Checksum);
                        }
                        else
                        {
                            Debug.LogError("Clicked non-existent art for " + bundle);
                        }
                    }
                    else
                    {
                        installState[bundle] = InstallState.GotReward;
                    }
                }

                // Checks one bundle every 0.1 seconds.
                yield return new WaitForSeconds(0.1f);
            }

            NativeTools.CheckPackageAppIsPresentFinalize();
            yield return null;

            if (rewards.Count == 0)
            {
                yield break;
            }

            // States become GotReward before items are granted and are saved just after, so the
            // same install is not paid again.
            foreach(var app in rewards)
            {
                installState[app] = InstallState.GotReward;
            }

            var rewardItems = GetInstallRewards(rewards.Count);

            // The Storage entity's view, when present, is given as the origin of the item effects,
            // which are held back here and played by the dialog's collect button.
            var ent = Player.Current.Entities.GetEntity("Storage");
            Player.Current.Items.EffectDelayBegin();
            Player.Current.Items.AddItems(
                rewardItems, 
                ent != null ? ent.ViewGameObject : null,
                RewardFor.PROMO, 
                Items.ProcessMethod.NoCheck, 
                Items.DisplayType.Normal);
            var effects = Player.Current.Items.EffectDelayEnd();

            Instance.Serialize();
            Player.Current.Save(false, false);

            UIDialog.ShowQueued(
                Language.Get("gift_default_title"),
                Language.Get("Twist_reward", rewards.Count.ToString()) + gameList, rewardItems,
                new UIDialog.ButtonDefault(Language.Get("collect"), () => 
                {
                    Player.Current.Items.EffectDelayExecute(effects);
                    GUIManager.Instance.OpenWindow<UISuperFriendly>();
                    return;
                }, true));
        }

        private static Items.Item[] GetInstallRewards(int _count)
        {
            // E.g. a template count of 50 with two rewarded games gives 50 * 2 = 100; Count is
            // cast to int before multiplying.
            Items.Item[] result = new Items.Item[Instance.InstallRewards.Length];

            for (int i = result.Length - 1; i >= 0; i--)
            {
                var template = Instance.InstallRewards[i];
                result[i] = new Items.Item(template.Data, (int)template.Count * _count);
            }

            return result;
        }

        private void Serialize()
        {
            // Stored under the "twist" key as {"list": loader data, "install": {bundle: state
            // number}}.
            JsonObject data = new JsonObject();

            data["list"] = this.files.Serialize();

            JsonObject install = new JsonObject();
            foreach (var p in installState)
            {
                install.Add(p.Key, (int)p.Value);
            }

            data["install"] = install;

            PlayerPrefs.SetString("twist", data.ToJson());
            PlayerPrefs.Save();
        }

        private void Deserialize()
        {
            // Any exception is swallowed, keeping whatever was restored before it.
            try
            {
                JsonObject data = JsonObject.FromJson(PlayerPrefs.HasKey("twist") ? PlayerPrefs.GetString("twist") : string.Empty);

                if (data == null)
                {
                    return;
                }

                if (data.ContainsKey("list"))
                {
                    files.Deserialize(data["list"].ToString());
                }

                if (data.ContainsKey("install"))
                {
                    // Install states are replaced only when saved data has an install section;
                    // each value is cast with NotInstalled as fallback.
                    installState.Clear();
                    JsonObject installed = data.Get<JsonObject>("install", null);

                    if (installed != null)
                    {
                        foreach (var p in installed)
                        {
                            installState[p.Key] = p.Value.Cast(InstallState.NotInstalled);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private static List<LoadedFile> Banners
        {
            // Null until a load finalizes, so callers get nothing while a table is being replaced.
            get { return Instance == null || !IsInitialized ? null : Instance.banners; }
        }

        private static List<LoadedFile> Icons
        {
            get { return Instance == null || !IsInitialized ? null : Instance.icons; }
        }

        /// <summary>
        /// Weighted pick by PERC among loaded files; returns null if the router is not initialized,
        /// the list is empty, or no file survives filtering.
        /// </summary>
        private static LoadedFile GetRandom(FileType _type, string exclude)
        {
            if (_type == FileType.PICTURE && (Banners == null || Banners.Count == 0) ||
                 _type == FileType.ICON && (Icons == null || Icons.Count == 0))
            {
                return null;
            }

            // Filters work on a copy so the shared list is untouched.
            List<LoadedFile> list = (_type == FileType.PICTURE ? Banners : Icons).ToList();

            list.RemoveAll(t => !t.IsLoaded);

            if (_type == FileType.PICTURE)
            {
                // Only banners drop rewarded games; icons keep them, and ClickIcon logs ICON_GAME
                // for those.
                list.RemoveAll(f => installState.ContainsKey(f.GetValue(FileParam.BUNDLE)) && installState[f.GetValue(FileParam.BUNDLE)] == InstallState.GotReward);
            }

            // Exclusion by checksum applies only with more than one candidate, so a lone file can
            // repeat.
            if (!string.IsNullOrEmpty(exclude) && list.Count > 1)
            {
                list.RemoveAll(lf => lf.Checksum == exclude);
            }

            int sumPerc = 0;
            foreach (var file in list)
            {
                sumPerc += file.GetIntValue(FileParam.PERC);
            }

            // Range is exclusive of sumPerc; with weights 30 and 70, rnd is 0 to 99.
            var rnd = UnityEngine.Random.Range(0, sumPerc);
            var weightSoFar = 0;

            LoadedFile result = null;
            foreach (var file in list)
            {
                // Tracing weights A=30, B=70: rnd 50 takes A, adds 30, then B since 30 < 50,
                // reaches 100 and stops with B; rnd 0 to 30 stop at A.
                if (result == null || weightSoFar < rnd)
                {
                    result = file;
                }

                weightSoFar += file.GetIntValue(FileParam.PERC);

                if (weightSoFar >= rnd)
                {
                    break;
                }
            }

            return result;
        }

        public static LoadedFile GetRandomBanner(string _exclude = "")
        {
            return (GetRandom(FileType.PICTURE, _exclude));
        }

        public static LoadedFile GetRandomIcon(string _exclude = "")
        {
            return (GetRandom(FileType.ICON, _exclude));
        }

        public static LoadedFile FindBanner(string _checksum)
        {
            // Falls back to a random banner when the checksum is not found or lists are
            // unavailable.
            var result = Banners == null ? null : Banners.Find(b => b.Checksum == _checksum);
            if (result != null)
            {
                return result;
            }

            return GetRandomBanner(string.Empty);
        }

        public static void ClickBanner(LoadedFile pFile)
        {
            if (pFile == null)
            {
                Debug.Log("Empty file ");
                return;
            }

            // A rewarded bundle keeps GotReward and logs nothing; the link opens either way.
            if (!installState.ContainsKey(pFile.GetValue(FileParam.BUNDLE)) || installState[pFile.GetValue(FileParam.BUNDLE)] != InstallState.GotReward)
            {
                installState[pFile.GetValue(FileParam.BUNDLE)] = InstallState.ClickedBanner;
                Instance.Serialize();
                Statistics.SetEvent("BANNER_STORE", pFile.Checksum);
            }

            NativeTools.OpenURL(pFile.Link);
        }

        public static void ClickIcon(LoadedFile pFile)
        {
            if (pFile == null)
            {
                Debug.Log("Empty file");
                return;
            }

            // Same as ClickBanner, but rewarded bundles log ICON_GAME and the link opens as an app
            // link.
            if (!installState.ContainsKey(pFile.GetValue(FileParam.BUNDLE)) || installState[pFile.GetValue(FileParam.BUNDLE)] != InstallState.GotReward)
            {
                installState[pFile.GetValue(FileParam.BUNDLE)] = InstallState.ClickedIcon;
                Instance.Serialize();
                Statistics.SetEvent("ICON_STORE", pFile.Checksum);
            }
            else
            {
                Statistics.SetEvent("ICON_GAME", pFile.Checksum);
            }

            NativeTools.OpenAppLink(pFile.Link);
        }

        public void ShowBannerQueued()
        {
            // While a window is open, queues a callback that retries after 5 seconds, repeating
            // until none is open.
            if (!GUIManager.Instance.AnyWindowsOpened(false, false, false, true))
            {
                ShowBanner();
            }
            else
            {
                GUIManager.Instance.CallInQueue(() => Clocks.CallIn(ShowBannerQueued, 5f), false, false, false, true);
            }
        }

        private void ShowBanner()
        {
            // Either opens the UISuperFriendly window or shows QuitWindow, depending on
            // Player.FBAvailible.
            if (Player.FBAvailible)
            {
                GUIManager.Instance.OpenWindow<UISuperFriendly>();
            }
            else
            {                
                QuitWindow.Show(false);
            }
        }
    }
}
