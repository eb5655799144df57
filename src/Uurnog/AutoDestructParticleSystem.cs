/*
 * Removes a particle effect once it is armed, its safety countdown has run out and its
 * ParticleSystem has no live particles. Arm moves the object under the zone's auto-destructing
 * root before arming it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Uurnog {
    public class AutoDestructParticleSystem : MonoBehaviour {
        [SerializeField]
        private bool armed;
        public bool destroyParent;
        public float safetyCountdown = 1f;

        private ParticleSystem _particleSystem;
        private bool emissionModuleRetrieved;
        private ParticleSystem.EmissionModule emissionModule;

        public ParticleSystem particleSystem {
            get {
                if(_particleSystem == null) {
                    _particleSystem = GetComponent<ParticleSystem>();
                }

                return _particleSystem;
            }
        }

        public void Arm(Zone zone) {
            transform.parent = zone.autoDestructingRoot;
            armed = true;
        }

		private void Update() {
            if(armed){
                // Clamped at zero so the exact equality test below can fire. Example: 1 s at 0.3 s
                // per frame goes 0.7, 0.4, 0.1, 0.
                safetyCountdown = Mathf.Max(safetyCountdown - Time.deltaTime, 0f);

                if(safetyCountdown == 0f && particleSystem.particleCount == 0){
                    Destroy(destroyParent ? transform.parent.gameObject : gameObject);
                }
            }
        }

        public void SetEmission(bool status){
            if(!emissionModuleRetrieved){
                // The module is a struct handle onto the particle system, so setting enabled on
                // the cached copy still affects the system.
                emissionModule = particleSystem.emission;
                emissionModuleRetrieved = true;
            }

            emissionModule.enabled = status;
        }
    }
}
