/*
 * Holds the Player that owns the most recent non-trigger collider on a player-collider layer
 * inside this trigger, and drops it a few physics steps after contact ends.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using DravaVia;
using Toolbox;

namespace Uurnog {
    public class PlayerDetector : MonoBehaviour {
        
        private readonly int startLifetime = 3;
        private int remainingLife;
        private Player player;
        private LayerManager layerManager;

        void Awake() {
            layerManager = Octopus.GetManager<LayerManager>();
        }

        void OnTriggerStay2D(Collider2D other) {
            if(other.isTrigger){
                return;
            }

            if(!other.gameObject.layer.IsLayerInMask(layerManager.playerColliders)){
                return;
            }

            // A collider with no Player above it clears the stored player.
            var player = other.GetComponentInParent<Player>();
            this.player = player;
            remainingLife = startLifetime;
        }

        void FixedUpdate() {
            if(player == null){
                return;
            }

            // The player is set to null only once the counter has already reached 0: after a
            // contact sets 3, the fourth step without contact clears it.
            if(remainingLife == 0){
                player = null;
            }

            remainingLife = Mathf.Max(remainingLife - 1, 0);
        }

        public Player GetPlayer(){
            return player;
        }
    }
}
