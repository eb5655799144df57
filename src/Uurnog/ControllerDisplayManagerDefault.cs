using UnityEngine;
using UnityEngine.UI;
using DravaVia;

namespace Uurnog
{
    // -------------------------------------------------------------------------
    // ControllerDisplayManagerDefault                                         -
    // -------------------------------------------------------------------------
    // Type: Custom                                                            -
    // Kind: Concrete                                                          -
    // -------------------------------------------------------------------------
    // An octopus component that shows the controller assignment displays of   -
    // both players.                                                           -
    // -------------------------------------------------------------------------
    // Public API                    | Description                             -
    // -------------------------------------------------------------------------
    // no public API                                                           -
    // -------------------------------------------------------------------------
    // Serialized Variables          | Description                             -
    // -------------------------------------------------------------------------
    // no serialized variable                                                  -
    // -------------------------------------------------------------------------
    // Serialized Component Fields   | Description                             -
    // -------------------------------------------------------------------------
    // unassignedSprite              | The mesh to be used for unassigned      -
    //                                 devices.                                -
    // keyboardSprite                | The mesh to be used for keyboards.      -
    // gamepadSprite                 | The mesh to be used for gamepads.       -
    // humanVariations               | The human variation prefab.             -
    // playerDisplays                | References to the two player displays.  -
    // -------------------------------------------------------------------------
    // Non-Serialized Variables      | Description                             -
    // -------------------------------------------------------------------------
    // playerInputManager            | The cached player input manager.        -
    // modeManager                   | The cached mode manager.                -
    // initializationManager         | The cached initialization manager.      -
    // singletonManager              | The cached singleton manager.           -
    // initialized                   | Whether this manager has been           -
    //                                 initialized yet or not.                 -
    // showPlayerDisplaysNow         | If true, indicates to show player       -
    //                                 displays at the next possible period.   -
    // -------------------------------------------------------------------------
    // Non-Serialized Fields         | Description                             -
    // -------------------------------------------------------------------------
    // no public field                                                         -
    // -------------------------------------------------------------------------
    public partial class ControllerDisplayManagerDefault : OctopusManagerBase
    {
        private PlayerInputManagerDefault playerInputManager;
        private ModeManager               modeManager;
        private InitializationManager     initializationManager;
        private SingletonManager          singletonManager;

        private bool initialized;

        /// <summary>
        /// Starts true so that the displays appear once at the first point where play allows it.
        /// </summary>
        private bool showPlayerDisplaysNow = true;

        public Mesh unassignedSprite;
        public Mesh keyboardSprite;
        public Mesh gamepadSprite;

        public HumanVariations humanVariations;

        public PlayerDisplay[] playerDisplays;

        /// <summary>
        /// Controller reassignment requests a show, and the show is deferred until the game is in
        /// play.
        /// </summary>
        private void OnControllersReassigned()
        {
            showPlayerDisplaysNow = true;
        }

        public override void OnAwake()
        {
            base.OnAwake();

            this.playerInputManager    = Octopus.GetManager<PlayerInputManagerDefault>();
            this.initializationManager = Octopus.GetManager<InitializationManager>();
            this.singletonManager      = Octopus.GetManager<SingletonManager>();
            this.modeManager           = Octopus.GetManager<ModeManager>();
        }

        /// <summary>
        /// Waits for the player input manager to finish initialising before subscribing and
        /// initialising the displays. Every display must be initialised before its Update runs
        /// below.
        /// </summary>
        private void Update()
        {
            /* initialize the manager once the player input manager is ready */
            if (false == initialized)
            {
                if (false == playerInputManager.initialized)
                {
                    return;
                }

                playerInputManager.onControllersReassigned += OnControllersReassigned;

                foreach (var displayBox in playerDisplays)
                {
                    displayBox.Initialize(this);
                }
                initialized = true;
            }

            // The show is held back while the play menu is open, outside Play mode, or during a
            // mode change, and the flag stays set until then.
            if (showPlayerDisplaysNow 
                && !modeManager.playMenuRoot.IsActive() 
                && modeManager.GetMode() == ModeManager.Mode.Play
                && !modeManager.IsChangingModeOrExiting())                
            {
                if (showPlayerDisplaysNow)
                {
                    foreach(var displayBox in playerDisplays)
                    {
                        displayBox.Show();
                    }

                    showPlayerDisplaysNow = false;
                }
            }

            // Runs every frame after initialisation so that boxes keep animating and hiding after
            // they are shown.
            foreach(var displayBox in playerDisplays)
            {
                displayBox.Update();
            }
        }

        private void OnDestroy()
        {
            // Unsubscribes only if the subscription in Update actually happened.
            if (true == initialized)
            {
                playerInputManager.onControllersReassigned -= OnControllersReassigned;
            }
        }
    }
}
