/*
 * Binds a tag field to a text box. After creation, each edit copies the text into rawTag without
 * any check and notifies the machine panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Toolbox;
using DravaVia;

namespace Telravan {    
    public class MachineTagInput : MachineInputBase {
    	public InputField inputField;
        public Text inputFieldText;

        public float height = 30f;

        MachineBase.TagField tagField;
        bool initialized;

        public override float OnCreate() {
            tagField = (MachineBase.TagField)fieldInfo.GetValue(machine);
            inputField.text = tagField.rawTag;

            // Set last, so the change event raised by filling the box above does not write back.
            initialized = true;

            return height;
        }

        public void OnFieldChanged() {
            if (!initialized) return;

            tagField.rawTag = inputField.text;

            musicManager.machinePanel.UIChanged();
        }
    }
}
