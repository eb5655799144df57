/*
 * Holds a color as text in the form RRGGBBAA and validates it. OnInputFieldChanged shows or hides
 * the invalid indicator and updates the preview swatch. TryParseColor is shared with subclasses,
 * which rely on the indicator state in their Apply methods.
 */
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;
using static Uurnog.ZoneEditor;

namespace Uurnog
{
    public abstract class ZoneColorPanelBase : ZoneParameterPanelBase
    {
        public InputField inputField;
        public GameObject invalidIndicator;
        public Image colorPreview;

        /// <summary>
        /// The indicator is hidden first and shown again only on failure. On failure the preview
        /// keeps the last valid color.
        /// </summary>
        public void OnInputFieldChanged()
        {
            invalidIndicator.SetActive(false);
            if (!TryParseColor(out var color))
            {
                invalidIndicator.SetActive(true);
            }
            else
            {
                colorPreview.color = color;
            }
        }

        protected bool TryParseColor(out Color color)
        {
            color = Color.clear;

            // The text must be exactly eight characters, two hex digits for each of r, g, b and a.
            // On failure, color is left as Color.clear.
            if (inputField.text.Length != 8)
            {
                return false;
            }

            bool success = true;
            // The &= operator does not short-circuit, so all four pairs are parsed even after one
            // fails.
            success &= byte.TryParse(inputField.text.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, null, out var r);
            success &= byte.TryParse(inputField.text.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, null, out var g);
            success &= byte.TryParse(inputField.text.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, null, out var b);
            success &= byte.TryParse(inputField.text.Substring(6, 2), System.Globalization.NumberStyles.HexNumber, null, out var a);

            if (!success)
            {
                return false;
            }

            color = new Color32(r, g, b, a);
            return true;
        }
    }
}
