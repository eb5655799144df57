/*
 * Pulls nearby pickupables into a stack kept by the StackRelayManager and spawns one back out
 * through Pop when used. On each physics step, while the stack is below maxStackSize, the box
 * tracks the closest pickupable seen by insertDetector. If that pickupable stays closest for
 * insertTime seconds, it is absorbed, its configuration is pushed and an absorb explosion plays. A
 * looping sound follows that countdown, the box mesh is chosen by stack length, and insert
 * particles run only while a candidate is being drawn in. The managers fetched in OnSpawn are used
 * without null checks by FixedUpdate, usability checks and Eject.
 */
using UnityEngine;
using UnityEngine.UI;
using DravaVia;

namespace Uurnog
{
    public class StackBox : PickupableBase
    {
        [Header("General")]
        public GroundController groundController;
        public MeshFilter meshFilter;

        [Header("Insert Settings")]
        public ParticleSystem insertParticles;
        private ParticleSystem.EmissionModule insertParticlesEmissionModule;
        public float insertTime = 0.5f;
        public PickupDetector insertDetector;
        private float insertCountdown;
        private PickupableBase insertPickupable;

        [Header("Insert SFX")]
        public Bleep insertLoop;
        public AnimationCurve insertVolumeCurve = AnimationCurve.Linear(0, 1, 1, 0.3f);
        public AnimationCurve insertPitchCurve = AnimationCurve.Linear(0, 1.3f, 1, 1);
        public float insertLoopReleaseTime = 0.2f;
        private LoopVoice insertLoopVoice;

        [Header("Absorb Effect")]
        public Explosion absorbExplosion;
        public Transform absorbExplosionPoint;
        public Color absorbExplosionColor;

        [Header("Eject")]
        public Transform spawnPoint;
        public Vector2 spawnVelocity = new Vector2(5, 9);
        public ColliderDetector useColliderDetector;
        public float autoEjectDelay = 0.3f;
        private float autoEjectCountdown;
        private bool autoEjecting;
        private LoopManager loopManager;
        private StackRelayManager stackRelayManager;

        [Header("Eject Effect")]
        public Explosion ejectExplosion;
        public Transform ejectExplosionPoint;
        public Color ejectExplosionColor;

        [Header("Meshes")]
        public Mesh[] meshes;

        private HUDManager hudManager;

