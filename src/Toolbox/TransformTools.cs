/*
 * Extension methods that overwrite some axes of a Transform's world or local position and keep the
 * remaining axis from its current value.
 */
using UnityEngine;

namespace Toolbox {
    public static class TransformTools {
        public static void SetPositionXY(this Transform transform, Vector2 position) {
            transform.position = new Vector3(position.x, position.y, transform.position.z);
        }

        /// <summary>
        /// Reads and writes localPosition, so the kept z is relative to the parent, unlike
        /// SetPositionXY, which keeps the world z.
        /// </summary>
        public static void SetPositionXYLocal(this Transform transform, Vector2 position) {
            transform.localPosition = new Vector3(position.x, position.y, transform.localPosition.z);
        }

        public static void SetPositionZ(this Transform transform, float z) {
            transform.position = new Vector3(transform.position.x, transform.position.y, z);
        }

        public static void SetPositionZLocal(this Transform transform, float z) {
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, z);
        }
    }
}
