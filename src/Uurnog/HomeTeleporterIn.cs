/*
 * Runs the intake side of a home teleporter: on each physics step it picks either the nearest
 * player or the nearest pickupable as a target, and repeatedly applies Stack damage to it on a
 * timer. The FixedUpdate override chooses a StateEnum value, and the StateMachine built in OnSpawn
 * then runs the matching enter and per-step methods. All three states share one looping voice and
 * one particle emission module. The voice is taken when an insert state starts and released on
 * entering None. The shown mesh follows the length of the StackRelayManager stack.
 */
using UnityEngine;
using Toolbox;
using DravaVia;

namespace Uurnog
{
    public class HomeTeleporterIn : SpawnableBase
    {
        /// <summary>
        /// Index order matters: the values are cast to int and must line up with the order of the
        /// states passed to the StateMachine constructor in OnSpawn.
        /// </summary>
        public enum StateEnum
        {
            None,
            Pickupable,
            Player
        }

        [Header("Visuals")]
		public Mesh[] meshes;
		
        [Header("Insert Settings")]
        public ParticleSystem insertParticles;
        [Header("SFX")]
        public Bleep insertSFX;
        public PickupDetector insertDetector;
        public PlayerDetector playerDetector;
        /// <summary>
        /// Seconds between Stack damage hits on an ordinary pickupable; secondary-player
        /// pickupables use playerInsertTime instead.
        /// </summary>
        public float insertTime = 0.15f;
        /// <summary>
        /// Evaluated with countdown/duration, so it runs from 1 down to 0 during an insert. With
        /// the defaults, volume rises from 0.3 to 1.0 as the hit approaches.
        /// </summary>
        public AnimationCurve insertVolumeCurve = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 0.3f);
        /// <summary>
        /// With the defaults, pitch rises from 1.0 at the start of an insert to 1.3 when the hit
        /// lands.
        /// </summary>
        public AnimationCurve insertPitchCurve = AnimationCurve.Linear(0.0f, 1.3f, 1.0f, 1.0f);
        public float releaseTime = 0.2f;
        
        [Header("Player Teleportation")]
        public float playerInsertTime = 0.5f;

        private StateMachine stateMachine;
        private Player player;
        /// <summary>
        /// Refreshed on every physics step by FixedUpdate; PickupableUpdate compares it with
        /// insertPickupable to notice a new target.
        /// </summary>
        private PickupableBase closestPickupable;

        /// <summary>
        /// The pickupable the current countdown belongs to. EnterPickupableInsert sets it to null
        /// so the first PickupableUpdate always restarts the timer.
        /// </summary>
        private PickupableBase insertPickupable;

        private ParticleSystem.EmissionModule insertParticlesEmissionModule;
        private float insertCountdown;

        private LoopVoice loopVoice;

        /// <summary>
        /// Duration of the current pickupable countdown, kept so the curve factor divides by the
        /// same value the countdown started from.
        /// </summary>
        private float selectedInsertTime;

        private LoopManager loopManager;
        private SpawnManager spawnManager;
        private StackRelayManager stackRelayManager;
		private MeshFilter meshFilter;
		
        protected override void OnSpawn()
        {
            base.OnSpawn();

            insertParticlesEmissionModule = insertParticles.emission;
            loopManager = Octopus.GetManager<LoopManager>();
            stackRelayManager = Octopus.GetManager<StackRelayManager>();
            spawnManager = Octopus.GetManager<SpawnManager>();
			meshFilter = GetComponent<MeshFilter>();
			
            // Registration order must follow StateEnum: None, Pickupable, Player. Only the two
            // insert states have a per-step method.
            stateMachine = new StateMachine((int)StateEnum.None, false, false,
                new StateMachine.State(EnterNone),
                new StateMachine.State(EnterPickupableInsert, null, PickupableUpdate),
                new StateMachine.State(EnterPlayerInsert, null, PlayerUpdate)
            );
        }

        protected override void Update()
        {
            base.Update();
			
            // Indexed by current stack length, so meshes needs an entry for every length from 0 up
            // to the stack's maximum.
            meshFilter.sharedMesh = meshes[stackRelayManager.GetLength()];
        }

