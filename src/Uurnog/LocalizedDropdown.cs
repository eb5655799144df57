/*
 * Localizes a Dropdown on each refresh: option keys in category/identifier form are looked up
 * through the localization manager, and every Text under the dropdown gets the current font and a
 * scaled size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class LocalizedDropdown : LocalizedUIControlBase
	{
		public bool applyFontOnly;
		public Text label;
		public Text templateLabel;

		private float fontSize;
		private float itemFontSize;

		public string[] options;

		private bool initialized;
		private Dropdown dropdown;

		protected override void OnRefresh()
		{
			// Base sizes are read once, so later refreshes scale from the original sizes instead
			// of compounding.
			if (!initialized)
			{
				dropdown = GetComponent<Dropdown>();

				fontSize = label.fontSize;
				itemFontSize = templateLabel.fontSize;

				initialized = true;
			}

			if (!applyFontOnly)
			{
				// Matches the option count to options so indexes line up; skipped when only fonts
				// are applied.
				while (dropdown.options.Count < options.Length)
				{
					dropdown.options.Add(new Dropdown.OptionData());
				}

				while (dropdown.options.Count > options.Length)
				{
					dropdown.options.RemoveAt(dropdown.options.Count - 1);
				}
			}

			if (!applyFontOnly)
			{
				for (int i = 0; i < options.Length; i++)
				{
					var item = options[i].Split('/');
					// Each key must split on slash into exactly two parts, category then
					// identifier.
					if (item.Length != 2)
					{
						dropdown.options[i].text = "[Parse Error]";
						continue;
					}

					if (localizationManager.TryGetText(item[0], item[1], out string text))
					{
						dropdown.options[i].text = text;
					}
					else
					{
						dropdown.options[i].text = "[Item Not Found]";
					}

					if (localizationManager.IsAllCaps())
					{
						dropdown.options[i].text = dropdown.options[i].text.ToUpper();

						dropdown.options[i].text = dropdown.options[i].text.Replace("ß", "SS");
						dropdown.options[i].text = dropdown.options[i].text.Replace("ẞ", "SS");
					}
				}
			}

			for (int i = 0; i < dropdown.options.Count; i++)
			{
				Text[] allText = dropdown.GetComponentsInChildren<Text>(true);
				for (int j = 0; j < allText.Length; j++)
				{
					allText[j].font = localizationManager.GetFont();

					if (allText[j] == label)
					{
						// The label scales from its own base size, other Texts from the template
						// size, e.g. 20 with multiplier 1.2 gives 24.
						allText[j].fontSize = Mathf.RoundToInt(fontSize * localizationManager.GetSizeMultiplier());
					}
					else
					{
						allText[j].fontSize = Mathf.RoundToInt(itemFontSize * localizationManager.GetSizeMultiplier());
					}
				}
			}

			dropdown.RefreshShownValue();
		}
	}
}
