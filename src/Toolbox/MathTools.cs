using UnityEngine;

namespace Toolbox
{
    /// <summary>
    /// Math tools, beyond Unity's Mathf library.
    /// </summary>
    public static class MathTools
    {
        /// <summary>
        /// Gets a floating point balance value from a and b.
        /// If a and b are both 0 then the balance will be 0.
        /// </summary>
        /// <returns>0 to 1, representing the balance (relative strength) of either a (0) or b (1) on the linear range.</returns>
        /// <param name="a">The A value.</param>
        /// <param name="b">The B value.</param>
        /// <param name="balance">Balance between 0 and 1.</param>
        public static bool TryGetBalance(float a, float b, out float balance)
        {
            balance = 0;

            // Negative inputs, or both zero, return false with balance 0. With a = 1 and b = 3 the
            // balance is 0.75.
            if (a < 0 || b < 0 || (a == 0 && b == 0))
            {
                return false;
            }

            balance = b / (a + b);
            return true;
        }

        // These delta angles were borrowed from Unity's source code, they are not my original work.

        /// <summary>
        /// Gets the positive difference between to angular coordinates, in degrees.
        /// </summary>
        /// <returns>The delta angle.</returns>
        /// <param name="from">From angle.</param>
        /// <param name="to">To angle.</param>
        public static int PositiveDeltaAngle(int from, int to)
        {
            // Always in [0, 360): going from 350 to 10 gives 20.
            return Repeat((to - from), 360);
        }

        /// <summary>
        /// Gets the positive difference between to angular coordinates, in degrees.
        /// </summary>
        /// <returns>The delta angle.</returns>
        /// <param name="from">From angle.</param>
        /// <param name="to">To angle.</param>
        public static float PositiveDeltaAngle(float from, float to)
        {
            return Repeat((to - from), 360f);
        }

        /// <summary>
        /// Gets the positive difference between to angular coordinates, in degrees.
        /// </summary>
        /// <returns>The delta angle.</returns>
        /// <param name="from">From angle.</param>
        /// <param name="to">To angle.</param>
        public static double PositiveDeltaAngle(double from, double to)
        {
            return Repeat((to - from), 360.0d);
        }

        /// <summary>
        /// Gets the negative difference between two angular coordinates, in degrees.
        /// </summary>
        /// <returns>The delta angle.</returns>
        /// <param name="from">From angle.</param>
        /// <param name="to">To angle.</param>
        public static int NegativeDeltaAngle(int from, int to)
        {
            // Always in (-360, 0]: going from 10 to 350 gives -20, the way round going downward.
            return -Repeat((from - to), 360);
        }

        /// <summary>
        /// Gets the negative difference between two angular coordinates, in degrees.
        /// </summary>
        /// <returns>The delta angle.</returns>
        /// <param name="from">From angle.</param>
        /// <param name="to">To angle.</param>
        public static float NegativeDeltaAngle(float from, float to)
        {
            return -Repeat((from - to), 360f);
        }

        /// <summary>
        /// Gets the negative difference between two angular coordinates, in degrees.
        /// </summary>
        /// <returns>The delta angle.</returns>
        /// <param name="from">From angle.</param>
        /// <param name="to">To angle.</param>
        public static double NegativeDeltaAngle(double from, double to)
        {
            return -Repeat((from - to), 360.0d);
        }

        /// <summary>
        /// Linearly interpolates from a to b, using unclamped t.
        /// </summary>
        /// <returns>The interpolated value.</returns>
        /// <param name="a">From value.</param>
        /// <param name="b">To value.</param>
        /// <param name="t">Interpolation value (can be any value).</param>
		public static float Lerp(float a, float b, float t)
		{
			// This form returns exactly b at t = 1. A t outside [0, 1] extrapolates, so Lerp(0,
			// 10, 1.5) gives 15.
			return a * (1 - t) + b * t;
		}

		/// <summary>
		/// Linearly interpolates from a to b, using unclamped t.
		/// </summary>
		/// <returns>The interpolated value.</returns>
		/// <param name="a">From value.</param>
		/// <param name="b">To value.</param>
		/// <param name="t">Interpolation value (can be any value).</param>
		public static double Lerp(double a, double b, double t)
        {
            return a * (1.0d - t) + b * t;
        }

        /// <summary>
        /// Interpolates between inA to inB, to outA to outB, for a particular "value".
        /// </summary>
        /// <returns>The output value.</returns>
        /// <param name="value">Input value.</param>
        /// <param name="inA">Input source range start.</param>
        /// <param name="inB">Input source range end.</param>
        /// <param name="outA">Output destination range start.</param>
        /// <param name="outB">Output destination range end.</param>
        public static float Remap(this float value, float inA, float inB, float outA, float outB)
        {
            // Remap(5, 0, 10, 100, 200) gives 150, and values outside the input range extrapolate.
            // When inA equals inB this divides by zero, giving infinity or NaN.
            return (value - inA) * (outB - outA) / (inB - inA) + outA;
        }

