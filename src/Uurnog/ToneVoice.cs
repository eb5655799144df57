/*
 * A pooled voice that plays one clip through a left and a right AudioSource with scheduled start,
 * fade-in, fade-out, panning, detune and phase offsets. A caller claims it with Take and starts it
 * with SchedulePlay, then ends it at once with ReleaseVoice or with ReleaseAndDecay, after which
 * Update fades it out and frees it. Methods that change playback throw on a free or decaying
 * voice.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Uurnog {
	public class ToneVoice : VoiceBase {
		#pragma warning disable 0108
		public AudioSource leftSource, rightSource;
		#pragma warning restore 0108

		private bool isFree = true;
		private ToneManager toneManager;

		private bool hasScheduledAttack;
		private double scheduledAttack;
		private float attackLength;

		private bool hasScheduledDecay;
		private double scheduledDecay;
		private float decayLength;

		private float leftVolume = 1f, rightVolume = 1f;
		private float decayT = 1f;

		protected override void Awake() {
			base.Awake();
			toneManager = DravaVia.Octopus.GetManager<ToneManager>();
		}

		public ToneVoice Take() {
			if( !isFree )
			{
				throw new System.InvalidOperationException( "Take() was called on an allocated voice!" );
			}
			isFree = false;
			return this;
		}

		public void SchedulePlay( AudioClip audioClip, int mixerGroup, double dspTime, bool loop, float volume = 1f, float panning = 0f, float pitch = 1f, float attackLength = 0f, float phase = 0f, float stereoSeparation = 0f, float balance = 0f, float stereoOffset = 0f, float unison = 0f, float decayLength = 0f ) {
			ThrowErrorIfFreeOrDecaying();
			leftSource.Stop();
			rightSource.Stop();

			rightSource.outputAudioMixerGroup = leftSource.outputAudioMixerGroup = toneManager.mixerGroups[mixerGroup];

			leftVolume = volume;
			rightVolume = volume;

			// Balance only applies with stereo separation and attenuates the opposite side:
			// balance 0.25 leaves the left at 75% and the right full.
			if( stereoSeparation != 0f )
			{
				if( balance > 0f )
				{
					leftVolume *= 1f - balance;
				}
				if( balance < 0f )
				{
					rightVolume *= 1f + balance;
				}
			}

			// With an attack, both sources start silent and Update ramps them toward the stored
			// volumes.
			hasScheduledAttack = attackLength != 0f;
			if( !hasScheduledAttack )
			{
				leftSource.volume = leftVolume;
				rightSource.volume = rightVolume;
			}
			else
			{
				leftSource.volume = rightSource.volume = 0f;
				this.attackLength = attackLength;
				scheduledAttack = dspTime;
			}

			this.decayLength = decayLength;
			hasScheduledDecay = false;
			decayT = 1;

			// Unison detunes the sides in opposite directions by that many semitones; unison 1
			// multiplies the left pitch by 2^(-1/12) and the right by 2^(1/12).
			leftSource.pitch = pitch * Mathf.Pow( 2f, -unison / 12f );
			rightSource.pitch = pitch * Mathf.Pow( 2f, unison / 12f );

			leftSource.loop = rightSource.loop = loop;

			leftSource.panStereo = -stereoSeparation;
			rightSource.panStereo = +stereoSeparation;

			leftSource.clip = rightSource.clip = audioClip;

			// stereoOffset is a fraction of clip length that starts one side later in the clip;
			// 0.1 on a 2 s clip starts the right source 0.2 s in.
			leftSource.time = stereoOffset < 0f ? -stereoOffset * audioClip.length : 0f;
			rightSource.time = stereoOffset > 0f ? stereoOffset * audioClip.length : 0f;

			//implement phase offset
			if( loop )
			{
				leftSource.time = ( leftSource.time + phase * audioClip.length ) % audioClip.length;
				rightSource.time = ( rightSource.time + phase * audioClip.length ) % audioClip.length;
			}
			else
			{
				leftSource.time += phase * audioClip.length;
				rightSource.time += phase * audioClip.length;
			}

			leftSource.panStereo = Mathf.Clamp( leftSource.panStereo + panning, -1f, +1f );
			rightSource.panStereo = Mathf.Clamp( rightSource.panStereo + panning, -1f, +1f );

			// A non-looping start time at or past the clip end leaves nothing to play, so the
			// source is not scheduled.
			if( loop || leftSource.time < audioClip.length )
			{
				leftSource.PlayScheduled( dspTime );
			}

			// Otherwise only the left source sounds; a stereo offset alone does not start the
			// right.
			if( stereoSeparation != 0f || unison != 0f )
			{
				if( loop || rightSource.time < audioClip.length )
				{
					rightSource.PlayScheduled( dspTime );
				}
			}
		}

		private void Update() {
			// hasScheduledAttack stays set after the ramp ends, so Update keeps running and the
			// clamp holds the factor at 1.
			if( isFree || !( hasScheduledAttack || hasScheduledDecay ) )
			{
				return;
			}

			if( hasScheduledDecay && !leftSource.isPlaying && !rightSource.isPlaying )
			{
				Release();
				return;
			}

			double dspTime = toneManager.GetAccurateDspTime();
			float mul = 1f;

			//handle attack
			if( hasScheduledAttack && attackLength != 0f )
			{
				// Example: attack 0.5 s scheduled at 10.0; at DSP time 10.25 the factor is 0.5.
				mul *= Mathf.Clamp01( (float)Toolbox.MathTools.Remap( dspTime, scheduledAttack, scheduledAttack + attackLength, 0, 1 ) );
			}

			//handle decay
			if( hasScheduledDecay && dspTime >= scheduledDecay )
			{
				if( decayLength == 0f )
				{
					decayT = 0f;
					mul = 0f;
				}
				else
				{
					// Decay advances by frame time, falling linearly from 1; a decayLength of 0.5
					// lowers it by 2 per second.
					decayT = Mathf.Max( decayT - 1f / decayLength * Time.deltaTime, 0f );
					mul *= decayT;
				}
			}

			//set volumes
			leftSource.volume = leftVolume * mul;
			rightSource.volume = rightVolume * mul;

			if( hasScheduledDecay && decayT == 0f )
			{
				Release();
			}
		}

		private void Release() {
			leftSource.Stop();
			rightSource.Stop();
			hasScheduledAttack = false;
			hasScheduledDecay = false;
			isFree = true;
		}

		public void ReleaseVoice() {
			ThrowErrorIfFreeOrDecaying();
			Release();
		}

		public void ReleaseAndDecay( double dspTime ) {
			ThrowErrorIfFreeOrDecaying();
			hasScheduledDecay = true;
			scheduledDecay = dspTime;
		}

		public override bool IsFree() {
			return isFree;
		}

		public void ThrowErrorIfFreeOrDecaying() {
			if( isFree || hasScheduledDecay )
			{
				throw new System.InvalidOperationException( "Attempt to modify a free or decaying voice!" );
			}
		}

		/// <summary>
		/// Can only shorten the decay; allowForFreeVoices skips the free-or-decaying check.
		/// </summary>
		public void LimitDecay( bool allowForFreeVoices, float limit ) {
			if( !allowForFreeVoices )
			{
				ThrowErrorIfFreeOrDecaying();
			}
			decayLength = Mathf.Min( decayLength, limit );
		}

	}
}
