/*
 * Shows a combiner field's mode in a dropdown filled from modeNames, and writes the selected index
 * back as the mode after creation.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Toolbox;
using DravaVia;

namespace Telravan {
    public class MachineCombinerSelector : MachineInputBase {
        public Dropdown dropdown;

        public float height = 30f;

        MachineBase.CombinerField combinerField;
        bool initialized;

        public override float OnCreate() {
            dropdown.AddOptions(MachineBase.CombinerField.modeNames.ToList());

            combinerField = (MachineBase.CombinerField)fieldInfo.GetValue(machine);
            // The index-to-mode cast holds only while modeNames lists its names in the same order
            // as the Mode values, counting up from 0.
            dropdown.value = (int)combinerField.mode;

            // Until this is set, OnValueChanged ignores the events raised while the dropdown is
            // being filled.
            initialized = true;

            return height;
        }

        public void OnValueChanged() {
            if (!initialized) return;

            combinerField.mode = (MachineBase.CombinerField.Mode)dropdown.value;

            musicManager.machinePanel.UIChanged();
        }
    }
}
