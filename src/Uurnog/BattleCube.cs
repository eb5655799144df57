/*
 * A pickupable cube follows a nearby human and fires charged bullets at a target. The hack mode
 * stored in configuration.floatA decides whom it follows and what it shoots. FixedRotaryUpdate40
 * picks the stalk target and the attack target. FixedUpdate pushes the cube toward a hover point
 * beside the stalk target, turns it toward configuration.rotation * 90 degrees, and runs a
 * charge-then-fire cycle with a cooldown. OnUse switches the mode to aid whoever uses the cube,
 * and RefreshParticleSystemStatuses shows the current mode. OnSpawn must run first, because it
 * sets the variation, the squared ranges, singletonManager and the delay machine that the other
 * methods read.
 */
using System;
using CallaLia;
using DravaVia;
using BridaNex;
using UnityEngine;

namespace Uurnog
{
    public class BattleCube : PickupableBase
    {
        [Header("General")]
        public GroundController groundController;
        public MeshFilter meshFilter;
        
        /// <summary>
        /// Per-variation meshes (normal when idle, active for the charge flash), the bullet prefab,
        /// and stalk tuning applied on top of the shared fields.
        /// </summary>
        [Serializable]
        public class Variation
        {
            public Mesh normal;
            public Mesh active;
            public Bullet bullet;
            public bool isImmuneToInfection;
            /// <summary>
            /// Added after the direction-flipped stalkOffset, so its x is not mirrored by the stalk
            /// target's facing.
            /// </summary>
            public Vector2 variationStalkOffset = Vector2.zero;
            public float variationForceMultiplier = 1.0f;
        }
        public Variation[] variations;

        public SpeedMatcher rotationSpeedMatcher = new SpeedMatcher();

        public float doubleJumpVelocity = 4.0f;

        [Header("Stalk")]
        public float stalkDistance = 15f;
        public Vector2 stalkOffset = new Vector2(2.5f, 5f);
        /// <summary>
        /// Evaluated at the distance from the cube to the hover point, so the pull grows with
        /// distance: with the default curve, 6 units away gives a force of 2.
        /// </summary>
        public AnimationCurve stalkForce = AnimationCurve.Linear(0.0f, 0.0f, 15.0f, 5.0f);
        /// <summary>
        /// Applied per axis with Vector2.Scale, so the defaults double the vertical pull relative
        /// to the horizontal pull.
        /// </summary>
        public Vector2 forceMultiplier = new Vector2(1.0f, 2.0f);

        [Header("Attack")] 
        public float attackTargetDistance = 7f;
        /// <summary>
        /// Minimum x gap that VerifyAttackSafety requires beyond the ally before a target counts as
        /// safe to shoot.
        /// </summary>
        public float hackedSafetyMargin = 4f;

        /// <summary>
        /// Each bullet gets fromVelocity (this speed plus inherited cube velocity) and toVelocity
        /// (toBulletSpeed, with no inheritance).
        /// </summary>
        public float fromBulletSpeed = 8f;
        public float toBulletSpeed = 15f;
        public float inheritVelocity = 0.6f;
        public float cooldownTime = 2.0f;
        
        /// <summary>
        /// chargeCursor counts down from this value, and chargeCursor / chargeTime gives chargeT,
        /// which runs from 1 at the start of a charge to 0 at the shot.
        /// </summary>
        public float chargeTime = 0.5f;
        [Header("Charge")]
        private float chargeCursor;
        public CycleAnimator cycleAnimator;
        /// <summary>
        /// Flash cycles per second, indexed by chargeT: the default gives 1 at the start of a
        /// charge and 20 just before firing, so the flashing speeds up.
        /// </summary>
        public AnimationCurve chargeFrequency = AnimationCurve.Linear(0.0f, 20.0f, 1.0f, 1.0f);
        /// <summary>
        /// Wraps within [0, 1); the first half shows the normal mesh and the second half the active
        /// mesh.
        /// </summary>
        private float chargeAnimationCursor;
        private Variation variation = null;

