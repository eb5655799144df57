/*
 * Draws a gizmo box matching the object's BoxCollider, either solid or as lines.
 */
namespace NordeTo
{
    using Toolbox;
    using UnityEngine;

    public class BoxColliderGizmo : MonoBehaviour
    {
        public DrawMode drawMode;
        public Color color = Color.white;

        public enum DrawMode
        {
            Solid,
            Lines,
        } // enum

        private void OnDrawGizmos()
        {
            BoxCollider boxCollider = transform.GetComponent<BoxCollider>();
            if (boxCollider == null)
                return;
            // The matrix uses position, rotation and lossyScale, so the collider's local center
            // and size map into world space through them.
            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
            Vector3 center = boxCollider.center;
            Vector3 size = boxCollider.size;
            // Solid passes color in the first color slot and Lines passes it in the second, with
            // Color.clear in the unused slot.
            if (drawMode == DrawMode.Solid)
                GizmoTools.BoxGizmo(center, size, true, color, false, Color.clear);
            if (drawMode == DrawMode.Lines)
                GizmoTools.BoxGizmo(center, size, false, Color.clear, true, color);
        } // OnDrawGizmos()
    } // class
} // namespace
