/*
 * Base class for the zone editor panels. Create instantiates a prefab, attaches it to the editor
 * at the cursor position, binds the editor and zone, and calls Initialize. It then moves the
 * cursor below the panel. ZoneEditor calls Apply on OK.
 */
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
    public abstract class ZoneParameterPanelBase : MonoBehaviour
    {
        protected ZoneEditor zoneEditor;
        protected Zone zone;

        public static ZoneParameterPanelBase Create(ZoneParameterPanelBase prefab,
            ZoneEditor zoneEditor, Zone zone, ref Vector2 cursor)
        {
            var panel = Instantiate(prefab);
            panel.name = prefab.name;
            panel.transform.SetParent(zoneEditor.transform);
            // The scale is reset after SetParent, because reparenting keeps the world transform by
            // default and can change the local scale.
            panel.transform.localScale = Vector3.one;
            panel.transform.localPosition = cursor;
            panel.zoneEditor = zoneEditor;
            panel.zone = zone;
            panel.Initialize();

            // Moves the cursor down by the panel's height plus the spacing. For example, a 40-unit
            // panel at y 0 puts the next panel at y −42.
            cursor.y -= panel.GetComponent<RectTransform>().rect.height;
            cursor.y -= ZoneEditor.panelSpacing;

            return panel;
        }

        protected abstract void Initialize();
        public abstract void Apply(bool isCurrentZone);
    }
}
