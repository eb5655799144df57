/*
 * Shows one element of an integer array setting as a row with a value box and a modulator box, and
 * writes valid edits back into the shared IntArrayField arrays at this row's index. A hidden
 * template calls CreateCopy once per element, and that clones the template, places the clone and
 * runs Initialize. Initialize fills both boxes from the arrays and colours them. OnFieldChanged
 * then commits each edit only when both boxes parse as integers and fall within their allowed
 * ranges.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Telravan
{
    public class IntArrayFieldItem : MonoBehaviour
    {
        public Text label;

        public InputField valueField;
        public Text valueFieldText;
        public InputField modulatorField;
        public Text modulatorFieldText;

        public GameObject invalidIndicator;

        public Color textColor;
        public Color specialColor;
        public Color modulatorColor;
        
        private int arrayIndex;
        private MachineBase.IntArrayField intArrayField;
        private MachineBase.IntArrayFieldAttribute settings;

        private bool initialized;

        /// <summary>
        /// Called on the template. The clone sits at row 1 + arrayIndex below the parent's top,
        /// leaving row 0 free. For example, index 0 with itemHeight 20 and itemSeparator 5 is
        /// placed at y = -25. Index, field and settings are assigned before Initialize reads them.
        /// </summary>
        public void CreateCopy(int arrayIndex, MachineIntArrayInput parent, MachineBase.IntArrayField intArrayField, MachineBase.IntArrayFieldAttribute intArrayFieldSettings)
        {
            IntArrayFieldItem instance = Instantiate(this);
            instance.gameObject.SetActive(true);
            instance.transform.SetParent(parent.transform, false);
            instance.GetComponent<RectTransform>().anchoredPosition = Vector2.down * (1 + arrayIndex) * (parent.itemHeight + parent.itemSeparator);

            instance.arrayIndex = arrayIndex;
            instance.intArrayField = intArrayField;
            instance.settings = intArrayFieldSettings;

            instance.Initialize();
        }

        /// <summary>
        /// The check here only sets the indicator and text colours for the values loaded from the
        /// arrays.
        /// </summary>
        private void Initialize()
        {
            label.text = "   Item " + arrayIndex.ToString();

            valueField.text = intArrayField.rawValues[arrayIndex].ToString();
            modulatorField.text = intArrayField.modulators[arrayIndex].ToString();

            int value;
            int modulator;
            GetAndVerifyFields(out value, out modulator);

            // Until this flag is set, OnFieldChanged ignores change events, including any raised
            // by filling the boxes above.
            initialized = true;
        }

        public void OnFieldChanged()
        {
            if (!initialized)
                return;

            int value;
            int modulator;
            // Both the value and the modulator are written together, or neither is.
            if (GetAndVerifyFields(out value, out modulator))
            {
                intArrayField.rawValues[arrayIndex] = value;
                intArrayField.modulators[arrayIndex] = modulator;
            }
        }

        /// <summary>
        /// The indicator is shown on failure, and the colours are updated only on success, so a bad
        /// entry keeps the last valid colours.
        /// </summary>
        private bool GetAndVerifyFields(out int value, out int modulator)
        {
            bool allOk = GetFields(out value, out modulator);

            invalidIndicator.SetActive(!allOk);
            if (allOk)
            {
                valueFieldText.color = value == settings.specialCase ? specialColor : textColor;
                modulatorFieldText.color = modulator == -1 ? specialColor : modulatorColor;
            }

            return allOk;
        }

        /// <summary>
        /// The value range is inclusive at both ends, from settings.from to settings.to. The
        /// modulator must lie in -1 to 49, and -1 is the case shown in the special colour. For
        /// example, with from 1 and to 16, "16" passes, and "0" or "3.5" fail.
        /// </summary>
        private bool GetFields(out int value, out int modulator)
        {
            value = 0;
            modulator = 0;

            if (!int.TryParse(valueField.text, out value))
                return false;

            if (!int.TryParse(modulatorField.text, out modulator))
                return false;

            if (value < settings.from)
                return false;

            if (value > settings.to)
                return false;

            // Check modulator
            if (modulator < -1)
                return false;
            if (modulator >= 50)
                return false;

            return true;
        }
    }
}
