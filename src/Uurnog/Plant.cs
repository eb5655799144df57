/*
 * An item that, when a human picks it up, places its first child in that human's hands instead and
 * despawns with a leaves burst. It cannot be used, and a Plant spawned without a child despawns at
 * once.
 */
using UnityEngine;

namespace Uurnog
{
	public class Plant : PickupableBase
	{
		[Header("Settings")]
		public Transform visuals;
		public Explosion leavesExplosion;
		public Transform leavesExplosionPoint;

		protected override void OnSpawn()
		{
			base.OnSpawn();

			visuals.localScale = new Vector3(configuration.direction, 1, 1);
			if (configuration.children.Count == 0)
			{
				Debug.LogError("Plant without a child detected!");
				Despawn();
			}
		}

		protected override bool OnIsUsableByPlayer()
		{
			return false;
		}

		protected override void OnUse()
		{

		}

		protected override Vector2 GetStickerOffset()
		{
			return Vector2.up;
		}

		public override bool OnPickup(HumanBase human)
		{
			// If SpawnAndPickUp returns false, the plant stays; true is returned either way.
			if (configuration.children.Count != 0 && human.SpawnAndPickUp(configuration.children[0], true))
			{
				Explosion.Create(leavesExplosion, zone, leavesExplosionPoint.transform.position, Color.white, null, null, null);
				Despawn(true);
			}

			return true;
		}

		public override bool IsGrounded() { return true; }
	}
}
