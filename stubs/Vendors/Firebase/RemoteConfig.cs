// Stand-in for the Firebase Remote Config SDK (namespace Firebase.RemoteConfig).
// The stand-in server holds no keys: a fetch completes at once and brings nothing, so Keys stays
// empty, activating changes nothing, and a value reads as the default (false).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig
{
    public static class FirebaseRemoteConfig
    {
        public static IEnumerable<string> Keys => Array.Empty<string>();

        public static Task FetchAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>Makes the last fetched set the active one; true when that changed anything (never: both are empty).</summary>
        public static bool ActivateFetched()
        {
            return false;
        }

        public static ConfigValue GetValue(string _key)
        {
            return default;
        }
    }

    public struct ConfigValue
    {
        public bool BooleanValue => false;
    }
}
