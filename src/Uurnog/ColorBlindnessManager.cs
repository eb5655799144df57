/*
 * Lets two function-key inputs choose a colour-blindness simulation mode and shows the simulator
 * only while either input is held. Manager references are fetched lazily inside Update, so no
 * setup call is needed before use.
 */
namespace Uurnog
{
    using jp.gulti.ColorBlind;
    using DravaVia;
    using UnityEngine;

    /* Handles colorblindness simulations. */
    public class ColorBlindnessManager : OctopusManagerBase
    {
        // The colorblindness simulator to use.
        public ColorBlindnessSimulator colorBlindnessSimulator;

        // The octopus managers this ColorBlindessManager uses.
        private DebugFeedManager debugFeedManager;
        private FunctionInputManager functionInputManager;

        /*==============================================================================================================
        OctopusManagerBase Functions
        ==============================================================================================================*/

        /* Do nothing on awake. */
        public override void OnAwake()
        { }

        /*==============================================================================================================
        Internal Methods
        ==============================================================================================================*/

        /* Simulates colorblindesses upon input. */
        void Update()
        {
            // Find managers if not yet found.
            if (debugFeedManager == null)
            {
                // The lookups repeat on every frame until each returns a non-null manager.
                debugFeedManager = Octopus.GetManager<DebugFeedManager>();
            }
            if (functionInputManager == null)
            {
                functionInputManager = Octopus.GetManager<FunctionInputManager>();
            }

            // Handle input.
            if (functionInputManager.PressedDeuteranope())
            {
                // A press both logs to the debug feed and sets the mode.
                debugFeedManager.LogSpecial("Simulating Deuteranope");
                colorBlindnessSimulator.BlindMode = ColorBlindnessSimulator.ColorBlindMode.Deuteranope;
            }
            // If both are pressed in the same frame, this check runs last, so Protanope wins.
            if (functionInputManager.PressedProtanope())
            {
                debugFeedManager.LogSpecial("Simulating Protanope");
                colorBlindnessSimulator.BlindMode = ColorBlindnessSimulator.ColorBlindMode.Protanope;
            }
            // Releasing both inputs hides the simulator but keeps the last chosen mode for the
            // next time it is shown.
            colorBlindnessSimulator.gameObject.SetActive(functionInputManager.HoldingDeuteranope() || functionInputManager.HoldingProtanope());
        }
    }
}
