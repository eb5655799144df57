/*
 * Implements a door that can be locked. Configuration floatA set to 1 means locked and 0 means
 * unlocked. Unlocking either happens at once or after a shaking delay driven by Update, and either
 * path walks the chain of exit doors so every linked LockableDoor is unlocked together. The
 * selected Variation supplies the closed, locked and open meshes, the unlock explosion colour and
 * the pickupable fit.
 */
using UnityEngine;
using Toolbox;

namespace Uurnog
{
    public class LockableDoor : DoorBase
    {
        [System.Serializable]
		public class Variation
		{
			public bool fitsPickupable;
			public Mesh closedSprite;
			public Mesh lockedSprite;
			public Mesh openSprite;
			public Color unlockColor;
		};
        
		[Header("Lockable Door")]
		public Variation[] variations = new Variation[0];
		public Explosion unlockExplosion;
		/// <summary>
		/// Indexed by the remaining fraction of the delay, from 1 at the start down to 0. With the
		/// defaults, shakes speed up from every 0.18 s to every 0.05 s.
		/// </summary>
		public AnimationCurve shakeInterval = AnimationCurve.Linear(0.0f, 0.05f, 1.0f, 0.18f);
		/// <summary>
		/// Upper bound of the random tilt in degrees. With the defaults it grows from 1 at the
		/// start of the delay to 3 at the end.
		/// </summary>
		public AnimationCurve shakeMaxAmount = AnimationCurve.Linear(0.0f, 3.0f, 1.0f, 1.0f);
		public float unlockDelay = 0.6f;
		public Bleep shakeSFX;
		
		private float shakeCountdown = 0.0f;
		/// <summary>
		/// Flips on every shake so the tilt alternates direction. The shake sound plays on every
		/// second shake.
		/// </summary>
		private bool shakeOddEven = false;
		private bool unlockDelayActive = false;
		private float unlockCountdown = 0.0f;
		private Variation variation;
		
        protected override void OnSpawn()
        {
            base.OnSpawn();
			
			// configuration.variation must be a valid index into variations.
			variation = variations[configuration.variation];
			// Any nonzero floatA shows the locked mesh here, while IsLocked treats only exactly 1
			// as locked.
			meshFilter.sharedMesh = configuration.floatA == 0.0f ? variation.closedSprite : variation.lockedSprite;
			
			SetupNeverOpenedStatus();
        }

        public void Unlock(bool allowSave)
        {
			UnlockDoorsRecursively(this, this, allowSave);
		}

        public void DelayedUnlock()
        {
			// Ignored for doors that are not locked and while a delay is already running, so
			// repeated calls do not restart the shaking.
			if (!IsLocked() || unlockDelayActive)
				return;
				
			unlockCountdown = unlockDelay;
			// Zero makes the first shake happen on the very next Update.
			shakeCountdown = 0.0f;
			unlockDelayActive = true;
		}

        protected override void Update()
        {
            base.Update();
			
			if (unlockDelayActive)
			{
				shakeCountdown = Mathf.Max(shakeCountdown - Time.deltaTime, 0.0f);
				
				if (shakeCountdown == 0.0f)
				{
					// For example, with unlockDelay 0.6 and 0.3 s left, timeValue is 0.5, which
					// gives a tilt of up to 2 degrees and a next shake in 0.115 s with the default
					// curves.
					float timeValue = unlockCountdown / unlockDelay;
					transform.eulerAngles = new Vector3(0.0f, 0.0f, Random.Range(0.0f, shakeMaxAmount.Evaluate(timeValue)) * (shakeOddEven ? 1.0f : -1.0f));
					
					if (shakeOddEven)
					{
						bleepManager.AllocateAndPlay(shakeSFX, transform, 1.0f);
					}
					
					shakeCountdown = shakeInterval.Evaluate(timeValue);
					shakeOddEven = !shakeOddEven;
				}
				
				unlockCountdown = Mathf.Max(unlockCountdown - Time.deltaTime, 0.0f);
				
				if (unlockCountdown == 0.0f)
				{
					unlockDelayActive = false;
					// Clears the last random tilt before unlocking.
					transform.rotation = Quaternion.identity;
					// The delayed path always allows saving.
					UnlockDoorsRecursively(this, this, true);
				}
			}
        }

        /// <summary>
        /// Starts at this door and follows exitDoor links until it arrives back at originalDoor.
        /// For a pair A and B, it handles A, then B, and stops because B's exit is A. Doors in the
        /// chain that are not LockableDoor are passed through without change.
        /// </summary>
        private void UnlockDoorsRecursively(DoorBase door, DoorBase originalDoor, bool allowSave)
        {
			LockableDoor lockableDoor = door as LockableDoor;
			
            if (lockableDoor != null)
			{
				if (lockableDoor.configuration.floatA != 0.0f)
				{
					lockableDoor.configuration.floatA = 0.0f;
					lockableDoor.meshFilter.sharedMesh = lockableDoor.variation.closedSprite;
					
					// The explosion uses this door's unlockExplosion even for linked doors, and it
					// is only created when that door's zone is the current zone.
					if (lockableDoor.zone == modeManager.currentZone)
					{
						Explosion.Create(unlockExplosion, lockableDoor.zone, lockableDoor.transform.position, lockableDoor.variation.unlockColor);
					}
					
					if (allowSave && lockableDoor.zone.isSaveRoom)
					{
						// Only saves when the door actually changed from locked to unlocked.
						saveManager.SaveProgressDelayed(false, false, "Unlocking Door");
					}
				}
			}
			
			if(door.exitDoor != originalDoor)
			{
				UnlockDoorsRecursively(door.exitDoor, originalDoor, allowSave);
			}
        }

		public override bool IsLocked()
		{
			return configuration.floatA == 1.0f;
		}

		public override bool IsExitOnly()
		{
			return false;
		}

        public override void Open()
        {
			base.Open();
			
			meshFilter.sharedMesh = variation.openSprite;
		}

        public override void Close()
        {
			base.Close();
			
			// Restores the locked mesh if the door is still locked when it closes.
			meshFilter.sharedMesh = IsLocked() ? variation.lockedSprite : variation.closedSprite;
		}

        public override bool FitsPickupable()
        {
			return variation.fitsPickupable;
		}

        /// <summary>
        /// A door counts as big exactly when it fits a pickupable.
        /// </summary>
        public override bool IsBig()
        {
			return variation.fitsPickupable;
		}

        public override bool BlocksScanner()
        {
			return false;
		}
    }
}
