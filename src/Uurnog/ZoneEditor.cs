/*
 * Opens a zone's settings as a column of panels, one instance for each prefab. Activate creates
 * the panels and Deactivate destroys them, so the two calls must alternate. OnOK calls Apply on
 * every panel and then closes. Escape closes without applying.
 */
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
    public class ZoneEditor : MonoBehaviour
    {
        private bool initialized;
        public const float panelSpacing = 2f;
        public ZoneParameterPanelBase[] panelPrefabs;
        private ZoneParameterPanelBase[] panels;
        private BuilderManager builderManager;
        private ModeManager modeManager;
        private Zone zone;

        public void Activate(Zone zone)
        {
            if (!initialized)
            {
                builderManager = Octopus.GetManager<BuilderManager>();
                modeManager = Octopus.GetManager<ModeManager>();
                // Sized once from panelPrefabs, and its slots are overwritten on each Activate.
                panels = new ZoneParameterPanelBase[panelPrefabs.Length];
                initialized = true;
            }

            this.zone = zone;

            // Panels stack downward from this point, and ZoneParameterPanelBase.Create moves the
            // cursor for each one.
            Vector2 cursor = new Vector2(16f, 0f);

            for (int i = 0; i < panelPrefabs.Length; i++)
            {
                panels[i] = ZoneParameterPanelBase.Create(panelPrefabs[i], this, zone, ref cursor);
            }

            gameObject.SetActive(true);
            TransformTools.SetPositionXY(transform, zone.transform.position);
        }

        public void OnOK()
        {
            for (int i = 0; i < panels.Length; i++)
            {
                // Tells each panel whether the zone being edited is the current zone, so a panel
                // can update live state.
                panels[i].Apply(modeManager.currentZone == zone);
            }

            Deactivate();
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Deactivate();
            }
        }

        public void Deactivate()
        {
            for (int i = 0; i < panels.Length; i++)
            {
                Destroy(panels[i].gameObject);
            }

            // No indicator is handed back when exiting exclusive mode.
            builderManager.ExitExclusiveMode(null);
            gameObject.SetActive(false);
        }
    }
}
