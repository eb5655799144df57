/*
 * Writes per-vertex sway data for a leaf shader. uv holds an offset in a random direction with a
 * random length, and uv2 holds a random phase plus a shared velocity.
 */
using QuataTor;
using UnityEngine;

namespace Uurnog
{
    public class LeavesUV : MeshModifierBase
    {
        public float minAmount = .1f;
        public float maxAmount = .3f;
        public float amountMultiplier = 1;
        public float velocity = 1;

        public override void ModifyMesh(Mesh mesh)
        {
            Vector3[] vertices = mesh.vertices;

            Vector2[] fromTo = new Vector2[vertices.Length];
            Vector2[] phaseVelocity = new Vector2[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                // The normalized random point gives a random direction, and the range scales it.
                // For example, amount 0.2 with multiplier 2 gives an offset of length 0.4 in any
                // direction.
                Vector2 ft = Random.insideUnitCircle.normalized * Random.Range(minAmount, maxAmount) *
                              amountMultiplier;
                // The phase spans 0 to π, so vertices start at random points within half a cycle.
                float phase = Random.Range(0, Mathf.PI);

                fromTo[i] = ft;
                phaseVelocity[i] = new Vector2(phase, velocity);
            }

            mesh.uv = fromTo;
            mesh.uv2 = phaseVelocity;
        }
    }
}
