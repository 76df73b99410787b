// Stand-in for Unity's rendering side that scripts touch: Camera (perspective/orthographic projection
// over the Screen size), Skybox, RenderSettings, Material, Shader, Texture (base of Texture2D),
// Renderer/MeshRenderer. Nothing is drawn; the data and the projections are real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        internal static readonly List<Camera> s_All = new List<Camera>();
        internal override void OnAttach() => s_All.Add(this);
        internal override void OnDetach() => s_All.Remove(this);

        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_Aspect = -1f;

        // The first enabled camera on an active live object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var c in s_All)
                    if (!c.m_Destroyed && c.m_Enabled && c.m_GameObject.CompareTag("MainCamera") && c.m_GameObject.IsLiveActive) return c;
                return null;
            }
        }

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = Mathf.Clamp(value, 1E-05f, 179f); }
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
        public float aspect { get => m_Aspect > 0f ? m_Aspect : (float)pixelWidth / pixelHeight; set => m_Aspect = value; }
        /// <summary>
        /// Here pixelWidth and pixelHeight are always the whole screen size, at least 1. Unity's
        /// give the camera's viewport rect in pixels, which is smaller when that rect does not fill
        /// the screen, so projections here match Unity only for full-screen cameras.
        /// </summary>
        public int pixelWidth => Math.Max(1, Screen.width);
        public int pixelHeight => Math.Max(1, Screen.height);

        // Half extents of the view at distance 1 (perspective) or absolute (orthographic).
        float HalfHeight => m_Orthographic ? m_OrthographicSize : (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);

        // Viewport: (0,0) bottom-left, (1,1) top-right; z = distance in front of the camera along its forward.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            var local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float hh = HalfHeight, hw = hh * aspect;
            float x, y;
            if (m_Orthographic) { x = local.x / hw; y = local.y / hh; }
            else
            {
                float z = Math.Abs(local.z) < 1E-07f ? (local.z < 0f ? -1E-07f : 1E-07f) : local.z;
                x = local.x / (z * hw); y = local.y / (z * hh);
            }
            return new Vector3(x * 0.5f + 0.5f, y * 0.5f + 0.5f, local.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var t = transform;
            float hh = HalfHeight, hw = hh * aspect;
            float nx = v.x * 2f - 1f, ny = v.y * 2f - 1f;
            var local = m_Orthographic ? new Vector3(nx * hw, ny * hh, v.z) : new Vector3(nx * hw * v.z, ny * hh * v.z, v.z);
            return t.position + t.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);
        public Ray ViewportPointToRay(Vector3 v)
        {
            var origin = ViewportToWorldPoint(new Vector3(v.x, v.y, m_NearClipPlane));
            var dir = m_Orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, dir);
        }
        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));
    }

    public sealed class Skybox : Behaviour
    {
        [SerializeField] Material m_Material;
        public Material material { get => m_Material; set => m_Material = value; }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        /// <summary>
        /// Any name gives a shader here, made on the first request and reused after that; Unity's
        /// Shader.Find returns null for a name it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            lock (s_Shaders)
            {
                if (!s_Shaders.TryGetValue(name, out var s)) s_Shaders[name] = s = new Shader { name = name };
                return s;
            }
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (var kv in source.m_Colors) m_Colors[kv.Key] = kv.Value;
            foreach (var kv in source.m_Textures) m_Textures[kv.Key] = kv.Value;
            foreach (var kv in source.m_Floats) m_Floats[kv.Key] = kv.Value;
        }
        internal override Object CloneAsset() => new Material(this) { name = name + "(Clone)" };

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out var c) ? c : (name == "_Color" ? Color.white : new Color(0, 0, 0, 0));
        public void SetTexture(string name, Texture value) => m_Textures[name] = value;
        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out var t) ? t : null;
    }

    // Base of Texture2D (Device part); width/height are whatever the texture holds.
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];
        bool m_Instanced;
        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; m_Instanced = false; }
        }
        // Reading material gives this renderer its own copy first (as Unity does); with no material a
        // default white one is made.
        public Material material
        {
            get { Instance(); return m_Materials[0]; }
            set => sharedMaterial = value;
        }
        void Instance()
        {
            if (m_Materials.Length == 0) m_Materials = new[] { new Material(Shader.Find("Standard")) { name = "Default-Material" } };
            if (m_Instanced) return;
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
            m_Instanced = true;
        }
    }

    public class MeshRenderer : Renderer { }
}
