/*
 * Highlight object that shows or hides its MeshRenderer. The renderer is fetched in Awake after
 * the base setup, so Enable and Disable need Awake to have run.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using DravaVia;
using Toolbox;

namespace Uurnog {
    public class PickupHilight : PlayObjectBase {

        private MeshRenderer meshRenderer;

        protected override void Awake() {
            base.Awake();

            meshRenderer = GetComponent<MeshRenderer>();
        }

        public void Enable() {
            meshRenderer.enabled = true;
        }

        public void Disable() {
            meshRenderer.enabled = false;
        }
    }
}
