using UnityEngine;
using DravaVia;

namespace Uurnog
{
	/// <summary>
	/// The infection pickupable that seperates enemies from parts when it
	/// touches them.
	/// </summary>
	public class Infection : PickupableBase
	{
		[Header("Infection")]

		/// <summary>
		/// Used to determine wheter the infection is grounded.
		/// </summary>
		public GroundController groundController;

		/// <summary>
		/// The mesh for every variation.
		/// </summary>
		public Mesh[] meshes;

		/// <summary>
		/// Mesh filter to change the meshes for every variation.
		/// </summary>
		public MeshFilter meshFilter;

		/// <summary>
		/// The colliders that it detects that need break apart enemies.
		/// </summary>
		public Collider2D[] collidersInRange;

		private LayerManager layerManager;

		private SpawnManager spawnManager;

		private InfectionModulationSource modulationSource;

		/// <summary>
		/// The explosion that spawns when it infects something.
		/// </summary>
		public Explosion infectExplosion;

		/// <summary>
		/// The explosion that spawns when it's picked up.
		/// </summary>
		public Explosion useExplosion;

		/// <summary>
		/// The configuration used when it infects something.
		/// </summary>
		[Multiline(4)]
		public string infectConfiguration;

		/// <summary>
		/// The range in which the infection can detect enemies to infect.
		/// </summary>
		public float infectRange = 2.5f;

		/// <summary>
		/// The maximum amount of infection prefabs.
		/// </summary>
		public int maxItems = 10;

		/// <summary>
		/// The baseline velocity force when infecting
		/// </summary>
		public float infectRandomVelocity = 10.0f;

		/// <summary>
		/// The baseline angle off the up vector that is added to when infecting
		/// </summary>
		public float infectRandomAngle = 45.0f;

		/// <summary>
		/// The baseline rotational force when an enemy an infected
		/// </summary>
		public float infectRandomAngularVelocity = 200.0f;

		/// <summary>
		/// How long the infection must exist for before it infects an enemy.
		/// </summary>
		public float infectMinTimeSinceSpawned = 1.2f;

		/// <summary>
		/// Whether this infection is healing.
		/// </summary>
		public bool isHealing { get; private set; }

		protected override void OnSpawn()
		{
			base.OnSpawn();
			meshFilter.sharedMesh = meshes[configuration.variation];
			// The buffer size caps how many overlaps one scan can see; extra colliders are
			// dropped.
			collidersInRange = new Collider2D[maxItems];
			layerManager = Octopus.GetManager<LayerManager>();
			spawnManager = Octopus.GetManager<SpawnManager>();
			modulationSource = (InfectionModulationSource)Octopus.GetManager<ModulationManager>().GetSourceByID("Infection");
		}

		protected override bool OnIsUsableByPlayer()
		{
			return true;
		}

		protected override void OnUse()
		{
			Explosion.Create(useExplosion, zone, transform.position, Color.white, null, this, Octopus.GetManager<SingletonManager>().GetSingleton<Player>(true));
			modulationSource.OnInfection();
			// Despawn(true) here, unlike Despawn(false) on heal; the flag's meaning is defined in
			// the base class.
			Despawn(true);
		}

		protected override void OnDamageCallback(DamageType damageType)
		{
			base.OnDamageCallback(damageType);
			if (damageType == DamageType.Heal)
			{
				// Heal damage marks this infection as healing at once, so its next scans mend
				// others instead of infecting.
				isHealing = true;
			}
		}

		protected override void OnDelayedDamageCallback(DamageType damageType)
		{
			base.OnDelayedDamageCallback(damageType);
			//the infection wants to get healed up
			if (damageType == DamageType.Heal)
			{
				//if we need to convert to another prefab, then just convert instead
				if (configuration.children.Count == 1)
				//can only have one child
					SpawnableBase.Spawn(configuration.children[0], zone, transform.position, false, true, true);
				modulationSource.OnDisinfection();
				Despawn(false);
			}
		}

		protected override void FixedRotaryUpdate40()
		{
			base.FixedRotaryUpdate40();
			//detct for colliders
			int collidersInRangeCount = Physics2D.OverlapCircleNonAlloc(transform.position, infectRange, collidersInRange, layerManager.pickupables);
			//cycle the detected colliders only counting the indices that were written to
			for (int i = 0; i < collidersInRangeCount; i++)
			{
				//if it's not healing, then infect people with it
				if (!isHealing)
				{
					//make sure it can be decomposable
					PickupableBase pickup = collidersInRange[i].GetComponent<PickupableBase>();
					//dont detect itself
					if (pickup == this)
						continue;
					//don't let it detect a child that's within range of the parent so you don't just infect yourself for no reason
					if (pickup.timeSinceSpawned < infectMinTimeSinceSpawned)
						continue;
					Configuration pickupConfiguration = pickup.GetConfiguration(false);
					ConfigurationCopBase pickupConfigurationCop = spawnManager.GetSpawnableInfoByPrefabID(pickupConfiguration.prefabID).configurationCop;
					//don't hurt the player
					if (pickupConfigurationCop.IsImmuneToInfection(pickupConfiguration))
						continue;
					Vector2 pickupStartPosition = pickup.transform.position;
					//only decompose prefabs that can be absorbed
					Configuration absorbConfiguration = pickup.Absorb(false, false);
					if (absorbConfiguration != null)
					{
						// Each split builds a new infection from infectConfiguration with a random
						// mesh, quarter-turn rotation and the absorbed pickup as its only child.
						Configuration parentConfiguration = Configuration.StringToConfiguration(infectConfiguration);
						parentConfiguration.variation = Random.Range(0, meshes.Length);
						parentConfiguration.children.Add(absorbConfiguration);
						parentConfiguration.rotation = Random.Range(0, 4);
						//spawn with the half child
						Infection regurg = (Infection)SpawnableBase.Spawn(parentConfiguration, zone, pickupStartPosition, false, true, true);
						//give the infection a random impulse
						regurg.rigidbody2D.velocity = rigidbody2D.velocity + (Vector2)(Quaternion.Euler(0.0f, 0.0f, Random.Range(-infectRandomAngle, infectRandomAngle)) * Vector2.up * (Random.value * infectRandomVelocity));
						//add a random angular velocity
						regurg.rigidbody2D.angularVelocity = rigidbody2D.angularVelocity + Random.Range(-infectRandomAngularVelocity, infectRandomAngularVelocity);
						Explosion.Create(infectExplosion, zone, regurg.transform.position, Color.white, null, regurg, null);
						modulationSource.OnInfection();
						// At most one pickup is infected per tick.
						break;
					}
				}
				//otherwise we are healing, mend up other disinfections around
				if (isHealing)
				{
					// Healing spreads only to other infections that aren't healing yet; the flag
					// stops heals from bouncing back and forth.
					if (collidersInRange[i].GetComponent<PickupableBase>() as Infection == null)
						continue;
					Infection other = (Infection)collidersInRange[i].GetComponent<PickupableBase>();
					if (other.isHealing)
						continue;
					//do a healing damage, translocated to the ApplyDamage function Infection.OnDamageCallback
					other.ApplyDamage(zone, DamageType.Heal, transform.position, 0, null, null);
				}
			}
		}

		public override bool IsGrounded()
		{
			return groundController.IsGrounded();
		}
	}
}
