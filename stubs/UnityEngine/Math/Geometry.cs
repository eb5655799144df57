// Stand-in for the Unity engine: ray and plane (exact math), bone weight (data only).
namespace UnityEngine
{
    public struct Ray
    {
        Vector3 m_Origin;
        Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin { get { return m_Origin; } }
        public Vector3 direction { get { return m_Direction; } }

        public override string ToString()
        {
            return "Origin: " + m_Origin + ", Dir: " + m_Direction;
        }
    }

    public struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;

        // Plane through three points; the normal follows the left-hand winding a, b, c.
        public Plane(Vector3 a, Vector3 b, Vector3 c)
        {
            m_Normal = Vector3.Cross(b - a, c - a).normalized;
            m_Distance = -Vector3.Dot(m_Normal, a);
        }

        // enter = distance along the ray to the plane; true only when the hit is in front of the origin.
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, m_Normal);
            float toPlane = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Mathf.Approximately(along, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = toPlane / along;
            return enter > 0f;
        }
    }

    // Skinning weights of a mesh vertex; the game only copies arrays of them.
    public struct BoneWeight
    {
    }
}
