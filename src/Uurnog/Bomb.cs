/*
 * Runs a pickup bomb whose lit state and remaining count live in configuration.floatA and
 * configuration.floatB, so using it, healing it and the countdown all work through those two
 * values. Once lit, it waits armDelay seconds and then counts down on music beats. Each frame it
 * updates its sprite and reports its count to the bomb modulation source. It explodes when the
 * count reaches zero or after rail damage.
 */
using UnityEngine;
using DravaVia;
using Telravan;

namespace Uurnog
{
	public class Bomb : PickupableBase
	{
		[Header("General")]
		public GameObject spikes;
		public GroundController groundController;
		[Header("Sprites")]
		public MeshFilter meshFilter;
		public Mesh[] inactiveSprites;
		public Mesh[] activeSprites;
		public Mesh[] dottedSprites;
		public Mesh[] spikedInactiveSprites;
		public Mesh[] spikedActiveSprites;
		public Mesh[] spikedDottedSprites;

		Mesh[] inactiveSelected;
		Mesh[] activeSelected;
		Mesh[] dottedSelected;
		[Header("Sound")]
		public Bleep armSFX;
		public Bleep countdownSFX;
		bool armSfxHasPlayed;
		/// <summary>
		/// Toggled on each beat once the arm delay has run out; unless countdownEveryBeat is set,
		/// the count drops only on beats where this is already true, which is every second beat.
		/// </summary>
		bool countdownFlipFlop;
		bool beatFlipFlop;
		[Header("Explosion")]
		public float armDelay = 0.9f;
		public bool countdownEveryBeat;
		public Explosion explosionEffect;
		float countdownToArmed;
		bool hasExploded;
		ModulationManager modulationManager;
		BombModulationSource bombModulationSource;
		MusicPlayer musicPlayer;

		protected override void OnSpawn()
		{
			base.OnSpawn();

			if (configuration.spikes)
			{
				spikes.SetActive(true);
			}

			inactiveSelected = configuration.spikes ? spikedInactiveSprites : inactiveSprites;
			activeSelected = configuration.spikes ? spikedActiveSprites : activeSprites;
			dottedSelected = configuration.spikes ? spikedDottedSprites : dottedSprites;

			modulationManager = Octopus.GetManager<ModulationManager>();
			bombModulationSource = (BombModulationSource)modulationManager.GetSourceByID("Bomb");
			musicPlayer = Octopus.GetManager<MusicPlayer>();
			
			countdownToArmed = armDelay;
		}

		protected override void Update()
		{
			base.Update();

			if (musicPlayer.beat)
			{
				beatFlipFlop = !beatFlipFlop;
			}

			Mesh[] selectedSprites = configuration.floatA == 1 ? (beatFlipFlop ? dottedSelected : activeSelected) : inactiveSelected;

			// The count is clamped to the last sprite index and then rounded up: a count of 2.5
			// with four sprites picks index 3, and a count of 7 also picks index 3.
			meshFilter.sharedMesh = selectedSprites[Mathf.CeilToInt(Mathf.Min(configuration.floatB, selectedSprites.Length - 1))];

			if (configuration.floatA == 1)
			{
				// The reported count adds half a step while waiting for the off beat. With a count
				// of 3 and every-other-beat ticking it reads 3.5, then 3 after the first beat,
				// then 2.5 after the next, so the report falls by half per beat.
				bombModulationSource.ActiveCountdownReport(this.GetInstanceID(), configuration.floatB + (countdownEveryBeat || countdownFlipFlop ? 0 : 0.5f));

				if (configuration.floatB == 0)
				{
					Explode();
				}
				else
				{
					if (!armSfxHasPlayed)
					{
						bleepManager.AllocateAndPlay(armSFX, transform, 1f, musicPlayer.beatDspTime);
						armSfxHasPlayed = true;
					}

					countdownToArmed = Mathf.Max(countdownToArmed - Time.deltaTime, 0);

					if (countdownToArmed == 0 && musicPlayer.beat)
					{
						if (countdownFlipFlop || countdownEveryBeat)
						{
							// The count floors at zero. Reaching zero plays no countdown sound;
							// the next Update explodes the bomb instead.
							configuration.floatB = Mathf.Max(configuration.floatB - 1, 0);

							if (configuration.floatB != 0)
							{
								bleepManager.AllocateAndPlay(countdownSFX, (int)configuration.floatB, transform, 1f, musicPlayer.beatDspTime);
							}
						}

						countdownFlipFlop = !countdownFlipFlop;
					}
				}
			}
		}

		void Explode()
		{
			// This guard is needed because Update keeps calling Explode while the count is zero,
			// and rail damage can call it too.
			if (hasExploded)
			{
				return;
			}

			hasExploded = true;

			bombModulationSource.OnExplosion();
					
			Explosion.Create(explosionEffect, zone, transform.position, Color.white, null, this);

			Despawn(true);
		}

		protected override bool OnIsUsableByPlayer()
		{
			return configuration.floatA == 0;
		}

		protected override void OnUse()
		{
			configuration.floatA = 1;
		}

		protected override void OnDamageCallback(DestructableBase.DamageType damageType)
		{
			base.OnDamageCallback(damageType);

			if (damageType == DestructableBase.DamageType.Heal)
			{
				configuration.floatA = 0;
			}
		}

		protected override void OnDelayedDamageCallback(DestructableBase.DamageType damageType)
		{
			base.OnDelayedDamageCallback(damageType);
			
			if (damageType == DestructableBase.DamageType.Rail)
			{
				Explode();
			}
		}

		public override bool IsGrounded()
		{
			return groundController.IsGrounded();
		}
	}
}
