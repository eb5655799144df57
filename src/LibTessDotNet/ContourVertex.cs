/*
 * Pairs a Vec3 position with an arbitrary data object, printable as "position, data".
 */
namespace LibTessDotNet
{
    public struct ContourVertex
    {
        public Vec3 Position;
        public object Data;
        public override string ToString()
        {
            return string.Format("{0}, {1}", Position, Data);
        }
    }
}
