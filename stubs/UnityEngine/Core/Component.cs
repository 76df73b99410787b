// Stand-in for Unity's Component, Behaviour and MonoBehaviour: component queries forwarded to the
// GameObject, enabled (OnEnable/OnDisable), coroutines and Invoke. The messages themselves (Awake,
// Start, Update, ...) are sent by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;
        public override string name
        {
            get => m_GameObject != null ? m_GameObject.name : base.name;
            set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; }
        }

        // Registries (Camera, Terrain, colliders) hook these.
        internal virtual void OnAttach() { }
        internal virtual void OnDetach() { }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; if (this is MonoBehaviour mb) EngineLoop.Sync(mb); }
        }
        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Lifecycle state kept by EngineLoop.
        internal bool m_Awoken, m_Started, m_EnableCalled, m_WasLive;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return StartCoroutineImpl(routine, null);
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var mi = FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (mi == null || !typeof(IEnumerator).IsAssignableFrom(mi.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            if (!CanStartCoroutine()) return null;
            IEnumerator routine;
            try { routine = (IEnumerator)mi.Invoke(this, value == null ? null : new[] { value }); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            return StartCoroutineImpl(routine, methodName);
        }
        bool CanStartCoroutine()
        {
            if (m_GameObject != null && m_GameObject.activeInHierarchy) return true;
            Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
            return false;
        }
        Coroutine StartCoroutineImpl(IEnumerator routine, string methodName)
        {
            if (!CanStartCoroutine()) return null;
            return CoroutineRunner.Start(this, routine, methodName);
        }
        // Stops the coroutines that were started by this method name.
        public void StopCoroutine(string methodName)
        {
            foreach (var c in m_Coroutines.ToArray()) if (c.m_MethodName == methodName) CoroutineRunner.Stop(c);
        }
        public void StopAllCoroutines()
        {
            foreach (var c in m_Coroutines.ToArray()) CoroutineRunner.Stop(c);
        }

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);
        public void CancelInvoke(string methodName) => EngineLoop.CancelInvoke(this, methodName);

        // Unity finds message/coroutine methods by name at any access level, also in base classes.
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == paramCount && !mi.IsGenericMethodDefinition) return mi;
            return null;
        }
    }
}
