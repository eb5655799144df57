/*
 * Plays one non-looping clip on the required AudioSource and reports playback state and sample
 * position. Every public method fetches the AudioSource lazily because OnAwake does nothing, so
 * any method may be called first.
 */
using UnityEngine;
using DravaVia;

namespace Uurnog
{
	[RequireComponent(typeof(AudioSource))]
	public class CrabManager : OctopusManagerBase
	{
		AudioSource audioSource;

		public override void OnAwake ()
		{
		}

		public enum PlayMode
		{
			Source,
			Destination
		}

		PlayMode playMode;

		/// <summary>
		/// Added to the source's sample position in GetSamplePosition, shifting the reported
		/// position by a fixed number of samples.
		/// </summary>
		int offset;

		public void Play (AudioClip clip, PlayMode playMode, int offset)
		{
			if (audioSource == null) audioSource = GetComponent<AudioSource> ();
			this.playMode = playMode;
			this.offset = offset;
			audioSource.playOnAwake = false;
			audioSource.loop = false;
			audioSource.clip = clip;
			audioSource.Play();
		}

		public void Stop ()
		{
			if (audioSource == null) audioSource = GetComponent<AudioSource> ();
			audioSource.Stop ();
		}

		public bool IsPlaying (out PlayMode playMode)
		{
			// Defaults to Source so the out value is defined when nothing is playing; the stored
			// mode is reported only during playback.
			playMode = PlayMode.Source;
			if (audioSource == null) audioSource = GetComponent<AudioSource> ();
			if (!audioSource.isPlaying) return false;
			playMode = this.playMode;
			return true;
		}

		public int GetSamplePosition ()
		{
			if (audioSource == null) audioSource = GetComponent<AudioSource> ();
			return audioSource.timeSamples + offset;
		}
	}
}
