/*
 * A spawned effect that, when applyDamage is set, damages in Start every destructable whose
 * destruct area overlaps its radius in the same zone. It can follow a tracked transform and copies
 * that transform's velocities. It destroys itself once a minimum time has passed and all its child
 * particle systems are empty. Create instantiates it under the zone's auto-destructing root,
 * stores immunities and the force origin, tints its particles and plays its sound. Subclasses add
 * per-target behaviour through ApplyEffect and extend Start or FixedUpdate.
 */
using System;
using System.Linq;
using DravaVia;
using Toolbox;
using UnityEngine;

namespace Uurnog
{
	public class Explosion : PlayObjectBase
	{
		private Transform trackTransform;
		private Rigidbody2D trackRigidbody;
		[Header("Explosion")]
		public bool applyDamage;
		/// <summary>
		/// Resolved into immuneType in Awake. Any destructable whose type is assignable to it is
		/// skipped. If Type.GetType cannot resolve the name, it returns null and no type is immune.
		/// </summary>
		public string dontAffectType = string.Empty;
		public Type immuneType;
		public float radius = 2;
		public bool sortByExplosionDistance;
		public float blastForce = 6;
		public DestructableBase immuneDestructable0;
		public DestructableBase immuneDestructable1;
		public DestructableBase.DamageType damageType;
		private Vector2 forceOrigin;
		[Header("Particle Colors")]
		public ParticleSystem[] colorParticleSystems;
		public Color blendColor = Color.white;
		public float blendColorAmount;
		private float autoDestructCountdown;
		[Header("Auto Destruct")]
		public float autoDestructMinTime = 1;
		private ParticleSystem[] particleSystems;
		[Header("SFX")]
		public Bleep explodeSFX;

		protected override void Awake()
		{
			base.Awake();
			if (!string.IsNullOrEmpty(dontAffectType))
			{
				immuneType = Type.GetType(dontAffectType);
			}
		}

		protected virtual void Start()
		{
			if (applyDamage)
			{
				Zone currentZone = GetComponentInParent<Zone>();
				// The same collider list is walked twice: first damaging non-pickupables, then
				// pickupables. Entries that compare equal to null are skipped in both passes.
				Collider2D[] destructAreas = Physics2D.OverlapCircleAll(transform.position, radius, Octopus.GetManager<LayerManager>().destructAreas);
				if (sortByExplosionDistance)
				{
					// Ascending squared distance from the explosion centre to each collider's
					// transform, so nearer targets are damaged first.
					destructAreas = destructAreas.OrderBy(r => ((Vector2)transform.position - (Vector2)r.transform.position).sqrMagnitude).ToArray();
				}
				for (int i = 0; i < destructAreas.Length; i++)
				{
					if (destructAreas[i] != null)
					{
						ApplyDamage(destructAreas[i], currentZone, false);
					}
				}
				for (int i = 0; i < destructAreas.Length; i++)
				{
					if (destructAreas[i] != null)
					{
						ApplyDamage(destructAreas[i], currentZone, true);
					}
				}
			}
			autoDestructCountdown = autoDestructMinTime;
			particleSystems = GetComponentsInChildren<ParticleSystem>(true);
		}

		private void ApplyDamage(Collider2D collider, Zone currentZone, bool pickupables)
		{
			DestructArea destructArea = collider.GetComponent<DestructArea>();
			DestructableBase destructable = destructArea.destructable;
			if (immuneType != null && immuneType.IsAssignableFrom(destructable.GetType()))
			{
				return;
			}
			// `as` binds before `==`, so the PickupableBase reference goes through Unity's
			// implicit bool conversion. The damage applies only when that result matches the
			// current pass and the destructable belongs to this zone.
			if (destructable.zone == currentZone && destructable as PickupableBase == pickupables)
			{
				destructable.ApplyDamage(currentZone, damageType, forceOrigin, blastForce, immuneDestructable0, immuneDestructable1);
				// The base implementation is empty; subclasses receive each destructable that was
				// just damaged.
				ApplyEffect(transform.position, destructable);
			}
		}

