/*
 * Colors a mesh in vertical columns, using a rainbow gradient built from six colors. The mesh is
 * split into half-unit columns around xCenter. Each column gets a random strength, raised by how
 * many vertices it holds, and a gradient color picked by random and by column index. Each vertex
 * is then blended from its existing color toward its column color, by an amount that grows with
 * height.
 */
using QuataTor;
using System.Collections.Generic;
using UnityEngine;

namespace Uurnog
{
    public class RainbowGrowth : MeshModifierBase
    {
        public float xCenter;

        public float minAmount;
        public float maxAmount;
        public float lengthToAmount;

        /// <summary>
        /// Per-column values, created on a column's first vertex and reused for the rest of its
        /// vertices.
        /// </summary>
        private struct Column
        {
            public float amountMultiplier;
            public Color color;
        }

        public AnimationCurve heightToAmount = AnimationCurve.Linear(-2, -1, 2, 1);

        public Color colorA = Color.red;
        public Color colorB = Color.yellow;
        public Color colorC = Color.green;
        public Color colorD = Color.cyan;
        public Color colorE = Color.blue;
        public Color colorF = Color.magenta;
        public float xToColor;
        public float randomToColor = 1;

        public override void ModifyMesh(Mesh mesh)
        {
            Gradient gradient = new Gradient();

            GradientColorKey[] colorKeys = new[]
            {
                new GradientColorKey(colorA, 0), new GradientColorKey(colorB, 0.2f), new GradientColorKey(colorC, 0.4f),
                new GradientColorKey(colorD, 0.6f), new GradientColorKey(colorE, 0.8f), new GradientColorKey(colorF, 1)
            };
            GradientAlphaKey[] alphaKeys = new[]
                {new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1)};

            // Six color keys evenly spaced from 0 to 1 with full alpha, so the gradient runs
            // through the six colors in order.
            gradient.SetKeys(colorKeys, alphaKeys);


            // A first pass counts vertices per column. The second pass needs the full count when
            // it creates a column.
            Dictionary<int, int> widths = new Dictionary<int, int>(); // Amount of vertices per column
            Dictionary<int, Column> columns = new Dictionary<int, Column>();

            Vector3[] vertices = mesh.vertices;
            // The mesh needs one existing color per vertex, because the colors are blended rather
            // than replaced.
            Color[] colors = mesh.colors;

            for (int i = 0; i < vertices.Length; i++)
            {
                // The column index is the rounded offset from xCenter in half units. For example,
                // x − xCenter = 0.74 gives 1.48, which is column 1.
                int x = Mathf.RoundToInt((vertices[i].x - xCenter) * 2);

                if (!widths.ContainsKey(x))
                    widths.Add(x, 0);
                widths[x]++;
            }

            for (int i = 0; i < vertices.Length; i++)
            {
                int x = Mathf.RoundToInt((vertices[i].x - xCenter) * 2);

                Column column;
                if (!columns.ContainsKey(x))
                {
                    column = new Column();
                    // Adds widths × lengthToAmount / 100 to a random base. For example, a column
                    // of 20 vertices with lengthToAmount 5 adds 1, so taller columns color more
                    // strongly.
                    column.amountMultiplier = Random.Range(minAmount, maxAmount) +
                                                (widths[x] * (lengthToAmount / 100)); // Done statically since we recalculate on multiple occasions
                    // The sum is wrapped into 0–1 before sampling, so neighbouring columns step
                    // along the rainbow by xToColor and the colors cycle.
                    column.color = gradient.Evaluate(Toolbox.MathTools.Repeat(Random.value * randomToColor + x * xToColor, 1));
                    columns.Add(x, column);
                }
                else
                {
                    column = columns[x];
                }

                float growAmount = heightToAmount.Evaluate(vertices[i].y) * column.amountMultiplier;
                // Color.Lerp clamps the factor to 0–1. Vertices where the height curve is 0 or
                // negative keep their color, and high factors reach the full column color.
                colors[i] = Color.Lerp(colors[i], column.color, growAmount);
            }

            mesh.colors = colors;
        }

        /// <summary>
        /// Draws a unit-high line at xCenter in local space, the x that the column indices are
        /// measured from.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawLine(new Vector3(xCenter, 0, 0), new Vector3(xCenter, 1, 0));
        }
    }
}
