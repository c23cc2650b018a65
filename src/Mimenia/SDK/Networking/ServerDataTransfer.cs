/*
 * Holds loaded profiles in memory as string name-to-value maps under a key, such as a user id or a
 * save-slot name, and moves them to and from PlayerPrefs slots and the profile server. Both
 * storage paths share the same private cache and the same JSON conversion, and a slot or reply
 * that is empty or unreadable leaves the cache as it was. The server methods are coroutines that
 * send a form body built by makeRequest. getDataFromServer reports success only through lastUID
 * once it has finished. zipLoader packs one profile as gzipped JSON, separately from that path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;

namespace Mimenia.SDK.Networking
{
    /// <summary> Where the game's servers are </summary>
    public static class ServerConfig
    {
        public static string profileURL = "https://profile.mimenia.local/profile.php";

        /// <summary> Seconds before a failed download is tried again </summary>
        public static float REPEAT_TIMEOUT = 10f;
    }

    public enum ServerModeName
    {
        getProfile,
        loadProfile,
        saveProfile
    }

    public enum StoreParamName
    {
        uid,
        level,
        data
    }

    /// <summary> The named values of a request to the profile server </summary>
    public class MessageArgs
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        /// <summary>
        /// Each name keeps a single value, because a second Add with the same name overwrites the
        /// first.
        /// </summary>
        public void Add(StoreParamName _name, string _value)
        {
            Values[_name.ToString()] = _value;
        }
    }

    /// <summary>
    /// Keeps the loaded profiles (key to name to value), reads and writes them in PlayerPrefs slots
    /// and exchanges them with the profile server.
    /// </summary>
    public static class ServerDataTransfer
    {
        /// <summary>
        /// The outer key is the profile's key and the inner map is name to value; every method here
        /// reads or writes this one map.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> cache = new Dictionary<string, Dictionary<string, string>>();

        /// <summary> The id of the last profile that came from the server; empty when none did </summary>
        public static string lastUID = string.Empty;

        /// <summary> The id that the profile is kept under on the server </summary>
        public static string UIDatServer => SocialManager.player != null && !string.IsNullOrEmpty(SocialManager.player.id) ? SocialManager.player.id : Player.Current.UserId;

        /// <summary>
        /// A missing key gets a new empty map stored under it, so the caller receives the cached
        /// map itself, and changes to it change the cache.
        /// </summary>
        public static Dictionary<string, string> GetCachedString(string _key)
        {
            Dictionary<string, string> values;
            if (!cache.TryGetValue(_key, out values))
                cache[_key] = values = new Dictionary<string, string>();
            return values;
        }

        /// <summary>
        /// Returns null when the name is absent, and still leaves an empty map cached for a key
        /// that was missing.
        /// </summary>
        public static string getCachedString(string _key, string _name)
        {
            string value;
            return GetCachedString(_key).TryGetValue(_name, out value) ? value : null;
        }

        /// <summary> Loads the profile kept in the PlayerPrefs slot; false when it is empty or broken </summary>
        public static bool getDataFromPref(string _key, string _prefKey)
        {
            var values = Parse(PlayerPrefs.GetString(_prefKey, string.Empty));
            // A broken or empty slot returns before the cache is touched, so the values already
            // loaded stay.
            if (values == null)
                return false;
            cache[_key] = values;
            return true;
        }

        public static void SaveDataOnPref(string _key, Dictionary<string, string> _values, string _prefKey)
        {
            // The cache gets a copy, so later edits to the caller's dictionary do not reach it.
            cache[_key] = new Dictionary<string, string>(_values);
            PlayerPrefs.SetString(_prefKey, ToJson(_values));
        }

        public static byte[] makeRequest(ServerModeName _mode, MessageArgs _args)
        {
            // For example, loadProfile with uid "a b" gives "mode=loadProfile&uid=a%20b"; values
            // are escaped but keys are not, and a null value is sent as empty.
            var body = new StringBuilder("mode=" + _mode);
            foreach (var pair in _args.Values)
                body.Append('&').Append(pair.Key).Append('=').Append(Uri.EscapeDataString(pair.Value ?? string.Empty));
            return Encoding.UTF8.GetBytes(body.ToString());
        }

        public static IEnumerator getDataFromServer(string _uid)
        {
            // Cleared first so it stays empty when the request fails or the reply can't be parsed;
            // the caller reads it once the coroutine has ended.
            lastUID = string.Empty;
            var args = new MessageArgs();
            args.Add(StoreParamName.uid, _uid);
            var request = new WWW(ServerConfig.profileURL, makeRequest(ServerModeName.loadProfile, args));
            // Waits until the download has finished; nothing below runs unless the caller drives
            // this enumerator as a coroutine.
            yield return request;

            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError("Profile loading failed: " + request.error);
                yield break;
            }
            var values = Parse(request.text);
            if (values == null)
                yield break;
            // The reply replaces the whole cached profile for this uid rather than merging into
            // it.
            cache[_uid] = values;
            lastUID = _uid;
        }

        public static IEnumerator SaveDataOnServer(string _uid, Dictionary<string, string> _values, MessageArgs _args)
        {
            // Writes into the caller's _args, so reusing the same args overwrites the earlier data
            // value.
            _args.Add(StoreParamName.data, ToJson(_values));
            var request = new WWW(ServerConfig.profileURL, makeRequest(ServerModeName.saveProfile, _args));
            yield return request;
            // A failed upload is only logged and not retried, and the cache is not changed either
            // way.
            if (!string.IsNullOrEmpty(request.error))
                Debug.LogError("Profile upload failed for " + _uid + ": " + request.error);
        }

        private static string ToJson(Dictionary<string, string> _values)
        {
            var json = new JsonObject();
            foreach (var pair in _values)
                json[pair.Key] = pair.Value;
            return json.ToJson();
        }

        private static Dictionary<string, string> Parse(string _text)
        {
            if (string.IsNullOrEmpty(_text))
                return null;
            try
            {
                var json = JsonObject.FromJson(_text);
                if (json == null)
                    return null;
                var values = new Dictionary<string, string>();
                foreach (var pair in json)
                    values[pair.Key] = pair.Value as string ?? Convert.ToString(pair.Value);
                return values;
            }
            catch (Exception e)
            {
                Debug.LogError("Broken profile: " + e.Message);
                return null;
            }
        }
    }

    /// <summary> Packs a profile for sending: its values as JSON, gzipped </summary>
    public class zipLoader
    {
        public byte[] getZip(string _id, Dictionary<string, string> _values)
        {
            // The id goes in first, so a profile value named "id" overwrites it.
            var json = new JsonObject {{"id", _id}};
            foreach (var pair in _values)
                json[pair.Key] = pair.Value;
            using (var output = new System.IO.MemoryStream())
            {
                // The gzip stream has to be disposed before ToArray so that its last compressed
                // block reaches the memory stream.
                using (var zip = new System.IO.Compression.GZipStream(output, System.IO.Compression.CompressionLevel.Optimal))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(json.ToJson());
                    zip.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }
    }
}
