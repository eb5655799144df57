namespace Uurnog
{
    using DravaVia;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    /* Handles the visibility of the cursor and mouse lock state. */
    public class CursorManager : OctopusManagerBase
    {
        // The octopus managers this CursorManager uses.
        private ModeManager modeManager;

        // The active scene in the last tick; used to detect scene changes.
        private int lastSceneIndex = -1;

        // Whether the cursor was shown last tick; used to make sure not to lock every frame.
        private bool lastShowCursor = true;

        /*==============================================================================================================
        OctopusManagerBase Functions
        ==============================================================================================================*/

        /* Do nothing on awake. */
        public override void OnAwake()
        { }

        /*==============================================================================================================
        Main Methods
        ==============================================================================================================*/

        /* Sets mouse lock state based on current state. */
        void Update()
        {
            int sceneIndex = SceneManager.GetActiveScene().buildIndex;
            // The mode manager is looked up again on each scene change, because managers may
            // differ between scenes. If the new scene has none, the old reference is kept.
            if(sceneIndex != lastSceneIndex)
            {
                if (Octopus.HasManager<ModeManager>())
                {
                    modeManager = Octopus.GetManager<ModeManager>();
                }
                lastSceneIndex = sceneIndex;
            }

            // The cursor is shown when the game is windowed or in any mode other than Play or
            // None. Otherwise it is hidden and locked.
            bool showCursor = false;
            if (!Screen.fullScreen)
            {
                showCursor = true;
            }
            else if (modeManager != null && modeManager.GetMode() != ModeManager.Mode.Play && modeManager.GetMode() != ModeManager.Mode.None)
            {
                showCursor = true;
            }
            // The lock state is written only when it changes, so the cursor is not locked again
            // every frame. Because lastShowCursor starts true, the first hidden frame applies the
            // lock.
            if (showCursor != lastShowCursor)
            {
                if (showCursor)
                {
                    Cursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;
                }
                else
                {
                    Cursor.visible = false;
                    Cursor.lockState = CursorLockMode.Locked;
                }
            }
            lastShowCursor = showCursor;
        }
    }
}
