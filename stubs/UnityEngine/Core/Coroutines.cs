// Stand-in for Unity's coroutine machinery: Coroutine, the yield instructions (WaitForSeconds,
// WaitForSecondsRealtime, WaitForEndOfFrame, WaitForFixedUpdate, WaitUntil,
// CustomYieldInstruction), AsyncOperation, and the scheduler EngineLoop drives each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal CoroutineRunner.Wait m_Wait;
        internal int m_WaitFrame;          // frame in which the current wait began
        internal double m_WaitTime;        // WaitForSeconds: Time.time to reach
        internal Func<bool> m_KeepWaiting; // polled waits
        internal Coroutine m_WaitingOn;
        internal List<Coroutine> m_Waiters;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_Until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0) m_Until = Time.s_Realtime + waitTime;
                if (Time.s_Realtime < m_Until) return true;
                m_Until = -1;
                return false;
            }
        }
    }

    // Base of asynchronous requests (the Device part derives AssetBundleCreateRequest/AssetBundleRequest).
    // A coroutine that yields one resumes once isDone is true.
    public class AsyncOperation : YieldInstruction
    {
        volatile bool m_IsDone;
        public virtual bool isDone => m_IsDone;
        /// <summary>
        /// Late subscribers are never called here, because completed fires only inside SetDone.
        /// Unity instead calls a handler that is added after the operation has completed straight
        /// away.
        /// </summary>
        public event Action<AsyncOperation> completed;
        // Stand-in only: marks the operation finished and raises completed.
        protected void SetDone()
        {
            m_IsDone = true;
            completed?.Invoke(this);
        }
    }

    internal static class CoroutineRunner
    {
        internal enum Wait { None, NextFrame, Seconds, EndOfFrame, FixedUpdate, Poll, Coroutine }
        internal static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            owner.m_Coroutines.Add(c);
            s_All.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            if (c.m_Done) return;
            c.m_Done = true;
            c.m_Wait = Wait.None;
            c.m_Owner.m_Coroutines.Remove(c);
            s_All.Remove(c);
        }

        static void Finish(Coroutine c)
        {
            Stop(c);
            if (c.m_Waiters == null) return;
            foreach (var w in c.m_Waiters.ToArray())
                if (!w.m_Done && w.m_Wait == Wait.Coroutine && ReferenceEquals(w.m_WaitingOn, c)) Advance(w);
            c.m_Waiters = null;
        }

        // Runs the coroutine until it yields something that has to wait (or ends). Nested enumerators run
        // inline; a finished nested enumerator or a satisfied wait continues in the same frame.
        internal static void Advance(Coroutine c)
        {
            c.m_Wait = Wait.None;
            c.m_KeepWaiting = null;
            c.m_WaitingOn = null;
            for (int guard = 0; ; guard++)
            {
                if (c.m_Done) return;
                if (c.m_Stack.Count == 0) { Finish(c); return; }
                if (guard > 100000) { SetWait(c, Wait.NextFrame); return; }
                var top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.m_Done) return;
                if (!moved) { c.m_Stack.Pop(); continue; }
                object y = top.Current;
                switch (y)
                {
                    case null: SetWait(c, Wait.NextFrame); return;
                    case WaitForSeconds ws:
                        SetWait(c, Wait.Seconds);
                        c.m_WaitTime = Time.s_Time + ws.m_Seconds;
                        return;
                    case WaitForEndOfFrame _: SetWait(c, Wait.EndOfFrame); return;
                    case WaitForFixedUpdate _: SetWait(c, Wait.FixedUpdate); return;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        SetWait(c, Wait.Coroutine);
                        c.m_WaitingOn = other;
                        (other.m_Waiters ?? (other.m_Waiters = new List<Coroutine>())).Add(c);
                        return;
                    case CustomYieldInstruction cy:
                        if (!cy.keepWaiting) continue;
                        SetPoll(c, () => cy.keepWaiting);
                        return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        SetPoll(c, () => !op.isDone);
                        return;
                    case IEnumerator nested:
                        c.m_Stack.Push(nested);
                        continue;
                    default:
                        // Unity treats any other yielded object like null and resumes it the next
                        // frame. This stub first looks for a public isDone, IsDone or keepWaiting
                        // member through PollFor and waits on it, and falls back to one frame only
                        // when none is found.
                        var poll = PollFor(y);
                        if (poll == null) { SetWait(c, Wait.NextFrame); return; }
                        if (!poll()) continue;
                        SetPoll(c, poll);
                        return;
                }
            }
        }

        static void SetWait(Coroutine c, Wait w) { c.m_Wait = w; c.m_WaitFrame = Time.frameCount; }
        static void SetPoll(Coroutine c, Func<bool> keepWaiting) { SetWait(c, Wait.Poll); c.m_KeepWaiting = keepWaiting; }

        // Any other yielded object exposing a public bool isDone / IsDone (wait until true) or keepWaiting
        // (wait while true), as a property or a field.
        static Func<bool> PollFor(object y)
        {
            var t = y.GetType();
            foreach (var n in new[] { "isDone", "IsDone" })
            {
                var p = t.GetProperty(n, BindingFlags.Public | BindingFlags.Instance);
                if (p != null && p.PropertyType == typeof(bool) && p.GetIndexParameters().Length == 0) return () => !(bool)p.GetValue(y);
                var f = t.GetField(n, BindingFlags.Public | BindingFlags.Instance);
                if (f != null && f.FieldType == typeof(bool)) return () => !(bool)f.GetValue(y);
            }
            var k = t.GetProperty("keepWaiting", BindingFlags.Public | BindingFlags.Instance);
            if (k != null && k.PropertyType == typeof(bool)) return () => (bool)k.GetValue(y);
            return null;
        }

        static bool Ready(Coroutine c)
        {
            switch (c.m_Wait)
            {
                case Wait.NextFrame: return c.m_WaitFrame < Time.frameCount;
                case Wait.Seconds: return c.m_WaitFrame < Time.frameCount && Time.s_Time >= c.m_WaitTime;
                case Wait.Coroutine: return c.m_WaitingOn == null || c.m_WaitingOn.m_Done;
                case Wait.Poll:
                    try { return !c.m_KeepWaiting(); }
                    catch (Exception e) { Debug.LogException(e); Stop(c); return false; }
                default: return false;
            }
        }

        // The coroutine phase after Update: yield null, WaitForSeconds, polled waits, finished coroutines.
        internal static void RunFramePhase()
        {
            foreach (var c in s_All.ToArray())
                if (!c.m_Done && c.m_Wait != Wait.EndOfFrame && c.m_Wait != Wait.FixedUpdate && Ready(c)) Advance(c);
        }
        internal static void RunPhase(Wait kind)
        {
            foreach (var c in s_All.ToArray())
                if (!c.m_Done && c.m_Wait == kind) Advance(c);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in owner.m_Coroutines.ToArray()) Stop(c);
        }
        internal static void Clear()
        {
            foreach (var c in s_All.ToArray()) Stop(c);
            s_All.Clear();
        }
    }
}
