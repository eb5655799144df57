/*
 * Shows a dropdown of the brain names from musicManager.brainJars, starts on the machine's stored
 * brainName, and writes the user's choice back into that BrainField. Until OnCreate finishes,
 * change events are ignored. Each accepted change tells the machine panel that the UI changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Telravan
{
    public class MachineBrainSelector : MachineInputBase
    {
        public Dropdown dropdown;

        public float height = 30.0f;
        
        private MachineBase.BrainField brainField;
        private bool initialized;

        private List<string> brainNames;

        public override float OnCreate()
        {
            brainField = (MachineBase.BrainField)fieldInfo.GetValue(machine);

            // The option order follows brainJars, so dropdown.value indexes brainNames directly.
            brainNames = musicManager.brainJars.Select(b => b.brain.name).ToList();
            dropdown.AddOptions(brainNames);
            dropdown.value = brainNames.IndexOf(brainField.brainName);

            initialized = true;
            return height;
        }

        public void OnValueChanged()
        {
            if (!initialized)
                return;

            brainField.brainName = brainNames[dropdown.value];

            musicManager.machinePanel.UIChanged();
        }
    }
}
