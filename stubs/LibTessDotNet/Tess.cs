// Stand-in for the LibTessDotNet library: a small tessellator of its own (horizontal slab decomposition).
using System;
using System.Collections.Generic;

namespace LibTessDotNet
{
    /// <summary>
    /// Fills the area enclosed by the added contours with triangles. The plane is cut into
    /// horizontal slabs at every vertex height and at every height where two edges cross, so no
    /// two edges cross inside a slab. In each slab the edges are ordered from left to right and
    /// the winding number between neighbours says which gaps are inside; each inside gap is a
    /// trapezoid, and a trapezoid whose left and right edges stay the same over several slabs is
    /// kept whole. Each trapezoid gives one or two triangles, so the triangles cover exactly the
    /// inside area and never overlap. Contours may hold holes, touch at single vertices, share
    /// edges and cross each other or themselves.
    /// Output vertices are the contour vertices, the crossing points, and the points where a
    /// trapezoid's top or bottom meets its side edges. Triangles come out clockwise in x/y with
    /// y up. After Tessellate the contours are consumed, so the next call starts empty.
    /// </summary>
    public class Tess
    {
        private struct Edge
        {
            // Lower and upper end; y0 < y1.
            public double x0;
            public double y0;
            public double x1;
            public double y1;
            // +1 when the contour runs upward along the edge, -1 downward.
            public int winding;
        }

        private class Trapezoid
        {
            public int left;
            public int right;
            public double bottom;
            public double top;
        }

        private readonly List<ContourVertex[]> contours = new List<ContourVertex[]>();
        private ContourVertex[] vertices = new ContourVertex[0];
        private int[] elements = new int[0];
        private int elementCount;

        private List<Edge> edges;
        private List<ContourVertex> outputVertices;
        private Dictionary<long, int> outputVertexIndices;
        private List<int> outputElements;

        public ContourVertex[] Vertices
        {
            get { return vertices; }
        }

        /// <summary>
        /// Three indices into Vertices per triangle.
        /// </summary>
        public int[] Elements
        {
            get { return elements; }
        }

        /// <summary>
        /// Number of triangles.
        /// </summary>
        public int ElementCount
        {
            get { return elementCount; }
        }

        /// <summary>
        /// Clockwise and CounterClockwise reverse the contour when its signed area (x right,
        /// y up) has the other sign; Original keeps it. Orientation matters for the winding
        /// rules other than EvenOdd.
        /// </summary>
        public void AddContour(ContourVertex[] vertices, ContourOrientation forceOrientation)
        {
            ContourVertex[] contour = (ContourVertex[])vertices.Clone();

            if (forceOrientation != ContourOrientation.Original)
            {
                double area = SignedArea(contour);
                bool reverse = forceOrientation == ContourOrientation.CounterClockwise ? area < 0.0 : area > 0.0;
                if (reverse)
                {
                    Array.Reverse(contour);
                }
            }

            contours.Add(contour);
        }

        /// <summary>
        /// Only triangles are made: elementType must be Polygons and polySize 3.
        /// </summary>
        public void Tessellate(WindingRule windingRule, ElementType elementType, int polySize)
        {
            if (elementType != ElementType.Polygons || polySize != 3)
            {
                contours.Clear();
                throw new ArgumentException("This tessellator makes triangles only (ElementType.Polygons, polySize 3).");
            }

            edges = new List<Edge>();
            outputVertices = new List<ContourVertex>();
            outputVertexIndices = new Dictionary<long, int>();
            outputElements = new List<int>();

            List<double> heights = new List<double>();
            CollectEdges(heights);
            CollectCrossingHeights(heights);

            heights.Sort();
            List<double> slabLines = new List<double>();
            for (int i = 0; i < heights.Count; i++)
            {
                if (slabLines.Count == 0 || heights[i] != slabLines[slabLines.Count - 1])
                {
                    slabLines.Add(heights[i]);
                }
            }

            SweepSlabs(slabLines, windingRule);

            vertices = outputVertices.ToArray();
            elements = outputElements.ToArray();
            elementCount = elements.Length / 3;

            contours.Clear();
            edges = null;
            outputVertices = null;
            outputVertexIndices = null;
            outputElements = null;
        }

        private static double SignedArea(ContourVertex[] contour)
        {
            double area = 0.0;
            for (int i = 0; i < contour.Length; i++)
            {
                Vec3 a = contour[i].Position;
                Vec3 b = contour[(i + 1) % contour.Length].Position;
                area += (double)a.X * b.Y - (double)b.X * a.Y;
            }
            return area / 2.0;
        }

