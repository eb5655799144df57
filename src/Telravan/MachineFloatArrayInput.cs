/*
 * Edits the length of a machine's float array field and builds one row per element by copying
 * itemTemplate. Each row is given its index, this input, the field and the attribute settings.
 * Typing in the size box only validates the text and flags it. Resize applies the size by trimming
 * or padding both rawValues and modulators to the new length, then reopens the machine so the rows
 * are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Toolbox;
using DravaVia;

namespace Telravan {    
    public class MachineFloatArrayInput : MachineInputBase {
        public InputField sizeField;
        public GameObject invalidIndicator;
        public FloatArrayFieldItem itemTemplate;

        public float itemHeight = 30f;
        public float itemSeparator = 5f;

        MachineBase.FloatArrayField floatArrayField;
        MachineBase.FloatArrayFieldAttribute settings;
        bool initialized;

        public override float OnCreate() {
            floatArrayField = (MachineBase.FloatArrayField)fieldInfo.GetValue(machine);
            settings = this.GetAttribute<MachineBase.FloatArrayFieldAttribute>();

            sizeField.text = floatArrayField.rawValues.Length.ToString();

            int dummy;
            // Called only to set the invalid indicator for the loaded size.
            VerifySize(out dummy);

            for (int i = 0; i < floatArrayField.rawValues.Length; i++) {
                itemTemplate.CreateCopy(i, this, floatArrayField, settings);
            }

            initialized = true;

            // One row for the size box, one row per element, and one separator per element. With
            // the defaults and three elements this is 30 × 4 + 5 × 3 = 135.
            return itemHeight * (floatArrayField.rawValues.Length + 1) + itemSeparator * floatArrayField.rawValues.Length;
        }

        public void OnSizeChanged() {
            if (!initialized) return;

            int dummy;
            // Only flags the entry; the arrays change only when Resize is called.
            VerifySize(out dummy);

            musicManager.machinePanel.UIChanged();
        }

        public void Resize() {
            int newSize;
            if (VerifySize(out newSize)) {
                List<float> values = new List<float>(floatArrayField.rawValues);

                // Elements are removed from the end, so earlier values keep their indices; new
                // slots take settings.defaultValue.
                while (newSize < values.Count) {
                    values.RemoveAt(values.Count - 1);
                }
                while (newSize > values.Count) {
                    values.Add(settings.defaultValue);
                }

                floatArrayField.rawValues = values.ToArray();

                // Modulators are resized to the same length, with new slots set to -1, so the two
                // arrays stay the same length.
                List<int> modulators = new List<int>(floatArrayField.modulators);

                while (newSize < modulators.Count) {
                    modulators.RemoveAt(modulators.Count - 1);
                }
                while (newSize > modulators.Count) {
                    modulators.Add(-1);
                }

                floatArrayField.modulators = modulators.ToArray();

                // Reopening rebuilds the panel, so the number of rows and the returned height
                // match the new length.
                musicManager.machinePanel.ReopenMachine();
            }
        }

        bool VerifySize(out int arraySize) {
            bool valid = GetArraySize(out arraySize);

            invalidIndicator.SetActive(!valid);

            return valid;
        }

        bool GetArraySize(out int arraySize) {
            if (!int.TryParse(sizeField.text, out arraySize)) return false;

            // Both bounds from the attribute are inclusive; text that does not parse fails before
            // they are checked.
            if (arraySize < settings.minLength) return false;
            if (arraySize > settings.maxLength) return false;

            return true;
        }
    }
}
