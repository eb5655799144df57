/*
 * Shows the credits as a timed series of text pages on a sticker. Initialize reads every credit
 * group from CreditsManager and splits each group into pages of at most maxLines credits, each
 * page headed by the group header. Each page gets a weight that is then rescaled into a display
 * time, so that all pages together last totalTime seconds. Update waits initialDelay, shows the
 * first page, and advances when a page's time is up. After the last page the text is cleared.
 * Attach must set the delay and total time before it calls Initialize, because Initialize reads
 * them.
 */
using DravaVia;
using System.Collections.Generic;
using System.Text;
using Toolbox;
using UnityEngine;

namespace Uurnog
{
	public class CreditsPlayerSticker : StickerBase
	{
		//================================================================================
		// Public
		//--------------------------------------------------------------------------------

		public LocalizedText text;

		//================================================================================
		// Private
		//--------------------------------------------------------------------------------

		private CreditsManager creditsManager;

		/// <summary>
		/// Seconds before the first page appears; if zero, Initialize shows the first page at once.
		/// </summary>
		private float initialDelay;

		private float totalTime;

		/// <summary>
		/// Counts down from initialDelay; Update shows nothing until it reaches zero.
		/// </summary>
		private float initialCountdown;

		/// <summary>
		/// Time spent on the current page. It is reset per page but not after the last page, so a
		/// nonzero value tells OnEnable that playback has started.
		/// </summary>
		private float currentTime;

		/// <summary>
		/// Reused for every page; each new page clears it by setting Length to 0.
		/// </summary>
		StringBuilder sb = new StringBuilder();
		private List<string> creditsStrings = new List<string>();
		private List<float> creditsWeights = new List<float>();

		/// <summary>
		/// When set, re-enabling the sticker after playback has advanced rebuilds the pages and
		/// starts again from the delay.
		/// </summary>
		private bool resetOnEnable;

		//================================================================================
		// Methods
		//--------------------------------------------------------------------------------

		public static CreditsPlayerSticker Attach(SpawnableBase target, float initialDelay, float totalTime, bool restartOnEnable)
		{
			CreditsPlayerSticker sticker = (CreditsPlayerSticker) StickerBase.Attach(DravaVia.Octopus.GetManager<SpawnManager>().creditsPlayerStickerPrefab, target);
			sticker.initialDelay = initialDelay;
			sticker.totalTime = totalTime;
			sticker.resetOnEnable = restartOnEnable;
			sticker.Initialize();
			return sticker;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			if (resetOnEnable && currentTime != 0)
			{
				Initialize();
			}
		}

		private void Initialize()
		{
			// Rebuilds all pages from scratch, so calling it again restarts playback.
			creditsManager = DravaVia.Octopus.GetManager<CreditsManager>();
			creditsStrings.Clear();
			creditsWeights.Clear();
			currentTime = 0f;
			initialCountdown = initialDelay;

			for (int i = 0; i < creditsManager.creditGroups.Length; i++)
			{
				CreditsManager.CreditGroup creditGroup = creditsManager.creditGroups[i];
				int j = 0;
				float weight = 0f;
				if (creditGroup.credits.Length != 0)
				{
					while (true)
					{
						// A new page starts at every multiple of maxLines. For example, with
						// maxLines 3 and 5 credits, the pages hold credits 0–2 and 3–4.
						if (j % creditsManager.maxLines == 0)
						{
							if (j != 0)
							{
								// Closing a full page: strip the "{br}" that was appended after
								// its last credit, then store the page.
								sb.Length -= "{br}".Length;
								creditsStrings.Add(sb.ToString());
								creditsWeights.Add(weight);
							}
							sb.Length = 0;
							sb.Append("{color:0}" + creditGroup.header + "{end color}{br}{br}");
							// Every page, including continuation pages, pays the per-group weight
							// once, plus the per-credit weight for each line.
							weight = creditsManager.timeWeightPerGroup;
						}
						sb.Append(creditGroup.credits[j]);
						weight += creditsManager.timeWeightPerCredit;

						j++;
						// The last credit of a group gets no trailing break and closes the group's
						// final page.
						if (j != creditGroup.credits.Length)
						{
							sb.Append("{br}");
						}
						else
						{
							creditsStrings.Add(sb.ToString());
							creditsWeights.Add(weight);
							break;
						}
					}
				}
			}

			// The weights are normalised into seconds. For example, weights 4 and 2 with totalTime
			// 12 become 8 s and 4 s. With no pages the loop below never runs.
			float totalWeight = 0f;
			for (int i = 0; i < creditsWeights.Count; i++)
			{
				totalWeight += creditsWeights[i];
			}

			for (int i = 0; i < creditsWeights.Count; i++)
			{
				creditsWeights[i] /= totalWeight;
				creditsWeights[i] *= totalTime;
			}

			if (initialDelay == 0)
			{
				RefreshText();
			}
			else
			{
				ClearText();
			}
		}

		protected override void Update()
		{
			base.Update();

			if (creditsStrings.Count == 0)
				return;

			// wait
			if (initialCountdown > 0)
			{
				// Clamped at zero so the exact-zero check below fires.
				initialCountdown = Mathf.Max(initialCountdown - Time.deltaTime, 0f);

				// not waited long enough
				if (initialCountdown != 0f)
				{
					return;
				}
				// The first page appears on the frame the delay ends, and that frame's time
				// already counts toward it.
				RefreshText();
			}

			currentTime += Time.deltaTime;

			// creditsWeights[0] now holds the current page's duration in seconds.
			if (currentTime >= creditsWeights[0])
			{
				creditsStrings.RemoveAt(0);
				creditsWeights.RemoveAt(0);

				// Once the last page is removed, the list is empty and the early return above
				// stops further updates.
				if (creditsStrings.Count == 0)
				{
					ClearText();
				}
				else
				{
					currentTime = 0;
					RefreshText();
				}
			}
		}

		private void RefreshText()
		{
			if (creditsStrings.Count == 0)
			{
				return;
			}
			text.text = creditsStrings[0];
			text.Refresh();
		}

		private void ClearText()
		{
			text.text = "";
			text.Refresh();
		}
    }
}
