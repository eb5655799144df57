/*
 * Plays a looping bleep that tracks a target and can fade out before going back to the pool. A
 * caller takes the voice with Take, starts sound with Play, may change the volume and pitch
 * multipliers, and ends it with ReleaseVoice or ReleaseAndDecay; the public modifiers throw once
 * the voice is free or decaying. Update keeps position, volume and pitch current each frame,
 * silences the voice while the target is inactive, and releases it when the target is gone or the
 * fade ends.
 */
using Toolbox;
using UnityEngine;

namespace Uurnog
{
    public class LoopVoice : VoiceBase
    {
        private AudioSource audioSource;
        private Bleep bleep;
        /// <summary>
        /// Whether the caller wants sound; it stays true while the target is inactive, so Update
        /// can restart the clip when the target returns.
        /// </summary>
        private bool playing;
        private Transform target;
        private float bleepVolume;
        private float bleepPitch;
        private bool decaying;
        private float decayLength;
        private float decayCountdown;
        /// <summary>
        /// Pool state, separate from playing: a taken voice is busy even before Play.
        /// </summary>
        private bool isFree = true;
        private float volumeMultiplier = 1.0f;
        private float pitchMultiplier = 1.0f;

        protected override void Awake()
        {
            base.Awake();
            audioSource = GetComponent<AudioSource>();
        }

        /// <summary>
        /// Passing a null target makes the next Update release the voice straight away.
        /// </summary>
        public LoopVoice Take(Transform target)
        {
            if(!isFree)
            {
                throw new System.InvalidOperationException("Take() was called on an allocated voice!");
            }
            this.target = target;
            isFree = false;
            return this;
        }
        public void Play(Bleep bleep, float volumeMultiplier = 1.0f, float pitchMultiplier = 1.0f)
        {
            Play(Random.Range(0, bleep.GetNumberOfClipsPerBasePitch()), bleep, volumeMultiplier, pitchMultiplier);
        }
        public void Play(int bleepIndex, Bleep bleep, float volumeMultiplier = 1.0f, float pitchMultiplier = 1.0f)
        {
            ThrowErrorIfFreeOrDecaying();

            audioSource.Stop();
            this.bleep = bleep;
            // Uses base pitch 1; the caller's pitch multiplier is applied on top in
            // TrackAndUpdateVolumePitch.
            var bleepInfo = bleep.GetBleepInfo(1, false, bleepIndex);
            bleepVolume = bleepInfo.volume;
            bleepPitch = bleepInfo.pitch;
            this.volumeMultiplier = volumeMultiplier;
            this.pitchMultiplier = pitchMultiplier;
            TrackAndUpdateVolumePitch();
            audioSource.clip = bleepInfo.clip;
            audioSource.Play();
            playing = true;
        }
        public void Stop()
        {
            ThrowErrorIfFreeOrDecaying();

            audioSource.Stop();
            playing = false;
        }
        public void SetVolumeMultiplier(float volumeMultiplier)
        {
            ThrowErrorIfFreeOrDecaying();
            this.volumeMultiplier = volumeMultiplier;
            TrackAndUpdateVolumePitch();
        }
        public void SetPitchMultiplier(float pitchMultiplier)
        {
            ThrowErrorIfFreeOrDecaying();
            this.pitchMultiplier = pitchMultiplier;
            TrackAndUpdateVolumePitch();
        }
        void Update()
        {
            if(isFree)
            {
                return;
            }
            if(playing && target != null)
            {
                if(target.gameObject.activeInHierarchy)
                {
                    if(!audioSource.isPlaying)
                    {
                        // Play restarts the clip from its start rather than resuming.
                        audioSource.Play();
                    }
                }
                else
                {
                    if(audioSource.isPlaying)
                    {
                        audioSource.Stop();
                    }
                }
            }

            // A destroyed target compares equal to null in Unity, so a voice that is not decaying
            // frees itself, while a decaying voice finishes its fade.
            if(!decaying && target == null)
            {
                Release();
                return;
            }
            if(decaying)
            {
                // Release comes one frame after the countdown reaches zero, and with a decayLength
                // of 0 it comes before any volume division by zero.
                if(decayCountdown == 0)
                {
                    Release();
                    return;
                }
                decayCountdown = Mathf.Max(decayCountdown - Time.deltaTime, 0);
            }
            TrackAndUpdateVolumePitch();
        }
        private void Release()
        {
            audioSource.Stop();
            transform.localPosition = Vector3.zero;
            decaying = false;
            playing = false;
            isFree = true;
        }
        public void ReleaseAndDecay(float decayLength)
        {
            ThrowErrorIfFreeOrDecaying();
            decaying = true;
            this.decayLength = decayLength;
            decayCountdown = decayLength;
        }
        public void ReleaseVoice()
        {
            ThrowErrorIfFreeOrDecaying();
            Release();
        }
        private void TrackAndUpdateVolumePitch()
        {
            if(target != null)
            {
                transform.SetPositionXY(target.transform.position);
            }
            float volume = bleepVolume * volumeMultiplier;
            float pitch = bleepPitch * pitchMultiplier;
            if(decaying)
            {
                // Linear fade: with decayLength 0.5 and 0.25 seconds left, volume is halved.
                volume *= decayCountdown / decayLength;
            }
            volume *= EvaluateRolloff(bleep.strength);
            audioSource.volume = volume;
            audioSource.pitch = pitch;
        }
        public override bool IsFree()
        {
            return isFree;
        }

        public void ThrowErrorIfFreeOrDecaying()
        {
            if(isFree || decaying)
            {
                throw new System.InvalidOperationException("Attempt to modify a free or decaying voice!");
            }
        }
    }
}
