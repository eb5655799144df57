/*
 * Shows a short directional ping on a per-instance copy of the renderer's material. Ping sets the
 * colours for adjacent-zone or this-zone pings and restarts t. Update then advances t to 1,
 * driving the shader's _Animate value through pingCurve, faster for near targets.
 */
using UnityEngine;

namespace Uurnog
{
    public class ScannerIndicator : MonoBehaviour
    {
        private float distance;

        private Material material;

        private bool initialized;

        public float pingSpeed = 1f;

        public AnimationCurve pingCurve = AnimationCurve.Linear(0, -1, 1, 1f);

        public AnimationCurve distanceToPingSpeed = AnimationCurve.Linear(2, 3, 6, 1f);

        private float t = 1;

        public Color adjacentLerpFrom = Color.yellow;
        public Color adjacentLerpTo = Color.white;
        public Color thisLerpFrom = Color.cyan;
        public Color thisLerpTo = Color.white;

        public void Ping(float distance, bool isThisZone)
        {
            if (!initialized)
            {
                var mr = GetComponent<MeshRenderer>();
                // The shared material is copied on the first ping so colour changes affect only
                // this renderer. OnDestroy destroys that copy.
                mr.sharedMaterial = material = new Material(mr.sharedMaterial);
                initialized = true;
            }

            this.distance = distance;
            material.SetColor("_LerpFrom", isThisZone ? thisLerpFrom : adjacentLerpFrom);
            material.SetColor("_LerpTo", isThisZone ? thisLerpTo : adjacentLerpTo);
            t = 0;
        }

        private void Update()
        {
            if (!initialized) { return; }

            material.SetFloat("_Animate", pingCurve.Evaluate(t));
            // Speed is scaled by distance. At distance 2 the ping runs three times faster than at
            // distance 6 or beyond.
            t = Mathf.Min(t + Time.deltaTime * pingSpeed * distanceToPingSpeed.Evaluate(distance), 1);
        }

        private void OnDestroy()
        {
            if (initialized)
            {
                Destroy(material);
            }
        }
    }
}
