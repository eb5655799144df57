/*
 * Shows an operator field's operation in a dropdown whose options are the Operation enum's names,
 * and stores the selected index as the operation after creation.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Toolbox;
using DravaVia;

namespace Telravan {
    public class MachineOperationSelector : MachineInputBase {
        public Dropdown dropdown;

        public float height = 30f;

        /// <summary>
        /// Enum.GetNames orders names by underlying value, so the index casts below match only
        /// while the Operation values run 0, 1, 2 and so on without gaps.
        /// </summary>
        readonly string[] operationStrings = Enum.GetNames(typeof(MachineBase.OperatorField.Operation));

        MachineBase.OperatorField operatorField;
        bool initialized;

        public override float OnCreate() {
            dropdown.AddOptions(operationStrings.ToList());

            operatorField = (MachineBase.OperatorField)fieldInfo.GetValue(machine);
            dropdown.value = (int)operatorField.operation;

            // Until this is set, OnValueChanged ignores events caused by filling the dropdown.
            initialized = true;

            return height;
        }

        public void OnValueChanged() {
            if (!initialized) return;

            operatorField.operation = (MachineBase.OperatorField.Operation)dropdown.value;

            musicManager.machinePanel.UIChanged();
        }
    }
}
