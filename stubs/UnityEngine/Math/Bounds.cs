// Stand-in for the Unity engine: axis-aligned bounding box (exact math).
using System;

namespace UnityEngine
{
    public struct Bounds
    {
        Vector3 m_Center;
        Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }

        // The point of the box (edges inclusive) nearest to point; point itself when inside.
        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 min = m_Center - m_Extents, max = m_Center + m_Extents;
            return new Vector3(
                Math.Min(Math.Max(point.x, min.x), max.x),
                Math.Min(Math.Max(point.y, min.y), max.y),
                Math.Min(Math.Max(point.z, min.z), max.z));
        }

        public bool Contains(Vector3 point)
        {
            Vector3 min = m_Center - m_Extents, max = m_Center + m_Extents;
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y && point.z >= min.z && point.z <= max.z;
        }

        public override string ToString()
        {
            return "Center: " + m_Center + ", Extents: " + m_Extents;
        }
    }
}
