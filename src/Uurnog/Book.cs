/*
 * Handles a readable book pickup that the carrying Player opens and closes through the book
 * manager. A static reference tracks which book is open, so only that book closes itself. Some
 * variations unlock the backpack the first time they are opened, showing a particle effect until
 * then and saving progress.
 */
using UnityEngine;
using DravaVia;

namespace Uurnog
{
	public class Book : PickupableBase
	{
		/// <summary>
		/// Shared across all books; opening another book replaces this reference, so the previous
		/// book stops treating itself as open.
		/// </summary>
		static Book openBook;

		BookManager bookManager;
		SaveManager saveManager;
		ProgressManager progressManager;
		[Header("Settings")]
		public GroundController groundController;
		public ParticleSystem unlockEffect;
		public MeshFilter meshFilter;
		public Bleep openBleep;
		public Bleep closeBleep;
		public Bleep unlockBackpackSparkle;
		[Header("Variations")]
		public Variation[] variations;
		Variation variation;

		[System.Serializable]
		public class Variation
		{
			public bool unlocksBackpack;
			public Mesh sprite;
		}

		protected override void OnSpawn()
		{
			base.OnSpawn();

			// Set variation
			variation = variations[Mathf.RoundToInt(configuration.variation)];
			meshFilter.sharedMesh = variation.sprite;

			// Get managers
			bookManager = Octopus.GetManager<BookManager>();
			saveManager = Octopus.GetManager<SaveManager>();
			progressManager = Octopus.GetManager<ProgressManager>();
		}

		protected override bool OnIsUsableByPlayer()
		{
			return true;
		}

		protected override void Update()
		{
			base.Update();

			// Effect
			bool play = false;
			// The effect runs only while this variation can still unlock the backpack; once
			// progress records the backpack as unlocked, the effect stops.
			if (variation.unlocksBackpack && !progressManager.backpackUnlocked)
			{
				play = true;
			}
			if (!unlockEffect.isPlaying && play)
			{
				unlockEffect.Play();
			}
			if (unlockEffect.isPlaying && !play)
			{
				unlockEffect.Stop();
			}
			
			// Close if carrier is not player
			if (openBook == this)
			{
				HumanBase carrier = GetCarryingHuman();

				// Dropping the book, or having it carried by anything whose exact type is not
				// Player, closes it.
				if (carrier == null || carrier.GetType() != typeof(Player))
				{
					bookManager.CloseBook();
					openBook = null;
				}
			}
		}

		protected override void OnUse()
		{
			HumanBase carrier = GetCarryingHuman();

			if (carrier != null && carrier.GetType() == typeof(Player))
			{
				// Open book
				if (openBook != this)
				{
					// Unlock backpack sparkle
					if (variation.unlocksBackpack && !progressManager.backpackUnlocked)
					{
						bleepManager.AllocateAndPlay(unlockBackpackSparkle, transform, 1, -1);

						// Set before the book opens, so later opens of any unlocking book skip the
						// sparkle and the save.
						progressManager.backpackUnlocked = true;

						saveManager.SaveProgressDelayed(false, false, "Backpack unlocked.");
					}

					bleepManager.AllocateAndPlay(openBleep, transform, 1, -1);

					bookManager.OpenBook(configuration.variation, this, configuration.stringA);

					openBook = this;
				}

				// Close book
				else
				{
					bleepManager.AllocateAndPlay(closeBleep, transform, 1, -1);

					bookManager.CloseBook();

					openBook = null;
				}
			}
		}

		public override void Despawn(bool wasDamaged)
		{
			// Close this book if open
			if (openBook == this)
			{
				// Despawning an open book closes it through the manager and clears the shared
				// reference, which would otherwise keep pointing at the despawned book.
				bookManager.CloseBook();

				openBook = null;
			}

			base.Despawn(wasDamaged);
		}

		public override bool IsGrounded()
		{
			return groundController.IsGrounded();
		}
	}
}
