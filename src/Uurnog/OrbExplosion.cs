/*
 * An explosion that, after the base Start, calls Reveal on each MagicalDoor in its zone that lies
 * within revealDoorRadius.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Uurnog
{
	public class OrbExplosion : Explosion
	{
		[Header("Orb")]
		public float revealDoorRadius = 5;

		protected override void Start()
		{
			base.Start();

			// reveal doors
			Zone currentZone = GetComponentInParent<Zone>();
			List<SpawnableBase> doors = currentZone.GetSpawnablesByType(typeof(MagicalDoor));
			for (int i = 0; i < doors.Count; i++)
			{
				MagicalDoor door = (MagicalDoor)doors[i];
				// Squared distances are compared, so no square root is needed. A radius of 5
				// reveals doors whose squared XY distance is 25 or less.
				if (((Vector2)transform.position - (Vector2)door.transform.position).sqrMagnitude <= revealDoorRadius * revealDoorRadius)
				{
					door.Reveal();
				}
			}
		}
	}
}
