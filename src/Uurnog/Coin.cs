/*
 * Handles a coin pickup that is spent as soon as someone carries it. Its variation's value goes to
 * the carrier, or to the Player singleton when nobody carries it, and then it plays a colored
 * effect and despawns.
 */
using UnityEngine;
using DravaVia;

namespace Uurnog
{
	public class Coin : PickupableBase
	{
		[Header("General")]
		public GroundController groundController;
		public MeshFilter meshFilter;
		[Header("Variations")]
		public Variation[] variations;
		Variation variation;
		[Header("Pick Up")]
		public Explosion pickupEffect;
		SingletonManager singletonManager;
		HUDManager hudManager;

		[System.Serializable]
		public class Variation
		{
			public Mesh sprite;
			public int value;
			public Color color;
		}

		protected override void OnSpawn()
		{
			base.OnSpawn();
			
			variation = variations[Mathf.RoundToInt(configuration.variation)];
			meshFilter.sharedMesh = variation.sprite;
			damageEffectColor = variation.color;
			singletonManager = Octopus.GetManager<SingletonManager>();
			hudManager = Octopus.GetManager<HUDManager>();
		}

		protected override bool OnIsUsableByPlayer()
		{
			Player player = GetCarryingHuman() as Player;

			if (player == null)
			{
				return false;
			}

			// A player holding exactly 99 coins cannot use the coin, so it stays carried, and an
			// active attempt sparks the HUD coin display.
			return player.numberOfCoins != 99;
		}

		protected override void Update()
		{
			base.Update();

			// Checked every frame, so a carried coin is spent on the same frame unless the player
			// is at 99.
			if (IsCarried())
			{
				Player player = GetCarryingHuman() as Player;

				// Any non-player carrier spends the coin at once.
				if (player == null)
				{
					Use();
				}
				else if (player.numberOfCoins != 99)
				{
					Use();
				}
			}
		}

		protected override void OnUse()
		{
			HumanBase carryingHuman = GetCarryingHuman();
			
			if (carryingHuman != null)
			{
				carryingHuman.GiveCoins(variation.value);
			}
			else
			{
				Player player = singletonManager.GetSingleton<Player>(true);

				if (player != null)
				{
					player.GiveCoins(variation.value);
				}
			}

			Explosion.Create(pickupEffect, zone, transform.position, variation.color);
			
			Despawn(false);
		}

		public override void OnFailedPlayerUse(bool wasActiveDecision)
		{
			base.OnFailedPlayerUse(wasActiveDecision);

			if (wasActiveDecision)
			{
				hudManager.coinDisplay.TriggerFailedUseSpark();
			}
		}

		public override bool IsGrounded()
		{
			return groundController.IsGrounded();
		}
	}
}
