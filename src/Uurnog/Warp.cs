/*
 * A pickupable that damages itself with DamageType.Use when used, which OnDamageCallback turns
 * into the activated flag that blocks further use. Any delayed damage sets warp. From then on,
 * FixedUpdate pins its velocity and spin to zero for stopFrames physics steps, then creates a
 * white explosion and despawns.
 */
using DravaVia;
using UnityEngine;

namespace Uurnog
{
    public class Warp : PickupableBase
    {
        [Header("Warp")]
        public GroundController groundController;

        public Explosion explosion;

        private bool activated;

        private bool warp;

        /// <summary>
        /// Consumed in place: with 4, steps one to four freeze the body and count down to 0, and
        /// the fifth step explodes.
        /// </summary>
        public int stopFrames = 4;

        protected override bool OnIsUsableByPlayer()
        {
            // Usable only until a Use damage has been received.
            return !this.activated;
        }

        protected override void OnUse()
        {
            if (!this.activated)
            {
                ApplyDamage(this.zone, DamageType.Use, this.transform.position, 0.0f, null, null);
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (this.warp && this.stopFrames >= 1)
            {
                this.rigidbody2D.velocity = Vector2.zero;
                this.rigidbody2D.angularVelocity = 0.0f;
                this.stopFrames = Mathf.Max(this.stopFrames - 1, 0);
            }
            else if (this.stopFrames == 0)
            {
                // Reached on the step after the count reaches zero.
                Explosion.Create(this.explosion, this.zone, this.transform.position, Color.white);
                Despawn(false);
            }
        }

        protected override void OnDamageCallback(DamageType damageType)
        {
            base.OnDamageCallback(damageType);

            if (damageType == DamageType.Use)
            {
                this.activated = true;
            }
        }

        protected override void OnDelayedDamageCallback(DamageType damageType)
        {
            base.OnDelayedDamageCallback(damageType);

            // Set for any delayed damage type, not only Use.
            this.warp = true;
        }

        public override bool IsGrounded()
        {
            return this.groundController.IsGrounded();
        }
    }
}
