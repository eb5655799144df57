/*
 * Edits a zone's name and rejects names that are blank after trimming or already used by another
 * zone. The set of taken names is rebuilt on each Initialize from every zone under ZoneManager's
 * root, inactive zones included. Apply stores the trimmed text only while the invalid indicator is
 * hidden.
 */
using DravaVia;
using System.Linq;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;
using static Uurnog.ZoneEditor;

namespace Uurnog
{
    public class ZoneNamePanel : ZoneParameterPanelBase
    {
        private bool initialized;
        private ZoneManager zoneManager;
        private string[] zoneNames;
        public InputField inputField;
        public GameObject invalidIndicator;
        protected override void Initialize()
        {
            if (!initialized)
            {
                zoneManager = Octopus.GetManager<ZoneManager>();
                initialized = true;
            }

            // The zone being edited is excluded, so keeping its current name stays valid. This
            // list is filled before the text is set, so checking the initial name can use it.
            zoneNames = zoneManager.zoneRoot.GetComponentsInChildren<Zone>(true)
                .Where(z => z != zone)
                .Select(z => z.name)
                .ToArray();

            inputField.text = zone.name;
        }

        /// <summary>
        /// Returns until Initialize has run, because zoneNames does not exist before then.
        /// </summary>
        public void OnInputFieldChanged()
        {
            if (!initialized)
            {
                return;
            }

            invalidIndicator.SetActive(false);

            string s = inputField.text.Trim();
            if (string.IsNullOrEmpty(s))
            {
                invalidIndicator.SetActive(true);
            }

            // The comparison is exact, so names that differ only in case are both accepted.
            if (zoneNames.Contains(s))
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

            zone.name = inputField.text.Trim();
        }
    }
}
