/*
 * A pickupable bird alternates between resting and flying on its own, and when carried acts as a
 * flap that boosts its carrier upward and caps the carrier's fall speed. Configuration fields hold
 * its state: floatA is the current state's timer, floatB the state index that the state machine
 * resumes from on spawn, and floatC a use cursor that weakens repeated flaps and recovers in the
 * air and on the ground. Update draws the current state and starts or stops the looping flap
 * sound. FixedUpdate moves between Carried and Resting as IsCarried changes, works out grounding
 * and flap recharge, and then runs the current state's physics.
 */
using System;
using CallaLia;
using DravaVia;
using BridaNex;
using UnityEngine;

namespace Uurnog
{
    public class Bird : PickupableBase
    {
        private LoopManager loopManager;
        /// <summary>
        /// Counts the consecutive grounded FixedUpdate steps still needed before floatC is reset to
        /// 0.
        /// </summary>
        private int rechargeCountdown = 0;

        /// <summary>
        /// Time of the last useForces key, used as the upper limit for floatC.
        /// </summary>
        private float useCursorMaxT;
        
        [Header("Use")]
        public int rechargeTime = 4;
        
        [Header("Spikes")]
        public GameObject spikes;
        
        [Header("Position Correction")]
        public SpeedMatcher positionSpeedMatcher = new SpeedMatcher();
        /// <summary>
        /// In Resting, sampledX is re-sampled when the bird drifts more than this from it.
        /// </summary>
        public float groundThreshold = 0.12f;
        /// <summary>
        /// In Flying, the position correction only pulls when the bird is within this distance of
        /// sampledX.
        /// </summary>
        public float airThreshold = 0.5f;

        [Header("Angle Correction")]
        public SpeedMatcher rotationSpeedMatcher = new SpeedMatcher();
        /// <summary>
        /// When free, the bird counts as grounded for animation and rest timing only if its
        /// rotation is within this many degrees of upright.
        /// </summary>
        public float groundedMaxAngle = 5.0f;
        public float flapReleaseTime = 0.2f;

        [Header("Animation")]
        public MeshFilter meshFilter;
        private CycleAnimator cycleAnimator;
        private EyeAnimator eyeAnimator;
        
        [Serializable]
        public class MeshCollection
        {
            public Mesh stand;
            public Mesh standCloseEyes;
            
            /// <summary>
            /// Indexed by cycleAnimator.GetFrame().
            /// </summary>
            public Mesh[] flyCycle;
            public Mesh flyCloseEyes;
        }

        [Serializable]
        public class Variation
        {
            [Header("Visuals")]
            public Color effectColor;
            public MeshCollection meshCollection;
            public MeshCollection spikyMeshCollection;
            
            [Header("Behaviour")]
            public float restTime = 8.0f;
            public float flyTime = 4.0f;
            /// <summary>
            /// Evaluated at the flap index within the current flight: 8 for the first flap, falling
            /// linearly to 2 by index 5.
            /// </summary>
            public AnimationCurve flapForces = AnimationCurve.Linear(0.0f, 8.0f, 5.0f, 2.0f);
            public float flyHorizontalForce;
            public float flapInterval = 0.5f;
            public bool usePositionCorrection = false;
            
            /// <summary>
            /// Both curves are indexed by floatC. At cursor 0 the defaults keep 0.3 of the current
            /// vertical velocity and add 8; at cursor 5 they keep all of it and add 2.
            /// </summary>
            public AnimationCurve useVelocityMultipliers = AnimationCurve.Linear(0.0f, 0.3f, 5.0f, 1.0f);
            public AnimationCurve useForces = AnimationCurve.Linear(0.0f, 8.0f, 5.0f, 2.0f);
            public float useMaxVelocity = 16.0f;
            /// <summary>
            /// Added to floatC on each use, scaled by the fraction of the full force actually
            /// applied.
            /// </summary>
            public float useCursorShift = 1.0f;
            public float carriedMaxFallSpeed = 6.0f;
            /// <summary>
            /// Rate per second at which floatC falls while the bird is airborne; 3 removes one
            /// use's shift of 1 in a third of a second.
            /// </summary>
            public float cursorCooldown = 3.0f;
            public float doubleJumpVelocity = 6.0f;
        }
        [Header("Variations")]
        public Variation[] variations;

        /// <summary>
        /// The looping flap sound in Update follows this flag.
        /// </summary>
        private bool flapAnimationIsPlaying = false;

        [Header("SFX")]
        public Bleep flapSFX;
        public Bleep flapLoop;
        private LoopVoice flapVoice = null;

        private Variation variation;
        private MeshCollection meshCollection;

