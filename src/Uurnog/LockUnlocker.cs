/*
 * A key item that, when used, unlocks the nearest locked door in reach whose variation fits, then
 * plays an explosion and a key modulation cue and despawns. OnSpawn picks the variation and caches
 * the modulation source. GetClosestUnlockableMatch serves both the usability check and OnUse. It
 * reads a door list that is fetched from the zone on first use and dropped again in OnAdopted.
 */
using UnityEngine;

namespace Uurnog
{
	public class LockUnlocker : PickupableBase
	{
		[Header("General")]
		public GroundController groundController;
		public MeshFilter meshFilter;
		public Explosion useExplosion;

		[Header("Variations")]
		public Variation[] variations;
		private Variation variation;

		// Variables
		private System.Collections.Generic.List<SpawnableBase> lockableDoors;
		private KeyModulationSource keyModulationSource;

		// Spawn
		protected override void OnSpawn()
		{
			base.OnSpawn();

			// configuration.variation is a float rounded to an index, so 1.4 selects
			// variations[1]; it must fall within the array.
			variation = variations[Mathf.RoundToInt(configuration.variation)];
			meshFilter.sharedMesh = variation.sprite;
			damageEffectColor = variation.color;
			keyModulationSource = (KeyModulationSource)DravaVia.Octopus.GetManager<ModulationManager>().GetSourceByID("Key");
		}

		// OnUse has the same conditions as OnIsUsableByPlayer, so no need to re-check them in OnUse
		protected override bool OnIsUsableByPlayer()
		{
			return GetClosestUnlockableMatch() != null;
		}

		// Use
		protected override void OnUse()
		{
			LockableDoor match = GetClosestUnlockableMatch();
			if (match != null)
			{
				match.DelayedUnlock();

				// Play effect
				Explosion.Create(useExplosion, zone, transform.position, variation.color, null, null, null);

				// Play modulation
				keyModulationSource.OnUseKey();

				// Despawn
				Despawn();
			}
		}

		private LockableDoor GetClosestUnlockableMatch()
		{
			// Find nearest door
			LockableDoor closestDoor = null;
			float closestSqrDistance = Mathf.Infinity;
			// The door list is cached after the first search; OnAdopted sets it back to null so it
			// is fetched again from zone.
			if (lockableDoors == null)
				lockableDoors = zone.GetSpawnablesByType(typeof(LockableDoor));

			// Only the single nearest door is considered. If it is out of reach, unlocked or
			// mismatched, the result is null even when another door would qualify.
			for (int n = 0; n < lockableDoors.Count; n++)
			{
				LockableDoor lockableDoor = (LockableDoor)lockableDoors[n];
				float sqrDistance = Vector2.SqrMagnitude(transform.position - lockableDoor.transform.position);
				if (sqrDistance < closestSqrDistance)
				{
					closestDoor = lockableDoor;
					closestSqrDistance = sqrDistance;
				}
			}

			if (closestDoor == null)
			{
				return null;
			}

			// Check distance
			float deltaX = Mathf.Abs(transform.position.x - closestDoor.transform.position.x);
			float deltaY = Mathf.Abs(transform.position.y - closestDoor.transform.position.y);
			// Reach is a box, not a circle: with the defaults a door at offset (1.0, 1.4) passes,
			// while (1.3, 0) fails on X.
			if (deltaX > maxUseDistanceX || deltaY > maxUseDistanceY)
				return null;

			// Check match
			if (!closestDoor.IsLocked())
				return null;
			// Variation 0 fits any door; any other variation must equal the door's exactly.
			if (configuration.variation != 0 && configuration.variation != closestDoor.GetConfiguration().variation)
				return null;

			// Succeeded!
			return closestDoor;
		}

		public override void OnAdopted()
		{
			base.OnAdopted();

			// Forget doors
			lockableDoors = null;

		}

		// Overrides
		public override bool IsGrounded() { return groundController.IsGrounded(); }

		// Usage
		[Header("Usage")]
		public float maxUseDistanceX = 1.2f;
		public float maxUseDistanceY = 1.5f;

		// Variation
		[System.Serializable]
		public class Variation
		{
			public Mesh sprite;
			public Color color;
		}
	}
}
