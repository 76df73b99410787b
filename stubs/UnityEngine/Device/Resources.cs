// Stand-in for Unity's Resources: Load(path) reads <Root>/<path>.json as a layout (an inert GameObject asset built
// by LayoutLoader) or <Root>/<path>.png|.jpg|.jpeg as a Texture2D (a Sprite when asked for one). Root is
// env UNITY_RESOURCES or the Resources folder next to the running program. Loaded assets are cached per path
// until EngineLoop.Reset.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static string _root;
        static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register() => EngineLoop.OnReset += () => _cache.Clear();

        public static string Root
        {
            get => _root ??= Environment.GetEnvironmentVariable("UNITY_RESOURCES") is string env && env != ""
                ? env : Path.Combine(AppContext.BaseDirectory, "Resources");
            set { _root = value; _cache.Clear(); }
        }

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (type == typeof(Sprite))
                return Cached("sprite:" + path, () => Load(path, typeof(Texture2D)) is Texture2D t ? new Sprite(t) : null);
            bool wantsTexture = typeof(Texture).IsAssignableFrom(type);
            var file = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            if (!wantsTexture && File.Exists(file + ".json"))
                return Cached("layout:" + path, () => LayoutLoader.Load(File.ReadAllText(file + ".json"), Path.GetFileName(path)));
            foreach (var ext in ImageExtensions)
                if (File.Exists(file + ext) && type.IsAssignableFrom(typeof(Texture2D)))
                    return Cached("image:" + path, () =>
                    {
                        var tex = new Texture2D(2, 2) { name = Path.GetFileName(path) };
                        if (!tex.LoadImage(File.ReadAllBytes(file + ext))) Debug.LogError("Resources: cannot decode " + file + ext);
                        return tex;
                    });
            return null;
        }

        static Object Cached(string key, Func<Object> make)
        {
            if (_cache.TryGetValue(key, out var o) && o != null) return o;
            o = make();
            if (o != null) _cache[key] = o;
            return o;
        }
    }
}
