/*
 * Implements a plain door that can also act as an NPC spawn point. Each Variation supplies open
 * and closed meshes, the pickupable fit and an exit-only flag. When floatB is nonzero,
 * FixedRotaryUpdate10 may roll once to spawn a "Nonsense Character" at the door while the player
 * stands within a distance band. In that case the door opens for the NPC, and Update closes it
 * again after npcCloseTime.
 */
using UnityEngine;
using Toolbox;
using DravaVia;

namespace Uurnog
{
    public class RegularDoor : DoorBase
    {
        [System.Serializable]
		public class Variation
		{
			public bool fitsPickupable;
			public Mesh closedSprite;
			public Mesh openSprite;
			public bool isExitOnly;
		};
        
		[Header("Regular Door")]
		public Variation[] variations = new Variation[0];
        /// <summary>
        /// The spawn roll only happens when the player is between these two distances, with both
        /// ends included.
        /// </summary>
        public float spawnMinDistance = 8.0f;
        public float spawnMaxDistance = 11.0f;
        public float npcCloseTime = 0.3f;
		
        /// <summary>
        /// Set once the player has entered the distance band, whether or not the roll succeeds, and
        /// never cleared in this class.
        /// </summary>
        private bool spawnAttempted;
        /// <summary>
        /// -1 marks that no NPC close is pending; any other value is seconds left before the door
        /// shuts.
        /// </summary>
        private float npcCloseCountdown = -1.0f;
        private Variation variation;
        private SingletonManager singletonManager;
		
        protected override void OnSpawn()
        {
            base.OnSpawn();
			
			variation = variations[configuration.variation];
			meshFilter.sharedMesh = variation.closedSprite;
            singletonManager = Octopus.GetManager<SingletonManager>();
			
			SetupNeverOpenedStatus();
        }

        protected override void FixedRotaryUpdate10()
        {
            base.FixedRotaryUpdate10();
			
            // floatB is the spawn probability, so 0 turns off NPC spawning here and the NPC close
            // timer in Update.
            if (configuration.floatB == 0.0f)
                return;
            
            if (!spawnAttempted)
            {
                Player player = singletonManager.GetSingleton<Player>(true);

                if (player != null && player.GetState() != Player.StateEnum.Door)
                {
                    // floatD limits the side: -1 only allows a roll while the player is not to the
                    // right of the door, and 1 only while the player is not to the left. Returning
                    // early leaves spawnAttempted false, so later calls check again.
                    if (configuration.floatD == -1)
                    {
                        if (player.transform.position.x > transform.position.x)
                            return;
                    }

                    if (configuration.floatD == 1)
                    {
                        if (player.transform.position.x < transform.position.x)
                            return;
                    }
                    
                    float distance = Vector2.Distance(transform.position, player.transform.position);

                    if (spawnMinDistance <= distance && distance <= spawnMaxDistance)
                    {
                        // For example, a floatB of 0.3 spawns an NPC on about 30% of first
                        // approaches.
                        float probability = configuration.floatB;

                        if (Random.value < probability)
                        {
                            npcIsUsingDoor = true;
                            NPCOpen();

                            Configuration nonsenseConfiguration = new Configuration();
                            nonsenseConfiguration.prefabID = "Nonsense Character";
                            // The NPC's variation comes from this door's floatA rounded to an int,
                            // and its floatB comes from this door's floatC.
                            nonsenseConfiguration.variation = Mathf.RoundToInt(configuration.floatA);
                            nonsenseConfiguration.floatB = configuration.floatC;
                            nonsenseConfiguration.direction = Random.value < 0.5f ? -1 : 1;
                            
                            if (configuration.children.Count >= 1)
                            {
                                // Passes one randomly chosen child of this door's configuration to
                                // the NPC, if there is any.
                                nonsenseConfiguration.children.Add(configuration.children[Random.Range(0, configuration.children.Count)]);
                            }

                            Spawn(nonsenseConfiguration, zone, transform.position);
                            npcCloseCountdown = npcCloseTime;
                        }
                        
                        spawnAttempted = true;
                    }
                }
            }
        }
        
        protected override void Update()
        {
            base.Update();
            
            if (configuration.floatB == 0.0f)
                return;

            // Counts down only while an NPC close is pending. When the countdown reaches zero it
            // clears the NPC flag, closes the door and goes back to the -1 sentinel.
            if (npcCloseCountdown != -1.0f)
            {
                npcCloseCountdown = Mathf.Max(npcCloseCountdown - Time.deltaTime, 0.0f);

                if (npcCloseCountdown == 0.0f)
                {
                    npcIsUsingDoor = false;
                    Close();
                    npcCloseCountdown = -1.0f;
                }
            }
        }

		public override bool IsLocked()
		{
			return false;
		}

		public override bool IsExitOnly()
		{
			return variation.isExitOnly;
		}

        public override void Open()
        {
			base.Open();
			
			meshFilter.sharedMesh = variation.openSprite;
		}
		
        public override void NPCOpen()
        {
			base.NPCOpen();
			
			meshFilter.sharedMesh = variation.openSprite;
		}

        public override void Close()
        {
			base.Close();
			
			meshFilter.sharedMesh = variation.closedSprite;
		}

        public override bool FitsPickupable()
        {
			return variation.fitsPickupable;
		}

        public override bool IsBig()
        {
			return variation.fitsPickupable;
		}

        public override bool BlocksScanner()
        {
			return false;
		}
    }
}
