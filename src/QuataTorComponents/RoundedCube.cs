/*
 * Generates a cube with bevelled edges and rounded corners, built as six separate faces.
 * GenerateMesh halves size and calls GenerateSide once per face with a rotation. Each call builds
 * one corner patch in face-local space, mirrors it into four corners, and stitches edge strips and
 * a centre quad between them. It then pushes the face out along its normal, rotates it, and
 * appends everything to the shared vertex, triangle, normal and four UV lists. UVs come from
 * per-set, per-axis UVConfiguration settings.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;

using QuataTor;

using LinqEnumerable = System.Linq.Enumerable;


namespace QuataTorComponents
{
	public class RoundedCube : MeshGeneratorBase
	{
		public Vector3 size = Vector3.one;


		/// <summary>
		/// Subdivisions per corner patch; a patch holds (iterations + 1) squared vertices, so 16 at
		/// the default of 3.
		/// </summary>
		[Range(2, 8)]
		public int iterations = 3;

		/// <summary>
		/// Radius of the rounded edges; corner vertices start this far inside the face and are
		/// pushed out along their normal by this amount.
		/// </summary>
		public float bevelSize = 0.1f;

		/// <summary>
		/// Distance the patch's extra first column moves toward -x and its extra last row toward
		/// -y, so each corner patch reaches that far past its rounded part.
		/// </summary>
		public float cornerSize = 0.2f;

		/// <summary>
		/// Blends each bevel normal toward the normalized (1,1,1) corner direction; 0 keeps the
		/// computed bevel normal.
		/// </summary>
		[Range(0, 1)]
		public float normalSmoothing;

		public UVConfiguration uv1Configuration;

		public UVConfiguration uv2Configuration;

		public UVConfiguration uv3Configuration;

		public UVConfiguration uv4Configuration;


		public enum Side
		{
			x,
			y,
			z
		}

		public enum ScaleReference
		{
			Relative,
			Absolute,
			CornerRelative
		}

		public enum ScaleMode
		{
			Repeats,
			Size
		}

		[Serializable]
		public class SideUVConfiguration
		{
			/// <summary>
			/// Relative keeps the generated coordinates, Absolute multiplies them by the full face
			/// size, and CornerRelative multiplies them by the face size over (cornerSize +
			/// bevelSize).
			/// </summary>
			public ScaleReference scaleReference;
			public ScaleMode scaleMode = ScaleMode.Repeats;

			public Vector2 scale = Vector2.one;

			public Vector2 offset = Vector2.zero;

			/// <summary>
			/// Upper bound of a random offset, drawn once per face and UV set from
			/// UnityEngine.Random.value.
			/// </summary>
			public Vector2 randomOffset = Vector2.zero;

			public bool mirror = false;
		}

		[Serializable]
		public class UVConfiguration
		{
			/// <summary>
			/// When false, this set's UV list stays empty for every face.
			/// </summary>
			public bool generate;

			public SideUVConfiguration xConfiguration;

			public SideUVConfiguration yConfiguration;

			public SideUVConfiguration zConfiguration;
		}



		/// <summary>
		/// Maps set numbers 1 to 4 onto the four fields; any other number returns null. The callers
		/// here pass only k + 1 for k from 0 to 3.
		/// </summary>
		private UVConfiguration GetUVConfiguration(int uvSet)
		{
			UVConfiguration uvConfiguration = null;
			if (uvSet == 1) uvConfiguration = uv1Configuration;
			if (uvSet == 2) uvConfiguration = uv2Configuration;
			if (uvSet == 3) uvConfiguration = uv3Configuration;
			if (uvSet == 4) uvConfiguration = uv4Configuration;
			return uvConfiguration;
		}

		/// <summary>
		/// The side is the cube axis a face points along, so opposite faces share the same
		/// settings.
		/// </summary>
		private SideUVConfiguration GetSideUVConfiguration(int uvSet, Side side)
		{
			UVConfiguration uvConfiguration = GetUVConfiguration(uvSet);
			SideUVConfiguration sideUVConfiguration = null;
			if (side == Side.x) sideUVConfiguration = uvConfiguration.xConfiguration;
			if (side == Side.y) sideUVConfiguration = uvConfiguration.yConfiguration;
			if (side == Side.z) sideUVConfiguration = uvConfiguration.zConfiguration;
			return sideUVConfiguration;
		}


		public override void GenerateMesh(Mesh mesh)
		{
			// With fewer than two iterations, the divisor iterations - 1 used for u and v would be
			// zero. In that case an error is logged and the mesh is left untouched.
			if (iterations < 2)
			{
				Debug.LogError("Iterations must be 2 or more", this);
				return;
			}

			List<Vector3> vertices = new List<Vector3>();
			List<int> triangles = new List<int>();
			List<Vector3> normals = new List<Vector3>();
			List<List<Vector2>> uv = new List<List<Vector2>>(new List<Vector2>[]
			{
				new List<Vector2>(),
				new List<Vector2>(),
				new List<Vector2>(),
				new List<Vector2>()
			});


			// Half extents are passed because each face is built around the origin and then pushed
			// out by its half depth.
			Vector3 cubeSize = size / 2f;
			// Each pair passes the same width, height and depth half extents with opposite
			// rotations, which carry the face's local +z onto +x and -x; the later pairs do the
			// same for y and z.
			GenerateSide(mesh, Quaternion.Euler(0f, 90f, 0f), cubeSize.z, cubeSize.y, cubeSize.x, vertices, triangles, normals, uv, Side.x);
			GenerateSide(mesh, Quaternion.Euler(0f, 270f, 0f), cubeSize.z, cubeSize.y, cubeSize.x, vertices, triangles, normals, uv, Side.x);

			GenerateSide(mesh, Quaternion.Euler(90f, 0f, 0f), cubeSize.x, cubeSize.z, cubeSize.y, vertices, triangles, normals, uv, Side.y);
			GenerateSide(mesh, Quaternion.Euler(270f, 0f, 0f), cubeSize.x, cubeSize.z, cubeSize.y, vertices, triangles, normals, uv, Side.y);

			GenerateSide(mesh, Quaternion.identity, cubeSize.x, cubeSize.y, cubeSize.z, vertices, triangles, normals, uv, Side.z);
			GenerateSide(mesh, Quaternion.Euler(0f, 180f, 180f), cubeSize.x, cubeSize.y, cubeSize.z, vertices, triangles, normals, uv, Side.z);

			// Each UV list is either empty, because its set has generate off, or holds one entry
			// per vertex.
			mesh.vertices = vertices.ToArray();
			mesh.triangles = triangles.ToArray();
			mesh.normals = normals.ToArray();

			mesh.uv = uv[0].ToArray();
			mesh.uv2 = uv[1].ToArray();
			mesh.uv3 = uv[2].ToArray();
			mesh.uv4 = uv[3].ToArray();
		}

		/// <summary>
		/// Builds one face facing +z, computing its top-right corner patch first; xSize and ySize
		/// are the face's half width and height, and zSize is its half depth.
		/// </summary>
		private void GenerateSide(Mesh mesh, Quaternion rotation, float xSize, float ySize, float zSize, List<Vector3> vertices, List<int> triangles, List<Vector3> normals, List<List<Vector2>> uvs, Side side)
		{
			List<Vector3> cornerVertices = new List<Vector3>();
			List<Vector3> cornerNormals = new List<Vector3>();
			List<int> cornerTriangles = new List<int>();
			List<int> edgeTrianglesH = new List<int>();
			List<int> edgeTrianglesV = new List<int>();
			List<int> cornerIndices = new List<int>();
			List<List<Vector2>> cornerUVs = new List<List<Vector2>>(new List<Vector2>[]
			{
				new List<Vector2>(),
				new List<Vector2>(),
				new List<Vector2>(),
				new List<Vector2>()
			});


			int vertexStartOffset = vertices.Count;
			// i runs from -1, so both i and j take iterations + 1 values. With 3 iterations, a
			// patch has 16 vertices and a face has 64.
			int cornerVertexCount = (iterations + 1) * (iterations + 1);

			float cornerUVOffsetX = 0.5f / xSize * cornerSize;
			float cornerUVOffsetY = -0.5f / ySize * cornerSize;

			// These are the weights for flattening the normals of the extra column and row. With
			// xSize 0.5, bevelSize 0.1 and cornerSize 0.2, cornerYSmoothing is 1 / 0.4 * 0.2 =
			// 0.5.
			float cornerYSmoothing = 1f / (xSize - bevelSize) * cornerSize;
			float cornerXSmoothing = 1f / (ySize - bevelSize) * cornerSize;

			// i = -1 and i = 0 both clamp u to 0, which gives a duplicate column that is then
			// moved by cornerSize. Likewise j = iterations repeats v = 1 as an extra row.
			for (int i = -1; i < iterations; i++)
			{
				float u = Mathf.Clamp01((float)i / (float)(iterations - 1));
				for (int j = 0; j < iterations + 1; j++)
				{
					float v = Mathf.Clamp01((float)j / (float)(iterations - 1));

					// Starts at the centre of the corner's rounding: bevelSize inside the half
					// width and half height, and bevelSize behind the face plane.
					Vector3 vertex = new Vector3(xSize - bevelSize, ySize - bevelSize, -bevelSize);
					Vector3 normal = new Vector3(0f, 1f, 1f).normalized;

					Vector3 topNormal = new Vector3(0f, 0f, 1f);
					Vector3 cornerNormal = new Vector3(1f, 1f, 1f).normalized;

					Vector3 cornerNormal2 = new Vector3(1f, 0f, 1f).normalized;

					// The normal is a two-way slerp: v runs toward the face direction (0,0,1), and
					// u runs toward the corner. u = 0, v = 1 gives (0,0,1), and u = 1, v = 0 gives
					// the normalized (1,1,1).
					Vector3 topCornerNormal = Vector3.Slerp(normal, topNormal, v);
					Vector3 cornerCornerNormal = Vector3.Slerp(cornerNormal, cornerNormal2, v);
					Vector3 normalData = Vector3.Slerp(topCornerNormal, cornerCornerNormal, u);

					// A normal of (0,0,1) lands the vertex on the face plane z = 0 before zSize is
					// added.
					vertex += normalData * bevelSize;

					Vector3 randomNormal = Vector3.Slerp(normalData, cornerNormal, normalSmoothing);

					if (i == -1)
					{
						vertex += Vector3.left * cornerSize;
						randomNormal = Vector3.Slerp(randomNormal, Vector3.Scale(randomNormal, new Vector3(0, 1, 1)).normalized, cornerYSmoothing);
					}

					if (j == iterations)
					{
						vertex += Vector3.down * cornerSize;
						randomNormal = Vector3.Slerp(randomNormal, Vector3.Scale(randomNormal, new Vector3(1, 0, 1)).normalized, cornerXSmoothing);
					}

					cornerVertices.Add(vertex);
					cornerNormals.Add(randomNormal);

					for (int k = 0; k < 4; k++)
					{
						UVConfiguration uvConfiguration = GetUVConfiguration(k + 1);

						if (uvConfiguration.generate)
						{
							// For example, with xSize 0.5 and bevelSize 0.1, u = 0 gives u2 = 0.1
							// and u = 1 gives 0. On the extra column, with cornerSize 0.2, 0.2 is
							// added, so u2 becomes 0.3.
							float u2 = (1f - u) / xSize * bevelSize / 2f;
							float v2 = 1f - v / ySize * bevelSize / 2f;

							if (i == -1)
							{
								u2 += cornerUVOffsetX;
							}
							if (j == iterations)
							{
								v2 += cornerUVOffsetY;
							}

							cornerUVs[k].Add(new Vector2(u2, v2));
						}
					}
				}
			}



			// Mirroring across x, then mirroring the doubled list across y, orders the patches
			// top-right, top-left, bottom-right, bottom-left, each cornerVertexCount long. The
			// index math below depends on this order.
			cornerVertices.AddRange(cornerVertices.Select(v => Vector3.Scale(v, new Vector3(-1f, 1f, 1f))).ToArray());
			cornerVertices.AddRange(cornerVertices.Select(v => Vector3.Scale(v, new Vector3(1f, -1f, 1f))).ToArray());

			cornerNormals.AddRange(cornerNormals.Select(v => Vector3.Scale(v, new Vector3(-1f, 1f, 1f))).ToArray());
			cornerNormals.AddRange(cornerNormals.Select(v => Vector3.Scale(v, new Vector3(1f, -1f, 1f))).ToArray());

			for (int k = 0; k < 4; k++)
			{
				UVConfiguration uvConfiguration = GetUVConfiguration(k + 1);
				SideUVConfiguration sideUVConfiguration = GetSideUVConfiguration(k + 1, side);

				if (uvConfiguration.generate)
				{
					// With mirror on, v is flipped once and the same patch UVs are copied into all
					// four corners. Otherwise u and v are mirrored in the same order as the
					// vertices.
					if (sideUVConfiguration.mirror)
					{
						cornerUVs[k] = new List<Vector2>(cornerUVs[k].Select(uv => new Vector2(uv.x, 1f - uv.y)).ToArray());
						cornerUVs[k].AddRange(cornerUVs[k].ToArray());
						cornerUVs[k].AddRange(cornerUVs[k].ToArray());
					}
					else
					{
						cornerUVs[k].AddRange(cornerUVs[k].Select(uv => new Vector2(1f - uv.x, uv.y)).ToArray());
						cornerUVs[k].AddRange(cornerUVs[k].Select(uv => new Vector2(uv.x, 1f - uv.y)).ToArray());
					}
				}
			}

			for (int k = 0; k < 4; k++)
			{
				UVConfiguration uvConfiguration = GetUVConfiguration(k + 1);
				SideUVConfiguration sideUVConfiguration = GetSideUVConfiguration(k + 1, side);

				// The random offset is drawn for every UV set, whether or not its generate flag is
				// on.
				Vector2 randomUVOffset = new Vector2(UnityEngine.Random.value * sideUVConfiguration.randomOffset.x,
					UnityEngine.Random.value * sideUVConfiguration.randomOffset.y);

				for (int j = 0; j < cornerUVs[k].Count; j++)
				{
					if (uvConfiguration.generate)
					{
						// Absolute with xSize 0.5 multiplies by 1; CornerRelative with cornerSize
						// 0.2 and bevelSize 0.1 multiplies by 1 / 0.3, about 3.33.
						if (sideUVConfiguration.scaleReference == ScaleReference.Absolute)
						{
							cornerUVs[k][j] = Vector2.Scale(cornerUVs[k][j], new Vector2(xSize * 2, ySize * 2));
						}

						if (sideUVConfiguration.scaleReference == ScaleReference.CornerRelative)
						{
							cornerUVs[k][j] = Vector2.Scale(cornerUVs[k][j], new Vector2((xSize * 2) / (cornerSize + bevelSize), (ySize * 2) / (cornerSize + bevelSize)));
						}

						Vector2 scaledUVs = Vector2.zero;
						// Repeats with scale (2,2) doubles the coordinates; Size with (2,2) halves
						// them.
						if (sideUVConfiguration.scaleMode == ScaleMode.Repeats)
						{
							scaledUVs = Vector2.Scale(cornerUVs[k][j], sideUVConfiguration.scale);
						}
						else if (sideUVConfiguration.scaleMode == ScaleMode.Size)
						{
							scaledUVs = Vector2.Scale(cornerUVs[k][j], new Vector2(1f / sideUVConfiguration.scale.x, 1f / sideUVConfiguration.scale.y));
						}
						cornerUVs[k][j] = scaledUVs;

						// Offsets are added after scaling, so they are in final UV units.
						cornerUVs[k][j] += sideUVConfiguration.offset;
						cornerUVs[k][j] += randomUVOffset;
					}
				}
			}



			// Each grid cell gets two triangles, with rows stepping by iterations + 1; with 3
			// iterations, the first cell uses vertices 0, 1, 4 and 5.
			for (int i = 0; i < iterations; i++)
			{
				for (int j = 0; j < iterations; j++)
				{
					int offset = j * (iterations + 1);

					cornerTriangles.Add(offset + i + iterations + 1);
					cornerTriangles.Add(offset + i + 1);
					cornerTriangles.Add(offset + i + iterations + 2);

					cornerTriangles.Add(offset + i);
					cornerTriangles.Add(offset + i + 1);
					cornerTriangles.Add(offset + i + iterations + 1);
				}
			}

			// Mirroring flips winding, so the shifted copies are reversed; reversing the whole
			// list reverses each triangle's vertex order. The second line is applied to the
			// doubled list, so the bottom-left patch is reversed twice and keeps the top-right
			// winding.
			cornerTriangles.AddRange(cornerTriangles.Select(v => v + cornerVertexCount).Reverse().ToArray());
			cornerTriangles.AddRange(cornerTriangles.Select(v => v + cornerVertexCount * 2).Reverse().ToArray());

			// Joins the extra column of the top-right patch (indices 0 to iterations) to its
			// mirror in the top-left patch, forming the band along the top edge.
			for (int i = 0; i < iterations; i++)
			{
				int iA = i;
				int iB = i + 1;
				int iC = iA + cornerVertexCount;
				int iD = iB + cornerVertexCount;

				edgeTrianglesH.AddRange(new int[] { iB, iA, iC, iB, iC, iD });
			}

			// Joins the extra row of the top-right patch to its copy two patches on, in the
			// bottom-right patch, forming the band along the right edge.
			for (int j = 0; j < iterations; j++)
			{
				int iA = ((j + 1) * (iterations + 1)) - 1;
				int iB = ((j + 2) * (iterations + 1)) - 1;
				int iC = iA + cornerVertexCount * 2;
				int iD = iB + cornerVertexCount * 2;

				edgeTrianglesV.AddRange(new int[] { iB, iA, iC, iB, iC, iD });
			}
			
			// The horizontal strip moves two patches on to join the bottom pair, and the vertical
			// strip moves one patch on to join the left pair. Both are reversed for winding.
			edgeTrianglesH.AddRange(edgeTrianglesH.Select(v => (cornerVertexCount * 2) + v).Reverse().ToArray());
			edgeTrianglesV.AddRange(edgeTrianglesV.Select(v => (cornerVertexCount * 1) + v).Reverse().ToArray());

			// Index iterations is the vertex that got both the column and the row shift, the
			// patch's innermost point. Its four copies span the flat centre as two triangles.
			int iOuterA = (iterations * 1);
			int iOuterB = iOuterA + (cornerVertexCount * 1);
			int iOuterC = iOuterB + (cornerVertexCount * 1);
			int iOuterD = iOuterC + (cornerVertexCount * 1);

			cornerIndices.AddRange(new int[] { iOuterA, iOuterB, iOuterC, iOuterC, iOuterB, iOuterD });

			// Vertices are pushed out by zSize and rotated only after all index work is done;
			// normals get the rotation only.
			for (int i = 0; i < cornerVertices.Count; i++)
			{
				cornerVertices[i] += new Vector3(0f, 0f, zSize);
				cornerVertices[i] = rotation * cornerVertices[i];
				cornerNormals[i] = rotation * cornerNormals[i];
			}

			vertices.AddRange(cornerVertices);
			// Every index is shifted by the vertex count that existed before this face.
			triangles.AddRange(cornerTriangles.Select(v => v + vertexStartOffset));
			triangles.AddRange(edgeTrianglesH.Select(v => v + vertexStartOffset));
			triangles.AddRange(edgeTrianglesV.Select(v => v + vertexStartOffset));
			triangles.AddRange(cornerIndices.Select(v => v + vertexStartOffset));
			normals.AddRange(cornerNormals);
			for (int k = 0; k < 4; k++)
			{
				uvs[k].AddRange(cornerUVs[k]);
			}
		}
	}
}
