/*
 * Draws a box gizmo in the object's local space, either solid or as lines.
 */
namespace NordeTo
{
	using Toolbox;
	using UnityEngine;

	public class BoxGizmo : MonoBehaviour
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
			// localToWorldMatrix makes center and scale local values that follow the object's full
			// transform.
			Gizmos.matrix = transform.localToWorldMatrix;
			if (this.drawMode == DrawMode.Solid)
				GizmoTools.BoxGizmo(this.center, this.scale, true, this.color, false, Color.clear);
			if (this.drawMode == DrawMode.Lines)
				GizmoTools.BoxGizmo(this.center, this.scale, false, Color.clear, true, this.color);
		} // OnDrawGizmos()
	} // class
} // namespace
