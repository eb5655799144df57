/*
 * Draws each DistanceJoint2D under this object, inactive ones included, as a straight line. Awake
 * clones one activated copy of templateLineRenderer under parent for each joint, matched by array
 * index. LateUpdate moves each line's ends to its joint's anchor and connected anchor in world
 * space.
 */
using UnityEngine;

namespace Uurnog {
    public class UurnogJointRenderer : MonoBehaviour {
        public LineRenderer templateLineRenderer;
        public Transform parent;

        private DistanceJoint2D[] distanceJoints;
        private LineRenderer[] distanceLineRenderers;

        private void Awake() {
            distanceJoints = GetComponentsInChildren<DistanceJoint2D>(true);

            distanceLineRenderers = new LineRenderer[distanceJoints.Length];
            for(var i = 0; i < distanceLineRenderers.Length; i++) {
                var newLineRenderer = Instantiate(templateLineRenderer, parent, false);
                newLineRenderer.gameObject.SetActive(true);
                distanceLineRenderers[i] = newLineRenderer;
            }
        }

        private void LateUpdate() {
            for(var i = 0; i < distanceJoints.Length; i++) {
                var distanceJoint = distanceJoints[i];
                var start = distanceJoint.transform.TransformPoint(distanceJoint.anchor);
                var end = distanceJoint.connectedBody.transform.TransformPoint(distanceJoint.connectedAnchor);
                // Both ends are flattened onto parent's z so every line lies in one plane; each
                // joint needs a connectedBody for this lookup.
                start.z = end.z = parent.position.z;
                distanceLineRenderers[i].SetPosition(0, start);
                distanceLineRenderers[i].SetPosition(1, end);
            }
        }
    }
}
