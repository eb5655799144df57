/*
 * Lets the user choose a modulation source and one of its parameters for a machine's field, shows
 * that parameter's range, and edits a builder return value. The source list comes from
 * ModulationManager's identifiers. The parameter dropdown is rebuilt from whichever source
 * sourceField currently names, and it resets to parameter 0 when the source changes. The builder
 * value is stored only when it parses, and storing it does not notify the machine panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Toolbox;
using DravaVia;
using Uurnog;

namespace Telravan {
    public class ModulationSourceSelector : MachineInputBase {
        public Dropdown sourceDropdown;
        public Dropdown parameterDropdown;
        public Text rangeLabel;
        public InputField builderValueField;
        public GameObject invalidIndicator;

        public float height = 30f;

        MachineBase.ModulationSourceField sourceField;
        List<string> sourceOptions;
        ModulationManager modulationManager;
        bool initialized;

        public override float OnCreate() {
            sourceField = (MachineBase.ModulationSourceField)fieldInfo.GetValue(machine);
            modulationManager = Octopus.GetManager<ModulationManager>();

            // Source dropdown
            sourceOptions = modulationManager.GetModulationSourceIdentifiers().ToList();
            sourceDropdown.AddOptions(sourceOptions);
            sourceDropdown.value = sourceOptions.IndexOf(sourceField.modulationSource);
            
            // Parameter dropdown
            ReinitializeParameterDropdown(sourceField.parameterIndex);
            UpdateParameterRange(sourceField.parameterIndex);

            builderValueField.text = sourceField.builderReturnValue.ToString();
            invalidIndicator.SetActive(false);

            initialized = true;

            return height;
        }

        public void OnSourceChanged() {
            if (!initialized) return;

            // Stored before the helpers run, because they read the source from the field.
            sourceField.modulationSource = sourceOptions[sourceDropdown.value];
            // Reset to 0 because the previous index may not exist on the new source.
            ReinitializeParameterDropdown(0);
            UpdateParameterRange(0);
            musicManager.machinePanel.UIChanged();
        }

        public void OnParameterChanged() {
            if (!initialized) return;

            sourceField.parameterIndex = parameterDropdown.value;

            UpdateParameterRange(sourceField.parameterIndex);

            musicManager.machinePanel.UIChanged();
        }

        void ReinitializeParameterDropdown(int parameterIndex) {
            ModulationSourceBase source = modulationManager.GetSourceByID(sourceField.modulationSource);
            
            parameterDropdown.ClearOptions();
            int parameterCount = source.GetParameterCount();
            List<string> parameterNames = new List<string>();
            for (int i = 0; i < parameterCount; i++) {
                parameterNames.Add(source.GetParameterName(i));
            }
            parameterDropdown.AddOptions(parameterNames);

            parameterDropdown.value = parameterIndex;
            // The index is also written to the field, so a source change stores parameter 0 as
            // well.
            sourceField.parameterIndex = parameterIndex;
        }

        void UpdateParameterRange(int parameterIndex) {
            ModulationSourceBase source = modulationManager.GetSourceByID(sourceField.modulationSource);

            float min, max;
            source.GetParameterRange(parameterIndex, out min, out max);

            // For example, a range of 0 to 127 is shown as "[0 to 127]".
            rangeLabel.text = "[" + min + " to " + max + "]";
        }

        /// <summary>
        /// Has no initialized check. Text that does not parse shows the indicator and leaves the
        /// stored value as it was.
        /// </summary>
        public void OnBuilderValueChanged() {
            float parsedValue;
            if (!float.TryParse(builderValueField.text, out parsedValue)) {
                invalidIndicator.SetActive(true);
                return;
            }

            sourceField.builderReturnValue = parsedValue;
            invalidIndicator.SetActive(false);
        }
    }
}
