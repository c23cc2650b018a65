// Stand-in for the Unity engine: coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>
    /// Unity's CustomYieldInstruction also implements IEnumerator; this one does not, so it can
    /// only be yielded and is polled through keepWaiting by Ready.
    /// </summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    /// <summary>
    /// Unlike Unity's, it has no progress value and no completed event; isDone turns true only
    /// through Complete, and priority and allowSceneActivation are merely stored.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        public bool isDone => m_Done;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        internal void Complete() => m_Done = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal object m_Wait;
        internal int m_WaitFrame;
        internal double m_ResumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            m_Owner = owner; m_Root = root; m_MethodName = methodName;
            m_Stack.Push(root);
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (owner.m_Destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            s_Running.Add(co);
            Advance(co);
            return co;
        }

        private static void Finish(Coroutine co)
        {
            co.m_Done = true;
            co.m_Stack.Clear();
            s_Running.Remove(co);
        }

        // Runs the coroutine until its next yield, and records what it waits for.
        private static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.m_Owner); Finish(co); return; }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        Finish(co);
                        // whoever waits on this coroutine goes on in the same frame
                        foreach (var waiter in s_Running.ToArray())
                            if (ReferenceEquals(waiter.m_Wait, co) && !waiter.m_Done) Advance(waiter);
                        return;
                    }
                    continue;
                }
                var y = top.Current;
                co.m_Wait = y;
                co.m_WaitFrame = Time.frameCount;
                if (y is WaitForSeconds ws) co.m_ResumeAt = Time.s_Time + ws.m_Seconds;
                else if (y is IEnumerator nested) { co.m_Wait = null; co.m_Stack.Push(nested); continue; }
                return;
            }
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.m_Wait)
            {
                case null: return Time.frameCount > co.m_WaitFrame;
                case WaitForSeconds _: return Time.frameCount > co.m_WaitFrame && Time.s_Time + 1e-6 >= co.m_ResumeAt;
                case Coroutine other: return other.m_Done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cyi: return !cyi.keepWaiting;
                default: return Time.frameCount > co.m_WaitFrame;
            }
        }

        public static void Resume()
        {
            foreach (var co in s_Running.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed) { Finish(co); continue; }
                if (Ready(co)) Advance(co);
            }
        }

        public static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.m_Owner, owner)) Finish(routine);
        }

        public static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_Running.ToArray())
                if (ReferenceEquals(co.m_Owner, owner) && ReferenceEquals(co.m_Root, routine)) Finish(co);
        }

        public static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (var co in s_Running.ToArray())
                if (ReferenceEquals(co.m_Owner, owner) && co.m_MethodName == methodName) Finish(co);
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in s_Running.ToArray())
                if (ReferenceEquals(co.m_Owner, owner)) Finish(co);
        }

        public static void Reset()
        {
            foreach (var co in s_Running.ToArray()) Finish(co);
        }
    }
}
