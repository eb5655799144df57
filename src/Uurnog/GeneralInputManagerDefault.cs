/*
 * Reads menu and navigation input from Rewired's system player. Setup is deferred to Update. It
 * waits until ReInput is ready, then runs once to attach every joystick already present to the
 * system player. It also subscribes to connect and disconnect events so that joysticks arriving or
 * leaving later are added or removed. Until setup has run, every query returns false instead of
 * touching the still-null player. OnDestroy unsubscribes only if setup happened, which matches the
 * subscription.
 */
using UnityEngine;
using Rewired;
using DravaVia;

namespace Uurnog
{
	public class GeneralInputManagerDefault : GeneralInputManagerBase
    {
        /// <summary>
        /// Null until the first ready Update, which is why every query checks initialized before
        /// using it.
        /// </summary>
        private Rewired.Player rewiredPlayer;
        private bool initialized;

        // -------------------------------------------------------------------------
        // Functions                                                               -
        // -------------------------------------------------------------------------

        private void Update()
        {
            // Rewired is not touched before ReInput reports ready, so setup is retried every frame
            // until then.
            if (false == ReInput.isReady)
            {
                return;
            }

            if (false == initialized)
            {
                rewiredPlayer = ReInput.players.GetSystemPlayer();
                // Assign joysticks to the System Player when they are connected
                foreach(var joystick in ReInput.controllers.Joysticks)
                {
                    // The false argument asks Rewired not to remove the joystick from any other
                    // player it is assigned to.
                    rewiredPlayer.controllers.AddController(joystick, false);
                }

                // Subscribed only once because of the initialized flag. OnDestroy removes both
                // handlers under the same flag.
                ReInput.ControllerConnectedEvent += OnControllerConnected;
                ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;

                initialized = true;
            }
        }

        /// <summary>
        /// Only joysticks are tracked here; other controller types are ignored.
        /// </summary>
        private void OnControllerConnected(ControllerStatusChangedEventArgs args)
        {
            if (args.controllerType == ControllerType.Joystick)
            {
                Joystick joystick = ReInput.controllers.GetJoystick(args.controllerId);
                rewiredPlayer.controllers.AddController(joystick, false);
            }
        }

        /// <summary>
        /// Mirrors the connect handler by removing the same joystick by its controller id.
        /// </summary>
        private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
        {
            if (args.controllerType == ControllerType.Joystick)
            {
                Joystick joystick = ReInput.controllers.GetJoystick(args.controllerId);
                rewiredPlayer.controllers.RemoveController(joystick);
            }
        }

        public override bool PressedMenu()
        {
            if (false == initialized)
            {
                return false;
            }

            // The string is a Rewired action name and has to match an action defined in the input
            // configuration.
            return rewiredPlayer.GetButtonDown("Menu");
        }

        public override bool PressedCancel()
        {
            if (false == initialized)
            {
                return false;
            }

            return rewiredPlayer.GetButtonDown("Cancel");
        }

        public override bool PressedLeft()
        {
            if (false == initialized)
            {
                return false;
            }

            return rewiredPlayer.GetButtonDown("Left");
        }

        public override bool PressedRight()
        {
            if (false == initialized)
            {
                return false;
            }

            return rewiredPlayer.GetButtonDown("Right");
        }

        public override bool PressedUp()
        {
            if (false == initialized)
            {
                return false;
            }

            return rewiredPlayer.GetButtonDown("Up");
        }

        public override bool PressedDown()
        {
            if (false == initialized)
            {
                return false;
            }

            return rewiredPlayer.GetButtonDown("Down");
        }

        public override bool PressedSubmit()
        {
            if (false == initialized)
            {
                return false;
            }

            return rewiredPlayer.GetButtonDown("Submit");
        }

        public override bool HoldingSubmit()
        {
            if (false == initialized)
            {
                return false;
            }

            // Unlike PressedSubmit, this uses GetButton, which stays true for as long as the
            // action is held.
            return rewiredPlayer.GetButton("Submit");
        }

        /// <summary>
        /// Guarded so that handlers are only removed when Update actually added them.
        /// </summary>
        private void OnDestroy()
        {
            if (true == initialized)
            {
                ReInput.ControllerConnectedEvent -= OnControllerConnected;
                ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
            }
        }
    }
}
