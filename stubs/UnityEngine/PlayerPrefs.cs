// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file in EngineHost.DataFolder.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "playerprefs.json";
        // key -> [kind ("s" or "i"), value]
        private static Dictionary<string, string[]> s_Data;

        private static Dictionary<string, string[]> Data
        {
            get
            {
                if (s_Data != null) return s_Data;
                var path = Path.Combine(EngineHost.DataFolder, FileName);
                try
                {
                    if (File.Exists(path)) s_Data = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path));
                }
                catch (System.Exception e) { Debug.LogWarning($"PlayerPrefs file {path} could not be read: {e.Message}"); }
                return s_Data ??= new Dictionary<string, string[]>();
            }
        }

        internal static void Unload() => s_Data = null;

        private static string Get(string key, string kind) => Data.TryGetValue(key, out var e) && e.Length == 2 && e[0] == kind ? e[1] : null;

        public static void SetString(string key, string value) => Data[key] = new[] { "s", value ?? "" };
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, "s") ?? defaultValue;

        public static void SetInt(string key, int value) => Data[key] = new[] { "i", value.ToString(CultureInfo.InvariantCulture) };
        public static int GetInt(string key)
            => int.TryParse(Get(key, "i"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;

        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void DeleteKey(string key) => Data.Remove(key);
        public static void DeleteAll() => Data.Clear();

        public static void Save()
        {
            if (s_Data == null) return;
            Directory.CreateDirectory(EngineHost.DataFolder);
            var path = Path.Combine(EngineHost.DataFolder, FileName);
            // The JSON is written to a .tmp file and then moved over the old file, whereas Unity
            // keeps PlayerPrefs in platform-specific storage.
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(s_Data));
            File.Move(path + ".tmp", path, true);
        }
    }
}
