/*
 * Shows one language's own name, font and scaled size in a language picker, reading the item's
 * index from the master Text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class LocalizedLanguageOption : LocalizedUIControlBase
	{
		public Text master;

		private Text text;
		private bool initialized;

		protected override void OnRefresh()
		{
			if (!initialized)
			{
				text = GetComponent<Text>();

				initialized = true;
			}

			var languageList = localizationManager.GetLanguageList(true);

			if (!string.IsNullOrEmpty(master.text))
			{
				// master holds an index into the enabled, name-sorted language list.
				var language = languageList[int.Parse(master.text)];

				string t = language.allCaps ? language.name.ToUpper() : language.name;

				if (language.allCaps)
				{
					t = t.Replace("ß", "SS");
					t = t.Replace("ẞ", "SS");
				}

				text.text = t;

				text.font = language.font;
				text.fontSize = Mathf.RoundToInt(master.fontSize * language.sizeMultiplier);
			}
		}
	}
}
