/*
 * Runs an altar that absorbs soul-bearing pickupables or humans placed in it; once enough have
 * been absorbed, it breaks the sacrificial blocks that share its stringA. configuration.variation
 * holds the number of sacrifices still needed and also indexes the displayed mesh, with 0 meaning
 * finished. Each FixedUpdate picks a state from the detectors, where a human with a soul takes
 * priority over the closest pickupable with a soul, and then runs the state machine. Entering
 * either insert state starts a countdown and a looping sound whose volume and pitch follow it.
 * When the countdown reaches zero, the occupant is despawned with an explosion and the count drops
 * by one.
 */
using System.Collections.Generic;

using UnityEngine;
using DravaVia;

namespace Uurnog
{
    public class SacrificialAltar : SpawnableBase
    {
        #region Structs

        /// <summary>
        /// The values are used as state indices through the int cast in FixedUpdate, so their order
        /// must match the order of the states passed to StateMachine in OnSpawn.
        /// </summary>
        public enum StateEnum
        {
            None,
            Pickupable,
            Human,
        }

        #endregion

        #region Members

        #region Serialized properties

        [Header("Visuals")]
        public Mesh[] meshes;

        [Header("Absorb Effect")]
        public Explosion sacrificeExplosion;

        public Transform sacrificeExplosionPoint;
        public Transform sacrificeHumanExplosionPoint;
        public Color absorbExplosionColor;

        [Header("Insert Settings")]
        public ParticleSystem insertParticles;

        private ParticleSystem.EmissionModule insertParticlesEmissionModule;
        public PickupDetector insertDetector;
        public HumanDetector humanDetector;
        public float insertTime = 0.5f;
        /// <summary>
        /// Seconds left before the current occupant is sacrificed. It is reset to insertTime on
        /// entering an insert state and after each sacrifice, and both the pickupable and human
        /// states share it.
        /// </summary>
        private float insertCountdown;

        [Header("Human Sacrifice")]
        public float humanSacrificeTime = 2f;
        private float humanSacrificeCountdown;

        [Header("SFX")]
        public Bleep insertSFX;
        /// <summary>
        /// Held only while an insert state is active. EnterNone releases it and sets it to null, so
        /// EnterInsert then takes a fresh voice.
        /// </summary>
        private LoopVoice loopVoice;
        /// <summary>
        /// Both curves are sampled with insertCountdown / insertTime, which falls from 1 to 0. By
        /// default, volume rises from 0.3 to 1 and pitch from 1 to 1.3 as the sacrifice approaches;
        /// halfway through gives 0.65 and 1.15.
        /// </summary>
        public AnimationCurve insertVolumeCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.3f);
        public AnimationCurve insertPitchCurve = AnimationCurve.Linear(0f, 1.3f, 1f, 1f);
        public float releaseTime = 0.2f;

        #endregion

        private StateMachine stateMachine;
        private LoopManager loopManager;
        private HumanBase insertHuman;
        private PickupableBase closestPickupable;
		private PickupableBase insertPickupable;
        private MeshFilter meshFilter;
        #endregion

        protected override void OnSpawn()
        {
            base.OnSpawn();

            loopManager = Octopus.GetManager<LoopManager>();

            insertParticlesEmissionModule = insertParticles.emission;
            meshFilter = GetComponent<MeshFilter>();

            // Create state machine
            stateMachine = new StateMachine(0, false, false, new StateMachine.State(EnterNone),
				new StateMachine.State(EnterInsert, null, PickupableUpdate), new StateMachine.State(EnterInsert, null, HumanUpdate));
		}

        protected override void Update()
        {
            base.Update();
            // Set every frame, so the mesh follows configuration.variation as sacrifices lower it.
            // meshes therefore needs an entry for every value that variation can take.
            meshFilter.sharedMesh = meshes[configuration.variation];
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (configuration.variation == 0)
            {
                // With no sacrifices left, the altar ignores anything placed in it.
                stateMachine.ChangeState((int)StateEnum.None);
            }
            else
            {   
                // Check state
                insertHuman = humanDetector.GetHuman();

                // A human is considered only if it has a soul; a soulless human falls through to
                // the pickupable check.
                if (insertHuman != null && insertHuman.GetConfiguration().spawnableInfo.hasSoul)
                {
                    stateMachine.ChangeState((int)StateEnum.Human);
                }
                else
                {
                    closestPickupable = insertDetector.GetClosestPickupable(insertDetector.transform.position);

                    if (closestPickupable != null && closestPickupable.GetConfiguration().spawnableInfo.hasSoul)
                    {
                        stateMachine.ChangeState((int)StateEnum.Pickupable);
                    }
                    else
                    {
                        stateMachine.ChangeState((int)StateEnum.None);
                    }
                }
            }

            // State machine update
            stateMachine.FixedUpdate();
        }

