/*
 * Stores the data of any manager that subscribes under a key of its own, as one part of the
 * player's profile. Subscriptions live in a static table shared by every instance. Serialize
 * merges the last loaded JSON with each subscriber's fresh output, and Deserialize hands each
 * subscriber the value under its key.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Mimenia.SDK
{
    /// <summary>
    /// Saves the data of the game's managers, each under its own key, with the profile.
    /// </summary>
    public class PlayerData : PlayerStored
    {
        public new const string NameShort = "pd";
        public new const string NameFull = "Player Data";

        private class Subscriber
        {
            public Func<Player, object> Serialize;
            public Action<Player, object> Deserialize;
        }

        /// <summary>
        /// A later subscription with the same key replaces the earlier one.
        /// </summary>
        private static readonly Dictionary<string, Subscriber> subscribers = new Dictionary<string, Subscriber>();

        /// <summary>
        /// Holds the last loaded or saved JSON, so keys with no current subscriber are carried over
        /// into the next save.
        /// </summary>
        private JsonObject loaded = new JsonObject();

        /// <summary>
        /// With _loadNow, a subscriber that comes after the profile has loaded reads its data at once.
        /// </summary>
        public static void SerializationSubscribe<T>(string _key, Func<Player, T> _serialize, Action<Player, T> _deserialize, bool _loadNow = true) where T : class
        {
            // Data of the wrong type reaches the typed callback as null because of the cast with
            // as.
            subscribers[_key] = new Subscriber
            {
                Serialize = _player => _serialize(_player),
                Deserialize = (_player, _data) => _deserialize(_player, _data as T)
            };

            var player = Player.Current;
            // Once the profile has loaded, a new subscriber gets its data at once; it gets null
            // when no PlayerData component is found.
            if (_loadNow && player != null && player.Loaded)
            {
                var data = player.GetComponent<PlayerData>();
                _deserialize(player, data != null ? data.loaded.Get<object>(_key) as T : null);
            }
        }

        public static void SerializationUnsubscribe(string _key)
        {
            subscribers.Remove(_key);
        }

        public override JsonObject Serialize()
        {
            // Keys of managers that are gone stay as they were loaded.
            var json = new JsonObject();
            foreach (var pair in loaded)
                json[pair.Key] = pair.Value;
            foreach (var pair in subscribers)
            {
                var value = pair.Value.Serialize(Player);
                // A null result drops the key instead of keeping its old value.
                if (value != null)
                    json[pair.Key] = value;
                else
                    json.Remove(pair.Key);
            }
            loaded = json;
            return json;
        }

        public override void Deserialize([CanBeNull] JsonObject _data)
        {
            loaded = _data ?? new JsonObject();
            // Iterates over a copy, because a callback that subscribes or unsubscribes would
            // otherwise change the dictionary during enumeration and throw.
            foreach (var pair in new List<KeyValuePair<string, Subscriber>>(subscribers))
                pair.Value.Deserialize(Player, loaded.Get<object>(pair.Key));
        }
    }
}
