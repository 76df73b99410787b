// Stand-in for Unity's ray casting: Ray, RaycastHit, LayerMask (named layers), Collider/MeshCollider/
// BoxCollider, Terrain/TerrainData and Physics.Raycast. Terrains are flat planes at the terrain's height
// over its x/z extent; colliders are axis-aligned boxes (BoxCollider: center/size; MeshCollider: the
// unit box scaled by the object's scale), all in world space.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 m_Origin, m_Direction;
        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
        public Vector3 origin { get => m_Origin; set => m_Origin = value; }
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
        public override string ToString() => "Origin: " + m_Origin + ", Dir: " + m_Direction;
    }

    public struct RaycastHit
    {
        internal Vector3 m_Point, m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;
        internal Transform m_Transform;
        /// <summary>
        /// Only point is public; Unity's RaycastHit also exposes normal, distance, collider and
        /// transform, which here sit in internal fields.
        /// </summary>
        public Vector3 point { get => m_Point; set => m_Point = value; }
    }

    public struct LayerMask
    {
        int m_Mask;
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        static readonly string[] s_Names = new string[32];
        static LayerMask()
        {
            s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water"; s_Names[5] = "UI"; s_Names[8] = "Terrain";
        }
        public static int NameToLayer(string layerName)
        {
            // Only the names set in the static constructor resolve, and any other name gives -1,
            // while Unity looks up the layer names defined in the project.
            for (int i = 0; i < 32; i++) if (s_Names[i] != null && s_Names[i] == layerName) return i;
            return -1;
        }
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> s_All = new List<Collider>();
        internal override void OnAttach() => s_All.Add(this);
        internal override void OnDetach() => s_All.Remove(this);

        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        // World-space axis-aligned box the ray test uses.
        internal virtual void GetBox(out Vector3 center, out Vector3 size)
        {
            var t = transform;
            center = t.position;
            size = Abs(t.lossyScale);
        }
        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
    }

    public class MeshCollider : Collider
    {
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        internal override void GetBox(out Vector3 c, out Vector3 s)
        {
            var t = transform;
            c = t.TransformPoint(m_Center);
            s = Abs(Vector3.Scale(t.lossyScale, m_Size));
        }
    }

    public sealed class TerrainData : Object
    {
        [SerializeField] Vector3 m_Size = new Vector3(1000f, 600f, 1000f);
        public Vector3 size { get => m_Size; set => m_Size = value; }
    }

    public sealed class Terrain : Behaviour
    {
        internal static readonly List<Terrain> s_All = new List<Terrain>();
        internal override void OnAttach() => s_All.Add(this);
        internal override void OnDetach() => s_All.Remove(this);

        [SerializeField] TerrainData m_TerrainData = new TerrainData { name = "TerrainData" };
        public TerrainData terrainData { get => m_TerrainData; set => m_TerrainData = value; }

        // The most recently added enabled terrain on an active live object.
        public static Terrain activeTerrain
        {
            get
            {
                for (int i = s_All.Count - 1; i >= 0; i--)
                    if (s_All[i].IsActive) return s_All[i];
                return null;
            }
        }
        internal bool IsActive => !m_Destroyed && m_Enabled && m_TerrainData != null && m_GameObject.IsLiveActive;

        public Vector3 GetPosition() => transform.position;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        // Nearest hit among active terrains and enabled colliders on the masked layers, within maxDistance.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            var dir = direction.normalized;
            if (dir.sqrMagnitude < 1E-12f) return false;
            float best = maxDistance;
            bool found = false;

            // Terrains are hit through the Terrain component itself with no collider needed, and
            // the hit's collider is null unless the terrain's object carries one; in Unity a ray
            // hits terrain only through a TerrainCollider.
            foreach (var t in Terrain.s_All.ToArray())
            {
                if (!t.IsActive || (layerMask & (1 << t.m_GameObject.layer)) == 0) continue;
                var p = t.GetPosition();
                var size = t.terrainData.size;
                if (Math.Abs(dir.y) < 1E-9f) continue;
                float d = (p.y - origin.y) / dir.y;
                if (d < 0f || d > best) continue;
                var hit = origin + dir * d;
                if (hit.x < p.x || hit.x > p.x + size.x || hit.z < p.z || hit.z > p.z + size.z) continue;
                best = d; found = true;
                hitInfo = new RaycastHit
                {
                    m_Point = hit, m_Normal = dir.y < 0f ? Vector3.up : Vector3.down, m_Distance = d,
                    m_Collider = t.GetComponent<Collider>(), m_Transform = t.transform
                };
            }

            foreach (var c in Collider.s_All.ToArray())
            {
                if (c.m_Destroyed || !c.enabled || !c.m_GameObject.IsLiveActive || (layerMask & (1 << c.m_GameObject.layer)) == 0) continue;
                c.GetBox(out var center, out var size);
                if (!RayBox(origin, dir, center - size * 0.5f, center + size * 0.5f, out float d, out Vector3 normal) || d > best) continue;
                best = d; found = true;
                hitInfo = new RaycastHit { m_Point = origin + dir * d, m_Normal = normal, m_Distance = d, m_Collider = c, m_Transform = c.transform };
            }
            return found;
        }

        // Slab test; a ray starting inside the box hits where it leaves it.
        static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float dist, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axisMin = -1, axisMax = -1;
            dist = 0f; normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1E-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tmin) { tmin = t1; axisMin = i; }
                if (t2 < tmax) { tmax = t2; axisMax = i; }
                if (tmin > tmax) return false;
            }
            // A ray whose origin lies inside the box still reports it, at the exit distance, while
            // Unity's raycasts do not detect a collider they start inside.
            if (tmax < 0f) return false;
            int axis = tmin >= 0f ? axisMin : axisMax;
            dist = tmin >= 0f ? tmin : tmax;
            if (axis >= 0) { var n = Vector3.zero; n[axis] = d[axis] > 0f ? -1f : 1f; normal = tmin >= 0f ? n : -n; }
            return true;
        }
    }
}
