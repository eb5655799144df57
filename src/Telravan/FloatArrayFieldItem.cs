/*
 * Shows one element of a float array setting as a row with a value box and a modulator box, and
 * writes valid edits back into the shared FloatArrayField arrays at this row's index. A hidden
 * template calls CreateCopy once per element, and that clones the template, places the clone and
 * runs Initialize. Initialize fills both boxes from the arrays and colours them. Each later edit
 * goes through OnFieldChanged, which parses and range-checks both boxes. The arrays change only
 * when both boxes pass, and the invalid indicator shows whenever they do not.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Telravan
{
    public class FloatArrayFieldItem : MonoBehaviour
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
        private MachineBase.FloatArrayField floatArrayField;
        private MachineBase.FloatArrayFieldAttribute settings;

        private bool initialized;

        /// <summary>
        /// Called on the template, never on the clone. The clone goes under the parent at row 1 +
        /// arrayIndex, so row 0 is left for the parent's own header; for example, arrayIndex 2 with
        /// itemHeight 20 and itemSeparator 5 gives an anchored y of -3 * 25 = -75. The clone's
        /// fields are set before Initialize, because Initialize reads them.
        /// </summary>
        public void CreateCopy(int arrayIndex, MachineFloatArrayInput parent, MachineBase.FloatArrayField floatArrayField, MachineBase.FloatArrayFieldAttribute floatArrayFieldSettings)
        {
            FloatArrayFieldItem instance = Instantiate(this);
            instance.gameObject.SetActive(true);
            instance.transform.SetParent(parent.transform, false);
            instance.GetComponent<RectTransform>().anchoredPosition = Vector2.down * (1 + arrayIndex) * (parent.itemHeight + parent.itemSeparator);

            instance.arrayIndex = arrayIndex;
            instance.floatArrayField = floatArrayField;
            instance.settings = floatArrayFieldSettings;

            instance.Initialize();
        }

        /// <summary>
        /// Runs the check only to set the indicator and colours; the parsed values are thrown away
        /// because they came straight from the arrays.
        /// </summary>
        private void Initialize()
        {
            label.text = "   Item " + arrayIndex.ToString();

            valueField.text = floatArrayField.rawValues[arrayIndex].ToString();
            modulatorField.text = floatArrayField.modulators[arrayIndex].ToString();

            float value;
            int modulator;
            GetAndVerifyFields(out value, out modulator);

            // OnFieldChanged returns early until this is set, so change events raised while the
            // boxes are being filled write nothing back.
            initialized = true;
        }

        public void OnFieldChanged()
        {
            if (!initialized)
                return;

            float value;
            int modulator;
            // If either box is invalid, the arrays keep their last good values while the box shows
            // the bad text.
            if (GetAndVerifyFields(out value, out modulator))
            {
                floatArrayField.rawValues[arrayIndex] = value;
                floatArrayField.modulators[arrayIndex] = modulator;
            }
        }

        /// <summary>
        /// Wraps GetFields with visual feedback. Colours change only on success, so invalid text
        /// keeps the colours of the last valid state.
        /// </summary>
        private bool GetAndVerifyFields(out float value, out int modulator)
        {
            bool allOk = GetFields(out value, out modulator);

            invalidIndicator.SetActive(!allOk);
            if (allOk)
            {
                // Exact float equality: the value is shown in the special colour only when it
                // parses to exactly settings.specialCase.
                valueFieldText.color = value == settings.specialCase ? specialColor : textColor;
                modulatorFieldText.color = modulator == -1 ? specialColor : modulatorColor;
            }

            return allOk;
        }

        /// <summary>
        /// Accepts a value in the inclusive range settings.from to settings.to and a modulator from
        /// -1 to 49. For example, with from 0 and to 1, "1" passes, while "1.5", "" or "abc" fail.
        /// A failed parse leaves 0 in the out parameter, but false tells the caller to ignore it.
        /// </summary>
        private bool GetFields(out float value, out int modulator)
        {
            value = 0;
            modulator = 0;

            if (!float.TryParse(valueField.text, out value))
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
