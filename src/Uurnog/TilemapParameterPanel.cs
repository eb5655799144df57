/*
 * Builds and drives edit panels for a TilemapBuilder's exposed parameters. The static Create
 * instantiates a panel prefab under the TilemapSelector, wires in the parameter, selector and
 * builder, lets the subclass fill its controls, and moves the caller's layout cursor down so
 * successive panels stack. The color and float panels validate typed text: an accepted value is
 * written into the exposed parameter, the builder reapplies its parameters and the selector
 * refreshes its preview, while rejected text only shows the invalid indicator.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
    public abstract class TilemapParameterPanelBase : MonoBehaviour
    {
        protected TilemapSelector tilemapSelector;
        protected TilemapBuilder tilemapBuilder;

        protected TilemapBuilder.ExposedParameter exposedParameter;

        /// <summary>
        /// Called by Create after the references are assigned, so implementations can read
        /// exposedParameter.
        /// </summary>
        protected abstract void Initialize();

        /// <summary>
        /// cursor is a layout position in the selector's local space, passed by reference so the
        /// caller's value advances past each created panel.
        /// </summary>
        public static TilemapParameterPanelBase Create(TilemapParameterPanelBase prefab, TilemapSelector tilemapSelector, TilemapBuilder tilemapBuilder, TilemapBuilder.ExposedParameter exposedParameter, ref Vector2 cursor)
        {
            TilemapParameterPanelBase instance = Instantiate(prefab);
            instance.name = exposedParameter.label;
            instance.transform.SetParent(tilemapSelector.transform);
            instance.transform.localScale    = Vector3.one;
            instance.transform.localPosition = cursor;
            instance.exposedParameter = exposedParameter;
            instance.tilemapSelector = tilemapSelector;
            instance.tilemapBuilder = tilemapBuilder;
            instance.Initialize();

            // The cursor moves down by the panel height plus a 2-unit gap: a 30-high panel placed
            // at y 0 leaves the cursor at -32 for the next one.
            cursor.y -= instance.GetComponent<RectTransform>().rect.height;
            cursor.y -= 2f;

            return instance;
        }
    }

    public class TilemapColorPanel : TilemapParameterPanelBase
    {
        public Text titleDisplay;
        public InputField inputField;
        public GameObject invalidIndicator;
        public Image colorPreview;

        protected override void Initialize()
        {
            this.titleDisplay.text = exposedParameter.label;
            Color32 value = exposedParameter.colorValue;
            // Formats eight uppercase hex digits as RRGGBBAA, so opaque red (255,0,0,255) shows as
            // FF0000FF, the layout OnInputFieldChanged parses.
            this.inputField.text = value.r.ToString("X2") + value.g.ToString("X2") + value.b.ToString("X2") + value.a.ToString("X2");
        }

        /// <summary>
        /// The indicator is cleared first so it reflects only the current text.
        /// </summary>
        public void OnInputFieldChanged()
        {
            this.invalidIndicator.SetActive(false);

            // Length must be correct
            if (this.inputField.text.Length != 8)
            {
                this.invalidIndicator.SetActive(true);
                return;
            }

            // All regions must be valid
            byte r, g, b, a;

            // The non-short-circuiting &= runs all four parses; HexNumber accepts either letter
            // case, so "80ff00cc" gives (128,255,0,204).
            bool valid = true;
            valid &= byte.TryParse(this.inputField.text.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, null, out r);
            valid &= byte.TryParse(this.inputField.text.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, null, out g);
            valid &= byte.TryParse(this.inputField.text.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, null, out b);
            valid &= byte.TryParse(this.inputField.text.Substring(6, 2), System.Globalization.NumberStyles.HexNumber, null, out a);

            if (!valid)
            {
                this.invalidIndicator.SetActive(true);
                return;
            }

            // The Color32 to Color conversion divides each channel by 255, so 128 becomes about
            // 0.502.
            Color value = new Color32(r, g, b, a);

            exposedParameter.colorValue = value;
            this.colorPreview.color = value;

            this.tilemapBuilder.ApplyExposedParameters();
            this.tilemapSelector.UpdatePreview();
        }
    }

    public class TilemapFloatPanel : TilemapParameterPanelBase
    {
        public Text titleDisplay;
        public InputField inputField;
        public GameObject invalidIndicator;

        protected override void Initialize()
        {
            this.titleDisplay.text = exposedParameter.label;
            // ToString and TryParse both use the current culture, so the shown value parses back
            // in the same format.
            this.inputField.text = exposedParameter.floatValue.ToString();
        }

        public void OnInputFieldChanged()
        {
            this.invalidIndicator.SetActive(false);

            float value = 0f;
            if (!float.TryParse(this.inputField.text, out value))
            {
                this.invalidIndicator.SetActive(true);
                return;
            }

            // The allowed range is inclusive at both ends; a parsed value outside it is rejected
            // without being stored.
            if (value < exposedParameter.floatMinValue || value > exposedParameter.floatMaxValue)
            {
                this.invalidIndicator.SetActive(true);
                return;
            }

            exposedParameter.floatValue = value;

            this.tilemapBuilder.ApplyExposedParameters();
            this.tilemapSelector.UpdatePreview();
        }
    }
}
