/*
 * Provides the playback buttons and a status line. Initialize caches the managers and sets the
 * slider from the editor time offset, which TimeOffsetChanged writes back. Update rebuilds the
 * status text every frame in one reused StringBuilder. While stopped it shows the adjusted time;
 * while playing it also shows the step, the pattern name and the voice usage.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using DravaVia;
using Uurnog;

namespace Telravan
{
	/// <summary>
	/// General information panel.
	/// </summary>
	public class TopPanel : MonoBehaviour
	{
		public Text infoLabel;
		public Slider timeOffsetSlider;
		private MusicManager musicManager;
		private MusicPlayer musicPlayer;
		private ToneManager toneManager;
		StringBuilder stringBuilder = new StringBuilder();

		public void Initialize()
		{
			musicManager = Octopus.GetManager<MusicManager>();
			musicPlayer = Octopus.GetManager<MusicPlayer>();
			toneManager = Octopus.GetManager<ToneManager>();
			// The slider value is measured in days, so 0.5 stands for twelve hours.
			timeOffsetSlider.value = (float)musicManager.editorTimeOffset.TotalDays;
		}

		public void PlayFromStart()
		{
			musicPlayer.PlayFromStart(false, false);
		}

		public void PlayFromPattern()
		{
			musicPlayer.PlayFromPattern(musicManager.layoutPanel.GetInspectedPattern(), false);
		}

		public void PlayFromPatternRandomStep()
		{
			musicPlayer.PlayFromPattern(musicManager.layoutPanel.GetInspectedPattern(), true);
		}

		public void Stop()
		{
			musicPlayer.Stop();
		}

		public void TimeOffsetChanged()
		{
			musicManager.SetEditorTimeOffset(TimeSpan.FromDays(timeOffsetSlider.value));
		}

		private void Update()
		{
			// Setting Length to zero clears the builder so it can be reused each frame.
			stringBuilder.Length = 0;

			if (!musicPlayer.IsPlaying())
			{
				stringBuilder.Append("Time: ");
				stringBuilder.Append(musicManager.GetDateTimeAdjusted().ToString("HH.mm.ss"));
				stringBuilder.Append("     ");
				stringBuilder.Append("Stopped");
			}
			else
			{
				stringBuilder.Append("Time: ");
				stringBuilder.Append(musicManager.GetDateTimeAdjusted().ToString("HH.mm.ss"));
				stringBuilder.Append("     ");
				stringBuilder.Append("Playing step: ");
				// Padding to ten characters stops the text that follows from shifting as the step
				// gains digits.
				stringBuilder.Append(musicPlayer.GetStep().ToString().PadRight(10));
				stringBuilder.Append(" Pattern: ");
				stringBuilder.Append(musicPlayer.GetPlayingPattern().name);
				stringBuilder.Append("     ");
				stringBuilder.Append(" Voices: ");

				// Allocated voices are zero-padded to the digit count of the total, e.g. 7 of 128
				// shows "007/128".
				int length = toneManager.numberOfVoices.ToString().Length;
				stringBuilder.Append(toneManager.CountAllocatedVoices().ToString().PadLeft(length, '0') + "/" + toneManager.numberOfVoices);
			}

			infoLabel.text = stringBuilder.ToString();
		}
	}
}
