/*
 * Collects the pickupables touching this trigger. Non-trigger colliders on pickupable layers give
 * their own PickupableBase, and with includeCarried set, destruct-area colliders give their
 * destructable when it is a PickupableBase. Burrowed ones can be excluded through the spawn
 * manager. Entries are keyed by collider, with a lifetime refreshed on contact, so one pickupable
 * reached through two colliders appears twice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using DravaVia;
using Toolbox;

namespace Uurnog {
    public class PickupDetector : MonoBehaviour {
        public bool ignoreBurrowed;
        public bool includeCarried;
        public float distanceThreshold = 0.2f;

        private readonly int startLifetime = 3;
        private List<Collider2D> colliders = new List<Collider2D>();
        private List<PickupableBase> pickupables = new List<PickupableBase>();
        private List<int> remainingLifetimes = new List<int>();
        private LayerManager layerManager;
        private SpawnManager spawnManager;

        void Awake() {
            layerManager = Octopus.GetManager<LayerManager>();
            spawnManager = Octopus.GetManager<SpawnManager>();
        }

        void OnTriggerStay2D(Collider2D other) {
            PickupableBase pickupable;

            if(other.gameObject.layer.IsLayerInMask(layerManager.pickupables)){

                if(other.isTrigger){
                    return;   
                }
                // When ignoreBurrowed is off, a missing component is recorded as null and dropped
                // by the next Cleanup.
                pickupable = other.GetComponent<PickupableBase>();
            }
            else{
                if(!includeCarried){
                    return;
                }

                if(!other.gameObject.layer.IsLayerInMask(layerManager.destructAreas)){
                    return;
                }

                var destructArea = other.GetComponent<DestructArea>();
                
                pickupable = destructArea.destructable as PickupableBase;

                if(pickupable == null){
                    return;
                }
            }
            

            if(ignoreBurrowed && spawnManager.GetSpawnableInfoByPrefabID(pickupable.GetConfiguration().prefabID).isBurrowed){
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
                pickupables.Add(pickupable);
                remainingLifetimes.Add(startLifetime);
            }
        }

        /// <summary>
        /// Cleanup comes before the decrement, so an entry refreshed to 3 is removed on the fourth
        /// step without contact. An override must call this base method, or entries never expire.
        /// </summary>
        virtual protected void FixedUpdate() {
            Cleanup();

            for(var i = 0; i < colliders.Count; i++) {
				remainingLifetimes[i]--;
			}
        }

        private void Cleanup(){
            for(var i = 0; i < colliders.Count; i++) {
				// Also drops entries whose pickupable was destroyed or never found.
				if(colliders[i] == null || pickupables[i] == null || remainingLifetimes[i] <= 0) {
					colliders.RemoveAt(i);
                    pickupables.RemoveAt(i);
					remainingLifetimes.RemoveAt(i);
					i--;
				}
			}
        }

        public List<PickupableBase> GetPickupables(){
            Cleanup();
            return pickupables;
        }

        /// <summary>
        /// Returns the nearest pickupable strictly closer than distanceThreshold, or null if there
        /// is none. The local threshold shrinks to each hit, so only closer pickupables replace it:
        /// threshold 0.2 with distances 0.15, 0.1, 0.12 picks the one at 0.1. Ties keep the earlier
        /// entry.
        /// </summary>
        public PickupableBase GetClosestPickupable(Vector2 point){
            Cleanup();

            PickupableBase closestPickupable = null;
            var distanceThreshold = this.distanceThreshold;

            for(int i = 0; i < pickupables.Count; i++){
                var distance = Vector2.Distance(point, pickupables[i].transform.position);

                if(distance < distanceThreshold){
                    closestPickupable = pickupables[i];
                    distanceThreshold = distance;
                }
            }

            return closestPickupable;
        }
    }
}
