using System.Collections.Generic;
using Mimenia.SDK.Networking;
using UnityEngine;

namespace Mimenia.SDK
{
    /// <summary>
    /// Turns a profile of the old format, whose values stood as keys of their own in PlayerPrefs,
    /// into a save slot of the new one.
    /// </summary>
    public static class ProfileConverter
    {
        private const string OldLevelKey = "lvl";

        public static bool OldProfile => PlayerPrefs.HasKey(OldLevelKey) && !Player.HaveSaves;

        /// <summary> Moves the old keys into the newest save slot; false when there was nothing to move </summary>
        public static bool Load()
        {
            if (!OldProfile)
                return false;
            var values = new Dictionary<string, string> {{"lvl", PlayerPrefs.GetInt(OldLevelKey).ToString()}};
            foreach (var type in Tools.ScriptInfo.Get(typeof(PlayerStored)).Subtypes)
            {
                string name = type.GetStaticFieldValue<string>("NameShort");
                if (string.IsNullOrEmpty(name) || !PlayerPrefs.HasKey(name))
                    continue;
                values[name] = PlayerPrefs.GetString(name);
                PlayerPrefs.DeleteKey(name);
            }
            PlayerPrefs.DeleteKey(OldLevelKey);
            ServerDataTransfer.SaveDataOnPref(OldLevelKey, values, "data_0");
            PlayerPrefs.Save();
            return true;
        }
    }
}