        private float attackTargetSqrDistance;
        private DestructableBase attackTarget = null;

        public Bleep chargeSFX;
        /// <summary>
        /// A charge sound plays each time the animation cursor crosses between halves, which is
        /// detected by comparing with this flag.
        /// </summary>
        private bool lastChargeFlag = false;

        [Header("Sound")]
        public AnimationCurve shootPitch = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 2.0f);
        
        private float stalkSqrDistance;
        private HumanBase stalkTarget = null;

        [Header("Hack")]
        public Explosion playerHackExplosion;
        public Explosion otherHumanHackExplosion;

        public ParticleSystem unhackedParticles;
        public ParticleSystem playerParticles;
        public ParticleSystem otherHumanParticles;

        [Header("Sudden Rotation")]
        public float suddenRotationMinInterval = 0.2f;
        public float suddenRotationMaxInterval = 3.0f;
        public float suddenRotationMaxForce = 800f;

        /// <summary>
        /// The int payload is ignored; the machine only schedules SuddenRotation.
        /// </summary>
        private DelayMachine<int> suddenRotationDelayMachine;

        /// <summary>
        /// While nonzero, firing is blocked; it only counts down in the stop-firing branch, which
        /// is always taken while it is nonzero.
        /// </summary>
        private float cooldownCountdown = 0.0f;

        private SingletonManager singletonManager;

        /// <summary>
        /// Stored as a float in configuration.floatA and read back through an int cast, so the
        /// declared order fixes the values: 0 Unhacked, 1 AidPlayer, 2 AidOtherHuman, 3
        /// UnhackedAttackItems.
        /// </summary>
        public enum HackMode
        {
            Unhacked, AidPlayer, AidOtherHuman, UnhackedAttackItems
        }

        protected override void OnSpawn()
        {
            base.OnSpawn();
            
            // configuration.variation indexes the array directly; an out-of-range value throws
            // here.
            this.variation = this.variations[this.configuration.variation];
            this.meshFilter.sharedMesh = this.variation.normal;

            this.stalkSqrDistance = this.stalkDistance * this.stalkDistance;
            this.attackTargetSqrDistance = this.attackTargetDistance * this.attackTargetDistance;

            this.singletonManager = Octopus.GetManager<SingletonManager>();

            // Each charge starts with the full charge delay.
            chargeCursor = chargeTime;

            this.suddenRotationDelayMachine = new DelayMachine<int>(this.SuddenRotation);
            // SuddenRotation reschedules itself, so this first call starts an endless series of
            // random kicks.
            this.suddenRotationDelayMachine.Delay(0, UnityEngine.Random.Range(this.suddenRotationMinInterval, this.suddenRotationMaxInterval));
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Brings the particle systems in line with whatever mode floatA holds when the cube is
            // enabled.
            this.RefreshParticleSystemStatuses();
        }

        protected override void OnDamageCallback(DamageType damageType)
        {
            base.OnDamageCallback(damageType);
            if (damageType == DamageType.Blast)
            {
                // A blast turns gravity on, so the cube falls afterwards; nothing in this class
                // sets gravityScale back.
                this.rigidbody2D.gravityScale = 1.0f;
            }
        }

        protected override bool OnIsUsableByPlayer()
        {
            // floatA 1.0 is AidPlayer, so the player can't use a cube that already aids them.
            return !(this.configuration.floatA == 1.0f);
        }

