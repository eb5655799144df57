/*
 * Plays a speech clip for a talkable object and frees itself when the clip ends, when the target
 * goes inactive during playback, or when only one of target and entry remains. A voice is busy
 * while target or entry is set; AllocateAndPlay links it to the target, and StopAndRelease unlinks
 * it and calls OnFinishedSpeaking. Entries flagged to play on a significant beat wait until the
 * MusicPlayer reports one and are then scheduled at its beat DSP time.
 */
using Toolbox;
using UnityEngine;

namespace Uurnog
{
    public class TalkVoice : VoiceBase
    {
        public CameraVolumeRolloff.Strength voiceStrength = CameraVolumeRolloff.Strength.Medium;
        private TalkableBase target;
        private AmplitudeTracker.Entry entry;
        private TalkableBase.Category category;
        private AudioSource audioSource;
        private Telravan.MusicPlayer musicPlayer;
        private bool awaitingSignificantBeat;

        protected override void Awake()
        {
            base.Awake();
            audioSource = GetComponent<AudioSource>();
            // The MusicPlayer must be registered before this Awake runs.
            musicPlayer = DravaVia.Octopus.GetManager<Telravan.MusicPlayer>();
        }
        public override bool IsFree()
        {
            return target == null && entry == null;
        }
        public void AllocateAndPlay(TalkableBase target, AmplitudeTracker.Entry entry, TalkableBase.Category category)
        {
            this.entry = entry;
            this.category = category;
            this.target = target;
            target.talkVoice = this;
            transform.SetPositionXY(target.transform.position);
            audioSource.clip = entry.audioClip;
            audioSource.volume = EvaluateRolloff(voiceStrength);
            awaitingSignificantBeat = entry.playOnSignificantBeat;
            if(!entry.playOnSignificantBeat)
            {
                audioSource.Play();
            }
        }
        public void StopAndRelease()
        {
            audioSource.Stop();
            if(target != null)
            {
                target.OnFinishedSpeaking(category);
                target.talkVoice = null;
            }
            target = null;
            entry = null;
            awaitingSignificantBeat = false;
            transform.localPosition = Vector3.zero;
        }
        /// <summary>
        /// Samples the entry at the current playback time, and returns 0 when nothing plays,
        /// including while waiting for the beat.
        /// </summary>
        public float GetAmplitude()
        {
            if(entry == null)
            {
                return 0;
            }
            if(!audioSource.isPlaying)
            {
                return 0;
            }
            return entry.Evaluate(audioSource.time);
        }
        void Update()
        {
            if(target != null && (!target.gameObject.activeInHierarchy && audioSource.isPlaying))
            {
                StopAndRelease();
            }
            if(awaitingSignificantBeat && musicPlayer.significantBeat && target != null && entry != null)
            {
                audioSource.PlayScheduled(musicPlayer.beatDspTime);
                awaitingSignificantBeat = false;
            }
            // A destroyed target reads as null in Unity, which lands here and releases the voice
            // without calling OnFinishedSpeaking.
            if((target == null) ^ (entry == null))
            {
                StopAndRelease();
            }
            if(target == null && entry == null)
            {
                awaitingSignificantBeat = false;
                return;
            }
            transform.SetPositionXY(target.transform.position);
            audioSource.volume = EvaluateRolloff(voiceStrength);
            // Skipped while awaiting the beat, so a clip that has not yet started is not taken for
            // a finished one.
            if(!awaitingSignificantBeat && !audioSource.isPlaying)
            {
                StopAndRelease();
            }
        }
    }
}
