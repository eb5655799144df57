/*
 * Sets the same (u, v) as the first UV of every vertex.
 */
using QuataTor;
using UnityEngine;

namespace Uurnog
{
    public class StaticUV : MeshModifierBase
    {
        public float u;
        public float v;

        public override void ModifyMesh(Mesh mesh)
        {
            Vector3[] vertices = mesh.vertices;
            Vector2[] uvs = new Vector2[vertices.Length];

            for (int i = 0; i < vertices.Length; i++)
            {
                uvs[i] = new Vector2(u, v);
            }

            mesh.uv = uvs;
        }
    }
}
