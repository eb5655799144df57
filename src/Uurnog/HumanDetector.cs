/*
 * Remembers the HumanBase that owns the last non-trigger collider on a human-collider layer to
 * touch this trigger, and forgets it a few physics steps after contact stops. When several humans
 * touch, the last callback wins.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using DravaVia;
using Toolbox;

namespace Uurnog {
    public class HumanDetector : MonoBehaviour {
        
        private readonly int startLifetime = 3;
        private int remainingLife;
        private HumanBase human;
        private LayerManager layerManager;

        void Awake() {
            layerManager = Octopus.GetManager<LayerManager>();
        }

        void OnTriggerStay2D(Collider2D other) {
            if(other.isTrigger){
                return;
            }

            if(!other.gameObject.layer.IsLayerInMask(layerManager.humanColliders)){
                return;
            }

            // If no HumanBase is found above the collider, the stored human becomes null.
            var human = other.GetComponentInParent<HumanBase>();
            this.human = human;
            remainingLife = startLifetime;
        }

        void FixedUpdate() {
            if(human == null){
                return;
            }

            // A contact sets the counter to 3; the following steps without contact count 2, 1, 0,
            // and the fourth step clears the human.
            if(remainingLife == 0){
                human = null;
            }

            remainingLife = Mathf.Max(remainingLife - 1, 0);
        }

        public HumanBase GetHuman(){
            return human;
        }
    }
}
