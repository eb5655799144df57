/*
 * Runs the output side of a home teleporter. Each Update it pops one configuration at a time from
 * the StackRelayManager stack every extractInterval seconds and spawns it as a pickupable with an
 * explosion. A looping voice whose volume and pitch follow the countdown plays while the stack is
 * non-empty. ReceivePlayer moves an incoming player into this zone and to the player point, and
 * the following Update finishes the arrival. Holding the cheat input while the configuration has
 * children pushes random child configurations onto the stack.
 */
using UnityEngine;
using Toolbox;
using DravaVia;

namespace Uurnog
{
    public class HomeTeleporterOut : SpawnableBase
    {
        [Header("Visuals")]
        public Mesh[] meshes;
		
        [Header("Extract Settings")]
        public ParticleSystem extractParticles;
        public Explosion extractExplosion;
        public Color extractExplosionColor;
        public Transform extractPoint;
        /// <summary>
        /// Scales a random point in the unit circle. With the default (0.05, 0), spawns scatter up
        /// to 0.05 units left or right of extractPoint with no vertical offset.
        /// </summary>
        public Vector2 extractPointRandomScale = new Vector2(0.05f, 0.0f);
        [Header("SFX")]
        public Bleep extractSFX;
        public Transform extractPlayerPoint;
        public float extractInterval = 0.6f;
        public AnimationCurve extractVolumeCurve = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 0.3f);
        public AnimationCurve extractPitchCurve = AnimationCurve.Linear(0.0f, 1.3f, 1.0f, 1.0f);
        public float releaseTime = 0.2f;
        private ParticleSystem.EmissionModule extractParticlesEmissionModule;
        private float extractCountdown;
        /// <summary>
        /// Stack length seen on the previous frame, used to notice pushes and restart the extract
        /// interval.
        /// </summary>
        private int lastExtractCount;

        private LoopVoice loopVoice;

        [Header("Cheat")]
		public float cheatTime = 5.0f;
		/// <summary>
		/// Seconds the cheat input must still be held before the next push. It is reset to
		/// cheatTime whenever the input is released.
		/// </summary>
		private float cheatCountdown;
        private HumanInputManagerBase humanInputManager;

        private StackRelayManager stackRelayManager;
        private LoopManager loopManager;
		private MeshFilter meshFilter;
        /// <summary>
        /// Set by ReceivePlayer and consumed on the next Update, so the explosion and player
        /// recreation happen in the frame loop rather than inside the caller.
        /// </summary>
        private Player receivePlayer;
		
        protected override void OnSpawn()
        {
            base.OnSpawn();

            extractParticlesEmissionModule = extractParticles.emission;
            humanInputManager = Octopus.GetManager<HumanInputManagerBase>();
            stackRelayManager = Octopus.GetManager<StackRelayManager>();
            loopManager = Octopus.GetManager<LoopManager>();
			meshFilter = GetComponent<MeshFilter>();
        }
        
        public void ReceivePlayer(Player player)
        {
            // Adoption and the ModeManager notice only happen when the player comes from another
            // zone. The carried pickupable is adopted with false where the player is adopted with
            // true.
            if (zone != player.zone)
            {
                zone.AdoptSpawnable(player, true);

                if (player.carriedPickupable != null)
                {
                    zone.AdoptSpawnable(player.carriedPickupable, false);
                }
                
                Octopus.GetManager<ModeManager>().OnPlayerTeleportedHome();
            }

            player.transform.SetPositionXY(extractPlayerPoint.position);
            extractCountdown = extractInterval;
            receivePlayer = player;
        }

		protected override void OnEnable()
		{
			base.OnEnable();
			// Restarts the cheat timer whenever the object is enabled, so an earlier partial hold
			// does not carry over.
			cheatCountdown = cheatTime;
		}
		
        protected override void Update()
        {
            base.Update();
            
        	// Handle cheat mode
			if (configuration.children.Count >= 1)
            {
				if (!humanInputManager.IsHoldingCheat())
				{
				    cheatCountdown = cheatTime;
				}
				else
				{
				    // Holding the input for cheatTime seconds (5 by default) triggers a push, and
				    // keeping it held repeats the push every cheatTime seconds.
				    cheatCountdown = Mathf.Max(cheatCountdown - Time.deltaTime, 0.0f);

				    if (cheatCountdown == 0.0f)
				    {
                        if (stackRelayManager.GetLength() < stackRelayManager.maxStackSize)
                        {
                            // Random.Range with int arguments excludes the upper bound, so any
                            // child index can be chosen. The child is cloned before being pushed,
                            // and nothing is pushed while the stack is full.
                            stackRelayManager.Push(Configuration.Clone(configuration.children[Random.Range(0, configuration.children.Count)]));
                        }
                        
                        cheatCountdown = cheatTime;
				    }
				}
			}
			
            if (receivePlayer != null)
            {
                Explosion.Create(extractExplosion, zone, extractPlayerPoint.position, extractExplosionColor);
                receivePlayer.RecreatePlayer2();
                receivePlayer = null;
            }
            
            int stackLength = stackRelayManager.GetLength();
            // Needs one mesh for every possible stack length, with index 0 for an empty stack.
            meshFilter.sharedMesh = meshes[stackRelayManager.GetLength()];
            extractParticlesEmissionModule.enabled = stackLength >= 1;
            
            if (stackLength == 0)
            {
                if (loopVoice != null)
                {
                    loopVoice.ReleaseAndDecay(releaseTime);
                    loopVoice = null;
                }
                
                // Resetting to 0 makes the next non-empty stack count as a change, so the first
                // item waits a full interval.
                lastExtractCount = 0;
            }
            else
            {
                if (loopVoice == null)
                {
                    loopVoice = loopManager.GetFreeVoice().Take(transform);
                    loopVoice.Play(extractSFX, 0.0f);
                }

                // Any change in length, such as an intake push or a cheat push, restarts the wait.
                // Items arriving quickly therefore delay extraction.
                if (lastExtractCount != stackLength)
                {
                    extractCountdown = extractInterval;
                    lastExtractCount = stackLength;
                }
                
                if (extractCountdown == 0.0f)
                {
                    Configuration pickupableConfiguration = stackRelayManager.Pop();
                    // For example, with the default scale, insideUnitCircle (-0.6, 0.4) gives an
                    // offset of (-0.03, 0).
                    Vector2 pos = (Vector2)extractPoint.position + Vector2.Scale(Random.insideUnitCircle, extractPointRandomScale);

                    PickupableBase pickupable = (PickupableBase)Spawn(pickupableConfiguration, zone, pos);
                    pickupable.OnTeleporterOut();
                    
                    stackLength--;
                    extractCountdown = extractInterval;
                    // Keeping lastExtractCount in step with the pop stops the next frame from
                    // treating its own pop as a new push.
                    lastExtractCount = stackLength;

                    Explosion.Create(extractExplosion, zone, pos, extractExplosionColor);
                }

                // This runs after a pop as well, so the fresh interval already loses this frame's
                // time. With interval 0.6 and three items, one item comes out about every 0.6 s.
                extractCountdown = Mathf.Max(extractCountdown - Time.deltaTime, 0.0f);
                float factor = extractCountdown / extractInterval;
                
                loopVoice.SetVolumeMultiplier(extractVolumeCurve.Evaluate(factor));
                loopVoice.SetPitchMultiplier(extractPitchCurve.Evaluate(factor));
            }
        }
    }
}
