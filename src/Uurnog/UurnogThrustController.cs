/*
 * Turns this body's tilt into forces on a left and a right thruster, each read back through a
 * buffer of delayThrustFixedFrames entries. Each thruster's particles play only while its force
 * exceeds particlesThreshold.
 */
using UnityEngine;

namespace Uurnog {
    public class UurnogThrustController : MonoBehaviour {
        public ParticleSystem leftThruster;
        public ParticleSystem rightThruster;
        private ParticleSystem[] thrusters;
        private Rigidbody2D rigidbody2D;

        private ElviVo.RotaryBuffer<float>[] forceBuffers = new ElviVo.RotaryBuffer<float>[2];

        public AnimationCurve angleToThrusterForce = AnimationCurve.Linear(5, 0, 10, 1);

        public int delayThrustFixedFrames = 20;
        public float particlesThreshold = 0.15f;
        public float forceMultiplier = 1000f;

        private void Awake() {
            thrusters = new ParticleSystem[] {
                leftThruster,
                rightThruster
            };
            rigidbody2D = GetComponent<Rigidbody2D>();

            for(var i = 0; i < forceBuffers.Length; i++) {
                forceBuffers[i] = new ElviVo.RotaryBuffer<float>(delayThrustFixedFrames);
            }
        }

        private void FixedUpdate() {
            var up = (Vector2)transform.up;
            // Angle of the body's up axis from world up in degrees, positive when up leans toward
            // +x; the left thruster uses the negative. With the default curve, which holds 0 below
            // 5 degrees, a 7 degree lean gives the right thruster 0.4 and the left 0.
            var angle = Mathf.Atan2(up.x, up.y) * Mathf.Rad2Deg;

            forceBuffers[0].Add(angleToThrusterForce.Evaluate(-angle));
            forceBuffers[1].Add(angleToThrusterForce.Evaluate(+angle));

            for(var i = 0; i < thrusters.Length; i++) {
                var thrusterForce = forceBuffers[i][delayThrustFixedFrames - 1];

                if(thrusterForce > particlesThreshold) {
                    if(!thrusters[i].isPlaying) {
                        thrusters[i].Play();
                    }
                } else if(thrusters[i].isPlaying) {
                    thrusters[i].Stop();
                }

                // Pushes along the thruster's negative right axis at the thruster's position, so
                // it also turns the body. The force is scaled by forceMultiplier, giving 400 for a
                // reading of 0.4 by default.
                rigidbody2D.AddForceAtPosition(
                    thrusters[i].transform.right * -thrusterForce * forceMultiplier,
                    thrusters[i].transform.position
                );
            }
        }
    }
}
