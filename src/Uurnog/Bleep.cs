/*
 * Sound asset that picks a clip and playback settings for a requested pitch. audioClips is read as
 * basePitches consecutive groups of equal size, each group 6 semitones above the previous one,
 * with the middle group at index (basePitches - 1) / 2. GetBleepInfo chooses the group nearest the
 * request and returns the remaining pitch as a playback ratio, plus a random volume.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using DravaVia;
using Toolbox;

namespace Uurnog {
    [CreateAssetMenu(fileName = "Bleep", menuName = "GarnoBex Modified/Bleep")]

    public class Bleep : ScriptableObject {
        public AudioClip[] audioClips = new AudioClip[0];
        public int basePitches = 1;
        public bool loop;
        public bool pitchSelectsGroupOnly;
        [Range(-12f, 12f)] public float minPitch;
        [Range(-12f, 12f)] public float maxPitch;
        [Range(0f, 1f)] public float minVolume = 1f;
        [Range(0f, 1f)] public float maxVolume = 1f;

        [Header("Rumble (BleepManager)")]
		public bool rumble;
        public bool rumbleUseCenterRolloff;
        public CameraVolumeRolloff.Strength rumbleStrength = CameraVolumeRolloff.Strength.Weak;
		public float rumbleAmount = 1f;
        public float rumbleThreshold = 0.2f;
        public float rumbleTime = 0.3f;

        [Header("Compression (BleepManager)")]
        public bool compress = true;

        [Header("Screen Shake (BleepManager)")]
		public bool screenShake;
        public bool screenShakeUseCenterRolloff;
        public CameraVolumeRolloff.Strength strength = CameraVolumeRolloff.Strength.Medium;
        public CameraVolumeRolloff.Strength screenShakeStrength = CameraVolumeRolloff.Strength.Medium;
		public float screenShakeAmount = 1f;
        public float screenShakeThreshold = 0.2f;
        public float screenShakeTime = 1f;
        
        public BleepInfo GetBleepInfo(float pitch, bool pitchIsNote) {
            // Random.Range with ints excludes the upper bound, so the variant index always falls
            // within one group.
            return GetBleepInfo(pitch, pitchIsNote, UnityEngine.Random.Range(0, GetNumberOfClipsPerBasePitch()));
        }

        public BleepInfo GetBleepInfo(float pitch, bool pitchIsNote, int bleepIndex) {
            var clipsPerBasePitch = GetNumberOfClipsPerBasePitch();
			var basePitch = (basePitches - 1) / 2;

            var bleepInfo = new BleepInfo();
            bleepInfo.pitch = UnityEngine.Random.Range(minPitch, maxPitch);
            
            if(pitchIsNote) {
                bleepInfo.pitch += pitch;
            }
            else{
                // A non-note pitch is a frequency ratio converted to semitones, so a ratio of 2
                // becomes +12.
                bleepInfo.pitch += Mathf.Log(pitch, 2) * 12;
            }

			// Example: basePitches 3 (middle group 1) and a request of 7 semitones give round(7/6)
			// = 1, plus 1 = group 2. Subtracting (2 - 1) * 6 leaves 1 semitone, which becomes the
			// ratio 2^(1/12), about 1.059. Requests beyond the outer groups clamp to them and keep
			// a larger remainder.
			var pitchI = Mathf.Clamp(Mathf.RoundToInt(bleepInfo.pitch / 6f) + basePitch, 0, basePitches - 1);
			bleepInfo.pitch -= (pitchI - basePitch) * 6;
			bleepInfo.pitch = Mathf.Pow(2f, bleepInfo.pitch / 12f);
			bleepInfo.clip = audioClips[clipsPerBasePitch * pitchI + bleepIndex];
            
            // This IF should remain AFTER other things relating to the pitch have been computed.
            if(pitchSelectsGroupOnly){
                bleepInfo.pitch = 1f;
            }
            
            bleepInfo.volume = UnityEngine.Random.Range(minVolume, maxVolume);

            return bleepInfo;
        }
		
        public int GetNumberOfClipsPerBasePitch() {
			// Integer division, so clips beyond a whole multiple of basePitches are never chosen.
			return audioClips.Length / basePitches;
		}
    }
}
