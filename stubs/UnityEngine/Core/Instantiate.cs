// Stand-in for Unity's Instantiate copy: duplicates a GameObject hierarchy, copies the fields Unity
// serializes and re-points references into the copied hierarchy; then Awake/OnEnable run on the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
#pragma warning disable SYSLIB0050 // [NonSerialized]/[Serializable] are exactly what Unity's serializer reads

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot)
        {
            // Only a real null reference throws here; a destroyed object is still cloned, whereas
            // Unity throws the same exception for a destroyed object too.
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go: return CloneHierarchy(go, parent, worldStays, setPose, pos, rot, null);
                case Component comp:
                    {
                        Object result = null;
                        CloneHierarchy(comp.gameObject, parent, worldStays, setPose, pos, rot, map => result = map[comp]);
                        return result;
                    }
                default: return original.CloneAsset();
            }
        }

        static GameObject CloneHierarchy(GameObject src, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot, Action<Dictionary<Object, Object>> pick)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            var root = CreateCopy(src, null, map, pairs);
            root.name = src.name + "(Clone)";
            foreach (var (s, d) in pairs) CopyFields(s, d, map);

            var rt = root.m_Transform;
            if (parent != null)
            {
                Vector3 wp = rt.localPosition, ws = rt.m_LocalScale; Quaternion wr = rt.m_LocalRotation;
                rt.SetParentRaw(parent);
                if (worldStays && !setPose) { rt.position = wp; rt.rotation = wr; rt.localScale = ws; }
            }
            else if (!setPose && src.m_Transform.m_Parent != null)
            {
                rt.position = src.m_Transform.position;
                rt.rotation = src.m_Transform.rotation;
            }
            if (setPose) { rt.position = pos; rt.rotation = rot; }
            pick?.Invoke(map);
            EngineLoop.SyncTree(root);
            return root;
        }

        static GameObject CreateCopy(GameObject s, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(s.name);
            g.m_ActiveSelf = s.m_ActiveSelf;
            g.tag = s.tag;
            g.layer = s.layer;
            var st = s.m_Transform;
            Transform t = g.m_Transform;
            if (st is RectTransform srt)
            {
                var rt = g.ConvertToRectTransform();
                rt.m_AnchorMin = srt.m_AnchorMin; rt.m_AnchorMax = srt.m_AnchorMax; rt.m_Pivot = srt.m_Pivot;
                rt.m_AnchoredPosition = srt.m_AnchoredPosition; rt.m_SizeDelta = srt.m_SizeDelta; rt.m_PosZ = srt.m_PosZ;
                t = rt;
            }
            else t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            if (parent != null) t.SetParentRaw(parent);
            map[s] = g;
            map[st] = t;
            foreach (var c in s.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component nc;
                try { nc = (Component)Activator.CreateInstance(c.GetType(), true); }
                catch (TargetInvocationException e) { throw e.InnerException ?? e; }
                g.AttachRaw(nc);
                map[c] = nc;
                pairs.Add((c, nc));
            }
            foreach (var ch in st.m_Children) CreateCopy(ch.m_GameObject, t, map, pairs);
            return g;
        }

        static readonly Type[] s_BaseTypes = { typeof(MonoBehaviour), typeof(Behaviour), typeof(Component), typeof(Object) };

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            for (var t = src.GetType(); t != null && Array.IndexOf(s_BaseTypes, t) < 0; t = t.BaseType)
                CopyDeclaredFields(t, src, dst, map, 0);
        }

        static void CopyDeclaredFields(Type t, object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!IsSerialized(f)) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
            }
        }

        // Unity serializes public or [SerializeField] fields that are not static, readonly, const or
        // [NonSerialized], of a serializable type.
        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType, 0);
        }

        static bool IsSerializableType(Type ft, int depth)
        {
            if (depth > 2) return false;
            if (ft.IsPrimitive || ft.IsEnum || ft == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(ft) || typeof(ICloneRemap).IsAssignableFrom(ft)) return true;
            if (typeof(Delegate).IsAssignableFrom(ft)) return false;
            // Jagged arrays and nested lists pass this check (an int[][] field is copied), while
            // Unity does not serialize nested containers and so does not copy such fields.
            if (ft.IsArray) return ft.GetArrayRank() == 1 && IsSerializableType(ft.GetElementType(), depth + 1);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(ft.GetGenericArguments()[0], depth + 1);
            // Any struct counts here, marked [Serializable] or not; Unity serializes only its own
            // structs and those marked [Serializable].
            if (ft.IsValueType) return true;
            if (ft.IsAbstract || ft.IsInterface || ft.IsGenericType) return false;
            if (ft.Namespace != null && ft.Namespace.StartsWith("System")) return false;
            return (ft.Attributes & TypeAttributes.Serializable) != 0;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                // A null plain-class field stays null in the copy, whereas Unity's serializer
                // gives such a field a new instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var n) ? n : o;
                case ICloneRemap r: return r.CloneRemap(x => x is null ? null : map.TryGetValue(x, out var m) ? m : x);
                case string _: return v;
            }
            var t = v.GetType();
            if (t.IsValueType) return v;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var copy = (IList)Activator.CreateInstance(t, src.Count);
                foreach (var e in src) copy.Add(CopyValue(e, map, depth));
                return copy;
            }
            if (depth >= 7) return null;
            object obj;
            try { obj = Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { obj = RuntimeHelpers.GetUninitializedObject(t); }
            // Fields are walked from the value's runtime type, so a derived instance keeps its
            // type in the copy; Unity copies by the field's declared type.
            for (var bt = t; bt != null && bt != typeof(object); bt = bt.BaseType) CopyDeclaredFields(bt, v, obj, map, depth + 1);
            return obj;
        }
    }
}
