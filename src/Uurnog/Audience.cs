/*
 * Picks a human look from humanVariations by the configured variation index at spawn and mirrors
 * it by scaling x with the configured direction. Each frame it swaps the mesh between the
 * eyes-closed and standing forms by asking eyeAnimator.
 */
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

using UnityEngine;


namespace Uurnog {
    public class Audience : SpawnableBase {
        public HumanVariations humanVariations;
        private HumanVariations.Variation variation;

        public EyeAnimator eyeAnimator;

        private MeshFilter meshFilter;

        protected override void OnSpawn() {
            base.OnSpawn();

            meshFilter = GetComponent<MeshFilter>();

            variation = humanVariations.variations[configuration.variation];

            transform.localScale = new Vector3(configuration.direction, 1f, 1f);
        }

        protected override void Update() {
            base.Update();

            meshFilter.sharedMesh = eyeAnimator.IsEyesClosed() ? variation.normalState.eyesClosed : variation.normalState.standing;
        }
    }
}
