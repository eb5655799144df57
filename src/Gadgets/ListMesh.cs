/*
 * Mirrors a Unity Mesh in serializable lists so its data can be stored and edited outside the
 * engine type. The Mesh constructor copies every vertex attribute, the bounds and each submesh's
 * topology and indices; NewMesh and ReplaceMesh write the same data back. GetUVList gives numbered
 * access to the four UV channels as the live lists.
 */
using UnityEngine;

namespace Gadgets
{
    [System.Serializable]
    public class ListMesh
    {
        public string name;
        
        public System.Collections.Generic.List<Vector3> vertices;
        public System.Collections.Generic.List<Vector3> normals;
        public System.Collections.Generic.List<Color> colors;

        public System.Collections.Generic.List<Vector2> uvs;
        public System.Collections.Generic.List<Vector2> uv2s;
        public System.Collections.Generic.List<Vector2> uv3s;
        public System.Collections.Generic.List<Vector2> uv4s;

        public System.Collections.Generic.List<Vector4> tangents;

        public System.Collections.Generic.List<Submesh> submeshes;

        public Vector3 boundsCenter;
        public Vector3 boundsSize;

        public ListMesh()
        {
            name = "List Mesh";
            vertices = new System.Collections.Generic.List<Vector3>();
            normals = new System.Collections.Generic.List<Vector3>();
            colors = new System.Collections.Generic.List<Color>();
            uvs = new System.Collections.Generic.List<Vector2>();
            uv2s = new System.Collections.Generic.List<Vector2>();
            uv3s = new System.Collections.Generic.List<Vector2>();
            uv4s = new System.Collections.Generic.List<Vector2>();
            tangents = new System.Collections.Generic.List<Vector4>();
            submeshes = new System.Collections.Generic.List<Submesh>();

            // Vector2 values convert to Vector3 with z = 0, so the default bounds are centered at
            // the origin with size (1, 1, 0).
            boundsCenter = Vector2.zero;
            boundsSize = Vector2.one;
        }

        public ListMesh(Mesh mesh)
        {
            name = mesh.name;
            vertices = new System.Collections.Generic.List<Vector3>(mesh.vertices);
            normals = new System.Collections.Generic.List<Vector3>(mesh.normals);
            colors = new System.Collections.Generic.List<Color>(mesh.colors);
            uvs = new System.Collections.Generic.List<Vector2>(mesh.uv);
            uv2s = new System.Collections.Generic.List<Vector2>(mesh.uv2);
            uv3s = new System.Collections.Generic.List<Vector2>(mesh.uv3);
            uv4s = new System.Collections.Generic.List<Vector2>(mesh.uv4);
            tangents = new System.Collections.Generic.List<Vector4>(mesh.tangents);

            boundsCenter = mesh.bounds.center;
            boundsSize = mesh.bounds.size;

            // The list is filled with nulls first so that each submesh can be assigned by index;
            // GetIndices returns the index array of submesh i.
            submeshes = new System.Collections.Generic.List<Submesh>(new Submesh[mesh.subMeshCount]);
            for (int i = 0; i < mesh.subMeshCount; i++)
            {
                submeshes[i] = new Submesh(mesh.GetTopology(i), mesh.GetIndices(i));
            }
        }


        public Mesh NewMesh()
        {
            Mesh mesh = new Mesh();
            // Returns a new Mesh that ReplaceMesh has filled.
            ReplaceMesh(mesh);

            return mesh;
        }

        public void ReplaceMesh(Mesh mesh)
        {
            // Clearing first drops the old vertex and index data, so a vertex array of a different
            // length does not clash with existing attributes or triangles.
            mesh.Clear();
            mesh.name = name;
            // Vertices are assigned before the other attributes because Unity checks the length of
            // each non-empty attribute array against the vertex count.
            mesh.vertices = vertices.ToArray();
            mesh.normals = normals.ToArray();
            mesh.colors = colors.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.uv2 = uv2s.ToArray();
            mesh.uv3 = uv3s.ToArray();
            mesh.uv4 = uv4s.ToArray();
            mesh.tangents = tangents.ToArray();
            
            // subMeshCount is set before SetIndices so that each index i is in range; the indices
            // must refer to vertices that are already assigned.
            mesh.subMeshCount = submeshes.Count;
            for (int i = 0; i < submeshes.Count; i++)
            {
                mesh.SetIndices(submeshes[i].indices.ToArray(), submeshes[i].topology, i);
            }

            // Bounds are written last because assigning vertices and indices recalculates the mesh
            // bounds, which would otherwise replace the stored ones.
            Bounds bounds = new Bounds();
            bounds.center = boundsCenter;
            bounds.size = boundsSize;

            mesh.bounds = bounds;
        }

        //实用方法:
        public System.Collections.Generic.List<Vector2> GetUVList(int index)
        {
            // 支持4个UV
            if (index == 1)
            {
                // Channel numbers start at 1: 1 is uv, and 2 to 4 are uv2 to uv4. The list itself
                // is returned, so changes to it change this ListMesh.
                return uvs;
            }
            else if (index == 2)
            {
                return uv2s;
            }
            else if (index == 3)
            {
                return uv3s;
            }
            else if (index == 4)
            {
                return uv4s;
            }

            // Any other number logs an error and yields null, so callers must check the result
            // before use.
            Debug.LogError("Invalid UV index!");
            return null;
        }

        //子类
        [System.Serializable]
        public class Submesh
        {
            public MeshTopology topology;
            public System.Collections.Generic.List<int> indices;

            /// <summary>
            /// The parameterless constructor leaves indices null until serialization or the caller
            /// fills it.
            /// </summary>
            public Submesh()
            { }

            /// <summary>
            /// Copies the indices into a new list, so later edits to this list leave the source
            /// sequence unchanged.
            /// </summary>
            public Submesh(MeshTopology topology, System.Collections.Generic.IEnumerable<int> indices)
            {
                this.topology = topology;
                this.indices = new System.Collections.Generic.List<int>(indices);
            }
        }
    }
}
