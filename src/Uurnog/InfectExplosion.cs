/*
 * An explosion variant that converts damaged pickupables into Infections. A pickupable is skipped
 * when its spawnable info's configuration cop reports it as immune. Otherwise the pickupable is
 * absorbed, and an Infection is spawned from infectConfiguration with the absorbed configuration
 * as a child. The Infection appears at the pickupable's position and inherits its velocities.
 */
using DravaVia;
using UnityEngine;

namespace Uurnog
{
	public class InfectExplosion : Explosion
	{
		[Header("Infect")]
		[Multiline(4)]
		public string infectConfiguration;
		public Infection infectionPrefab;
		private SpawnManager spawnManager;

		protected override void Awake()
		{
			base.Awake();
			spawnManager = Octopus.GetManager<SpawnManager>();
		}

		protected override void ApplyEffect(Vector3 explosionPosition, DestructableBase source)
		{
			base.ApplyEffect(explosionPosition, source);

			Zone currentZone = GetComponentInParent<Zone>();
			// only affect pickupables
			if (source as PickupableBase == null)
			{
				return;
			}

			// Position and motion are captured before Absorb, so the infection carries the
			// movement the pickupable had when it was hit.
			Vector3 position = source.transform.position;
			Vector2 velocity = source.rigidbody2D.velocity;
            float angularVelocity = source.rigidbody2D.angularVelocity;

            Configuration sourceConfiguration = source.GetConfiguration(false);
			ConfigurationCopBase sourceConfigurationCop = spawnManager.GetSpawnableInfoByPrefabID(sourceConfiguration.prefabID).configurationCop;
			if (sourceConfigurationCop.IsImmuneToInfection(sourceConfiguration))
			{
				return;
			}

			sourceConfiguration = source.Absorb(false, false);
			// A null result leaves nothing to wrap, so no infection is spawned.
			if (sourceConfiguration == null)
			{
				return;
			}

			Configuration configuration = Configuration.StringToConfiguration(infectConfiguration);
			// The configuration is parsed anew on every call, so children are never shared between
			// spawns. Random.Range over ints excludes the upper bound and picks an index from 0 to
			// meshes.Length - 1.
			configuration.variation = Random.Range(0, infectionPrefab.meshes.Length);
			configuration.children.Add(sourceConfiguration);

			Infection infection = (Infection)SpawnableBase.Spawn(configuration, currentZone, position);
			infection.rigidbody2D.velocity = velocity;
			infection.rigidbody2D.angularVelocity = angularVelocity;
		}
	}
}
