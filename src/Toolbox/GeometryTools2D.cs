/*
 * Rotates 2D vectors, insets polygons, and triangulates simple polygons by ear clipping.
 * TryShrinkPolygon offsets each edge sideways by the amount and places each new vertex where the
 * two offset edges around the old vertex meet. TriangulatePolygon copies its input into the static
 * m_points list, which Area, Snip and InsideTriangle read. Those helpers therefore only work after
 * TriangulatePolygon has set that list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Toolbox
{
	/// <summary>
	/// Tools for working with geometry programmatically (2D).
	/// </summary>
	public static partial class GeometryTools2D
	{
		/// <summary>
		/// Rotates the vector.
		/// </summary>
		/// <returns>The rotated vector.</returns>
		/// <param name="vector">Input vector.</param>
		/// <param name="angle">Angle in degrees.</param>
		public static Vector2 RotateVector2(Vector2 vector, float angle)
		{
			var sin = Mathf.Sin(angle * Mathf.Deg2Rad);
			var cos = Mathf.Cos(angle * Mathf.Deg2Rad);
			var tx = vector.x;
			var ty = vector.y;
			// tx and ty hold the old components because x is overwritten before y is computed;
			// rotating (1,0) by 90 degrees gives (0,1).
			vector.x = (cos * tx) - (sin * ty);
			vector.y = (sin * tx) + (cos * ty);
			return vector;
		}

        /// <summary>
        /// Shrinks a polygon by an amount.
        /// Return true if the algorithm converged, false otherwise.
        /// </summary>
        public static bool TryShrinkPolygon(List<Vector2> inPolygon, List<Vector2> outPolygon, float amount)
        {
            // Results are appended to outPolygon without clearing it; an empty input returns true
            // and adds nothing.
            int numSides = inPolygon.Count;

            for (int i = 0; i < numSides; i++)
            {
                // Get vertex and it's neighbors
                int indexA = i - 1;
                // Wraps to the last vertex, so i = 0 pairs the final vertex with the first.
                if (indexA < 0)
                    indexA += numSides;
                int indexB = i;
                int indexC = (i + 1) % numSides;

                // Move the vertex amount units in the first line's normal direction
                Vector2 xyA = new Vector2(inPolygon[indexB].x - inPolygon[indexA].x, inPolygon[indexB].y - inPolygon[indexA].y);
                // Unity's Normalize zeroes a vector that is too short, so repeated consecutive
                // vertices produce no offset for that edge.
                xyA.Normalize();
                xyA = xyA * amount;

                // (-y, x) is the left-hand normal; with counterclockwise winding it points inward,
                // so a positive amount shrinks and clockwise winding grows.
                Vector2 xyAperp = new Vector2(-xyA.y, xyA.x);
                Vector2 pointA = new Vector2(inPolygon[indexA].x + xyAperp.x, inPolygon[indexA].y + xyAperp.y);
                Vector2 pointB = new Vector2(inPolygon[indexB].x + xyAperp.x, inPolygon[indexB].y + xyAperp.y);

                // Move the vertex amount units in the second line's normal direction
                Vector2 xyB = new Vector2(inPolygon[indexC].x - inPolygon[indexB].x, inPolygon[indexC].y - inPolygon[indexB].y);
                xyB.Normalize();
                xyB = xyB * amount;

                Vector2 xyBperp = new Vector2(-xyB.y, xyB.x);
                Vector2 pointC = new Vector2(inPolygon[indexB].x + xyBperp.x, inPolygon[indexB].y + xyBperp.y);
                Vector2 pointD = new Vector2(inPolygon[indexC].x + xyBperp.x, inPolygon[indexC].y + xyBperp.y);

                // Find intersection
                Vector2 intersection;

                // A failed intersection returns immediately, leaving the vertices added on earlier
                // iterations in outPolygon.
                if (!TryFindIntersection(pointA, pointB, pointC, pointD, out intersection))
                    return false;

                outPolygon.Add(intersection);
            }

            return true;
        }

        /// <summary>
        /// Triangulates a polygon.
        /// </summary>
        public static int[] TriangulatePolygon(Vector2[] points)
        {
            m_points = new List<Vector2>(points);
            List<int> triangles = new List<int>();

            /* first bit is simple: we need a list of integers from 0 to Points.Length-1 */
            int n = m_points.Count;
            // Fewer than three points cannot form a triangle, so an empty array is returned.
            if (n < 3)
                return triangles.ToArray();

            /* then we need to see if its clockwise or anti-clockwise */
            int[] V = new int[n];
            // A positive shoelace area means counterclockwise order; V is reversed otherwise so
            // that Snip's convexity test always sees counterclockwise corners.
            if (Area() > 0)
            {
                for (int v = 0; v < n; v++)
                    V[v] = v;
            }
            else
            {
                for (int v = 0; v < n; v++)
                    V[v] = (n - 1) - v;
            }


            int nv = n;
            // Failure guard: after 2 * nv attempts with no ear clipped, for example on
            // self-intersecting input, the triangles found so far are returned.
            int count = (2 * nv);
            int m = 0;
            for (int v = nv - 1; nv > 2; )
            {
                if ((count--) <= 0)
                    return triangles.ToArray();

                /* three consecutive vertices in current polygon, <u,v,w> */
                int u = v;
                // u, v and w are consecutive positions in V that wrap to 0 at nv; the next attempt
                // starts from this v.
                if (nv <= u)
                    u = 0;
                v = u + 1;
                if (nv <= v)
                    v = 0;
                int w = v + 1;
                if (nv <= w)
                    w = 0;

                if (Snip(u, v, w, nv, V))
                {
                    int a, b, c, s, t;
                    /* output Triangle */
                    a = V[u];
                    b = V[v];
                    c = V[w];
                    triangles.Add(a);
                    triangles.Add(b);
                    triangles.Add(c);
                    m++;
                    /* remove v from the remaining polygon */
                    for (s = v, t = v + 1; t < nv; s++, t++)
                        V[s] = V[t];
                    // v was shifted out of V above, so the remaining polygon shrinks by one vertex
                    // per triangle.
                    nv--;
                    /* resest error detection counter */
                    count = (2 * nv);
                }

            }
            // Reversing the flat list flips each triangle's winding, e.g. [0,1,2,0,2,3] becomes
            // [3,2,0,2,1,0].
            triangles.Reverse();
            return triangles.ToArray();
        }

        private static List<Vector2> m_points;

        private static float Area()
        {
            int n = m_points.Count;
            float A = 0.0f;

            int p = n - 1;
            // Shoelace sum where p trails q and starts at the last vertex, so the closing edge is
            // included; the unit square (0,0),(1,0),(1,1),(0,1) sums to 2, giving area 1.
            for (int q = 0; q < n; p = q++)
            {
                Vector2 pval = m_points[p];
                Vector2 qval = m_points[q];

                A += (pval.x * qval.y) - (qval.x * pval.y);
            }

            return (A * 0.5f);
        }

        private static bool Snip(int u, int v, int w, int n, int[] V)
        {
            int p;
            Vector2 A = m_points[V[u]];
            Vector2 B = m_points[V[v]];
            Vector2 C = m_points[V[w]];

            // The cross product of AB and AC must exceed epsilon; collinear or reflex corners are
            // not ears.
            if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
                return false;

            // Only the first n entries of V are still in the polygon; any of them inside the
            // candidate triangle blocks the clip.
            for (p = 0; p < n; p++)
            {
                if ((p == u) || (p == v) || (p == w))
                    continue;

                Vector2 P = m_points[V[p]];

                if (InsideTriangle(A, B, C, P))
                    return false;
            }

            return true;
        }

        private static bool InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
        {
            float ax = C.x - B.x;
            float ay = C.y - B.y;
            float bx = A.x - C.x;
            float by = A.y - C.y;
            float cx = B.x - A.x;
            float cy = B.y - A.y;
            float apx = P.x - A.x;
            float apy = P.y - A.y;
            float bpx = P.x - B.x;
            float bpy = P.y - B.y;
            float cpx = P.x - C.x;
            float cpy = P.y - C.y;

            float aCROSSbp = ax * bpy - ay * bpx;
            float cCROSSap = cx * apy - cy * apx;
            float bCROSScp = bx * cpy - by * cpx;

            // P counts as inside when it is on the left of or on every edge, so points lying
            // exactly on an edge also reject the ear.
            return (aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f);
        }
	}
}
