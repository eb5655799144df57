/*
 * Edits a zone's background color as eight hex digits in the order RRGGBBAA, using the shared
 * parsing in ZoneColorPanelBase. When Apply is given an invalid field, it leaves both the zone and
 * the camera unchanged.
 */
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;
using static Uurnog.ZoneEditor;

namespace Uurnog
{
    public class ZoneBackgroundPanel : ZoneColorPanelBase
    {
        protected override void Initialize()
        {
            // For example, opaque red is written as "FF0000FF". OnInputFieldChanged is then called
            // to validate the text and set the preview.
            var backgroundColor = (Color32)zone.backgroundColor;
            inputField.text =
                backgroundColor.r.ToString("X2") +
                backgroundColor.g.ToString("X2") +
                backgroundColor.b.ToString("X2") +
                backgroundColor.a.ToString("X2");

            OnInputFieldChanged();
        }

        public override void Apply(bool isCurrentZone)
        {
            if (invalidIndicator.activeSelf)
            {
                return;
            }

            TryParseColor(out var color);
            zone.backgroundColor = color;

            // The main camera is recolored only when the zone is the current one, so the change
            // takes effect at once.
            if (isCurrentZone)
            {
                Camera.main.backgroundColor = color;
            }
        }
    }
}
