// Stand-in for Unity's player loop and Time: EngineLoop steps virtual frames (hooks, Start, FixedUpdate,
// Update, Invoke, coroutines, LateUpdate, end of frame, deferred Destroy) and keeps the registries of
// live objects the rest of the stand-in queries.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_UnscaledTime, s_Realtime, s_FixedTime;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time => (float)s_Time;
        public static float realtimeSinceStartup => (float)s_Realtime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class EngineLoop
    {
        // ---- public stand-in API ----
        public static float FrameTime = 1f / 30f;
        public static event Action OnReset;

        static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        static readonly List<(int order, int seq, Action action)> s_Hooks = new List<(int, int, Action)>();
        static readonly List<(int order, int seq, Action action)> s_LateHooks = new List<(int, int, Action)>();
        static int s_HookSeq;

        // Thread-safe: runs a on the main thread at the start of the next frame.
        public static void Post(Action a) { if (a != null) s_Posted.Enqueue(a); }
        public static void AddHook(int order, Action a) => AddSorted(s_Hooks, order, a);
        public static void AddLateHook(int order, Action a) => AddSorted(s_LateHooks, order, a);
        static void AddSorted(List<(int order, int seq, Action action)> list, int order, Action a)
        {
            lock (list)
            {
                list.Add((order, s_HookSeq++, a));
                list.Sort((x, y) => x.order != y.order ? x.order.CompareTo(y.order) : x.seq.CompareTo(y.seq));
            }
        }
        static void RunHooks(List<(int order, int seq, Action action)> list)
        {
            (int, int, Action)[] snap;
            lock (list) snap = list.ToArray();
            foreach (var h in snap) Guard(h.Item3);
        }

        // Live (non-asset) scene roots in sibling order, active or not.
        public static List<GameObject> LiveObjects()
        {
            var list = new List<GameObject>();
            foreach (var t in s_Roots) if (!t.m_GameObject.m_Destroyed && !t.m_GameObject.isAsset) list.Add(t.m_GameObject);
            return list;
        }

        // OnApplicationPause(paused) on every MonoBehaviour of an active live object.
        public static void BroadcastPause(bool paused)
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.IsLiveActive)
                    Send(mb, "OnApplicationPause", paused);
        }

        // Steps frames (sleeping 1 ms of real time per frame so other threads can post answers) until
        // cond() holds or maxSeconds of virtual time are spent; returns cond().
        public static bool RunUntil(Func<bool> cond, float maxSeconds)
        {
            float spent = 0f;
            while (!cond())
            {
                if (spent >= maxSeconds - 1e-5f) return false;
                Step(FrameTime);
                spent += FrameTime;
                Thread.Sleep(1);
            }
            return true;
        }

        public static void Step(float dt)
        {
            Time.unscaledDeltaTime = dt;
            // Time.deltaTime is not capped by maximumDeltaTime here; only the FixedUpdate budget
            // below is. Unity caps deltaTime itself, so a step of 1 s gives deltaTime 1 here at
            // timeScale 1 instead of about 0.333.
            Time.deltaTime = dt * Time.timeScale;
            Time.s_Time += Time.deltaTime;
            Time.s_UnscaledTime += dt;
            // realtimeSinceStartup, and with it WaitForSecondsRealtime, advances only by the
            // virtual step dt, not by wall-clock time as in Unity, so the 1 ms sleeps in RunUntil
            // never count toward it.
            Time.s_Realtime += dt;
            Time.frameCount++;

            while (s_Posted.TryDequeue(out var a)) Guard(a);
            RunHooks(s_Hooks);

            // Start, once, before a behaviour's first Update.
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (mb.m_Started || !mb.m_EnableCalled || mb.m_Destroyed) continue;
                mb.m_Started = true;
                var start = Messages.Get(mb.GetType(), "Start");
                if (start == null) continue;
                object r = Call(mb, start, null);
                if (r is System.Collections.IEnumerator e && mb.m_GameObject.activeInHierarchy) mb.StartCoroutine(e);
            }

            // FixedUpdate at fixedDeltaTime steps (Time.deltaTime reads fixedDeltaTime meanwhile).
            s_FixedAccum += Math.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
            float frameDelta = Time.deltaTime;
            while (Time.fixedDeltaTime > 0f && s_FixedAccum >= Time.fixedDeltaTime - 1e-6)
            {
                s_FixedAccum -= Time.fixedDeltaTime;
                Time.s_FixedTime += Time.fixedDeltaTime;
                // Only deltaTime switches to the fixed step. Time.time keeps the frame's scaled
                // time during FixedUpdate, while Unity returns fixedTime there.
                Time.deltaTime = Time.fixedDeltaTime;
                SendAll("FixedUpdate");
                CoroutineRunner.RunPhase(CoroutineRunner.Wait.FixedUpdate);
            }
            Time.deltaTime = frameDelta;

            SendAll("Update");
            RunInvokes();
            CoroutineRunner.RunFramePhase();
            SendAll("LateUpdate");
            RunHooks(s_LateHooks);
            CoroutineRunner.RunPhase(CoroutineRunner.Wait.EndOfFrame);
            // Pending destroys run after the end-of-frame coroutines, so those coroutines still
            // see objects destroyed this frame. Unity destroys after the Update loop and before
            // rendering, which comes before WaitForEndOfFrame resumes.
            RunDestroys();
        }

        // Destroys every live GameObject at once (OnDisable/OnDestroy run), forgets assets, clears
        // coroutines, invokes and queues, puts Time back to 0, then raises OnReset.
        public static void Reset()
        {
            // Repeated, since OnDisable/OnDestroy may create objects (e.g. a Singleton.Instance lookup).
            for (int pass = 0; pass < 5; pass++)
            {
                var live = s_Roots.FindAll(t => !t.m_GameObject.isAsset && !t.m_GameObject.m_Destroyed);
                if (live.Count == 0) break;
                foreach (var t in live) DestroyNow(t.m_GameObject);
            }
            s_Roots.Clear();
            s_Behaviours.Clear();
            CoroutineRunner.Clear();
            s_Invokes.Clear();
            s_PendingDestroy.Clear();
            while (s_Posted.TryDequeue(out _)) { }
            Camera.s_All.Clear();
            Terrain.s_All.Clear();
            Collider.s_All.Clear();
            RenderSettings.skybox = null;
            Time.s_Time = Time.s_UnscaledTime = Time.s_Realtime = Time.s_FixedTime = 0;
            Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            s_FixedAccum = 0;
            OnReset?.Invoke();
        }

        // ---- registries ----
        internal static readonly List<Transform> s_Roots = new List<Transform>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static double s_FixedAccum;

        internal static void RegisterGameObject(GameObject go) => s_Roots.Add(go.m_Transform);
        internal static void RegisterBehaviour(MonoBehaviour mb) => s_Behaviours.Add(mb);
        internal static void AddRoot(Transform t) { if (!s_Roots.Contains(t)) s_Roots.Add(t); }
        internal static void RemoveRoot(Transform t) => s_Roots.Remove(t);
        internal static void ReplaceRoot(Transform old, Transform now)
        {
            int i = s_Roots.IndexOf(old);
            if (i >= 0) s_Roots[i] = now; else s_Roots.Add(now);
        }

        // Live, non-asset objects in hierarchy order (roots in sibling order, depth first); without includeInactive,
        // a switched-off object is skipped with its children.
        internal static IEnumerable<GameObject> AllLiveActive() => AllLive(false);
        static IEnumerable<GameObject> AllLive(bool includeInactive = true)
        {
            var stack = new Stack<Transform>();
            var roots = s_Roots.ToArray();
            for (int i = roots.Length - 1; i >= 0; i--) stack.Push(roots[i]);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                var go = t.m_GameObject;
                if (go.m_Destroyed || go.isAsset || (!includeInactive && !go.m_ActiveSelf)) continue;
                yield return go;
                for (int i = t.m_Children.Count - 1; i >= 0; i--) stack.Push(t.m_Children[i]);
            }
        }
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in includeInactive ? AllLive() : AllLiveActive())
            {
                if (type == typeof(GameObject)) { yield return go; continue; }
                foreach (var c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- lifecycle ----
        // Brings one behaviour in line with its object's state: Awake once it is first live, then
        // OnEnable/OnDisable as "live and enabled" changes; leaving the active hierarchy stops its coroutines.
        internal static void Sync(MonoBehaviour mb)
        {
            var go = mb.m_GameObject;
            if (mb.m_Destroyed || go == null) return;
            bool live = !go.m_Destroyed && !go.IsInert && go.activeInHierarchy;
            if (live && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Send(mb, "Awake");
                if (mb.m_Destroyed) return;
                live = !go.m_Destroyed && !go.IsInert && go.activeInHierarchy;
            }
            if (mb.m_WasLive && !live) CoroutineRunner.StopAll(mb);
            mb.m_WasLive = live;
            bool want = live && mb.m_Enabled;
            if (want && !mb.m_EnableCalled) { mb.m_EnableCalled = true; Send(mb, "OnEnable"); }
            else if (!want && mb.m_EnableCalled) { mb.m_EnableCalled = false; Send(mb, "OnDisable"); }
        }

        internal static void SyncTree(GameObject root)
        {
            var list = new List<MonoBehaviour>();
            Collect(root.m_Transform, list);
            foreach (var mb in list) Sync(mb);
        }
        static void Collect(Transform t, List<MonoBehaviour> list)
        {
            foreach (var c in t.m_GameObject.m_Components) if (c is MonoBehaviour mb && !mb.m_Destroyed) list.Add(mb);
            foreach (var ch in t.m_Children) Collect(ch, list);
        }

        static void SendAll(string message)
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Started || !mb.m_EnableCalled || mb.m_Destroyed) continue;
                var mi = Messages.Get(mb.GetType(), message);
                if (mi != null) Call(mb, mi, null);
            }
        }
        static void Send(MonoBehaviour mb, string message)
        {
            var mi = Messages.Get(mb.GetType(), message);
            if (mi != null) Call(mb, mi, null);
        }
        static void Send(MonoBehaviour mb, string message, bool arg)
        {
            var mi = MonoBehaviour.FindMethod(mb.GetType(), message, 1);
            if (mi != null && mi.GetParameters()[0].ParameterType == typeof(bool)) Call(mb, mi, new object[] { arg });
        }
        static object Call(MonoBehaviour mb, MethodInfo mi, object[] args)
        {
            try { return mi.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }
        static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        static class Messages
        {
            static readonly Dictionary<(Type, string), MethodInfo> s_Cache = new Dictionary<(Type, string), MethodInfo>();
            public static MethodInfo Get(Type t, string name)
            {
                if (!s_Cache.TryGetValue((t, name), out var mi)) s_Cache[(t, name)] = mi = MonoBehaviour.FindMethod(t, name, 0);
                return mi;
            }
        }

        // ---- Invoke ----
        class InvokeEntry { public MonoBehaviour owner; public string name; public double due; public float repeat; public int frame; public bool cancelled; }
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();

        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float repeat)
            => s_Invokes.Add(new InvokeEntry { owner = mb, name = name, due = Time.s_Time + time, repeat = repeat, frame = Time.frameCount });
        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            foreach (var e in s_Invokes) if (ReferenceEquals(e.owner, mb) && (name == null || e.name == name)) e.cancelled = true;
            s_Invokes.RemoveAll(e => e.cancelled);
        }
        static void RunInvokes()
        {
            foreach (var e in s_Invokes.ToArray())
            {
                if (e.cancelled || e.frame >= Time.frameCount || Time.s_Time < e.due) continue;
                if (e.owner.m_Destroyed) { e.cancelled = true; continue; }
                if (e.repeat > 0f) { e.due += e.repeat; e.frame = Time.frameCount; } else e.cancelled = true;
                var mi = Messages.Get(e.owner.GetType(), e.name);
                if (mi == null) Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called.");
                else Call(e.owner, mi, null);
            }
            s_Invokes.RemoveAll(e => e.cancelled);
        }

        // ---- Destroy ----
        static readonly List<(Object obj, double due)> s_PendingDestroy = new List<(Object, double)>();

        internal static void ScheduleDestroy(Object obj, float t) => s_PendingDestroy.Add((obj, Time.s_Time + Math.Max(0f, t)));
        // Also run by Phone after a tap or typed text: input belongs to the frame just stepped, and Unity destroys at its end.
        internal static void RunDestroys()
        {
            if (s_PendingDestroy.Count == 0) return;
            var due = s_PendingDestroy.FindAll(p => p.due <= Time.s_Time);
            s_PendingDestroy.RemoveAll(p => p.due <= Time.s_Time);
            foreach (var p in due) DestroyNow(p.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform _: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c: DestroyComponent(c); break;
                default: obj.m_Destroyed = true; break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_EnableCalled) { mb.m_EnableCalled = false; Send(mb, "OnDisable"); }
                if (mb.m_Awoken) Send(mb, "OnDestroy");
                CoroutineRunner.StopAll(mb);
                CancelInvoke(mb, null);
                s_Behaviours.Remove(mb);
            }
            c.m_Destroyed = true;
            c.m_GameObject?.m_Components.Remove(c);
            c.OnDetach();
        }

        static void DestroyGameObject(GameObject root)
        {
            var objs = new List<GameObject>();
            void Gather(Transform t) { objs.Add(t.m_GameObject); foreach (var ch in t.m_Children) Gather(ch); }
            Gather(root.m_Transform);
            var mbs = new List<MonoBehaviour>();
            foreach (var go in objs) foreach (var c in go.m_Components) if (c is MonoBehaviour mb && !mb.m_Destroyed) mbs.Add(mb);
            foreach (var mb in mbs) if (mb.m_EnableCalled) { mb.m_EnableCalled = false; Send(mb, "OnDisable"); }
            foreach (var mb in mbs) if (mb.m_Awoken && !mb.m_Destroyed) Send(mb, "OnDestroy");
            if (root.m_Destroyed) return;
            var rt = root.m_Transform;
            if (rt.m_Parent != null) rt.m_Parent.m_Children.Remove(rt); else s_Roots.Remove(rt);
            rt.m_Parent = null;
            foreach (var go in objs)
            {
                go.m_Destroyed = true;
                foreach (var c in go.m_Components)
                {
                    if (c is MonoBehaviour mb) { CoroutineRunner.StopAll(mb); CancelInvoke(mb, null); s_Behaviours.Remove(mb); }
                    c.m_Destroyed = true;
                    c.OnDetach();
                }
            }
        }
    }
}
