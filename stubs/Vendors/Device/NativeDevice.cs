// Stand-in for the device behind the game's native plugin: the phone's list of installed apps, and the
// store or browser that a link opens (the game goes to the background and comes back).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class NativeDevice
{
    public static readonly HashSet<string> InstalledApps = new HashSet<string>();

    // The apps that this device installs when their store page is opened (the host's sample data).
    public static readonly HashSet<string> InstallOnOpen = new HashSet<string>();

    public static void OpenURL(string url)
    {
        Application.OpenURL(url);
        int idAt = url == null ? -1 : url.IndexOf("id=", StringComparison.Ordinal);
        if (idAt >= 0 && InstallOnOpen.Contains(url.Substring(idAt + 3)))
            InstalledApps.Add(url.Substring(idAt + 3));
        EngineHost.SendApplicationPause(true);
        EngineHost.SendApplicationPause(false);
    }
}
