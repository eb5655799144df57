/*
 * Plays footstepSFX when this foot starts a collision, at most once per sfxMinInterval seconds.
 * Each play sets a countdown that Update lowers to zero, and collisions while it is above zero
 * stay silent.
 */
using UnityEngine;

namespace Uurnog {
    public class UurnogFoot : MonoBehaviour {
        public Bleep footstepSFX;
        private BleepManager bleepManager;
        private float blockSFXCountdown;

        public float sfxMinInterval = 0.33f;

        private void Awake() {
            bleepManager = DravaVia.Octopus.GetManager<BleepManager>();
        }
        private void Update() {
            blockSFXCountdown = Mathf.Max(blockSFXCountdown - Time.deltaTime, 0f);
        }
        private void OnCollisionEnter2D() {
            if(blockSFXCountdown != 0f) return;
            bleepManager.AllocateAndPlay(footstepSFX, transform, 1f, -1);
            blockSFXCountdown = sfxMinInterval;
        }
    }
}
