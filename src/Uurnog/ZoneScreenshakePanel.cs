/*
 * Edits a zone's camera-shake amount as text. OnInputFieldChanged accepts numbers from 0 to 1,
 * with both ends included. Apply stores the parsed value only while the invalid indicator is
 * hidden.
 */
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;
using static Uurnog.ZoneEditor;

namespace Uurnog
{
    public class ZoneScreenshakePanel : ZoneParameterPanelBase
    {
        private bool initialized;
        public InputField inputField;
        public GameObject invalidIndicator;

        protected override void Initialize()
        {
            if (!initialized)
            {
                initialized = true;
            }

            inputField.text = zone.cameraShake.ToString();
        }

        /// <summary>
        /// Returns until Initialize has set the flag, so no validation runs before the panel is
        /// bound to a zone.
        /// </summary>
        public void OnInputFieldChanged()
        {
            if (!initialized)
            {
                return;
            }

            invalidIndicator.SetActive(false);

            string s = inputField.text;

            // float.TryParse uses the current culture, so the accepted decimal separator depends
            // on it.
            if (!float.TryParse(s, out var result))
            {
                invalidIndicator.SetActive(true);
                return;
            }

            if (result < 0f || result > 1f)
            {
                invalidIndicator.SetActive(true);
            }
        }

        public override void Apply(bool isCurrentZone)
        {
            if (invalidIndicator.activeSelf)
            {
                return;
            }

            // Reached only while the indicator is hidden, which means the last validation of this
            // text parsed it and found it within the range.
            zone.cameraShake = float.Parse(inputField.text);
        }
    }
}
