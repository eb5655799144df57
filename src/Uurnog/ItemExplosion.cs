/*
 * An explosion that scatters a list of configurations as spawned items. Each item is placed at a
 * random offset within spawnMaxdistance and given a random velocity and spin.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Uurnog
{
	public class ItemExplosion : Explosion
	{
		private int age;
		private List<Configuration> configurations;
		public float spawnMaxdistance = 5;
		public float maxRandomVelocity = 25;
		public float maxRandomAngularVelocity = 300;

		public void AddConfigurations(IEnumerable<Configuration> configurations)
		{
			// The input is copied into a new list, and a later call replaces any pending list.
			this.configurations = new List<Configuration>(configurations);
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();

			// age counts fixed steps since creation. Spawning waits until at least two steps have
			// passed and then clears the list, so it happens once. If AddConfigurations is never
			// called, nothing spawns.
			if (configurations == null)
			{
				age++;
				return;
			}

			if (age >= 2)
			{
				Zone currentzone = GetComponentInParent<Zone>();
				for (int i = 0; i < configurations.Count; i++)
				{
					// insideUnitCircle times 5 places the item anywhere in a disc of radius 5
					// around the explosion.
					SpawnableBase item = SpawnableBase.Spawn(configurations[i], currentzone, (Vector2)transform.position + Random.insideUnitCircle * spawnMaxdistance);
					if (item.rigidbody2D != null)
					{
						item.SetVelocity(Random.insideUnitCircle * maxRandomVelocity);
                        item.SetAngularVelocity(Random.Range(-maxRandomAngularVelocity, maxRandomAngularVelocity));
					}
				}
				configurations = null;
			}
			age++;
		}
	}
}
