/*
 * A bomb that can be set off remotely: RemoteTrigger calls Blink and Use on it. Blink swaps in the
 * blink mesh for blinkTime. Use or delayed rail damage explodes it, notifying the bomb modulation
 * source before despawning.
 */
using UnityEngine;

namespace Uurnog
{
	public class RemoteBomb : RemoteControlledBase
	{
		[Header("General")]
		public GroundController groundController;

		public MeshFilter visuals;
		public Mesh inactive, blink;
		/// <summary>
		/// -1 means no blink is pending. The field starts at 0, so the first Update only restores
		/// the inactive mesh and sets -1.
		/// </summary>
		private float blinkCountdown;

		[Header("Explosion")]
		public Explosion explosionEffect;
		private bool hasExploded;

		// Modulation
		private ModulationManager modulationManager;
		private BombModulationSource bombModulationSource;

		// Blink
		public float blinkTime = 0.12f;

		protected override void OnSpawn()
		{
			base.OnSpawn();

			modulationManager = DravaVia.Octopus.GetManager<ModulationManager>();
			bombModulationSource = (BombModulationSource)modulationManager.GetSourceByID("Bomb");
		}

		// Remote controlled spawnable
		public override void Blink()
		{
			blinkCountdown = blinkTime;
			visuals.sharedMesh = blink;
		}

		protected override void Update()
		{
			base.Update();

			// Blink
			if (blinkCountdown != -1.0f)
			{
				blinkCountdown = Mathf.Max(blinkCountdown - Time.deltaTime, 0.0f);
				if (blinkCountdown == 0.0f)
				{
					visuals.sharedMesh = inactive;
					blinkCountdown = -1.0f;
				}
			}
		}

		protected override bool OnIsUsableByPlayer()
		{
			return true;
		}

		protected override void OnUse()
		{
			Explode();
		}

		private void Explode()
		{
			// Stops a second explosion when use and rail damage both arrive.
			if (hasExploded)
				return;

			hasExploded = true;
			bombModulationSource.OnExplosion();
			Explosion.Create(explosionEffect, zone, transform.position, Color.white, null, null, null);
			Despawn(true);
		}

		protected override void OnDelayedDamageCallback(DamageType damageType)
		{
			base.OnDelayedDamageCallback(damageType);

			if (damageType == DamageType.Rail)
				Explode();
		}

		// Overrides
		public override bool IsGrounded() { return groundController.IsGrounded(); }
	}
}
