/*
 * A carryable box that holds a queue of child configurations and ejects the first one when used.
 * It launches the child along the box's up direction and shows a sprite matching how many children
 * remain. Ejection only happens when there are children and the collider detector reports nothing.
 */
using UnityEngine;

namespace Uurnog
{
	public class OutputBox : PickupableBase
	{
		[Header("General")]
		public GroundController groundController;
		public GameObject spikes;

		[Header("Eject")]
		public Transform spawnPoint;
		public Vector2 spawnVelocity = new Vector2(5.0f, 9.0f);
		public ColliderDetector useColliderDetector;

		[Header("Eject Effect")]
		public Explosion ejectExplosion;
		public Transform ejectExplosionPoint;
		public Color ejectExplosionColor;

		[Header("Sprite")]
		public MeshFilter meshFilter;

		[Header("Sprites")]
		public Mesh[] regularSprites;
		public Mesh[] spikedSprites;
		private Mesh[] sprites;

		// Spawn
		protected override void OnSpawn()
		{
			base.OnSpawn();

			sprites = configuration.spikes ? spikedSprites : regularSprites;
			// Sprites are indexed by remaining child count, so each array needs one more entry
			// than the most children a box holds.
			meshFilter.sharedMesh = sprites[configuration.children.Count];
			if (configuration.spikes) spikes.SetActive(true);
		}

		private void Eject(Rigidbody2D r)
		{
			if (configuration.children.Count == 0 || useColliderDetector.GetColliders().Count != 0)
				return;

			// Spawn
			PickupableBase o = (PickupableBase)SpawnableBase.Spawn(configuration.children[0], zone, spawnPoint.position, false, true);
			// Rotation is carried over only for bodies whose constraints are not FreezeRotation.
			if (o.rigidbody2D.constraints != RigidbodyConstraints2D.FreezeRotation)
				o.transform.rotation *= spawnPoint.rotation;
			// Launch velocity adds the carrier's velocity to up scaled per axis. Upright, up (0,
			// 1) with (5, 9) adds (0, 9); lying on its side, up (1, 0) adds (5, 0).
			o.rigidbody2D.velocity = r.velocity + Vector2.Scale((Vector2)transform.up, spawnVelocity);

			// Explode
			Explosion.Create(ejectExplosion, zone, ejectExplosionPoint.position, ejectExplosionColor, null, null, null);

			// Update
			configuration.children.RemoveAt(0);
			meshFilter.sharedMesh = sprites[configuration.children.Count];
		}

		// OnUse has the same conditions as OnIsUsableByPlayer, so no need to re-check them in OnUse
		protected override bool OnIsUsableByPlayer()
		{
			return configuration.children.Count != 0 && useColliderDetector.GetColliders().Count == 0;
		}

		protected override void OnUse()
		{
			HumanBase human = GetCarryingHuman();
			// When carried, the box inherits the human's velocity instead of its own.
			Eject(human == null ? (Rigidbody2D)rigidbody2D : human.rigidbody2D);
		}

		public override bool IsGrounded() { return groundController.IsGrounded(); }
	}
}
