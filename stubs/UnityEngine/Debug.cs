// Stand-in for the Unity engine: Debug, Application, Screen, Input.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
        internal static void LogException(Exception exception, Object context) => Console.WriteLine($"Exception in {context?.name}: {exception}");
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    /// <summary>
    /// isPlaying, internetReachability and version are fixed here, while Unity reports the real
    /// play state, network and build version.
    /// </summary>
    public static class Application
    {
        public static bool isPlaying => true;
        public static string persistentDataPath => EngineHost.DataFolder;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string version => "1.0.0";

        // Nothing is opened: the URL is logged and kept in EngineHost.LastOpenedUrl.
        public static void OpenURL(string url)
        {
            EngineHost.LastOpenedUrl = url;
            Console.WriteLine("OpenURL: " + url);
        }

        internal static void ResetState() => EngineHost.LastOpenedUrl = null;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => "standin-device-0001";
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
    }
}
