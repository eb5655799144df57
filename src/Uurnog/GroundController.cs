/*
 * Each physics step, reads the GroundDetector to decide whether the body is grounded, then pulls
 * the Rigidbody2D velocity toward a goal. On ground the goal is the contact velocity plus the
 * target velocity, with drag passed as the x component only. In the air the goal is the target
 * velocity, with airDrag. SetTargetVelocity stores the target, which persists until it is set
 * again.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

using DravaVia;
using Toolbox;

namespace Uurnog {
    public class GroundController : MonoBehaviour {

        public Vector2 airDrag = Vector2.zero;
        public float drag = 4f;
        public float velocityThreshold = 2f;

        private Rigidbody2D rigidbody2D;
        public GroundDetector groundDetector;
        private Vector2 targetVelocity;
        private bool isGrounded;

        void Awake() {
            rigidbody2D = GetComponent<Rigidbody2D>();
        }

        public void SetTargetVelocity(Vector2 velocity){
            targetVelocity = velocity;
        }

        void FixedUpdate() {
            /* All this function does is determining the velocity that the Rigidbody2D will approach. */

            var grounded = false;
            Vector2 m = Vector2.zero;

            if(groundDetector.DoesOverlap()){
                m = groundDetector.GetContactVelocity(groundDetector.transform.position);
                grounded = true;
            }

            isGrounded = grounded;

            if(isGrounded){
                // Velocity is taken into this transform's space and turned by the detector's local
                // rotation. A y component below -velocityThreshold drops the grounded state, for
                // example threshold 2 with y = -3.
                if((groundDetector.transform.localRotation * transform.InverseTransformDirection(rigidbody2D.velocity)).y < -velocityThreshold){
                    isGrounded = false;
                }
            }

			// Kinematic bodies still get their grounded state updated but keep their velocity.
			if(rigidbody2D.isKinematic){
				return;
			}

            if(!isGrounded){
                Vector2 finalMomentum = rigidbody2D.velocity;
                // Drag2D sees only the difference from the goal, and the goal is added back
                // afterwards.
                finalMomentum -= targetVelocity;
                finalMomentum = PhysicsTools.Drag2D(finalMomentum, airDrag);
                finalMomentum += targetVelocity;
                rigidbody2D.velocity = finalMomentum;
            }
            else{
                Vector2 finalMomentum = rigidbody2D.velocity;
                finalMomentum -= m + targetVelocity;
                finalMomentum = PhysicsTools.Drag2D(finalMomentum, Vector2.right * drag);
                finalMomentum += m + targetVelocity;
                rigidbody2D.velocity = finalMomentum;
            }
            

        }

        public bool IsGrounded(){
            return isGrounded;
        }

        public void Clear(){
            groundDetector.Clear();
        }
    }
}
