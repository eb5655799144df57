/*
 * Pushes each triangle corner outward along the bisector of its angle, so triangles swell by
 * roughly amount along their corners. Offsets are always computed from the unmodified vertex
 * array, so the order triangles are visited in does not change the result.
 */
using QuataTor;
using UnityEngine;

namespace Uurnog
{
    public class GrowTriangles : MeshModifierBase
    {
        public float amount = 1;

        public override void ModifyMesh(Mesh mesh)
        {
            Vector3[] inputVertices = mesh.vertices;
            // Writes go to a copy. Later triangles therefore still read the original positions of
            // vertices that an earlier triangle already moved.
            Vector3[] outputVertices = (Vector3[]) mesh.vertices.Clone();
            int[] triangles = mesh.triangles = mesh.triangles;

            for (int i = 0; i < triangles.Length; i += 3)
            {
                int a = triangles[i];
                int b = triangles[i + 1];
                int c = triangles[i + 2];

                // A vertex shared by several triangles receives one push per triangle. The pushes
                // add up, so shared vertices move further than isolated corners.
                Expand(ref outputVertices[a], inputVertices[a], inputVertices[b], inputVertices[c]);
                Expand(ref outputVertices[b], inputVertices[b], inputVertices[a], inputVertices[c]);
                Expand(ref outputVertices[c], inputVertices[c], inputVertices[a], inputVertices[b]);
            }

            mesh.vertices = outputVertices;
        }

        private void Expand(ref Vector3 newVector, Vector3 original, Vector3 connectedA, Vector3 connectedB)
        {
            // The offset averages the unit vectors that point from each neighbour to this corner.
            // At a right-angle corner at the origin with neighbours (1,0) and (0,1), the offset is
            // (-0.5,-0.5)·amount, a length of about 0.71·amount. Sharper corners move further.
            Vector3 towards =
                ((original - connectedA).normalized + (original - connectedB).normalized) /
                2 * amount; // Angle bisector of the angle

            newVector += towards;
        }
    }
}
