/*
 * Lets the user mark the zone as the prologue zone or the start zone. Initialize arms a button
 * when the zone already holds that role, and each button press arms its role and shows the active
 * sprite. Apply assigns every armed role on ModeManager. Nothing in the panel disarms a role once
 * it is armed.
 */
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;
using static Uurnog.ZoneEditor;
using static UnityEngine.UI.Toggle;

namespace Uurnog
{
    public class ZoneIsStartOrProloguePanel : ZoneParameterPanelBase
    {
        private ModeManager modeManager;
        public Image prologueButtonImage;
        public Image startButtonImage;
        public Sprite activeSprite;
        bool prologueArmed;
        bool startArmed;

        protected override void Initialize()
        {
            modeManager = Octopus.GetManager<ModeManager>();

            if (modeManager.prologueZone == zone)
            {
                prologueButtonImage.sprite = activeSprite;
                prologueArmed = true;
            }
            if (modeManager.startZone == zone)
            {
                startButtonImage.sprite = activeSprite;
                startArmed = true;
            }
        }

        public void OnPrologueButton()
        {
            prologueButtonImage.sprite = activeSprite;
            prologueArmed = true;
        }

        public void OnStartButton()
        {
            startButtonImage.sprite = activeSprite;
            startArmed = true;
        }

        /// <summary>
        /// Only armed roles are written, and a role already held is assigned the same zone again.
        /// </summary>
        public override void Apply(bool isCurrentZone)
        {
            if (prologueArmed)
            {
                modeManager.prologueZone = zone;
            }
            if (startArmed)
            {
                modeManager.startZone = zone;
            }
        }
    }
}
