/*
 * Edits a machine's chance field through three text boxes: a probability, a seed offset and a
 * modulator. OnCreate reads the field object from the machine by reflection, fills the boxes, then
 * validates once so the indicator and colors match the loaded values. Only after that does it set
 * initialized, which lets later change events write back. OnFieldChanged reparses all three boxes
 * together and assigns them to the field only when every one passes.
 */
using UnityEngine;
using UnityEngine.UI;
using Toolbox;
using DravaVia;

namespace Telravan {    
    public class MachineChanceInput : MachineInputBase {
        public InputField chanceValueField;
        public InputField seedOffsetField;
        public InputField modulatorField;
        public Text modulatorFieldText;
        public GameObject invalidIndicator;
        public Color textColor;
        public Color specialColor;
        public Color modulatorColor;

        public float height = 30f;

        private MachineBase.ChanceField chanceField;
        private bool initialized;

        public override float OnCreate() {
            chanceField = (MachineBase.ChanceField)fieldInfo.GetValue(machine);

            chanceValueField.text = chanceField.chance.ToString();
            seedOffsetField.text = chanceField.seedOffset.ToString();
            modulatorField.text = chanceField.modulator.ToString();

            float parsedValue;
            int parsedSeedOffset, parsedModulator;
            // The parsed results are discarded; this call only shows or hides the invalid
            // indicator and colors the modulator text for the loaded values.
            GetAndVerifyFields(out parsedValue, out parsedSeedOffset, out parsedModulator);

            // Set last, so change events fired while the boxes were filled above return early
            // instead of writing half-filled values back.
            initialized = true;

            return height;
        }

        public void OnFieldChanged() {
            if (!initialized) return;

            float parsedValue;
            int parsedSeedOffset, parsedModulator;
            bool valid = GetAndVerifyFields(out parsedValue, out parsedSeedOffset, out parsedModulator);

            if (valid) {
                chanceField.chance = parsedValue;
                chanceField.seedOffset = parsedSeedOffset;
                chanceField.modulator = parsedModulator;
            }

            // The panel is notified even when the input was invalid and the field was left
            // unchanged.
            musicManager.machinePanel.UIChanged();
        }

        bool GetAndVerifyFields(out float value, out int seedOffset, out int modulator) {
            bool valid = GetFields(out value, out seedOffset, out modulator);

            invalidIndicator.SetActive(!valid);
            if (valid) {
                // A modulator of -1 is drawn in specialColor; any other valid modulator is drawn
                // in modulatorColor.
                modulatorFieldText.color = (modulator == -1) ? specialColor : modulatorColor;
            }

            return valid;
        }

        bool GetFields(out float value, out int seedOffset, out int modulator) {
            value = 0f;
            seedOffset = 0;
            modulator = 0;

            if (!float.TryParse(chanceValueField.text, out value)) return false;
            if (!int.TryParse(seedOffsetField.text, out seedOffset)) return false;
            if (!int.TryParse(modulatorField.text, out modulator)) return false;

            // Valid ranges are inclusive: chance 0 to 1, seed offset within plus or minus one
            // million, and modulator -1 to 49. For example, a modulator of "50" fails here, and
            // the stored field keeps its old values.
            if (value < 0 || value > 1) return false;
            if (seedOffset < -1000000 || seedOffset > 1000000) return false;
            if (modulator < -1) return false;
            if (modulator >= 50) return false;

            return true;
        }
    }
}
