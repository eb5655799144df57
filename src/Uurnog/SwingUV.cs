/*
 * Writes per-vertex swing data for a shader, computed per half-unit column around xCenter. uv
 * holds a position within the column and the height, uv2 holds a height-based amount and a column
 * phase, and uv3.x holds a column speed. Phase and speed come from hashing the column index, so
 * they depend only on vertex positions and repeat identically on every run.
 */
using QuataTor;
using UnityEngine;

namespace Uurnog
{
    public class SwingUV : MeshModifierBase
    {
        public float xCenter;
        public AnimationCurve heightToAmount = AnimationCurve.Linear(-2, -1, 2, 1);
        public float fromSpeed = 8;
        public float toSpeed = 12;

        public override void ModifyMesh(Mesh mesh)
        {
            Vector3[] vertices = mesh.vertices;

            Vector2[] uvs = new Vector2[vertices.Length];
            Vector2[] amountPhase = new Vector2[vertices.Length];
            Vector2[] speed = new Vector2[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                // The column index is the rounded offset from xCenter in half units. Vertices in
                // the same column share their phase and speed.
                int x = Mathf.RoundToInt((vertices[i].x - xCenter) * 2);

                // uv.x is the fractional part of x·2 + xCenter, shifted and halved into
                // −0.25…0.25. uv.y is the raw local height.
                uvs[i] = new Vector2((Mathf.Repeat(vertices[i].x * 2 + xCenter, 1) - .5f) / 2, vertices[i].y);

                // Maps the whole int range of the hash onto 0…1, then onto 0…2π.
                float phase = Mathf.InverseLerp(int.MinValue, int.MaxValue, (float)HashTools.JenkinsHash(x)) *
                              Mathf.PI * 2;
                float amount = heightToAmount.Evaluate(vertices[i].y);
                amountPhase[i] = new Vector2(amount, phase);

                // Computed like the phase but hashed from x + 953. The result is lerped between
                // fromSpeed and toSpeed, for example 8 to 12 with the defaults.
                float sp = Mathf.Lerp(fromSpeed, toSpeed, Mathf.InverseLerp(int.MinValue, int.MaxValue, (float)HashTools.JenkinsHash(x + 953)));
                speed[i] = new Vector2(sp, 0);
            }

            mesh.uv = uvs;
            mesh.uv2 = amountPhase;
            mesh.uv3 = speed;
        }

        /// <summary>
        /// Draws a unit-high line at xCenter in local space, the x that columns are measured from.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawLine(new Vector3(xCenter, 0, 0), new Vector3(xCenter, 1, 0));
        }
    }
}