        private void EnterNone()
        {
            insertParticlesEmissionModule.enabled = false;

            // Guards against entering None while no voice is held.
            if (loopVoice != null)
            {
                loopVoice.ReleaseAndDecay(releaseTime);
                loopVoice = null;
            }
        }

        private void EnterInsert()
        {
            insertParticlesEmissionModule.enabled = true;
            insertCountdown = insertTime;

            // Create loop voice
            if (loopVoice == null) loopVoice = loopManager.GetFreeVoice().Take(transform);
            loopVoice.Play(insertSFX);
        }

        private void PickupableUpdate()
        {
			// Restart countdown
			if (insertPickupable != closestPickupable)
			{
				insertPickupable = closestPickupable;
				insertCountdown = insertTime;
			}

            if (insertPickupable != null)
            {
                // Check end time
                if (insertCountdown == 0)
                {
                    // Sacrifice
                    insertPickupable.Despawn(true);
                    Explosion.Create(sacrificeExplosion, zone, sacrificeExplosionPoint.position, absorbExplosionColor);

                    // Decrease
                    configuration.variation = Mathf.Max(configuration.variation - 1, 0);

                    // The count is clamped at 0. Reaching 0 breaks the linked blocks, and from the
                    // next FixedUpdate the altar stays in None. While sacrifices remain, the
                    // countdown reset lets another sacrifice follow after a further insertTime.
                    if (configuration.variation == 0) BreakBlocks();

                    // Restart countdown
                    insertCountdown = insertTime;
                }
                else
                {
                    // For example, with insertTime 0.5 the countdown reaches zero after about half
                    // a second of updates. The sacrifice itself happens on the following call,
                    // when the check above sees 0.
                    insertCountdown = Mathf.Max(insertCountdown - Time.deltaTime, 0);

                    // Update voice
                    var percentage = insertCountdown / insertTime;
                    loopVoice.SetVolumeMultiplier(insertVolumeCurve.Evaluate(percentage));
                    loopVoice.SetPitchMultiplier(insertPitchCurve.Evaluate(percentage));
                }
            }
        }

        /// <summary>
        /// Unlike PickupableUpdate, the countdown is not restarted when a different human stands in
        /// the altar. It is reset only on entering the state or after a sacrifice.
        /// </summary>
        private void HumanUpdate()
        {
            insertParticlesEmissionModule.enabled = true;

            // Check end time
            if (insertCountdown == 0)
            {
                // Sacrifice
                insertHuman.Despawn(true);
                Explosion.Create(sacrificeExplosion, zone, sacrificeHumanExplosionPoint.position, absorbExplosionColor);

                // Decrease
                configuration.variation = Mathf.Max(configuration.variation - 1, 0);

                if (configuration.variation == 0) BreakBlocks();

                // Restart countdown
                insertCountdown = insertTime;
            }
            else
            {
                insertCountdown = Mathf.Max(insertCountdown - Time.deltaTime, 0);

                // Update voice
                var percentage = insertCountdown / insertTime;
                loopVoice.SetVolumeMultiplier(insertVolumeCurve.Evaluate(percentage));
                loopVoice.SetPitchMultiplier(insertPitchCurve.Evaluate(percentage));
            }
        }

        private void BreakBlocks()
        {
            // Destroy all sacrificial blocks
            List<SpawnableBase> sacrificialBlocks;
            sacrificialBlocks = zone.GetSpawnablesByType(typeof(SacrificialBlock));

            for (int i = 0; i < sacrificialBlocks.Count; i++)
            {
                SacrificialBlock sacrificialBlock = (SacrificialBlock)sacrificialBlocks[i];
                // Only blocks whose stringA matches this altar's are broken. Every entry returned
                // for the SacrificialBlock type is cast to it directly.
                if (sacrificialBlock.GetConfiguration().stringA == configuration.stringA) sacrificialBlock.Break();
            }
        }
    }
}
