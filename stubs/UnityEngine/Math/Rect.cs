// Stand-in for the Unity engine: 2D rectangle (exact math).
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        float m_XMin;
        float m_YMin;
        float m_Width;
        float m_Height;

        public Rect(float x, float y, float width, float height)
        {
            m_XMin = x;
            m_YMin = y;
            m_Width = width;
            m_Height = height;
        }

        public float x { get { return m_XMin; } set { m_XMin = value; } }
        public float y { get { return m_YMin; } set { m_YMin = value; } }
        public float width { get { return m_Width; } set { m_Width = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }

        // Inclusive of the minimum edges, exclusive of the maximum edges (z is ignored).
        public bool Contains(Vector3 point)
        {
            // A negative width or height still contains points here. Unity's one-argument Contains
            // then contains no point and leaves that case to its overload with allowInverse set.
            float xMin = System.Math.Min(m_XMin, m_XMin + m_Width), xMax = System.Math.Max(m_XMin, m_XMin + m_Width);
            float yMin = System.Math.Min(m_YMin, m_YMin + m_Height), yMax = System.Math.Max(m_YMin, m_YMin + m_Height);
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
