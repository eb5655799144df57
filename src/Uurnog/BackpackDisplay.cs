/*
 * Drives the backpack part of the HUD from ProgressManager state each frame. The root is shown
 * only once the backpack is unlocked. Each Slot mirrors one entry of
 * progressManager.backpackContent, showing a preview of the stored configuration, a put-in or
 * take-out hint and a curse tint. The outer Update also plays effects when the player's explore
 * flag toggles and when a cursed zone is entered. Slot state is compared against the previous
 * frame so that sparks and indicator changes fire only on transitions.
 */
namespace Uurnog
{
    using DravaVia;
    using Toolbox;
    using UnityEngine;

    public class BackpackDisplay : MonoBehaviour
    {
        public GameObject backpackRoot;
        /// <summary>
        /// Rate per second at which an empty slot's curse blend moves between 0 and 1; at 3, a full
        /// fade takes a third of a second.
        /// </summary>
        public float curseFadeSpeed = 3;
        
        /// <summary>
        /// Indicator meshes for the take-out and put-in hints; the matching Z transforms supply
        /// only the local depth the indicator is moved to.
        /// </summary>
        public Mesh takeOut;
        public Mesh putIn;
        public Transform putInZ;
        public Transform takeOutZ;
        
        private ModeManager modeManager;
        private ProgressManager progressManager;
        private SingletonManager singletonManager;

        /// <summary>
        /// Set on every frame while the backpack is locked, so that the first unlocked frame plays
        /// appearEffect exactly once.
        /// </summary>
        private bool appearEffectArmed;
        public ParticleSystem appearEffect;
        
        public Gradient curseGradient;
        
        /// <summary>
        /// Set from outside through SetBackpackHilight; while true, hilightGameObject blinks in
        /// step with hilightCycler.
        /// </summary>
        private bool hilight;
        public GameObject hilightGameObject;
        public CycleAnimator hilightCycler;

        /// <summary>
        /// Zone seen on the previous unlocked frame; reset to null while locked, so a cursed zone
        /// still plays its curse effects right after unlocking.
        /// </summary>
        private Zone lastZone;
        private bool lastExploredStatus;
        public Bleep getCurseBleep;
        private BleepManager bleepManager;

        /// <summary>
        /// exploreParticleSystems run for as long as exploring lasts, while the On and Off arrays
        /// are played once at each toggle.
        /// </summary>
        public ParticleSystem[] exploreParticleSystems;
        public ParticleSystem[] exploreParticleSystemsOn;
        public Bleep exploreBleepOn;
        public ParticleSystem[] exploreParticleSystemsOff;
        public Bleep exploreBleepOff;

        /// <summary>
        /// Slot i is fed backpackContent[i] and is addressed by casting a BackpackDirection to int,
        /// so the order of this array must match both.
        /// </summary>
        public Slot[] slots;

        /// <summary>
        /// Per-slot view state, serialized so its references can be assigned on the owning
        /// component; it is driven entirely by BackpackDisplay calling Initialize, Update,
        /// StopParticleSystems and OnDestroy.
        /// </summary>
        [System.Serializable]
        public class Slot
        {
            public MeshFilter previewFilter;
            public MeshFilter previewDetailFilter;
            public MeshFilter indicatorFilter;

            public MeshRenderer curseRenderer;

            public ParticleSystem incrementSpark;
            public ParticleSystem decrementSpark;
            public ParticleSystem failedUseSpark;

            private BackpackDisplay backpackDisplay;

            /// <summary>
            /// Authored scales captured in Initialize, so the per-frame mirroring always starts
            /// from the original values instead of compounding.
            /// </summary>
            private Vector3 previewFilterScale;
            private Vector3 previewDetailFilterScale;

            /// <summary>
            /// Snapshot of the previous Update's inputs, written only by FinalizeUpdate and used to
            /// detect transitions.
            /// </summary>
            private Configuration lastConfiguration;
            private SpawnableBase lastCarriedSpawnable;
            private bool lastCarryStatus;
            private Zone lastZone;

            /// <summary>
            /// 1 is the uncursed end of curseGradient; lastCurseT starts at 0, so the first Update
            /// always writes a colour.
            /// </summary>
            private float curseT = 1;
            private float lastCurseT;

            private Material curseMaterial;

            /// <summary>
            /// Must run before the first Update: it clears the meshes, records the scales and gives
            /// the slot its own curse material starting fully transparent.
            /// </summary>
            public void Initialize(BackpackDisplay backpackDisplay)
            {
                this.backpackDisplay = backpackDisplay;
                
                previewFilter.sharedMesh = null;
                previewFilterScale = previewFilter.transform.localScale;
                previewDetailFilterScale = previewDetailFilter.transform.localScale;
                indicatorFilter.sharedMesh = null;

                // A per-slot copy lets each slot change _Color without altering the shared
                // material asset; the copy is destroyed in OnDestroy.
                curseRenderer.sharedMaterial = curseMaterial = new Material(curseRenderer.sharedMaterial);
                curseMaterial.name += " (Backpack Display)";
                curseMaterial.SetColor("_Color", Color.clear);
            }

