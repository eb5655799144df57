// Stand-in for the Unity engine: the 2D physics step run once per fixed step (plain working model).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Host
    {
        static partial void StepPhysics2D(float dt)
        {
            PhysicsStep2D.Step(dt);
        }
    }

    /// <summary>
    /// One step: bodies integrate (gravity, forces, drag, velocity), joints pull their bodies
    /// together, dynamic bodies are pushed out of solid colliders (and lose the velocity into the
    /// surface, with friction along it), then OnTriggerStay2D goes to every overlapping pair where
    /// one side is a trigger, and OnCollisionEnter2D to solid pairs that were not touching in the
    /// step before. Every layer collides with every layer. Contacts push, they do not turn bodies.
    /// </summary>
    internal static class PhysicsStep2D
    {
        const float Slop = 0.001f;          // overlaps up to this are touching, not penetrating
        const float SeparatedSlop = 0.01f;  // overlap along an axis that still counts as "was apart" before the step
        const float Friction = 0.4f;
        const int JointIterations = 4;

        sealed class Entry
        {
            public Collider2D collider;
            public Rigidbody2D body;
            public Shape2D shape;
        }

        struct Push
        {
            public bool found;
            public float time, depth;
            public Vector2 normal, point, edge0, edge1;  // point: where to push; edge0..edge1: the touching stretch
        }

        public static void Step(float dt)
        {
            if (dt <= 0f) return;
            var bodies = new List<Rigidbody2D>();
            foreach (Rigidbody2D b in Object.FindObjectsOfType<Rigidbody2D>())
                if (b != null && b.gameObject.activeInHierarchy) bodies.Add(b);
            var start = new Dictionary<Rigidbody2D, Vector2>();
            foreach (Rigidbody2D b in bodies)
            {
                start[b] = b.position;
                b.Integrate(dt, Physics2D.gravityValue);
            }

            var joints = new List<Joint2D>();
            var jointPairs = new HashSet<long>();
            foreach (Joint2D j in Object.FindObjectsOfType<Joint2D>())
            {
                if (!j.isLive) continue;
                joints.Add(j);
                if (j.connectedBody != null) jointPairs.Add(PairKey(j.body, j.connectedBody));
            }

            var entries = new List<Entry>();
            var byBody = new Dictionary<Rigidbody2D, List<Entry>>();
            foreach (Collider2D c in Physics2D.LiveColliders())
            {
                var e = new Entry { collider = c, body = c.attachedRigidbody, shape = c.WorldShape() };
                if (e.body != null && !start.ContainsKey(e.body)) e.body = null;
                if (e.body != null)
                {
                    List<Entry> list;
                    if (!byBody.TryGetValue(e.body, out list)) byBody[e.body] = list = new List<Entry>();
                    list.Add(e);
                }
                entries.Add(e);
            }

            var contacts = new List<KeyValuePair<Entry, Entry>>();
            for (int pass = 0; pass < 2; pass++)
            {
                if (joints.Count > 0)
                {
                    for (int i = 0; i < JointIterations; i++)
                        foreach (Joint2D j in joints) j.Solve(dt);
                    foreach (Entry e in entries) if (e.body != null) e.shape = e.collider.WorldShape();
                }
                foreach (Rigidbody2D b in bodies)
                    if (b.isDynamic && byBody.ContainsKey(b)) Resolve(b, byBody, entries, start, jointPairs, contacts, dt);
            }

            var triggers = new List<KeyValuePair<Entry, Entry>>();
            for (int i = 0; i < entries.Count; i++)
                for (int k = i + 1; k < entries.Count; k++)
                {
                    Entry a = entries[i], b = entries[k];
                    if (!a.collider.isTrigger && !b.collider.isTrigger) continue;
                    if ((a.body == null && b.body == null) || a.body == b.body) continue;
                    if (a.shape.Overlaps(b.shape)) triggers.Add(new KeyValuePair<Entry, Entry>(a, b));
                }

            // A solid pair is new when neither body touched it in the step before.
            var now = new Dictionary<Rigidbody2D, List<Collider2D>>();
            var entered = new List<KeyValuePair<Entry, Entry>>();
            foreach (var pair in contacts)
            {
                Entry a = pair.Key, b = pair.Value;
                if (!Record(now, a.body, a.collider, b.collider)) continue;
                Record(now, b.body, b.collider, a.collider);
                if (!HasPair(a.body.lastContacts, a.collider, b.collider) && (b.body == null || !HasPair(b.body.lastContacts, b.collider, a.collider)))
                    entered.Add(pair);
            }
            foreach (Rigidbody2D b in bodies)
            {
                List<Collider2D> list;
                b.lastContacts = now.TryGetValue(b, out list) ? list.ToArray() : new Collider2D[0];
            }

            foreach (var pair in triggers)
            {
                Deliver(pair.Key, "OnTriggerStay2D", pair.Value.collider);
                Deliver(pair.Value, "OnTriggerStay2D", pair.Key.collider);
            }
            foreach (var pair in entered)
            {
                Deliver(pair.Key, "OnCollisionEnter2D", null);
                Deliver(pair.Value, "OnCollisionEnter2D", null);
            }
        }

        static long PairKey(Rigidbody2D a, Rigidbody2D b)
        {
            long x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x << 32) ^ (uint)y : (y << 32) ^ (uint)x;
        }

        static bool Record(Dictionary<Rigidbody2D, List<Collider2D>> now, Rigidbody2D body, Collider2D own, Collider2D other)
        {
            if (body == null) return false;
            List<Collider2D> list;
            if (!now.TryGetValue(body, out list)) now[body] = list = new List<Collider2D>();
            for (int i = 0; i + 1 < list.Count; i += 2)
                if ((object)list[i] == own && (object)list[i + 1] == other) return false;
            list.Add(own);
            list.Add(other);
            return true;
        }

        static bool HasPair(Collider2D[] list, Collider2D own, Collider2D other)
        {
            for (int i = 0; i + 1 < list.Length; i += 2)
                if ((object)list[i] == own && (object)list[i + 1] == other) return true;
            return false;
        }

        /// <summary>Pushes one dynamic body out of the solid colliders it overlaps, first contact first.</summary>
        static void Resolve(Rigidbody2D body, Dictionary<Rigidbody2D, List<Entry>> byBody, List<Entry> entries,
            Dictionary<Rigidbody2D, Vector2> start, HashSet<long> jointPairs, List<KeyValuePair<Entry, Entry>> contacts, float dt)
        {
            List<Entry> own = byBody[body];
            for (int iteration = 0; iteration < 8; iteration++)
            {
                Push best = new Push();
                Entry bestOwn = null, bestOther = null;
                foreach (Entry a in own)
                {
                    if (a.collider.isTrigger) continue;
                    foreach (Entry o in entries)
                    {
                        if (o.collider.isTrigger || o.body == body || !a.shape.BoundsOverlap(o.shape, 0f)) continue;
                        if (o.body != null && jointPairs.Contains(PairKey(body, o.body))) continue;
                        Vector2 dp = (body.position - start[body]) - (o.body == null ? Vector2.zero : o.body.position - start[o.body]);
                        Push p = Penetration(a.shape, o.shape, dp);
                        if (p.found && (!best.found || p.time < best.time - 1e-6f || (p.time <= best.time + 1e-6f && p.depth < best.depth)))
                        {
                            best = p;
                            bestOwn = a;
                            bestOther = o;
                        }
                    }
                }
                if (!best.found) return;
                Apply(body, bestOther.body, best, byBody);
                contacts.Add(new KeyValuePair<Entry, Entry>(bestOwn, bestOther));
            }
        }

        /// <summary>
        /// Pushes the body (and a dynamic other, by inverse mass and inertia at the contact point) apart,
        /// then removes the approaching velocity at both ends of the touching stretch (a few rounds, so
        /// resting bodies settle), with friction along floors.
        /// </summary>
        static void Apply(Rigidbody2D body, Rigidbody2D other, Push push, Dictionary<Rigidbody2D, List<Entry>> byBody)
        {
            Vector2 n = push.normal;
            float ma = body.inverseMass, ia = body.inverseInertia;
            float mb = other == null ? 0f : other.inverseMass, ib = other == null ? 0f : other.inverseInertia;
            Vector2 ra = push.point - body.position, rb = other == null ? Vector2.zero : push.point - other.position;
            float ca = PhysicsMath.Cross(ra, n), cb = PhysicsMath.Cross(rb, n);
            float lambda = push.depth / (ma + ca * ca * ia + mb + cb * cb * ib);
            Move(body, n * (lambda * ma), ca * lambda * ia, byBody);
            if (mb > 0f) Move(other, n * (-lambda * mb), -cb * lambda * ib, byBody);

            // Friction acts on floors only (the surface under a body), so bodies pushed into walls slide down them.
            bool floor = n.y > 0.5f || (mb > 0f && n.y < -0.5f);
            Vector2 t = new Vector2(-n.y, n.x);
            Vector2[] points = { push.edge0, push.edge1 };
            float[] normalSum = new float[2], frictionSum = new float[2];
            for (int round = 0; round < 4; round++)
                for (int k = 0; k < 2; k++)
                {
                    ra = points[k] - body.position;
                    rb = other == null ? Vector2.zero : points[k] - other.position;
                    Vector2 rel = body.GetPointVelocity(points[k]) - (other == null ? Vector2.zero : other.GetPointVelocity(points[k]));
                    ca = PhysicsMath.Cross(ra, n);
                    cb = PhysicsMath.Cross(rb, n);
                    float j = -PhysicsMath.Dot(rel, n) / (ma + ca * ca * ia + mb + cb * cb * ib);
                    j = Math.Max(normalSum[k] + j, 0f) - normalSum[k];
                    normalSum[k] += j;
                    Impulse(body, other, ra, rb, n * j);
                    if (!floor) continue;
                    rel = body.GetPointVelocity(points[k]) - (other == null ? Vector2.zero : other.GetPointVelocity(points[k]));
                    float ta = PhysicsMath.Cross(ra, t), tb = PhysicsMath.Cross(rb, t);
                    float jt = -PhysicsMath.Dot(rel, t) / (ma + ta * ta * ia + mb + tb * tb * ib);
                    float limit = Friction * normalSum[k];
                    jt = Math.Max(-limit, Math.Min(limit, frictionSum[k] + jt)) - frictionSum[k];
                    frictionSum[k] += jt;
                    Impulse(body, other, ra, rb, t * jt);
                }
        }

        static void Impulse(Rigidbody2D body, Rigidbody2D other, Vector2 ra, Vector2 rb, Vector2 impulse)
        {
            body.velocity += impulse * body.inverseMass;
            body.angularVelocity += PhysicsMath.Cross(ra, impulse) * body.inverseInertia * PhysicsMath.Rad2Deg;
            if (other == null || other.inverseMass <= 0f) return;
            other.velocity -= impulse * other.inverseMass;
            other.angularVelocity -= PhysicsMath.Cross(rb, impulse) * other.inverseInertia * PhysicsMath.Rad2Deg;
        }

        static void Move(Rigidbody2D body, Vector2 delta, float radians, Dictionary<Rigidbody2D, List<Entry>> byBody)
        {
            body.position = body.position + delta;
            if (radians != 0f) body.rotation = body.rotation + radians * PhysicsMath.Rad2Deg;
            List<Entry> list;
            if (byBody.TryGetValue(body, out list))
                foreach (Entry e in list) e.shape = e.collider.WorldShape();
        }

        /// <summary>
        /// How to push the body's shape out of another collider's shape. The push chosen is the one
        /// across the surface the body came through this step (latest entry over the step); when the
        /// body was already inside, the shallowest way out. Loops (polygon colliders) push outward only.
        /// </summary>
        static Push Penetration(Shape2D body, Shape2D other, Vector2 dp)
        {
            Push best = new Push();
            var parts = new List<Vector2[]>(body.convex);
            parts.AddRange(body.loops);
            foreach (Vector2[] p in parts)
            {
                if (p.Length < 3) continue;
                foreach (Vector2[] c in other.convex) Better(ref best, Sat(p, c, true, dp, Vector2.zero));
                foreach (Vector2[] loop in other.loops)
                    for (int i = 0; i < loop.Length; i++)
                    {
                        Vector2[] seg = { loop[i], loop[(i + 1) % loop.Length] };
                        if (!SegmentNear(seg, p)) continue;
                        Better(ref best, Sat(p, seg, false, dp, Outward(other, seg[0], seg[1])));
                    }
                foreach (Vector2[] chain in other.chains)
                    for (int i = 0; i + 1 < chain.Length; i++)
                    {
                        Vector2[] seg = { chain[i], chain[i + 1] };
                        if (SegmentNear(seg, p)) Better(ref best, Sat(p, seg, false, dp, Vector2.zero));
                    }
            }
            return best;
        }

        static void Better(ref Push best, Push p)
        {
            if (p.found && (!best.found || p.time < best.time - 1e-6f || (p.time <= best.time + 1e-6f && p.depth < best.depth))) best = p;
        }

        static bool SegmentNear(Vector2[] seg, Vector2[] poly)
        {
            float minX = float.PositiveInfinity, maxX = float.NegativeInfinity, minY = float.PositiveInfinity, maxY = float.NegativeInfinity;
            foreach (Vector2 v in poly)
            {
                minX = Math.Min(minX, v.x); maxX = Math.Max(maxX, v.x); minY = Math.Min(minY, v.y); maxY = Math.Max(maxY, v.y);
            }
            return Math.Max(seg[0].x, seg[1].x) >= minX && Math.Min(seg[0].x, seg[1].x) <= maxX &&
                   Math.Max(seg[0].y, seg[1].y) >= minY && Math.Min(seg[0].y, seg[1].y) <= maxY;
        }

        /// <summary>The unit normal of a loop edge that points out of the loops' inside.</summary>
        static Vector2 Outward(Shape2D shape, Vector2 a, Vector2 b)
        {
            Vector2 e = b - a;
            float len = e.magnitude;
            if (len < 1e-7f) return Vector2.zero;
            Vector2 n = new Vector2(e.y / len, -e.x / len);
            Vector2 probe = (a + b) * 0.5f + n * Math.Max(0.001f, len * 0.001f);
            return shape.Contains(probe) ? -n : n;
        }

        /// <summary>Separating-axis test of a convex polygon against a convex polygon or a segment.</summary>
        static Push Sat(Vector2[] p, Vector2[] c, bool closed, Vector2 dp, Vector2 outward)
        {
            Push entry = new Push(), fallback = new Push();
            int pn = p.Length, cn = closed ? c.Length : 1;
            for (int i = 0; i < pn + cn; i++)
            {
                Vector2 a0 = i < pn ? p[i] : c[i - pn], a1 = i < pn ? p[(i + 1) % pn] : c[(i - pn + 1) % c.Length];
                Vector2 edge = a1 - a0;
                float len = edge.magnitude;
                if (len < 1e-7f) continue;
                Vector2 axis = new Vector2(-edge.y / len, edge.x / len);
                float pmin, pmax, cmin, cmax;
                Project(p, axis, out pmin, out pmax);
                Project(c, axis, out cmin, out cmax);
                float plus = cmax - pmin, minus = pmax - cmin;
                if (plus <= Slop || minus <= Slop) return new Push();
                float s = PhysicsMath.Dot(dp, axis);
                float along = PhysicsMath.Dot(axis, outward);
                bool plusOk = outward == Vector2.zero || along > -1e-4f, minusOk = outward == Vector2.zero || along < 1e-4f;
                if (plusOk && plus + s <= SeparatedSlop)
                    Consider(ref entry, axis, plus, Math.Max(0f, -(plus + s)));
                else if (minusOk && minus - s <= SeparatedSlop)
                    Consider(ref entry, -axis, minus, Math.Max(0f, -(minus - s)));
                if (plusOk && (!fallback.found || plus < fallback.depth)) fallback = new Push { found = true, normal = axis, depth = plus };
                if (minusOk && (!fallback.found || minus < fallback.depth)) fallback = new Push { found = true, normal = -axis, depth = minus };
            }
            Push chosen = entry.found ? entry : fallback;
            if (chosen.found) ContactPoint(p, c, ref chosen);
            return chosen;
        }

        /// <summary>Where the body's face toward the surface and the surface's face overlap: its ends and its middle.</summary>
        static void ContactPoint(Vector2[] p, Vector2[] c, ref Push push)
        {
            Vector2 n = push.normal, t = new Vector2(-n.y, n.x);
            float pn = float.PositiveInfinity, cn = float.NegativeInfinity;
            foreach (Vector2 v in p) pn = Math.Min(pn, PhysicsMath.Dot(v, n));
            foreach (Vector2 v in c) cn = Math.Max(cn, PhysicsMath.Dot(v, n));
            float plo = float.PositiveInfinity, phi = float.NegativeInfinity, clo = float.PositiveInfinity, chi = float.NegativeInfinity;
            foreach (Vector2 v in p)
                if (PhysicsMath.Dot(v, n) <= pn + 0.005f) { float d = PhysicsMath.Dot(v, t); plo = Math.Min(plo, d); phi = Math.Max(phi, d); }
            foreach (Vector2 v in c)
                if (PhysicsMath.Dot(v, n) >= cn - 0.005f) { float d = PhysicsMath.Dot(v, t); clo = Math.Min(clo, d); chi = Math.Max(chi, d); }
            float lo = Math.Max(plo, clo), hi = Math.Min(phi, chi), depth = (pn + cn) * 0.5f;
            if (lo > hi) lo = hi = (lo + hi) * 0.5f;
            push.edge0 = n * depth + t * lo;
            push.edge1 = n * depth + t * hi;
            push.point = n * depth + t * ((lo + hi) * 0.5f);
        }

        static void Consider(ref Push entry, Vector2 normal, float depth, float gap)
        {
            float t = gap / (gap + depth);
            if (!entry.found || t > entry.time + 1e-6f || (t >= entry.time - 1e-6f && depth < entry.depth))
                entry = new Push { found = true, normal = normal, depth = depth, time = t };
        }

        static void Project(Vector2[] pts, Vector2 axis, out float min, out float max)
        {
            min = float.PositiveInfinity;
            max = float.NegativeInfinity;
            foreach (Vector2 v in pts)
            {
                float d = PhysicsMath.Dot(v, axis);
                min = Math.Min(min, d);
                max = Math.Max(max, d);
            }
        }

        /// <summary>Sends a physics message to the scripts on the collider's object, and on its body's object when that differs.</summary>
        static void Deliver(Entry e, string message, Collider2D other)
        {
            if (e.collider == null) return;
            GameObject go = e.collider.gameObject;
            Send(go, message, other);
            if (e.body != null && e.body.gameObject != go) Send(e.body.gameObject, message, other);
        }

        static void Send(GameObject go, string message, Collider2D other)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) Host.SendMessageTo(mb, message, other);
        }
    }
}
