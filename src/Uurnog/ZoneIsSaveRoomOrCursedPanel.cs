/*
 * Mirrors a zone's save-room and cursed flags in two toggles. Initialize copies the flags into the
 * toggles. Apply writes both flags back unconditionally.
 */
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;
using static Uurnog.ZoneEditor;
using static UnityEngine.UI.Toggle;

namespace Uurnog
{
    public class ZoneIsSaveRoomOrCursedPanel : ZoneParameterPanelBase
    {
        public Toggle isSaveRoomToggle;
        public Toggle isCursedToggle;

        protected override void Initialize()
        {
            isSaveRoomToggle.isOn = zone.isSaveRoom;
            isCursedToggle.isOn = zone.isCursed;
        }

        public override void Apply(bool isCurrentZone)
        {
            zone.isSaveRoom = isSaveRoomToggle.isOn;
            zone.isCursed = isCursedToggle.isOn;
        }
    }
}
