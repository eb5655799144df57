/*
 * Lists every subtype of the machine's base class in a dropdown. Choosing one asks the pattern
 * panel to replace the inspected machine with that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Toolbox;
using DravaVia;

namespace Telravan {
    public class MachineTypeSelector : MachineInputBase {
        public Dropdown dropdown;

        public float height = 30f;

        System.Type[] types;
        bool initialized;

        public override float OnCreate() {
            types = TypeTools.GetAllSubTypes(machine.GetType().BaseType);
            List<string> typeNames = types.Select(t => t.Name).ToList();

            // A trailing "Machine" is cut off before SplitCamelCase runs; for example,
            // "RandomNoteMachine" becomes "RandomNote" before splitting.
            for (int i = 0; i < typeNames.Count; i++) {
                if (typeNames[i].EndsWith("Machine")) {
                    typeNames[i] = typeNames[i].Substring(0, typeNames[i].Length - "Machine".Length);
                }

                typeNames[i] = typeNames[i].SplitCamelCase();
            }

            dropdown.AddOptions(typeNames);

            // The names were built in the same order as types, so dropdown index i refers to
            // types[i]. If the machine's own type is not listed, the selection is left as it was.
            for (int i = 0; i < types.Length; i++) {
                if (types[i] == machine.GetType()) {
                    dropdown.value = i;
                }
            }

            initialized = true;

            return height;
        }

        public void OnValueChanged() {
            if (!initialized) return;

            // The selected index is mapped back to a type through the types array filled in
            // OnCreate.
            musicManager.patternPanel.ReplaceInspectedMachine(types[dropdown.value]);
        }
    }
}
