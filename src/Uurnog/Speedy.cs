/*
 * Runs a small creature that bolts along the ground, fleeing when wild and following the player
 * when tame. configuration.floatA holds the state: 0 is wild, and using it sets 1 with an
 * explosion, while heal damage sets it back to 0. Every tenth-step update picks a direction and
 * sets runCountdown. FixedUpdate then pushes the body while the countdown lasts, the creature is
 * grounded and it is upright. Update selects the mesh, plays footsteps on cycle frame changes and
 * reports tame running to the "Speedy" modulation source.
 */
using DravaVia;
using UnityEngine;

namespace Uurnog
{
    public class Speedy : PickupableBase
    {
        SingletonManager singletonManager;
        ModulationManager modulationManager;
        SpeedyModulationSource speedyModulationSource;

        [Header("General")]

        public MeshFilter meshFilter;
        private EyeAnimator eyeAnimator;
        private CycleAnimator cycleAnimator;

        [System.Serializable]
        public class Variation
        {
            [Header("Animation")]
            public Mesh standing;
            public Mesh closingEyes;
            public Mesh carried;
            public Mesh[] runCycle;

            [Header("Effects")]

            public Color damageEffectColor;

            [Header("Behaviour")]
            public float runForce = 32f;
            public float xDetectDistance = 8f;
            public float xTameDetectDistance = 14f;
            public float yDetectDistance = 3f;
            public float speedSensitivity = 1;
            public float distanceSensitivity = 6;
            public float scareThreshold = 5;
            public float scareBlindDistance = 1.1f;
            public float tamePlayerStopDistance = 3;
            public float xPanicDistance = 0.8f;
            public float runTime = 0.3f;
        }
        
        [Header("Movement")]

        public Bleep footstepSFX;
        private GroundController groundController;
        private bool canRun;
        private float runCountdown;
        private int lastRunFrame;
        public float maxAngleOffset = 10f;

        [Header("Taming")]

        public Explosion tameExplosion;

        public Variation[] variations;
        private Variation variation;

        protected override void OnSpawn()
        {
            base.OnSpawn();

            singletonManager = DravaVia.Octopus.GetManager<SingletonManager>();
            modulationManager = DravaVia.Octopus.GetManager<ModulationManager>();

            speedyModulationSource = (SpeedyModulationSource)modulationManager.GetSourceByID("Speedy");

            groundController = GetComponent<GroundController>();
            eyeAnimator = GetComponent<EyeAnimator>();
            cycleAnimator = GetComponent<CycleAnimator>();

            // configuration.variation indexes variations directly, so it must be within the array.
            variation = variations[configuration.variation];

            damageEffectColor = variation.damageEffectColor;
        }

