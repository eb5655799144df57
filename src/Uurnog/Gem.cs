using UnityEngine;
using DravaVia;

namespace Uurnog
{
	/// <summary>
	/// A coin type pickupable that increases score and give coins to the player.
	/// </summary>
	public class Gem : PickupableBase
	{
		[System.Serializable]
		public class Variation
		{
			/// <summary>
			/// Used for mesh filter.
			/// </summary>
			public Mesh sprite;
			/// <summary>
			/// Gem value.
			/// </summary>
			public int value;
			/// <summary>
			/// Color of score pickup text and damage effect.
			/// </summary>
			public Color color;
			/// <summary>
			/// Whether it will play a sparkle on a continuous basis.
			/// </summary>
			public bool useGlitterParticles;
		}

		[Header("Gem")]

		/// <summary>
		/// Used to determine whether the gem is grounded.
		/// </summary>
		public GroundController groundController;

		/// <summary>
		/// Used for setting the gem's mesh.
		/// </summary>
		public MeshFilter meshFilter;

		/// <summary>
		/// The gem variations.
		/// </summary>
		public Variation[] variations;

		/// <summary>
		/// Current gem variation.
		/// </summary>
		private Variation variation;

		/// <summary>
		/// The explosion that spawns when it's picked up.
		/// </summary>
		public Explosion pickupEffect;

		/// <summary>
		/// The gameObject that's spawned for the glitter.
		/// </summary>
		public GameObject glitterParticles;

		private SingletonManager singletonManager;

		private HUDManager hudManager;

		protected override void OnSpawn()
		{
			base.OnSpawn();
			// Variation is stored numerically and rounded to pick an index, e.g. 1.0 selects
			// variations[1].
			variation = variations[configuration.variation];
			meshFilter.sharedMesh = variation.sprite;
			damageEffectColor = variation.color;
			singletonManager = Octopus.GetManager<SingletonManager>();
			hudManager = Octopus.GetManager<HUDManager>();

			glitterParticles.SetActive(variation.useGlitterParticles);
		}

		protected override bool OnIsUsableByPlayer()
		{
			Player player = GetCarryingHuman() as Player;
			//if we aren't carrying a player
			if (player == null)
				return false;
			//if max coins is reached
			if (player.numberOfCoins == 99)
				return false;
			return true;
		}

		protected override void OnUse()
		{
			// When a human is carrying the gem, they get the coins; otherwise the player singleton
			// gets them, if there is one.
			HumanBase humanCarrying = GetCarryingHuman();
			//give the coins to the human
			if (humanCarrying != null)
			{
				humanCarrying.GiveCoins(variation.value);
			}
			else
			{
				Player player = singletonManager.GetSingleton<Player>(true);
				if (player != null)
					player.GiveCoins(variation.value);
			}
			Explosion.Create(pickupEffect, zone, transform.position, variation.color);
			// Despawns straight after paying out, so a single gem can never pay twice.
			Despawn(false);
		}

		public override void OnFailedPlayerUse(bool wasActiveDecision)
		{
			base.OnFailedPlayerUse(wasActiveDecision);
			// Only a deliberate use flashes the coin display; passive failures stay silent.
			if (wasActiveDecision)
				hudManager.coinDisplay.TriggerFailedUseSpark();
		}

		public override bool IsGrounded()
		{
			return groundController.IsGrounded();
		}
	}
}
