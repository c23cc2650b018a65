using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
    /// <summary> What the device tells about itself </summary>
    public static class NativeTools
    {
        public static string IMEI => SystemInfo.deviceUniqueIdentifier;

        /// <summary> The device's package list, read once for a round of checks </summary>
        private static HashSet<string> packages;

        /// <summary> Whether the game is installed; with _finalize false the package list is kept for the next checks </summary>
        public static bool CheckPackageAppIsPresent(string _package, bool _finalize = true)
        {
            if (packages == null)
                packages = new HashSet<string>(NativeDevice.InstalledApps);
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

        /// <summary> Opens the link outside the game; the app goes to the background and comes back </summary>
        public static void OpenURL(string _url)
        {
            NativeDevice.OpenURL(_url);
        }

        /// <summary> An app link opens the game when it is installed, else its store page; the device opens it as a URL </summary>
        public static void OpenAppLink(string _link)
        {
            OpenURL(_link);
        }
    }
}
