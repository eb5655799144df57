/*
 * Carriable objects are built on this base. Pickup makes the body kinematic, disables its
 * colliders and records the carrier, and Release reverses all three. Use calls the subclass's
 * OnUse and then blocks further use for a fixed number of physics steps; IsUsableByPlayer respects
 * the same block. Subclasses must supply OnUse, IsGrounded and OnIsUsableByPlayer, and the other
 * hooks do nothing by default.
 */
using BridaNex;
using Rewired;
using UnityEngine;

namespace Uurnog
{
    public abstract class PickupableBase : DestructableBase
    {
        private bool isCarried = false;
        private HumanBase carryingHuman = null;

        /// <summary>
        /// Counted in FixedUpdate steps, not seconds.
        /// </summary>
        private const int framesToEnableUse = 8;
        private int countdownToEnableUse = 0;

        protected abstract void OnUse();
        public abstract bool IsGrounded();
        protected abstract bool OnIsUsableByPlayer();
        
        public virtual void Pickup(HumanBase human)
        {
            this.rigidbody2D.isKinematic = true;
            for (int i = 0; i < this.collider2Ds.Length; i ++)
            {
                this.collider2Ds[i].enabled = false;
            }

            this.isCarried = true;
            this.carryingHuman = human;
        }

        public virtual void Release()
        {
            this.rigidbody2D.isKinematic = false;
            for (int i = 0; i < this.collider2Ds.Length; i ++)
            {
                this.collider2Ds[i].enabled = true;
            }

            this.isCarried = false;
            this.carryingHuman = null;
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            
            this.countdownToEnableUse = Mathf.Max(this.countdownToEnableUse - 1, 0);
        }

        public virtual void PutDown()
        {
            
        }

        public void Use()
        {
            if (this.countdownToEnableUse != 0)
            {
                return;
            }
            // The countdown is set before OnUse runs, so even a use that has no effect starts the
            // lockout.
            this.countdownToEnableUse = framesToEnableUse;
            this.OnUse();
        }

        public virtual void OnFailedPlayerUse(bool wasActiveDecision)
        {
            
        }

        public bool IsUsableByPlayer()
        {
            if (this.countdownToEnableUse != 0)
            {
                return false;
            }
            return this.OnIsUsableByPlayer();
        }

        public bool IsCarried()
        {
            return this.isCarried;
        }

        public HumanBase GetCarryingHuman()
        {
            return this.carryingHuman;
        }

        /// <summary>
        /// The default returns false; subclasses may override.
        /// </summary>
        public virtual bool OnPickup(HumanBase human)
        {
            return false;
        }

        public virtual void OnTeleporterOut()
        {
        }

        public virtual void OnPutIntoBackpack()
        {
            
        }
    }
}
