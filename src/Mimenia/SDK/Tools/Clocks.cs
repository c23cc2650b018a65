/*
 * Keeps game time as a date that moves on with Unity's real-time counter from the last start or
 * Reset, served by one lazily created hidden object. Each frame its Update first runs the calls
 * queued by Call. Then, only when the whole-second Unix time has changed, it adds the elapsed
 * seconds to totalTimeInGame, fires and drops each timer that is due, and raises OnTick. Timers,
 * queued calls and tick listeners are static, so only Reset clears them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
    /// <summary>
    /// The game's clock: Unix time in seconds, a tick each second, timers kept by owner and delayed
    /// calls. It runs on a hidden object that lives as long as the game.
    /// </summary>
    public class Clocks : MonoBehaviour
    {
        private static Clocks instance;
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// DateTimeNow adds the real time passed since this pair was set, so changing the machine
        /// clock afterwards doesn't move game time until Reset.
        /// </summary>
        private static DateTime startTime = DateTime.Now;
        private static float startRealtime;

        private class Timer
        {
            public long Time;
            public Action OnReached;
        }

        private static readonly Dictionary<object, Timer> timers = new Dictionary<object, Timer>();
        private static readonly Queue<Action> calls = new Queue<Action>();
        /// <summary>
        /// The last whole Unix second that Update handled; 0 means none yet, so the first tick adds
        /// nothing to totalTimeInGame.
        /// </summary>
        private long lastTick;

        private static event Action onTick;

        /// <summary> Raised each second; a listener starts the clock </summary>
        public static event Action OnTick
        {
            add
            {
                // Reading Instance creates the object whose Update raises the event; Subscribe and
                // Call do the same so their timers and calls get served.
                var unused = Instance;
                onTick += value;
            }
            remove { onTick -= value; }
        }

        /// <summary>
        /// Local date and time; it moves on with the game's frames.
        /// </summary>
        public static DateTime DateTimeNow => startTime.AddSeconds(Time.realtimeSinceStartup - startRealtime);

        public static long UnixTime => (long) (DateTimeNow.ToUniversalTime() - Epoch).TotalSeconds;

        public static long time => UnixTime;

        public static long totalTimeInGame { get; set; }

        private static Clocks Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("Clocks").AddComponent<Clocks>();
                    DontDestroyOnLoad(instance.gameObject);
                }
                return instance;
            }
        }

        /// <summary>
        /// Starts the clock again from the machine's date; the tests call it after an engine reset.
        /// </summary>
        public static void Reset()
        {
            startTime = DateTime.Now;
            startRealtime = Time.realtimeSinceStartup;
            timers.Clear();
            calls.Clear();
            onTick = null;
        }

        public static void Subscribe(object _owner, long _time, Action _onReached)
        {
            var unused = Instance;
            // One timer per owner: subscribing the same owner again replaces its earlier time and
            // callback.
            timers[_owner] = new Timer {Time = _time, OnReached = _onReached};
        }

        public static void Unsubscribe(object _owner)
        {
            timers.Remove(_owner);
        }

        public static bool IsSubscribed(object _owner)
        {
            return timers.ContainsKey(_owner);
        }

        public static void CallIn(Action _action, float _seconds)
        {
            // WaitForSeconds counts scaled time, so the delay stretches with Time.timeScale.
            Instance.StartCoroutine(CallInRoutine(_action, _seconds));
        }

        private static IEnumerator CallInRoutine(Action _action, float _seconds)
        {
            yield return new WaitForSeconds(_seconds);
            _action.Execute();
        }

        /// <summary>
        /// Runs the action on the next frame, on the game's thread.
        /// </summary>
        public static void Call(Action _action)
        {
            var unused = Instance;
            lock (calls)
                calls.Enqueue(_action);
        }

        public static Coroutine Coroutine(IEnumerator _routine)
        {
            return Instance.StartCoroutine(_routine);
        }

        /// <summary>
        /// The hour of the list that comes round next.
        /// </summary>
        public static int GetClosestHour(IList<int> _hours)
        {
            DateTime now = DateTimeNow;
            int closest = -1;
            double best = double.MaxValue;
            foreach (int hour in _hours)
            {
                DateTime at = now.Date.AddHours(hour);
                // An hour at or before now counts for tomorrow. At 21:00 with hours 8 and 20, 8 is
                // 11 hours away and 20 is 23, so 8 is returned; an empty list gives -1.
                if (at <= now)
                    at = at.AddDays(1);
                if ((at - now).TotalSeconds < best)
                {
                    best = (at - now).TotalSeconds;
                    closest = hour;
                }
            }
            return closest;
        }

        public static string SecToTime(float _seconds)
        {
            // Negative input shows as zero and fractions are dropped: 90061 gives "1d 1h", 3725
            // gives "1h 02m", 65 gives "01:05".
            var span = TimeSpan.FromSeconds(Math.Max(0, (int) _seconds));
            if (span.TotalDays >= 1)
                return $"{(int) span.TotalDays}d {span.Hours}h";
            if (span.TotalHours >= 1)
                return $"{span.Hours}h {span.Minutes:00}m";
            return $"{span.Minutes:00}:{span.Seconds:00}";
        }

        private void Update()
        {
            while (true)
            {
                Action call;
                lock (calls)
                {
                    // The lock is held only while one call is taken out. The call runs outside it,
                    // and any call it queues still runs in this same loop and frame.
                    if (calls.Count == 0)
                        break;
                    call = calls.Dequeue();
                }
                call.Execute();
            }

            long now = UnixTime;
            if (now == lastTick)
                return;
            if (lastTick > 0)
                totalTimeInGame += now - lastTick;
            lastTick = now;

            // Due timers are gathered first, because a callback may add or remove timers while the
            // dictionary is being enumerated.
            var reached = new List<KeyValuePair<object, Timer>>();
            foreach (var pair in timers)
            {
                if (pair.Value.Time <= now)
                    reached.Add(pair);
            }
            foreach (var pair in reached)
            {
                Timer timer;
                // A timer fires only if its owner still holds it, so one that an earlier callback
                // removed or replaced is skipped; removing it first lets its callback subscribe
                // the owner again.
                if (timers.TryGetValue(pair.Key, out timer) && timer == pair.Value)
                {
                    timers.Remove(pair.Key);
                    timer.OnReached.Execute();
                }
            }

            // Raised at most once per frame, even when several seconds have passed since the last
            // tick.
            onTick.Execute();
        }
    }
}
