/*
 * Plays one bleep on a pooled AudioSource, optionally following a target, and frees itself once
 * playback ends. The voice is busy while bleep is set: AllocateAndPlay sets it, and Update clears
 * it when the source stops and resets the local position. Volume is the clip volume times the
 * caller's multiplier, rescaled every frame by camera rolloff at the current position.
 */
using Toolbox;
using UnityEngine;

namespace Uurnog
{
    public class BleepVoice : VoiceBase
    {
        private AudioSource audioSource;
        private Transform target;
        private Bleep bleep;
        private float selectedVolume;

        protected override void Awake()
        {
            base.Awake();
            audioSource = GetComponent<AudioSource>();
        }

        public void AllocateAndPlay(Transform target, Bleep bleep, int bleepIndex, float volumeMultiplier, float pitch, double dspTime)
        {
            this.target = target;
            this.bleep = bleep;
            if(target != null)
            {
                transform.SetPositionXY(target.transform.position);
            }
            var bleepInfo = bleep.GetBleepInfo(pitch, false, bleepIndex);
            audioSource.clip = bleepInfo.clip;
            // Kept without rolloff so that Update can reapply rolloff as the voice or camera
            // moves.
            selectedVolume = bleepInfo.volume * volumeMultiplier;
            audioSource.volume = EvaluateRolloff(bleep.strength) * selectedVolume;
            audioSource.pitch = bleepInfo.pitch;
            // -1 means play now; any other value schedules the start at that DSP time.
            if(dspTime == -1)
            {
                audioSource.Play();
            }
            else
            {
                audioSource.PlayScheduled(dspTime);
            }
        }

        void Update()
        {
            if(bleep == null)
            {
                return;
            }
            if(!audioSource.isPlaying)
            {
                target = null;
                bleep = null;
                transform.localPosition = Vector3.zero;
                return;
            }
            if(target != null)
            {
                transform.SetPositionXY(target.position);
            }
            audioSource.volume = selectedVolume * EvaluateRolloff(bleep.strength);
        }

        public override bool IsFree()
        {
            return bleep == null;
        }
    }
}
