using UnityEngine;

namespace Toolbox
{
	/// <summary>
	/// Tools for working with geometry programmatically (3D).
	/// </summary>
	public class GeometryTools3D
	{
		/// <summary>
		/// Gets the closest point on a line given a point and two points defining a line.
		/// </summary>
		/// <returns>The closest point on the line.</returns>
		/// <param name="point">Any point in 3D space.</param>
		/// <param name="start">One end of the line (can also be ray).</param>
		/// <param name="end">The other end of the line (can also be ray).</param>
		/// <param name="clampStart">If set to <c>true</c> clamp start, making it a ray instead of an infinite line.</param>
		/// <param name="clampEnd">If set to <c>true</c> clamp end.</param>
		public static Vector3 GetClosestPointOnLine(Vector3 point, Vector3 start, Vector3 end, bool clampStart = false, bool clampEnd = false)
		{
			// dot is the signed distance of the projection from start along the line. When start
			// equals end the direction is zero, so start is always returned.
			var aux = point - start;

			var lineDirection = (end - start).normalized;
			var maxDistance = Vector3.Distance(start, end);

			float dot = Vector3.Dot(lineDirection, aux);

			if (clampStart && dot <= 0)
				return start;

			if (clampEnd && dot >= maxDistance)
				return end;

			Vector3 lineVector = lineDirection * dot;
			return start + lineVector;
		}

		/// <summary>
		/// Gets the distance between two line segments.
		/// </summary>
		/// <returns>The distance between two line segments.</returns>
		public static float GetDistanceBetweenTwoLineSegments(Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1)
		{
			var isParallel = false;
			var pointA = Vector3.zero;
			var pointB = Vector3.zero;
			return GetDistanceBetweenTwoLineSegments(a0, a1, b0, b1, out isParallel, out pointA, out pointB);
		}

		/// <summary>
		/// Gets the distance between two line segments.
		/// </summary>
		/// <returns>The distance between two line segments.</returns>
		public static float GetDistanceBetweenTwoLineSegments(Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1, out bool isParallel, out Vector3 pointA, out Vector3 pointB)
		{
			// sc and tc place the closest points at a0 + sc*u and b0 + tc*v, each clamped to [0,
			// 1]. D is |u|²|v|² - (u·v)², which is zero for parallel or degenerate segments.
			var u = a1 - a0;
			var v = b1 - b0;
			var w = a0 - b0;
			var a = Vector3.Dot(u, u);
			var b = Vector3.Dot(u, v);
			var c = Vector3.Dot(v, v);
			var d = Vector3.Dot(u, w);
			var e = Vector3.Dot(v, w);
			var D = a * c - b * b;

			var sc = D;
			var sN = D;
			var sD = D;
			var tc = D;
			var tN = D;
			var tD = D;

			// Parallel case: s is fixed at 0 and t is solved for point a0.
			if (D < Mathf.Epsilon)
			{
				isParallel = true;
				sN = 0.0f;
				sD = 1.0f;
				tN = e;
				tD = c;
			}
			else
			{
				isParallel = false;
				sN = (b * e - c * d);
				tN = (a * e - b * d);

				// s is clamped to an end of segment A and t is recomputed for that endpoint.
				if (sN < 0.0f)
				{
					sN = 0.0f;
					tN = e;
					tD = c;
				}
				else if (sN > sD)
				{
					sN = sD;
					tN = e + b;
					tD = c;
				}
			}

			// Then t is clamped, and s is recomputed and clamped against segment A's ends.
			if (tN < 0.0f)
			{
				tN = 0.0f;

				if (-d < 0.0f)
				{
					sN = 0.0f;
				}
				else if (-d > a)
				{
					sN = sD;
				}
				else
				{
					sN = -d;
					sD = a;
				}
			}
			else if (tN > tD)
			{
				tN = tD;
				if ((-d + b) < 0.0f)
				{
					sN = 0.0f;
				}
				else if ((-d + b) > a)
				{
					sN = sD;
				}
				else
				{
					sN = (-d + b);
					sD = a;
				}
			}

			// Tiny numerators snap to 0, which also avoids dividing by a zero denominator.
			sc = (Mathf.Abs(sN) < Mathf.Epsilon ? 0.0f : sN / sD);
			tc = (Mathf.Abs(tN) < Mathf.Epsilon ? 0.0f : tN / tD);

			pointA = a0 + (sc * u);
			// Since w is a0 - b0, this equals b0 + tc * v.
			pointB = a0 + (tc * v - w);

			return Vector3.Magnitude(pointB - pointA);
		}

