/*
 * Keeps a list of remote files stored under persistentDataPath/Loaded/<folder>, downloads them
 * through coroutines run on an owner MonoBehaviour, and saves the list as a JSON array. GetFile
 * finds or creates entries. UpdateFiles queues every file not yet loaded, and WhenLoaded chains
 * the downloads one at a time with a pause before each. When the queue is empty it reports whether
 * every file is loaded and starts another pass. Actualize and DeleteInactual mark and prune
 * entries. A changed flag lets Serialize reuse its cached JSON until the list changes.
 */
using System.Collections.Generic;
using UnityEngine.Networking;
using System.Collections;
using UnityEngine;

namespace Mimenia.SDK.Networking
{
    public class FileLoader : ISerializable<string>
    {
        private string folder;
        private const string baseFolder = "/Loaded/";
        /// <summary>
        /// Stays empty until Init runs at startup, so a Path read earlier has no persistent-data
        /// prefix.
        /// </summary>
        private static string folderPrefix = string.Empty;

        private string serverURL;
        private MonoBehaviour owner;
        private List<LoadedFile> needUpdate;
        private System.Action<bool> onUpdateComplete;
        private System.Action<LoadedFile, bool> onFileLoaded;

        private bool isLoading;

        [RuntimeInitializeOnLoadMethod]
        static void Init()
        {
            folderPrefix = Application.persistentDataPath;
        }

        public FileLoader(string _folder, MonoBehaviour _owner, string _serverURL)
        {
            owner = _owner;
            folder = _folder ?? string.Empty;
            serverURL = _serverURL;
        }

        /// <summary>
        /// For example, folder "banners" gives persistentDataPath + "/Loaded/banners".
        /// </summary>
        public string Path { get { return folderPrefix + baseFolder + folder; } }

        public List<LoadedFile> Files = new List<LoadedFile>();
        private bool changed = true;
        private string serialized = string.Empty;

        public LoadedFile GetFile(string _name, FileType _type)
        {
            // Returns the first entry that matches both type and NAME parameter. Otherwise it
            // creates one under Path, appends it and marks the list changed.
            foreach (LoadedFile file in Files)
            {
                if (file.Type != _type)
                {
                    continue;
                }

                if (file.GetValue(FileParam.NAME) == _name)
                {
                    return file;
                }
            }

            LoadedFile result = LoadedFile.Create(_name, Path, _type);
            Files.Add(result);
            changed = true;

            return result;
        }

        private LoadedFile GetFile(JsonObject _data)
        {
            if (_data == null)
            {
                return null;
            }

            // An entry restored again (the list is read on every load event) keeps the known file.
            LoadedFile result = LoadedFile.Create(string.Empty, Path, FileType.NONE);
            result.Deserialize(_data);
            LoadedFile known = Files.Find(_file => _file.Type == result.Type && _file.Name == result.Name);
            if (known != null)
                return known;
            Files.Add(result);
            changed = true;
            return result;
        }

        /// <summary>
        /// The delay is waited inside the coroutine before the request is built.
        /// </summary>
        public void DownloadFile(LoadedFile _file, System.Action<LoadedFile, bool> _onLoaded = null, float _delay = 0)
        {
            owner.StartCoroutine(LoaderRoutine(_file, _onLoaded, _delay));
        }

        public bool UpdateFiles(System.Action<bool> _onAllLoaded = null, System.Action<LoadedFile, bool> _onFileLoaded = null)
        {
            // Returns false while a pass is running or when nothing needs loading, and true only
            // when a new pass starts.
            if (isLoading)
            {
                return false;
            }

            onUpdateComplete = _onAllLoaded;
            onFileLoaded = _onFileLoaded;

            foreach (LoadedFile file in Files)
            {
                if (!file.IsLoaded)
                {
                    if (needUpdate == null)
                    {
                        needUpdate = new List<LoadedFile>();
                    }
                    needUpdate.Add(file);
                }
            }

            if (needUpdate != null && needUpdate.Count > 0)
            {
                // Passing a null file starts the chain without reporting any file. The first
                // download waits the normal delay for its type.
                WhenLoaded(null, true);
                return true;
            }

            return false;
        }

