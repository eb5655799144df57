/*
 * Damages target after a non-trigger tilemap collider has overlapped this trigger for
 * delayFixedUpdates physics steps in a row. OnTriggerStay2D counts down, and FixedUpdate resets
 * the count whenever a step passes with no change.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using DravaVia;
using Toolbox;

namespace Uurnog {
    public class TilemapOverlapKiller : MonoBehaviour {
        public DestructableBase target;
        public int delayFixedUpdates = 10;
        public DestructableBase.DamageType damageType = DestructableBase.DamageType.Blast;
        private LayerManager layerManager;
        private int countdown;
        private int lastCountdown;

        void Awake() {
            layerManager = Octopus.GetManager<LayerManager>();
            countdown = delayFixedUpdates;
        }

        void OnTriggerStay2D(Collider2D other) {
            if(other.isTrigger){
                return;
            }

            if(!other.gameObject.layer.IsLayerInMask(layerManager.tilemaps)){
                return;
            }

            // With delay 10 and one tilemap collider, ten stays take countdown from 10 to 0, and
            // the eleventh deals damage and restarts. Several overlapping tilemap colliders each
            // count down, so it fires sooner.
            if(countdown == 0){
                target.ApplyDamage(target.zone, damageType, target.transform.position, 0f, null, null);
                countdown = lastCountdown = delayFixedUpdates;
            }

            countdown = Mathf.Max(countdown - 1, 0);
        }

        void FixedUpdate() {
            // An unchanged value since the last step means no stay callback ran, so the overlap
            // has ended. lastCountdown starts at 0, so the first step only records the current
            // value.
            if(lastCountdown == countdown){
                countdown = lastCountdown = delayFixedUpdates;
            } else {
                lastCountdown = countdown;
            }
        }
    }
}
