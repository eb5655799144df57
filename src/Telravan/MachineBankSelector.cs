/*
 * Lets the user pick a soundbank and one of its variations for a machine's BankField, writing the
 * choice into that field. OnCreate lists the banks whose exact type appears in the attribute's
 * supportedTypes, selects the stored bank, and falls back to the first supported bank when the
 * stored one is missing. ReinitializeVariationDropdown rebuilds the variation list for the current
 * bank and also writes the chosen variation name back. The change handlers tell the machine panel
 * that the UI changed.
 */
using Uurnog;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DravaVia;

namespace Telravan
{
    public class MachineBankSelector : MachineInputBase
    {
        public Dropdown bankDropdown;
        public Dropdown variationDropdown;

        public float height = 30.0f;
        
        private MachineBase.BankField bankField;
        private MachineBase.BankFieldAttribute settings;
        private ToneManager toneManager;
        private SoundbankBase[] soundbanks;

        /// <summary>
        /// Each pair holds a soundbank's index in toneManager.soundbanks and its GameObject name.
        /// The dropdown option at position i is supportedOptions[i], and banks are matched by that
        /// name.
        /// </summary>
        private List<KeyValuePair<int, string>> supportedOptions = new List<KeyValuePair<int, string>>();
        private List<string> variationNames = new List<string>();

        private bool initialized;

        public override float OnCreate()
        {
            // fieldInfo.GetValue returns the machine's BankField object, and this code then
            // changes that object's bankName and variationName directly.
            bankField = (MachineBase.BankField)fieldInfo.GetValue(machine);
            settings = GetAttribute<MachineBase.BankFieldAttribute>();
            toneManager = Octopus.GetManager<ToneManager>();
            soundbanks = toneManager.soundbanks;

            // Limit banks
            for (int i = 0; i < soundbanks.Length; i++)
            {
                // Contains compares Type objects exactly, so a subclass of a listed type is not
                // accepted unless it is listed itself. At least one bank must pass, because the
                // fallback below uses entry 0.
                if (settings.supportedTypes.Contains(soundbanks[i].GetType()))
                    supportedOptions.Add(new KeyValuePair<int, string>(i, soundbanks[i].gameObject.name));
            }

            // Dropdowns
            bankDropdown.AddOptions(supportedOptions.Select(o => o.Value).ToList());

            // Select actual bank
            bool found = false;
            for (int i = 0; i < supportedOptions.Count; i++)
            {
                if (supportedOptions[i].Value == bankField.bankName)
                {
                    bankDropdown.value = i;
                    found = true;
                    break;
                }
            }
            // Check if bank was found
            if (!found)
            {
                Debug.LogWarning("A matching bank was not found! Fixing.");
                bankField.bankName = supportedOptions[0].Value;
                bankDropdown.value = 0;
            }

            // Reinitialize variations
            ReinitializeVariationDropdown(bankField.variationName);

            // The handlers ignore events until this point, so the dropdown selections made above
            // write nothing through them.
            initialized = true;

            // The returned height tells the caller how far to move down before placing the next
            // input.
            return height;
        }

        public void OnBankChanged()
        {
            if (!initialized)
                return;

            bankField.bankName = supportedOptions[bankDropdown.value].Value;

            // Changing the bank resets the choice to the new bank's first variation by passing
            // that variation's name.
            ReinitializeVariationDropdown(toneManager.GetSoundbankByName(bankField.bankName).GetVariationName(0));

            musicManager.machinePanel.UIChanged();
        }

        public void OnVariationChanged()
        {
            if (!initialized)
                return;

            bankField.variationName = variationNames[variationDropdown.value];

            musicManager.machinePanel.UIChanged();
        }

        /// <summary>
        /// The variationNames list and the dropdown options are rebuilt in the same order, so a
        /// dropdown index maps straight to a name. A variationName that is not found becomes
        /// variation 0. Either way the result is stored in bankField.
        /// </summary>
        private void ReinitializeVariationDropdown(string variationName)
        {
            SoundbankBase targetBank = toneManager.GetSoundbankByName(bankField.bankName);

            // Clear variations
            variationDropdown.ClearOptions();
            int variationCount = targetBank.GetVariationCount();
            variationNames.Clear();
            for (int i = 0; i < variationCount; i++)
            {
                variationNames.Add(targetBank.GetVariationName(i));
            }
            
            // Create variations
            variationDropdown.AddOptions(variationNames);

            // Select actual variation
            int targetIndex = variationNames.FindIndex(v => v == variationName);
            if (targetIndex != -1)
            {
                variationDropdown.value = targetIndex;
            }
            else
            {
                Debug.LogWarning("A matching variation was not found! Fixing.");
                variationName = targetBank.GetVariationName(0);
                variationDropdown.value = 0;
            }

            // Save the variation name
            bankField.variationName = variationName;
        }

        /// <summary>
        /// Moves the selection by offset, with the index passed through Toolbox.MathTools.Repeat
        /// using the option count. The name is written to bankField here directly rather than
        /// through OnVariationChanged.
        /// </summary>
        public void ChangeVariation(int offset)
        {
            variationDropdown.value = Toolbox.MathTools.Repeat(variationDropdown.value + offset, variationDropdown.options.Count);
            bankField.variationName = variationNames[variationDropdown.value];
        }
    }
}
