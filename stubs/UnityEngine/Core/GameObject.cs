// Stand-in for Unity's GameObject: components, active state (SetActive drives Awake/OnEnable/OnDisable
// through EngineLoop), tag, layer and the component queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        string m_Tag = "Untagged";
        int m_Layer;

        // Stand-in only: true on the root of a prefab/asset. Objects under such a root are inert: no
        // lifecycle messages, and they are not found by Find*, Camera.main, Terrain.activeTerrain or Physics.
        public bool isAsset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            EngineLoop.RegisterGameObject(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_Transform; t != null; t = t.m_Parent)
                    if (t.m_GameObject.m_Destroyed || !t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }
        internal bool IsInert
        {
            get { var t = m_Transform; while (t.m_Parent != null) t = t.m_Parent; return t.m_GameObject.isAsset; }
        }
        // Alive, not an asset and active in the hierarchy: what Find*, Camera.main and Physics see.
        internal bool IsLiveActive => !m_Destroyed && !IsInert && activeInHierarchy;

        public string tag { get => m_Tag; set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool CompareTag(string tag) => m_Tag == tag;
        public int layer
        {
            get => m_Layer;
            set { if (value < 0 || value > 31) Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]"); else m_Layer = value; }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            EngineLoop.SyncTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return m_Transform;
            if (componentType == typeof(RectTransform))
                return m_Transform as RectTransform ?? ConvertToRectTransform();
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType.Name);
                return null;
            }
            Component c;
            try { c = (Component)Activator.CreateInstance(componentType, true); }
            catch (System.Reflection.TargetInvocationException e) { throw e.InnerException ?? e; }
            AttachRaw(c);
            if (c is MonoBehaviour mb) EngineLoop.Sync(mb);
            return c;
        }

        // Adds a created component without lifecycle messages (Instantiate sends them once the copy is complete).
        internal void AttachRaw(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            c.OnAttach();
            if (c is MonoBehaviour mb) EngineLoop.RegisterBehaviour(mb);
        }

        // Unity turns the Transform into a RectTransform when one is added; parent, children and pose carry over.
        internal RectTransform ConvertToRectTransform()
        {
            var old = m_Transform;
            var rt = new RectTransform();
            rt.m_GameObject = this;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            else EngineLoop.ReplaceRoot(old, rt);
            foreach (var ch in old.m_Children) { ch.m_Parent = rt; rt.m_Children.Add(ch); }
            old.m_Children.Clear();
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            m_Components[m_Components.IndexOf(old)] = rt;
            m_Transform = rt;
            rt.localPosition = old.m_LocalPosition;
            old.m_Destroyed = true;
            return rt;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) list.Add(t);
            return list.ToArray();
        }

        // Depth-first over self and descendants. The object asked is always searched, active or not (the app reads
        // button texts and images of objects it has just deactivated); below it, without includeInactive, an
        // object switched off with SetActive(false) is skipped with its children.
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            var c = GetComponent(type);
            if (c != null) return c;
            foreach (var ch in m_Transform.m_Children)
            {
                if (!includeInactive && !ch.m_GameObject.activeSelf) continue;
                c = ch.m_GameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }
        void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) list.Add(t);
            foreach (var ch in m_Transform.m_Children) ch.m_GameObject.CollectInChildren(list, includeInactive);
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
                var c = t.m_GameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }
    }
}
