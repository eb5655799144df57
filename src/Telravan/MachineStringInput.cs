/*
 * Binds a string field to a text box capped at the attribute's character limit. After creation,
 * each edit copies the text into rawString without validation, recolors it and notifies the
 * machine panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Toolbox;
using DravaVia;

namespace Telravan {    
    public class MachineStringInput : MachineInputBase {
    	public InputField inputField;
        public Text inputFieldText;
        public Color textColor;
        public Color specialColor;

        public float height = 30f;

        MachineBase.StringField stringField;
        MachineBase.StringFieldAttribute settings;
        bool initialized;

        public override float OnCreate() {
            stringField = (MachineBase.StringField)fieldInfo.GetValue(machine);
            settings = this.GetAttribute<MachineBase.StringFieldAttribute>();

            inputField.characterLimit = settings.characterLimit;
            inputField.text = stringField.rawString;

            // Needs both stringField and settings, which are assigned above.
            SetTextColor();

            initialized = true;

            return height;
        }

        public void OnFieldChanged() {
            if (!initialized) return;

            stringField.rawString = inputField.text;

            SetTextColor();

            musicManager.machinePanel.UIChanged();
        }

        void SetTextColor() {
            // Text exactly equal to settings.specialCase is drawn in specialColor; any other text
            // is drawn in textColor.
            inputFieldText.color = (stringField.rawString == settings.specialCase) ? specialColor : textColor;
        }
    }
}
