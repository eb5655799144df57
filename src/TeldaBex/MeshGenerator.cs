/*
 * Triangulates the outlines one color at a time with LibTessDotNet and packs every triangle into a
 * single ListMesh submesh. Each vertex gets its region's color and a normal along Vector3.back.
 */
using System.Collections.Generic;
using Gadgets;
using UnityEngine;
using System.Linq;
using LibTessDotNet;

namespace TeldaBex
{
	public static class MeshGenerator
	{
		public static ListMesh Generate(Dictionary<Color32, List<float[]>> contourDictionary, Vector2 offset, Vector2 scale, bool round)
		{
			ListMesh mesh = new ListMesh();
			mesh.submeshes.Add(new ListMesh.Submesh(MeshTopology.Triangles, new int[]{}));


			Tess tess = new Tess();

			Color32[] colors = contourDictionary.Keys.ToArray();

			int v = 0;

			for(int i = 0 ; i < colors.Length; ++i)
			{
				Color32 color = colors[i];
				List<float[]> contours = contourDictionary[color];
				// Add Contours

				for(int r = 0; r < contours.Count; ++r)
				{
					float[] p = contours[r];
					int vertexCount = p.Length/2;
					ContourVertex[] contour = new ContourVertex[vertexCount];

					for(int j = 0; j < vertexCount; ++j)
						contour[j].Position = new Vec3{X = p[j*2], Y = p[j*2+1], Z = 0};


					tess.AddContour(contour, ContourOrientation.CounterClockwise);
				}

				// Even-odd winding turns an outline nested inside another of the same color into a
				// hole. Element size 3 yields triangles, each read as three vertex indices.
				tess.Tessellate(WindingRule.EvenOdd, LibTessDotNet.ElementType.Polygons, 3);

				// The map is rebuilt for each color, so triangles of one color share vertices. A
				// point on a border between colors is added once per color, and each copy keeps
				// its own color.
				Dictionary<Vector2, int> vertexMap = new Dictionary<Vector2, int>();

				int eCount = tess.ElementCount;
				for(int j = 0; j < eCount; ++j)
				{
					Vector2 vertex1 = Vec3ToIntVector2(tess.Vertices[tess.Elements[j*3  ]].Position);
					Vector2 vertex2 = Vec3ToIntVector2(tess.Vertices[tess.Elements[j*3+1]].Position);
					Vector2 vertex3 = Vec3ToIntVector2(tess.Vertices[tess.Elements[j*3+2]].Position);

					// Rounding snaps vertices to whole grid corners, where unshrunk outlines lie,
					// so positions meant to meet at one corner map to one key.
					if(round)
					{
						vertex1 = new Vector2(Mathf.RoundToInt(vertex1.x), Mathf.RoundToInt(vertex1.y));
						vertex2 = new Vector2(Mathf.RoundToInt(vertex2.x), Mathf.RoundToInt(vertex2.y));
						vertex3 = new Vector2(Mathf.RoundToInt(vertex3.x), Mathf.RoundToInt(vertex3.y));
					}

					if(Vector2.Distance(vertex1, vertex2) < 0.001f && Vector2.Distance(vertex2, vertex3) < 0.001f && Vector2.Distance(vertex3, vertex1) < 0.001f)
					{
						Debug.LogWarning("Skipping triangle! I'm not sure this is needed, but I'm adding this protection for now until I'm sure.");
						continue;
					}

					if(!vertexMap.ContainsKey(vertex1))
					{
						// The position is (vertex + offset) scaled per axis. For example, (2,3)
						// with offset (-1,-1) and scale (0.5,0.5) becomes (0.5,1).
						mesh.vertices.Add(Vector2.Scale(vertex1 + offset, scale));
						mesh.colors.Add(color);

						mesh.normals.Add(Vector3.back);

						vertexMap.Add(vertex1, v);
						++v;
					}

					if(!vertexMap.ContainsKey(vertex2))
					{
						mesh.vertices.Add(Vector2.Scale(vertex2 + offset, scale));
						mesh.colors.Add(color);

						mesh.normals.Add(Vector3.back);

						vertexMap.Add(vertex2, v);
						++v;
					}

					if(!vertexMap.ContainsKey(vertex3))
					{
						mesh.vertices.Add(Vector2.Scale(vertex3 + offset, scale));
						mesh.colors.Add(color);

						mesh.normals.Add(Vector3.back);

						vertexMap.Add(vertex3, v);
						++v;
					}

					// Indices come from the map, which stores v as it stood when each vertex was
					// appended; since the mesh starts empty, that equals the vertex's position in
					// the list.
					mesh.submeshes[0].indices.Add(vertexMap[vertex1]);
					mesh.submeshes[0].indices.Add(vertexMap[vertex2]);
					mesh.submeshes[0].indices.Add(vertexMap[vertex3]);
				}
			}

			return mesh;
		}

		private static Vector2 Vec3ToIntVector2(Vec3 vec3)
		{
			return new Vector2(vec3.X, vec3.Y);
		}
	}
}