            public void TriggerFailedUseSpark() { failedUseSpark.Play(); }
            
            public void Update(Configuration configuration, SpawnableBase carriedSpawnable, Zone zone)
            {
                var carryStatus = carriedSpawnable != null;
                
                // Only empty slots fade: in a cursed zone curseT drops toward 0, otherwise it
                // rises toward 1, while a filled slot snaps to 1.
                if (configuration == null)
                    curseT = Mathf.Clamp01(curseT + Time.deltaTime * backpackDisplay.curseFadeSpeed * (zone.isCursed ? -1 : 1));
                else
                    curseT = 1;

                // The gradient is evaluated and the material touched only when curseT moved, so a
                // fully settled slot costs nothing here.
                if (lastCurseT != curseT)
                {
                    curseMaterial.SetColor("_Color", backpackDisplay.curseGradient.Evaluate(curseT));
                    lastCurseT = curseT;
                }
                
                if (configuration != null)
                {
                    var spawnableInfo = configuration.spawnableInfo;
                    var configurationCop = spawnableInfo.configurationCop;
                    
                    bool absoluteDirection;
                    // The preview is refreshed every frame, ahead of the change check below, so
                    // changes inside the same configuration object still show.
                    var mainMesh = configurationCop.GetPreviewMesh(configuration, out absoluteDirection);

                    var previewFilterScaleActual = previewFilterScale;
                    // When the preview mesh is direction-absolute, the x scale is multiplied by
                    // configuration.direction to mirror it.
                    previewFilter.transform.localScale = new Vector3(
                        previewFilterScaleActual.x * (absoluteDirection ? configuration.direction : 1),
                        previewFilterScaleActual.y,
                        previewFilterScaleActual.z);

                    previewFilter.sharedMesh = mainMesh;
                    
                    Vector3 detailScale;
                    bool detailAbsoluteDirection;
                    Configuration detailConfiguration;
                    previewDetailFilter.sharedMesh = configurationCop.GetDetailMesh(configuration, out detailScale, out detailAbsoluteDirection, out detailConfiguration);

                    // The detail scale is only set when there is a detail mesh; otherwise the
                    // transform keeps its last scale.
                    if (previewDetailFilter.sharedMesh != null)
                    {
                        var detailDirection = detailAbsoluteDirection ? detailConfiguration.direction : 1;
                        previewDetailFilter.transform.localScale = Vector3.Scale(previewDetailFilterScale, new Vector3(detailScale.x * detailDirection, detailScale.y, detailScale.z));
                    }
                }
                else
                {
                    previewFilter.sharedMesh = null;
                    previewDetailFilter.sharedMesh = null;
                }

                // Nothing below needs to run unless the configuration, the carried object or the
                // zone changed since the last frame.
                if (
                    lastConfiguration == configuration &&
                    lastCarriedSpawnable == carriedSpawnable &&
                    lastCarryStatus == carryStatus &&
                    lastZone == zone
                    )
                    return;

                // Empty slot while carrying in an uncursed zone shows the put-in hint; an empty
                // slot in a cursed zone or with empty hands shows nothing; a filled slot shows the
                // take-out hint.
                if (configuration == null)
                {
                    if (carriedSpawnable == null) indicatorFilter.sharedMesh = null;
                    else
                    {
                        if (!zone.isCursed)
                        {
                            indicatorFilter.transform.SetPositionZLocal(backpackDisplay.putInZ.localPosition.z);
                            indicatorFilter.sharedMesh = backpackDisplay.putIn;
                        }
                        else indicatorFilter.sharedMesh = null;
                    }
                }
                else
                {
                    indicatorFilter.transform.SetPositionZLocal(backpackDisplay.takeOutZ.localPosition.z);
                    indicatorFilter.sharedMesh = backpackDisplay.takeOut;
                }

                // Sparks fire only on empty-to-filled or filled-to-empty changes, not when one
                // configuration replaces another.
                if (lastConfiguration == null && configuration != null) incrementSpark.Play();
                if (configuration == null && lastConfiguration != null) decrementSpark.Play();
                
                FinalizeUpdate(configuration, carriedSpawnable, zone);
            }

            /// <summary>
            /// Stores this frame's inputs for the next comparison; it is reached only when
            /// something changed.
            /// </summary>
            private void FinalizeUpdate(Configuration configuration, SpawnableBase carriedSpawnable, Zone zone)
            {
                lastConfiguration = configuration;
                lastCarriedSpawnable = carriedSpawnable;
                lastCarryStatus = carriedSpawnable != null;
                lastZone = zone;
            }

