/*
 * Gives each connected vertex group a random alpha factor, random slow and fast cycle speeds and a
 * random phase, and writes them into vertex colours and UVs. The red and green vertex colours
 * weight how much of each speed goes into uv.x.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Uurnog
{
	public class WindModifier : QuataTor.MeshModifierBase
	{
		public float alphaShape;
		public float minAlpha = .1f;
		public float maxAlpha = 1f;
		public float slowCycleSpeed = -1f;
		public float fastCycleSpeed = -3f;
		public float spreadCycleSpeed = .5f;
		public float cycleDistance = 4f;

		public override void ModifyMesh(Mesh mesh)
		{
			Vector3[] vertices = mesh.vertices;
			Color[] colors = mesh.colors;
			int[] triangles = mesh.triangles;
			Vector2[] uvs = new Vector2[vertices.Length];
			Vector2[] uvs2 = new Vector2[vertices.Length];

			HashSet<HashSet<int>> connectedGroups = Toolbox.MeshTools.GetConnectedGroups(triangles);
			foreach (HashSet<int> connectedGroup in connectedGroups)
			{
				// Ensure that vertices that are originally on the same position still match
				float randomValue = Toolbox.MathTools.Saturate(Random.value, alphaShape);
				
				// The speed is scaled by 2 raised to a value within ±spreadCycleSpeed. With 0.5
				// the factor lies between about 0.71 and 1.41, so a slow speed of -1 becomes a
				// value between -0.71 and -1.41.
				float slowSpeed = slowCycleSpeed * Mathf.Pow(2f, Random.Range(-spreadCycleSpeed, spreadCycleSpeed));
				float fastSpeed = fastCycleSpeed * Mathf.Pow(2f, Random.Range(-spreadCycleSpeed, spreadCycleSpeed));
				float phase = Random.Range(0f, Mathf.PI);

				foreach (int index in connectedGroup)
				{
					// Alpha is multiplied, not replaced, so the mesh's existing alpha is kept in
					// proportion.
					colors[index].a *= Mathf.Lerp(minAlpha, maxAlpha, randomValue);
					uvs[index].x += colors[index].r * slowSpeed;
					uvs[index].x += colors[index].g * fastSpeed;
					// Like the other values, this phase is drawn per group.
					uvs[index].y = phase;
					uvs2[index].x = cycleDistance;
				}
			}

			mesh.colors = colors;
			mesh.uv = uvs;
			mesh.uv2 = uvs2;
		}
	}
}
