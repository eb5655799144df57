/*
 * Tracks the non-trigger colliders touching this trigger in three index-aligned lists: the
 * collider, its attached rigidbody and its remaining lifetime. OnTriggerStay2D refreshes entries
 * and FixedUpdate counts them down. DoesOverlap reports whether any contact is tracked, and
 * GetContactVelocity averages how the touched bodies move at a sample point. With autoRotate set,
 * the detector also turns in right-angle steps to keep its up axis near world down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using DravaVia;
using Toolbox;

namespace Uurnog {
    public class GroundDetector : MonoBehaviour {
        public bool autoRotate;
        public bool playerVelocityContribution;
        public AnimationCurve angularSpeedToContactLerp = AnimationCurve.Linear(0f, 0f, 2880f, 1f);

        private LayerManager layerManager;
        private readonly int startLifetime = 3;

        private List<Collider2D> colliders = new List<Collider2D>();
        private List<Rigidbody2D> rigidbodies = new List<Rigidbody2D>();
        private List<int> remainingLifetimes = new List<int>();

        void Awake() {
            layerManager = Octopus.GetManager<LayerManager>();
        }

        /// <summary>
        /// All three lists are cleared together; they must stay the same length with matching
        /// indices.
        /// </summary>
        public void Clear(){
            colliders.Clear();
            rigidbodies.Clear();
            remainingLifetimes.Clear();
        }

        void OnTriggerStay2D(Collider2D other) {
            if(other.isTrigger){
                return;
            }

            var additionRequired = true;

            for(var i = 0; i < colliders.Count; i++) {
                if(colliders[i] == other) {
                    additionRequired = false;
                    remainingLifetimes[i] = startLifetime;
                }
            }

            if(additionRequired) {
                colliders.Add(other);
                // May store null when the collider has no rigidbody. Such contacts still count for
                // DoesOverlap but add no velocity.
                rigidbodies.Add(other.attachedRigidbody);
                remainingLifetimes.Add(startLifetime);
            }

        }

        void FixedUpdate() {
            if(autoRotate) {
                // The angle is zero when transform.up points straight down. For example, up = (1,
                // 0) gives 90, so a -90 turn brings up to (0, -1), and up = (0, 1) gives 180 and a
                // half turn. At most one turn is applied per step.
                var angle = Mathf.Atan2(transform.up.x, -transform.up.y) * Mathf.Rad2Deg;

                if(Mathf.Abs(angle) > 135f) {
                    transform.localRotation *= Quaternion.Euler(0f, 0f, 180f);
                }
                else if(angle > 45f) {
                    transform.localRotation *= Quaternion.Euler(0f, 0f, -90f);
                }
                else if(angle < -45f) {
                    transform.localRotation *= Quaternion.Euler(0f, 0f, 90f);
                }
            }

            for(var i = 0; i < colliders.Count; i++) {
                // Decrement and removal share one pass: a contact refreshed to 3 goes 2, 1, then 0
                // and is removed on the third step without contact.
                remainingLifetimes[i]--;

                if(colliders[i] == null || remainingLifetimes[i] <= 0) {
                    colliders.RemoveAt(i);
                    rigidbodies.RemoveAt(i);
                    remainingLifetimes.RemoveAt(i);
                    i--;
                }
            }
        }

        public bool DoesOverlap() {
            return colliders.Count >= 1;
        }

        public Vector2 GetContactVelocity(Vector3 samplePoint) {
            if(rigidbodies.Count == 0) {
                return Vector2.zero;
            }

            var rigidbodyCount = 0;
            var velocity = Vector2.zero;

            for(var i = 0; i < rigidbodies.Count; i++) {

                if(rigidbodies[i] != null  && colliders[i] != null) {
                    if(!playerVelocityContribution && colliders[i].gameObject.layer.IsLayerInMask(layerManager.playerColliders)){
                        continue;
                    }

                    if(!playerVelocityContribution && colliders[i].gameObject.layer.IsLayerInMask(layerManager.pickupables)){
                        var pickupable = rigidbodies[i].GetComponent<PickupableBase>();
                        if(pickupable.IsCarried()){
                            continue;
                        }
                    }
                    // Rigidbody2D angular velocity is in degrees per second. With the default
                    // curve, a body spinning at 1440 mixes half its point velocity with half its
                    // own velocity, so fast spinners contribute their travel rather than their
                    // surface speed.
                    var lerp = angularSpeedToContactLerp.Evaluate(Mathf.Abs(rigidbodies[i].angularVelocity));
                    velocity += Vector2.Lerp(rigidbodies[i].GetPointVelocity(samplePoint), rigidbodies[i].velocity, lerp);
                    rigidbodyCount++;
                }

            }

            // Zero when every contact was skipped; otherwise the plain mean over the counted
            // bodies.
            if(rigidbodyCount == 0) {
                return Vector2.zero;
            }

            return velocity / rigidbodyCount;
        }
    }
}