        /// <summary>
        /// Horizontal edges bound no slab and are left out; their ends are still the ends of the
        /// neighbouring edges.
        /// </summary>
        private void CollectEdges(List<double> heights)
        {
            for (int c = 0; c < contours.Count; c++)
            {
                ContourVertex[] contour = contours[c];
                for (int i = 0; i < contour.Length; i++)
                {
                    Vec3 a = contour[i].Position;
                    Vec3 b = contour[(i + 1) % contour.Length].Position;
                    heights.Add(a.Y);

                    if (a.Y == b.Y)
                    {
                        continue;
                    }

                    Edge edge = new Edge();
                    if (a.Y < b.Y)
                    {
                        edge.x0 = a.X; edge.y0 = a.Y; edge.x1 = b.X; edge.y1 = b.Y;
                        edge.winding = 1;
                    }
                    else
                    {
                        edge.x0 = b.X; edge.y0 = b.Y; edge.x1 = a.X; edge.y1 = a.Y;
                        edge.winding = -1;
                    }
                    edges.Add(edge);
                }
            }
        }

        /// <summary>
        /// Adds the height of every point where two edges cross inside both of them. Touching at
        /// an end and running along each other need nothing, since vertex heights are slab lines
        /// already.
        /// </summary>
        private void CollectCrossingHeights(List<double> heights)
        {
            int[] order = SortedByBottom();
            List<int> active = new List<int>();

            for (int k = 0; k < order.Length; k++)
            {
                Edge e = edges[order[k]];

                active.RemoveAll(i => edges[i].y1 <= e.y0);

                for (int j = 0; j < active.Count; j++)
                {
                    double y;
                    if (TryCross(edges[active[j]], e, out y))
                    {
                        heights.Add(y);
                    }
                }

                active.Add(order[k]);
            }
        }

        private static bool TryCross(Edge a, Edge b, out double y)
        {
            y = 0.0;

            double d1 = Orient(a.x0, a.y0, a.x1, a.y1, b.x0, b.y0);
            double d2 = Orient(a.x0, a.y0, a.x1, a.y1, b.x1, b.y1);
            if ((d1 <= 0.0 && d2 <= 0.0) || (d1 >= 0.0 && d2 >= 0.0))
            {
                return false;
            }

            double d3 = Orient(b.x0, b.y0, b.x1, b.y1, a.x0, a.y0);
            double d4 = Orient(b.x0, b.y0, b.x1, b.y1, a.x1, a.y1);
            if ((d3 <= 0.0 && d4 <= 0.0) || (d3 >= 0.0 && d4 >= 0.0))
            {
                return false;
            }

            double t = d3 / (d3 - d4);
            y = a.y0 + t * (a.y1 - a.y0);
            // Rounding can put the point on or past an end; such a height adds nothing.
            return y > Math.Max(a.y0, b.y0) && y < Math.Min(a.y1, b.y1);
        }

        private static double Orient(double ax, double ay, double bx, double by, double cx, double cy)
        {
            return (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);
        }

        private int[] SortedByBottom()
        {
            int[] order = new int[edges.Count];
            for (int i = 0; i < order.Length; i++)
            {
                order[i] = i;
            }
            Array.Sort(order, (a, b) => edges[a].y0.CompareTo(edges[b].y0));
            return order;
        }

        /// <summary>
        /// x of the edge at height y; the ends give their own x exactly, so points shared by
        /// neighbouring triangles are equal.
        /// </summary>
        private double XAt(int edgeIndex, double y)
        {
            Edge e = edges[edgeIndex];
            if (y == e.y0)
            {
                return e.x0;
            }
            if (y == e.y1)
            {
                return e.x1;
            }
            return e.x0 + (y - e.y0) * (e.x1 - e.x0) / (e.y1 - e.y0);
        }

        private static bool IsInside(WindingRule windingRule, int winding)
        {
            switch (windingRule)
            {
                case WindingRule.EvenOdd:
                    return (winding & 1) != 0;
                case WindingRule.NonZero:
                    return winding != 0;
                case WindingRule.Positive:
                    return winding > 0;
                case WindingRule.Negative:
                    return winding < 0;
                case WindingRule.AbsGeqTwo:
                    return winding >= 2 || winding <= -2;
            }
            return false;
        }