        protected override void OnSpawn()
        {
            base.OnSpawn();
            loopManager = Octopus.GetManager<LoopManager>();
            stackRelayManager = Octopus.GetManager<StackRelayManager>();
            hudManager = Octopus.GetManager<HUDManager>();
            insertParticlesEmissionModule = insertParticles.emission;
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (stackRelayManager.GetLength() < stackRelayManager.maxStackSize)
            {
                // A change of closest candidate, including to or from null, restarts the
                // countdown, so absorption needs the same pickupable to stay closest for the full
                // insertTime.
                PickupableBase closestPickupable = insertDetector.GetClosestPickupable(insertDetector.transform.position);
                if (insertPickupable != closestPickupable)
                {
                    insertPickupable = closestPickupable;
                    insertCountdown = insertTime;
                }

                if (insertPickupable != null)
                {
                    // Clamped at 0; if Absorb then returns null, the countdown stays at 0 and
                    // Absorb is tried again on every following step.
                    insertCountdown = Mathf.Max(insertCountdown - Time.deltaTime, 0);
                    if (insertCountdown == 0)
                    {
                        Configuration child = insertPickupable.Absorb(false, false);
                        if (child != null)
                        {
                            // Stores the child's rotation relative to the box in quarter turns: a
                            // child at 1 in a box at 3 gives 1 - 3 = -2, which is then passed
                            // through Repeat with a period of 4.
                            child.rotation = Toolbox.MathTools.Repeat(child.rotation - configuration.rotation, 4);
                            stackRelayManager.Push(child);
                            Explosion.Create(absorbExplosion, zone, absorbExplosionPoint.position, absorbExplosionColor, null, null, null, -1);
                            // Clearing the target releases the insert loop in this same step and
                            // makes the next detector result count as a new candidate with a fresh
                            // countdown.
                            insertPickupable = null;
                        }
                    }
                }
            }

            // SFX
            if (insertPickupable == null)
            {
                if (insertLoopVoice != null)
                {
                    insertLoopVoice.ReleaseAndDecay(insertLoopReleaseTime);
                    insertLoopVoice = null;
                }
            }
            else
            {
                if (insertLoopVoice == null)
                {
                    insertLoopVoice = loopManager.GetFreeVoice().Take(transform);
                    insertLoopVoice.Play(insertLoop, 0, 0);
                }
                // t runs from 1 down to 0 over the countdown, so with the default curves the
                // volume climbs from 0.3 to 1 and the pitch from 1 to 1.3 as absorption nears.
                float t = insertCountdown / insertTime;
                insertLoopVoice.SetVolumeMultiplier(insertVolumeCurve.Evaluate(t));
                insertLoopVoice.SetPitchMultiplier(insertPitchCurve.Evaluate(t));
            }

            // MESH & FX
            meshFilter.sharedMesh = meshes[stackRelayManager.GetLength()];
            if (stackRelayManager.GetLength() < stackRelayManager.maxStackSize)
            {
                insertParticlesEmissionModule.enabled = insertPickupable != null;
            }
            else
            {
                insertParticlesEmissionModule.enabled = false;
            }

            // Auto eject
            if (autoEjecting)
            {
                autoEjectCountdown -= Time.deltaTime;
                if (autoEjectCountdown <= 0)
                {
                    Eject(rigidbody2D);
                    autoEjecting = false;
                }
            }
        }

        protected override bool OnIsUsableByPlayer()
        {
            // Usable only with something stacked and nothing reported by useColliderDetector in
            // the eject area.
            return stackRelayManager.GetLength() != 0 && useColliderDetector.GetColliders().Count == 0;
        }

        protected override void OnUse()
        {
            HumanBase human = GetCarryingHuman();
            // When carried, the ejected item inherits the carrier's velocity instead of the box's.
            Eject(human == null ? rigidbody2D : human.rigidbody2D);
        }

        public override void OnFailedPlayerUse(bool wasActiveDecision)
        {
            base.OnFailedPlayerUse(wasActiveDecision);
            // The HUD spark shows only for an active attempt on an empty stack; other failures
            // reach just the base handler.
            if (wasActiveDecision && stackRelayManager.GetLength() == 0)
            {
                hudManager.stackDisplay.TriggerFailedUseSpark();
            }
        }

        private void Eject(Rigidbody2D r)
        {
            // Repeats the usability test because Eject is also reachable from the auto-eject
            // branch, which does not go through OnIsUsableByPlayer.
            if (stackRelayManager.GetLength() == 0 || useColliderDetector.GetColliders().Count != 0)
            {
                return;
            }
            PickupableBase newPickupable = (PickupableBase)SpawnableBase.Spawn(stackRelayManager.Pop(), zone, spawnPoint.position, false);
            // Items with frozen rotation keep their own orientation; others also take on the spawn
            // point's rotation.
            if (newPickupable.rigidbody2D.constraints != RigidbodyConstraints2D.FreezeRotation)
            {
                newPickupable.transform.rotation *= spawnPoint.rotation;
            }
            // Launch velocity is the source velocity plus the box's up vector scaled per axis:
            // with the default spawnVelocity, up (0, 1) adds (0, 9) and a tilted up (0.6, 0.8)
            // adds (3, 7.2).
            newPickupable.rigidbody2D.velocity = r.velocity + Vector2.Scale(transform.up, spawnVelocity);
            Explosion.Create(ejectExplosion, zone, ejectExplosionPoint.position, ejectExplosionColor, null, null, null, -1);
        }

        public override bool IsGrounded()
        {
            return groundController.IsGrounded();
        }
    }
}
