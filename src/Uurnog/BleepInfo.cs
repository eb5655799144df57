/*
 * Bundles an audio clip with a volume and a pitch value.
 */
using UnityEngine;

namespace Uurnog {
    public struct BleepInfo {
        public AudioClip clip;
        public float volume;
        public float pitch;
    }
}
