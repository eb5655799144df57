/*
 * Lets the user edit the bloom settings of the zone that ModeManager reports as current, using
 * sliders, a dropdown and two labels. Update calls Setup every frame, which points the shared
 * field s at the current zone's settings and refills the controls only when the zone changes or a
 * refill is forced. OnSettingChanged writes the controls back into s, and the step methods change
 * s directly and then force a refill. Most threshold, intensity and hue-frequency sliders hold the
 * square root of the stored value, and the stored value is the slider value squared. While Setup
 * writes the controls, ignoreCallbacks is set, so OnSettingChanged ignores the change events that
 * those writes raise.
 */
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
    public class BloomSettingsPanel : MonoBehaviour
    {
        ModeManager modeManager;

        public Dropdown blendMode;
        public Slider rLowerThreshold;
        public Slider gLowerThreshold;
        public Slider bLowerThreshold;
        public Slider rUpperThreshold;
        public Slider gUpperThreshold;
        public Slider bUpperThreshold;
        public Slider rIntensity;
        public Slider gIntensity;
        public Slider bIntensity;
        public Slider preColorSwap;
        public Text preSwapLabel;
        public Slider hue;
        public Slider hueShiftFrequency;
        public Slider hueShiftAmount;
        public Slider postColorSwap;
        public Text postSwapLabel;
        public Slider blurDistance;

        private Zone lastCurrentZone;
        /// <summary>
        /// The current zone's settings object. It is compared with null, so it is a reference:
        /// writes through s change the zone's settings directly.
        /// </summary>
        private BloomManager.BloomSettings s;

        /// <summary>
        /// Set while Setup or a step method writes to the controls, so OnSettingChanged does not
        /// read back values that are only partly updated.
        /// </summary>
        private bool ignoreCallbacks;

        /// <summary>
        /// The step methods use both values: they multiply by stepMultiplier and add or subtract
        /// stepLength.
        /// </summary>
        public float stepLength;
        public float stepMultiplier = 1.35f;

        /// <summary>
        /// Indexed by the rounded pre- and post-swap slider values, so those sliders must stay
        /// within 0–5.
        /// </summary>
        private string[] swapModes = new string[] { "RGB", "RBG", "GRB", "GBR", "BRG", "BGR" };

        private void Awake()
        {
            modeManager = Octopus.GetManager<ModeManager>();
        }

        private void Update()
        {
            Setup();
        }

        /// <summary>
        /// Returns early and leaves s as it was when there is no current zone. Controls are
        /// refilled only when forceUpdateValues is true or the zone differs from the last one
        /// loaded, so calling this every frame does not overwrite the user's edits.
        /// </summary>
        private void Setup(bool forceUpdateValues = false)
        {
            var currentZone = modeManager.currentZone;
            if (currentZone == null)
            {
                return;
            }
            s = currentZone.bloomSettings;

            if (s != null)
            {
                // The previous flag is kept and restored afterwards, so a caller that already
                // suppresses callbacks stays suppressed.
                bool ignoreState = ignoreCallbacks;
                ignoreCallbacks = true;

                if (forceUpdateValues || lastCurrentZone != currentZone)
                {
                    blendMode.value = (int)s.blendMode;
                    // The stored value is squared, so the slider shows its square root. For
                    // example, 0.25 is shown as 0.5. This gives the low end more slider travel.
                    rLowerThreshold.value = Mathf.Sqrt(s.lowerThreshold.r);
                    gLowerThreshold.value = Mathf.Sqrt(s.lowerThreshold.g);
                    bLowerThreshold.value = Mathf.Sqrt(s.lowerThreshold.b);
                    rUpperThreshold.value = Mathf.Sqrt(s.upperThreshold.r);
                    gUpperThreshold.value = Mathf.Sqrt(s.upperThreshold.g);
                    bUpperThreshold.value = Mathf.Sqrt(s.upperThreshold.b);
                    rIntensity.value = Mathf.Sqrt(s.intensity.r);
                    gIntensity.value = Mathf.Sqrt(s.intensity.g);
                    bIntensity.value = Mathf.Sqrt(s.intensity.b);
                    preColorSwap.value = (float)s.preColorSwap;
                    hue.value = s.hue;
                    hueShiftFrequency.value = Mathf.Sqrt(s.hueShiftFrequency);
                    hueShiftAmount.value = s.hueShiftAmount;
                    postColorSwap.value = (float)s.postColorSwap;
                    blurDistance.value = s.blurSpread;

                    lastCurrentZone = currentZone;
                    RefreshSwapLabels();
                }

                ignoreCallbacks = ignoreState;
            }
        }

        /// <summary>
        /// Setup runs first so that s belongs to the current zone. If the zone has changed since
        /// the last Update, the controls are first reloaded from the new zone, with callbacks
        /// suppressed, and the values written back below are that zone's own values.
        /// </summary>
        public void OnSettingChanged()
        {
            if (ignoreCallbacks)
            {
                return;
            }

            Setup();

            if (s == null)
            {
                return;
            }

            s.blendMode = (BloomManager.BlendMode)blendMode.value;
            // Squaring undoes the square root taken in Setup. For example, a slider at 0.3 stores
            // 0.09.
            s.lowerThreshold.r = rLowerThreshold.value * rLowerThreshold.value;
            s.lowerThreshold.g = gLowerThreshold.value * gLowerThreshold.value;
            s.lowerThreshold.b = bLowerThreshold.value * bLowerThreshold.value;
            s.upperThreshold.r = rUpperThreshold.value * rUpperThreshold.value;
            s.upperThreshold.g = gUpperThreshold.value * gUpperThreshold.value;
            s.upperThreshold.b = bUpperThreshold.value * bUpperThreshold.value;
            s.intensity.r = rIntensity.value * rIntensity.value;
            s.intensity.g = gIntensity.value * gIntensity.value;
            s.intensity.b = bIntensity.value * bIntensity.value;
            // Rounded because the slider is continuous but the value is used as an index into
            // swapModes.
            s.preColorSwap = Mathf.RoundToInt(preColorSwap.value);
            s.hue = hue.value;
            s.hueShiftFrequency = hueShiftFrequency.value * hueShiftFrequency.value;
            s.hueShiftAmount = hueShiftAmount.value;
            s.postColorSwap = Mathf.RoundToInt(postColorSwap.value);
            s.blurSpread = blurDistance.value;

            RefreshSwapLabels();
        }

        /// <summary>
        /// A direction of 1 steps up, and any other value steps down. Both the lower and upper
        /// thresholds move together. Setup(true) then pushes the new stored values into the
        /// sliders.
        /// </summary>
        public void ThresholdStep(int direction)
        {
            bool ignoreState = ignoreCallbacks;
            ignoreCallbacks = true;

            if (direction == 1)
            {
                StepUp(ref s.lowerThreshold.r, ref s.lowerThreshold.g, ref s.lowerThreshold.b);
                StepUp(ref s.upperThreshold.r, ref s.upperThreshold.g, ref s.upperThreshold.b);
            }
            else
            {
                StepDown(ref s.lowerThreshold.r, ref s.lowerThreshold.g, ref s.lowerThreshold.b);
                StepDown(ref s.upperThreshold.r, ref s.upperThreshold.g, ref s.upperThreshold.b);
            }

            // The flag is restored before Setup, which sets its own suppression while it writes
            // the sliders.
            ignoreCallbacks = ignoreState;
            Setup(true);
        }
        
        public void IntensityStep(int direction)
        {
            bool ignoreState = ignoreCallbacks;
            ignoreCallbacks = true;

            if (direction == 1)
            {
                StepUp(ref s.intensity.r, ref s.intensity.g, ref s.intensity.b);
            }
            else
            {
                StepDown(ref s.intensity.r, ref s.intensity.g, ref s.intensity.b);
            }

            ignoreCallbacks = ignoreState;
            Setup(true);
        }

        /// <summary>
        /// Multiplying and then adding stepLength lets a value leave 0, which multiplying alone
        /// could not do. For example, with stepLength 0.01, 0.2 becomes 0.2×1.35+0.01 = 0.28, and
        /// the result is capped at 1.
        /// </summary>
        private void StepUp(ref float r, ref float g, ref float b)
        {
            r = Mathf.Min(r * stepMultiplier + stepLength, 1f);
            g = Mathf.Min(g * stepMultiplier + stepLength, 1f);
            b = Mathf.Min(b * stepMultiplier + stepLength, 1f);
        }

        /// <summary>
        /// Uses the mirror steps of StepUp and floors the result at 0. It is not an exact inverse:
        /// with stepLength 0.01, 0.28 becomes 0.28/1.35−0.01 ≈ 0.197, not 0.2.
        /// </summary>
        private void StepDown(ref float r, ref float g, ref float b)
        {
            r = Mathf.Max(r * (1f / stepMultiplier) - stepLength, 0f);
            g = Mathf.Max(g * (1f / stepMultiplier) - stepLength, 0f);
            b = Mathf.Max(b * (1f / stepMultiplier) - stepLength, 0f);
        }

        private void RefreshSwapLabels()
        {
            preSwapLabel.text = "Pre-Swap (" + GetColoredString(swapModes[s.preColorSwap]) + ")";
            postSwapLabel.text = "Post-Swap (" + GetColoredString(swapModes[s.postColorSwap]) + ")";
        }

        /// <summary>
        /// Wraps each R, G and B letter in a rich-text color tag and drops any other character. The
        /// parameter hides the settings field s inside this method.
        /// </summary>
        string GetColoredString(string s)
        {
            string c = string.Empty;

            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == 'R')
                {
                    c += "<color=#FF3232>R</color>";
                }
                else if (s[i] == 'G')
                {
                    c += "<color=#00FF00>G</color>";
                }
                else if (s[i] == 'B')
                {
                    c += "<color=#6464FF>B</color>";
                }
            }

            return c;
        }
    }
}
