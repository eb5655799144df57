/*
 * Destructible piece of the Uurnog, held to the single TheUurnog in its zone by a FixedJoint2D
 * added after spawn. It stays inactive while any registered child module is intact. Once all
 * children are gone or ballooning, or at the first loss when activateAtFirstBrokenLink is set, it
 * flashes, switches to its active mesh and calls OnActivate. Damage counts only while the module
 * is active or once its Uurnog is gone. At zero health it balloons: it drifts under random thrust
 * with low gravity, then drops, then explodes, reports the loss to the Uurnog and despawns.
 * Subclasses add behaviour through OnActivate and OnModuleExplosion.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using Toolbox;
using DravaVia;
using UnityEngine.Rendering;

namespace Uurnog
{
	public class UurnogModuleBase : DestructableBase
	{
		public float activationTotalTime = 0.7f;
		public float activationFlashTime = 0.25f;
		public int blastHealthReduction = 1;
		public int zapHealthReduction = 2;
		public int railHealthReduction = 1;
		public int health = 1;
		public float shakeInterval = 0.5f;
		public AnimationCurve healthToShake = AnimationCurve.Linear(0f, 1f, 1f, 0f);
		public float shakeMultiplier = 10;
		public float balloonForce = 10;
		public float balloonGravityScale = 0.05f;
		public Vector2 size = Vector2.one;
		public float balloonTotalTime = 2.5f;
		public float balloonDropTime = 1f;
		public float balloonAngularDrag = 8f;
		public float forceRandomAngle = 65f;
		public AnimationCurve angleToPitchMultiplier = AnimationCurve.Linear(-180f, 1f, 180f, 1f);

		// Used for incremental access
		List<UurnogModuleBase> childModules = new List<UurnogModuleBase>();

		// Internal
		protected UurnogModulationSource modulationSource;
		[Header("Module")]
		public MeshFilter meshFilter;
		protected TheUurnog uurnog;
		FixedJoint2D uurnogJoint;
		int initialChildModuleCount;
		public CycleAnimator cycleAnimator;
		public bool activateAtFirstBrokenLink;
		public bool isActive { get; private set; }
		float activationCountdown;
		public Explosion activationExplosion;
		[Header("Damage")]
		public Explosion loseHealthExplosion;
		int startHealth;
		float shakeCountdown;
		public ParticleSystem damageParticles;
		[Header("Balloon")]
		public bool keepJointWhileBallooning;
		public ParticleSystem balloonParticles;
		public bool isBallooning { get; private set; }
		bool isDropping;
		bool deathInitiated;
		public Explosion balloonDropExplosion;
		public Explosion moduleExplosionPrefab;
		public PhysicsMaterial2D dropMaterial;
		float balloonCountdown;
		public Bleep balloonBleep;
		LoopVoice balloonLoopVoice;
		LoopManager loopManager;

		public Variation[] variations;
		protected Variation variation { get; private set; }

		protected override void OnSpawn()
		{
			base.OnSpawn();

			// configuration.variation indexes into variations, and configuration.direction mirrors
			// the mesh on x.
			variation = variations[configuration.variation];
			meshFilter.sharedMesh = variation.inactiveMesh;
			meshFilter.transform.localScale = new Vector3(configuration.direction, 1, 1);

			balloonParticles.transform.localPosition = new Vector2(Random.Range(-size.x, size.x), Random.Range(-size.y, size.y));
			balloonParticles.transform.localRotation = Quaternion.Euler(0, 0, Random.Range(0f, 360f));
			// With the defaults, this picks a value between 1 and 2.5. The module drifts until the
			// countdown falls below balloonDropTime and then drops for the rest of the time.
			balloonCountdown = Random.Range(balloonDropTime, balloonTotalTime);
			activationCountdown = activationTotalTime;
			startHealth = health;
			loopManager = Octopus.GetManager<LoopManager>();

			modulationSource = (UurnogModulationSource)Octopus.GetManager<ModulationManager>().GetSourceByID("Uurnog");
		}

		public void AddChildModule(UurnogModuleBase module)
		{
			childModules.Add(module);
			// Each registered child counts once here even after it is pruned from the list.
			initialChildModuleCount++;
		}

		protected override void OnPostSpawn()
		{
			base.OnPostSpawn();

			List<SpawnableBase> uurnogs = zone.GetSpawnablesByType(typeof(TheUurnog));
			// Exactly one Uurnog must be in the zone; otherwise this module disables and despawns
			// itself.
			if (uurnogs.Count != 1)
			{
				Debug.Log("A Uurnog Module Base requires a single Uurnog to be present in the zone.");
				gameObject.SetActive(false);
				Despawn(false);
				return;
			}

			uurnog = (TheUurnog)uurnogs[0];
			uurnogJoint = gameObject.AddComponent<FixedJoint2D>();
			uurnogJoint.connectedBody = uurnog.rigidbody2D;
		}

		protected override void Update()
		{
			base.Update();

			// Once the Uurnog is destroyed, a module that is not already ballooning has its health
			// set to zero and takes blast damage.
			if (!isBallooning && !uurnog)
			{
				health = 0;
				ApplyDamage(zone, DamageType.Blast, transform.position);
			}

			if (health != startHealth)
			{
				if (damageParticles != null && !damageParticles.isPlaying) damageParticles.Play();

				shakeCountdown = Mathf.Max(shakeCountdown - Time.deltaTime, 0);
				if (shakeCountdown == 0)
				{
					// Calculate current damage percentage
					float percent = (float)health / startHealth;
					float shake = healthToShake.Evaluate(percent) * shakeMultiplier;
					meshFilter.transform.localEulerAngles = new Vector3(0, 0, Random.Range(-shake, shake));
					shakeCountdown = shakeInterval;
				}
			}

			// Inactive logic
			if (!isActive)
			{
				// Do activation checks
				int remaining = 0;
				// The index advances only past kept entries, so a removal never skips the next
				// child. The loop ends with remaining equal to the number of intact children.
				while (remaining < childModules.Count)
				{
					if (!childModules[remaining]) childModules.RemoveAt(remaining);
					else if (childModules[remaining].isBallooning) childModules.RemoveAt(remaining);
					else remaining++;
				}

				// Example with the defaults: nothing shows for the first 0.45 s, then the mesh
				// flashes with the cycle animator for 0.25 s. The module activates on the first
				// frame after the countdown reaches 0, because the check runs before the
				// decrement.
				if (remaining == 0 || (activateAtFirstBrokenLink && remaining != initialChildModuleCount))
				{
					if (activationCountdown == 0)
					{
						Explosion.Create(activationExplosion, zone, transform.position, damageEffectColor, transform, null);
						meshFilter.sharedMesh = variation.activeMesh;
						isActive = true;
						OnActivate();
					}
					else if (activationCountdown <= activationFlashTime)
					{
						meshFilter.sharedMesh = (cycleAnimator.GetFrame() == 1) ? variation.activeMesh : variation.inactiveMesh;
					}

					activationCountdown = Mathf.Max(activationCountdown - Time.deltaTime, 0);
				}
			}
		}

		protected virtual void OnActivate() { }

		protected override void FixedUpdate()
		{
			base.FixedUpdate();

			// Ballooning logic
			if (isBallooning)
			{
				// Ballooning runs in three phases: drift while the countdown is at or above
				// balloonDropTime, a single drop step with normal gravity and the drop material,
				// and the final explosion at 0.
				if(balloonCountdown >= balloonDropTime)
				{
					// Apply free-floating force
					rigidbody2D.AddForceAtPosition(Quaternion.Euler(0, 0, Random.Range(-forceRandomAngle, forceRandomAngle)) * -balloonParticles.transform.right * balloonForce, balloonParticles.transform.position);
					// The pitch follows the current rotation through the angle curve, wrapped into
					// the range -180 to 180.
					balloonLoopVoice.SetPitchMultiplier(MathTools.Repeat(angleToPitchMultiplier.Evaluate(rigidbody2D.rotation), -180, 180));
				}
				else if(!isDropping)
				{
					// Create explosion
					Explosion.Create(balloonDropExplosion, zone, transform.position, damageEffectColor, transform, this);
					rigidbody2D.gravityScale = 1f;
					rigidbody2D.sharedMaterial = dropMaterial;
					balloonParticles.Stop();
					isDropping = true;
					balloonLoopVoice.ReleaseAndDecay(0.2f);
					balloonLoopVoice = null;
				}

				if(balloonCountdown == 0)
				{
					Explosion explosion = Explosion.Create(moduleExplosionPrefab, zone, transform.position, damageEffectColor, transform, this);
					OnModuleExplosion(explosion);

					modulationSource.OnUurnogAction(UurnogModulationSource.UurnogAction.ModuleExplosion);
					if (uurnog != null) uurnog.OnLostModule();

					Despawn(true);
				}
				
				balloonCountdown = Mathf.Max(balloonCountdown - Time.deltaTime, 0);
			}
		}

		protected virtual void OnModuleExplosion(Explosion explosion) { }

		protected override void OnDamageCallback(DamageType damageType)
		{
			base.OnDamageCallback(damageType);

			// Lose health
			if (!isActive && uurnog != null) return;
			// Stops damage from restarting the balloon sequence once it has begun.
			if (deathInitiated) return;
			bool healthLost = true;
			switch (damageType)
			{
				// Blast
				case DamageType.Blast:
					// Health is clamped at 0, so an overkill hit still reaches the death branch
					// exactly once.
					health = Mathf.Max(health - blastHealthReduction, 0);
					break;
				// Zap
				case DamageType.Zap:
					health = Mathf.Max(health - zapHealthReduction, 0);
					break;
				// Rail
				case DamageType.Rail:
					health = Mathf.Max(health - railHealthReduction, 0);
					break;
				default:
					healthLost = false;
					break;
			}

			// The lose-health explosion appears only for the three damage types that reduce
			// health.
			if (healthLost) Explosion.Create(loseHealthExplosion, zone, transform.position, damageEffectColor, transform, this);

			// Initiate death process
			if (health == 0)
			{
				// Remove joint
				if (keepJointWhileBallooning == false && uurnogJoint != null) Destroy(uurnogJoint);
				// Turn on gravity scale
				rigidbody2D.gravityScale = balloonGravityScale;
				// Turn on angular drag
				rigidbody2D.angularDrag = balloonAngularDrag;
				// Enable balloon effect
				balloonParticles.Play();
				isBallooning = true;
				deathInitiated = true;

				// Create balloon loop voice
				balloonLoopVoice = loopManager.GetFreeVoice().Take(transform);
				balloonLoopVoice.Play(balloonBleep, 1, MathTools.Repeat(angleToPitchMultiplier.Evaluate(rigidbody2D.rotation), -180, 180));

				modulationSource.OnUurnogAction(UurnogModulationSource.UurnogAction.BalloonStarted);
			}
		}

		/// <summary>
		/// Mesh pair swapped on activation and during the activation flash.
		/// </summary>
		[System.Serializable]
		public class Variation
		{
			public Mesh inactiveMesh;
			public Mesh activeMesh;
		}
	}
}
