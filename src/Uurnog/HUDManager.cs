/*
 * Each frame, shows or hides the HUD root from a developer toggle and the ModeManager state.
 */
using UnityEngine;
using DravaVia;

namespace Uurnog
{
    public class HUDManager : OctopusManagerBase
    {
        ModeManager modeManager;
        DebugFeedManager debugFeedManager;
        FunctionInputManager functionInputManager;

        public GameObject hudRoot;
        public HeartsDisplay heartDisplay;
        public CoinDisplay coinDisplay;
        public BackpackDisplay backpackDisplay;
        public ItemGuideDisplay itemGuideDisplay;
        public StackDisplay stackDisplay;

        /// <summary>
        /// Static, so the F8 toggle persists across scene loads and is shared by every HUDManager.
        /// </summary>
        static bool _hideHud;
        public static bool hideHud
        {
            get
            {
                return _hideHud;
            }
            set
            {
                _hideHud = value;
            }
        }

        public override void OnAwake()
        {
            this.modeManager = Octopus.GetManager<ModeManager>();
            this.debugFeedManager = Octopus.GetManager<DebugFeedManager>();
            this.functionInputManager = Octopus.GetManager<FunctionInputManager>();
        }

        void Update()
        {
            if (functionInputManager.PressedHideHUD())
            {
                _hideHud = !_hideHud;
                debugFeedManager.LogSpecial("Hide HUD: " + _hideHud);
            }
            // The HUD is shown only when it is not toggled off, no mode change is running, no
            // cutscene is set and the camera is not Free. This runs every frame, so any other code
            // that activates hudRoot is overridden on the next Update.
            hudRoot.SetActive(!_hideHud && !modeManager.IsChangingBetweenDifferentModes() && string.IsNullOrEmpty(modeManager.GetCutscene()) && modeManager.GetCameraMode() != ModeManager.CameraMode.Free);
        }
    }
}
