/*
 * Snaps this transform to whichever of the four 90-degree orientations best matches the master's
 * right vector.
 */
using UnityEngine;

namespace Uurnog
{
    public class ScannerOrbRotator : MonoBehaviour
    {
        public Transform master;

        public float minDifference = 0.1f;

        private void Update()
        {
            float xDot = Vector2.Dot(master.right, Vector2.right);
            float yDot = Vector2.Dot(master.right, Vector2.up);

            // This acts as a dead zone. Near a diagonal, for example at 45 degrees where both dots
            // are about 0.707, the difference is under minDifference and the previous orientation
            // is kept.
            if (Mathf.Abs(Mathf.Abs(xDot) - Mathf.Abs(yDot)) >= minDifference)
            {
                if (Mathf.Abs(xDot) >= Mathf.Abs(yDot))
                {
                    transform.localEulerAngles = new Vector3(0, 0, xDot >= 0 ? 0 : 180);
                }
                else
                {
                    transform.localEulerAngles = new Vector3(0, 0, yDot >= 0 ? 270 : 90);
                }
            }
        }
    }
}
