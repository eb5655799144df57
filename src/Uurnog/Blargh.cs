/*
 * A talking cube whose mesh is swapped every frame between resting, eyes-closed and talk-frame
 * meshes. The mesh set comes from one of two variation arrays, and the configuration's spikes flag
 * picks the array. OnSpawn picks the mesh set once and shows the spikes if needed; Update only
 * reads it. On despawn it stops its smell emission, arms that particle destructor with the zone
 * and destroys its own object.
 */
using UnityEngine;

namespace Uurnog
{
    public class Blargh : CubeBase
    {
        [Header("General")]
        public GroundController groundController;

        public GameObject spikes;

        [Header("Smell")]
        public AutoDestructParticleSystem smellParticleDestructor;

        [Header("Animation")]
        private EyeAnimator eyeAnimator;

        [Header("Variations")]
        public CubeVariation[] variations;

        public CubeVariation[] spikedVariations;

        private CubeVariation variation;

        protected override void OnSpawn()
        {
            base.OnSpawn();

            this.eyeAnimator = GetComponent<EyeAnimator>();

            // Spiked and plain looks index separate arrays with the same number, so both need an
            // entry at every variation index in use; the value is rounded before indexing.
            CubeVariation[] variations = this.configuration.spikes ? this.spikedVariations : this.variations;
            this.variation = variations[Mathf.RoundToInt(this.configuration.variation)];

            if (this.configuration.spikes)
            {
                this.spikes.SetActive(true);
            }
        }

        /// <summary>
        /// Counts only the plain array, not the spiked one.
        /// </summary>
        public override int GetVariationCount()
        {
            return this.variations.Length;
        }

        public override CubeVariation GetCubeVariation(Configuration c)
        {
            CubeVariation[] variations = c.spikes ? this.spikedVariations : this.variations;
            return variations[c.variation];
        }

        protected override void Update()
        {
            base.Update();

            if (!IsTalking())
            {
                // Eye state comes from the EyeAnimator found in OnSpawn; while talking,
                // GetTalkFrame picks the mesh instead and must stay below talk.Length.
                this.meshFilter.sharedMesh = this.eyeAnimator.IsEyesClosed() ? this.variation.closeEyes : this.variation.normal;
            }
            else
            {
                this.meshFilter.sharedMesh = this.variation.talk[GetTalkFrame()];
            }
        }

        public override void Despawn(bool wasDamaged)
        {
            base.Despawn(wasDamaged);

            // Emission is switched off and the destructor armed with this zone before the cube's
            // own object is destroyed.
            this.smellParticleDestructor.SetEmission(false);
            this.smellParticleDestructor.Arm(this.zone);

            Destroy(this.gameObject);
        }

        public override bool IsGrounded()
        {
            return this.groundController.IsGrounded();
        }
    }
}