    	protected override void FixedUpdate()
        {
            base.FixedUpdate();

            player = playerDetector.GetPlayer();
            // Squared 2D distances are enough here because they are only compared with each other.
            // A missing target counts as infinitely far away.
            float playerDist = player == null ? float.MaxValue : ((Vector2)player.transform.position - (Vector2)playerDetector.transform.position).sqrMagnitude;
            
            closestPickupable = insertDetector.GetClosestPickupable(insertDetector.transform.position);
            // Also measured from the player detector's position, so both candidates are ranked
            // from the same point.
            float pickupableDist = closestPickupable == null ? float.MaxValue : ((Vector2)closestPickupable.transform.position - (Vector2)playerDetector.transform.position).sqrMagnitude;

            // Player wins only when strictly closer; on a tie the pickupable branch is taken. For
            // example, player at 4 and pickupable at 9 selects Player. A full stack (length equal
            // to maxStackSize) blocks pickupable intake and falls back to None, but it does not
            // block the Player state.
            if (player == null && closestPickupable == null)
                stateMachine.ChangeState((int)StateEnum.None);
            else if (playerDist < pickupableDist)
                stateMachine.ChangeState((int)StateEnum.Player);
            else if (stackRelayManager.GetLength() != stackRelayManager.maxStackSize)
                stateMachine.ChangeState((int)StateEnum.Pickupable);
            else
                stateMachine.ChangeState((int)StateEnum.None);
            
            stateMachine.FixedUpdate();
        }

        private void EnterNone()
        {
            insertParticlesEmissionModule.enabled = false;
            
            if (loopVoice != null)
            {
                // Lets the loop fade out over releaseTime rather than cutting off. Clearing the
                // reference makes the next insert state take a fresh voice.
                loopVoice.ReleaseAndDecay(releaseTime);
                loopVoice = null;
            }
        }

        private void EnterPickupableInsert()
        {
            insertParticlesEmissionModule.enabled = true;
            insertCountdown = insertTime;
            insertPickupable = null;
            
            // The voice is kept when moving directly between the two insert states, so only the
            // sound is restarted.
            if (loopVoice == null)
            {
                loopVoice = loopManager.GetFreeVoice().Take(transform);
            }

            loopVoice.Play(insertSFX, 0.0f);
        }

        private void PickupableUpdate()
        {
            if (insertPickupable != closestPickupable)
            {
                insertPickupable = closestPickupable;

                // The prefab ID decides the timing: a pickupable whose spawn info is marked as a
                // secondary player gets the slower playerInsertTime.
                SpawnManager.SpawnableInfo spawnInfo = spawnManager.GetSpawnableInfoByPrefabID(insertPickupable.GetConfiguration(false).prefabID);
                selectedInsertTime = spawnInfo.isSecondaryPlayer ? playerInsertTime : insertTime;
                // A nonzero rotation on this teleporter's configuration starts the countdown at
                // zero, so the first hit lands on the very next step instead of after a full
                // delay.
                insertCountdown = configuration.rotation == 0 ? selectedInsertTime : 0.0f;
            }

            if (insertPickupable != null)
            {
                // Damage is applied on the step after the countdown reaches zero, and then the
                // timer restarts for another hit on the same target.
                if (insertCountdown == 0.0f)
                {
                    insertPickupable.ApplyDamage(zone, DestructableBase.DamageType.Stack, insertPickupable.transform.position);
    
                    insertCountdown = selectedInsertTime;
                }
                else
                {
                    // Inside FixedUpdate, Time.deltaTime is the fixed step length. For example,
                    // with insertTime 0.15, after 0.075 s the factor is 0.5, which gives volume
                    // 0.65 and pitch 1.15 with the default curves.
                    insertCountdown = Mathf.Max(insertCountdown - Time.deltaTime, 0.0f);
                    float factor = insertCountdown / selectedInsertTime;
                    
                    loopVoice.SetVolumeMultiplier(insertVolumeCurve.Evaluate(factor));
                    loopVoice.SetPitchMultiplier(insertPitchCurve.Evaluate(factor));
                }
            }
        }

        private void EnterPlayerInsert()
        {
            insertParticlesEmissionModule.enabled = true;
            insertCountdown = playerInsertTime;
            
            if (loopVoice == null)
            {
                loopVoice = loopManager.GetFreeVoice().Take(transform);
            }

            loopVoice.Play(insertSFX, 0.0f);
        }

        private void PlayerUpdate()
        {
            // Emission is forced on again on every step, not only on entry.
            insertParticlesEmissionModule.enabled = true;
            
            if (insertCountdown == 0.0f)
            {
				// Uses the player found by the latest FixedUpdate detection pass; this method only
				// runs while that pass chose the Player state.
				player.ApplyDamage(zone, DestructableBase.DamageType.Stack, player.transform.position);
				
                insertCountdown = playerInsertTime;
            }
            else
            {
                insertCountdown = Mathf.Max(insertCountdown - Time.deltaTime, 0.0f);
                float factor = insertCountdown / playerInsertTime;
                
                loopVoice.SetVolumeMultiplier(insertVolumeCurve.Evaluate(factor));
                loopVoice.SetPitchMultiplier(insertPitchCurve.Evaluate(factor));
            }
        }
    }
}
