// Stand-in for the Unity engine: MonoBehaviour, the object registry and the lifecycle calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_EnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName, -1);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            var args = m.GetParameters().Length == 1 ? new[] { value } : null;
            var routine = m.Invoke(this, args) as IEnumerator;
            return routine == null ? null : Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, routine);
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);
        public void StopCoroutine(string methodName) => Coroutines.Stop(this, methodName);
        public void StopAllCoroutines() => Coroutines.StopAll(this);
    }

    // The engine's bookkeeping: live objects, lifecycle calls, destroy queue.
    internal static class Engine
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object obj, double due)> s_DestroyQueue = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

        public static void Register(GameObject go) => s_Objects.Add(go);
        public static void RegisterBehaviour(MonoBehaviour mb) => s_Behaviours.Add(mb);
        public static IEnumerable<GameObject> AllGameObjects() => s_Objects.ToArray();

        // ---- reflection-based messages ----
        // paramCount -1: any method of that name with 0 or 1 parameters.
        public static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (s_Methods.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (paramCount >= 0 ? n == paramCount : n <= 1) { found = m; break; }
                }
                if (found != null) break;
            }
            s_Methods[key] = found;
            return found;
        }

        public static object Call(MonoBehaviour mb, string name, params object[] args)
        {
            var m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null) return null;
            return Invoke(mb, m, args.Length == 0 ? null : args);
        }

        public static void CallScriptable(ScriptableObject so, string name)
        {
            var m = FindMethod(so.GetType(), name, 0);
            if (m != null) Invoke(so, m, null);
        }

        private static object Invoke(Object mb, MethodInfo m, object[] args)
        {
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); return null; }
        }

        // SendMessage: a method of that name with no parameters (or one, which then gets its default).
        public static bool InvokeByName(MonoBehaviour mb, string name)
        {
            var m = FindMethod(mb.GetType(), name, -1);
            if (m == null) return false;
            var ps = m.GetParameters();
            object[] args = ps.Length == 1 ? new[] { ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null } : null;
            var result = Invoke(mb, m, args);
            if (result is IEnumerator routine && mb.gameObject.activeInHierarchy) Coroutines.Start(mb, routine, null);
            return true;
        }

        // ---- activation ----
        public static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
            }
            if (!mb.m_Destroyed && !mb.m_EnableCalled && mb.m_Enabled && mb.gameObject.activeInHierarchy)
            {
                mb.m_EnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_EnableCalled) return;
            mb.m_EnableCalled = false;
            Call(mb, "OnDisable");
        }

        public static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || mb.gameObject == null) return;
            if (mb.m_Enabled) { if (mb.m_Awoken && mb.gameObject.activeInHierarchy) AwakeAndEnable(mb); }
            else Disable(mb);
        }

        public static List<(GameObject, bool)> SnapshotActive(GameObject root)
        {
            var list = new List<(GameObject, bool)>();
            void Walk(Transform t)
            {
                list.Add((t.gameObject, t.gameObject.activeInHierarchy));
                foreach (var c in t.m_Children) Walk(c);
            }
            Walk(root.transform);
            return list;
        }

        public static void ApplyActivationChanges(List<(GameObject go, bool was)> before)
        {
            foreach (var (go, was) in before)
            {
                if (go.m_Destroyed) continue;
                bool now = go.activeInHierarchy;
                if (now == was) continue;
                foreach (var c in go.m_Components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                    if (now && go.activeInHierarchy) AwakeAndEnable(mb);
                    else if (!now && !go.activeInHierarchy) { Disable(mb); Coroutines.StopAll(mb); }
                }
            }
        }

        // Awake/OnEnable for a freshly built tree (Instantiate).
        public static void ActivateTree(GameObject root)
        {
            var all = SnapshotActive(root);
            foreach (var (go, _) in all)
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed && go.activeInHierarchy) AwakeAndEnable(mb);
            }
        }

        // ---- frame phases ----
        public static void UpdatePhase()
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (!mb.isActiveAndEnabled) continue;
                // Start runs here, in the same loop as Update and just before this behaviour's own
                // first Update. So within one frame, a behaviour later in the list gets its Start
                // after earlier behaviours have already had their Update. Unity instead runs the
                // Start of every behaviour due that frame before any Update of that frame.
                if (!mb.m_Started)
                {
                    mb.m_Started = true;
                    if (Call(mb, "Start") is IEnumerator routine && mb.isActiveAndEnabled) Coroutines.Start(mb, routine, null);
                    if (!mb.isActiveAndEnabled) continue;
                }
                Call(mb, "Update");
            }
        }

        public static void LateUpdatePhase()
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (mb.m_Started && mb.isActiveAndEnabled) Call(mb, "LateUpdate");
        }

        public static void Broadcast(string message, params object[] args)
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_Awoken && mb.gameObject.activeInHierarchy) Call(mb, message, args);
        }

        // ---- destroy ----
        public static void ScheduleDestroy(Object obj, float delay)
        {
            foreach (var (o, _) in s_DestroyQueue) if (ReferenceEquals(o, obj) && delay <= 0f) return;
            s_DestroyQueue.Add((obj, Time.s_Time + Math.Max(0f, delay)));
        }

        public static void DestroyDue()
        {
            double now = Time.s_Time + 1e-6;
            var due = s_DestroyQueue.FindAll(e => e.due <= now);
            s_DestroyQueue.RemoveAll(e => e.due <= now);
            foreach (var (obj, _) in due) if (!obj.m_Destroyed) DestroyNow(obj);
        }

        private static readonly HashSet<Object> s_Destroying = new HashSet<Object>(ReferenceEqualityComparer.Instance);

        public static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed || s_Destroying.Contains(obj)) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead: " + t.name); break;
                case Component c: DestroyComponent(c); break;
                case ScriptableObject so:
                    CallScriptable(so, "OnDisable");
                    CallScriptable(so, "OnDestroy");
                    so.m_Destroyed = true;
                    break;
                default: obj.m_Destroyed = true; break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            var tree = SnapshotActive(go);
            foreach (var (g, _) in tree) { s_Destroying.Add(g); foreach (var c in g.m_Components) s_Destroying.Add(c); }
            try { DestroyTree(go, tree); }
            finally { foreach (var (g, _) in tree) { s_Destroying.Remove(g); foreach (var c in g.m_Components) s_Destroying.Remove(c); } }
        }

        private static void DestroyTree(GameObject go, List<(GameObject, bool)> tree)
        {
            foreach (var (g, _) in tree)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed) { Disable(mb); Coroutines.StopAll(mb); }
            foreach (var (g, _) in tree)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken) Call(mb, "OnDestroy");
            foreach (var (g, _) in tree)
            {
                g.m_Destroyed = true;
                s_Objects.Remove(g);
                foreach (var c in g.m_Components)
                {
                    c.m_Destroyed = true;
                    if (c is MonoBehaviour mb) { s_Behaviours.Remove(mb); Coroutines.StopAll(mb); }
                }
            }
            go.transform.m_Parent?.m_Children.Remove(go.transform);
            go.transform.m_Parent = null;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                s_Destroying.Add(mb);
                try
                {
                    Disable(mb);
                    Coroutines.StopAll(mb);
                    if (mb.m_Awoken) Call(mb, "OnDestroy");
                }
                finally { s_Destroying.Remove(mb); }
                s_Behaviours.Remove(mb);
            }
            c.m_Destroyed = true;
            c.gameObject?.m_Components.Remove(c);
        }

        public static void Reset()
        {
            foreach (var go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null) DestroyNow(go);
            foreach (var go in s_Objects) go.m_Destroyed = true;
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_DestroyQueue.Clear();
            s_Destroying.Clear();
        }
    }
}