		protected virtual void ApplyEffect(Vector3 explosionPosition, DestructableBase destructable)
		{ }

		private void Update()
		{
			if (trackTransform != null)
			{
				// Copies only X and Y, which keeps this object's own sort depth in Z. The
				// rigidbody is looked up here so FixedUpdate can mirror the tracked velocities.
				TransformTools.SetPositionXY(transform, (Vector2)trackTransform.position);
                transform.rotation = trackTransform.rotation;
				trackRigidbody = trackTransform.GetComponent<Rigidbody2D>();
			}
			// Once the minimum time is up, the check repeats every frame until no child system has
			// live particles. Example: with a minimum of 1 second and particles that live 1.5
			// seconds, the explosion is destroyed at about 1.5 seconds.
			autoDestructCountdown = Mathf.Max(autoDestructCountdown - Time.deltaTime, 0);
			if (autoDestructCountdown == 0)
			{
				bool markedForDestruction = true;
				for (int i = 0; i < particleSystems.Length; i++)
				{
					if (particleSystems[i].particleCount != 0)
					{
						markedForDestruction = false;
						break;
					}
				}
				if (markedForDestruction)
				{
					Destroy(gameObject);
				}
			}
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();
			// rigidbody2D is the cached property from PlayObjectBase. Without a rigidbody of its
			// own or a tracked rigidbody, nothing is copied.
			if (rigidbody2D == null)
			{
				return;
			}
			if (trackRigidbody == null)
			{
				return;
			}
			rigidbody2D.velocity = trackRigidbody.velocity;
			rigidbody2D.angularVelocity = trackRigidbody.angularVelocity;
		}

		public static Explosion Create(Explosion explosionPrefab, Zone zone, Vector3 position, Color color, Transform trackTransform = null, DestructableBase immuneDestructable0 = null, DestructableBase immuneDestructable1 = null, double sfxDspTime = -1)
		{
			// This overload uses the spawn position itself as the force origin.
			return Create(explosionPrefab, zone, position, (Vector2)position, color, trackTransform, immuneDestructable0, immuneDestructable1, sfxDspTime);
		}

		public static Explosion Create(Explosion explosionPrefab, Zone zone, Vector3 position, Vector2 forceOrigin, Color color, Transform trackTransform = null, DestructableBase immuneDestructable0 = null, DestructableBase immuneDestructable1 = null, double sfxDspTime = -1)
		{
			Explosion explosion = Instantiate(explosionPrefab, position, Quaternion.identity, zone.autoDestructingRoot);
            explosion.immuneDestructable0 = immuneDestructable0;
			explosion.immuneDestructable1 = immuneDestructable1;
			explosion.forceOrigin = forceOrigin;
			for (int i = 0; i < explosion.colorParticleSystems.Length; i++)
			{
				ParticleSystem.MainModule main = explosion.colorParticleSystems[i].main;
                ParticleSystem.MinMaxGradient startColor = main.startColor;
				// Each start colour is multiplied by a blend of the given colour and blendColor.
				// Example: red (1,0,0) blended halfway toward white gives a multiplier of
				// (1,0.5,0.5). An amount of 0 tints fully with the given colour.
				startColor.color *= Color.Lerp(color, explosion.blendColor, explosion.blendColorAmount);
				main.startColor = startColor;
			}
			// Start runs only after Create returns, so the immunities, force origin and tracker
			// assigned here are in place when the damage is applied.
			if (trackTransform != null)
			{
				explosion.trackTransform = trackTransform;
			}
			if (explosion.explodeSFX != null)
			{
				// sfxDspTime is passed through unchanged, with -1 as the default.
				Octopus.GetManager<BleepManager>().AllocateAndPlay(explosion.explodeSFX, explosion.transform, 1f, sfxDspTime);
			}
			return explosion;
		}
	}
}
