/*
 * Steps a frame index through 0 to numberOfFrames - 1 in a loop, advancing once per frameInterval
 * seconds; with 2 frames it alternates 0, 1, 0.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Uurnog {
    public class CycleAnimator : MonoBehaviour {
        public int numberOfFrames = 2;
        public float frameInterval = 0.3f;
        
        private float frameCountdown;
        private int frame;
        
        void Awake() {
            frameCountdown = frameInterval;
        }

        void Update() {
            frameCountdown = Mathf.Max(frameCountdown - Time.deltaTime, 0f);

            if(frameCountdown == 0f){
                frame = (frame + 1) % numberOfFrames;
                // Reset rather than carried over, so at most one frame advances per Update.
                frameCountdown = frameInterval;
            }
        }

        public int GetFrame(){
            return frame;
        }
    }
}
