// Stand-in for the Unity engine: 3D colliders and raycasts (simple: rays against boxes).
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

    /// <summary>A 3D collider on an active object, hit by rays as a box in its Transform's space.</summary>
    public abstract class Collider : Component
    {
        internal abstract bool LocalBox(out Vector3 center, out Vector3 size);

        /// <summary>Distance along the unit direction to where the ray enters the box (0 from inside), within maxDistance.</summary>
        internal bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance)
        {
            Vector3 center, size;
            distance = 0f;
            if (!LocalBox(out center, out size)) return false;
            // In local space the box is axis-aligned; the ray's parameter stays the world distance.
            Vector3 o = transform.InverseTransformPoint(origin), d = transform.InverseTransformPoint(origin + direction) - o;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, cs = { center.x, center.y, center.z }, hs = { size.x / 2f, size.y / 2f, size.z / 2f };
            float enter = 0f, exit = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-9f)
                {
                    if (Math.Abs(os[i] - cs[i]) > hs[i]) return false;
                    continue;
                }
                float t0 = (cs[i] - hs[i] - os[i]) / ds[i], t1 = (cs[i] + hs[i] - os[i]) / ds[i];
                enter = Math.Max(enter, Math.Min(t0, t1));
                exit = Math.Min(exit, Math.Max(t0, t1));
                if (enter > exit) return false;
            }
            distance = enter;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = new Vector3(1f, 1f, 1f);

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override bool LocalBox(out Vector3 center, out Vector3 size)
        {
            center = m_Center;
            size = m_Size;
            return true;
        }
    }

    /// <summary>Hit by rays at the bounds of its mesh.</summary>
    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_SharedMesh;

        public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }

        internal override bool LocalBox(out Vector3 center, out Vector3 size)
        {
            center = m_SharedMesh == null ? Vector3.zero : m_SharedMesh.bounds.center;
            size = m_SharedMesh == null ? Vector3.zero : m_SharedMesh.bounds.size;
            return m_SharedMesh != null;
        }
    }

    /// <summary>Rays against the 3D colliders on active objects whose layer is in the mask (there are no 3D triggers).</summary>
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = new RaycastHit();
            bool any = false;
            foreach (RaycastHit hit in RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction))
                if (!any || hit.distance < hitInfo.distance)
                {
                    hitInfo = hit;
                    any = true;
                }
            return any;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len <= 0f) return hits.ToArray();
            Vector3 dir = direction / len;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                float d;
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(origin, dir, maxDistance, out d)) hits.Add(new RaycastHit(origin + dir * d, d));
            }
            return hits.ToArray();
        }
    }
}
