// Stand-in for the LibTessDotNet library: the position type of contour and output vertices.
namespace LibTessDotNet
{
    /// <summary>
    /// A position; the tessellator reads X and Y and leaves Z at 0 in its output.
    /// </summary>
    public struct Vec3
    {
        public float X;
        public float Y;
        public float Z;

        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}", X, Y, Z);
        }
    }
}
