/*
 * Colors the border each frame: notPlaying while the player is stopped, playingCurrentPattern when
 * the playing pattern is the one inspected in the layout panel, and playingOtherPattern when a
 * different pattern is playing.
 */
using UnityEngine;
using UnityEngine.UI;
using DravaVia;

namespace Telravan
{
	/// <summary>
	/// Color border identifying playing status.
	/// </summary>
	public class PlayStatusBorder : MonoBehaviour
	{
		private MusicPlayer musicPlayer;
		private MusicManager musicManager;
		private Image image;
		public Color notPlaying = Color.clear;
		/// <summary>
		/// Distinguishes hearing the pattern being edited from hearing another pattern.
		/// </summary>
		public Color playingCurrentPattern = new Color(0.2f, 0.6f, 1f, 0.5f);
		public Color playingOtherPattern = new Color(0.9f, 0.14f, 0.32f, 1f);

		private void Awake()
		{
			musicPlayer = Octopus.GetManager<MusicPlayer>();
			musicManager = Octopus.GetManager<MusicManager>();
			image = GetComponent<Image>();
		}

		private void Update()
		{
			if (!musicPlayer.IsPlaying())
			{
				image.color = notPlaying;
			}
			else
			{
				if (musicPlayer.GetPlayingPattern() == musicManager.layoutPanel.GetInspectedPattern())
				{
					image.color = playingCurrentPattern;
				}
				else
				{
					image.color = playingOtherPattern;
				}
			}

		}
	}
}
