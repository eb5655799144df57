// Stand-in for the Unity engine: AudioSettings, whose DSP clock follows the frame clock.
namespace UnityEngine
{
    public sealed class AudioSettings
    {
        private AudioSettings()
        {
        }

        /// <summary>
        /// Seconds of audio processed so far. Nothing is mixed, so the clock is the engine's
        /// unscaled frame clock: it steps once per frame and stands still within a frame.
        /// </summary>
        public static double dspTime
        {
            get { return Time.exactTime; }
        }
    }
}
