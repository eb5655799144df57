/*
 * Draws a box gizmo over a renderer's world bounds, either solid or as lines.
 */
namespace NordeTo
{
	using Toolbox;
	using UnityEngine;

	public class BoundsGizmo : MonoBehaviour
	{
		public DrawMode drawMode;
		public Color color = Color.white;
		public Vector3 center = Vector3.zero;
		public Vector3 scale = Vector3.one;

		public enum DrawMode
		{
			Solid,
			Lines,
		} // enum

		private void OnDrawGizmos()
		{
			Renderer renderer = GetComponent<Renderer>();
			if (renderer == null)
				return;
			Bounds bounds = renderer.bounds;
			// The matrix is axis-aligned and scaled by the bounds size, so center and scale are
			// fractions of the bounds. For example, center (0.5,0,0) shifts the box by half the
			// bounds width.
			Gizmos.matrix = Matrix4x4.TRS(bounds.center, Quaternion.identity, bounds.size);
			if (drawMode == DrawMode.Solid)
				GizmoTools.BoxGizmo(center, scale, true, color, false, Color.clear);
			if (drawMode == DrawMode.Lines)
				GizmoTools.BoxGizmo(center, scale, false, Color.clear, true, color);
		} // OnDrawGizmos()
	} // class
} // namespace
