using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TeldaBex
{
	/// <summary>
	/// Helper functions for list based meshes.
	/// </summary>
	public class MeshTools
	{
		/// <summary>
		/// Will stretch the mesh triangles by a given amount.
		/// Works best when applied in a generation run, but it can also be called manually afterwards.
		/// </summary>
		public static void ExpandTriangles(Gadgets.ListMesh mesh, float amount, float alphaThreshold = 0.99f)
		{
			Vector3[] vertices = mesh.vertices.ToArray();
			if (vertices.Length < 3) return;

			// The alpha filter applies only when there is one color per vertex; otherwise every
			// triangle counts.
			bool colorAlphaCheck = vertices.Length == mesh.colors.Count;

			// Store the directions of all connected edges per vertex
			Dictionary<int, List<float>> vertexToDirection = new Dictionary<int, List<float>>();
			for (int m = 0; m < mesh.submeshes.Count; m++)
			{
				Gadgets.ListMesh.Submesh submesh = mesh.submeshes[m];
				if (submesh.topology != MeshTopology.Triangles) continue;
				List<int> indices = submesh.indices;
				for (int i = 0; i < indices.Count; i += 3)
				{
					int ia = indices[i];
					int ib = indices[i + 1];
					int ic = indices[i + 2];

					if (colorAlphaCheck)
					{
						// Triangles with any vertex below the alpha threshold add no directions,
						// so their vertices may never move.
						if (mesh.colors[ia].a < alphaThreshold) continue;
						if (mesh.colors[ib].a < alphaThreshold) continue;
						if (mesh.colors[ic].a < alphaThreshold) continue;
					}

					if (!vertexToDirection.ContainsKey(ia)) vertexToDirection.Add(ia, new List<float>());
					if (!vertexToDirection.ContainsKey(ib)) vertexToDirection.Add(ib, new List<float>());
					if (!vertexToDirection.ContainsKey(ic)) vertexToDirection.Add(ic, new List<float>());

					Vector2 a = vertices[ia];
					Vector2 b = vertices[ib];
					Vector2 c = vertices[ic];

					vertexToDirection[ia].Add(GetAngle(a, b));
					vertexToDirection[ia].Add(GetAngle(a, c));
					vertexToDirection[ib].Add(GetAngle(b, a));
					vertexToDirection[ib].Add(GetAngle(b, c));
					vertexToDirection[ic].Add(GetAngle(c, a));
					vertexToDirection[ic].Add(GetAngle(c, b));
				}
			}

			// Group up vertices in roughly same positions
			for (int i = 0; i < vertices.Length - 1; i++)
			{
				if (!vertexToDirection.ContainsKey(i)) continue;

				for (int j = i + 1; j < vertices.Length; j++)
				{
					if (!vertexToDirection.ContainsKey(j)) continue;
					// Vertices within 0.002 units share each other's edge directions, so split
					// vertices at a seam move in the same direction.
					if (Vector2.Distance(vertices[i], vertices[j]) > 0.002f) continue;

					// Copied before appending, so i's own additions are not fed back into j.
					float[] copy = vertexToDirection[i].ToArray();

					foreach (float angle in vertexToDirection[j])
					{
						vertexToDirection[i].Add(angle);
					}

					foreach (float angle in copy)
					{
						vertexToDirection[j].Add(angle);
					}
				}
			}

			// Process angles to find the widest gap between neighbouring directions
			foreach (int key in vertexToDirection.Keys)
			{
				List<float> angles = vertexToDirection[key];
				angles.Sort();

				float bestAngle = 0;
				float bestAngleAmount = 0;
				for (int i = 0; i < angles.Count; i++)
				{
					float from = angles[i];
					float to = angles[(i + 1) % angles.Count];
					// Wraps the last gap through 360. With angles [0, 90], the gaps are 90 and
					// 270, and the midpoint of the 270 gap is 225.
					if (i == angles.Count - 1) to += 360;

					// Angles are sorted and the last gap is wrapped, so the plain difference
					// measures a 270 gap as 270.
					float delta = to - from;
					if (delta > bestAngleAmount)
					{
						bestAngle = (from + to) / 2;
						bestAngleAmount = delta;
					}
				}

				// Expand vertex outward
				vertices[key] += Quaternion.Euler(0, 0, bestAngle) * Vector2.right * amount;
			}

			// Only vertices that belong to a counted triangle were moved; all others keep their
			// original position.
			mesh.vertices = new List<Vector3>(vertices);
		}

		static float GetAngle(Vector2 position, Vector2 connected)
		{
			return Mathf.Atan2(connected.y - position.y, connected.x - position.x) * Mathf.Rad2Deg;
		}
	}
}