        private void SuddenRotation(int dummy)
        {
            // Changes angular velocity directly rather than adding torque, by a random amount
            // within ±suddenRotationMaxForce.
            this.rigidbody2D.angularVelocity += UnityEngine.Random.Range(-this.suddenRotationMaxForce, this.suddenRotationMaxForce);
            this.suddenRotationDelayMachine.Delay(0, UnityEngine.Random.Range(this.suddenRotationMinInterval, this.suddenRotationMaxInterval));
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed timestep.
            this.suddenRotationDelayMachine.Update(UnityEngine.Time.deltaTime);

            HackMode hackMode = (HackMode)(int)this.configuration.floatA;

            // While carried, the cube gets neither stalk force nor rotation torque.
            if (!this.IsCarried())
            {
                if (this.stalkTarget != null)
                {
                    int direction = this.stalkTarget.GetConfiguration(false).direction;
                    // Hover point: the target's position plus stalkOffset with x mirrored by the
                    // target's direction (-1 gives (-2.5, 5) with the defaults), plus the
                    // variation offset.
                    Vector2 stalkOffset2 = (Vector2)this.stalkTarget.transform.position + new Vector2(this.stalkOffset.x * direction, this.stalkOffset.y) + this.variation.variationStalkOffset;
                    float force = this.stalkForce.Evaluate(Vector2.Distance(stalkOffset2, this.transform.position)) * this.variation.variationForceMultiplier;
                    Vector2 normalizedForceDirection = (stalkOffset2 - new Vector2(this.transform.position.x, this.transform.position.y)).normalized;
                    this.rigidbody2D.AddForce(force * Vector2.Scale(normalizedForceDirection, this.forceMultiplier));
                }
                
                this.rigidbody2D.AddTorque(this.rotationSpeedMatcher.EvaluateAngular(this.rigidbody2D.rotation, this.rigidbody2D.angularVelocity, this.configuration.rotation * 90.0f));
            }

            // Firing stops while cooling down, without a target, or while carried.
            bool shouldStopFiring = this.cooldownCountdown != 0.0f || this.attackTarget == null || this.IsCarried();
            if (!shouldStopFiring)
            {
                // Targets only refresh in FixedRotaryUpdate40, so in the aiding modes the safety
                // check is repeated every physics step as the ally and the target move.
                shouldStopFiring = hackMode != HackMode.Unhacked && hackMode != HackMode.UnhackedAttackItems && this.stalkTarget != null && !this.VerifyAttackSafety(this.stalkTarget, this.attackTarget);
            }

            if (shouldStopFiring)
            {
                // An interrupted charge restarts from the full chargeTime, and the flash mesh
                // reverts to normal.
                this.chargeCursor = this.chargeTime;
                this.meshFilter.sharedMesh = this.variation.normal;
                // The clamp at zero lets the exact != 0.0f test above end the cooldown.
                this.cooldownCountdown = Mathf.Max(this.cooldownCountdown - Time.deltaTime, 0.0f);
            }
            else
            {
                float chargeT = this.chargeCursor / this.chargeTime; 
                // Example: cursor 0.9 plus a rate of 20 times a step of 0.02 gives 1.3, which % 1
                // wraps to 0.3.
                this.chargeAnimationCursor = (this.chargeAnimationCursor + this.chargeFrequency.Evaluate(chargeT) * Time.deltaTime) % 1;
                bool chargeFlag = this.chargeAnimationCursor < 0.5f;

                if (this.lastChargeFlag != chargeFlag)
                {
                    this.bleepManager.AllocateAndPlay(this.chargeSFX, this.transform, pitch: this.shootPitch.Evaluate(chargeT), dspTime: -1);
                }

                this.lastChargeFlag = chargeFlag;
                this.meshFilter.sharedMesh = this.chargeAnimationCursor < 0.5f ? this.variation.normal : this.variation.active;
                
                // Clamping to zero makes the exact equality test below reliable.
                this.chargeCursor = Mathf.Max(this.chargeCursor - Time.deltaTime, 0.0f);
                if (this.chargeCursor == 0.0f)
                {
                    // The aim is taken at the moment of firing, straight at the target's current
                    // position.
                    Vector2 direction = ((Vector2)this.attackTarget.transform.position - (Vector2)this.transform.position).normalized;
                    Vector2 fromVelocity = direction * this.fromBulletSpeed;
                    // Only the starting velocity inherits the cube's motion, scaled by
                    // inheritVelocity (0.6 by default).
                    fromVelocity += this.rigidbody2D.velocity * this.inheritVelocity;
                    Vector2 toVelocity = direction * this.toBulletSpeed;
                    Bullet.Create(this.variation.bullet, this.collider2Ds, null, this.zone, this.transform.position, fromVelocity, toVelocity, 1.0f, this);
                    
                    // After a shot, the charge resets and the cooldown starts, which blocks the
                    // next charge for cooldownTime.
                    this.chargeCursor = this.chargeTime;
                    this.cooldownCountdown = this.cooldownTime;
                }
            }
        }

