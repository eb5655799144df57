// Stand-in for the Unity engine: 2D physics queries (plain working model).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        private Collider2D m_Collider;
        private float m_Distance;

        internal RaycastHit2D(Collider2D collider, float distance)
        {
            m_Collider = collider;
            m_Distance = distance;
        }

        /// <summary>The collider hit, or null when the ray hit nothing.</summary>
        public Collider2D collider { get { return m_Collider; } }
        /// <summary>From the ray's origin to the hit; 0 when nothing was hit.</summary>
        public float distance { get { return m_Distance; } }
    }

    /// <summary>
    /// Queries against every live collider (enabled, on an active object) whose object's layer is in
    /// the mask. Triggers are hit too. A query that starts inside a collider's area hits it at
    /// distance 0; edge colliders have no area. The layer collision matrix (which layers touch in the
    /// physics step) does not change what the queries find.
    /// </summary>
    public static class Physics2D
    {
        internal static readonly Vector2 gravityValue = new Vector2(0f, -9.81f);

        /// <summary>The layer collision matrix: bit j of entry i is set when layers i and j ignore each other.</summary>
        internal static readonly int[] s_IgnoredLayers = new int[32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                s_IgnoredLayers[layer1] |= 1 << layer2;
                s_IgnoredLayers[layer2] |= 1 << layer1;
            }
            else
            {
                s_IgnoredLayers[layer1] &= ~(1 << layer2);
                s_IgnoredLayers[layer2] &= ~(1 << layer1);
            }
        }

        /// <summary>Live colliders in creation order.</summary>
        internal static List<Collider2D> LiveColliders()
        {
            var list = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
                if (c.isLive) list.Add(c);
            return list;
        }

        static IEnumerable<Collider2D> InMask(int layerMask)
        {
            foreach (Collider2D c in LiveColliders())
                if ((layerMask & (1 << c.gameObject.layer)) != 0) yield return c;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            float len = direction.magnitude;
            if (len <= 0f) return new RaycastHit2D();
            Vector2 dir = direction / len;
            Collider2D best = null;
            float bestDistance = float.PositiveInfinity;
            foreach (Collider2D c in InMask(layerMask))
            {
                float d;
                if (c.WorldShape().Raycast(origin, dir, Math.Min(distance, bestDistance), out d) && (best == null || d < bestDistance))
                {
                    best = c;
                    bestDistance = d;
                }
            }
            return best == null ? new RaycastHit2D() : new RaycastHit2D(best, bestDistance);
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            foreach (Collider2D c in InMask(layerMask))
                if (c.WorldShape().Contains(point)) return c;
            return null;
        }

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask)
        {
            Shape2D box = Shape2D.Box(point, size, angle);
            foreach (Collider2D c in InMask(layerMask))
                if (box.Overlaps(c.WorldShape())) return c;
            return null;
        }

        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask)
        {
            Shape2D box = Shape2D.Box(point, size, angle);
            int n = 0;
            foreach (Collider2D c in InMask(layerMask))
            {
                if (n >= results.Length) break;
                if (box.Overlaps(c.WorldShape())) results[n++] = c;
            }
            return n;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            var found = new List<Collider2D>();
            foreach (Collider2D c in InMask(layerMask))
                if (c.WorldShape().OverlapsCircle(point, radius)) found.Add(c);
            return found.ToArray();
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
        {
            int n = 0;
            foreach (Collider2D c in InMask(layerMask))
            {
                if (n >= results.Length) break;
                if (c.WorldShape().OverlapsCircle(point, radius)) results[n++] = c;
            }
            return n;
        }
    }
}
