/*
 * A cube that jumps away from the nearest Blargh within repulseDistance whenever it is grounded
 * and its repulse countdown is empty. On some jumps it also speaks a hurt line. Unlike Hopper, its
 * jump settings are component fields shared by all looks, and it asks the zone for Blarghs on
 * every search. FixedUpdate runs the countdown only while grounded and holds it full while
 * carried. Update swaps eye and talk meshes and shakes the visual child on each new talk frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Uurnog
{
    public class Plopp : CubeBase
    {
        [Header("General")]
        public GameObject spikes;

        [Header("Animation")]
        public Transform visualTransform;

        public float talkMaxAngle = 1.0f;
        public float talkMaxDistance = 0.1f;

        /// <summary>
        /// -1 means not talking last frame; the first talk frame is recorded without a shake.
        /// </summary>
        private int lastTalkFrame = -1;

        private EyeAnimator eyeAnimator;

        [Header("Repulse")]
        public Vector2 repulseVector = new Vector2(7.0f, 11.0f);
        public float repulseTorque = 1.2f;
        public float repulseInterval = 1.5f;
        public float repulseDistance = 5.0f;

        /// <summary>
        /// Starts at 0, so a fresh Plopp can jump at its first grounded check.
        /// </summary>
        private float repulseCountdown;

        private float repulseSqrDistance;

        public Bleep hopSFX;

        public float speakHurtChance = 0.3f;

        [Header("Variations")]
        public CubeVariation[] variations;

        public CubeVariation[] spikedVariations;

        private CubeVariation variation;

        private GroundController groundController;

        protected override void OnSpawn()
        {
            base.OnSpawn();

            this.groundController = GetComponent<GroundController>();

            this.eyeAnimator = GetComponent<EyeAnimator>();

            CubeVariation[] variations = this.configuration.spikes ? this.spikedVariations : this.variations;
            this.variation = variations[Mathf.RoundToInt(this.configuration.variation)];

            if (this.configuration.spikes)
            {
                this.spikes.SetActive(true);
            }

            // Squared once here for distance checks; repulseDistance 5 gives 25.
            this.repulseSqrDistance = this.repulseDistance * this.repulseDistance;
        }

        public override int GetVariationCount()
        {
            return this.variations.Length;
        }

        public override CubeVariation GetCubeVariation(Configuration c)
        {
            CubeVariation[] variations = c.spikes ? this.spikedVariations : this.variations;
            return variations[c.variation];
        }

        protected override void FixedRotaryUpdate10()
        {
            base.FixedRotaryUpdate10();

            // Fires only at exactly 0, reachable through the Max clamp in FixedUpdate.
            if (this.repulseCountdown != 0.0f || !this.groundController.IsGrounded())
            {
                return;
            }

            float targetSqrDistance = float.PositiveInfinity;
            Blargh target = null;
            Vector2 targetPosition = Vector2.zero;

            // Fetched fresh each search; the direct cast expects every entry to be a Blargh.
            List<SpawnableBase> blarghs = this.zone.GetSpawnablesByType(typeof(Blargh));
            for (int i = 0; i < blarghs.Count; i++)
            {
                Blargh blargh = (Blargh)blarghs[i];
                float sqrDistance = Vector2.SqrMagnitude(this.transform.position - blargh.transform.position);
                // Ties keep the earlier Blargh as target.
                if (sqrDistance <= this.repulseSqrDistance && sqrDistance < targetSqrDistance)
                {
                    targetSqrDistance = sqrDistance;
                    target = blargh;
                    targetPosition = blargh.transform.position;
                }
            }

            if (target != null)
            {
                // Pushes away on x: a Blargh to the left with repulseVector (7, 11) gives impulse
                // (7, 11) and torque -1.2.
                this.rigidbody2D.AddForce(Vector2.Scale(this.repulseVector, new Vector2(targetPosition.x > this.transform.position.x ? -1 : 1, 1.0f)), ForceMode2D.Impulse);
                this.rigidbody2D.AddTorque(targetPosition.x > this.transform.position.x ? this.repulseTorque : -this.repulseTorque, ForceMode2D.Impulse);
                this.repulseCountdown = this.repulseInterval;
                this.bleepManager.AllocateAndPlay(this.hopSFX, this.transform, 1.0f);

                // With speakHurtChance 0.3, a Random.value below 0.3 speaks, so about three jumps
                // in ten.
                if (this.speakHurtChance > Random.value)
                {
                    Speak(Category.Hurt, true);
                }
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (IsCarried())
            {
                // Carried means a full countdown, so it waits a whole interval after landing.
                this.repulseCountdown = this.repulseInterval;
                return;
            }
            if (this.groundController.IsGrounded())
            {
                // Counts fixed steps only while grounded, clamped at zero.
                this.repulseCountdown = Mathf.Max(this.repulseCountdown - Time.deltaTime, 0.0f);
            }
        }

        protected override void Update()
        {
            base.Update();

            if (!IsTalking())
            {
                this.meshFilter.sharedMesh = this.eyeAnimator.IsEyesClosed() ? this.variation.closeEyes : this.variation.normal;

                // reset visuals
                if (this.lastTalkFrame != -1)
                {
                    this.visualTransform.localPosition = Vector3.zero;
                    this.visualTransform.localRotation = Quaternion.identity;
                    this.lastTalkFrame = -1;
                }
                return;
            }

            int frame = GetTalkFrame();
            // The talk frame index must exist in the variation's talk array.
            this.meshFilter.sharedMesh = this.variation.talk[frame];

            // do a squishing movement
            if (this.lastTalkFrame != frame && this.lastTalkFrame != -1)
            {
                // Random offset within talkMaxDistance and z tilt within ±talkMaxAngle degrees.
                this.visualTransform.localPosition = Random.insideUnitCircle * this.talkMaxDistance;
                this.visualTransform.localEulerAngles = new Vector3(0, 0, Random.Range(-this.talkMaxAngle, this.talkMaxAngle));
            }

            this.lastTalkFrame = frame;
        }

        public override bool IsGrounded()
        {
            return this.groundController.IsGrounded();
        }
    }
}