            /// <summary>
            /// Only the increment and decrement sparks are stopped here; failedUseSpark is left
            /// running.
            /// </summary>
            public void StopParticleSystems()
            {
                incrementSpark.Stop();
                decrementSpark.Stop();
            }

            /// <summary>
            /// Not a Unity message on this plain class; the owner's OnDestroy calls it to free the
            /// copied material.
            /// </summary>
            public void OnDestroy()
            {
                Destroy(curseMaterial);
            }
        }

        /// <summary>
        /// Slots are initialised before the managers are fetched, and the root starts hidden until
        /// Update sees the unlock flag.
        /// </summary>
        private void Awake()
        {
            foreach (var slot in slots) slot.Initialize(this);
            modeManager = Octopus.GetManager<ModeManager>();
            progressManager = Octopus.GetManager<ProgressManager>();
            singletonManager = Octopus.GetManager<SingletonManager>();
            bleepManager = Octopus.GetManager<BleepManager>();
            backpackRoot.SetActive(false);
        }

        private void Update()
        {
            var player = singletonManager.GetSingleton<Player>();
            var zone = modeManager.currentZone;
            
            backpackRoot.SetActive(progressManager.backpackUnlocked);
            // Keeps the appear effect armed until the frame the backpack unlocks.
            if (!progressManager.backpackUnlocked) appearEffectArmed = true;

            var exploreBackpack = player != null ? player.exploreBackpack : false;

            // Syncing lastExploredStatus here stops an explore toggle effect from also firing on
            // the appear frame.
            if (progressManager.backpackUnlocked && appearEffectArmed)
            {
                appearEffect.Play();
                lastExploredStatus = exploreBackpack;
                appearEffectArmed = false;
            }

            // Bleeps and one-shot particles need a player, but the looping explore particles
            // follow the flag even when none exists.
            if (lastExploredStatus != exploreBackpack)
            {
                if (player != null)
                {
                    if (exploreBackpack)
                    {
                        bleepManager.AllocateAndPlay(exploreBleepOn, Camera.main.transform);
                        foreach (var exploreParticleSystem in exploreParticleSystemsOn) exploreParticleSystem.Play();   
                    }
                    else
                    {
                        bleepManager.AllocateAndPlay(exploreBleepOff, Camera.main.transform);
                        foreach (var exploreParticleSystem in exploreParticleSystemsOff) exploreParticleSystem.Play();   
                    }   
                }
                
                foreach (var exploreParticleSystem in exploreParticleSystems)
                {
                    if (exploreBackpack) exploreParticleSystem.Play();
                    else exploreParticleSystem.Stop();
                }

                lastExploredStatus = exploreBackpack;
            }
            
            
            // Zone and slot handling are skipped entirely while the backpack is locked.
            if (!progressManager.backpackUnlocked)
            {
                lastZone = null;
            }
            else
            {
                if (lastZone != zone)
                {
                    // On entering a cursed zone, every CurseGlyph in it plays its activate effect
                    // and a single curse bleep sounds.
                    if (zone.isCursed)
                    {
                        var spawnables = zone.GetSpawnablesByType(typeof(CurseGlyph));

                        for (int i = 0; i < spawnables.Count; i++)
                            ((CurseGlyph)spawnables[i]).PlayEffect(CurseGlyph.Mode.ActivateCurse);
                        
                        bleepManager.AllocateAndPlay(getCurseBleep, Camera.main.transform);
                    }
                    
                    lastZone = zone;
                }

                // With no player, slots are told nothing is carried, which hides the put-in hint.
                for (int i = 0; i < slots.Length; i++)
                    slots[i].Update(progressManager.backpackContent[i], player == null ? null : player.carriedPickupable, zone);
            }
            
            // Shown only while the cycler is on frame 0, giving a blink.
            if (hilight)
                hilightGameObject.SetActive(hilightCycler.GetFrame() == 0);
            else
                hilightGameObject.SetActive(false);
        }

        /// <summary>
        /// Clearing appearEffectArmed means re-enabling an already unlocked backpack shows it
        /// without replaying the appear effect.
        /// </summary>
        private void OnDisable()
        {
            appearEffectArmed = false;

            backpackRoot.SetActive(false);
            
            for (int i = 0; i < slots.Length; i++) slots[i].StopParticleSystems();
        }

        /// <summary>
        /// The direction's integer value selects the slot, so it must be below slots.Length.
        /// </summary>
        public void TriggerFailedUseSpark(ProgressManager.BackpackDirection backpackDirection)
        {
            slots[(int)backpackDirection].TriggerFailedUseSpark();
        }

        public void SetBackpackHilight(bool enable)
        {
            hilight = enable;
        }

        /// <summary>
        /// Frees each slot's copied curse material.
        /// </summary>
        private void OnDestroy()
        {
            for (int i = 0; i < slots.Length; i++) slots[i].OnDestroy();
        }
    }
}