        private enum StateEnum
        {
            Init, Resting, Flying, Carried
        }
        private StateMachine stateMachine;

        private GroundController groundController;
        private MainCameraController mainCameraController;

        /// <summary>
        /// Used for animation and rest timing. A carried bird always counts as grounded here; the
        /// carrier's own ground test drives the flap recharge instead.
        /// </summary>
        private bool grounded;

        /// <summary>
        /// Anchor x for the position correction, re-sampled in Resting.
        /// </summary>
        private float sampledX;

        private float flapCountdown;
        private int flapIndex;
        /// <summary>
        /// Limits the bird to one turn per rest.
        /// </summary>
        private bool hasTurned;

        protected override void OnSpawn()
        {
            base.OnSpawn();
            this.mainCameraController = UnityEngine.Camera.main.GetComponent<MainCameraController>();
            this.loopManager = Octopus.GetManager<LoopManager>();
            this.groundController = this.GetComponent<GroundController>();
            this.cycleAnimator = this.GetComponent<CycleAnimator>();
            this.eyeAnimator = this.GetComponent<EyeAnimator>();
            this.variation = this.variations[Mathf.RoundToInt(this.configuration.variation)];
            // With spikes configured, the spiky mesh set is used for every animation.
            this.meshCollection = this.configuration.spikes ? this.variation.spikyMeshCollection : this.variation.meshCollection;
            this.rechargeCountdown = this.rechargeTime;
            this.damageEffectColor = this.variation.effectColor;
            if (this.configuration.spikes)
            {
                this.spikes.SetActive(true);
            }
            
            // AnimationCurve keys are sorted by time, so the last key holds the largest time.
            this.useCursorMaxT = this.variation.useForces.keys[this.variation.useForces.keys.Length - 1].time;

            this.sampledX = this.transform.position.x;

            // The state machine starts at the index stored in floatB, so a saved state resumes.
            // The State entries must stay in StateEnum order.
            this.stateMachine = new StateMachine((int)this.configuration.floatB, true, false,
                new StateMachine.State(null, this.InitUpdate),
                new StateMachine.State(this.EnterResting, this.RestingUpdate, this.RestingFixedUpdate),
                new StateMachine.State(this.EnterFlying, this.FlyingUpdate, this.FlyingFixedUpdate),
                new StateMachine.State(this.EnterCarried, this.CarriedUpdate, this.CarriedFixedUpdate)); 
        }