        protected override void Update()
        {
            base.Update();

            // The x scale follows the direction so the mesh faces the way it runs.
            meshFilter.transform.localScale = new Vector3(Mathf.RoundToInt(configuration.direction), 1, 1);

            int cycleFrame = cycleAnimator.GetFrame();
            
            if (IsCarried())
            {
                meshFilter.sharedMesh = variation.carried;
            }
            else if (runCountdown > 0)
            {
                // runCycle is indexed by cycleAnimator's frame, so it needs at least that many
                // meshes.
                meshFilter.sharedMesh = variation.runCycle[cycleFrame];
            }
            else
            {
                meshFilter.sharedMesh = eyeAnimator.IsEyesClosed() ? variation.closingEyes : variation.standing;
            }

            // One footstep per change of cycle frame while actually running, not per rendered
            // frame.
            if (lastRunFrame != cycleFrame && canRun)
            {
                bleepManager.AllocateAndPlay(footstepSFX, transform, 1, -1);
                lastRunFrame = cycleFrame;
            }
            
            if (canRun)
            {
                speedyModulationSource.IsRunningReport(configuration.floatA == 1);
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            canRun = false;
            
            if (runCountdown > 0 && !IsCarried())
            {
                // atan2(up.x, -up.y) is 180 when the body stands upright, so running needs the
                // tilt from upright to stay under maxAngleOffset.
                canRun = groundController.IsGrounded() && Mathf.Abs(Mathf.DeltaAngle(Mathf.Atan2(transform.up.x, -transform.up.y) * Mathf.Rad2Deg, 180)) < maxAngleOffset;
                runCountdown -= Time.deltaTime;
            }
            
            if (canRun)
            {
                // Relative force, so the push follows the body's own x axis in the facing
                // direction.
                rigidbody2D.AddRelativeForce(new Vector2(configuration.direction * variation.runForce, 0));
            }
        }

        protected override void OnUse()
        {
            if (configuration.floatA == 0)
            {
                configuration.floatA = 1;
                Explosion.Create(tameExplosion, zone, transform.position, damageEffectColor, transform, null, null, -1);
            }
        }

        protected override bool OnIsUsableByPlayer()
        {
            return configuration.floatA == 0;
        }

        protected override void OnDamageCallback(DamageType damageType)
        {
            base.OnDamageCallback(damageType);

            if (damageType == DamageType.Heal)
            {
                configuration.floatA = 0;
            }
        }

        protected override void FixedRotaryUpdate10()
        {
            base.FixedRotaryUpdate10();

            // Behaviour is paused while carried, so no new runs are started.
            if (IsCarried()) { return; }

            if (configuration.floatA == 0) { WildFixedUpdate10(); }
            if (configuration.floatA == 1) { TameFixedUpdate10(); }

        }

        private void WildFixedUpdate10()
        {
            float highestScareScore = 0;
            float highestScareScoreDistance = float.MaxValue;
            SpawnableBase highestScareScoreSpawnable = null;

            for (int i = 0; i < zone.spawnables.Count; i++)
            {
                var spawnable = zone.spawnables[i];
                if (spawnable == (SpawnableBase)this) { continue; }

                var body = spawnable.rigidbody2D;
                if (body == null) { continue; }

                float xDistance = Mathf.Abs(body.position.x - transform.position.x);

                if (xDistance > variation.xDetectDistance) { continue; }

                float yDistance = Mathf.Abs(body.position.y - transform.position.y);

                if (yDistance > variation.yDetectDistance) { continue; }

                // Non-humans within scareBlindDistance on both axes are ignored.
                if ((spawnable as HumanBase) == null)
                {
                    if (Mathf.Abs(body.position.x - transform.position.x) < variation.scareBlindDistance)
                    {
                        if (Mathf.Abs(body.position.y - transform.position.y) < variation.scareBlindDistance)
                        {
                            //It's small! Less scary. Speedy may not notice!
                            continue;
                        }
                    }
                }

                //Phase 1: Distance
                float score1 = (1 - (xDistance / variation.xDetectDistance)) * variation.distanceSensitivity;
                //Phase 2: Speed
                float score2 = Mathf.Max(body.velocity.magnitude, 0) * variation.speedSensitivity;

                // Both closeness and speed are needed to scare it. With default settings, an
                // object 4 away out of 8 gives (1-0.5)*6 = 3, moving at 2 gives 2, and the total
                // of 6 meets scareThreshold 5.
                float totalScore = score1 * score2;

                if (totalScore < variation.scareThreshold) { continue; }

                if (highestScareScore < totalScore)
                {
                    highestScareScoreSpawnable = spawnable;
                    highestScareScoreDistance = xDistance;
                    highestScareScore = totalScore;
                }
            }

            if (highestScareScoreSpawnable != null)
            {
                // It runs away from the scariest source, but one closer than xPanicDistance makes
                // it pick a random direction.
                if (highestScareScoreDistance >= variation.xPanicDistance)
                {
                configuration.direction = (int)Mathf.Sign(transform.position.x - highestScareScoreSpawnable.transform.position.x);
                }
                else
                {
                    configuration.direction = Random.value < 0.5f ? -1 : 1;
                }
                runCountdown = variation.runTime;
            }
        }

        private void TameFixedUpdate10()
        {
            Player player = singletonManager.GetSingleton<Player>(true);
            if (player == null) { return; }

            float playerDistance = Mathf.Abs(player.transform.position.x - transform.position.x);

            if (playerDistance > variation.xTameDetectDistance) { return; }
            // A tame creature approaches the player only from between tamePlayerStopDistance and
            // xTameDetectDistance horizontally, and within yDetectDistance vertically.
            if (playerDistance <=  variation.tamePlayerStopDistance) { return; }

            if (Mathf.Abs(player.transform.position.y - transform.position.y) > variation.yDetectDistance) { return; }

            if (player.transform.position.x == transform.position.x) { return; }

            configuration.direction = (int)Mathf.Sign(player.transform.position.x - transform.position.x);
            runCountdown = variation.runTime;
        }

        public override bool IsGrounded()
        {
            return groundController.IsGrounded();
        }
    }
}
