/*
 * Writes per-piece animation data into a mesh's UV channels. Each connected group of vertices gets
 * one set of random values, so a piece moves as a unit. The group's average position gives a
 * factor t, and each value is a lerp between a random draw from its "from" range and a random draw
 * from its "to" range.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Uurnog
{
	public class WaterfallUV : QuataTor.MeshModifierBase
	{
		[Header("From")]
		public float fromDistanceMin = -0.3f;
		public float fromDistanceMax = 2f;
		public float fromAngleMin = -80f;
		public float fromAngleMax = -100f;
		public float fromCycleSpeedMin = 3f;
		public float fromCycleSpeedMax = 3f;
		public float fromExtendCycleMin;
		public float fromExtendCycleMax;
		public float fromPhaseMin;
		public float fromPhaseMax = Mathf.PI;

		[Header("To")]
		public float toDistanceMin = 2f;
		public float toDistanceMax = 4f;
		public float toAngleMin = -90f;
		public float toAngleMax = -90f;
		public float toCycleSpeedMin = 4f;
		public float toCycleSpeedMax = 4f;
		public float toExtendCycleMin;
		public float toExtendCycleMax;
		public float toPhaseMin;
		public float toPhaseMax = Mathf.PI;

		[Header("T")]
		public float xToT;
		public float yToT = -.4f;

		public override void ModifyMesh(Mesh mesh)
		{
			Vector3[] vertices = mesh.vertices;
			int[] triangles = mesh.triangles;
			Vector2[] uvs = new Vector2[vertices.Length];
			Vector2[] uvs2 = new Vector2[vertices.Length];
			Vector2[] uvs3 = new Vector2[vertices.Length];

			HashSet<HashSet<int>> connectedGroups = Toolbox.MeshTools.GetConnectedGroups(triangles);
			foreach (HashSet<int> connectedGroup in connectedGroups)
			{
				Vector3 averagePosition = Vector3.zero;
				foreach (int index in connectedGroup)
				{
					averagePosition += vertices[index];
				}
				averagePosition /= connectedGroup.Count;

				// With the defaults xToT 0 and yToT -0.4, a group centred at y = -1 gets t 0.4,
				// any group at y 0 or above gets 0, and one at y -2.5 or below gets 1.
				float t = Mathf.Clamp01(averagePosition.x * xToT + averagePosition.y * yToT);
				
				float distance = Mathf.Lerp(Random.Range(fromDistanceMin, fromDistanceMax), Random.Range(toDistanceMin, toDistanceMax), t);
				float angle    = Mathf.Lerp(Random.Range(fromAngleMin   , fromAngleMax)   , Random.Range(toAngleMin   , toAngleMax)   , t);
				
				float cycleSpeed  = Mathf.Lerp(Random.Range(fromCycleSpeedMin , fromCycleSpeedMax) , Random.Range(toCycleSpeedMin  , toCycleSpeedMax)  , t);
				float extendCycle = Mathf.Lerp(Random.Range(fromExtendCycleMin, fromExtendCycleMax), Random.Range(toExtendCycleMin, toExtendCycleMax), t);
				float phase       = Mathf.Lerp(Random.Range(fromPhaseMin      , fromPhaseMax)      , Random.Range(toPhaseMin      , toPhaseMax)      , t);

				foreach (int index in connectedGroup)
				{
					// The first UV is a vector rotated by angle around z, with length distance; at
					// -90 degrees it points straight down, giving (0, -distance).
					uvs [index] = Quaternion.Euler(0f, 0f, angle) * Vector2.right * distance;
					// uv2 holds the cycle speed and phase and uv3.x the extend value; vertices in
					// no group keep zero in every channel.
					uvs2[index].x = cycleSpeed;
					uvs2[index].y = phase;
					uvs3[index].x = extendCycle;
				}
			}

			mesh.uv  = uvs;
			mesh.uv2 = uvs2;
			mesh.uv3 = uvs3;
		}
	}
}
