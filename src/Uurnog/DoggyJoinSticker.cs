/*
 * Counts down while a leashed Doggy can join as a second player, showing shrinking arrow bars on
 * both sides of a tutorial prompt. Pressing jump during the countdown turns on player-2 mode. If
 * the countdown runs out, player-2 mode is turned off. If the leash comes off, the sticker simply
 * removes itself. The text is also rebuilt whenever tutorial instructions change. OnDestroy
 * unsubscribes from that event and drops the leash unless player 2 has joined.
 */
using DravaVia;
using System.Text;
using Toolbox;
using UnityEngine;

namespace Uurnog
{
	public class DoggyJoinSticker : StickerBase
	{
		//================================================================================
		// Public
		//--------------------------------------------------------------------------------

		public float startCountdownValue = 8f;

		private float countdown;

		public float countdownSpeed = 1f;

		public Color progressColorA;

		public Color progressColorB;

		/// <summary>
		/// The last whole-second value shown, so the bars are rebuilt only when the ceiling of
		/// countdown changes.
		/// </summary>
		private int lastValue;

		private Doggy doggy;

		public LocalizedText text;

		private TutorialManagerBase tutorialManager;

		//================================================================================
		// Methods
		//--------------------------------------------------------------------------------

		public static DoggyJoinSticker Attach(Doggy doggy, Vector2 offset)
		{
			DoggyJoinSticker sticker = (DoggyJoinSticker) StickerBase.Attach(DravaVia.Octopus.GetManager<SpawnManager>().doggyJoinSticker, doggy, offset);
			sticker.doggy = doggy;
			sticker.countdown = sticker.startCountdownValue;

			sticker.tutorialManager = DravaVia.Octopus.GetManager<TutorialManagerBase>();
			// OnDestroy removes this handler again.
			sticker.tutorialManager.onTutorialInstructionsChanged += sticker.RefreshText;
			sticker.RefreshText();

			return sticker;
		}

		protected override void Update()
		{
			base.Update();

			if (doggy == null)
			{
				return;
			}

			if (!doggy.IsLeashAttached())
			{
				DetachAndDestroy();
				return;
			}

			if (countdown > 0)
			{
				// The dog's jump during the countdown joins the second player; the leash stays.
				if (DravaVia.Octopus.GetManager<DoggyInputManagerBase>().PressedJump())
				{
					doggy.SetPlayer2Mode(true, true);
					DetachAndDestroy();
					return;
				}

				// For example, a countdown of 3.2 shows 4 arrows per side until it drops to 3.0.
				int newValue = Mathf.CeilToInt(countdown);
				if (lastValue != newValue)
				{
					RefreshText();
				}
				lastValue = newValue;

				// Clamped at zero, so the else branch runs on the next frame after expiry.
				countdown = Mathf.Max(countdown - Time.deltaTime * countdownSpeed, 0f);
			}
			else
			{
				doggy.SetPlayer2Mode(false, true);
				DetachAndDestroy();
			}
		}

		private void OnDestroy()
		{
			tutorialManager.onTutorialInstructionsChanged -= RefreshText;

			if (doggy != null && !doggy.player2joined)
				doggy.DetachLeash();
		}

		private void RefreshText()
		{
			text.stringValues[0] = GetBar(false) + " ";
			text.stringValues[1] = " " + GetBar(true);
			text.stringValues[2] = "{tutorial:10}";
			text.Refresh();
		}

		private string GetBar(bool right)
		{
			// make bar
			StringBuilder sb = new StringBuilder();
			// One arrow per remaining whole second. Arrow i uses colour t = i / (ceil(start) - 1),
			// so with start 8 the arrows run from colour A (t 0) to colour B (t 1).
			for (int i = 0; i < Mathf.CeilToInt(countdown); i++)
			{
				float t = i / (Mathf.Ceil(startCountdownValue) - 1f);
				Color32 color = Color.Lerp(progressColorA, progressColorB, t);
				// The left bar prepends and the right bar appends, so arrow 0 (colour A) sits next
				// to the text on both sides and the outer colour-B arrows disappear first.
				sb.Insert(right ? sb.Length : 0, "<color=" + ColorTools.Color32ToString(color) + ">" + (right ? "<" : ">") + "</color>");
			}
			return sb.ToString();
		}
    }
}