        /// <summary>
        /// Chooses the stalk target and the attack target; FixedUpdate only acts on what is stored
        /// here.
        /// </summary>
        protected override void FixedRotaryUpdate40()
        {
            base.FixedRotaryUpdate40();

            HackMode hackMode = (HackMode)(int)this.configuration.floatA;

            if (hackMode == HackMode.AidPlayer)
            {
                // In AidPlayer mode the cube always stalks the player, whatever the distance.
                this.stalkTarget = this.singletonManager.GetSingleton<Player>(true);
            }
            else
            {
                // In the other modes it stalks the nearest HumanBase. AidOtherHuman skips the
                // Player and ignores stalkDistance; the unhacked modes only consider humans within
                // stalkDistance.
                var spawnables = this.zone.GetSpawnablesByType(typeof(HumanBase));
                float closestSqrDistance = float.MaxValue;
                this.stalkTarget = null;
                for (int i = 0; i < spawnables.Count; i ++)
                {
                    if (hackMode == HackMode.AidOtherHuman && spawnables[i] as Player != null)
                    {
                        continue;
                    }
                    
                    var sqrDistance = Vector2.SqrMagnitude(spawnables[i].transform.position - this.transform.position);
                    if (hackMode != HackMode.AidOtherHuman && sqrDistance > this.stalkSqrDistance)
                    {
                        continue;
                    }
                    if (sqrDistance < closestSqrDistance)
                    {
                        this.stalkTarget = (HumanBase) spawnables[i];
                        closestSqrDistance = sqrDistance;
                    }
                }
            }

            if (hackMode == HackMode.Unhacked)
            {
                if (this.stalkTarget == null)
                {
                    this.attackTarget = null;
                    return;
                }
            
                // Unhacked: the cube attacks the human it stalks, once that human is within
                // attackTargetDistance (inclusive).
                this.attackTarget = Vector2.SqrMagnitude(this.stalkTarget.transform.position - this.transform.position) <= this.attackTargetSqrDistance ? this.stalkTarget : null;
            }
            else
            {
                // Aiding modes and UnhackedAttackItems: the attack target is the nearest
                // DestructableBase, other than the cube itself and the stalked human, strictly
                // inside the attack range. Every mode except UnhackedAttackItems also requires it
                // to pass VerifyAttackSafety.
                this.attackTarget = null;
                
                if (this.stalkTarget != null)
                {
                    var spawnables = this.zone.GetSpawnablesByType(typeof(DestructableBase));
                    float closestSqrDistance = float.MaxValue;
                    for (int i = 0; i < spawnables.Count; i ++)
                    {
                        DestructableBase candidateTarget = (DestructableBase)spawnables[i];
                        if (candidateTarget == this || candidateTarget == this.stalkTarget)
                        {
                            continue;
                        }

                        if (hackMode != HackMode.UnhackedAttackItems && !this.VerifyAttackSafety(this.stalkTarget, candidateTarget))
                        {
                            continue;
                        }
                        
                        var sqrDistance = Vector2.SqrMagnitude(spawnables[i].transform.position - this.transform.position);
                        if (sqrDistance >= this.attackTargetSqrDistance || sqrDistance >= closestSqrDistance)
                        {
                            continue;
                        }
                        this.attackTarget = candidateTarget;
                        closestSqrDistance = sqrDistance;
                    }
                }
                
                // A cube aiding another human that is no longer found falls back to Unhacked (0)
                // and updates its particles.
                if (hackMode == HackMode.AidOtherHuman && this.stalkTarget == null)
                {
                    this.configuration.floatA = 0;
                    this.RefreshParticleSystemStatuses();
                }
            }
        }

