/*
 * Edits a machine's float field as a single value or, when useTo is on, as a from/to pair with
 * extra options. Each side has its own modulator, and the extra options are a minimum difference,
 * an integer toggle and a seed offset. OnCreate loads every control from the field object, shows
 * the expanded controls only when useTo is on, and validates once to set the indicator and colors.
 * OnFieldChanged parses every box together and writes all of them back only if each one passes.
 * The to-side boxes are checked whether or not useTo is on, so a bad to value blocks every write.
 * Switching useTo writes at once and reopens the machine so the layout is rebuilt.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Toolbox;
using DravaVia;

namespace Telravan {    
    public class MachineFloatInput : MachineInputBase {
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
        public InputField minDeltaField;
        public Text minDeltaFieldText;
        public Toggle generateIntToggle;
        public InputField seedOffsetField;

        [Header("Both")]
        public GameObject invalidIndicator;
        public Color textColor;
        public Color specialColor;
        public Color modulatorColor;

        [Header("Single / From")]
        public float height = 30f;
        public float expandedHeight = 60f;

        MachineBase.FloatField floatField;
        MachineBase.FloatFieldAttribute settings;
        bool initialized;

        public override float OnCreate() {
            floatField = (MachineBase.FloatField)fieldInfo.GetValue(machine);
            settings = this.GetAttribute<MachineBase.FloatFieldAttribute>();

            valueField.text = floatField.rawValue.ToString();
            modulatorField.text = floatField.modulator.ToString();

            useToToggle.isOn = floatField.useTo;
            toValueField.text = floatField.rawToValue.ToString();
            toModulatorField.text = floatField.toModulator.ToString();
            generateIntToggle.isOn = floatField.generateInteger;
            seedOffsetField.text = floatField.seedOffset.ToString();
            minDeltaField.text = floatField.minDifference.ToString();

            expandedControls.SetActive(floatField.useTo);

            // Validate text entries
            float dummy, parsedToValue, parsedMinDelta;
            int parsedModulator, parsedToModulator, parsedSeedOffset;
            bool parsedGenerateInteger;
            // The results are discarded; the call only sets the indicator and text colors for the
            // loaded values.
            GetAndVerifyFields(out dummy, out parsedModulator, out parsedToValue, out parsedToModulator, out parsedSeedOffset, out parsedMinDelta, out parsedGenerateInteger);

            // Set last, so change events fired while the controls were filled above are ignored.
            initialized = true;

            // The taller height is reported only while the range controls are shown.
            return floatField.useTo ? expandedHeight : height;
        }

        public void OnFieldChanged() {
            if (!initialized) return;

            float parsedValue;
            int parsedModulator;
            float parsedToValue;
            int parsedToModulator;
            int parsedSeedOffset;
            float parsedMinDelta;
            bool parsedGenerateInteger;

            bool valid = GetAndVerifyFields(out parsedValue, out parsedModulator, out parsedToValue, out parsedToModulator, out parsedSeedOffset, out parsedMinDelta, out parsedGenerateInteger);

            if (valid) {
                floatField.rawValue = parsedValue;
                floatField.modulator = parsedModulator;

                floatField.rawToValue = parsedToValue;
                floatField.toModulator = parsedToModulator;

                floatField.seedOffset = parsedSeedOffset;
                floatField.minDifference = parsedMinDelta;
                floatField.generateInteger = parsedGenerateInteger;
            }

            // The panel is notified even when validation failed and nothing was written.
            musicManager.machinePanel.UIChanged();
        }

        bool GetAndVerifyFields(out float value, out int modulator, out float toValue, out int toModulator, out int seedOffset, out float minDelta, out bool generateInteger) {
            bool valid = GetFields(out value, out modulator, out toValue, out toModulator, out seedOffset, out minDelta, out generateInteger);

            invalidIndicator.SetActive(!valid);
            if (valid) {
                // An exact float comparison: only a value equal to settings.specialCase is drawn
                // in specialColor.
                valueFieldText.color = (value == settings.specialCase) ? specialColor : textColor;
                toValueFieldText.color = (toValue == settings.specialCase) ? specialColor : textColor;

                modulatorFieldText.color = (modulator == -1) ? specialColor : modulatorColor;
                toModulatorFieldText.color = (toModulator == -1) ? specialColor : modulatorColor;

                // A minimum difference of exactly 0 is drawn in specialColor.
                minDeltaFieldText.color = (minDelta == 0) ? specialColor : textColor;
            }

            return valid;
        }

        bool GetFields(out float value, out int modulator, out float toValue, out int toModulator, out int seedOffset, out float minDelta, out bool generateInteger) {
            value = 0f;
            modulator = 0;
            toValue = 0f;
            toModulator = 0;
            seedOffset = 0;
            minDelta = 0f;
            generateInteger = false;

            // Each check returns on the first failure and leaves the later outputs at their zero
            // defaults; callers use the outputs only when the result is true.
            if (!float.TryParse(valueField.text, out value)) return false;
        	if (!int.TryParse(modulatorField.text, out modulator)) return false;

            // These assume value itself has been verified
            if (value < settings.from) return false;
            // Values must lie within settings.from to settings.to inclusive, and modulators within
            // -1 to 49. For example, with a range of 0 to 1, "1.5" fails.
            if (value > settings.to) return false;
            if (modulator < -1) return false;
            if (modulator >= 50) return false;

            if (!float.TryParse(toValueField.text, out toValue)) return false;
            if (!int.TryParse(toModulatorField.text, out toModulator)) return false;

            if (toValue < settings.from) return false;
            if (toValue > settings.to) return false;
            if (toModulator < -1) return false;
            if (toModulator >= 50) return false;

            if (!int.TryParse(seedOffsetField.text, out seedOffset)) return false;
            // The seed offset must lie within plus or minus one million, inclusive.
            if (seedOffset < -1000000 || seedOffset > 1000000) return false;

            if (!float.TryParse(minDeltaField.text, out minDelta)) return false;

            // The minimum difference only has to be non-negative; there is no upper bound.
            if (minDelta < 0) return false;

            // The toggle is read directly and cannot fail validation.
            generateInteger = generateIntToggle.isOn;

            return true;
        }

        public void OnUseToToggleChanged() {
            if (!initialized) return;

            // useTo is written without checking the text boxes.
            floatField.useTo = useToToggle.isOn;
            // Reopening rebuilds the panel, so expandedControls and the returned height follow the
            // new useTo.
            musicManager.machinePanel.ReopenMachine();
        }
    }
}
