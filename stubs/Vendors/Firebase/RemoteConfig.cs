// Stand-in for the Firebase Remote Config SDK (namespace Firebase.RemoteConfig).
// The stand-in server holds no keys: a fetch completes at once and brings nothing, so Keys stays
// empty and GetValue answers the default (empty) value for any key.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig
{
    public static class FirebaseRemoteConfig
    {
        private static readonly Dictionary<string, string> fetched = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> active = new Dictionary<string, string>();

        public static IEnumerable<string> Keys => active.Keys;

        public static Task FetchAsync()
        {
            // The server has no parameters to send, so the fetched set stays empty.
            fetched.Clear();
            return Task.CompletedTask;
        }

        /// <summary>Makes the last fetched set the active one; true when that changed anything.</summary>
        public static bool ActivateFetched()
        {
            var changed = active.Count != fetched.Count;
            active.Clear();
            foreach (var pair in fetched) active[pair.Key] = pair.Value;
            return changed;
        }

        public static ConfigValue GetValue(string _key)
        {
            return new ConfigValue(active.TryGetValue(_key, out var value) ? value : null);
        }
    }

    public struct ConfigValue
    {
        private readonly string text;

        internal ConfigValue(string _text)
        {
            text = _text;
        }

        public string StringValue => text ?? string.Empty;

        /// <summary>"true", "1", "yes" and "on" read as true, anything else (and no value) as false.</summary>
        public bool BooleanValue
        {
            get
            {
                switch (StringValue.Trim().ToLowerInvariant())
                {
                    case "true":
                    case "1":
                    case "yes":
                    case "on":
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
}
