/*
 * Gives every damageable spawnable one damage module per damage type and sends each hit to the
 * module for its type. Awake builds the modules in enum order, so ApplyDamage can index them by
 * casting the DamageType. Update ticks every module and applies Fall damage once when the object
 * sinks below its zone's kill or bottom border. A module turns a hit into effects, stacking, a
 * push, a deferred use, a despawn countdown and callbacks that subclasses override. It then
 * ignores further hits of its type until its reactivation countdown runs out. Modules with null
 * settings ignore both hits and updates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DravaVia;

namespace Uurnog
{
	public abstract class DestructableBase : SpawnableBase
	{
		/// <summary>
		/// Offset added to the border's height: with a border at y = 10, Fall damage triggers below
		/// y = 8.
		/// </summary>
		private const float fallThreshold = -2f;

		public DamageModuleSettings puffSettings;
		public DamageModuleSettings hurtSettings;
		public DamageModuleSettings blastSettings;
		public DamageModuleSettings zapSettings;
		public DamageModuleSettings useSettings;
		public DamageModuleSettings stackSettings;
		public DamageModuleSettings fallSettings;
		public DamageModuleSettings railSettings;
		public DamageModuleSettings healSettings;

		[Header("Damage")]
		public Color damageEffectColor = Color.white;

		/// <summary>
		/// Latch that keeps Fall damage to one hit per drop; it is only cleared once the object
		/// climbs back above the threshold.
		/// </summary>
		private bool underFallThreshold;

		public DamageModule[] damageModules;

		protected override void Awake()
		{
			base.Awake();
			// The array is sized by the enum's member count, and each slot must be filled in the
			// same order as the DamageType members, because ApplyDamage uses (int)damageType as
			// the index.
			damageModules = new DamageModule[Enum.GetValues(typeof(DamageType)).Length];
			int i = 0;
			damageModules[i++] = new DamageModule(this, puffSettings, DamageType.Puff);
			damageModules[i++] = new DamageModule(this, hurtSettings, DamageType.Hurt);
			damageModules[i++] = new DamageModule(this, blastSettings, DamageType.Blast);
			damageModules[i++] = new DamageModule(this, zapSettings, DamageType.Zap);
			damageModules[i++] = new DamageModule(this, useSettings, DamageType.Use);
			damageModules[i++] = new DamageModule(this, stackSettings, DamageType.Stack);
			damageModules[i++] = new DamageModule(this, fallSettings, DamageType.Fall);
			damageModules[i++] = new DamageModule(this, railSettings, DamageType.Rail);
			damageModules[i++] = new DamageModule(this, healSettings, DamageType.Heal);
		}

		protected override void Update()
		{
			base.Update();
			// Modules are ticked before the fall check, so a Fall hit applied this frame starts
			// its countdowns on the next frame.
			for (int i = 0; i < damageModules.Length; i++)
				damageModules[i].Update(Time.deltaTime);
			// The kill border is preferred over the bottom border; with neither set, fall checks
			// are skipped.
			Border border = null;
			if (zone.killBorder != null)
				border = zone.killBorder;
			else if (zone.bottomBorder != null)
				border = zone.bottomBorder;
			if (border != null)
			{
				// Edge trigger: damage fires only on the frame the object first crosses below the
				// threshold.
				if (underFallThreshold == false)
					if (transform.position.y < border.transform.position.y + fallThreshold)
					{
						ApplyDamage(zone, DamageType.Fall, transform.position, 0f, null, null);
						underFallThreshold = true;
					}
				// Re-arms the latch once the object is strictly above the threshold again; a
				// position exactly on the line keeps it set.
				if (underFallThreshold == true)
					if (transform.position.y > border.transform.position.y + fallThreshold)
						underFallThreshold = false;
			}
		}

		/// <summary>
		/// Entry point for dealing damage: hits from another zone are dropped, and up to two
		/// destructables, typically the source, can be made immune.
		/// </summary>
		public void ApplyDamage(Zone damageZone, DamageType damageType, Vector2 pushPoint, float pushForce = 0f, DestructableBase immuneDestructable0 = null, DestructableBase immuneDestructable1 = null)
		{
			if (damageZone != zone)
				return;
			if (immuneDestructable0 == this)
				return;
			if (immuneDestructable1 == this)
				return;
			// Relies on the array order built in Awake; the matching module may still ignore the
			// hit if it has no settings or is cooling down.
			damageModules[(int)damageType].OnDamage(pushPoint, pushForce);
		}

		/// <summary>
		/// Overridden by subclasses; called straight away during OnDamage when the module's
		/// settings enable callback.
		/// </summary>
		protected virtual void OnDamageCallback(DamageType damageType)
		{
		}

		/// <summary>
		/// Overridden by subclasses; called from a module's Update after delayedCallbackTime has
		/// run down.
		/// </summary>
		protected virtual void OnDelayedDamageCallback(DamageType damageType)
		{
		}

		/// <summary>
		/// Member order is the index into damageModules, so adding or reordering members requires
		/// matching changes in Awake.
		/// </summary>
		public enum DamageType
		{
			Puff,
			Hurt,
			Blast,
			Zap,
			Use,
			Stack,
			Fall,
			Rail,
			Heal
		}

		/// <summary>
		/// Per-type damage state: three countdowns use -1 to mean idle. A countdown is clamped to 0
		/// by Mathf.Max and acts on the next Update after reaching 0. For example, deathDelay 0.5
		/// with 0.2 second frames goes 0.3, 0.1, 0, and despawns on the fourth frame.
		/// </summary>
		public class DamageModule
		{
			private CallaLia.QueueDelayMachine<bool> useDelay;
			private DestructableBase destructableBase;
			private DamageModuleSettings settings;
			private DamageType damageType;
			private Transform transform;
			private Rigidbody2D rigidbody2D;

			private float deathCountdown = -1f;
			private float callbackCountdown = -1f;
			private float reactivationCountdown = -1f;

			public DamageModule(DestructableBase destructableBase, DamageModuleSettings damageModuleSettings, DamageType damageType)
			{
				this.destructableBase = destructableBase;
				settings = damageModuleSettings;
				this.damageType = damageType;
				this.transform = destructableBase.transform;
				this.rigidbody2D = destructableBase.rigidbody2D;
				// Without settings no use queue is built; Update and OnDamage both return early,
				// so the null queue is never touched.
				if (settings != null)
					useDelay = new CallaLia.QueueDelayMachine<bool>(settings.useDelay, DelayedUse, 0);
			}

			/// <summary>
			/// Target of the use queue; only a PickupableBase is actually used, and any other
			/// destructable ignores it.
			/// </summary>
			private void DelayedUse(bool dummy)
			{
				PickupableBase pickupableBase = destructableBase as PickupableBase;
				if (pickupableBase != null)
					pickupableBase.Use();
			}

			public void Update(float deltaTime)
			{
				if (settings == null)
					return;
				useDelay.Update(deltaTime);
				if (callbackCountdown != -1f)
				{
					if (callbackCountdown == 0f)
					{
						destructableBase.OnDelayedDamageCallback(damageType);
						callbackCountdown = -1f;
					}
					else
						callbackCountdown = Mathf.Max(callbackCountdown - deltaTime, 0f);
				}
				if (deathCountdown != -1f)
				{
					if (deathCountdown == 0f)
					{
						if (settings.deathEffect != null)
							Explosion.Create(settings.deathEffect, destructableBase.zone, transform.position, destructableBase.damageEffectColor, null);
						destructableBase.Despawn();
						deathCountdown = -1f;
					}
					else
						deathCountdown = Mathf.Max(deathCountdown - deltaTime, 0f);
				}
				// Reactivation is the cooldown that blocks OnDamage. It only runs down while no
				// death, queued use or delayed callback is pending, so the cooldown starts after
				// those actions finish.
				if (reactivationCountdown != -1f)
				{
					if (reactivationCountdown == 0f)
						reactivationCountdown = -1f;
					else if (deathCountdown == -1f && useDelay.GetItemCount() == 0 && callbackCountdown == -1f)
						reactivationCountdown = Mathf.Max(reactivationCountdown - deltaTime, 0f);
				}
			}

			public void OnDamage(Vector2 pushPoint, float pushForce)
			{
				if (settings == null)
					return;
				// Cooldown gate: every hit is ignored until reactivationCountdown has reached 0
				// and been reset to -1.
				if (reactivationCountdown != -1f)
					return;
				if (settings.instantEffect != null)
				{
					Transform trackTransform = settings.instantEffectTrackTransform ? transform : null;
					Explosion.Create(settings.instantEffect, destructableBase.zone, transform.position, destructableBase.damageEffectColor, trackTransform, destructableBase, null);
				}
				// Stacking absorbs the pickup into the stack relay, but only while the stack is
				// below maxStackSize and Absorb returns a configuration.
				if (settings.stack)
				{
					PickupableBase pickupableBase = destructableBase.GetComponent<PickupableBase>();
					StackRelayManager stackRelayManager = Octopus.GetManager<StackRelayManager>();
					if (pickupableBase != null)
						if (stackRelayManager.GetLength() != stackRelayManager.maxStackSize)
						{
							Configuration configuration = pickupableBase.Absorb(false, false);
							if (configuration != null)
							{
								stackRelayManager.Push(configuration);
								if (settings.stackEffect != null)
									Explosion.Create(settings.stackEffect, destructableBase.zone, transform.position, settings.stackEffectColor, null);
							}
						}
				}
				// Sends a player in the Normal state to the start zone's home teleporter; without
				// that teleporter, an error is logged and nothing else happens.
				if (settings.stackPlayer)
				{
					Player player = destructableBase.GetComponent<Player>();
					if (player.GetState() == Player.StateEnum.Normal)
					{
						ModeManager modeManager = Octopus.GetManager<ModeManager>();
						Zone zone = modeManager.startZone;
						HomeTeleporterOut homeTeleporterOut = zone.spawnablesRoot.GetComponentInChildren<HomeTeleporterOut>();
						if (homeTeleporterOut == null)
							Debug.LogError("There is no Out Teleporter in the start room!");
						else
						{
							Explosion.Create(settings.stackEffect, destructableBase.zone, player.transform.position, settings.stackEffectColor, null);
							player.AbsorbPlayer2();
							homeTeleporterOut.ReceivePlayer(player);
						}
					}
				}
				// Only dynamic bodies with a nonzero force are pushed.
				if (rigidbody2D != null && rigidbody2D.isKinematic == false && pushForce != 0f)
				{
					// Horizontal direction points away from the push point and vertical is always
					// pushVector.y. With the object at x = 3, the hit at x = 5, pushVector (2, 1)
					// and force 3, velocity becomes (-6, 3).
					rigidbody2D.velocity = Vector2.Scale(new Vector2(Mathf.Sign(transform.position.x - pushPoint.x), 1f), settings.pushVector) * pushForce;
					// Spin uses the opposite sign, so in that example angularVelocity grows by 3
					// times pushAngularMultiplier.
					rigidbody2D.angularVelocity += Mathf.Sign(pushPoint.x - transform.position.x) * pushForce * settings.pushAngularMultiplier;
				}
				// Only death, delayed callbacks, immediate callbacks, and uses with
				// useResetsReactivationTime start the cooldown; effects, stacking and pushes alone
				// leave the module ready for the next hit.
				bool activatesReactivationTimeCounter = false;
				if (settings.death)
				{
					deathCountdown = settings.deathDelay;
					activatesReactivationTimeCounter = true;
				}
				if (settings.use)
				{
					useDelay.Delay(false);
					if (settings.useResetsReactivationTime)
						activatesReactivationTimeCounter = true;
				}
				if (settings.delayedCallback)
				{
					callbackCountdown = settings.delayedCallbackTime;
					activatesReactivationTimeCounter = true;
				}
				if (settings.callback)
				{
					destructableBase.OnDamageCallback(damageType);
					activatesReactivationTimeCounter = true;
				}
				if (activatesReactivationTimeCounter == true)
					reactivationCountdown = settings.reactivationTime;
			}
		}
	}
}
