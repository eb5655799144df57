/*
 * Gun module that loops through waiting, charging and firing. It waits initialWaitTime at first
 * and waitTime after each shot, then flashes and beeps faster and faster for chargeTime before
 * creating one bullet of the variation's type. The configuration floats set the shot: floatA adds
 * muzzle speed to the module's own velocity, floatB sets the force, floatC rotates that force in
 * degrees, and floatD sets the damage. With the defaults, the first shot comes after about 0.8
 * seconds and later shots about every 2.5 seconds.
 */
using System;
using UnityEngine;

namespace Uurnog {
    public class UurnogGunModule : UurnogModuleBase {
        [Header("Gun Module")]
        public GunVariation[] gunVariations;

        public Transform gunPoint;

        private GunVariation gunVariation;

        private float chargeCountdown;
        private float waitCountdown;

        private float chargeAnimationCursor;
        public Bleep chargeSFX;
        private bool lastChargeFlag;

        public float chargeTime = 0.5f;
        public float initialWaitTime = 0.3f;
        public float waitTime = 2f;

        public AnimationCurve chargeFrequency = AnimationCurve.Linear(0f, 20f, 1f, 1f);
        public AnimationCurve chargePitch = AnimationCurve.Linear(0f, 1f, 1f, 2f);

        protected override void OnEnable() {
            base.OnEnable();

            gunVariation = gunVariations[configuration.variation];
            waitCountdown = initialWaitTime;
        }
        protected override void Update() {
            base.Update();

            if(!isActive) return;

            if(isBallooning) {
                meshFilter.sharedMesh = variation.activeMesh;
                return;
            }

            if(waitCountdown > 0f) {
                meshFilter.sharedMesh = variation.activeMesh;
                waitCountdown = Mathf.Max(waitCountdown - Time.deltaTime, 0f);
                // The clamp makes the countdown land on exactly zero, which is what starts the
                // charge. The frame that ends the wait still returns, so charging begins on the
                // next frame.
                if(waitCountdown == 0f) {
                    chargeCountdown = chargeTime;
                }
                return;
            }

            {
                // ratio runs from 1 down to 0 over the charge. With the default curves, the flash
                // rate rises from 1 to 20 cycles per second while the beep pitch falls from 2 to
                // 1.
                var ratio = chargeCountdown / chargeTime;
                chargeAnimationCursor = (chargeAnimationCursor + chargeFrequency.Evaluate(ratio) * Time.deltaTime) % 1f;

                var chargeFlag = chargeAnimationCursor < 0.5f;
                if(lastChargeFlag != chargeFlag) {
                    bleepManager.AllocateAndPlay(chargeSFX, transform, chargePitch.Evaluate(ratio), -1);
                }
                lastChargeFlag = chargeFlag;

                meshFilter.sharedMesh = chargeAnimationCursor < 0.5f ? variation.inactiveMesh : variation.activeMesh;

                chargeCountdown = Mathf.Max(chargeCountdown - Time.deltaTime, 0f);
                if(chargeCountdown == 0f) {
                    var velocity = rigidbody2D.velocity;
                    velocity += (Vector2)gunPoint.transform.right * configuration.floatA;

                    var force = (Vector2)(gunPoint.transform.right * configuration.floatB);
                    force = (Vector2)(Quaternion.Euler(0, 0, configuration.floatC) * (Vector3)force);

                    var damage = configuration.floatD;

                    Bullet.Create(gunVariation.bullet, collider2Ds, null, zone, gunPoint.transform.position, velocity, force, damage);
                    modulationSource.OnUurnogAction(UurnogModulationSource.UurnogAction.FireGun);

                    waitCountdown = waitTime;
                }
            }
        }

        [Serializable]
        public class GunVariation {
            public Bullet bullet;
        }
    }
}
