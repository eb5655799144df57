/*
 * A cube that leaps away from the nearest human within range once it is grounded and its hop
 * countdown has hit zero. The leap is an impulse plus spin, and afterwards the countdown restarts.
 * FixedUpdate runs the countdown only while grounded and keeps it full while carried. The search
 * runs in FixedRotaryUpdate10 against a human list cached from the zone until OnAdopted clears it.
 * Update shows eye or talk meshes and jiggles the visual child on each new talk frame, resetting
 * it when talk ends. Hop tuning lives in each HopperVariation.
 */
using System.Collections.Generic;
using Gadgets;
using DravaVia;
using UnityEngine;

namespace Uurnog
{
    public class Hopper : CubeBase
    {
        [Header("General")]
        public GameObject spikes;

        [Header("Animation")]
        public Transform visualTransform;

        public float talkMaxAngle = 1.0f;
        public float talkMaxDistance = 0.1f;

        /// <summary>
        /// -1 means not talking last frame; the first talk frame only records itself, so jiggling
        /// starts at the next frame change.
        /// </summary>
        private int lastTalkFrame = -1;

        private EyeAnimator eyeAnimator;

        [Header("Variations")]
        public HopperVariation[] variations;

        public HopperVariation[] spikedVariations;

        private HopperVariation variation;

        [Header("Hop")]
        public Bleep hopSFX;

        private GroundController groundController;

        private float hopCountdown;

        /// <summary>
        /// Squared so the range check skips square roots; hopDistance 5 gives 25.
        /// </summary>
        private float hopSqrDistance;

        private List<SpawnableBase> humans;

        /// <summary>
        /// Adds hop tuning to a look, so plain and spiked variations can hop differently.
        /// </summary>
        [System.Serializable]
        public class HopperVariation : CubeVariation
        {
            public Vector2 hopVector = new Vector2(7.0f, 11.0f);
            public float hopTorque = 1.2f;
            public float hopInterval = 1.5f;
            public float hopDistance = 5.0f;
        }

        protected override void OnSpawn()
        {
            base.OnSpawn();

            this.groundController = GetComponent<GroundController>();

            this.eyeAnimator = GetComponent<EyeAnimator>();

            HopperVariation[] variations = this.configuration.spikes ? this.spikedVariations : this.variations;
            this.variation = variations[Mathf.RoundToInt(this.configuration.variation)];

            // Starting full means a fresh hopper waits a whole interval of grounded time before
            // its first hop.
            this.hopCountdown = this.variation.hopInterval;
            this.hopSqrDistance = this.variation.hopDistance * this.variation.hopDistance;

            if (this.configuration.spikes)
            {
                this.spikes.SetActive(true);
            }
        }

        public override int GetVariationCount()
        {
            return this.variations.Length;
        }

        public override CubeVariation GetCubeVariation(Configuration c)
        {
            // HopperVariation arrays are handed out as CubeVariation[] through array covariance.
            CubeVariation[] variations = c.spikes ? this.spikedVariations : this.variations;
            return variations[c.variation];
        }

        protected override void FixedRotaryUpdate10()
        {
            base.FixedRotaryUpdate10();

            // Hops only at exactly 0, which the Max clamp in FixedUpdate makes reachable.
            if (this.hopCountdown != 0.0f || !this.groundController.IsGrounded())
            {
                return;
            }

            float targetSqrDistance = float.PositiveInfinity;
            HumanBase target = null;
            Vector2 targetPosition = Vector2.zero;

            if (this.humans == null)
            {
                // Fetched on first search and reused; OnAdopted clears it so the next search asks
                // the zone again.
                this.humans = this.zone.GetSpawnablesByType(typeof(HumanBase));
            }

            for (int i = 0; i < this.humans.Count; i++)
            {
                // Entries that are not a HumanBase are skipped.
                HumanBase human = this.humans[i] as HumanBase;
                if (human != null)
                {
                    float sqrDistance = Vector2.SqrMagnitude(this.transform.position - human.transform.position);
                    // Within range by <=, nearest by strict <, so on a tie the earlier human stays
                    // the target.
                    if (sqrDistance <= this.hopSqrDistance && sqrDistance < targetSqrDistance)
                    {
                        targetSqrDistance = sqrDistance;
                        target = human;
                        targetPosition = human.transform.position;
                    }
                }
            }

            if (target != null)
            {
                // X is flipped to push away: a human to the right with hopVector (7, 11) gives
                // impulse (-7, 11) and torque +1.2; the upward part never changes sign.
                this.rigidbody2D.AddForce(Vector2.Scale(this.variation.hopVector, new Vector2(targetPosition.x > this.transform.position.x ? -1 : 1, 1.0f)), ForceMode2D.Impulse);
                this.rigidbody2D.AddTorque(targetPosition.x > this.transform.position.x ? this.variation.hopTorque : -this.variation.hopTorque, ForceMode2D.Impulse);
                this.hopCountdown = this.variation.hopInterval;
                this.bleepManager.AllocateAndPlay(this.hopSFX, this.transform, 1.0f);
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (IsCarried())
            {
                // A carried hopper keeps a full countdown, so after being dropped it waits a whole
                // interval on the ground.
                this.hopCountdown = this.variation.hopInterval;
                return;
            }
            if (this.groundController.IsGrounded())
            {
                // Inside FixedUpdate deltaTime is the fixed step, so the countdown measures
                // grounded physics time.
                this.hopCountdown = Mathf.Max(this.hopCountdown - Time.deltaTime, 0.0f);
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
                    // Done once when talking stops, then lastTalkFrame is reset.
                    this.visualTransform.localPosition = Vector3.zero;
                    this.visualTransform.localRotation = Quaternion.identity;
                    this.lastTalkFrame = -1;
                }
                return;
            }

            int frame = GetTalkFrame();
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

        public override void OnAdopted()
        {
            base.OnAdopted();

            // Forces the next hop search to fetch humans from the zone again.
            this.humans = null;
        }

        public override bool IsGrounded()
        {
            return this.groundController.IsGrounded();
        }
    }
}