        private void SweepSlabs(List<double> slabLines, WindingRule windingRule)
        {
            int[] order = SortedByBottom();
            int next = 0;
            List<int> active = new List<int>();
            Dictionary<long, Trapezoid> open = new Dictionary<long, Trapezoid>();

            for (int s = 0; s + 1 < slabLines.Count; s++)
            {
                double bottom = slabLines[s];
                double top = slabLines[s + 1];
                double middle = (bottom + top) / 2.0;

                active.RemoveAll(i => edges[i].y1 <= bottom);
                while (next < order.Length && edges[order[next]].y0 <= bottom)
                {
                    active.Add(order[next]);
                    next++;
                }

                // No two edges cross inside the slab, so their order at mid-height holds for the
                // whole slab.
                int count = active.Count;
                double[] keys = new double[count];
                int[] sorted = active.ToArray();
                for (int i = 0; i < count; i++)
                {
                    keys[i] = XAt(sorted[i], middle);
                }
                Array.Sort(keys, sorted);

                Dictionary<long, Trapezoid> stillOpen = new Dictionary<long, Trapezoid>();
                int winding = 0;
                int runStart = -1;
                for (int i = 0; i < count; i++)
                {
                    bool wasInside = IsInside(windingRule, winding);
                    winding += edges[sorted[i]].winding;
                    bool isInside = IsInside(windingRule, winding);

                    if (!wasInside && isInside)
                    {
                        runStart = sorted[i];
                    }
                    else if (wasInside && !isInside)
                    {
                        long key = (long)runStart * edges.Count + sorted[i];
                        Trapezoid trapezoid;
                        if (open.TryGetValue(key, out trapezoid))
                        {
                            open.Remove(key);
                            trapezoid.top = top;
                        }
                        else
                        {
                            trapezoid = new Trapezoid { left = runStart, right = sorted[i], bottom = bottom, top = top };
                        }
                        stillOpen[key] = trapezoid;
                    }
                }

                foreach (Trapezoid trapezoid in open.Values)
                {
                    EmitTrapezoid(trapezoid);
                }
                open = stillOpen;
            }

            foreach (Trapezoid trapezoid in open.Values)
            {
                EmitTrapezoid(trapezoid);
            }
        }

        private void EmitTrapezoid(Trapezoid trapezoid)
        {
            double bottomLeft = XAt(trapezoid.left, trapezoid.bottom);
            double bottomRight = XAt(trapezoid.right, trapezoid.bottom);
            double topLeft = XAt(trapezoid.left, trapezoid.top);
            double topRight = XAt(trapezoid.right, trapezoid.top);

            // Edges that meet at a slab line can come out a hair in the wrong order after
            // rounding; they are taken to meet there.
            if (bottomLeft > bottomRight)
            {
                bottomLeft = bottomRight = (bottomLeft + bottomRight) / 2.0;
            }
            if (topLeft > topRight)
            {
                topLeft = topRight = (topLeft + topRight) / 2.0;
            }

            int bl = GetOutputVertex(bottomLeft, trapezoid.bottom);
            int br = GetOutputVertex(bottomRight, trapezoid.bottom);
            int tl = GetOutputVertex(topLeft, trapezoid.top);
            int tr = GetOutputVertex(topRight, trapezoid.top);

            if (bl != br)
            {
                AddTriangle(bl, tl, br);
            }
            if (tl != tr)
            {
                AddTriangle(tl, tr, br);
            }
        }

        /// <summary>
        /// Triangles that collapse to a line once the positions are stored as floats are
        /// dropped.
        /// </summary>
        private void AddTriangle(int a, int b, int c)
        {
            if (a == b || b == c || c == a)
            {
                return;
            }

            outputElements.Add(a);
            outputElements.Add(b);
            outputElements.Add(c);
        }

        private int GetOutputVertex(double x, double y)
        {
            // Adding 0 turns -0 into 0, so both give one vertex.
            float fx = (float)x + 0f;
            float fy = (float)y + 0f;
            long key = ((long)BitConverter.SingleToInt32Bits(fx) << 32) | (uint)BitConverter.SingleToInt32Bits(fy);

            int index;
            if (!outputVertexIndices.TryGetValue(key, out index))
            {
                index = outputVertices.Count;
                ContourVertex vertex = new ContourVertex();
                vertex.Position = new Vec3 { X = fx, Y = fy, Z = 0f };
                outputVertices.Add(vertex);
                outputVertexIndices.Add(key, index);
            }
            return index;
        }
    }
}
