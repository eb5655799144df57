/*
 * Implements a floor button driven by a collider detector. On each physics step it decides whether
 * the button counts as pressed, keeps configuration floatA as its on/off value (1 is on), plays
 * press and on/off sounds, and picks one of four meshes. A short release delay smooths out brief
 * losses of contact. In toggle mode each new press flips the state; otherwise the state simply
 * follows the press.
 */
using UnityEngine;

namespace Uurnog
{
    public class PressureButton : SpawnableBase
    {
        [System.Serializable]
        public class Variation
        {
            public Mesh off;
            public Mesh offPressed;
            public Mesh on;
            public Mesh onPressed;
            public bool toggleMode;
        }
        
        [Header("Settings")]
        public Variation[] variations;
        public float releaseTime = 0.1f;
        public Bleep downBleep;
        public Bleep upBleep;
        public Bleep onBleep;
        public Bleep offBleep;
        
        public ColliderDetector colliderDetector;

        private Variation variation;
		
        /// <summary>
        /// Keeps the button pressed for releaseTime after the last collider leaves, so brief gaps
        /// in contact do not release it.
        /// </summary>
        private float releaseCountdown;
        /// <summary>
        /// Counts down one per physics step; sounds are muted until it reaches 0, so no sounds play
        /// on the first three steps after spawn.
        /// </summary>
        private int soundCountdown = 3;
		private MeshFilter meshFilter;
		
        private bool lastPressedStatus;
        private float lastOnOffStatus;
		
        protected override void OnSpawn()
        {
            base.OnSpawn();
            
            meshFilter = GetComponent<MeshFilter>();
            variation = variations[configuration.variation];
            // Starting from the stored value stops a button loaded as on from counting as just
            // switched on.
            lastOnOffStatus = configuration.floatA;
        }

    	protected override void FixedUpdate()
        {
            base.FixedUpdate();
            
            bool pressed = colliderDetector.GetColliders().Count >= 1;

            if (pressed)
            {
                releaseCountdown = releaseTime;
            }
            else
            {
                releaseCountdown = Mathf.Max(releaseCountdown - Time.deltaTime, 0.0f);
            }
            
            // Press
            bool validPress = pressed || releaseCountdown > 0.0f;
			
            if (!variation.toggleMode)
            {
                configuration.floatA = validPress ? 1.0f : 0.0f;
            }
            else if (validPress && !lastPressedStatus)
            {
                // Flips only on the step when the press starts, because lastPressedStatus is still
                // false then. Holding the button does not flip it again.
                configuration.floatA = 1.0f - configuration.floatA;
            }
            
            // Edge checks compare against the previous step, so each sound plays once per change
            // and not on every step.
            if (lastPressedStatus != validPress && soundCountdown == 0)
            {
                bleepManager.AllocateAndPlay(validPress ? downBleep : upBleep, transform, 1.0f);
            }

            if (lastOnOffStatus != configuration.floatA && soundCountdown == 0)
            {
                bleepManager.AllocateAndPlay(configuration.floatA == 1.0f ? onBleep : offBleep, transform, 1.0f);
            }
            
            // For example, a toggle button that is on and held shows onPressed, and after release
            // shows on.
            if (configuration.floatA == 0.0f)
                 meshFilter.sharedMesh = validPress ? variation.offPressed : variation.off;
            
            if (configuration.floatA == 1.0f)
                 meshFilter.sharedMesh = validPress ? variation.onPressed : variation.on;
			
            lastOnOffStatus = configuration.floatA;
            lastPressedStatus = validPress;
            soundCountdown = Mathf.Max(soundCountdown - 1, 0);
        }
    }
}