        public override bool IsGrounded()
        {
            return this.groundController.IsGrounded();
        }

        /// <summary>
        /// Returns true only when the target and the cube are on the same x side of the ally and
        /// the target lies more than hackedSafetyMargin beyond the ally. Example: ally x 0, cube x
        /// 3, margin 4 gives false for a target at x 3.5, true at x 4.5, and false at x -6.
        /// Mathf.Sign(0) is 1, so a cube level with the ally counts as being on the positive side.
        /// </summary>
        private bool VerifyAttackSafety(HumanBase ally, DestructableBase target)
        {
            float distance = target.transform.position.x - ally.transform.position.x;
            float allyDistance = this.transform.position.x - ally.transform.position.x;
            if (Mathf.Sign(distance) != Mathf.Sign(allyDistance))
            {
                return false;
            }

            // A target at the ally's exact x is always rejected.
            if (distance == 0)
            {
                return false;
            }

            if (distance > 0.0f)
            {
                return target.transform.position.x > ally.transform.position.x + this.hackedSafetyMargin;
            }
            return target.transform.position.x < ally.transform.position.x - this.hackedSafetyMargin;
        }

        protected override void OnUse()
        {
            // The carrier takes priority; with no carrier the player is used, and with neither the
            // call does nothing.
            var human = this.GetCarryingHuman();
            if (human == null)
            {
                human = this.singletonManager.GetSingleton<Player>(true);
            }

            if (human == null)
            {
                return;
            }

            HackMode previousMode = (HackMode)(int)this.configuration.floatA;
            // A Player user gives AidPlayer; any other human gives AidOtherHuman.
            HackMode newMode = human as Player == null ? HackMode.AidOtherHuman : HackMode.AidPlayer;
            this.configuration.floatA = (float)newMode;
            // The explosion and the particle refresh happen only when the mode actually changes.
            if (previousMode != newMode)
            {
                Explosion.Create(human as Player == null ? this.otherHumanHackExplosion : this.playerHackExplosion, this.zone, this.transform.position, Color.white, this.transform);
                this.RefreshParticleSystemStatuses();
            }
        }

        protected override void OnDelayedDamageCallback(DestructableBase.DamageType damageType)
        {
            base.OnDelayedDamageCallback(damageType);
        }

        public override void PutDown()
        {
            base.PutDown();
            // Putting the cube down sends it downward at doubleJumpVelocity.
            this.rigidbody2D.velocity = Vector2.down * this.doubleJumpVelocity;
        }

        /// <summary>
        /// Plays exactly one of the three particle systems for each of the four modes; both
        /// unhacked modes share unhackedParticles.
        /// </summary>
        private void RefreshParticleSystemStatuses()
        {
            HackMode hackMode = (HackMode)(int)this.configuration.floatA;
            if (hackMode == HackMode.Unhacked || hackMode == HackMode.UnhackedAttackItems)
            {
                this.unhackedParticles.Play();
                this.playerParticles.Stop();
                this.otherHumanParticles.Stop();
            }
            
            if (hackMode == HackMode.AidPlayer)
            {
                this.unhackedParticles.Stop();
                this.playerParticles.Play();
                this.otherHumanParticles.Stop();
            }
            
            if (hackMode == HackMode.AidOtherHuman)
            {
                this.unhackedParticles.Stop();
                this.playerParticles.Stop();
                this.otherHumanParticles.Play();
            }
        }
    }
}
