using UnityEngine;

namespace Toolbox
{
	public static partial class GeometryTools2D
	{
		/// <summary>
		/// Finds where the line through pointA and pointB meets the line through pointC and pointD.
		/// Returns false when the lines are parallel.
		/// </summary>
		public static bool TryFindIntersection(Vector2 pointA, Vector2 pointB, Vector2 pointC, Vector2 pointD, out Vector2 intersection)
		{
			Vector2 ab = pointB - pointA;
			Vector2 cd = pointD - pointC;
			float denominator = ab.x * cd.y - ab.y * cd.x;
			if (Mathf.Abs(denominator) < 1e-6f)
			{
				intersection = Vector2.zero;
				return false;
			}

			Vector2 ac = pointC - pointA;
			float t = (ac.x * cd.y - ac.y * cd.x) / denominator;
			intersection = pointA + ab * t;
			return true;
		}
	}
}
