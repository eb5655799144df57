/*
 * Builds a Text's content from a template with embedded tags. Localized lookups, tutorial strings
 * and value slots are expanded repeatedly until none remain, then the language name, colours, line
 * breaks and one gamepad tag are handled. The result goes either to page Texts, split on page
 * markers, or to a single Text, with the language's font, size and all-caps rule applied. A valid
 * gamepad tag picks a mesh from the tutorial manager, shifts the text and toggles two object
 * lists.
 */
using DravaVia;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class LocalizedText : LocalizedUIControlBase
	{
		public bool ignoreAllCaps;

		public Text[] pages;
		public bool changeFont = true;
		public bool changeSize = true;
		/// <summary>
		/// -1 marks that the base font size has not yet been read.
		/// </summary>
		private int orignalFontSize = -1;

		public string text;
		public string[] stringValues;
		public Color[] colors;

		public GameObject[] enableIfGamepad;
		public GameObject[] disableIfGamepad;

		public MeshFilter gamepadMeshFilter;

		public Vector2 moveTextIfGamepad;

		private bool originIsSet;
		/// <summary>
		/// Position before any gamepad offset, read once so repeated toggling does not drift.
		/// </summary>
		private Vector2 origin;

		private Text _textComponent;
		private Text textComponent
		{
			get
			{
				if (_textComponent == null)
				{
					_textComponent = GetComponent<Text>();
				}

				return _textComponent;
			}
		}

		private TutorialManagerBase _tutorialManager;
		private TutorialManagerBase tutorialManager
		{
			get
			{
				if (_tutorialManager == null)
				{
					_tutorialManager = Octopus.GetManager<TutorialManagerBase>();
				}

				return _tutorialManager;
			}
		}

		/// <summary>
		/// Lazy match stops at the first closing brace, so each tag's argument ends at its own
		/// brace.
		/// </summary>
		private Regex localizedRegex = new Regex(@"\{localized\:(.*?)\}");
		private Regex valueRegex = new Regex(@"\{value\:(.*?)\}");
		private Regex colorRegex = new Regex(@"\{color\:(.*?)\}");
		
		private Regex tutorialRegex = new Regex(@"\{tutorial\:(.*?)\}");
		private Regex gamepadRegex = new Regex(@"\{gamepad\:(.*?),(.*?)\}");

		protected override void OnRefresh()
		{
			if (!originIsSet && moveTextIfGamepad != Vector2.zero && textComponent != null)
			{
				origin = textComponent.rectTransform.anchoredPosition;
				originIsSet = true;
			}

			if (orignalFontSize == -1)
			{
				if (pages != null && pages.Length > 0)
				{
					orignalFontSize = pages[0].fontSize;
				}
				else
				{
					orignalFontSize = textComponent.fontSize;
				}
			}

			string t = text;

			// Template newlines are dropped; breaks come from br and page markers instead.
			t = Regex.Replace(t, "\n", string.Empty).Trim();

			// An empty template clears the text and returns before font, size and gamepad state
			// are touched.
			if (t == string.Empty)
			{
				if (pages != null && pages.Length > 0)
				{
					for (int i = 0; i < pages.Length; i++)
					{
						pages[i].text = string.Empty;
					}
				}
				else
				{
					textComponent.text = string.Empty;
				}

				return;
			}

			// Repeats because expanded strings may contain further tags, e.g. a value holding
			// {localized:UI/Ok} resolves on the next pass; a string that expands into itself keeps
			// this looping.
			while (localizedRegex.IsMatch(t) || tutorialRegex.IsMatch(t) || valueRegex.IsMatch(t))
			{
				t = localizedRegex.Replace(t, m =>
				{
					if (m.Groups.Count < 2)
					{
						return "[Parse Error]";
					}

					var item = m.Groups[1].Value.Split('/');
					if (item.Length != 2)
					{
						return "[Parse Error]";
					}

					// A key without exactly one slash gives Parse Error; an absent entry gives
					// Item Not Found.
					if (localizationManager.TryGetText(item[0], item[1], out string text))
					{
						return text;
					}
					else
					{
						return "[Item Not Found]";
					}
				});

				t = tutorialRegex.Replace(t, m =>
				{
					if (m.Groups.Count < 2)
					{
						return "[Parse Error]";
					}

					if (!int.TryParse(m.Groups[1].Value, out int id))
					{
						return "[Parse Error]";
					}
					
					// id must index the Instruction enum's values, e.g. with 5 values, 5 gives Out
					// of Range.
					if (id < 0 || id >= Enum.GetValues(typeof(TutorialManagerBase.Instruction)).Length)
					{
						return "[Out of Range]";
					}

					return tutorialManager.GetControllerTutorial((TutorialManagerBase.Instruction)id);
				});

				t = valueRegex.Replace(t, m =>
				{
					if (m.Groups.Count < 2)
					{
						return "[Parse Error]";
					}

					if (!int.TryParse(m.Groups[1].Value, out int id))
					{
						return "[Parse Error]";
					}

					if (id < 0 || id >= stringValues.Length)
					{
						return "[Out of Range]";
					}

					return stringValues[id];
				});
			}

			t = Regex.Replace(t, @"\{localized language name\}", localizationManager.GetLocalizedLanguageName());

			t = colorRegex.Replace(t, m =>
			{
				if (m.Groups.Count < 2)
				{
					return "[Parse Error]";
				}

				if (!int.TryParse(m.Groups[1].Value, out int id))
				{
					return "[Parse Error]";
				}

				if (id < 0 || id >= colors.Length)
				{
					return "[Out of Range]";
				}

				// Emits a rich-text colour open tag; the end color tag below closes it.
				return "<color=" + ColorTools.Color32ToString(colors[id]) + ">";
			});

			t = Regex.Replace(t, @"\{end color\}", @"</color>");

			// Whitespace around each br marker is trimmed and the parts are joined with newlines.
			var paragraphs = t.Split(new[] { "{br}" }, StringSplitOptions.None);

			for (int i = 0; i < paragraphs.Length; i++)
			{
				var item = paragraphs[i];
				item = item.Trim();

				paragraphs[i] = item;
			}

			t = string.Join("\n", paragraphs);

			bool isGamepad = false;
			int gamepadEnum = 0;

			bool directional = false;

			if (gamepadRegex.IsMatch(t))
			{
				if (isGamepad)
				{
					t += "[Too Many Gamepad Tags]";
				}
				else
				{
					// Only the first gamepad tag is read, though all are removed below; context
					// must be Button or Directional and the number must index that enum.
					var matches = gamepadRegex.Match(t);
					if (matches.Groups.Count < 3)
					{
						t += "[Parse Error]";
					}
					else
					{
						var context = matches.Groups[1].Value;
						if (context != "Button" && context != "Directional")
						{
							t += "[Invalid Context]";
						}
						else
						{
							directional = context == "Directional";

							if (!int.TryParse(matches.Groups[2].Value, out gamepadEnum))
							{
								t += "[Parse Error]";
							}
							else
							{
								if (gamepadEnum < 0 || gamepadEnum >= Enum.GetValues(directional ? typeof(JoystickDirectional) : typeof(JoystickButton)).Length)
								{
									t += "[Out of Range]";
								}
								else
								{
									isGamepad = true;
								}
							}
						}
					}
				}

				t = gamepadRegex.Replace(t, string.Empty);
			}

			if (pages != null && pages.Length > 0)
			{
				// Part i goes to page i; pages past the last part are cleared, and extra parts are
				// not shown.
				var splited = t.Split(new[] { "{page}" }, StringSplitOptions.None);
				for (int i = 0; i < pages.Length; i++)
				{
					if (changeFont)
					{
						pages[i].font = localizationManager.GetFont();
					}

					if (i >= splited.Length)
					{
						pages[i].text = string.Empty;
					}
					else
					{
						if (localizationManager.IsAllCaps() && !ignoreAllCaps)
						{
							splited[i] = splited[i].ToUpper();

							splited[i] = splited[i].Replace("ß", "SS");
							splited[i] = splited[i].Replace("ẞ", "SS");
						}

						pages[i].text = splited[i].Trim();
					}
				}
			}

			if (pages == null || pages.Length <= 0)
			{
				if (changeFont)
				{
					textComponent.font = localizationManager.GetFont();
				}
				if (changeSize)
				{
					// Scaled from the first-read size, e.g. 30 times 0.8 gives 24; best fit is
					// capped at that size.
					textComponent.fontSize = Mathf.RoundToInt(orignalFontSize * localizationManager.GetSizeMultiplier());

					if (textComponent.resizeTextForBestFit)
					{
						textComponent.resizeTextMaxSize = textComponent.fontSize;
					}
				}

				// With a single Text, each page marker becomes a blank line.
				t = Regex.Replace(t, @"\{page\}", "\n\n");

				if (localizationManager.IsAllCaps() && !ignoreAllCaps)
				{
					// After upper-casing, lower and capital sharp s are written as SS.
					t = t.ToUpper();

					t = t.Replace("ß", "SS");
					t = t.Replace("ẞ", "SS");
				}

				textComponent.text = t.Trim();
			}

			if (isGamepad)
			{
				if (gamepadMeshFilter != null)
				{
					var thisList = directional ? tutorialManager.joystickDirectionalMeshes : tutorialManager.joystickButtonMeshes;
					// gamepadEnum was checked against the enum for this context and indexes its
					// mesh list.
					gamepadMeshFilter.sharedMesh = thisList[gamepadEnum];
				}

				if (moveTextIfGamepad != Vector2.zero && textComponent != null)
				{
					textComponent.rectTransform.anchoredPosition = origin + moveTextIfGamepad;
				}
			}
			else
			{
				if (moveTextIfGamepad != Vector2.zero && textComponent != null)
				{
					textComponent.rectTransform.anchoredPosition = origin;
				}
			}

			// Objects follow isGamepad, so an invalid or absent gamepad tag counts as no gamepad.
			if (enableIfGamepad != null)
			{
				foreach (var item in enableIfGamepad)
				{
					item.SetActive(isGamepad);
				}
			}
			if (disableIfGamepad != null)
			{
				foreach (var item in disableIfGamepad)
				{
					item.SetActive(!isGamepad);
				}
			}
		}
	}
}
