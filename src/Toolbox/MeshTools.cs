/*
 * Rewrites Unity Mesh data in place: it copies every vertex channel to another mesh, reverses
 * winding and normals, groups connected vertices, drops vertices while remapping indices, and
 * builds tangents from positions, UVs and normals. Both removal methods follow one pattern: mark
 * vertices, build a negative offset for each old index, add that offset to every submesh index,
 * then delete the marked entries from each per-vertex channel so all channels stay aligned. The
 * private Submesh class holds an editable copy of one submesh for RemoveVertices. SolveTangents
 * sums per-triangle directions through SolveTriangle, then normalizes them per vertex.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Toolbox
{
	/// <summary>
	/// Replicate of Mesh functions with added functionality.
	/// </summary>
	public static class MeshTools
	{
		/// <summary>
		/// Editable copy of one submesh's indices plus its topology, so primitives can be removed
		/// with List.RemoveAt before being written back.
		/// </summary>
		private class Submesh
		{
			public MeshTopology topology;
			public List<int> indices;
			/// <summary>
			/// Number of indices in one primitive, used as the stride when walking and removing
			/// primitives.
			/// </summary>
			public int indiceSize;

			public Submesh(MeshTopology topology, int[] indices)
			{
				this.topology = topology;
				this.indices = new List<int>(indices);

				if (topology == MeshTopology.Points) indiceSize = 1;
				if (topology == MeshTopology.Lines) indiceSize = 2;
				if (topology == MeshTopology.Triangles) indiceSize = 3;
				if (topology == MeshTopology.Quads) indiceSize = 4;
				// A line strip is treated as a single primitive covering all of its indices, so it
				// is kept or removed as a whole.
				if (topology == MeshTopology.LineStrip) indiceSize = indices.Length;
			}
		}

		/// <summary>
		/// Copy a mesh and all its vertex data to another mesh.
		/// </summary>
		public static void CopyMeshData(this Mesh source, Mesh destination, bool copyName = true)
		{
			// Clearing first drops the old index buffers, so assigning a vertex array of a
			// different length cannot conflict with indices that are out of range.
			destination.Clear();
			// Vertices must be set before SetIndices, which checks indices against the current
			// vertex count.
			destination.vertices = source.vertices;
			destination.subMeshCount = source.subMeshCount;

			for (int i = 0; i < destination.subMeshCount; i++)
			{
				destination.SetIndices(source.GetIndices(i), source.GetTopology(i), i);
			}

			destination.uv = source.uv;
			destination.uv2 = source.uv2;
			destination.uv3 = source.uv3;
			destination.uv4 = source.uv4;
			destination.normals = source.normals;
			destination.colors = source.colors;
			destination.tangents = source.tangents;
			destination.bindposes = source.bindposes;
			destination.boneWeights = source.boneWeights;
			// Bounds are copied after SetIndices, which recalculates bounds by default, so the
			// source bounds are the ones kept.
			destination.bounds = source.bounds;

			if (copyName) destination.name = source.name;
		}

		/// <summary>
		/// Flipps the normals and makes the mesh visible from the oposite direction.
		/// </summary>
		public static void FlipNormals(Mesh mesh)
		{
			// Invert normals
			Vector3[] normals = mesh.normals;
			for (int i = 0; i < normals.Length; i++)
			{
				normals[i] = -normals[i];
			}
			// The normals getter returns a copy, so the inverted array has to be assigned back.
			mesh.normals = normals;

			// Only triangle and quad submeshes are reordered; points and lines have no facing
			// side.
			for (int m = 0; m < mesh.subMeshCount; m++)
			{
				MeshTopology topology = mesh.GetTopology(m);

				// Recalculate triangle formation
				if (topology == MeshTopology.Triangles || topology == MeshTopology.Quads)
				{
					int[] indices = mesh.GetIndices(m);
					for (int i = 0; i < indices.Length; i += topology == MeshTopology.Triangles ? 3 : 4)
					{
						// Swapping the first and third index reverses the winding: (a,b,c) becomes
						// (c,b,a), and (a,b,c,d) becomes (c,b,a,d), a rotation of (a,d,c,b).
						int x = indices[i];
						indices[i] = indices[i + 2];
						indices[i + 2] = x;
					}
					mesh.SetIndices(indices, topology, m);
				}
			}
		}

		/// <summary>
		/// Get all connected vert groups. This doesn't include lone verts that are not part of a mesh.
		/// </summary>
		public static HashSet<HashSet<int>> GetConnectedGroups(int[] triangles)
		{
			// Maps each vertex to its group set; every vertex of one group points at the same set
			// instance.
			Dictionary<int, HashSet<int>> dict = new Dictionary<int, HashSet<int>>();

			// Reads the array as triangles, so its length is expected to be a multiple of 3.
			for (int i = 0; i < triangles.Length; i += 3)
			{
				// Get HashSets of already merged groups, if any
				var group012 = new HashSet<int>[]
				{
					dict.ContainsKey(triangles[i]) ? dict[triangles[i]] : null,
					dict.ContainsKey(triangles[i + 1]) ? dict[triangles[i + 1]] : null,
					dict.ContainsKey(triangles[i + 2]) ? dict[triangles[i + 2]] : null
				};

				// Create new HashSet and merge it with all yet unmerged groups to it
				var newGroup = new HashSet<int>();
				for (int j = 0; j < group012.Length; j++)
				{
					if (group012[j] != null)
					{
						newGroup.UnionWith(group012[j]);
					}
				}

				// Add the new verts
				newGroup.Add(triangles[i]);
				newGroup.Add(triangles[i + 1]);
				newGroup.Add(triangles[i + 2]);

				// Apply the new group to all related verts
				dict[triangles[i]] = newGroup;
				dict[triangles[i + 1]] = newGroup;
				dict[triangles[i + 2]] = newGroup;

				// Repair verts that were related to an already existing group
				for (int j = 0; j < group012.Length; j++)
				{
					if (group012[j] != null)
					{
						// Any vertex still pointing at an old group set is redirected to the
						// merged set. Example: after [0,1,2] and [3,4,5] there are two groups; a
						// third triangle [2,3,6] merges them into {0..6}.
						dict = dict.ToDictionary(kvp => kvp.Key, kvp => kvp.Value == group012[j] ? newGroup : kvp.Value);
					}
				}
			}

			// Add all unique groups to the set
			HashSet<HashSet<int>> returnSet = new HashSet<HashSet<int>>();
			foreach (HashSet<int> set in dict.Values)
			{
				// HashSet uses reference equality for the inner sets here, so each shared group
				// instance is added once.
				returnSet.Add(set);
			}

			return returnSet;
		}

		/// <summary>
		/// Remove all vertices that are not part of any triangle.
		/// </summary>
		public static void RemoveUnusedVertices(Mesh mesh)
		{
			// True for each vertex that is referenced by any submesh index, whatever its topology.
			bool[] vertexFlags = new bool[mesh.vertices.Length];
			int[] newIndexPositions = new int[vertexFlags.Length];
			int shiftedIndex = 0;

			List<Vector3> vertices = new List<Vector3>(mesh.vertices);
			List<Vector2> uv = new List<Vector2>(mesh.uv);
			List<Vector2> uv2 = new List<Vector2>(mesh.uv2);
			List<Vector2> uv3 = new List<Vector2>(mesh.uv3);
			List<Vector2> uv4 = new List<Vector2>(mesh.uv4);
			List<Vector3> normals = new List<Vector3>(mesh.normals);
			List<Vector4> tangents = new List<Vector4>(mesh.tangents);
			List<Color> colors = new List<Color>(mesh.colors);
			List<Matrix4x4> bindposes = new List<Matrix4x4>(mesh.bindposes);
			List<BoneWeight> boneWeights = new List<BoneWeight>(mesh.boneWeights);

			// Identify vertices that are not part of any triangle
			for (int m = 0; m < mesh.subMeshCount; m++)
			{
				int[] indices = mesh.GetIndices(m);

				// Mark up used vertice
				for (int i = 0; i < indices.Length; i++)
				{
					vertexFlags[indices[i]] = true;
				}
			}

			// Builds a running negative offset. Example: with vertices 1 and 3 unused out of 0..4,
			// the offsets are [0,-1,-1,-2,-2], so index 4 becomes 2 and index 2 becomes 1.
			for (int i = 0; i < newIndexPositions.Length; i++)
			{
				// Count up downshifting
				if (vertexFlags[i] == false) shiftedIndex--;
				// Set new vert id to be deducted from triangles
				newIndexPositions[i] = shiftedIndex;
			}

			// Translate triangles
			for (int m = 0; m < mesh.subMeshCount; m++)
			{
				int[] indices = mesh.GetIndices(m);
				for (int i = 0; i < indices.Length; i++)
				{
					indices[i] += newIndexPositions[indices[i]];
				}
				mesh.SetIndices(indices, mesh.GetTopology(m), m);
			}

			// Remove verts in mesh
			for (int i = vertices.Count - 1; i >= 0; i--)
			{
				if (vertexFlags[i] == true) continue;
				vertices.RemoveAt(i);
				// An empty channel stays empty; a channel that has entries is taken to have one
				// per vertex.
				if (uv.Count != 0) uv.RemoveAt(i);
				if (uv2.Count != 0) uv2.RemoveAt(i);
				if (uv3.Count != 0) uv3.RemoveAt(i);
				if (uv4.Count != 0) uv4.RemoveAt(i);
				if (normals.Count != 0) normals.RemoveAt(i);
				if (tangents.Count != 0) tangents.RemoveAt(i);
				if (colors.Count != 0) colors.RemoveAt(i);
				if (boneWeights.Count != 0) boneWeights.RemoveAt(i);
			}

			mesh.vertices = vertices.ToArray();
			mesh.uv = uv.ToArray();
			mesh.uv2 = uv2.ToArray();
			mesh.uv3 = uv3.ToArray();
			mesh.uv4 = uv4.ToArray();
			mesh.normals = normals.ToArray();
			mesh.tangents = tangents.ToArray();
			mesh.colors = colors.ToArray();
			// Bindposes are per bone, not per vertex, so they are written back unchanged.
			mesh.bindposes = bindposes.ToArray();
			mesh.boneWeights = boneWeights.ToArray();
		}

		/// <summary>
		/// Remove vertex attributes from the mesh minimisind vertexing.
		/// </summary>
		/// <param name="removeFlags">Set 'true' for vertices to remove. </param>
		/// <param name="removeConnectedVertices">If true, removing a vertice will remove all of its connected triangles.</param>
		public static void RemoveVertices(Mesh mesh, bool[] removeFlags, bool removeConnectedVertices)
		{
			List<Vector3> vertices = new List<Vector3>(mesh.vertices);
			// A channel is kept only if it has one entry per vertex; any other channel is dropped
			// when the mesh is cleared below.
			List<Vector3> normals = mesh.normals.Length == mesh.vertices.Length ? new List<Vector3>(mesh.normals) : null;
			List<Color> colors = mesh.colors.Length == mesh.vertices.Length ? new List<Color>(mesh.colors) : null;
			List<Vector4> tangents = mesh.tangents.Length == mesh.vertices.Length ? new List<Vector4>(mesh.tangents) : null;
			List<Vector2> uv = mesh.uv.Length == mesh.vertices.Length ? new List<Vector2>(mesh.uv) : null;
			List<Vector2> uv2 = mesh.uv2.Length == mesh.vertices.Length ? new List<Vector2>(mesh.uv2) : null;
			List<Vector2> uv3 = mesh.uv3.Length == mesh.vertices.Length ? new List<Vector2>(mesh.uv3) : null;
			List<Vector2> uv4 = mesh.uv4.Length == mesh.vertices.Length ? new List<Vector2>(mesh.uv4) : null;
			List<BoneWeight> boneWeights = mesh.boneWeights.Length == mesh.vertices.Length ? new List<BoneWeight>(mesh.boneWeights) : null;
			Matrix4x4[] bindposes = mesh.bindposes;

			int subMeshCount = mesh.subMeshCount;
			Submesh[] submeshes = new Submesh[subMeshCount];
			for (int i = 0; i < subMeshCount; i++)
			{
				submeshes[i] = new Submesh(mesh.GetTopology(i), mesh.GetIndices(i));
			}

			// Number of index references to each vertex, counted across all submeshes.
			int[] connectedVertCount = new int[vertices.Count];

			// Check how many connected vertices contribute to vertex count
			for (int m = 0; m < subMeshCount; m++)
			{
				Submesh submesh = submeshes[m];
				for (int i = 0; i < submesh.indices.Count; i++)
				{
					connectedVertCount[submesh.indices[i]]++;
				}
			}

			// Substract the vertex counter until all vertices are removed from every triangle
			for (int m = 0; m < subMeshCount; m++)
			{
				Submesh submesh = submeshes[m];
				// The index advances only when a primitive is kept, because RemoveAt shifts the
				// next primitive into position i.
				for (int i = 0; i < submesh.indices.Count;)
				{
					bool remove = false;
					for (int j = 0; j < submesh.indiceSize; j++)
					{
						// With removeConnectedVertices true, a primitive goes if any of its
						// vertices is flagged; with it false, only if all of them are. Example:
						// triangle (0,1,2) with only vertex 1 flagged is removed in the first mode
						// and kept in the second.
						if (removeConnectedVertices && removeFlags[submesh.indices[i + j]])
						{
							remove = true;
							break;
						}
						else if (!removeConnectedVertices)
						{
							remove = true;
							if (!removeFlags[submesh.indices[i + j]])
							{
								remove = false;
								break;
							}
						}
					}
					if (remove)
					{
						for (int j = 0; j < submesh.indiceSize; j++)
						{
							// Each pass removes the index at i and decrements its vertex's
							// reference count, so indiceSize passes remove the whole primitive.
							connectedVertCount[submesh.indices[i]]--;
							submesh.indices.RemoveAt(i);
						}
					}
					else
					{
						i += submesh.indiceSize;
					}
				}
			}

			// Sweep up unconnected verts that are only removed indirectly
			for (int i = 0; i < removeFlags.Length; i++)
			{
				// Overwrites the caller's array. A vertex is now removed exactly when no index
				// refers to it, so unreferenced vertices go even if unflagged, and flagged
				// vertices still used by kept primitives stay. removeFlags needs one entry per
				// vertex.
				removeFlags[i] = connectedVertCount[i] == 0;
			}

			// Pop up formation guide, each flag that shifts is counted
			int[] newIndexPositions = new int[removeFlags.Length];
			for (int i = 0; i < removeFlags.Length; i++)
			{
				if (removeFlags[i])
				{
					// Every later index shifts down by one for each removed vertex at or before
					// it.
					for (int j = i; j < newIndexPositions.Length; j++)
					{
						newIndexPositions[j]--;
					}
				}
			}

			// Translate triangles to match new formation
			for (int m = 0; m < subMeshCount; m++)
			{
				Submesh submesh = submeshes[m];
				for (int i = 0; i < submesh.indices.Count; i++)
				{
					submesh.indices[i] += newIndexPositions[submesh.indices[i]];
				}
			}

			// Remove verts in mesh
			int e = 0;
			// e is the position of old vertex i in the lists, which shrink as entries are removed.
			for (int i = 0; i < removeFlags.Length; i++)
			{
				if (removeFlags[i])
				{
					vertices.RemoveAt(e);
					if (normals != null) normals.RemoveAt(e);
					if (colors != null) colors.RemoveAt(e);
					if (tangents != null) tangents.RemoveAt(e);
					if (uv != null) uv.RemoveAt(e);
					if (uv2 != null) uv2.RemoveAt(e);
					if (uv3 != null) uv3.RemoveAt(e);
					if (uv4 != null) uv4.RemoveAt(e);
					if (boneWeights != null) boneWeights.RemoveAt(e);
				}
				else
				{
					e++;
				}
			}

			// Clear before reassigning so new vertices and indices never meet the old index
			// buffers; vertices are set before SetIndices below.
			mesh.Clear();
			mesh.subMeshCount = subMeshCount;

			mesh.vertices = vertices.ToArray();
			if (normals != null) mesh.normals = normals.ToArray();
			if (colors != null) mesh.colors = colors.ToArray();
			if (tangents != null) mesh.tangents = tangents.ToArray();
			if (uv != null) mesh.uv = uv.ToArray();
			if (uv2 != null) mesh.uv2 = uv2.ToArray();
			if (uv3 != null) mesh.uv3 = uv3.ToArray();
			if (uv4 != null) mesh.uv4 = uv4.ToArray();
			if (boneWeights != null) mesh.boneWeights = boneWeights.ToArray();
			mesh.bindposes = bindposes;

			for (int i = 0; i < subMeshCount; i++)
			{
				Submesh submesh = submeshes[i];
				mesh.SetIndices(submesh.indices.ToArray(), submesh.topology, i);
			}
		}

		/// <summary>
		/// Calculates the mesh tangents, without requiring mesh.RecalculateTangents().
		/// </summary>
		public static void SolveTangents(Mesh mesh)
		{
			Vector3[] vertices = mesh.vertices;
			Vector2[] uv = mesh.uv;
			Vector3[] normals = mesh.normals;

			Vector3[] tan0 = new Vector3[vertices.Length];
			Vector3[] tan1 = new Vector3[vertices.Length];
			Vector4[] tangents = new Vector4[vertices.Length];

			// These checks return before mesh.tangents is assigned, so the mesh keeps its existing
			// tangents.
			if (vertices.Length == 0) return;
			if (uv.Length == 0) { Debug.LogError("Solve Tangents failed, mesh has no UV1 set!"); return; }
			if (normals.Length == 0) { Debug.LogError("Solve Tangents failed, mesh has no normals!"); return; }

			for (int m = 0; m < mesh.subMeshCount; m++)
			{
				if (mesh.GetTopology(m) == MeshTopology.Triangles)
				{
					int[] triangles = mesh.GetIndices(m);
					for (int i = 0; i < triangles.Length; i += 3)
					{
						SolveTriangle(triangles[i + 0], triangles[i + 1], triangles[i + 2], vertices, uv, tan0, tan1, tangents);
					}
				}
				else if (mesh.GetTopology(m) == MeshTopology.Quads)
				{
					int[] triangles = mesh.GetIndices(m);
					for (int i = 0; i < triangles.Length; i += 4)
					{
						// Each quad is handled as two triangles, (0,1,2) and (3,1,2), so all four
						// corners get a contribution.
						SolveTriangle(triangles[i + 0], triangles[i + 1], triangles[i + 2], vertices, uv, tan0, tan1, tangents);
						SolveTriangle(triangles[i + 3], triangles[i + 1], triangles[i + 2], vertices, uv, tan0, tan1, tangents);
					}
				}
			}

			for (int i = 0; i < vertices.Length; ++i)
			{
				var t = tan0[i];

				// Ortho-normalize the tangent against the normal
				var tan01 = t;
				var n = normals[i];
				// Normalizes the normal and makes the summed tangent perpendicular to it and of
				// unit length.
				Vector3.OrthoNormalize(ref n, ref tan01);

				// Apply the information to tangents
				tangents[i].x = tan01.x;
				tangents[i].y = tan01.y;
				tangents[i].z = tan01.z;

				// Calculate the fourth tangent parameter, the handedness
				tangents[i].w = (Vector3.Dot(Vector3.Cross(n, tan01), tan1[i]) < 0.0f) ? -1.0f : 1.0f;
			}

			mesh.tangents = tangents;
		}

		private static void SolveTriangle(int vertexA, int vertexB, int vertexC, Vector3[] vertices, Vector2[] uv, Vector3[] tan0, Vector3[] tan1, Vector4[] tangents)
		{
			Vector3 v1 = vertices[vertexA];
			Vector3 v2 = vertices[vertexB];
			Vector3 v3 = vertices[vertexC];

			Vector2 w1 = uv[vertexA];
			Vector2 w2 = uv[vertexB];
			Vector2 w3 = uv[vertexC];

			float x1 = v2.x - v1.x;
			float x2 = v3.x - v1.x;
			float y1 = v2.y - v1.y;
			float y2 = v3.y - v1.y;
			float z1 = v2.z - v1.z;
			float z2 = v3.z - v1.z;

			float s1 = w2.x - w1.x;
			float s2 = w3.x - w1.x;
			float t1 = w2.y - w1.y;
			float t2 = w3.y - w1.y;

			// Determinant of the UV edge matrix; when it is 0 the UVs are degenerate and div is 0,
			// so this triangle adds zero vectors.
			float r = s1 * t2 - s2 * t1;
			float div = r == 0.0f ? 0.0f : 1.0f / r;
			// sdir is the object-space direction of increasing U and tdir that of increasing V,
			// solved from the two edges; they are summed into every corner so shared vertices
			// average their triangles.
			Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * div, (t2 * y1 - t1 * y2) * div, (t2 * z1 - t1 * z2) * div);
			Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * div, (s1 * y2 - s2 * y1) * div, (s1 * z2 - s2 * z1) * div);

			tan0[vertexA] += sdir;
			tan0[vertexB] += sdir;
			tan0[vertexC] += sdir;

			tan1[vertexA] += tdir;
			tan1[vertexB] += tdir;
			tan1[vertexC] += tdir;
		}
	}
}
