// Stand-in for Unity's prefab files: a layout is JSON describing a GameObject tree (names, transforms, components
// and their serialized values); LayoutLoader builds it as an inert asset (GameObject.isAsset) that Instantiate
// copies. Used by Resources and AssetBundle.
//
// Node: { "name", "active", "tag", "layer" (name or number; default: the parent's),
//         "rect": {"anchorMin","anchorMax","pivot","anchoredPosition","sizeDelta"}  (makes a RectTransform; the
//                 children of a RectTransform are RectTransforms too),
//         "position" (local), "rotation" (local euler), "scale" (local),
//         "components": [ {"type": "Text", "<field or property>": value, ...}, ... ], "children": [ nodes ] }
// Values: numbers, strings, bools, enums by name, [x,y(,z(,w))] vectors, [r,g,b(,a)] or "#RRGGBB(AA)" colours,
// [x,y,w,h] rects, arrays/lists of values, {"ref": "path/from/root", "type": "T"} for objects in the layout
// ("" is the root), a string for a Texture/Texture2D/Sprite/GameObject field is a Resources path,
// and a UnityEvent member takes [ {"target": path, "component": "T", "method": "M", "arg": value}, ... ].
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class LayoutLoader
    {
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static GameObject Load(string json, string name = null) => Build(JToken.Parse(json), name);

        // Builds the node as an inert asset; `name` (e.g. the file name) is used when the node has none.
        public static GameObject Build(JToken layout, string name = null)
        {
            var root = (JObject)layout;
            var nodes = new List<(JObject node, GameObject go)>();
            var rootGo = CreateTree(root, null, name, nodes);
            var ctx = new Ctx { Root = rootGo, Source = rootGo.name };
            var pending = new List<(object comp, JObject spec, GameObject go)>();
            foreach (var (node, go) in nodes)
                foreach (JObject spec in node["components"] as JArray ?? new JArray())
                {
                    var type = ResolveType((string)spec["type"]) ?? throw ctx.Error($"unknown component type '{spec["type"]}' on {go.name}");
                    Component comp = typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
                    pending.Add((comp, spec, go));
                }
            foreach (var (comp, spec, go) in pending)
                foreach (var p in spec.Properties())
                    if (p.Name != "type") Assign(comp, p.Name, p.Value, ctx, go);
            foreach (var (node, go) in nodes)
                if (node["active"] != null && !(bool)node["active"]) go.SetActive(false);
            return rootGo;
        }

        static GameObject CreateTree(JObject node, GameObject parent, string fallbackName, List<(JObject, GameObject)> nodes)
        {
            var go = new GameObject((string)node["name"] ?? fallbackName ?? "GameObject");
            if (parent == null) go.isAsset = true;
            else go.transform.SetParent(parent.transform, false);
            if (node["rect"] != null || (parent != null && parent.transform is RectTransform)) go.AddComponent<RectTransform>();
            nodes.Add((node, go));
            if (node["tag"] is JValue tag && (string)tag != "") go.tag = (string)tag;
            if (node["layer"] is JValue layer)
            {
                int l = layer.Type == JTokenType.Integer ? (int)layer : LayerMask.NameToLayer((string)layer);
                go.layer = l >= 0 && l < 32 ? l : throw new FormatException($"layout {go.name}: unknown layer '{layer}'");
            }
            else if (parent != null) go.layer = parent.layer;
            if (node["rect"] is JObject r && go.transform is RectTransform rt)
            {
                if (r["anchorMin"] != null) rt.anchorMin = (Vector2)Convert(r["anchorMin"], typeof(Vector2), null);
                if (r["anchorMax"] != null) rt.anchorMax = (Vector2)Convert(r["anchorMax"], typeof(Vector2), null);
                if (r["pivot"] != null) rt.pivot = (Vector2)Convert(r["pivot"], typeof(Vector2), null);
                if (r["sizeDelta"] != null) rt.sizeDelta = (Vector2)Convert(r["sizeDelta"], typeof(Vector2), null);
                if (r["anchoredPosition"] != null) rt.anchoredPosition = (Vector2)Convert(r["anchoredPosition"], typeof(Vector2), null);
            }
            if (node["position"] != null) go.transform.localPosition = (Vector3)Convert(node["position"], typeof(Vector3), null);
            if (node["rotation"] != null) go.transform.localEulerAngles = (Vector3)Convert(node["rotation"], typeof(Vector3), null);
            if (node["scale"] != null) go.transform.localScale = (Vector3)Convert(node["scale"], typeof(Vector3), null);
            foreach (JObject child in node["children"] as JArray ?? new JArray()) CreateTree(child, go, null, nodes);
            return go;
        }

        class Ctx
        {
            public GameObject Root;
            public string Source;
            public Exception Error(string msg) => new FormatException($"layout {Source}: {msg}");

            public GameObject Find(string path)
            {
                var t = Root.transform;
                foreach (var part in (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries))
                {
                    Transform next = null;
                    for (int i = 0; i < t.childCount && next == null; i++) if (t.GetChild(i).name == part) next = t.GetChild(i);
                    t = next ?? throw Error($"no object at path '{path}'");
                }
                return t.gameObject;
            }
        }

        static void Assign(object target, string key, JToken value, Ctx ctx, GameObject owner)
        {
            if (target is Terrain terrain && key == "size")
            {
                var data = terrain.terrainData ?? new TerrainData();
                data.size = (Vector3)Convert(value, typeof(Vector3), ctx);
                terrain.terrainData = data;
                return;
            }
            var (type, get, set) = FindMember(target.GetType(), key) ?? throw ctx.Error($"{target.GetType().Name} on {owner.name} has no member '{key}'");
            if (typeof(UnityEventBase).IsAssignableFrom(type))
            {
                var ev = (UnityEventBase)get(target);
                if (ev == null) set(target, ev = (UnityEventBase)Activator.CreateInstance(type, true));
                foreach (JObject call in (JArray)value)
                {
                    var go = ctx.Find((string)call["target"]);
                    string compName = (string)call["component"];
                    Object t = string.IsNullOrEmpty(compName) || compName == "GameObject" ? go
                        : go.GetComponent(ResolveType(compName) ?? throw ctx.Error($"unknown component type '{compName}'"));
                    if (t == null) throw ctx.Error($"{go.name} has no {compName} for '{call["method"]}'");
                    var arg = call["arg"];
                    ev.AddPersistentListener(t, (string)call["method"], arg != null,
                        arg == null ? null : arg is JObject ? Convert(arg, typeof(Object), ctx) : ((JValue)arg).Value);
                }
                return;
            }
            set(target, Convert(value, type, ctx));
        }

        // Like Unity's deserialisation, a UI property backed by a serialized m_Name field is set through the field, so
        // loading calls no setter (Toggle.isOn raises no event on an asset).
        static (Type, Func<object, object>, Action<object, object>)? FindMember(Type type, string name)
        {
            string backing = "m_" + char.ToUpperInvariant(name[0]) + name.Substring(1);
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                if (t.Namespace == "UnityEngine.UI" && t.GetField(backing, Members) is FieldInfo b && !b.IsStatic && t.GetProperty(name, Members) != null)
                    return (b.FieldType, o => b.GetValue(o), (o, v) => b.SetValue(o, v));
            // Apart from that case, a writable property is set through its setter, so the setter's
            // code runs on load, and any instance field, public or private, can be set. Unity's
            // deserialiser writes only serialized fields and calls no property setter.
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var p = t.GetProperty(name, Members);
                if (p != null && p.GetIndexParameters().Length == 0 && (p.CanWrite || typeof(UnityEventBase).IsAssignableFrom(p.PropertyType)))
                    return (p.PropertyType, o => p.GetValue(o), (o, v) => p.SetValue(o, v));
                var f = t.GetField(name, Members);
                if (f != null && !f.IsStatic) return (f.FieldType, o => f.GetValue(o), (o, v) => f.SetValue(o, v));
            }
            return null;
        }

        static object Convert(JToken v, Type type, Ctx ctx)
        {
            if (v == null || v.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (v is JObject o && o["ref"] != null) return Ref(o, type, ctx);
            float F(int i) => (float)((JArray)v)[i];
            int n = v is JArray a ? a.Count : 0;
            if (type == typeof(Vector2)) return new Vector2(F(0), F(1));
            if (type == typeof(Vector3)) return new Vector3(F(0), F(1), n > 2 ? F(2) : 0f);
            if (type == typeof(Vector4)) return new Vector4(F(0), F(1), n > 2 ? F(2) : 0f, n > 3 ? F(3) : 0f);
            if (type == typeof(Rect)) return new Rect(F(0), F(1), F(2), F(3));
            if (type == typeof(Quaternion)) return n == 4 ? new Quaternion(F(0), F(1), F(2), F(3)) : Quaternion.Euler(F(0), F(1), F(2));
            if (type == typeof(Color))
            {
                if (v.Type == JTokenType.String)
                {
                    var hex = ((string)v).TrimStart('#');
                    float H(int i) => int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber) / 255f;
                    return new Color(H(0), H(2), H(4), hex.Length >= 8 ? H(6) : 1f);
                }
                return new Color(F(0), F(1), F(2), n > 3 ? F(3) : 1f);
            }
            if (type.IsEnum) return v.Type == JTokenType.String ? Enum.Parse(type, (string)v, true) : Enum.ToObject(type, (int)v);
            if (typeof(Object).IsAssignableFrom(type) && v.Type == JTokenType.String)
                return Resources.Load((string)v, type) ?? throw ctx.Error($"no resource '{v}' for a {type.Name}");
            if (type.IsArray && v is JArray arr)
            {
                var result = Array.CreateInstance(type.GetElementType(), arr.Count);
                for (int i = 0; i < arr.Count; i++) result.SetValue(Convert(arr[i], type.GetElementType(), ctx), i);
                return result;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && v is JArray items)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(Convert(item, type.GetGenericArguments()[0], ctx));
                return list;
            }
            return v.ToObject(type);
        }

        static object Ref(JObject r, Type want, Ctx ctx)
        {
            var go = ctx.Find((string)r["ref"]);
            string typeName = (string)r["type"];
            Type t = string.IsNullOrEmpty(typeName) ? want : typeName == "GameObject" ? typeof(GameObject)
                   : ResolveType(typeName) ?? throw ctx.Error($"unknown type '{typeName}'");
            object result = t == typeof(GameObject) || t == typeof(Object) ? go
                          : typeof(Transform).IsAssignableFrom(t) ? go.transform
                          : typeof(Component).IsAssignableFrom(t) ? go.GetComponent(t) : null;
            if (result == null || (Object)result == null || !want.IsInstanceOfType(result))
                throw ctx.Error($"'{r["ref"]}' gives no {t.Name} for a {want.Name} field");
            return result;
        }

        // Component types by simple name across the loaded assemblies (UnityEngine.UI first, then UnityEngine, then the
        // app's global namespace, then the rest), or by full name.
        public static Type ResolveType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (_types)
            {
                if (_types.TryGetValue(name, out var cached)) return cached;
                var found = Search(name);
                if (found == null) { try { AppDomain.CurrentDomain.Load("Assembly-CSharp"); } catch (Exception) { } found = Search(name); }
                if (found != null) _types[name] = found;
                return found;
            }
        }

        static Type Search(string name)
        {
            int Rank(Type t) => t.FullName == name ? 0 : t.Namespace == "UnityEngine.UI" ? 1 : t.Namespace == "UnityEngine" ? 2 : t.Namespace == null ? 3 : 4;
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                .Where(t => (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                .OrderBy(Rank).FirstOrDefault();
        }
    }
}
