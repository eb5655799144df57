/*
 * Base for doors: it plays open and close sounds and tracks, per zone, which doors have ever been
 * opened. SetupNeverOpenedStatus reads the managers fetched in OnSpawn, so it must run after it.
 * It checks the saved list and turns on a big or small particle effect for doors not yet opened.
 * Open records the door's position key in ProgressManager.openedDoors, turns that effect off and
 * schedules a save. Subclasses decide locking, exit-only, size, pickup fit and scanner blocking.
 */
using Gadgets;
using DravaVia;
using UnityEngine;

namespace Uurnog
{
    public abstract class DoorBase : SpawnableBase
    {
        [Header("Sound")]
        public Bleep bleep;

        /// <summary>
        /// Set only by SetupNeverOpenedStatus; if that never runs it stays false and Open records
        /// nothing.
        /// </summary>
        [Header("Never Opened")]
        private bool neverOpened;

        public ParticleSystem neverOpenedBig;

        /// <summary>
        /// Copied from the particle systems only for unopened doors, which is the only case in
        /// which Open touches them.
        /// </summary>
        private ParticleSystem.EmissionModule neverOpenedBigEmission;

        public ParticleSystem neverOpenedSmall;

        private ParticleSystem.EmissionModule neverOpenedSmallEmission;

        /// <summary>
        /// Not serialized, so it is assigned at runtime; nothing in this class reads it.
        /// </summary>
        [System.NonSerialized]
        public DoorBase exitDoor;

        public bool doorIsOpen { get; private set; }

        public bool npcIsUsingDoor { get; protected set; }

        protected MeshFilter meshFilter;

        protected SaveManager saveManager;

        protected ProgressManager progressManager;

        protected ModeManager modeManager;

        protected override void OnSpawn()
        {
            base.OnSpawn();
            this.meshFilter = GetComponent<MeshFilter>();
            this.saveManager = Octopus.GetManager<SaveManager>();
            this.progressManager = Octopus.GetManager<ProgressManager>();
            this.modeManager = Octopus.GetManager<ModeManager>();
        }

        protected void SetupNeverOpenedStatus()
        {
            // exit-only doors are irrelevant
            if (IsExitOnly())
            {
                return;
            }

            // see if this particular door has been opened
            IntVector2 position = new IntVector2(this.transform.position * 2, IntVector2.Mode.Round);
            // Counts as opened only when the zone has a list and that list holds this key.
            this.neverOpened = !this.progressManager.openedDoors.ContainsKey(this.zone.name) || !this.progressManager.openedDoors[this.zone.name].Contains(position);

            // disable new status for cutscene mode
            this.neverOpened &= string.IsNullOrEmpty(this.modeManager.GetCutscene());

            // if this particular door hasn't be opened yet, spawn the new particle effect
            if (this.neverOpened)
            {
                this.neverOpenedBigEmission = this.neverOpenedBig.emission;
                this.neverOpenedSmallEmission = this.neverOpenedSmall.emission;

                if (IsBig())
                {
                    this.neverOpenedBigEmission.enabled = true;
                }
                else
                {
                    this.neverOpenedSmallEmission.enabled = true;
                }
            }
        }

        public virtual void Open()
        {
            this.doorIsOpen = true;

            // select a random sound that is an even number
            int soundIndex = Random.Range(0, this.bleep.GetNumberOfClipsPerBasePitch() / 2);

            this.bleepManager.AllocateAndPlay(this.bleep, soundIndex * 2, this.transform);

            // see if this door has ever been opened before
            // don't save state pertaining to this door if in cutscene or the door is exit-only
            if (this.neverOpened && !IsExitOnly())
            {
                // Each zone's list is created the first time a new door in it is opened.
                if (!this.progressManager.openedDoors.ContainsKey(this.zone.name))
                {
                    this.progressManager.openedDoors.Add(this.zone.name, new System.Collections.Generic.List<IntVector2>());
                }
                this.progressManager.openedDoors[this.zone.name].Add(new IntVector2(this.transform.position * 2, IntVector2.Mode.Round));

                if (IsBig())
                {
                    this.neverOpenedBigEmission.enabled = false;
                }
                else
                {
                    this.neverOpenedSmallEmission.enabled = false;
                }

                // Cleared after the save is scheduled so a second Open adds no duplicate key.
                this.saveManager.SaveProgressDelayed(false, false, "Opening new door.");
                this.neverOpened = false;
            }
        }

        /// <summary>
        /// Plays the same even-numbered open sounds as Open but records no progress and leaves the
        /// particle effect as it is.
        /// </summary>
        public virtual void NPCOpen()
        {
            doorIsOpen = false;

            // select a random sound that is an even number
            int soundIndex = Random.Range(0, this.bleep.GetNumberOfClipsPerBasePitch() / 2);

            this.bleepManager.AllocateAndPlay(this.bleep, soundIndex * 2, this.transform);
        }

        public virtual void Close()
        {
            doorIsOpen = false;

            // select a random sound that is an odd number
            int soundIndex = Random.Range(0, this.bleep.GetNumberOfClipsPerBasePitch() / 2);

            // Odd index from the same range as Open, so open and close sounds never overlap.
            this.bleepManager.AllocateAndPlay(this.bleep, soundIndex * 2 + 1, this.transform);
        }

        public abstract bool IsLocked();

        public abstract bool IsExitOnly();

        public abstract bool FitsPickupable();

        public abstract bool IsBig();

        public abstract bool BlocksScanner();
    }
}
