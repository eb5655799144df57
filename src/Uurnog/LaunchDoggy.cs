/*
 * Each frame, compares the cursor with the doggy's on-screen position. Inside a rectangle, it
 * shows the wag animator's frame and mirrors the doggy to face the cursor; outside, it shows frame
 * 0 at its original scale. The eye animator chooses between the open-eye and closed-eye mesh
 * arrays.
 */
using UnityEngine;

namespace Uurnog
{
    /// <summary>
    /// A creepy doggy that wags and turns toward the cursor when it comes near :)
    /// </summary>
    public class LaunchDoggy : MonoBehaviour {
        [SerializeField] private Camera camera;
        [SerializeField] private MeshFilter meshFilter;
        [SerializeField] private Mesh[] wagEyesOpen;
        [SerializeField] private Mesh[] wagEyesClosed;
        [SerializeField] private Mesh bark;
        /// <summary>
        /// Half-width and half-height, in screen pixels, of the box around the doggy where it
        /// reacts.
        /// </summary>
        [SerializeField] private Vector2 reactDistance = new Vector2(200, 120);

        private Vector2 originalScale;
        
        private EyeAnimator eyeAnimator;
        private CycleAnimator wagAnimator;

        private void Awake() {
            eyeAnimator = GetComponent<EyeAnimator>();
            wagAnimator = GetComponent<CycleAnimator>();

            originalScale = meshFilter.transform.localScale;
        }

        void Update() {
            // The cast to Vector2 drops depth, so only the screen-space x and y offset counts.
            var offset = (Vector2) (Input.mousePosition - camera.WorldToScreenPoint(meshFilter.transform.position));
            var reacting = Mathf.Abs(offset.x) <= this.reactDistance.x && Mathf.Abs(offset.y) <= this.reactDistance.y;
            // Both mesh arrays are indexed by this frame, so they must have as many entries as the
            // wag animator has frames.
            var frame = reacting ? wagAnimator.GetFrame() : 0;
            meshFilter.sharedMesh = eyeAnimator.IsEyesClosed() ? wagEyesClosed[frame] : wagEyesOpen[frame];

            if (!reacting) {
                meshFilter.transform.localScale = originalScale;
                return;
            }
            
            // Mathf.Sign returns 1 for 0, so a cursor directly above or below keeps the normal
            // orientation.
            var mirrorScale = (int)Mathf.Sign(offset.x);
            meshFilter.transform.localScale = Vector3.Scale(originalScale, new Vector3(mirrorScale, 1, 1));
        }
    }
}
