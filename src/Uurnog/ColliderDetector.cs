/*
 * Keeps a list of colliders touching this trigger, each with a lifetime in physics steps.
 * OnTriggerStay2D refreshes the lifetime and FixedUpdate counts it down, so a collider stays
 * listed for a few steps after contact ends. Trigger colliders are skipped unless detectTriggers
 * is set, and colliders of the parent rigidbody can be skipped too.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using DravaVia;
using Toolbox;

namespace Uurnog {
    public class ColliderDetector : MonoBehaviour {
        public bool ignoreCollidersInParentRigidbody;
        public bool detectTriggers;

        private readonly int startLifetime = 3;
        private List<Collider2D> colliders = new List<Collider2D>();
        private List<int> remainingLifetimes = new List<int>();

        private Rigidbody2D rigidbody2D;
        private Rigidbody2D parentRigidbody2D;

        void Awake() {
            rigidbody2D = transform.GetComponentInParentIncludingInactive<Rigidbody2D>(true);
        }

        void OnTriggerStay2D(Collider2D other) {
            if(!detectTriggers && other.isTrigger){
                return;
            }

            // parentRigidbody2D is set only in FixedUpdate, so before the first step it is null
            // and this filter lets every collider through.
            if(ignoreCollidersInParentRigidbody && other.attachedRigidbody != null && other.attachedRigidbody == parentRigidbody2D){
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
                remainingLifetimes.Add(startLifetime);
            }
        }

        void FixedUpdate() {
            // Cleanup runs before the decrement: a collider refreshed to 3 counts 2, 1, 0 over the
            // following steps without contact and is removed on the step after that.
            Cleanup();
            
            for(var i = 0; i < colliders.Count; i++) {
				remainingLifetimes[i]--;
			}

            if(ignoreCollidersInParentRigidbody){
                // Looked up again each step so the ignored rigidbody follows any reparenting.
                parentRigidbody2D = rigidbody2D.transform.GetComponentInParentIncludingInactive<Rigidbody2D>(false);
            }
        }

        private void Cleanup(){
            for(var i = 0; i < colliders.Count; i++) {
				if(colliders[i] == null || remainingLifetimes[i] <= 0) {
					colliders.RemoveAt(i);
					remainingLifetimes.RemoveAt(i);
					i--;
				}
			}
        }

        /// <summary>
        /// Returns the internal list after dropping expired or destroyed colliders, so callers see
        /// later changes to it.
        /// </summary>
        public List<Collider2D> GetColliders(){
            Cleanup();
            return colliders;
        }
    }
}
