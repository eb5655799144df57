using UnityEngine;
using DravaVia;

namespace Uurnog
{
	/// <summary>
	/// A heart pickupable that heals the player when collected.
	/// </summary>
	public class Heart : PickupableBase
	{
		[Header("Heart")]

		/// <summary>
		/// Used to determine whether the heart is grounded.
		/// </summary>
		public GroundController groundController;

		/// <summary>
		/// The color of explosion when the heart is picked.
		/// </summary>
		public Color pickupColor;

		/// <summary>
		/// The explosion spawned when the heart is picked up.
		/// </summary>
		public Explosion pickupEffect;

		private SingletonManager singletonManager;

		private HUDManager hudManager;

		protected override void OnSpawn()
		{
			base.OnSpawn();
			singletonManager = Octopus.GetManager<SingletonManager>();
			hudManager = Octopus.GetManager<HUDManager>();
		}

		protected override bool OnIsUsableByPlayer()
		{
			Player player = singletonManager.GetSingleton<Player>(true);
			//if there is no player
			if (player == null)
				return false;
			//if max hearts is reached
			if (player.numberOfHearts >= 2)
				return false;
			return true;
		}

		protected override void OnUse()
		{
			// The carrier gets the heart if there is one; otherwise the player singleton does.
			HumanBase carryingHuman = GetCarryingHuman();
			//give the heath to the human
			if (carryingHuman != null)
			{
				carryingHuman.GiveHeart();
			}
			//give it to the player character instead
			else
			{
				Player player = singletonManager.GetSingleton<Player>(true);
				if (player != null)
					player.GiveHeart();
			}
			Explosion.Create(pickupEffect, zone, transform.position, pickupColor);
			Despawn(false);
		}

		public override void OnFailedPlayerUse(bool wasActiveDecision)
		{
			base.OnFailedPlayerUse(wasActiveDecision);
			// Only a deliberate use flashes the heart display.
			if (wasActiveDecision)
				hudManager.heartDisplay.TriggerFailedUseSpark();
		}

		public override bool IsGrounded()
		{
			return groundController.IsGrounded();
		}
	}
}
