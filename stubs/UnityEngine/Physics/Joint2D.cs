// Stand-in for the Unity engine: 2D joints as simple position constraints (plain working model).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Ties the body on its own object to connectedBody (or to a fixed world point when that is null).
    /// The two bodies do not collide with each other while the joint is enabled.
    /// </summary>
    public abstract class Joint2D : Behaviour
    {
        [SerializeField] private Rigidbody2D m_ConnectedBody;
        [NonSerialized] internal bool configured;

        public Rigidbody2D connectedBody
        {
            get { return m_ConnectedBody; }
            set { m_ConnectedBody = value; configured = false; }
        }

        internal Rigidbody2D body { get { return GetComponent<Rigidbody2D>(); } }

        internal bool isLive
        {
            get { return this != null && enabled && gameObject.activeInHierarchy && body != null && (m_ConnectedBody == null || m_ConnectedBody.gameObject.activeInHierarchy); }
        }

        /// <summary>Moves both bodies part of the way toward satisfying the joint; corrections also go into velocities.</summary>
        internal abstract void Solve(float dt);

        /// <summary>
        /// Moves point <paramref name="pa"/> of body a toward point <paramref name="pb"/> of body b by
        /// <paramref name="error"/> along the unit <paramref name="n"/>, shared by inverse mass and inertia
        /// (bodies turn about their positions); the moves also go into the velocities.
        /// </summary>
        internal static void Pull(Rigidbody2D a, Vector2 pa, Rigidbody2D b, Vector2 pb, Vector2 n, float error, float dt)
        {
            Vector2 ra = pa - a.position, rb = b == null ? Vector2.zero : pb - b.position;
            float ca = PhysicsMath.Cross(ra, n), cb = PhysicsMath.Cross(rb, n);
            float wa = a.inverseMass + ca * ca * a.inverseInertia;
            float wb = b == null ? 0f : b.inverseMass + cb * cb * b.inverseInertia;
            if (wa + wb <= 0f) return;
            float lambda = error / (wa + wb);
            Move(a, n * (lambda * a.inverseMass), ca * lambda * a.inverseInertia, dt);
            if (b != null) Move(b, n * (-lambda * b.inverseMass), -cb * lambda * b.inverseInertia, dt);
        }

        internal static void Move(Rigidbody2D body, Vector2 delta, float radians, float dt)
        {
            if (delta.x != 0f || delta.y != 0f)
            {
                body.position = body.position + delta;
                body.velocity += delta / dt;
            }
            if (radians != 0f)
            {
                body.rotation = body.rotation + radians * PhysicsMath.Rad2Deg;
                body.angularVelocity += radians * PhysicsMath.Rad2Deg / dt;
            }
        }
    }

    public abstract class AnchoredJoint2D : Joint2D
    {
        [SerializeField] private Vector2 m_Anchor;
        [SerializeField] private Vector2 m_ConnectedAnchor;
        [SerializeField] private bool m_AutoConfigureConnectedAnchor = true;

        public Vector2 anchor { get { return m_Anchor; } set { m_Anchor = value; configured = false; } }
        public Vector2 connectedAnchor { get { return m_ConnectedAnchor; } set { m_ConnectedAnchor = value; } }
        public bool autoConfigureConnectedAnchor { get { return m_AutoConfigureConnectedAnchor; } set { m_AutoConfigureConnectedAnchor = value; configured = false; } }

        internal Vector2 WorldAnchor()
        {
            return transform.TransformPoint(new Vector3(m_Anchor.x, m_Anchor.y, 0f));
        }

        internal Vector2 WorldConnectedAnchor()
        {
            return connectedBody == null ? m_ConnectedAnchor
                : (Vector2)connectedBody.transform.TransformPoint(new Vector3(m_ConnectedAnchor.x, m_ConnectedAnchor.y, 0f));
        }

        /// <summary>Once per connection: the automatic connected anchor is put where the anchor is now.</summary>
        internal void Configure()
        {
            if (configured) return;
            configured = true;
            if (m_AutoConfigureConnectedAnchor)
            {
                Vector2 w = WorldAnchor();
                m_ConnectedAnchor = connectedBody == null ? w : (Vector2)connectedBody.transform.InverseTransformPoint(new Vector3(w.x, w.y, 0f));
            }
            OnConfigure();
        }

        internal virtual void OnConfigure()
        {
        }

        /// <summary>How far apart the anchors are kept.</summary>
        internal virtual float restLength { get { return 0f; } }

        internal override void Solve(float dt)
        {
            Configure();
            Vector2 pa = WorldAnchor(), pb = WorldConnectedAnchor(), d = pb - pa;
            float len = d.magnitude;
            if (len > 1e-6f) Pull(body, pa, connectedBody, pb, d / len, len - restLength, dt);
        }
    }

    /// <summary>Pins the two anchors together; the bodies turn freely.</summary>
    public class HingeJoint2D : AnchoredJoint2D
    {
    }

    /// <summary>Keeps the anchors at the distance they had when the joint was connected.</summary>
    public class DistanceJoint2D : AnchoredJoint2D
    {
        [NonSerialized] private float m_Distance;

        internal override void OnConfigure()
        {
            m_Distance = (WorldConnectedAnchor() - WorldAnchor()).magnitude;
        }

        internal override float restLength { get { return m_Distance; } }
    }

    /// <summary>Pins the anchors together and keeps the angle between the bodies they had when connected.</summary>
    public class FixedJoint2D : AnchoredJoint2D
    {
        [NonSerialized] private float m_ReferenceAngle;

        internal override void OnConfigure()
        {
            m_ReferenceAngle = (connectedBody == null ? 0f : connectedBody.rotation) - body.rotation;
        }

        internal override void Solve(float dt)
        {
            Configure();
            Rigidbody2D a = body, b = connectedBody;
            float wa = a.inverseInertia, wb = b == null ? 0f : b.inverseInertia;
            if (wa + wb > 0f)
            {
                float error = PhysicsMath.DeltaAngle((b == null ? 0f : b.rotation) - a.rotation, m_ReferenceAngle) * PhysicsMath.Deg2Rad;
                Move(a, Vector2.zero, -error * wa / (wa + wb), dt);
                if (b != null) Move(b, Vector2.zero, error * wb / (wa + wb), dt);
            }
            base.Solve(dt);
        }
    }
}