        /// <summary>
        /// Interpolates between inA to inB, to outA to outB, for a particular "value".
        /// </summary>
        /// <returns>The output value.</returns>
        /// <param name="value">Input value.</param>
        /// <param name="inA">Input source range start.</param>
        /// <param name="inB">Input source range end.</param>
        /// <param name="outA">Output destination range start.</param>
        /// <param name="outB">Output destination range end.</param>
        public static double Remap(double value, double inA, double inB, double outA, double outB)
        {
            return (value - inA) * (outB - outA) / (inB - inA) + outA;
        }

        /// <summary>
        /// Similar to the modulo operator, except never goes below 0, and negative input numbers are handled properly.
        /// </summary>
        /// <returns>The x.</returns>
        /// <param name="x">Number to repeat within the range.</param>
        /// <param name="m">Range 0-m.</param>
        public static int Repeat(this int x, int m)
        {
            // C# % keeps the dividend's sign, so -30 % 360 is -30; adding m and taking % again
            // yields 330. For ints, an m of 0 throws DivideByZeroException.
            return (x < 0 ? ((x % m) + m) % m : x % m);
        }

        /// <summary>
        /// Similar to the modulo operator, except never goes below 0, and negative input numbers are handled properly.
        /// </summary>
        /// <returns>The x.</returns>
        /// <param name="x">Number to repeat within the range.</param>
        /// <param name="m">Range 0-m.</param>
        public static float Repeat(float x, float m)
        {
            // Float % also keeps the dividend's sign, and an m of 0 gives NaN instead of throwing.
            return (x < 0 ? ((x % m) + m) % m : x % m);
        }

        /// <summary>
        /// Similar to the modulo operator, except never goes below 0, and negative input numbers are handled properly.
        /// </summary>
        /// <returns>The x.</returns>
        /// <param name="x">Number to repeat within the range.</param>
        /// <param name="m">Range 0-m.</param>
        public static double Repeat(double x, double m)
        {
            return (x < 0 ? ((x % m) + m) % m : x % m);
        }

        /// <summary>
        /// Similar to the modulo operator, except never goes below from, and goes below to starts coming back around at from (or at to, signed, etc.)
        /// </summary>
        /// <returns>The x.</returns>
        /// <param name="x">Number to repeat within the range.</param>
        /// <param name="from">Range from-to.</param>
        public static int Repeat(int x, int from, int to)
        {
            // Shifts the range to start at 0, wraps, then shifts back: Repeat(190, -180, 180)
            // gives -170.
            return Repeat(x - from, to - from) + from;
        }

        /// <summary>
        /// Similar to the modulo operator, except never goes below from, and goes below to starts coming back around at from (or at to, signed, etc.)
        /// </summary>
        /// <returns>The x.</returns>
        /// <param name="x">Number to repeat within the range.</param>
        /// <param name="from">Range from-to.</param>
        public static float Repeat(float x, float from, float to)
        {
            return Repeat(x - from, to - from) + from;
        }

        /// <summary>
        /// Similar to the modulo operator, except never goes below from, and goes below to starts coming back around at from (or at to, signed, etc.)
        /// </summary>
        /// <returns>The x.</returns>
        /// <param name="x">Number to repeat within the range.</param>
        /// <param name="from">Range from-to.</param>
        public static double Repeat(double x, double from, double to)
        {
            return Repeat(x - from, to - from) + from;
        }

		/// <summary>
		/// Turns a sigmoid curve into a saturation curve.
		/// </summary>
		/// <returns>The saturated value.</returns>
		/// <param name="value">Value being saturated. Allowed range: -1 to +1.</param>
		/// <param name="shape">The shape of the saturation curve. Allowed range: 0 (broken) or negative input values.</param>
		public static float Saturate(float value, float shape)
		{
			// Expands to value·(1 + shape) - shape·value·|value|, so ±1 maps to ±1 for any shape.
			// A value of 0.5 with shape -0.5 gives 0.375.
			return value - value * -shape + value * Mathf.Abs(value) * -shape;
		}

		/// <summary>
		/// Turns a sigmoid curve into a saturation curve.
		/// </summary>
		/// <returns>The saturated value.</returns>
		/// <param name="value">Value being saturated. Allowed range: -1 to +1.</param>
		/// <param name="shape">The shape of the saturation curve. Allowed range: 0 (broken) or negative input values.</param>
		public static double Saturate(double value, double shape)
		{
			return value - value * -shape + value * System.Math.Abs(value) * -shape;
		}
    }
}
