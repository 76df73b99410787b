// Stand-in for Unity's AssetBundle and its async requests. A bundle is JSON: {"assets": {"<name>": asset}} where an
// asset is {"type":"GameObject","layout":<layout node>}, {"type":"Material","color":[r,g,b,a],"texture":"<asset>"}
// or {"type":"Texture2D","base64":"<png or jpeg>"}. Assets are built on first load and then shared; names match
// exactly, then ignoring case, then by file name without extension.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    // Loading is synchronous here, so a request is done when it is handed out.
    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; SetDone(); }
        public AssetBundle assetBundle { get; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset) { this.asset = asset; SetDone(); }
        public Object asset { get; }
    }

    public class AssetBundle : Object
    {
        readonly JObject _assets;
        readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();
        bool _unloaded;

        AssetBundle(JObject assets) { _assets = assets; }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                var root = JObject.Parse(Encoding.UTF8.GetString(binary ?? new byte[0]));
                return new AssetBundle(root["assets"] as JObject ?? throw new FormatException("no \"assets\" object"));
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to read data for the AssetBundle: " + e.Message);
                return null;
            }
        }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => new AssetBundleCreateRequest(LoadFromMemory(binary));

        public bool Contains(string name) => !_unloaded && Key(name) != null;

        public Object LoadAsset(string name, Type type)
        {
            if (_unloaded) { Debug.LogError("AssetBundle was unloaded: cannot load " + name); return null; }
            var key = Key(name);
            if (key == null) return null;
            if (!_loaded.TryGetValue(key, out var asset) || asset == null) _loaded[key] = asset = Build(key, (JObject)_assets[key]);
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => new AssetBundleRequest(LoadAsset(name, typeof(T)));

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (var o in _loaded.Values) if (o != null) Destroy(o);
            _loaded.Clear();
            _unloaded = true;
        }

        string Key(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (_assets[name] != null) return name;
            var names = _assets.Properties().Select(p => p.Name).ToList();
            return names.FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase))
                ?? names.FirstOrDefault(n => string.Equals(Path.GetFileNameWithoutExtension(n), name, StringComparison.OrdinalIgnoreCase));
        }

        Object Build(string key, JObject spec)
        {
            var shortName = Path.GetFileNameWithoutExtension(key);
            switch ((string)spec["type"])
            {
                case "GameObject":
                    return LayoutLoader.Build(spec["layout"], shortName);
                case "Texture2D":
                    var tex = new Texture2D(2, 2) { name = shortName };
                    if (!tex.LoadImage(Convert.FromBase64String((string)spec["base64"] ?? ""))) Debug.LogError("AssetBundle: cannot decode " + key);
                    return tex;
                case "Material":
                    // Every material gets the shader that Shader.Find("Standard") returns,
                    // whatever it showed in the app, whereas a Unity bundle stores and restores
                    // each material's own shader.
                    var mat = new Material(Shader.Find("Standard")) { name = shortName };
                    if (spec["color"] is JArray c) mat.color = new Color((float)c[0], (float)c[1], (float)c[2], c.Count > 3 ? (float)c[3] : 1f);
                    if (!string.IsNullOrEmpty((string)spec["texture"])) mat.mainTexture = LoadAsset((string)spec["texture"], typeof(Texture)) as Texture;
                    return mat;
                default:
                    throw new FormatException($"AssetBundle: asset {key} has unknown type '{spec["type"]}'");
            }
        }
    }
}
