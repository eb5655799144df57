/*
 * Loads a tab-separated spreadsheet into per-language dictionaries of categorised strings and
 * serves the current language's text, font and layout settings. Initialize reads rows in sheet
 * order. Meta rows declare each column's content type, create a Language per system-language
 * column, and fill in its settings. Category rows open a section in every language, and other rows
 * store one string per language column under that section. Row order matters because the parse
 * helpers share the column-to-language map and the content-type list. Lookups afterwards go
 * through a lazily chosen English language.
 */
using DravaVia;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Uurnog
{
	public class LocalizationManager : OctopusManagerBase
	{
		public class Language
		{
			public string name;
			public SystemLanguage systemLanguage;
			public bool enabled;
			public Font font;
			public bool allCaps;
			public float sizeMultiplier;
			public int frameSize;
			public Dictionary<string, Category> categories = new Dictionary<string, Category>();
		}

		public class Category
		{
			public Dictionary<string, string> entries = new Dictionary<string, string>();
		}

		public TextAsset spreadsheet;

		public List<Font> fonts;

		public bool initialized { get; private set; }

		private Language _language;
		/// <summary>
		/// Content type per column index; column 0 holds the row identifier, so the list starts
		/// with Key and Content Type cells are appended after it.
		/// </summary>
		private List<string> contentTypes = new List<string>() { "Key" };
		/// <summary>
		/// Column index to language, filled by System Language rows and read by every later
		/// language meta row and entry row.
		/// </summary>
		private Dictionary<int, SystemLanguage> systemLanguageByColumn = new Dictionary<int, SystemLanguage>();
		private Dictionary<SystemLanguage, Language> languages = new Dictionary<SystemLanguage, Language>();
		private List<Language> enabledLanguageList;
		private List<Language> languageList = new List<Language>();

		private Language language
		{
			get
			{
				// Chosen on first use as the first English language; First throws if the sheet had
				// no English column.
				if (_language == null)
				{
					_language = languageList.First(l => l.systemLanguage == SystemLanguage.English);
				}

				return _language;
			}
		}

		public void Initialize()
		{
			using (var sr = new System.IO.StringReader(spreadsheet.text))
			{
				string currentCategory = string.Empty;

				while (true)
				{
					var line = sr.ReadLine();

					if (line == null)
					{
						break;
					}

					var items = line.Split('\t');
					
					// Rows with fewer than two cells or a blank first cell carry no data and are
					// skipped.
					if (items.Length <= 1)
					{
						continue;
					}

					var identifier = items[0].Trim();

					if (identifier == string.Empty)
					{
						continue;
					}

					if (identifier.StartsWith("Meta:"))
					{
						switch (identifier)
						{
							case "":
								break;
							case "Meta: Content Type":
								// Must come before the language meta rows, since ParseLanguageItem
								// checks contentTypes for each column it visits.
								for (int i = 1; i < items.Length; i++)
								{
									if (items[i].Trim() != string.Empty)
									{
										contentTypes.Add(items[i].Trim());
									}
								}

								break;
							case "Meta: System Language":
								// Must precede the other language meta rows, which find their
								// language through systemLanguageByColumn.
								ParseLanguageItem(ParseSystemLanguage, items);

								break;
							case "Meta: Language Name":
								ParseLanguageItem(ParseLanguageName, items);

								break;
							case "Meta: All-Caps":
								ParseLanguageItem(ParseAllCaps, items);

								break;
							case "Meta: Enabled":
								ParseLanguageItem(ParseEnabled, items);

								break;
							case "Meta: Font":
								ParseLanguageItem(ParseFont, items);

								break;
							case "Meta: Size Multiplier":
								ParseLanguageItem(ParseSizeMultiplier, items);

								break;
							case "Meta: Frame Size":
								ParseLanguageItem(ParseFrameSize, items);

								break;
						}
					}
					else if (identifier.StartsWith("Category:"))
					{
						// The section is added to each language known so far, so categories must
						// follow the System Language row; a repeated category name throws in
						// Dictionary.Add.
						currentCategory = identifier.Substring("Category:".Length).Trim();

						foreach (var l in languageList)
						{
							l.categories.Add(currentCategory, new Category());
						}
					}
					else
					{
						// Each Language column stores its trimmed cell under the identifier in the
						// current category; the row needs a cell for every content-type column,
						// and a repeated identifier in one category throws.
						for (int i = 0; i < contentTypes.Count; i++)
						{
							switch (contentTypes[i])
							{
								case "Language":
									languages[systemLanguageByColumn[i]].categories[currentCategory].entries.Add(identifier, items[i].Trim());

									break;
							}
						}
					}
				}
			}

			// Sorted by display name; LocalizedLanguageOption indexes into the enabled list, so
			// its order follows this sort.
			languageList = languageList.OrderBy(l => l.name).ToList();
			enabledLanguageList = languageList.Where(l => l.enabled).ToList();

			initialized = true;
		}

		private void ParseLanguageItem(Action<string, int> method, string[] items)
		{
			for (int i = 1; i < items.Length; i++)
			{
				// Only non-empty Language cells are passed on with their column, e.g. content
				// types Key, Language, Language and cells Meta: Enabled, TRUE, blank call
				// method("TRUE", 1) only.
				if (contentTypes[i] == "Language" && items[i].Trim() != string.Empty)
				{
					method(items[i].Trim(), i);
				}
			}
		}

		private void ParseSystemLanguage(string item, int column)
		{
			// Enum.Parse needs an exact SystemLanguage name and throws otherwise; the same
			// language in two columns throws on Add.
			var sysLang = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), item);

			systemLanguageByColumn.Add(column, sysLang);

			var newLanguage = new Language();

			newLanguage.systemLanguage = sysLang;

			languages.Add(sysLang, newLanguage);
			languageList.Add(newLanguage);
		}

		private void ParseLanguageName(string item, int column)
		{
			var sysLang = systemLanguageByColumn[column];
			languages[sysLang].name = item;
		}

		private void ParseAllCaps(string item, int column)
		{
			var sysLang = systemLanguageByColumn[column];
			// Only the exact text TRUE sets the flag; lower-case true or anything else leaves it
			// false.
			languages[sysLang].allCaps = item == "TRUE";
		}

		private void ParseEnabled(string item, int column)
		{
			var sysLang = systemLanguageByColumn[column];
			languages[sysLang].enabled = item == "TRUE";
		}

		private void ParseFont(string item, int column)
		{
			var sysLang = systemLanguageByColumn[column];
			// Matched by asset name against fonts; no match stores null.
			languages[sysLang].font = fonts.Find(f => f.name == item);
		}

		private void ParseSizeMultiplier(string item, int column)
		{
			var sysLang = systemLanguageByColumn[column];
			// Parsed with the current culture; a language without this row keeps 0.
			languages[sysLang].sizeMultiplier = float.Parse(item);
		}

		private void ParseFrameSize(string item, int column)
		{
			var sysLang = systemLanguageByColumn[column];
			languages[sysLang].frameSize = int.Parse(item);
		}

		public string GetLocalizedLanguageName()
		{
			return language.name;
		}

		public Font GetFont()
		{
			return language.font;
		}

		public bool TryGetText(string category, string identifier, out string text)
		{
			text = null;

			// Missing category or identifier returns false with text null, leaving the placeholder
			// to the caller.
			if (!language.categories.ContainsKey(category))
			{
				return false;
			}

			if (!language.categories[category].entries.ContainsKey(identifier))
			{
				return false;
			}

			text = language.categories[category].entries[identifier];

			return true;
		}

		public List<Language> GetLanguageList(bool enabledOnly)
		{
			// Returns the stored lists themselves; the enabled list is null until Initialize
			// finishes.
			return enabledOnly ? enabledLanguageList : languageList;
		}

		public bool IsAllCaps()
		{
			return language.allCaps;
		}

		public float GetSizeMultiplier()
		{
			return language.sizeMultiplier;
		}

		public int GetFrameSize()
		{
			return language.frameSize;
		}

		public SystemLanguage GetPreferedOrEnglish(SystemLanguage preferedLanguage)
		{
			var exists = enabledLanguageList.FirstOrDefault(l => l.systemLanguage == preferedLanguage);

			// Preferred language when an enabled language has it, otherwise English, e.g. a
			// disabled French column gives English.
			return exists == null ? languages[SystemLanguage.English].systemLanguage : languages[preferedLanguage].systemLanguage;
		}
	}
}
