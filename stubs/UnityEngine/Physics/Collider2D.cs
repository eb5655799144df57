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
    /// A world-space outline: convex polygons (closed), loops (closed, inside by the even-odd rule) and
    /// chains (open, no inside), with their bounding box. Segments are kept in runs with their bounds,
    /// so far runs are skipped quickly.
    /// </summary>
    internal sealed class Shape2D
    {
        const int Run = 16;
        public readonly List<Vector2[]> convex = new List<Vector2[]>(), loops = new List<Vector2[]>();
        public float minX = float.PositiveInfinity, minY = float.PositiveInfinity, maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;
        readonly List<Vector2[]> parts = new List<Vector2[]>();
        readonly List<int> kinds = new List<int>();        // 0 convex, 1 loop, 2 chain
        readonly List<float[]> runs = new List<float[]>(); // minX, maxX, minY, maxY of each run of segments
        float[] m_Turns;

        public void AddConvex(Vector2[] p) { convex.Add(p); Add(p, 0); }
        public void AddLoop(Vector2[] p) { loops.Add(p); Add(p, 1); }
        public void AddChain(Vector2[] p) { Add(p, 2); }

        void Add(Vector2[] pts, int kind)
        {
            parts.Add(pts);
            kinds.Add(kind);
            int n = Segments(parts.Count - 1);
            var b = new float[(n + Run - 1) / Run * 4];
            for (int i = 0; i < b.Length; i += 4)
            {
                b[i] = b[i + 2] = float.PositiveInfinity;
                b[i + 1] = b[i + 3] = float.NegativeInfinity;
            }
            for (int i = 0; i < pts.Length; i++)
            {
                Vector2 v = pts[i];
                minX = Math.Min(minX, v.x); maxX = Math.Max(maxX, v.x); minY = Math.Min(minY, v.y); maxY = Math.Max(maxY, v.y);
                // Vertex i ends segment i-1 and starts segment i.
                foreach (int seg in new[] { (i + pts.Length - 1) % pts.Length, i })
                {
                    if (seg >= n) continue;
                    int r = seg / Run * 4;
                    b[r] = Math.Min(b[r], v.x); b[r + 1] = Math.Max(b[r + 1], v.x); b[r + 2] = Math.Min(b[r + 2], v.y); b[r + 3] = Math.Max(b[r + 3], v.y);
                }
            }
            runs.Add(b);
        }

        int Segments(int part)
        {
            int n = parts[part].Length;
            return n < 2 ? 0 : kinds[part] != 2 ? n : n - 1;
        }

        public bool isEmpty { get { return parts.Count == 0; } }

        public static Shape2D Box(Vector2 center, Vector2 size, float angle)
        {
            Vector2 hx = PhysicsMath.Rotate(new Vector2(size.x * 0.5f, 0f), angle), hy = PhysicsMath.Rotate(new Vector2(0f, size.y * 0.5f), angle);
            var s = new Shape2D();
            s.AddConvex(new[] { center - hx - hy, center + hx - hy, center + hx + hy, center - hx + hy });
            return s;
        }

        public bool BoundsOverlap(Shape2D b, float margin)
        {
            return minX <= b.maxX + margin && b.minX <= maxX + margin && minY <= b.maxY + margin && b.minY <= maxY + margin;
        }

        /// <summary>
        /// Calls visit(part, a, b) for the segments a→b that come into the box (only those of loops and
        /// chains when linesOnly), until visit returns true.
        /// </summary>
        public bool AnySegment(float x0, float x1, float y0, float y1, bool linesOnly, Func<int, Vector2, Vector2, bool> visit)
        {
            for (int p = 0; p < parts.Count; p++)
            {
                if (linesOnly && kinds[p] == 0) continue;
                Vector2[] pts = parts[p];
                float[] b = runs[p];
                for (int s = 0, n = Segments(p); s < n; s++)
                {
                    int r = s / Run * 4;
                    if (s % Run == 0 && (b[r + 1] < x0 || b[r] > x1 || b[r + 3] < y0 || b[r + 2] > y1))
                    {
                        s += Run - 1;
                        continue;
                    }
                    Vector2 a = pts[s], e = pts[(s + 1) % pts.Length];
                    if (Math.Max(a.x, e.x) < x0 || Math.Min(a.x, e.x) > x1 || Math.Max(a.y, e.y) < y0 || Math.Min(a.y, e.y) > y1) continue;
                    if (visit(p, a, e)) return true;
                }
            }
            return false;
        }

        /// <summary>The unit normal of a loop's edge a→b that points out of the inside (zero for other outlines).</summary>
        public Vector2 Outward(int part, Vector2 a, Vector2 b)
        {
            if (m_Turns == null)
            {
                // Counter-clockwise loops have the inside on the left, unless they are holes in other loops.
                m_Turns = new float[parts.Count];
                for (int p = 0; p < parts.Count; p++)
                {
                    if (kinds[p] != 1) continue;
                    Vector2[] loop = parts[p];
                    double area = 0;
                    for (int i = 0, j = loop.Length - 1; i < loop.Length; j = i++) area += (double)loop[j].x * loop[i].y - (double)loop[i].x * loop[j].y;
                    bool hole = false;
                    foreach (Vector2[] other in loops) if (other != loop) hole ^= InLoop(other, loop[0]);
                    m_Turns[p] = (area >= 0 ? 1f : -1f) * (hole ? -1f : 1f);
                }
            }
            Vector2 e = b - a;
            float len = e.magnitude;
            return len < 1e-7f ? Vector2.zero : new Vector2(e.y, -e.x) * (m_Turns[part] / len);
        }

        static bool InLoop(Vector2[] loop, Vector2 p)
        {
            bool odd = false;
            for (int i = 0, j = loop.Length - 1; i < loop.Length; j = i++)
                if ((loop[i].y > p.y) != (loop[j].y > p.y) && p.x < (loop[j].x - loop[i].x) * (p.y - loop[i].y) / (loop[j].y - loop[i].y) + loop[i].x)
                    odd = !odd;
            return odd;
        }

        /// <summary>Inside a convex polygon (edge included) or inside the loops.</summary>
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
                    inside = s == 0 || sign == 0 || s == sign;
                    if (s != 0) sign = s;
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
            if (AnySegment(b.minX, b.maxX, b.minY, b.maxY, false, (p, a0, a1) =>
                b.AnySegment(Math.Min(a0.x, a1.x), Math.Max(a0.x, a1.x), Math.Min(a0.y, a1.y), Math.Max(a0.y, a1.y), false,
                    (q, b0, b1) => PhysicsMath.SegmentsTouch(a0, a1, b0, b1)))) return true;
            foreach (Vector2[] p in parts) if (p.Length > 0 && b.Contains(p[0])) return true;
            foreach (Vector2[] p in b.parts) if (p.Length > 0 && Contains(p[0])) return true;
            return false;
        }

        public bool OverlapsCircle(Vector2 c, float r)
        {
            return Contains(c) || AnySegment(c.x - r, c.x + r, c.y - r, c.y + r, false, (p, a, b) => PhysicsMath.SegmentDistance(c, a, b) <= r);
        }

        /// <summary>Distance along the unit direction to the first outline crossed; 0 when the origin is inside.</summary>
        public bool Raycast(Vector2 origin, Vector2 dir, float maxDistance, out float distance)
        {
            distance = 0f;
            if (Contains(origin)) return true;
            float reach = Math.Min(maxDistance, Math.Abs(origin.x - minX) + Math.Abs(origin.y - minY) + (maxX - minX) + (maxY - minY));
            Vector2 end = origin + dir * reach;
            float best = float.PositiveInfinity;
            AnySegment(Math.Min(origin.x, end.x), Math.Max(origin.x, end.x), Math.Min(origin.y, end.y), Math.Max(origin.y, end.y), false, (p, a, b) =>
            {
                float t;
                if (PhysicsMath.RaySegment(origin, dir, a, b, out t) && t < best) best = t;
                return false;
            });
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
