using UnityEngine;

namespace Toolbox {
    /// <summary>
    /// Helpers for points on cubic Bézier curves.
    /// </summary>
    public class SplineTools {
        /// <summary>
        /// Curve variant with 4 control points.
        /// </summary>
        /// <param name="point">Position result on curve at <c>t</c></param>
        /// <param name="firstDerivative">Gradient result on curve at <c>t</c></param>
        public static void GetPointAndFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t, out Vector3 point, out Vector3 firstDerivative) {
            // The curve is only defined on [0, 1], so t is clamped to that range before use.
            t = Mathf.Clamp01(t);
            float oneMinusT = 1f - t;
            point =
                oneMinusT * oneMinusT * oneMinusT * p0+
                3f * oneMinusT * oneMinusT * t * p1+
                3f * oneMinusT * t * t * p2+
                t * t * t * p3;

            // This is the slope along the curve, not a unit direction. It is zero where
            // neighbouring control points coincide.
            firstDerivative = 
                3f * oneMinusT * oneMinusT * (p1 - p0) +
                6f * oneMinusT * t * (p2 - p1) +
                3f * t * t * (p3 - p2);
        }
    }
}
