// Stand-in for the Unity engine: 2D physics bodies (plain working model).
using System;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Impulse = 1,
    }

    public enum RigidbodyConstraints2D
    {
        FreezeRotation = 4,
    }

    public enum CollisionDetectionMode2D
    {
        Discrete = 0,
        Continuous = 1,
    }

    /// <summary>Surface values of a collider or body. The model uses one friction for every contact.</summary>
    public class PhysicsMaterial2D : Object
    {
    }

    /// <summary>Present so scenes can hold it; no member of it is read, so it applies nothing.</summary>
    public class ConstantForce2D : Behaviour
    {
    }

    /// <summary>
    /// A body moved by the physics step: velocity, gravity, forces and torque integrate on the fixed
    /// step; the body's position and rotation are its Transform's world position and z rotation.
    /// The centre of mass is the Transform's position.
    /// </summary>
    public class Rigidbody2D : Component
    {
        private Vector2 m_Velocity;
        private float m_AngularVelocity;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private float m_GravityScale = 1f;
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private float m_AngularDrag = 0.05f;
        [SerializeField] private RigidbodyConstraints2D m_Constraints;
        [SerializeField] private CollisionDetectionMode2D m_CollisionDetection;
        [SerializeField] private PhysicsMaterial2D m_Material;
        private float m_Rotation;
        private Vector2 m_Force;
        private float m_Torque;
        private float m_StepInertia;
        // Contacts of the last step; replaced each step, never changed in place.
        [NonSerialized] internal Touch2D[] touches = new Touch2D[0];

        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }
        public float mass { get { return m_Mass; } set { m_Mass = Math.Max(value, 0.0001f); } }
        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }
        public RigidbodyConstraints2D constraints { get { return m_Constraints; } set { m_Constraints = value; } }
        public CollisionDetectionMode2D collisionDetectionMode { get { return m_CollisionDetection; } set { m_CollisionDetection = value; } }
        public PhysicsMaterial2D sharedMaterial { get { return m_Material; } set { m_Material = value; } }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>Degrees, not wrapped: follows the Transform's z rotation and keeps the turns counted.</summary>
        public float rotation
        {
            get
            {
                m_Rotation += PhysicsMath.DeltaAngle(m_Rotation, PhysicsMath.AngleOf(transform));
                return m_Rotation;
            }
            set
            {
                m_Rotation = value;
                transform.rotation = Quaternion.Euler(0f, 0f, value);
            }
        }

        public void AddForce(Vector2 force)
        {
            m_Force += force;
        }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (mode == ForceMode2D.Impulse)
            {
                if (!m_IsKinematic) m_Velocity += force / m_Mass;
            }
            else
            {
                m_Force += force;
            }
        }

        public void AddRelativeForce(Vector2 relativeForce)
        {
            m_Force += PhysicsMath.Rotate(relativeForce, PhysicsMath.AngleOf(transform));
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position)
        {
            m_Force += force;
            m_Torque += PhysicsMath.Cross(position - this.position, force);
        }

        public void AddTorque(float torque)
        {
            m_Torque += torque;
        }

        public void AddTorque(float torque, ForceMode2D mode)
        {
            if (mode == ForceMode2D.Impulse)
            {
                m_AngularVelocity += torque * inverseInertia * PhysicsMath.Rad2Deg;
            }
            else
            {
                m_Torque += torque;
            }
        }

        public Vector2 GetPointVelocity(Vector2 point)
        {
            Vector2 r = point - position;
            float w = m_AngularVelocity * PhysicsMath.Deg2Rad;
            return m_Velocity + new Vector2(-w * r.y, w * r.x);
        }

        public Vector2 GetRelativePointVelocity(Vector2 relativePoint)
        {
            return GetPointVelocity(transform.TransformPoint(new Vector3(relativePoint.x, relativePoint.y, 0f)));
        }

        internal bool isDynamic { get { return !m_IsKinematic; } }
        internal float inverseMass { get { return m_IsKinematic ? 0f : 1f / m_Mass; } }
        internal float inverseInertia
        {
            get
            {
                if (m_IsKinematic || rotationFrozen) return 0f;
                if (m_StepInertia <= 0f) m_StepInertia = Inertia();
                return 1f / m_StepInertia;
            }
        }
        internal bool rotationFrozen { get { return (m_Constraints & RigidbodyConstraints2D.FreezeRotation) != 0; } }

        /// <summary>Moment of inertia of a plain box spanning the body's colliders (1×1 without colliders).</summary>
        internal float Inertia()
        {
            float x0 = float.PositiveInfinity, x1 = float.NegativeInfinity, y0 = float.PositiveInfinity, y1 = float.NegativeInfinity;
            foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
            {
                if (c.attachedRigidbody != this || !c.enabled) continue;
                Shape2D s = c.WorldShape();
                x0 = Math.Min(x0, s.minX); x1 = Math.Max(x1, s.maxX); y0 = Math.Min(y0, s.minY); y1 = Math.Max(y1, s.maxY);
            }
            float w = x1 > x0 ? Math.Max(x1 - x0, 0.01f) : 1f, h = y1 > y0 ? Math.Max(y1 - y0, 0.01f) : 1f;
            return m_Mass * (w * w + h * h) / 12f;
        }

        /// <summary>First half of the physics step: forces and gravity into velocity, then velocity into position.</summary>
        internal void Integrate(float dt, Vector2 gravity)
        {
            m_StepInertia = 0f;
            if (!m_IsKinematic)
            {
                m_Velocity += (gravity * m_GravityScale + m_Force / m_Mass) * dt;
                if (m_Torque != 0f) m_AngularVelocity += m_Torque * inverseInertia * PhysicsMath.Rad2Deg * dt;
                m_AngularVelocity *= 1f / (1f + dt * Math.Max(m_AngularDrag, 0f));
            }
            m_Force = Vector2.zero;
            m_Torque = 0f;
            if (rotationFrozen) m_AngularVelocity = 0f;
            if (m_Velocity.x != 0f || m_Velocity.y != 0f) position = position + m_Velocity * dt;
            if (m_AngularVelocity != 0f) rotation = rotation + m_AngularVelocity * dt;
        }
    }
}
