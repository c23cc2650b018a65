using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
    /// <summary> What the device tells about itself </summary>
    public static class NativeTools
    {
        public static string IMEI => SystemInfo.deviceUniqueIdentifier;

        /// <summary>
        /// The device stand-in: the games installed on it. A test may fill it; the games that the
        /// sample data (Content/device.json, "installOnOpen") names are installed when their store
        /// page is opened.
        /// </summary>
        public static readonly HashSet<string> InstalledApps = new HashSet<string>();

        private static HashSet<string> installOnOpen;
        /// <summary> The device's package list, read once for a round of checks </summary>
        private static HashSet<string> packages;

        /// <summary> Whether the game is installed; with _finalize false the package list is kept for the next checks </summary>
        public static bool CheckPackageAppIsPresent(string _package, bool _finalize = true)
        {
            if (packages == null)
                packages = new HashSet<string>(InstalledApps);
            bool result = packages.Contains(_package);
            if (_finalize)
                CheckPackageAppIsPresentFinalize();
            return result;
        }

        /// <summary> Releases the package list after a round of checks </summary>
        public static void CheckPackageAppIsPresentFinalize()
        {
            packages = null;
        }

        /// <summary>
        /// Opens the link outside the game; the app goes to the background and comes back. On the
        /// stand-in device, the store page of a game that the sample data names installs it.
        /// </summary>
        public static void OpenURL(string _url)
        {
            Application.OpenURL(_url);
            if (installOnOpen == null)
            {
                installOnOpen = new HashSet<string>();
                foreach (var package in Content.Read("device")?.Get<JsonArray>("installOnOpen", null) ?? new JsonArray())
                    installOnOpen.Add(package as string);
            }
            int idAt = _url == null ? -1 : _url.IndexOf("id=", StringComparison.Ordinal);
            if (idAt >= 0 && installOnOpen.Contains(_url.Substring(idAt + 3)))
                InstalledApps.Add(_url.Substring(idAt + 3));
            EngineHost.SendApplicationPause(true);
            EngineHost.SendApplicationPause(false);
        }

        /// <summary> An app link opens the game when it is installed, else its store page; the device opens it as a URL </summary>
        public static void OpenAppLink(string _link)
        {
            OpenURL(_link);
        }
    }
}
