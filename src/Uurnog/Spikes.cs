/*
 * Damages anything whose collider on a destruct-area layer stays inside this trigger. It calls
 * ApplyDamage on that area's destructable with the configured type, this position, blastForce and
 * the nearest Zone up the hierarchy.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using DravaVia;
using Toolbox;

namespace Uurnog {
    public class Spikes : MonoBehaviour {
        
        public DestructableBase.DamageType damageType = DestructableBase.DamageType.Hurt;
        public float blastForce = 5f;
        private LayerManager layerManager;

        void Awake() {
            layerManager = Octopus.GetManager<LayerManager>();
        }

        void OnTriggerStay2D(Collider2D other) {
            if(!other.gameObject.layer.IsLayerInMask(layerManager.destructAreas)){
                return;
            }

            var destructArea = other.GetComponent<DestructArea>();

            // Runs on every stay callback, so damage repeats each physics step while the overlap
            // lasts; this component has no cooldown of its own.
            destructArea.destructable.ApplyDamage(GetComponentInParent<Zone>(), damageType, transform.position, blastForce, null, null);
        }
    }
}
