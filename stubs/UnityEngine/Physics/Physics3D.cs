// Stand-in for the Unity engine: 3D colliders and raycasts (simple: rays against boxes and mesh triangles).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
    }

    public struct RaycastHit
    {
        private Vector3 m_Point;
        private float m_Distance;

        internal RaycastHit(Vector3 point, float distance)
        {
            m_Point = point;
            m_Distance = distance;
        }

        public Vector3 point { get { return m_Point; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
    }

    /// <summary>A 3D collider on an active object; rays hit it from outside.</summary>
    public abstract class Collider : Component
    {
        /// <summary>Distance along the unit direction to the nearest surface hit within maxDistance.</summary>
        internal abstract bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance);
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = new Vector3(1f, 1f, 1f);

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance)
        {
            // In local space the box is axis-aligned; the ray parameter stays the world distance.
            Vector3 o = transform.InverseTransformPoint(origin);
            Vector3 d = transform.InverseTransformPoint(origin + direction);
            d = new Vector3(d.x - o.x, d.y - o.y, d.z - o.z);
            float enter = 0f, exit = maxDistance;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z };
            float[] lo = { m_Center.x - m_Size.x * 0.5f, m_Center.y - m_Size.y * 0.5f, m_Center.z - m_Size.z * 0.5f };
            float[] hi = { m_Center.x + m_Size.x * 0.5f, m_Center.y + m_Size.y * 0.5f, m_Center.z + m_Size.z * 0.5f };
            distance = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-9f)
                {
                    if (os[i] < lo[i] || os[i] > hi[i]) return false;
                    continue;
                }
                float t0 = (lo[i] - os[i]) / ds[i], t1 = (hi[i] - os[i]) / ds[i];
                enter = Math.Max(enter, Math.Min(t0, t1));
                exit = Math.Min(exit, Math.Max(t0, t1));
                if (enter > exit) return false;
            }
            distance = enter;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_SharedMesh;

        public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }

        internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance)
        {
            distance = float.PositiveInfinity;
            if (m_SharedMesh == null) return false;
            Vector3[] v = m_SharedMesh.vertices;
            int[] tri = m_SharedMesh.triangles;
            var w = new Vector3[v.Length];
            for (int i = 0; i < v.Length; i++) w[i] = transform.TransformPoint(v[i]);
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                float t;
                if (Triangle(origin, direction, w[tri[i]], w[tri[i + 1]], w[tri[i + 2]], out t) && t <= maxDistance && t < distance) distance = t;
            }
            return !float.IsPositiveInfinity(distance);
        }

        static bool Triangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1e-9f) return false;
            Vector3 s = o - a;
            float u = Vector3.Dot(s, p) / det;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, q) / det;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, q) / det;
            return t >= 0f;
        }
    }

    /// <summary>Rays against the 3D colliders on active objects whose layer is in the mask (there are no 3D triggers).</summary>
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = new RaycastHit();
            bool any = false;
            foreach (RaycastHit hit in Hits(origin, direction, maxDistance, layerMask))
                if (!any || hit.distance < hitInfo.distance)
                {
                    hitInfo = hit;
                    any = true;
                }
            return any;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return new List<RaycastHit>(Hits(origin, direction, maxDistance, layerMask)).ToArray();
        }

        static IEnumerable<RaycastHit> Hits(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            float len = direction.magnitude;
            if (len <= 0f) yield break;
            Vector3 dir = direction / len;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                float d;
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(origin, dir, maxDistance, out d))
                    yield return new RaycastHit(origin + dir * d, d);
            }
        }
    }
}
