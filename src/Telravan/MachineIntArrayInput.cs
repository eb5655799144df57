/*
 * Edits the length of a machine's int array field, with one row per element copied from
 * itemTemplate. Each row receives its index, this input, the field and the settings. The size box
 * only validates as the user types. Resize applies the size to rawValues and modulators alike,
 * padding or trimming at the end, and then reopens the machine so the rows match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Toolbox;
using DravaVia;

namespace Telravan {    
    public class MachineIntArrayInput : MachineInputBase {
        public InputField sizeField;
        public GameObject invalidIndicator;
        public IntArrayFieldItem itemTemplate;

        public float itemHeight = 30f;
        public float itemSeparator = 5f;

        MachineBase.IntArrayField intArrayField;
        MachineBase.IntArrayFieldAttribute settings;
        bool initialized;

        public override float OnCreate() {
            intArrayField = (MachineBase.IntArrayField)fieldInfo.GetValue(machine);
            settings = this.GetAttribute<MachineBase.IntArrayFieldAttribute>();

            sizeField.text = intArrayField.rawValues.Length.ToString();

            int dummy;
            // Called only to show or hide the invalid indicator for the loaded length.
            VerifySize(out dummy);

            for (int i = 0; i < intArrayField.rawValues.Length; i++) {
                itemTemplate.CreateCopy(i, this, intArrayField, settings);
            }

            initialized = true;

            // The size box row plus one row and one separator per element. For example, two
            // elements at the defaults give 30 × 3 + 5 × 2 = 100.
            return itemHeight * (intArrayField.rawValues.Length + 1) + itemSeparator * intArrayField.rawValues.Length;
        }

        public void OnSizeChanged() {
            if (!initialized) return;

            int dummy;
            // Only validates the entry; the array is resized only when Resize runs.
            VerifySize(out dummy);

            musicManager.machinePanel.UIChanged();
        }

        public void Resize() {
            int newSize;
            if (VerifySize(out newSize)) {
                List<int> values = new List<int>(intArrayField.rawValues);

                // Trimming from the end keeps existing values at their indices; added slots take
                // settings.defaultValue.
                while (newSize < values.Count) {
                    values.RemoveAt(values.Count - 1);
                }
                while (newSize > values.Count) {
                    values.Add(settings.defaultValue);
                }

                intArrayField.rawValues = values.ToArray();

                // The modulator array is brought to the same length, with new entries set to -1.
                List<int> modulators = new List<int>(intArrayField.modulators);

                while (newSize < modulators.Count) {
                    modulators.RemoveAt(modulators.Count - 1);
                }
                while (newSize > modulators.Count) {
                    modulators.Add(-1);
                }

                intArrayField.modulators = modulators.ToArray();

                // The panel is rebuilt so that the number of rows follows the new length.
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

            // The accepted length runs from minLength to maxLength, inclusive.
            if (arraySize < settings.minLength) return false;
            if (arraySize > settings.maxLength) return false;

            return true;
        }
    }
}
