using UnityEngine;

namespace Uurnog
{
    /// <summary>
    /// Picks one of two alternating <see cref="AudioSource"/>s instead of choosing between multiple audioclips.
    /// This is purposefully not compatible with <see cref="ReusableSoundMaker"/>
    /// </summary>
    public class AudioSourceAlternator : MonoBehaviour {
        public float pan;
        public float volume = 0.5f;

        public float playChance = 1f;
        
        public AudioClip audioClip;

        public AudioSource a, b;
        /// <summary>
        /// Alternating sources lets a newly scheduled play start while the previous one is still
        /// sounding, without cutting it off.
        /// </summary>
        private bool flipFlop;

        private float multiplier = 1f;
        private float secondaryMultiplier = 1f;

        private void Awake() {
            a.panStereo = b.panStereo = pan;
            // Only the primary multiplier applies here. Update then recomputes the volume with
            // both multipliers every frame.
            a.volume = b.volume = volume * multiplier;
            a.clip = b.clip = audioClip;
        }

        public void SetMultiplier(float multiplier) {
            this.multiplier = multiplier;
        }

        public void SetSecondaryMultiplier(float multiplier) {
            secondaryMultiplier = multiplier;
        }
        
        public float GetSecondaryMultiplier() {
            return secondaryMultiplier;
        }

        void Update() {
            a.volume = b.volume = volume * multiplier * secondaryMultiplier;
        }

        /// <summary>
        /// Plays one of the audiosources on their respective timing
        /// </summary>
        public void PlayScheduled(double dspTime, bool ignoreChance = false){
            // A chance of 1 always plays; 0.25 plays about a quarter of calls. Skipped calls leave
            // the alternation unchanged.
            if(!ignoreChance && playChance < Random.value){
                return;
            }
            
            (flipFlop ? b : a).PlayScheduled(dspTime);
            flipFlop = !flipFlop;
        }

    }
}
