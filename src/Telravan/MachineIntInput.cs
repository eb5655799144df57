/*
 * Edits a machine's int field as a single value or, with useTo, as a from/to pair, each side with
 * its own modulator. In range mode there is also a seed offset and a minimum difference. OnCreate
 * loads the controls, shows the range controls only for useTo, validates once to set the indicator
 * and colors, and then enables change handling. OnFieldChanged writes every value back only when
 * all boxes parse and pass their checks, including the to side when useTo is off. Switching useTo
 * writes at once and reopens the machine.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Toolbox;
using DravaVia;

namespace Telravan {    
    public class MachineIntInput : MachineInputBase {
        public InputField valueField;
        public Text valueFieldText;
        public InputField modulatorField;
        public Text modulatorFieldText;

        [Header("Range / To")]
        public GameObject expandedControls;
        public Toggle useToToggle;
        public InputField toValueField;
        public Text toValueFieldText;
        public InputField toModulatorField;
        public Text toModulatorFieldText;
        public InputField seedOffsetField;
        public InputField minDeltaField;
        public Text minDeltaFieldText;

        [Header("Both")]
        public GameObject invalidIndicator;
        public Color textColor;
        public Color specialColor;
        public Color modulatorColor;

        [Header("Single / From")]
        public float height = 30f;
        public float expandedHeight = 60f;

        MachineBase.IntField intField;
        MachineBase.IntFieldAttribute settings;
        bool initialized;

        public override float OnCreate() {
            intField = (MachineBase.IntField)fieldInfo.GetValue(machine);
            settings = this.GetAttribute<MachineBase.IntFieldAttribute>();

            valueField.text = intField.rawValue.ToString();
            modulatorField.text = intField.modulator.ToString();

            useToToggle.isOn = intField.useTo;
            toValueField.text = intField.rawToValue.ToString();
            toModulatorField.text = intField.toModulator.ToString();
            seedOffsetField.text = intField.seedOffset.ToString();
            minDeltaField.text = intField.minDifference.ToString();

            expandedControls.SetActive(intField.useTo);

            // Validate text entries
            int dummy, dummyToValue, dummySeedOffset, dummyMinDelta;
            int dummyModulator, dummyToModulator;
            // The parsed values are discarded; this only sets the indicator and colors for the
            // loaded state.
            GetAndVerifyFields(out dummy, out dummyModulator, out dummyToValue, out dummyToModulator, out dummySeedOffset, out dummyMinDelta);

            // Set last, so events raised while filling the controls above return early.
            initialized = true;

            // The expanded height is returned only while the range controls are visible.
            return intField.useTo ? expandedHeight : height;
        }

        public void OnFieldChanged() {
            if (!initialized) return;

            int parsedValue;
            int parsedModulator;
            int parsedToValue;
            int parsedToModulator;
            int parsedSeedOffset;
            int parsedMinDelta;
            bool valid = GetAndVerifyFields(out parsedValue, out parsedModulator, out parsedToValue, out parsedToModulator, out parsedSeedOffset, out parsedMinDelta);

            if (valid) {
                intField.rawValue = parsedValue;
                intField.modulator = parsedModulator;

                intField.rawToValue = parsedToValue;
                intField.toModulator = parsedToModulator;

                intField.seedOffset = parsedSeedOffset;
                intField.minDifference = parsedMinDelta;
            }

            // The panel is notified even when the entry was invalid and the field was left as it
            // was.
            musicManager.machinePanel.UIChanged();
        }

        bool GetAndVerifyFields(out int value, out int modulator, out int toValue, out int toModulator, out int seedOffset, out int minDelta) {
            bool valid = GetFields(out value, out modulator, out toValue, out toModulator, out seedOffset, out minDelta);

            invalidIndicator.SetActive(!valid);
            if (valid) {
                // A value equal to settings.specialCase is drawn in specialColor.
                valueFieldText.color = (value == settings.specialCase) ? specialColor : textColor;
                toValueFieldText.color = (toValue == settings.specialCase) ? specialColor : textColor;

                // A modulator of -1 is drawn in specialColor; other valid modulators are drawn in
                // modulatorColor.
                modulatorFieldText.color = (modulator == -1) ? specialColor : modulatorColor;
                toModulatorFieldText.color = (toModulator == -1) ? specialColor : modulatorColor;

                // A minimum difference of 0 is drawn in specialColor.
                minDeltaFieldText.color = (minDelta == 0) ? specialColor : textColor;
            }

            return valid;
        }

        bool GetFields(out int value, out int modulator, out int toValue, out int toModulator, out int seedOffset, out int minDelta) {
            value = 0;
            modulator = 0;
            toValue = 0;
            toModulator = 0;
            seedOffset = 0;
            minDelta = 0;

            // The first failure returns false, leaving the outputs that follow at 0; callers
            // ignore them unless the result is true.
            if (!int.TryParse(valueField.text, out value)) return false;
            if (!int.TryParse(modulatorField.text, out modulator)) return false;

            // These assume value itself has been verified
            if (value < settings.from) return false;
            if (value > settings.to) return false;
            if (modulator < -1) return false;
            if (modulator >= 50) return false;

            if (!int.TryParse(toValueField.text, out toValue)) return false;
            if (!int.TryParse(toModulatorField.text, out toModulator)) return false;

            if (toValue < settings.from) return false;
            if (toValue > settings.to) return false;
            if (toModulator < -1) return false;
            if (toModulator >= 50) return false;

            if (!int.TryParse(seedOffsetField.text, out seedOffset)) return false;
            // The seed offset is limited to plus or minus one million, inclusive.
            if (seedOffset < -1000000 || seedOffset > 1000000) return false;

            if (!int.TryParse(minDeltaField.text, out minDelta)) return false;

            // Any non-negative minimum difference is accepted.
            if (minDelta < 0) return false;

            return true;
        }

        public void OnUseToToggleChanged() {
            if (!initialized) return;

            // useTo is stored without validating the text boxes; the reopen rebuilds the layout
            // and height.
            intField.useTo = useToToggle.isOn;
            musicManager.machinePanel.ReopenMachine();
        }
    }
}
