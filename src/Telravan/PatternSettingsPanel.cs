/*
 * Edits a pattern's name and five integer timing settings. Each LengthInput checks its text field
 * against its minValue to maxValue range and keeps the last valid value. OpenPattern fills the
 * fields while openingPattern is set, so change callbacks raised by setting the text are ignored.
 * After that, every length edit validates all five inputs and writes all five values back to the
 * pattern.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Telravan
{
	/// <summary>
	/// Settings for a pattern.
	/// </summary>
	public class PatternSettingsPanel : MonoBehaviour
	{
		private Pattern openPattern;
		private bool openingPattern;
		public InputField nameField;
		public LengthInput minimumSearchTime;
		public LengthInput minimumPlayTime;
		public LengthInput enterQuantize;
		public LengthInput exitMod;
		public LengthInput exitModOffset;

		[Serializable]
		public class LengthInput
		{
			public RectTransform labelRectTransform;
			public InputField inputField;
			public Image invalidIndicator;
			/// <summary>
			/// Last valid value; invalid text leaves it unchanged.
			/// </summary>
			private int value;
			public int minValue = 1;
			public int maxValue = 512;
			public float labelValidSize = 100;
			public float labelInvalidSize = 75;

			public void Initialize(int value)
			{
				this.value = value;
				inputField.text = value.ToString();
			}

			public void Update()
			{
				int newValue = 0;
				bool uiValid = false;
				// With the default range 1 to 512, "600" or "abc" turns on the invalid indicator
				// and narrows the label to 75, and the value stays at its previous figure.
				if (int.TryParse(inputField.text, out newValue))
				{
					if (newValue >= minValue && newValue <= maxValue)
					{
						uiValid = true;
					}
				}

				if (uiValid)
				{
					invalidIndicator.enabled = false;
					labelRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, labelValidSize);
					value = newValue;
				}
				else
				{
					invalidIndicator.enabled = true;
					labelRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, labelInvalidSize);
				}
			}

			public int GetValue()
			{
				return value;
			}
		}

		public void Initialize()
		{
		}

		public void OpenPattern(Pattern pattern)
		{
			// Setting field text can raise the change callbacks, which this flag tells to skip.
			openingPattern = true;
			openPattern = pattern;
			nameField.text = openPattern.name;
			minimumSearchTime.Initialize(openPattern.minimumSearchTime);
			minimumPlayTime.Initialize(openPattern.minimumPlayTime);
			enterQuantize.Initialize(openPattern.enterQuantize);
			exitMod.Initialize(openPattern.exitMod);
			exitModOffset.Initialize(openPattern.exitModOffset);
			openingPattern = false;
		}

		public void OnNameChanged()
		{
			openPattern.name = nameField.text;
		}

		public void OnLengthInputChanged()
		{
			if (openingPattern)
			{
				return;
			}

			minimumSearchTime.Update();
			minimumPlayTime.Update();
			enterQuantize.Update();
			exitMod.Update();
			exitModOffset.Update();

			// All five values are written back even if only one field changed; an invalid field
			// writes back its last valid value.
			openPattern.minimumSearchTime = minimumSearchTime.GetValue();
			openPattern.minimumPlayTime = minimumPlayTime.GetValue();
			openPattern.enterQuantize = enterQuantize.GetValue();
			openPattern.exitMod = exitMod.GetValue();
			openPattern.exitModOffset = exitModOffset.GetValue();
		}
	}
}
