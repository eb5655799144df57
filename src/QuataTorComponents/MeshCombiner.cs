/*
 * Builds one mesh from the meshes of the listed MeshSystem and MeshFilter objects, expressed in
 * this component's local space. GenerateMesh first pairs each non-null mesh with its source
 * transform, then appends vertices, normals, UV sets and colours source by source. Every source
 * submesh becomes its own submesh, with indices shifted past the vertices gathered before it. An
 * optional channel is written only when its count matches the vertex count.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;

using Toolbox;
using QuataTor;


namespace QuataTorComponents
{
	public class MeshCombiner : MeshGeneratorBase
	{
		public MeshSystem[] meshSystems;
		public MeshFilter[] meshFilters;

		public bool solveTangents = false;

		public override void GenerateMesh(Mesh mesh)
		{
			List<Transform> transforms = new List<Transform>();
			List<Mesh> meshes = new List<Mesh>();

			for (int i = 0; i < meshSystems.Length; i++)
			{
				if (meshSystems[i].mesh != null)
				{
					transforms.Add(meshSystems[i].transform);
					meshes.Add(meshSystems[i].mesh);
				}
			}

			for (int i = 0; i < meshFilters.Length; i++)
			{
				if (meshFilters[i].sharedMesh != null)
				{
					transforms.Add(meshFilters[i].transform);
					meshes.Add(meshFilters[i].sharedMesh);
				}
			}

			List<Vector3> vertices = new List<Vector3>();
			List<IndiceSet> indiceSets = new List<IndiceSet>();

			List<Vector2> uv1 = new List<Vector2>();
			List<Vector2> uv2 = new List<Vector2>();
			List<Vector2> uv3 = new List<Vector2>();
			List<Vector2> uv4 = new List<Vector2>();

			List<Vector3> normals = new List<Vector3>();
			List<Color> colours = new List<Color>();

			for (int i = 0; i < meshes.Count; i++)
			{
				Mesh mesh2 = meshes[i];
				Vector3[] vertices2 = mesh2.vertices;
				Vector3[] normals2 = mesh2.normals;

				// The index offset is the number of vertices already gathered; if the first mesh
				// had 24 vertices, index 0 of the second mesh becomes 24.
				int indiceOffset = vertices.Count;
				for (int j = 0; j < mesh2.subMeshCount; j++)
				{
					int[] indices2 = mesh2.GetIndices(j);
					indiceSets.Add(new IndiceSet(mesh2.GetTopology(j), indices2.Select(k => k + indiceOffset).ToArray()));
				}

				// Each vertex goes from source local space to world space through its source
				// transform, then into this object's local space, so the combined mesh lines up
				// when drawn under this transform.
				vertices.AddRange(vertices2
					.Select(v => transform.InverseTransformPoint(transforms[i].TransformPoint(v)))
					.ToArray());

				uv1.AddRange(mesh2.uv);
				uv2.AddRange(mesh2.uv2);
				uv3.AddRange(mesh2.uv3);
				uv4.AddRange(mesh2.uv4);

				colours.AddRange(mesh2.colors);

				// Normals use direction transforms, so the source transforms' positions do not
				// affect them.
				normals.AddRange(normals2
					.Select(n => transform.InverseTransformDirection(transforms[i].TransformDirection(n)))
					.ToArray());
			}

			mesh.vertices = vertices.ToArray();

			if (uv1.Count == vertices.Count)
			{
				mesh.uv = uv1.ToArray();
			}
			if (uv2.Count == vertices.Count)
			{
				mesh.uv2 = uv2.ToArray();
			}
			if (uv3.Count == vertices.Count)
			{
				mesh.uv3 = uv3.ToArray();
			}
			if (uv4.Count == vertices.Count)
			{
				mesh.uv4 = uv4.ToArray();
			}

			if (normals.Count == vertices.Count)
			{
				mesh.normals = normals.ToArray();
			}

			if (colours.Count == vertices.Count)
			{
				mesh.colors = colours.ToArray();
			}

			// Submeshes keep source order, meshSystems first and then meshFilters, so the submesh
			// slots follow that order.
			mesh.subMeshCount = indiceSets.Count;
			for (int i = 0; i < indiceSets.Count; i++)
			{
				mesh.SetIndices(indiceSets[i].indices.ToArray(), indiceSets[i].meshTopology, i);
			}

			// Tangent solving runs only after vertices, UVs, normals and indices have all been
			// assigned.
			if (solveTangents)
			{
				MeshTools.SolveTangents(mesh);
			}

			mesh.RecalculateBounds();
		}


		/// <summary>
		/// Holds one submesh's topology and its already-offset indices until all sources are read
		/// and the final submesh count is known.
		/// </summary>
		private class IndiceSet
		{
			public MeshTopology meshTopology;
			public List<int> indices;

			public IndiceSet(MeshTopology meshTopology, int[] indices)
			{
				this.meshTopology = meshTopology;
				this.indices = new List<int>(indices);
			}
		}
	}
}
