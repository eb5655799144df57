/*
 * Create spawns a projectile under a zone's bullet root and sets what it must ignore and which
 * destructables its explosion spares. Each physics step eases its velocity from a start vector to
 * an end vector as its lifetime runs down. On the first contact with a non-trigger collider that
 * it does not ignore, it spawns an Explosion just ahead of itself and removes itself. When the
 * despawn countdown reaches zero it removes itself without exploding. The temporary immunity
 * handed to the explosion is dropped after temporaryImmuneTime.
 */
using DravaVia;
using UnityEngine;

namespace Uurnog
{
	public class Bullet : PlayObjectBase
	{
		private Collider2D[] ignoreColliders;
		private Rigidbody2D rigidbody2D;
		public DestructableBase constantImmunity;
		public DestructableBase temporaryImmunity;
		public float despawnTime = 0.7f;
		private float despawnCountdown;
		public float explodeAhead = 0.08f;
		public AutoDestructParticleSystem trailParticleDestructor;
		public Explosion explosionPrefab;
		public float forceOriginAhead;
		private bool hasExploded;
		/// <summary>
		/// Counts down to 0, at which point temporaryImmunity is cleared and the value is set to
		/// -1, so Update stops checking it.
		/// </summary>
		public float temporaryImmuneTime = 0.3f;
		private HumanBase ignoreHuman;
		public Bleep shootSFX;
		Vector2 fromVelocity;
		Vector2 toVelocity;
		private float toLerp;

		public static void Create(Bullet bulletPrefab, Collider2D[] ignoreColliders, HumanBase ignoreHuman, Zone zone, Vector2 position, Vector2 fromVelocity, Vector2 toVelocity, float toLerp = 1, DestructableBase constantImmunity = null, DestructableBase temporaryImmunity = null)
		{
            // LookRotation with forward along Z and up along fromVelocity points the bullet's
            // local up in its initial direction of travel.
            Bullet bullet = Instantiate(bulletPrefab, position, Quaternion.LookRotation(Vector3.forward, fromVelocity));
			bullet.ignoreColliders = ignoreColliders;
			bullet.ignoreHuman = ignoreHuman;
			bullet.transform.parent = zone.bulletsRoot;
			bullet.constantImmunity = constantImmunity;
			bullet.temporaryImmunity = temporaryImmunity;
			bullet.rigidbody2D = bullet.GetComponent<Rigidbody2D>();
			bullet.rigidbody2D.velocity = fromVelocity;
            bullet.fromVelocity = fromVelocity;
            bullet.toVelocity = toVelocity;
			bullet.toLerp = toLerp;
			// The countdown drives both the despawn in Update and the velocity blend in
			// FixedUpdate.
			bullet.despawnCountdown = bullet.despawnTime;
            if (bullet.shootSFX != null)
			{
				Octopus.GetManager<BleepManager>().AllocateAndPlay(bullet.shootSFX, bullet.transform);
			}
		}

		protected virtual void Update()
		{
			if (temporaryImmuneTime != -1)
			{
				if (temporaryImmuneTime == 0)
				{
					temporaryImmunity = null;
					temporaryImmuneTime = -1;
				}
				else
				{
					temporaryImmuneTime = Mathf.Max(temporaryImmuneTime - Time.deltaTime, 0);
				}
			}

			despawnCountdown = Mathf.Max(despawnCountdown - Time.deltaTime, 0);
			if (despawnCountdown == 0)
			{
				Remove();
			}
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();

			// t is the elapsed fraction of the lifetime divided by toLerp, and Vector2.Lerp clamps
			// it to 0..1. Example: despawnTime 0.7 and countdown 0.35 give fraction 0.5. With
			// toLerp 0.5, t is 1 and the bullet is already at toVelocity halfway through its life.
			// With toLerp 1, t is 0.5.
			Vector2 velocity = Vector2.Lerp(fromVelocity, toVelocity, (1 - despawnCountdown / despawnTime) / toLerp);
			rigidbody2D.velocity = velocity;
		}

		private void OnTriggerStay2D(Collider2D other)
		{
			// Several overlapping colliders can report in the same step before Destroy takes
			// effect, and this flag keeps it to a single explosion.
			if (hasExploded)
			{
				return;
			}

			if (other.isTrigger)
			{
				return;
			}

			for (int i = 0; i < ignoreColliders.Length; i++)
			{
				if (other == ignoreColliders[i])
				{
					return;
				}
			}
			// For human colliders, the owning HumanBase is compared, so every collider of the
			// ignored human is skipped, not only the ones listed in ignoreColliders.
			if (ignoreHuman != null && Toolbox.LayerTools.IsLayerInMask(other.gameObject.layer, Octopus.GetManager<LayerManager>().humanColliders))
			{
				HumanBase human = other.GetComponentInParent<HumanBase>();
				if (human == ignoreHuman)
				{
					return;
				}
			}

			Vector2 direction = rigidbody2D.velocity.normalized;
			// The visual effect is placed explodeAhead units along the travel direction. Forces
			// originate forceOriginAhead units ahead, which is the bullet's own position while
			// that value is 0.
			Vector2 effectPosition = (Vector2)transform.position + direction * explodeAhead;
			Vector2 forcePosition = (Vector2)transform.position + direction * forceOriginAhead;
			Explosion.Create(explosionPrefab, GetComponentInParent<Zone>(), effectPosition, forcePosition, Color.white, null, constantImmunity, temporaryImmunity);
			hasExploded = true;
			Remove();
		}

		protected virtual void Remove()
		{
			// Emission is stopped and the trail is handed to the zone, so particles already
			// emitted can finish after the bullet is destroyed.
			trailParticleDestructor.SetEmission(false);
			trailParticleDestructor.Arm(GetComponentInParent<Zone>());
			Destroy(gameObject);
		}
	}
}
