using UnityEngine;

namespace Toolbox
{
	/// <summary>
	/// A collection of tools making it easier to make gizmos in the editor.
	/// </summary>
	public class GizmoTools
	{
		/// <summary>
		/// Optimized method for gizmos to draw a box.
		/// </summary>
		/// <param name="center">Center.</param>
		/// <param name="scale">Scale.</param>
		/// <param name="drawCube">Whether the cube should be filled.</param>
		/// <param name="cubeColor">Cube color.</param>
		/// <param name="drawLines">If set to <c>true</c>, draw outlining lines.</param>
		/// <param name="lineColor">Line color.</param>
		public static void BoxGizmo(Vector3 center, Vector3 scale, bool drawCube, Color cubeColor, bool drawLines, Color lineColor)
		{
			// Gizmos.color is shared state, so it is restored at the end for later gizmo calls.
			var originalColor = Gizmos.color;

			// Draw the cube first
			if (drawCube)
			{
				// The fill is drawn first so the outline lines draw over it.
				Gizmos.color = cubeColor;
				Gizmos.DrawCube(center, scale);
			}

			// Then the lines
			if (drawLines)
			{
				Gizmos.color = lineColor;

				// Corners are given in ±1 units: four edges at z = -1, four at z = +1, then the
				// four joining them.
				DrawLine(center, scale, new Vector3(-1, -1, -1), new Vector3(1, -1, -1));
				DrawLine(center, scale, new Vector3(1, -1, -1), new Vector3(1, 1, -1));
				DrawLine(center, scale, new Vector3(1, 1, -1), new Vector3(-1, 1, -1));
				DrawLine(center, scale, new Vector3(-1, 1, -1), new Vector3(-1, -1, -1));

				DrawLine(center, scale, new Vector3(-1, -1, 1), new Vector3(1, -1, 1));
				DrawLine(center, scale, new Vector3(1, -1, 1), new Vector3(1, 1, 1));
				DrawLine(center, scale, new Vector3(1, 1, 1), new Vector3(-1, 1, 1));
				DrawLine(center, scale, new Vector3(-1, 1, 1), new Vector3(-1, -1, 1));

				DrawLine(center, scale, new Vector3(-1, -1, -1), new Vector3(-1, -1, 1));
				DrawLine(center, scale, new Vector3(1, -1, -1), new Vector3(1, -1, 1));
				DrawLine(center, scale, new Vector3(-1, 1, -1), new Vector3(-1, 1, 1));
				DrawLine(center, scale, new Vector3(1, 1, -1), new Vector3(1, 1, 1));
			}

			Gizmos.color = originalColor;
		}

		/// <summary>
		/// Converts from relative coordinates to absolute coordinates.
		/// </summary>
		private static void DrawLine(Vector3 center, Vector3 scale, Vector3 from, Vector3 to)
		{
			// Halving the unit corner and then scaling makes scale the full box size: a scale of 2
			// puts the corners at center ± 1.
			Gizmos.DrawLine(center + Vector3.Scale(scale, from / 2.0f), center + Vector3.Scale(scale, to / 2.0f));
		}
	}
}
