/*
 * Delegate taking a position, data objects and float weights, returning one object.
 */
namespace LibTessDotNet
{
    public delegate object CombineCallback(Vec3 position, object[] data, float[] weights);
}
