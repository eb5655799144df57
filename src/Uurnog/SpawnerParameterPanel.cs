/*
 * Four editor panels, each bound by its inherited targetParameter to one field of the shared
 * spawner configuration. Initialize copies the current field value into the widget and the title
 * into its label. Each change callback then parses the entry, asks configurationCop whether it is
 * allowed, and writes it back. A rejected entry turns on the invalid indicator and leaves the
 * field untouched, so the configuration only ever holds the last accepted value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
    /// <summary>
    /// Edits one whole-number setting: Price, Variation, Direction or Rotation. A value is only
    /// written when it parses and the configuration cop accepts it, so an invalid entry leaves the
    /// last good value in place.
    /// </summary>
    public class SpawnerIntPanel : SpawnerParameterPanelBase
    {
        public Text titleDisplay;
        public InputField inputField;
        /// <summary>
        /// Shown while the current text is rejected; it is hidden again at the start of every
        /// change.
        /// </summary>
        public GameObject invalidIndicator;

        protected override void Initialize()
        {
            this.titleDisplay.text = title;
            // A target outside the four ints has no field, so GetValue gives 0 and the box shows
            // "0".
            this.inputField.text = GetValue().ToString();
        }

        public void OnInputFieldChanged()
        {
            // Reset first so the indicator reflects only this edit; each failing branch below
            // switches it back on.
            this.invalidIndicator.SetActive(false);

            int value = 0;
            // Fails on empty text, a decimal such as "1.5", or a number beyond int range such as
            // "3000000000", and in each case the stored value stays as it was.
            if (!int.TryParse(this.inputField.text, out value))
            {
                this.invalidIndicator.SetActive(true);
                return;
            }

            // A number that parses can still be out of range for its target, so the cop decides
            // per parameter.
            if (!IsValid(value))
            {
                this.invalidIndicator.SetActive(true);
                return;
            }

            // No default is needed, because IsValid already returned false for any target not
            // listed here, so such a panel never reaches the write.
            switch (targetParameter)
            {
                case TargetParameter.Price:
                    configuration.price = value;
                    break;
                case TargetParameter.Variation:
                    configuration.variation = value;
                    break;
                case TargetParameter.Direction:
                    configuration.direction = value;
                    break;
                case TargetParameter.Rotation:
                    configuration.rotation = value;
                    break;
            }
        }

        /// <summary>
        /// Mirrors the write switch in OnInputFieldChanged; keep both in step when a parameter is
        /// added.
        /// </summary>
        private int GetValue()
        {
            switch (targetParameter)
            {
                case TargetParameter.Price:
                    return configuration.price;
                case TargetParameter.Variation:
                    return configuration.variation;
                case TargetParameter.Direction:
                    return configuration.direction;
                case TargetParameter.Rotation:
                    return configuration.rotation;
            }
            return 0;
        }

        /// <summary>
        /// Returning false for an unlisted target means a panel bound to the wrong kind of
        /// parameter rejects every entry instead of writing somewhere else.
        /// </summary>
        private bool IsValid(int value)
        {
            switch (targetParameter)
            {
                case TargetParameter.Price:
                    return configurationCop.IsValidPrice(value);
                case TargetParameter.Variation:
                    return configurationCop.IsValidVariation(value);
                case TargetParameter.Direction:
                    return configurationCop.IsValidDirection(value);
                case TargetParameter.Rotation:
                    return configurationCop.IsValidRotation(value);
            }
            return false;
        }
    }

    /// <summary>
    /// Edits one of FloatA to FloatD.
    /// </summary>
    public class SpawnerFloatPanel : SpawnerParameterPanelBase
    {
        public Text titleDisplay;
        public InputField inputField;
        public GameObject invalidIndicator;

        protected override void Initialize()
        {
            this.titleDisplay.text = title;
            // ToString uses the current culture, so the text shown here parses back with the
            // TryParse below.
            this.inputField.text = GetValue().ToString();
        }

        public void OnInputFieldChanged()
        {
            this.invalidIndicator.SetActive(false);

            float value = 0f;
            // Current culture, the same as the ToString in Initialize and the level file format.
            if (!float.TryParse(this.inputField.text, out value))
            {
                this.invalidIndicator.SetActive(true);
                return;
            }

            // A float target outside A to D falls through to false, like the int panel.
            if (!IsValid(value))
            {
                this.invalidIndicator.SetActive(true);
                return;
            }

            switch (targetParameter)
            {
                case TargetParameter.FloatA:
                    configuration.floatA = value;
                    break;
                case TargetParameter.FloatB:
                    configuration.floatB = value;
                    break;
                case TargetParameter.FloatC:
                    configuration.floatC = value;
                    break;
                case TargetParameter.FloatD:
                    configuration.floatD = value;
                    break;
            }
        }

        private float GetValue()
        {
            switch (targetParameter)
            {
                case TargetParameter.FloatA:
                    return configuration.floatA;
                case TargetParameter.FloatB:
                    return configuration.floatB;
                case TargetParameter.FloatC:
                    return configuration.floatC;
                case TargetParameter.FloatD:
                    return configuration.floatD;
            }
            return 0f;
        }

        private bool IsValid(float value)
        {
            switch (targetParameter)
            {
                case TargetParameter.FloatA:
                    return configurationCop.IsValidFloatA(value);
                case TargetParameter.FloatB:
                    return configurationCop.IsValidFloatB(value);
                case TargetParameter.FloatC:
                    return configurationCop.IsValidFloatC(value);
                case TargetParameter.FloatD:
                    return configurationCop.IsValidFloatD(value);
            }
            return false;
        }
    }

    /// <summary>
    /// Edits StringA or the spawn cutscene. The text is stored trimmed, and text holding '=' or a
    /// line break is refused, because the level file keeps one key=value per line.
    /// </summary>
    public class SpawnerStringPanel : SpawnerParameterPanelBase
    {
        public Text titleDisplay;
        public InputField inputField;
        public GameObject invalidIndicator;

        protected override void Initialize()
        {
            this.titleDisplay.text = title;
            // Any target other than StringA is treated as the cutscene, here and when writing.
            this.inputField.text = targetParameter == TargetParameter.StringA ? configuration.stringA : configuration.cutscene;
        }

        public void OnInputFieldChanged()
        {
            this.invalidIndicator.SetActive(false);

            // Trim also strips leading and trailing line breaks, so a pasted "intro\n" is stored
            // as "intro". Only breaks inside the text reach the check below. The field itself
            // keeps showing the untrimmed text.
            string value = this.inputField.text.Trim();
            // An empty string after trimming passes this check; for the cutscene it is stored as
            // is.
            if (value.IndexOfAny(new char[] { '=', '\n', '\r' }) >= 0)
            {
                this.invalidIndicator.SetActive(true);
                return;
            }

            // Only StringA has a rule in the cop; any cutscene name is accepted.
            if (targetParameter == TargetParameter.StringA && !configurationCop.IsValidStringA(value))
            {
                this.invalidIndicator.SetActive(true);
                return;
            }

            // Written only after both checks pass; the else branch covers every non-StringA
            // target.
            if (targetParameter == TargetParameter.StringA)
            {
                configuration.stringA = value;
            }
            else
            {
                configuration.cutscene = value;
            }
        }
    }

    /// <summary>
    /// Edits Spikes, OnlyDuringCutscene or Preview with a toggle; every value is valid.
    /// </summary>
    public class SpawnerBoolPanel : SpawnerParameterPanelBase
    {
        public Text titleDisplay;
        public Toggle toggle;

        protected override void Initialize()
        {
            this.titleDisplay.text = title;

            // For a target other than the three bools, the toggle keeps whatever state it had in
            // the scene.
            switch (targetParameter)
            {
                case TargetParameter.Spikes:
                    this.toggle.isOn = configuration.spikes;
                    break;
                case TargetParameter.OnlyDuringCutscene:
                    this.toggle.isOn = configuration.onlyDuringCutscene;
                    break;
                case TargetParameter.Preview:
                    this.toggle.isOn = configuration.preview;
                    break;
            }
        }

        /// <summary>
        /// The toggle can only produce true or false, so there is no cop check or indicator. Each
        /// change writes straight into the configuration.
        /// </summary>
        public void OnToggleChanged()
        {
            switch (targetParameter)
            {
                case TargetParameter.Spikes:
                    configuration.spikes = this.toggle.isOn;
                    break;
                case TargetParameter.OnlyDuringCutscene:
                    configuration.onlyDuringCutscene = this.toggle.isOn;
                    break;
                case TargetParameter.Preview:
                    configuration.preview = this.toggle.isOn;
                    break;
            }
        }
    }
}
