/*
 * Builds a flat, randomly triangulated colored grid of size.x by size.y units centered on the
 * origin. GetGridSize turns size and density into a point count per axis, GetPoint maps a grid
 * index to a local position, and GenerateMesh fills a ListMesh cell by cell. Each cell's color
 * mixes simplex noise over the cell indices, a per-triangle random value and a tint from the cell
 * center's distance to centerOffset. The ListMesh then replaces the target mesh and its bounds are
 * recalculated.
 */
using Gadgets;
using QuataTor;
using System.Linq;
using UnityEngine;

namespace Uurnog
{
    public class GridGenerator : MeshGeneratorBase
    {
        public Gradient gradient;
        public Gradient centerDistanceGradient; // Isn't performant
        public AnimationCurve centerDistanceCurve = AnimationCurve.Linear(0, 0, 10, 1); // Isn't performant

        public float noiseScale = 0.1f;
        public float noiseAmount = 0.5f;
        public float randomAmount = 0.5f;
        public Vector2 size = new Vector2(5, 5);
        public Vector2 density = Vector2.one;
        public Vector2 centerOffset;

        /// <summary>
        /// Returns the number of grid points per axis, at least 1. For example, size 5 and density
        /// 2 give 10 points, which makes 9 cells.
        /// </summary>
        public IntVector2 GetGridSize()
        {
            int width = Mathf.Max(Mathf.RoundToInt(size.x * density.x), 1);
            int height = Mathf.Max(Mathf.RoundToInt(size.y * density.y), 1);
            return new IntVector2(width, height);
        }

        /// <summary>
        /// Maps index 0…gridSize-1 linearly onto -size/2…size/2. With 5 points and size 5, index 2
        /// maps to 0 and index 4 maps to 2.5. A single point maps to 0, which avoids dividing by
        /// zero.
        /// </summary>
        public Vector2 GetPoint(Vector2 v, IntVector2 gridSize)
        {
            float vy = gridSize.y == 1 ? 0 : v.y / (gridSize.y - 1) * 2 - 1;
            float y = vy * (size.y / 2);

            float vx = gridSize.x == 1 ? 0 : v.x / (gridSize.x - 1) * 2 - 1;
            float x = vx * (size.x / 2);

            return new Vector2(x, y);
        }

        public override void GenerateMesh(Mesh mesh)
        {
            ListMesh autoList = new ListMesh();
            autoList.name = "Grid";
            // Index 0 is the only submesh. All triangles of every cell go into it.
            autoList.submeshes.Add(new ListMesh.Submesh(MeshTopology.Triangles, new int[0]));

            IntVector2 gridSize = GetGridSize();

            // Spaghetti but really annoying to do otherwise
            for (int y = 0; y < gridSize.y - 1; y++)
            {
                // Cells run from 0 to gridSize-2 on each axis, because each cell uses the point at
                // x+1 and y+1.
                for (int x = 0; x < gridSize.x - 1; x++)
                {
                    // Picks one of three cell layouts with equal odds. Below 0.333 the cell splits
                    // along a–d with separate vertices. From 0.333 to 0.667 it is mirrored along
                    // c–b. Otherwise it is four shared vertices split along a–d.
                    float type = Random.value;
                    // The noise is sampled at the integer cell indices scaled by noiseScale, not
                    // at world positions. Changing density therefore changes the noise pattern's
                    // size in units.
                    float n = Toolbox.RandomTools.Simplex(new Vector3(x, y, 0) * noiseScale,
                        Toolbox.RandomTools.BuiltinLookupTable.A) * noiseAmount;

                    Vector2 c = new Vector2(x, y);
                    Vector2 d = new Vector2(x + 1, y);
                    Vector2 a = new Vector2(x, y + 1);
                    Vector2 b = new Vector2(x + 1, y + 1);

                    // Uses the cell center (x+.5, y+.5) converted to local space. The gradient
                    // color then multiplies every triangle color in this cell.
                    Color centerDistance =
                        centerDistanceGradient.Evaluate(
                            centerDistanceCurve.Evaluate((GetPoint(new Vector2(x + .5f, y + .5f), gridSize) - centerOffset).magnitude)); // Isn't performant

                    // Two triangles
                    if (type < 0.667f)
                    {
                        if (type < 0.333f)
                        {
                            // Six sequential indices for six new vertices. The two triangles share
                            // no vertices, so each can hold its own flat color.
                            autoList.submeshes[0].indices.AddRange(Enumerable.Range(autoList.vertices.Count, 6));

                            // Left top
                            autoList.vertices.Add(GetPoint(c, gridSize));
                            autoList.vertices.Add(GetPoint(a, gridSize));
                            autoList.vertices.Add(GetPoint(d, gridSize));

                            // Right bottom
                            autoList.vertices.Add(GetPoint(b, gridSize));
                            autoList.vertices.Add(GetPoint(d, gridSize));
                            autoList.vertices.Add(GetPoint(a, gridSize));
                        }
                        else // Mirrored
                        {
                            autoList.submeshes[0].indices.AddRange(Enumerable.Range(autoList.vertices.Count, 6));

                            // Left Bottom
                            autoList.vertices.Add(GetPoint(d, gridSize));
                            autoList.vertices.Add(GetPoint(c, gridSize));
                            autoList.vertices.Add(GetPoint(b, gridSize));

                            // Right Top
                            autoList.vertices.Add(GetPoint(a, gridSize));
                            autoList.vertices.Add(GetPoint(b, gridSize));
                            autoList.vertices.Add(GetPoint(c, gridSize));
                        }

                        // Each triangle gets its own random offset added to the noise before
                        // sampling the gradient. This gives the two halves different colors. Each
                        // color is repeated three times so the colors list stays the same length
                        // as the vertices list.
                        float v = Random.value * randomAmount;
                        Color color = gradient.Evaluate(n + v) * centerDistance;
                        autoList.colors.AddRange(Enumerable.Repeat(color, 3));

                        v = Random.value * randomAmount;
                        color = gradient.Evaluate(n + v) * centerDistance;
                        autoList.colors.AddRange(Enumerable.Repeat(color, 3));
                    }
                    else
                    {
                        // Triangle strip style

                        int i = autoList.vertices.Count;

                        // Triangles
                        autoList.submeshes[0].indices.AddRange(new[]
                        {
                            i + 0, i + 2, i + 1, // Left lower
                            i + 3, i + 1, i + 2 // Right upper
                        });

                        // Vertices
                        autoList.vertices.Add(GetPoint(c, gridSize));
                        // Vertex order c, d, a, b matches the offsets i+0…i+3 in the index list
                        // above.
                        autoList.vertices.Add(GetPoint(d, gridSize));
                        autoList.vertices.Add(GetPoint(a, gridSize));
                        autoList.vertices.Add(GetPoint(b, gridSize));

                        // Colors
                        float v = Random.value * randomAmount;
                        // A single random offset is used here. All four shared vertices get the
                        // same color, so the whole quad is flat-colored.
                        Color color = gradient.Evaluate(n + v) * centerDistance;
                        autoList.colors.AddRange(Enumerable.Repeat(color, 4));
                    }
                }
            }

            // ReplaceMesh writes the collected lists into the target mesh. Bounds are then
            // recalculated from the new vertices.
            autoList.ReplaceMesh(mesh);
            mesh.RecalculateBounds();
        }
    }
}