        private void WhenLoaded(LoadedFile _file, bool _isLoaded)
        {
            if (_file != null)
            {
                // Execute is called on the stored callback, which may be null when none was given.
                onFileLoaded.Execute(_file, _isLoaded);
            }

            if (needUpdate.Count > 0)
            {
                isLoading = true;

                LoadedFile toLoad = needUpdate[0];
                // Files are taken first-in, first-out. A file that failed is not put back into
                // this pass.
                needUpdate.Remove(toLoad);
                float delay;
                // The pause depends on the previous result but on the next file's type. After a
                // failure it is ServerConfig.REPEAT_TIMEOUT. After a success it is 1.5 s before an
                // icon, 5 s before a picture, and 0.5 s otherwise.
                if (!_isLoaded)
                {
                    delay = ServerConfig.REPEAT_TIMEOUT;
                }
                else
                {
                    switch (toLoad.Type)
                    {
                        case FileType.ICON:
                            delay = 1.5f;
                            break;
                        case FileType.PICTURE:
                            delay = 5f;
                            break;
                        default:
                            delay = 0.5f;
                            break;
                    }
                }

                DownloadFile(toLoad, WhenLoaded, delay);
                return;
            }
            else
            {
                isLoading = false;
                if (onUpdateComplete != null)
                {
                    // Reports true only if every file in the list is now loaded, not just the ones
                    // in this pass.
                    onUpdateComplete.Invoke(Files.TrueForAll(_file => _file.IsLoaded));
                }

                // Reuses the same callbacks, so any file still unloaded starts a new pass straight
                // away.
                UpdateFiles(onUpdateComplete, onFileLoaded);
            }
        }

        IEnumerator LoaderRoutine(LoadedFile _file, System.Action<LoadedFile, bool> _onLoaded = null, float _delay = 0)
        {
            if (_delay > 0)
            {
                yield return new WaitForSeconds(_delay);
            }

            string url = _file.url;
            // With no url the file name is appended to serverURL. A url without "http" is treated
            // as relative, so "img/a.png" becomes serverURL + "img/a.png". Any other url is used
            // as is.
            if (string.IsNullOrEmpty(url))
            {
                url = serverURL + _file.FileName;
            }
            else if (!url.Contains("http"))
            {
                url = serverURL + url;
            }

            // Icons and pictures use a texture request so DownloadHandlerTexture can decode the
            // result.
            var request = _file.Type == FileType.ICON || _file.Type == FileType.PICTURE ? UnityWebRequestTexture.GetTexture(url) : UnityWebRequest.Get(url);

            using (request)
            {
                yield return request.SendWebRequest();

                // A network error or an HTTP error reports false and leaves the file's content
                // unchanged.
                if (request.isNetworkError || request.isHttpError)
                {
                    _onLoaded.Execute(_file, false);
                }
                else
                {
                    switch (_file.Type)
                    {
                        case FileType.ICON:
                        case FileType.PICTURE:
                            _file.Texture = DownloadHandlerTexture.GetContent(request);
                            break;
                        default:
                            _file.Text = request.downloadHandler.text;
                            break;
                    }

                    _onLoaded.Execute(_file, true);
                }
            }
        }

        public void Actualize(bool _isActual)
        {
            foreach (LoadedFile file in Files)
            {
                file.FileActual = _isActual;
            }
        }

        public int DeleteInactual()
        {
            int result = 0;
            // Walking backwards keeps RemoveAt from shifting entries not yet visited. Only entries
            // with a name are counted, but every inactual entry is cleared, removed and disposed.
            for (int i = Files.Count - 1; i >= 0; i--)
            {
                LoadedFile file = Files[i];
                if (file.FileActual)
                {
                    continue;
                }

                file.Clear();

                if (!string.IsNullOrEmpty(file.Name))
                {
                    result++;
                }

                Files.RemoveAt(i);
                changed = true;
                file.Dispose();
            }

            return result;
        }

        public string Serialize()
        {
            // The JSON is rebuilt only after the list changed or when nothing is cached yet.
            if (changed || string.IsNullOrEmpty(serialized))
            {
                JsonArray resultData = new JsonArray();
                foreach (LoadedFile file in Files)
                {
                    resultData.Add(file.Serialize());
                }

                serialized = resultData.ToJson();
                changed = false;
            }

            return serialized;
        }

        public void Deserialize(string _data)
        {
            // Empty input leaves the list as is. Restored entries are added to the list, not
            // swapped in; entries already in the list are kept.
            if (string.IsNullOrEmpty(_data))
            {
                return;
            }

            JsonArray array = JsonArray.FromJson(_data);
            foreach (JsonObject entry in array)
            {
                GetFile(entry);
            }
        }
    }
}
