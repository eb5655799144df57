// Stand-in for the Unity engine: 2D colliders and their world-space outlines (plain working model).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A 2D collider. Its outline is placed in the world through its Transform (position, rotation,
    /// scale); it belongs to the nearest Rigidbody2D on its object or a parent.
    /// </summary>
    public abstract class Collider2D : Behaviour
    {
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private Vector2 m_Offset;
        [SerializeField] private PhysicsMaterial2D m_Material;
        [NonSerialized] private int m_Version;
        [NonSerialized] private int m_CacheVersion = -1;
        [NonSerialized] private Affine2D m_CacheKey;
        [NonSerialized] private Shape2D m_Cache;

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; Changed(); } }
        public PhysicsMaterial2D sharedMaterial { get { return m_Material; } set { m_Material = value; } }
        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        protected void Changed()
        {
            m_Version++;
        }

        /// <summary>Adds the outline in local space (offset included) mapped through <paramref name="map"/>.</summary>
        internal abstract void AddOutline(Shape2D shape, Affine2D map);

        /// <summary>The outline in world space (kept until the Transform or the outline changes; never changed in place).</summary>
        internal Shape2D WorldShape()
        {
            Affine2D map = Affine2D.Of(transform);
            if (m_Cache == null || m_CacheVersion != m_Version || !map.Equals(m_CacheKey))
            {
                m_Cache = new Shape2D();
                AddOutline(m_Cache, map);
                m_CacheKey = map;
                m_CacheVersion = m_Version;
            }
            return m_Cache;
        }

        /// <summary>True when the collider takes part in physics: enabled on an active object.</summary>
        internal bool isLive { get { return this != null && enabled && gameObject.activeInHierarchy; } }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = new Vector2(1f, 1f);

        public Vector2 size { get { return m_Size; } set { m_Size = value; Changed(); } }

        internal override void AddOutline(Shape2D shape, Affine2D map)
        {
            Vector2 o = offset, h = m_Size * 0.5f;
            shape.AddConvex(new[]
            {
                map.Apply(new Vector2(o.x - h.x, o.y - h.y)), map.Apply(new Vector2(o.x + h.x, o.y - h.y)),
                map.Apply(new Vector2(o.x + h.x, o.y + h.y)), map.Apply(new Vector2(o.x - h.x, o.y + h.y)),
            });
        }
    }

    /// <summary>Open line of points: solid along the line, no inside.</summary>
    public class EdgeCollider2D : Collider2D
    {
        [SerializeField] private Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points
        {
            get { return (Vector2[])m_Points.Clone(); }
            set { m_Points = value == null ? new Vector2[0] : (Vector2[])value.Clone(); Changed(); }
        }

        internal override void AddOutline(Shape2D shape, Affine2D map)
        {
            if (m_Points.Length >= 2) shape.AddChain(map.ApplyAll(m_Points, offset));
        }
    }

    /// <summary>Closed paths; a point is inside when an odd number of paths surround it (holes work).</summary>
    public class PolygonCollider2D : Collider2D
    {
        [SerializeField] private Vector2[][] m_Paths = new Vector2[0][];

        public int pathCount
        {
            get { return m_Paths.Length; }
            set
            {
                var paths = new Vector2[Math.Max(value, 0)][];
                for (int i = 0; i < paths.Length; i++) paths[i] = i < m_Paths.Length ? m_Paths[i] : new Vector2[0];
                m_Paths = paths;
                Changed();
            }
        }

        public void SetPath(int index, Vector2[] points)
        {
            if (index < 0 || index >= m_Paths.Length) throw new ArgumentOutOfRangeException("index", "Path " + index + " does not exist.");
            var paths = (Vector2[][])m_Paths.Clone();
            paths[index] = points == null ? new Vector2[0] : (Vector2[])points.Clone();
            m_Paths = paths;
            Changed();
        }

        internal override void AddOutline(Shape2D shape, Affine2D map)
        {
            foreach (Vector2[] path in m_Paths)
                if (path != null && path.Length >= 3) shape.AddLoop(map.ApplyAll(path, offset));
        }
    }

    /// <summary>Local-to-world map of a Transform restricted to the xy plane.</summary>
    internal struct Affine2D
    {
        public Vector2 o, ex, ey;

        public static Affine2D Of(Transform t)
        {
            Vector3 o = t.TransformPoint(new Vector3(0f, 0f, 0f));
            Vector3 x = t.TransformPoint(new Vector3(1f, 0f, 0f));
            Vector3 y = t.TransformPoint(new Vector3(0f, 1f, 0f));
            return new Affine2D { o = o, ex = new Vector2(x.x - o.x, x.y - o.y), ey = new Vector2(y.x - o.x, y.y - o.y) };
        }

        public Vector2 Apply(Vector2 p)
        {
            return new Vector2(o.x + ex.x * p.x + ey.x * p.y, o.y + ex.y * p.x + ey.y * p.y);
        }

        public Vector2[] ApplyAll(Vector2[] points, Vector2 offset)
        {
            var r = new Vector2[points.Length];
            for (int i = 0; i < r.Length; i++) r[i] = Apply(points[i] + offset);
            return r;
        }

        public bool Equals(Affine2D b)
        {
            return o.x == b.o.x && o.y == b.o.y && ex.x == b.ex.x && ex.y == b.ex.y && ey.x == b.ey.x && ey.y == b.ey.y;
        }
    }

    /// <summary>
    /// A world-space outline: convex polygons (closed), loops (closed, even-odd inside) and chains
    /// (open, no inside), with their bounding box.
    /// </summary>
    internal sealed class Shape2D
    {
        public readonly List<Vector2[]> convex = new List<Vector2[]>();
        public readonly List<Vector2[]> loops = new List<Vector2[]>();
        public readonly List<Vector2[]> chains = new List<Vector2[]>();
        public float minX = float.PositiveInfinity, minY = float.PositiveInfinity;
        public float maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;

        // Every outline in the order added, and whether it is closed.
        readonly List<Vector2[]> parts = new List<Vector2[]>();
        readonly List<bool> closed = new List<bool>();

        public void AddConvex(Vector2[] p) { convex.Add(p); Add(p, true); }
        public void AddLoop(Vector2[] p) { loops.Add(p); Add(p, true); }
        public void AddChain(Vector2[] p) { chains.Add(p); Add(p, false); }

        void Add(Vector2[] pts, bool isClosed)
        {
            parts.Add(pts);
            closed.Add(isClosed);
            foreach (Vector2 p in pts)
            {
                minX = Math.Min(minX, p.x); minY = Math.Min(minY, p.y);
                maxX = Math.Max(maxX, p.x); maxY = Math.Max(maxY, p.y);
            }
        }

        public void Include(Shape2D s)
        {
            minX = Math.Min(minX, s.minX); minY = Math.Min(minY, s.minY);
            maxX = Math.Max(maxX, s.maxX); maxY = Math.Max(maxY, s.maxY);
        }

        public bool isEmpty { get { return parts.Count == 0; } }

        public static Shape2D Box(Vector2 center, Vector2 size, float angle)
        {
            Vector2 hx = PhysicsMath.Rotate(new Vector2(size.x * 0.5f, 0f), angle);
            Vector2 hy = PhysicsMath.Rotate(new Vector2(0f, size.y * 0.5f), angle);
            var s = new Shape2D();
            s.AddConvex(new[] { center - hx - hy, center + hx - hy, center + hx + hy, center - hx + hy });
            return s;
        }

        public bool BoundsOverlap(Shape2D b, float margin)
        {
            return minX <= b.maxX + margin && b.minX <= maxX + margin && minY <= b.maxY + margin && b.minY <= maxY + margin;
        }

        Dictionary<Vector2[], float> m_Turn;

        /// <summary>The unit normal of an edge a→b of one of the loops that points out of the inside.</summary>
        public Vector2 Outward(Vector2[] loop, Vector2 a, Vector2 b)
        {
            if (m_Turn == null) m_Turn = new Dictionary<Vector2[], float>();
            float turn;
            if (!m_Turn.TryGetValue(loop, out turn))
            {
                // Counter-clockwise loops have the inside on the left, unless they are holes in other loops.
                double area = 0;
                for (int i = 0, j = loop.Length - 1; i < loop.Length; j = i++) area += (double)loop[j].x * loop[i].y - (double)loop[i].x * loop[j].y;
                int around = 0;
                foreach (Vector2[] other in loops) if (other != loop && InLoop(other, loop[0])) around++;
                m_Turn[loop] = turn = (area >= 0 ? 1f : -1f) * (around % 2 == 0 ? 1f : -1f);
            }
            Vector2 e = b - a;
            float len = e.magnitude;
            return len < 1e-7f ? Vector2.zero : new Vector2(e.y, -e.x) * (turn / len);
        }

        static bool InLoop(Vector2[] loop, Vector2 p)
        {
            bool odd = false;
            for (int i = 0, j = loop.Length - 1; i < loop.Length; j = i++)
                if ((loop[i].y > p.y) != (loop[j].y > p.y) &&
                    p.x < (loop[j].x - loop[i].x) * (p.y - loop[i].y) / (loop[j].y - loop[i].y) + loop[i].x)
                    odd = !odd;
            return odd;
        }

        int Segments(int part)
        {
            int n = parts[part].Length;
            return n < 2 ? 0 : closed[part] ? n : n - 1;
        }

        /// <summary>Inside a convex polygon (edge included) or inside the loops by the even-odd rule.</summary>
        public bool Contains(Vector2 p)
        {
            if (p.x < minX || p.x > maxX || p.y < minY || p.y > maxY) return false;
            foreach (Vector2[] poly in convex)
            {
                int sign = 0;
                bool inside = poly.Length >= 3;
                for (int i = 0; i < poly.Length && inside; i++)
                {
                    float c = PhysicsMath.Cross(poly[(i + 1) % poly.Length] - poly[i], p - poly[i]);
                    int s = c > 1e-6f ? 1 : c < -1e-6f ? -1 : 0;
                    if (s != 0) { if (sign != 0 && s != sign) inside = false; sign = s; }
                }
                if (inside) return true;
            }
            bool odd = false;
            foreach (Vector2[] loop in loops) odd ^= InLoop(loop, p);
            return odd;
        }

        /// <summary>Outlines cross or touch, or one holds the other.</summary>
        public bool Overlaps(Shape2D b)
        {
            if (isEmpty || b.isEmpty || !BoundsOverlap(b, 0f)) return false;
            for (int pa = 0; pa < parts.Count; pa++)
                for (int i = 0, n = Segments(pa); i < n; i++)
                {
                    Vector2 a0 = parts[pa][i], a1 = parts[pa][(i + 1) % parts[pa].Length];
                    float x0 = Math.Min(a0.x, a1.x), x1 = Math.Max(a0.x, a1.x), y0 = Math.Min(a0.y, a1.y), y1 = Math.Max(a0.y, a1.y);
                    if (x1 < b.minX || x0 > b.maxX || y1 < b.minY || y0 > b.maxY) continue;
                    for (int pb = 0; pb < b.parts.Count; pb++)
                    {
                        Vector2[] line = b.parts[pb];
                        for (int k = 0, m = b.Segments(pb); k < m; k++)
                        {
                            Vector2 b0 = line[k], b1 = line[(k + 1) % line.Length];
                            if (Math.Max(b0.x, b1.x) < x0 || Math.Min(b0.x, b1.x) > x1 || Math.Max(b0.y, b1.y) < y0 || Math.Min(b0.y, b1.y) > y1) continue;
                            if (PhysicsMath.SegmentsTouch(a0, a1, b0, b1)) return true;
                        }
                    }
                }
            foreach (Vector2[] p in parts) if (p.Length > 0 && b.Contains(p[0])) return true;
            foreach (Vector2[] p in b.parts) if (p.Length > 0 && Contains(p[0])) return true;
            return false;
        }

        public bool OverlapsCircle(Vector2 c, float r)
        {
            if (c.x + r < minX || c.x - r > maxX || c.y + r < minY || c.y - r > maxY) return false;
            if (Contains(c)) return true;
            for (int pa = 0; pa < parts.Count; pa++)
                for (int i = 0, n = Segments(pa); i < n; i++)
                    if (PhysicsMath.SegmentDistance(c, parts[pa][i], parts[pa][(i + 1) % parts[pa].Length]) <= r) return true;
            return false;
        }

        /// <summary>Distance along the unit direction to the first outline crossed; 0 when the origin is inside.</summary>
        public bool Raycast(Vector2 origin, Vector2 dir, float maxDistance, out float distance)
        {
            distance = 0f;
            if (Contains(origin)) return true;
            float best = float.PositiveInfinity, t;
            for (int pa = 0; pa < parts.Count; pa++)
                for (int i = 0, n = Segments(pa); i < n; i++)
                    if (PhysicsMath.RaySegment(origin, dir, parts[pa][i], parts[pa][(i + 1) % parts[pa].Length], out t) && t < best) best = t;
            if (best > maxDistance) return false;
            distance = best;
            return true;
        }
    }

    internal static class PhysicsMath
    {
        public const float Rad2Deg = 57.29578f;
        public const float Deg2Rad = 0.01745329f;

        public static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }
        public static float Dot(Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }

        public static Vector2 Rotate(Vector2 v, float degrees)
        {
            double r = degrees * Math.PI / 180.0, c = Math.Cos(r), s = Math.Sin(r);
            return new Vector2((float)(v.x * c - v.y * s), (float)(v.x * s + v.y * c));
        }

        /// <summary>World z rotation of a Transform in degrees, from its right axis.</summary>
        public static float AngleOf(Transform t)
        {
            Vector3 r = t.right;
            return (float)(Math.Atan2(r.y, r.x) * 180.0 / Math.PI);
        }

        public static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        public static bool SegmentsTouch(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            float d1 = Cross(b - a, c - a), d2 = Cross(b - a, d - a), d3 = Cross(d - c, a - c), d4 = Cross(d - c, b - c);
            const float e = 1e-7f;
            if (((d1 > e && d2 < -e) || (d1 < -e && d2 > e)) && ((d3 > e && d4 < -e) || (d3 < -e && d4 > e))) return true;
            return (Math.Abs(d1) <= e && OnSegment(a, b, c)) || (Math.Abs(d2) <= e && OnSegment(a, b, d)) ||
                   (Math.Abs(d3) <= e && OnSegment(c, d, a)) || (Math.Abs(d4) <= e && OnSegment(c, d, b));
        }

        static bool OnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            return p.x >= Math.Min(a.x, b.x) - 1e-6f && p.x <= Math.Max(a.x, b.x) + 1e-6f &&
                   p.y >= Math.Min(a.y, b.y) - 1e-6f && p.y <= Math.Max(a.y, b.y) + 1e-6f;
        }

        public static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float len = Dot(ab, ab);
            float t = len <= 0f ? 0f : Math.Max(0f, Math.Min(1f, Dot(p - a, ab) / len));
            return (a + ab * t - p).magnitude;
        }

        public static bool RaySegment(Vector2 o, Vector2 dir, Vector2 a, Vector2 b, out float t)
        {
            t = 0f;
            Vector2 e = b - a;
            float den = Cross(dir, e);
            if (Math.Abs(den) < 1e-9f) return false;
            float tr = Cross(a - o, e) / den, ts = Cross(a - o, dir) / den;
            if (tr < 0f || ts < -1e-6f || ts > 1f + 1e-6f) return false;
            t = tr;
            return true;
        }
    }
}
