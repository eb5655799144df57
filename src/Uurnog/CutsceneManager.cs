namespace Uurnog
{
    using DravaVia;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    /* Manages the playing of a cutscene. */
    public class CutsceneManager : OctopusManagerBase
    {
        // Whether the manager has been initialized.
        private bool initialized = false;

        // Whether a cutscene is playing.
        private bool playing = false;

        // The index of the cutscene controller currently being played.
        private int currentIndex;

        // How many seconds the current cutscene controller has been playing for.
        private float currentTime;

        // Cutscene controllers of this cutscene.
        private List<CutsceneController> cutsceneControllers = new List<CutsceneController>();

        // The octopus managers this CutsceneManager uses.
        private ZoneManager zoneManager;
        private ModeManager modeManager;

        /*==============================================================================================================
        OctopusManagerBase Functions
        ==============================================================================================================*/

        /* Do nothing on awake. */
        public override void OnAwake()
        { }

        /*==============================================================================================================
        Main Methods
        ==============================================================================================================*/

        /* Starts the cutscene. */
        public void Play()
        {
            if (!initialized)
            {
                zoneManager = Octopus.GetManager<ZoneManager>();
                modeManager = Octopus.GetManager<ModeManager>();
                initialized = true;
            }
            // Each call restarts from the first controller and rebuilds the list from every zone,
            // including inactive ones.
            playing = true;
            currentTime = 0;
            currentIndex = 0;
            cutsceneControllers.Clear();

            // Obtain cutscene controllers of this cutscene.
            var zones = zoneManager.zoneRoot.GetComponentsInChildren<Zone>(true);
            for (int i = 0; i < zones.Length; i++)
            {
                var controllers = zones[i].GetSpawnablesByType(typeof(CutsceneController));
                // Only the controllers whose stringA matches the cutscene named by the mode
                // manager belong to this cutscene.
                cutsceneControllers.AddRange(
                    controllers.Select(c => (CutsceneController)c).
                    Where(c => (c.GetConfiguration().stringA == modeManager.GetCutscene())).ToArray());
            }

            // Sort cutscene controllers based on their variation numbers.
            cutsceneControllers.Sort((x, y) => x.GetConfiguration().variation.CompareTo(y.GetConfiguration().variation));
        }

        /* Stops the cutscene. */
        public void Stop()
        {
            playing = false;
            cutsceneControllers.Clear();
        }

        /* Returns the currently active cutscene controller. */
        public CutsceneController GetCurrentCutsceneController()
        {
            if (!playing || currentIndex >= cutsceneControllers.Count)
            {
                return null;
            }
            return cutsceneControllers[currentIndex];
        }

        /* Manages cutscene-related operations. */
        void Update()
        {
            // Playback pauses while the mode is changing or exiting, or while the play menu is
            // open, and the current controller's timer does not advance.
            if (!playing || modeManager.IsChangingModeOrExiting() || modeManager.playMenuRoot.IsActive())
            {
                return;
            }
            var controller = GetCurrentCutsceneController();
            if (controller == null)
            {
                playing = false;
                modeManager.CutsceneEnded();
                return;
            }
            // If the next controller sits in another zone, the camera follows it there before the
            // controller updates.
            if (controller.zone != modeManager.currentZone)
            {
                modeManager.ActivateZone(modeManager.currentZone, controller.zone, true, true, false, false, false, false);
            }
            controller.ActiveUpdate();
            currentTime += Time.deltaTime;
            // floatC is how long each controller plays, in seconds. When time runs out, playback
            // moves on to the next controller, and after the last one the mode manager is told
            // that the cutscene has ended.
            if (currentTime >= controller.GetConfiguration().floatC)
            {
                currentTime = 0;
                currentIndex++;
                if (currentIndex == cutsceneControllers.Count)
                {
                    playing = false;
                    modeManager.CutsceneEnded();
                }
            }
        }
    }
}
