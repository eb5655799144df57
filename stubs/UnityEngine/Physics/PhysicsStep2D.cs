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

        static partial void OnReset()
        {
            Array.Clear(Physics2D.s_IgnoredLayers, 0, Physics2D.s_IgnoredLayers.Length);
        }
    }

    /// <summary>What a body keeps of one touching contact for the next step: who touched, and the impulses used.</summary>
    internal struct Touch2D
    {
        public Collider2D own, other;
        public Vector2 normal;
        public float n0, n1, friction;
    }

    /// <summary>
    /// One step: bodies integrate (gravity, forces, drag, velocity); joints pull their bodies together;
    /// dynamic bodies are pushed out of solid colliders (turning as an off-centre push turns them);
    /// touching pairs lose their approaching velocity, with friction along floors; then OnTriggerStay2D
    /// goes to both sides of every overlapping pair where one is a trigger (and one has a body), and
    /// OnCollisionEnter2D to both sides of solid pairs that did not touch in the step before.
    /// Pairs on layers that the layer collision matrix keeps apart neither touch nor trigger.
    /// </summary>
    internal static class PhysicsStep2D
    {
        const float Slop = 0.001f;          // overlaps up to this are touching, not penetrating
        const float SeparatedSlop = 0.01f;  // overlap along an axis that still counts as "was apart" before the step
        const float Friction = 0.4f;

        sealed class Entry
        {
            public Collider2D collider;
            public bool isTrigger;
            public Rigidbody2D body;
            public Shape2D shape;
        }

        struct Push
        {
            public bool found;
            public float time, depth;             // time: when over the step the contact began (0..1)
            public Vector2 normal, edge0, edge1;  // normal: out of the other collider; edges: the ends of the touching stretch
            public float depth0, depth1;          // how deep each end is
        }

        sealed class Contact
        {
            public Entry own, other;
            public Push push;
            public float n0, n1, friction;
        }

        public static void Step(float dt)
        {
            if (dt <= 0f) return;
            var bodies = new List<Rigidbody2D>();
            var start = new Dictionary<Rigidbody2D, Vector2>();
            foreach (Rigidbody2D b in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (b == null || !b.gameObject.activeInHierarchy) continue;
                bodies.Add(b);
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
                var e = new Entry { collider = c, isTrigger = c.isTrigger, body = c.attachedRigidbody, shape = c.WorldShape() };
                if (e.body != null && !start.ContainsKey(e.body)) e.body = null;
                if (e.body != null)
                {
                    List<Entry> list;
                    if (!byBody.TryGetValue(e.body, out list)) byBody[e.body] = list = new List<Entry>();
                    list.Add(e);
                }
                entries.Add(e);
            }

            // For each dynamic body, the pairs of its collider and a solid collider it may touch during this step.
            var near = new Dictionary<Rigidbody2D, List<KeyValuePair<Entry, Entry>>>();
            foreach (var pair in byBody)
            {
                var list = near[pair.Key] = new List<KeyValuePair<Entry, Entry>>();
                if (!pair.Key.isDynamic) continue;
                foreach (Entry a in pair.Value)
                {
                    if (a.isTrigger) continue;
                    foreach (Entry o in entries)
                    {
                        if (o.isTrigger || (object)o.body == pair.Key || Ignored(a, o) || !a.shape.BoundsOverlap(o.shape, 1f)) continue;
                        if (o.body == null || !jointPairs.Contains(PairKey(pair.Key, o.body))) list.Add(new KeyValuePair<Entry, Entry>(a, o));
                    }
                }
            }

            for (int pass = 0; pass < 4; pass++)
            {
                if (joints.Count > 0)
                {
                    for (int i = 0; i < 4; i++)
                        foreach (Joint2D j in joints) j.Solve(dt);
                    foreach (Entry e in entries) if (e.body != null) e.shape = e.collider.WorldShape();
                }
                foreach (Rigidbody2D b in bodies)
                    if (b.isDynamic && byBody.ContainsKey(b)) Resolve(b, near[b], byBody, start);
            }

            // Velocities: every touching pair, each dynamic pair once, solved together in rounds
            // starting from the impulses of the step before.
            var touching = new List<Contact>();
            var order = new Dictionary<Rigidbody2D, int>();
            foreach (Rigidbody2D b in bodies) order[b] = order.Count;
            foreach (Rigidbody2D b in bodies)
            {
                if (!b.isDynamic || !near.ContainsKey(b)) continue;
                foreach (var pair in near[b])
                {
                    Entry a = pair.Key, o = pair.Value;
                    if (!a.shape.BoundsOverlap(o.shape, Slop) || (o.body != null && o.body.isDynamic && order[o.body] < order[b])) continue;
                    var found = new List<Push>();
                    Penetration(a.shape, o.shape, Vector2.zero, -Slop, found);
                    foreach (Push p in found) touching.Add(WarmStart(new Contact { own = a, other = o, push = p }));
                }
            }
            for (int round = 0; round < 12; round++)
                foreach (Contact c in touching) SolveVelocity(c);

            var entered = new List<Contact>();
            var seen = new HashSet<long>();
            foreach (Contact c in touching)
                if (seen.Add(((long)c.own.collider.GetInstanceID() << 32) ^ (uint)c.other.collider.GetInstanceID()) &&
                    !Touched(c.own.body, c.own.collider, c.other.collider) && !Touched(c.other.body, c.own.collider, c.other.collider))
                    entered.Add(c);
            var memory = new Dictionary<Rigidbody2D, List<Touch2D>>();
            foreach (Contact c in touching)
            {
                List<Touch2D> list;
                if (!memory.TryGetValue(c.own.body, out list)) memory[c.own.body] = list = new List<Touch2D>();
                list.Add(new Touch2D { own = c.own.collider, other = c.other.collider, normal = c.push.normal, n0 = c.n0, n1 = c.n1, friction = c.friction });
            }
            foreach (Rigidbody2D b in bodies)
            {
                List<Touch2D> list;
                b.touches = memory.TryGetValue(b, out list) ? list.ToArray() : new Touch2D[0];
            }

            // Trigger pairs, found by sweeping the colliders sorted by their left edges.
            var triggers = new List<KeyValuePair<Entry, Entry>>();
            var sorted = new List<Entry>(entries);
            sorted.Sort((x, y) => x.shape.minX.CompareTo(y.shape.minX));
            for (int i = 0; i < sorted.Count; i++)
                for (int k = i + 1; k < sorted.Count && sorted[k].shape.minX <= sorted[i].shape.maxX; k++)
                {
                    Entry a = sorted[i], b = sorted[k];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if ((a.body == null && b.body == null) || (object)a.body == b.body || Ignored(a, b)) continue;
                    if (a.shape.Overlaps(b.shape)) triggers.Add(entries.IndexOf(a) < entries.IndexOf(b) ? new KeyValuePair<Entry, Entry>(a, b) : new KeyValuePair<Entry, Entry>(b, a));
                }

            foreach (var pair in triggers)
            {
                Deliver(pair.Key, "OnTriggerStay2D", pair.Value.collider);
                Deliver(pair.Value, "OnTriggerStay2D", pair.Key.collider);
            }
            foreach (Contact c in entered)
            {
                Deliver(c.own, "OnCollisionEnter2D", null);
                Deliver(c.other, "OnCollisionEnter2D", null);
            }
        }

        static bool Ignored(Entry a, Entry b)
        {
            return (Physics2D.s_IgnoredLayers[a.collider.gameObject.layer] & (1 << b.collider.gameObject.layer)) != 0;
        }

        static long PairKey(Rigidbody2D a, Rigidbody2D b)
        {
            long x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x << 32) ^ (uint)y : (y << 32) ^ (uint)x;
        }

        static bool Touched(Rigidbody2D body, Collider2D x, Collider2D y)
        {
            if (body == null) return false;
            foreach (Touch2D t in body.touches)
                if (((object)t.own == x && (object)t.other == y) || ((object)t.own == y && (object)t.other == x)) return true;
            return false;
        }

        /// <summary>Pushes one dynamic body out of the solid colliders it overlaps, first contact first.</summary>
        static void Resolve(Rigidbody2D body, List<KeyValuePair<Entry, Entry>> near, Dictionary<Rigidbody2D, List<Entry>> byBody,
            Dictionary<Rigidbody2D, Vector2> start)
        {
            var found = new List<Push>();
            for (int iteration = 0; iteration < 8 && near.Count > 0; iteration++)
            {
                Push best = new Push();
                Rigidbody2D bestOther = null;
                foreach (var pair in near)
                {
                    Entry o = pair.Value;
                    if (!pair.Key.shape.BoundsOverlap(o.shape, Slop)) continue;
                    Vector2 dp = (body.position - start[body]) - (o.body == null ? Vector2.zero : o.body.position - start[o.body]);
                    found.Clear();
                    Penetration(pair.Key.shape, o.shape, dp, Slop, found);
                    foreach (Push p in found) if (Better(ref best, p)) bestOther = o.body;
                }
                if (!best.found) return;
                PushApart(body, bestOther, best, byBody);
            }
        }

        /// <summary>The earliest contact over the step wins; between equals, the shallowest.</summary>
        static bool Better(ref Push best, Push p)
        {
            if (!p.found || (best.found && !(p.time < best.time - 1e-6f || (p.time <= best.time + 1e-6f && p.depth < best.depth)))) return false;
            best = p;
            return true;
        }

        /// <summary>Pushes the body (and a dynamic other) apart at both ends of the touching stretch at once, by inverse mass and inertia.</summary>
        static void PushApart(Rigidbody2D body, Rigidbody2D other, Push push, Dictionary<Rigidbody2D, List<Entry>> byBody)
        {
            Vector2 n = push.normal;
            float ma = body.inverseMass, ia = body.inverseInertia;
            float mb = other == null ? 0f : other.inverseMass, ib = other == null ? 0f : other.inverseInertia;
            Vector2 e0 = push.edge0, e1 = push.edge1;
            float ca0 = PhysicsMath.Cross(e0 - body.position, n), ca1 = PhysicsMath.Cross(e1 - body.position, n);
            float cb0 = other == null ? 0f : PhysicsMath.Cross(e0 - other.position, n), cb1 = other == null ? 0f : PhysicsMath.Cross(e1 - other.position, n);
            float l0, l1;
            Solve2(ma + ca0 * ca0 * ia + mb + cb0 * cb0 * ib, ma + ca0 * ca1 * ia + mb + cb0 * cb1 * ib, ma + ca1 * ca1 * ia + mb + cb1 * cb1 * ib,
                push.depth0, push.depth1, out l0, out l1);
            Move(body, n * ((l0 + l1) * ma), (ca0 * l0 + ca1 * l1) * ia, byBody);
            if (mb > 0f) Move(other, n * (-(l0 + l1) * mb), -(cb0 * l0 + cb1 * l1) * ib, byBody);
        }

        static void Move(Rigidbody2D body, Vector2 delta, float radians, Dictionary<Rigidbody2D, List<Entry>> byBody)
        {
            body.position = body.position + delta;
            if (radians != 0f) body.rotation = body.rotation + radians * PhysicsMath.Rad2Deg;
            foreach (Entry e in byBody[body]) e.shape = e.collider.WorldShape();
        }

        /// <summary>
        /// The amounts x0, x1 &gt;= 0 with A·x &gt;= b, each above 0 only where its row is met exactly
        /// (A symmetric: a00, a01, a11); both 0 when no such pair exists.
        /// </summary>
        static void Solve2(float a00, float a01, float a11, float b0, float b1, out float x0, out float x1)
        {
            float det = a00 * a11 - a01 * a01;
            if (Math.Abs(det) > 1e-9f * Math.Max(1f, a00 * a11))
            {
                x0 = (b0 * a11 - b1 * a01) / det;
                x1 = (b1 * a00 - b0 * a01) / det;
                if (x0 >= 0f && x1 >= 0f) return;
            }
            x1 = 0f;
            x0 = a00 > 0f ? b0 / a00 : 0f;
            if (x0 >= 0f && a01 * x0 >= b1 - 1e-7f) return;
            x0 = 0f;
            x1 = a11 > 0f ? b1 / a11 : 0f;
            if (x1 >= 0f && a01 * x1 >= b0 - 1e-7f) return;
            x1 = 0f;
        }

        /// <summary>Applies the impulses this pair had in the step before, when it touched the same way.</summary>
        static Contact WarmStart(Contact c)
        {
            foreach (Touch2D t in c.own.body.touches)
            {
                if ((object)t.own != c.own.collider || (object)t.other != c.other.collider || PhysicsMath.Dot(t.normal, c.push.normal) < 0.95f) continue;
                c.n0 = c.push.depth0 >= -Slop ? t.n0 : 0f;
                c.n1 = c.push.depth1 >= -Slop ? t.n1 : 0f;
                c.friction = t.friction;
                Vector2 n = c.push.normal;
                Impulse(c, c.push.edge0, n * c.n0);
                Impulse(c, c.push.edge1, n * c.n1);
                if (c.n0 + c.n1 > 0f) Impulse(c, (c.push.edge0 * c.n0 + c.push.edge1 * c.n1) / (c.n0 + c.n1), new Vector2(-n.y, n.x) * c.friction);
                break;
            }
            return c;
        }

        /// <summary>
        /// Removes the approaching velocity at both ends of a touching stretch together (impulses summed
        /// over the rounds, never pulling), then friction at the middle of the pressing ends, on floors
        /// only (the surface under a body), so bodies pushed into walls slide down them.
        /// </summary>
        static void SolveVelocity(Contact c)
        {
            Rigidbody2D body = c.own.body, other = c.other.body;
            Vector2 n = c.push.normal, t = new Vector2(-n.y, n.x), e0 = c.push.edge0, e1 = c.push.edge1;
            float ma = body.inverseMass, ia = body.inverseInertia;
            float mb = other == null ? 0f : other.inverseMass, ib = other == null ? 0f : other.inverseInertia;
            bool live0 = c.push.depth0 >= -Slop, live1 = c.push.depth1 >= -Slop;
            float ca0 = live0 ? PhysicsMath.Cross(e0 - body.position, n) : 0f, ca1 = live1 ? PhysicsMath.Cross(e1 - body.position, n) : 0f;
            float cb0 = live0 && other != null ? PhysicsMath.Cross(e0 - other.position, n) : 0f;
            float cb1 = live1 && other != null ? PhysicsMath.Cross(e1 - other.position, n) : 0f;
            float a00 = live0 ? ma + ca0 * ca0 * ia + mb + cb0 * cb0 * ib : 1f, a11 = live1 ? ma + ca1 * ca1 * ia + mb + cb1 * cb1 * ib : 1f;
            float a01 = live0 && live1 ? ma + ca0 * ca1 * ia + mb + cb0 * cb1 * ib : 0f;
            float s0 = c.n0, s1 = c.n1;
            float b0 = live0 ? a00 * s0 + a01 * s1 - PhysicsMath.Dot(Relative(c, e0), n) : 0f;
            float b1 = live1 ? a01 * s0 + a11 * s1 - PhysicsMath.Dot(Relative(c, e1), n) : 0f;
            Solve2(a00, a01, a11, b0, b1, out c.n0, out c.n1);
            Impulse(c, e0, n * (c.n0 - s0));
            Impulse(c, e1, n * (c.n1 - s1));

            float total = c.n0 + c.n1;
            if (!(n.y > 0.5f || (mb > 0f && n.y < -0.5f)) || total <= 0f) return;
            Vector2 mid = (e0 * c.n0 + e1 * c.n1) / total;
            float ta = PhysicsMath.Cross(mid - body.position, t), tb = other == null ? 0f : PhysicsMath.Cross(mid - other.position, t);
            float jt = -PhysicsMath.Dot(Relative(c, mid), t) / (ma + ta * ta * ia + mb + tb * tb * ib);
            float limit = Friction * total;
            jt = Math.Max(-limit, Math.Min(limit, c.friction + jt)) - c.friction;
            c.friction += jt;
            Impulse(c, mid, t * jt);
        }

        static Vector2 Relative(Contact c, Vector2 point)
        {
            return c.own.body.GetPointVelocity(point) - (c.other.body == null ? Vector2.zero : c.other.body.GetPointVelocity(point));
        }

        /// <summary>An impulse at a point: on the contact's body, and the opposite on the other body.</summary>
        static void Impulse(Contact c, Vector2 point, Vector2 impulse)
        {
            if (impulse.x == 0f && impulse.y == 0f) return;
            Rigidbody2D[] pair = { c.own.body, c.other.body };
            for (int i = 0; i < 2; i++)
            {
                Rigidbody2D r = pair[i];
                if (r == null || r.inverseMass <= 0f) continue;
                Vector2 j = i == 0 ? impulse : -impulse;
                r.velocity += j * r.inverseMass;
                r.angularVelocity += PhysicsMath.Cross(point - r.position, j) * r.inverseInertia * PhysicsMath.Rad2Deg;
            }
        }

        /// <summary>
        /// Every way the body's shape touches or overlaps the other shape (by more than minOverlap), one
        /// per convex part or outline segment of the other. A push goes across the surface the body came
        /// through this step (latest entry over the step, <paramref name="dp"/> being the relative move);
        /// when the body was already inside, the shallowest way out. Loops (polygon colliders) push outward only.
        /// </summary>
        static void Penetration(Shape2D body, Shape2D other, Vector2 dp, float minOverlap, List<Push> found)
        {
            var parts = new List<Vector2[]>(body.convex);
            parts.AddRange(body.loops);
            foreach (Vector2[] p in parts)
            {
                if (p.Length < 3) continue;
                float minX, maxX, minY, maxY;
                Project(p, new Vector2(1f, 0f), out minX, out maxX);
                Project(p, new Vector2(0f, 1f), out minY, out maxY);
                foreach (Vector2[] c in other.convex) Keep(found, Sat(p, c, true, dp, Vector2.zero, minOverlap));
                other.AnySegment(minX - Slop, maxX + Slop, minY - Slop, maxY + Slop, true, (part, a, b) =>
                {
                    Keep(found, Sat(p, new[] { a, b }, false, dp, other.Outward(part, a, b), minOverlap));
                    return false;
                });
            }
        }

        static void Keep(List<Push> found, Push p)
        {
            if (p.found) found.Add(p);
        }

        /// <summary>Separating-axis test of a convex polygon against a convex polygon or a segment.</summary>
        static Push Sat(Vector2[] p, Vector2[] c, bool closed, Vector2 dp, Vector2 outward, float minOverlap)
        {
            Push entry = new Push(), fallback = new Push();
            int pn = p.Length, cn = closed ? c.Length : 1;
            bool oneSided = outward.x != 0f || outward.y != 0f;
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
                if (plus <= minOverlap || minus <= minOverlap) return new Push();
                float s = PhysicsMath.Dot(dp, axis), along = PhysicsMath.Dot(axis, outward);
                bool plusOk = !oneSided || along > -1e-4f, minusOk = !oneSided || along < 1e-4f;
                if (plusOk && plus + s <= SeparatedSlop) Consider(ref entry, axis, plus, Math.Max(0f, -(plus + s)));
                else if (minusOk && minus - s <= SeparatedSlop) Consider(ref entry, -axis, minus, Math.Max(0f, -(minus - s)));
                if (plusOk && (!fallback.found || plus < fallback.depth)) fallback = new Push { found = true, normal = axis, depth = plus };
                if (minusOk && (!fallback.found || minus < fallback.depth)) fallback = new Push { found = true, normal = -axis, depth = minus };
            }
            Push chosen = entry.found ? entry : fallback;
            if (chosen.found) Stretch(p, c, ref chosen);
            return chosen;
        }

        static void Consider(ref Push entry, Vector2 normal, float depth, float gap)
        {
            float t = depth <= 0f ? 0f : gap / (gap + depth);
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

        /// <summary>
        /// Where the body's face toward the surface and the surface's face overlap: the two ends of that
        /// stretch and how deep each is (the deeper one as deep as the push).
        /// </summary>
        static void Stretch(Vector2[] p, Vector2[] c, ref Push push)
        {
            Vector2 n = push.normal, t = new Vector2(-n.y, n.x), p0, p1, c0, c1;
            Face(p, n, -1f, out p0, out p1);
            Face(c, n, 1f, out c0, out c1);
            float lo = Math.Max(p0.x, c0.x), hi = Math.Min(p1.x, c1.x);
            if (lo > hi) lo = hi = (lo + hi) * 0.5f;
            float pn0 = Along(p0, p1, lo), cn0 = Along(c0, c1, lo), pn1 = Along(p0, p1, hi), cn1 = Along(c0, c1, hi);
            float shift = push.depth - Math.Max(cn0 - pn0, cn1 - pn1);
            push.edge0 = t * lo + n * ((pn0 + cn0) * 0.5f);
            push.edge1 = t * hi + n * ((pn1 + cn1) * 0.5f);
            push.depth0 = cn0 - pn0 + shift;
            push.depth1 = cn1 - pn1 + shift;
        }

        /// <summary>The face of a polygon toward side·n, as its two ends in (along t, along n) coordinates.</summary>
        static void Face(Vector2[] poly, Vector2 n, float side, out Vector2 lo, out Vector2 hi)
        {
            Vector2 t = new Vector2(-n.y, n.x);
            float extreme = float.NegativeInfinity;
            foreach (Vector2 v in poly) extreme = Math.Max(extreme, side * PhysicsMath.Dot(v, n));
            lo = new Vector2(float.PositiveInfinity, 0f);
            hi = new Vector2(float.NegativeInfinity, 0f);
            foreach (Vector2 v in poly)
            {
                if (side * PhysicsMath.Dot(v, n) < extreme - 0.05f) continue;
                float a = PhysicsMath.Dot(v, t), b = PhysicsMath.Dot(v, n);
                if (a < lo.x) lo = new Vector2(a, b);
                if (a > hi.x) hi = new Vector2(a, b);
            }
        }

        static float Along(Vector2 lo, Vector2 hi, float x)
        {
            return hi.x - lo.x < 1e-6f ? (lo.y + hi.y) * 0.5f : lo.y + (hi.y - lo.y) * (x - lo.x) / (hi.x - lo.x);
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
