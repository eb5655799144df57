/*
 * Writes per-vertex sway data for a grass shader: uv holds a horizontal offset scaled by vertex
 * height, and uv2 holds a random phase plus a shared velocity.
 */
using QuataTor;
using UnityEngine;

namespace Uurnog
{
    public class GrassUV : MeshModifierBase
    {
        /// <summary>
        /// Evaluated at each vertex's local y. Its result multiplies the random amount, so a curve
        /// at 0 near the ground keeps base vertices still.
        /// </summary>
        public AnimationCurve localYToAmount; // Since the height will vary

        public float minAmount = .1f;
        public float maxAmount = .3f;
        public float amountMultiplier = 1;
        public float velocity = 1;
        [Range(0, 1)] public float maxPhase = 1;

        public override void ModifyMesh(Mesh mesh)
        {
            Vector3[] vertices = mesh.vertices;

            Vector2[] fromTo = new Vector2[vertices.Length];
            Vector2[] phaseVelocity = new Vector2[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                float amount = Random.Range(minAmount, maxAmount);

                // The sway is only along x. For example, amount 0.2, multiplier 1 and a curve
                // value of 0.5 give (0.1, 0).
                Vector2 ft = Vector2.right * amount * amountMultiplier * localYToAmount.Evaluate(vertices[i].y);
                // The phase is a random value from 0 to maxPhase·π. With maxPhase 1, vertices
                // start anywhere in half a cycle.
                float phase = Random.Range(0, maxPhase * Mathf.PI);

                fromTo[i] = ft;
                phaseVelocity[i] = new Vector2(phase, velocity);
            }

            mesh.uv = fromTo;
            mesh.uv2 = phaseVelocity;
        }
    }
}
