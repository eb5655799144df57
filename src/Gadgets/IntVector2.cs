/*
 * Holds an integer grid point or step and does component-wise arithmetic on it. The Vector2
 * constructor snaps float positions to it by flooring or rounding, and the implicit cast turns it
 * back into a Vector2 for Unity calls. Equality, hashing and ToString all work on the two fields,
 * so values can serve as dictionary keys.
 */
using UnityEngine;

namespace Gadgets
{
    /// <summary>
    /// A pair of integer coordinates, stored as x and y.
    /// </summary>
    [System.Serializable]
    public struct IntVector2
    {
        public enum Mode
        {
            Floor,
            Round
        }

        public int x;
        public int y;

        public static IntVector2 zero { get { return new IntVector2(0, 0); } }
        public static IntVector2 up { get { return new IntVector2(0, 1); } }
        public static IntVector2 down { get { return new IntVector2(0, -1); } }
        public static IntVector2 left { get { return new IntVector2(-1, 0); } }
        public static IntVector2 right { get { return new IntVector2(1, 0); } }

        public IntVector2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public IntVector2(Vector2 vector, Mode mode)
        {
            this.x = ToInt(vector.x, mode);
            this.y = ToInt(vector.y, mode);
        }

        static int ToInt(float value, Mode mode)
        {
            // Floor rounds toward negative infinity, so -0.5 becomes -1. Mathf.RoundToInt goes to
            // the nearest integer and sends halves to the even one, so 2.5 becomes 2.
            return mode == Mode.Floor ? Mathf.FloorToInt(value) : Mathf.RoundToInt(value);
        }

        public static IntVector2 operator +(IntVector2 a, IntVector2 b) { return new IntVector2(a.x + b.x, a.y + b.y); }
        public static IntVector2 operator -(IntVector2 a, IntVector2 b) { return new IntVector2(a.x - b.x, a.y - b.y); }
        public static IntVector2 operator -(IntVector2 a) { return new IntVector2(-a.x, -a.y); }
        public static IntVector2 operator *(IntVector2 a, int b) { return new IntVector2(a.x * b, a.y * b); }
        /// <summary>
        /// Integer division truncates toward zero, so (-3, 5) / 2 gives (-1, 2), not the floor. A
        /// divisor of 0 throws DivideByZeroException.
        /// </summary>
        public static IntVector2 operator /(IntVector2 a, int b) { return new IntVector2(a.x / b, a.y / b); }
        public static bool operator ==(IntVector2 a, IntVector2 b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(IntVector2 a, IntVector2 b) { return !(a == b); }

        public static implicit operator Vector2(IntVector2 v) { return new Vector2(v.x, v.y); }

        public override bool Equals(object obj)
        {
            return obj is IntVector2 && this == (IntVector2)obj;
        }

        public override int GetHashCode()
        {
            // Each coordinate is multiplied by its own large constant before the XOR, so (1, 0)
            // and (0, 1) hash apart. Overflow wraps silently in the default unchecked context.
            return x * 73856093 ^ y * 19349663;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }
}