		/// <summary>
		/// Gets a specified number of points on a sphere.
		/// </summary>
		/// <returns>Points on the surface of a sphere.</returns>
		/// <param name="numberOfPoints">Number of points.</param>
		public static Vector3[] GetPointsOnSphere(int numberOfPoints)
		{
			// Golden-angle spiral on a unit sphere, with inc about 2.4 radians. y steps evenly
			// with a half-step margin, so two points sit at y = -0.5 and 0.5 and none at the
			// poles. Zero points gives an empty array.
			var count = (float)numberOfPoints;
			var points = new Vector3[numberOfPoints];
			var inc = Mathf.PI * (3.0f - Mathf.Sqrt(5.0f));
			var offset = 2.0f / count;

			for (var i = 0; i < numberOfPoints; i++)
			{
				var y = (i * offset) - 1.0f + (offset / 2.0f);
				var r = Mathf.Sqrt(1.0f - (y * y));
				var phi = i * inc;

				points[i] = new Vector3(Mathf.Sin(phi) * r, y, Mathf.Cos(phi) * r);
			}

			return points;
		}

		/// <summary>
		/// 1-sided Möller-Trumbore ray-triangle intersection algorithm.
		/// In other words, Unity's Ray class, but without tris.
		/// </summary>
		/// <returns><c>true</c> if intersection occurs, <c>false</c> otherwise.</returns>
		/// <param name="pointA">Triangle point A.</param>
		/// <param name="pointB">Triangle point B.</param>
		/// <param name="pointC">Triangle point C.</param>
		/// <param name="ray">Ray being casted.</param>
		public static bool TriangleRaycast(Vector3 pointA, Vector3 pointB, Vector3 pointC, Ray ray)
		{
			Vector3 d;
			Vector3 e;

			var edge1 = pointB - pointA;
			var edge2 = pointC - pointA;
			var pvec = Vector3.Cross(ray.direction, edge2);
			var det = Vector3.Dot(edge1, pvec);

			// A det near zero means the ray runs parallel to the triangle's plane.
			if (det > -Mathf.Epsilon && det < Mathf.Epsilon)
				return false;

			var inverse_det = 1.0f / det;

			e = ray.origin - pointA;

			var u = Vector3.Dot(e, pvec) * inverse_det;

			// u and v are barycentric coordinates; the hit lies inside only when both are
			// non-negative and u + v does not exceed 1.
			if (u < 0.0f || u > 1.0f)
				return false;

			d = Vector3.Cross(e, edge1);

			var v = Vector3.Dot(ray.direction, d) * inverse_det;

			if (v < 0.0f || u + v > 1.0f)
				return false;

			var t = Vector3.Dot(edge2, d) * inverse_det;

			// t is the distance along the ray, so hits at or behind the origin are rejected.
			if (t > Mathf.Epsilon)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// 1-sided Möller-Trumbore ray-triangle intersection algorithm.
		/// In other words, Unity's Ray class, but without tris.
		/// </summary>
		/// <returns><c>true</c> if intersection occurs, <c>false</c> otherwise.</returns>
		/// <param name="pointA">Triangle point A.</param>
		/// <param name="pointB">Triangle point B.</param>
		/// <param name="pointC">Triangle point C.</param>
		/// <param name="ray">Ray being casted.</param>
		/// <param name="distance">Distance to the intersected point.</param>
		public static bool TriangleRaycast(Vector3 pointA, Vector3 pointB, Vector3 pointC, Ray ray, out float distance)
		{
			// First get rid of the simple false case (we don't actually want the distance if the ray doesn't intersect)
			if (!TriangleRaycast(pointA, pointB, pointC, ray))
			{
				distance = 0.0f;
				return false;
			}

			// Use a plane to get the exact distance
			var plane = new Plane(pointA, pointB, pointC);
			// The result of Plane.Raycast is ignored because the hit was already confirmed above.
			plane.Raycast(ray, out distance);

			return true;
		}
	}
}