        protected override void Update()
        {
            base.Update();
            // Flips the mesh horizontally by the rounded facing direction.
            this.meshFilter.transform.localScale = new Vector3(Mathf.RoundToInt(this.configuration.direction), 1, 1);
            this.stateMachine.Update();
            
            if (this.flapAnimationIsPlaying)
            {
                // A voice is taken once when flapping starts and released with a decay when it
                // stops, so the loop never stacks.
                if (this.flapVoice == null)
                {
                    this.flapVoice = this.loopManager.GetFreeVoice().Take(this.transform);
                    this.flapVoice.Play(this.flapLoop, 1.0f);
                }
            }
            else
            {
                if (this.flapVoice != null)
                {
                    this.flapVoice.ReleaseAndDecay(this.flapReleaseTime);
                    this.flapVoice = null;
                }
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // The state follows the carry status: picking up enters Carried, and releasing goes to
            // Resting.
            if (this.IsCarried() && this.stateMachine.GetCurrentState() != (int)StateEnum.Carried)
            {
                this.stateMachine.ChangeState((int)StateEnum.Carried);
            }

            if (!this.IsCarried() && this.stateMachine.GetCurrentState() == (int)StateEnum.Carried)
            {
                this.stateMachine.ChangeState((int)StateEnum.Resting);
            }
            
            bool isGrounded = false;

            var carryingHuman = this.GetCarryingHuman();
            if (carryingHuman != null)
            {
                this.grounded = true;
                // When carried, the flap recharge depends on the carrier's precise ground test.
                if (carryingHuman.IsGrounded(HumanBase.GroundTestMode.Precise))
                {
                    isGrounded = true;
                }
            }
            else
            {
                this.grounded = this.groundController.IsGrounded();
                isGrounded = this.grounded;
                // Tilting past groundedMaxAngle stops the grounded animation and the rest timer,
                // but recharge still uses the untilted test.
                this.grounded &= Mathf.Abs(this.rigidbody2D.rotation) < this.groundedMaxAngle;
                
                // Torque toward an upright rotation of 0, applied only while the bird is free.
                this.rigidbody2D.AddTorque(this.rotationSpeedMatcher.EvaluateAngular(this.rigidbody2D.rotation, this.rigidbody2D.angularVelocity, 0.0f));
            }

            if (isGrounded)
            {
                // floatC resets to 0 only after rechargeTime grounded steps in a row; any airborne
                // step restores the countdown. Example: with 4, the first four grounded steps
                // count down and the fifth clears the cursor.
                if (this.rechargeCountdown == 0)
                {
                    this.configuration.floatC = 0.0f;
                }
                else
                {
                    this.rechargeCountdown = Mathf.Max(this.rechargeCountdown - 1, 0);
                }
            }
            else
            {
                this.configuration.floatC = Mathf.Max(this.configuration.floatC - Time.deltaTime * this.variation.cursorCooldown, 0.0f);
                this.rechargeCountdown = this.rechargeTime;
            }
            
            this.stateMachine.FixedUpdate();
        }

        public override void PutDown()
        {
            base.PutDown();
            // Putting the bird down sends it downward at the variation's doubleJumpVelocity.
            this.rigidbody2D.velocity = Vector2.down * this.variation.doubleJumpVelocity;
        }

        protected override bool OnIsUsableByPlayer()
        {
            return true;
        }

        protected override void OnUse()
        {
            HumanBase human = this.GetCarryingHuman();
            // When carried, the boost acts on the carrier's body; otherwise on the bird's own.
            var rigidbody2D = human != null ? human.rigidbody2D : this.rigidbody2D;
            
            Vector2 velocity = rigidbody2D.velocity;
            // Damps the existing vertical speed first: at cursor 0 with the defaults, a fall at
            // -10 becomes -3 before the boost.
            velocity.y *= this.variation.useVelocityMultipliers.Evaluate(this.configuration.floatC);
            rigidbody2D.velocity = velocity;

            float forceScalar = this.variation.useForces.Evaluate(this.configuration.floatC);
            // The room left under useMaxVelocity, measured at the body's local origin and never
            // negative.
            float remainingSpaceToMax = Mathf.Max(this.variation.useMaxVelocity - rigidbody2D.GetRelativePointVelocity(Vector2.zero).y, 0.0f);
            float finalForce = Mathf.Min(forceScalar, remainingSpaceToMax);
            // Example: a force of 8 with a current y speed of 12 and a maximum of 16 leaves room
            // for 4, so finalForce is 4 and the multiplier 0.5, and the cursor advances by half of
            // useCursorShift.
            float forceScalarMultiplier = finalForce / forceScalar;

            // Added directly as a velocity change along the body's up axis, not as a force.
            rigidbody2D.velocity += (Vector2)rigidbody2D.transform.up * finalForce;

            this.bleepManager.AllocateAndPlay(this.flapSFX, this.transform, dspTime: -1);
            this.configuration.floatC = Mathf.Min(this.configuration.floatC + this.variation.useCursorShift * forceScalarMultiplier, this.useCursorMaxT);

            if (human as Player != null)
            {
                // Lets the main camera follow the player while airborne after a flap.
                this.mainCameraController.EnableTrackInAir();
            }
        }

        public override bool IsGrounded()
        {
            return this.groundController.IsGrounded();
        }

        /// <summary>
        /// Runs for one update only when the bird starts in Init: it sets the standing mesh and
        /// moves straight to Resting.
        /// </summary>
        private void InitUpdate()
        {
            this.meshFilter.sharedMesh = this.meshCollection.stand;
            this.stateMachine.ChangeState((int)StateEnum.Resting);
        }

        private void EnterResting()
        {
            // Timer and state are written into the configuration so that they persist.
            this.configuration.floatA = this.variation.restTime;
            this.configuration.floatB = this.stateMachine.GetCurrentState();
            this.hasTurned = false;
        }

        private void RestingUpdate()
        {
            if (this.variation.usePositionCorrection)
            {
                if (Mathf.Abs(this.transform.position.x - this.sampledX) > this.groundThreshold)
                {
                    this.sampledX = this.transform.position.x;
                }
            }

            // Flapping (and its sound) shows whenever the resting bird is off the ground.
            this.flapAnimationIsPlaying = !this.grounded;
            
            if (this.grounded)
            {
                this.meshFilter.sharedMesh = this.eyeAnimator.IsEyesClosed() ? this.meshCollection.standCloseEyes : this.meshCollection.stand;
            }
            else
            {
                this.meshFilter.sharedMesh = this.eyeAnimator.IsEyesClosed() ? this.meshCollection.flyCloseEyes : this.meshCollection.flyCycle[this.cycleAnimator.GetFrame()];
            }
            
            if (this.grounded)
            {
                this.configuration.floatA = Mathf.Max(this.configuration.floatA - Time.deltaTime, 0.0f);
                // Turns once when the remaining rest time drops below half: with restTime 8, that
                // is below 4.
                if (!this.hasTurned && this.configuration.floatA < this.variation.restTime / 2.0f)
                {
                    this.configuration.direction = -this.configuration.direction;
                    this.hasTurned = true;
                }
            }
                
            if (this.configuration.floatA == 0.0f)
            {
                this.stateMachine.ChangeState((int)StateEnum.Flying);
            }
        }
        
        private void RestingFixedUpdate()
        {
        }

        private void EnterFlying()
        {
            // Flight lasts flyTime, counted down whether or not the bird touches the ground.
            this.configuration.floatA = this.variation.flyTime;
            this.configuration.floatB = this.stateMachine.GetCurrentState();
            // A countdown of 0 makes the first flap happen on the first physics step of the
            // flight.
            this.flapCountdown = 0.0f;
            this.flapIndex = 0;
            this.flapAnimationIsPlaying = true;
        }

        private void FlyingUpdate()
        {
            this.meshFilter.sharedMesh = this.eyeAnimator.IsEyesClosed() ? this.meshCollection.flyCloseEyes : this.meshCollection.flyCycle[this.cycleAnimator.GetFrame()];
            this.configuration.floatA = Mathf.Max(this.configuration.floatA - Time.deltaTime, 0.0f);
            
            if (this.configuration.floatA == 0.0f)
            {
                this.stateMachine.ChangeState((int)StateEnum.Resting);
            }
        }

        private void FlyingFixedUpdate()
        {
            // Constant horizontal push along the bird's right axis, signed by its facing
            // direction.
            this.rigidbody2D.AddForce(this.transform.right * this.configuration.direction * this.variation.flyHorizontalForce);
            this.flapCountdown = Mathf.Max(this.flapCountdown - Time.deltaTime, 0.0f);
            if (this.flapCountdown == 0.0f)
            {
                // Multiplying by mass makes the impulse change velocity by exactly the curve
                // value.
                this.rigidbody2D.AddForce((Vector2)this.transform.up * this.variation.flapForces.Evaluate(this.flapIndex) * this.rigidbody2D.mass, ForceMode2D.Impulse);
                this.bleepManager.AllocateAndPlay(this.flapSFX, this.transform, dspTime: -1);
                this.flapIndex ++;
                this.flapCountdown = this.variation.flapInterval;
            }
            
            if (this.variation.usePositionCorrection)
            {
                // Only a bird already near sampledX is pulled back toward it; a bird farther away
                // is left alone.
                if (Mathf.Abs(this.transform.position.x - this.sampledX) <= this.airThreshold)
                {
                    this.rigidbody2D.AddForce(Vector2.right * this.positionSpeedMatcher.Evaluate(this.transform.position.x, this.rigidbody2D.velocity.x, this.sampledX));
                }
            }
        }

        private void EnterCarried()
        {
            this.configuration.floatB = this.stateMachine.GetCurrentState();
        }

        private void CarriedUpdate()
        {
            var human = this.GetCarryingHuman();
            
            this.flapAnimationIsPlaying = false;
            if (human != null)
            {
                // Shows the standing pose when the carrier is loosely grounded, or when the cursor
                // is 0 and the carrier is rising, such as on a jump with no flap used yet.
                if (human.IsGrounded(HumanBase.GroundTestMode.Generous) || (this.configuration.floatC == 0.0f && human.rigidbody2D.velocity.y > 0.0f))
                {
                    this.meshFilter.sharedMesh = this.eyeAnimator.IsEyesClosed() ? this.meshCollection.standCloseEyes : this.meshCollection.stand;   
                }
                else
                {
                    this.flapAnimationIsPlaying = true;
                    this.meshFilter.sharedMesh = this.eyeAnimator.IsEyesClosed() ? this.meshCollection.flyCloseEyes : this.meshCollection.flyCycle[this.cycleAnimator.GetFrame()];
                }
            }
        }
        
        private void CarriedFixedUpdate()
        {
            var human = this.GetCarryingHuman();
            if (human != null)
            {
                var humanRigidbody = human.rigidbody2D;
                // Caps the carrier's downward speed at carriedMaxFallSpeed while keeping its
                // horizontal speed.
                if (humanRigidbody.velocity.y < -this.variation.carriedMaxFallSpeed)
                {
                    humanRigidbody.velocity = new Vector2(humanRigidbody.velocity.x, -this.variation.carriedMaxFallSpeed);
                }
            }
        }
    }
}
