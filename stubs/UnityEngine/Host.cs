// Stand-in for the Unity engine: time, and EngineHost - the host that runs the frames; not Unity API.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_Realtime;
        internal static float s_DeltaTime;
        internal static int s_FrameCount;

        public static float time => (float)s_Time;
        public static float deltaTime => s_DeltaTime;
        public static float realtimeSinceStartup => (float)s_Realtime;
        internal static int frameCount => s_FrameCount;
    }

    // Work that completes on a later frame (web requests, scene loads).
    internal static class Pending
    {
        private static readonly System.Collections.Generic.List<(int frame, Action done)> s_Items = new System.Collections.Generic.List<(int, Action)>();

        public static void Add(Action done) => s_Items.Add((Time.s_FrameCount, done));

        public static void Tick()
        {
            var due = s_Items.FindAll(i => i.frame < Time.s_FrameCount);
            s_Items.RemoveAll(i => i.frame < Time.s_FrameCount);
            foreach (var (_, done) in due) done();
        }

        public static void Reset() => s_Items.Clear();
    }

    // As in Unity, the continuations of async code run on the game's thread, within the frames.
    internal sealed class MainThreadContext : System.Threading.SynchronizationContext
    {
        public static readonly MainThreadContext Instance = new MainThreadContext();
        private readonly System.Collections.Generic.Queue<(System.Threading.SendOrPostCallback, object)> m_Posted = new System.Collections.Generic.Queue<(System.Threading.SendOrPostCallback, object)>();

        public override void Post(System.Threading.SendOrPostCallback d, object state)
        {
            lock (m_Posted) m_Posted.Enqueue((d, state));
        }

        public static void Install()
        {
            if (Current != Instance) SetSynchronizationContext(Instance);
        }

        public void Run()
        {
            while (true)
            {
                (System.Threading.SendOrPostCallback d, object state) item;
                lock (m_Posted)
                {
                    if (m_Posted.Count == 0) return;
                    item = m_Posted.Dequeue();
                }
                try { item.d(item.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public void Clear()
        {
            lock (m_Posted) m_Posted.Clear();
        }
    }

    // Runs the simulated frames of the stand-in engine. Not part of Unity's API.
    public static class EngineHost
    {
        private static string s_DataFolder;

        public static float FrameSeconds { get; set; } = 0.1f;

        // When on, AddComponent fills the new component's empty serialized Unity-object fields with blank
        // stand-ins (child objects, blank art) before its Awake - see AutoWire.cs. Off by default.
        public static bool AutoWire { get; set; }

        // The last URL given to Application.OpenURL (null after Reset).
        public static string LastOpenedUrl { get; internal set; }

        public static string DataFolder
        {
            get => s_DataFolder ??= DefaultDataFolder();
            set
            {
                var full = string.IsNullOrEmpty(value) ? DefaultDataFolder() : Path.GetFullPath(value);
                if (full == s_DataFolder) return;
                s_DataFolder = full;
                PlayerPrefs.Unload();
            }
        }

        private static string DefaultDataFolder()
        {
            var env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
            return Path.GetFullPath(string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), "gamedata") : env);
        }

        // One frame: time moves on, finished requests and loads complete, Start/Update, coroutines,
        // LateUpdate, then the destroys that are due.
        public static void Step()
        {
            // On Unity's main thread the game's tasks go to the default scheduler, also when a host (such as a
            // test runner) runs the frames from a task of its own scheduler.
            if (System.Threading.Tasks.TaskScheduler.Current != System.Threading.Tasks.TaskScheduler.Default)
            {
                System.Threading.Tasks.Task.Factory.StartNew(Step, System.Threading.CancellationToken.None,
                    System.Threading.Tasks.TaskCreationOptions.None, System.Threading.Tasks.TaskScheduler.Default).Wait();
                return;
            }
            if (!s_RuntimeInitDone) RunRuntimeInitializers();
            Engine.DestroyDue(); // destroys asked for between frames belong to the frame that just ended
            MainThreadContext.Install();
            MainThreadContext.Instance.Run();
            Time.s_FrameCount++;
            Time.s_DeltaTime = FrameSeconds;
            Time.s_Time += FrameSeconds;
            Time.s_Realtime += FrameSeconds;
            Pending.Tick();
            Engine.UpdatePhase();
            Coroutines.Resume();
            Engine.LateUpdatePhase();
            Engine.DestroyDue();
        }

        private static bool s_RuntimeInitDone;

        // Unity calls [RuntimeInitializeOnLoadMethod] statics after the scene has loaded: here, at the first frame.
        private static void RunRuntimeInitializers()
        {
            s_RuntimeInitDone = true;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var name = asm.GetName().Name ?? "";
                if (asm.IsDynamic || name.StartsWith("System") || name.StartsWith("Microsoft") || name.StartsWith("xunit") || name == "netstandard" || name == "mscorlib") continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
                foreach (var t in types)
                {
                    if (t == null) continue;
                    foreach (var m in t.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    {
                        if (!m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
                        try { m.Invoke(null, null); }
                        catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    }
                }
            }
        }

        // Steps frames until `seconds` of simulated time have passed.
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameSeconds - 1e-4);
            for (int i = 0; i < frames; i++) Step();
        }

        public static void SendApplicationPause(bool paused)
        {
            // Unity tells of the focus too: lost before the pause, back after it
            if (paused) Engine.Broadcast("OnApplicationFocus", false);
            Engine.Broadcast("OnApplicationPause", paused);
            if (paused) PlayerPrefs.Save();
            else Engine.Broadcast("OnApplicationFocus", true);
        }

        public static void SendApplicationQuit()
        {
            Engine.Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // Destroys every object and resets time, coroutines, pending requests and loads (for tests).
        public static void Reset()
        {
            MainThreadContext.Install();
            MainThreadContext.Instance.Clear();
            Engine.Reset();
            Coroutines.Reset();
            s_RuntimeInitDone = false;
            Pending.Reset();
            Time.s_Time = Time.s_Realtime = 0;
            Time.s_DeltaTime = 0f;
            Time.s_FrameCount = 0;
            PlayerPrefs.Unload();
            Application.ResetState();
        }
    }
}
