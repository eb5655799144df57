/*
 * Cannon module that previews what it will fire, flashes while charging, and then launches that
 * configuration from its spawn point, looping through a countdown-driven state machine built in
 * OnActivate. OnSpawn uses the configured variation to choose between the tilted and normal sets
 * of colliders, display and spawn point. Each entry to UpdateDisplay picks the next shot, either
 * cycling through the configuration's children or copying what the player carries, and sets the
 * previews; if no shot can be picked, control goes through RetryUpdateDisplay. Shooting animates
 * the charge, its exit spawns the item, and Waiting clears the previews.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Toolbox;

namespace Uurnog {
    public class UurnogCannonModule : UurnogModuleBase {
        [Header("Cannon Variations")]
        [SerializeField]
        public CannonVariation[] cannonVariations;

        [Header("Colliders")]
        [SerializeField]
        public GameObject normalColliders;

        [SerializeField]
        public GameObject tiltedColliders;

        [Header("Display")]
        [SerializeField]
        public MeshFilter normalDisplay;

        [SerializeField]
        public MeshFilter tiltedDisplay;

        [SerializeField]
        public MeshFilter detailDisplay;

        public Vector3 displayScale = new Vector3(0.7f, 0.7f, 0.7f);
        public Vector3 detailDisplayScale = new Vector3(0.5f, 0.5f, 0.5f);

        [Header("State Machine")]
        public float updateDisplayTime = 0.5f;

        public float shootTime = 1f;
        public float waitingTime = 1f;
        public float retryUpdateDisplayTime = 0.3f;

        [Header("Charge & Shoot")]
        public AnimationCurve chargeFrequency = AnimationCurve.Linear(0f, 20f, 1f, 1f);

        public AnimationCurve chargePitch = AnimationCurve.Linear(0f, 1f, 1f, 2f);
        /// <summary>
        /// Limit on items fired by this cannon that are still alive in spawnedItems; at or above it
        /// no shot is prepared.
        /// </summary>
        public int maxSpawnCount = 10;

        private SingletonManager singletonManager;

        private MeshFilter display;
        private Quaternion displayRotation;
        private CannonVariation cannonVariation;

        private StateMachine stateMachine;
        private enum State {
            UpdateDisplay,
            Shooting,
            Waiting,
            RetryUpdateDisplay
        }
        /// <summary>
        /// Set by EnterRefreshDisplay when no shot can be prepared, then read and cleared by
        /// RefreshDisplayUpdate.
        /// </summary>
        private bool shootingFailed = false;

        /// <summary>
        /// Phase in [0, 1) advanced by chargeFrequency; the lower half shows the inactive mesh and
        /// the upper half the active one.
        /// </summary>
        private float chargeAnimationCursor;
        public Bleep chargeSFX;
        private bool lastChargeFlag;

        private Configuration shootConfiguration;
        private int childIndex;

        public Transform regularSpawnPoint;
        public Transform tiltedSpawnPoint;
        private Transform spawnPoint;

        public Explosion shootExplosion;

        public List<SpawnableBase> spawnedItems = new List<SpawnableBase>();

        protected override void OnSpawn() {
            base.OnSpawn();

            singletonManager = DravaVia.Octopus.GetManager<SingletonManager>();
            cannonVariation = cannonVariations[configuration.variation];

            var colliderRoot =
                cannonVariation.isTilted ?
                    tiltedColliders :
                    normalColliders;
            colliderRoot.SetActive(true);
            colliderRoot.transform.localScale = new Vector3(configuration.direction, 1f, 1f);

            display =
                cannonVariation.isTilted ?
                    tiltedDisplay :
                    normalDisplay;
            // Keeps the display's starting rotation with the cannon's own quarter-turns undone at
            // -90 degrees per step, so each shot's rotation can later be layered on top of it.
            displayRotation = Quaternion.Euler(0f, 0f, configuration.rotation * -90f) * display.transform.localRotation;
            display.transform.localScale = new Vector3(configuration.direction, 1f, 1f);
            display.gameObject.SetActive(true);

            detailDisplay.transform.SetPositionXY(display.transform.position);

            spawnPoint =
                cannonVariation.isTilted ?
                    tiltedSpawnPoint :
                    regularSpawnPoint;
        }
        protected override void OnActivate() {
            base.OnActivate();

            // The State entries are listed in enum order, matching the int values used for the
            // initial and follow-on states. UpdateDisplay leads to Shooting, Shooting leads to
            // Waiting, and both Waiting and RetryUpdateDisplay lead back to UpdateDisplay, each
            // after its configured time.
            stateMachine = new StateMachine((int)State.UpdateDisplay, false, true,
                new StateMachine.State( // UpdateDisplay
                    updateDisplayTime, (int)State.Shooting,
                    EnterRefreshDisplay, RefreshDisplayUpdate
                ),
                new StateMachine.State( // Shooting
                    shootTime, (int)State.Waiting,
                    updateUpdate:ShootingUpdate, exit:ExitShooting
                ),
                new StateMachine.State( // Waiting
                    waitingTime, (int)State.UpdateDisplay,
                    EnterWaiting
                ),
                new StateMachine.State( // Retry UpdateDisplay
                    retryUpdateDisplayTime, (int)State.UpdateDisplay
                )
            );
        }

        protected override void Update() {
            base.Update();

            // While ballooning, both previews are emptied every frame and the state machine does
            // not advance; this runs before the isActive check.
            if(isBallooning) {
                display.sharedMesh = null;
                detailDisplay.sharedMesh = null;
                return;
            }

            if(!isActive) return;

            stateMachine.StateCountdown(Time.deltaTime);

            stateMachine.Update();
        }

        private void EnterRefreshDisplay() {
            {
                // Drops entries whose object is gone, since Unity reports destroyed objects as
                // equal to null. index only advances when nothing was removed, so no entry is
                // skipped.
                var index = 0;
                while(index < spawnedItems.Count) {
                    if(spawnedItems[index] == null) {
                        spawnedItems.RemoveAt(index);
                        continue;
                    }
                    index++;
                }
            }
            // Too many live shots, so flag a failure and RefreshDisplayUpdate switches to
            // RetryUpdateDisplay.
            if(spawnedItems.Count >= maxSpawnCount) {
                shootingFailed = true;
                return;
            }

            // Children are fired in turn: with three children, childIndex goes 0, 1, 2 and then
            // wraps to 0.
            if(configuration.children.Count > 0) {
                shootConfiguration = Configuration.Clone(configuration.children[childIndex]);

                childIndex++;
                childIndex %= configuration.children.Count;
            } else {
                // Without children the cannon copies the configuration of whatever the player
                // carries; a missing player or an empty hand counts as a failed shot.
                var player = singletonManager.GetSingleton<Player>(true);
                if(player == null || player.carriedPickupable == null) {
                    shootingFailed = true;
                    return;
                }
                shootConfiguration = player.carriedPickupable.GetConfiguration(true);
            }

            var configurationCop = shootConfiguration.spawnableInfo.configurationCop;
            bool isDirectional;
            // The preview mesh comes from the shot's configurationCop, which also reports whether
            // the item's direction should mirror the preview on x.
            display.sharedMesh = configurationCop.GetPreviewMesh(shootConfiguration, out isDirectional);
            if(!isDirectional) {
                display.transform.localScale = displayScale;
            } else {
                display.transform.localScale = Vector3.Scale(displayScale, new Vector3(shootConfiguration.direction, 1, 1));
            }
            display.transform.localRotation = Quaternion.Euler(0, 0, shootConfiguration.rotation * 90) * displayRotation;

            Vector3 detailScale;
            bool detailIsDirectional;
            Configuration detailConfiguration;
            detailDisplay.sharedMesh = configurationCop.GetDetailMesh(shootConfiguration, out detailScale, out detailIsDirectional, out detailConfiguration);
            // The detail preview is only rescaled and rotated when a detail mesh exists; its
            // rotation stacks the detail configuration's quarter-turns on the main display's
            // rotation.
            if(detailDisplay.sharedMesh != null) {
                var detailDirection = detailIsDirectional ? detailConfiguration.direction : 1;
                detailDisplay.transform.localScale = Vector3.Scale(detailDisplayScale, new Vector3(
                    detailScale.x * detailDirection,
                    detailScale.y,
                    detailScale.z
                ));
                detailDisplay.transform.localRotation = Quaternion.Euler(0, 0, detailConfiguration.rotation * 90) * display.transform.localRotation;
            }
        }
        private void RefreshDisplayUpdate() {
            // Checked in the update handler, so a failed entry moves to RetryUpdateDisplay, which
            // waits retryUpdateDisplayTime and then re-enters UpdateDisplay to try again.
            if(shootingFailed) {
                stateMachine.ChangeState((int)State.RetryUpdateDisplay);
                shootingFailed = false;
            }
        }

        private void ShootingUpdate() {
            float duration;
            stateMachine.TryGetStateDuration(stateMachine.GetCurrentState(), out duration);
            float countdown;
            stateMachine.TryGetStateCountdown(out countdown);
            // ratio is the state's countdown over its duration. With the default curves, a ratio
            // of 1 gives 1 flash per second at pitch 2, and a ratio of 0 gives 20 flashes per
            // second at pitch 1; at 0.5 the cursor advances 10.5 cycles per second.
            var ratio = countdown / duration;
            chargeAnimationCursor = (chargeAnimationCursor + chargeFrequency.Evaluate(ratio) * Time.deltaTime) % 1f;

            var chargeFlag = chargeAnimationCursor < 0.5f;
            // The charge sound plays on each half-cycle flip, which is twice per cursor cycle.
            if(lastChargeFlag != chargeFlag) {
                bleepManager.AllocateAndPlay(chargeSFX, transform, chargePitch.Evaluate(ratio), -1);
            }
            lastChargeFlag = chargeFlag;

            meshFilter.sharedMesh = chargeAnimationCursor < 0.5f ? variation.inactiveMesh : variation.activeMesh;
        }
        private void ExitShooting() {
            meshFilter.sharedMesh = variation.activeMesh;

            var spawnable = SpawnableBase.Spawn(shootConfiguration, zone, spawnPoint.transform.position);
            // Only items that are free to rotate take on the spawn point's local rotation.
            if(spawnable.rigidbody2D.constraints != RigidbodyConstraints2D.FreezeRotation) {
                spawnable.transform.rotation = spawnPoint.transform.localRotation * spawnable.transform.rotation;
            }
            spawnable.rigidbody2D.velocity += rigidbody2D.velocity;
            // Launch speed is random between floatA and floatB along the spawn point's right axis,
            // and spin is random between floatC and floatD.
            spawnable.rigidbody2D.velocity = spawnPoint.right * UnityEngine.Random.Range(configuration.floatA, configuration.floatB);
            spawnable.rigidbody2D.angularVelocity = UnityEngine.Random.Range(configuration.floatC, configuration.floatD);
            // Tracking the item lets EnterRefreshDisplay count it against maxSpawnCount until it
            // is destroyed.
            spawnedItems.Add(spawnable);
            Explosion.Create(shootExplosion, zone, spawnable.transform.position, Color.white, null, (DestructableBase)spawnable);

            modulationSource.OnUurnogAction(UurnogModulationSource.UurnogAction.FireCannon);
        }
        private void EnterWaiting() {
            display.sharedMesh = null;
            detailDisplay.sharedMesh = null;
        }

        [Serializable]
        public class CannonVariation {
            public bool isTilted;
        }
    }
}
