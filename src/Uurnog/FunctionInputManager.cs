/*
 * Answers per-frame questions about debug and accessibility function keys. Other managers, such as
 * DebugFeedManager and HUDManager, poll it from their Update. Most queries return false unless
 * InitializationManager reports Developer mode, so OnAwake must have run to fetch that manager
 * first. Pressed queries are true only on the frame a key goes down, Holding queries while it is
 * held, and Released queries on the frame it comes up.
 */
using DravaVia;
using UnityEngine;
using Rewired;

namespace Uurnog
{
    public class FunctionInputManager : OctopusManagerBase
    {
        InitializationManager initializationManager;

        public override void OnAwake()
        {
            this.initializationManager = Octopus.GetManager<InitializationManager>();
        }

        /// <summary>
        /// Gated to Developer mode, like every query except F4, F5, the F6 save-folder check and
        /// Shift+D.
        /// </summary>
        public bool PressedPlayMode()
        {
            if (this.initializationManager.initializationMode != InitializationManager.InitializationMode.Developer)
            {
                return false;
            }

            return Input.GetKeyDown(KeyCode.F1);
        }

        public bool PressedBuildMode()
        {
            if (this.initializationManager.initializationMode != InitializationManager.InitializationMode.Developer)
            {
                return false;
            }

            return Input.GetKeyDown(KeyCode.F2);
        }

        public bool PressedMusicMode()
        {
            if (this.initializationManager.initializationMode != InitializationManager.InitializationMode.Developer)
            {
                return false;
            }

            return Input.GetKeyDown(KeyCode.F3);
        }

        /// <summary>
        /// Not gated, so F4 and F5 respond in every initialization mode.
        /// </summary>
        public bool PressedDeuteranope()
        {
            return Input.GetKeyDown(KeyCode.F4);
        }

        public bool HoldingDeuteranope()
        {
            return Input.GetKey(KeyCode.F4);
        }

        public bool PressedProtanope()
        {
            return Input.GetKeyDown(KeyCode.F5);
        }

        public bool HoldingProtanope()
        {
            return Input.GetKey(KeyCode.F5);
        }

        public bool PressedBackgroundCheck()
        {
            if (this.initializationManager.initializationMode != InitializationManager.InitializationMode.Developer)
            {
                return false;
            }

            return Input.GetKeyDown(KeyCode.F6);
        }

        public bool ReleasedBackgroundCheck()
        {
            if (this.initializationManager.initializationMode != InitializationManager.InitializationMode.Developer)
            {
                return false;
            }

            return Input.GetKeyUp(KeyCode.F6);
        }

        /// <summary>
        /// Shares F6 with the background-check queries but has no mode gate, so in Developer mode
        /// one F6 press makes both this and PressedBackgroundCheck true.
        /// </summary>
        public bool PressedRevealSaveFolder()
        {
            return Input.GetKeyDown(KeyCode.F6);
        }

        public bool PressedScreenShot()
        {
            if (this.initializationManager.initializationMode != InitializationManager.InitializationMode.Developer)
            {
                return false;
            }

            return Input.GetKeyDown(KeyCode.F7);
        }

        public bool ReleasedScreenShot()
        {
            if (this.initializationManager.initializationMode != InitializationManager.InitializationMode.Developer)
            {
                return false;
            }

            return Input.GetKeyUp(KeyCode.F7);
        }

        public bool PressedHideHUD()
        {
            if (this.initializationManager.initializationMode != InitializationManager.InitializationMode.Developer)
            {
                return false;
            }

            return Input.GetKeyDown(KeyCode.F8);
        }

        /// <summary>
        /// Polled by DebugFeedManager, which lists human spawners when this is true.
        /// </summary>
        public bool PressedListHumans()
        {
            if (this.initializationManager.initializationMode != InitializationManager.InitializationMode.Developer)
            {
                return false;
            }

            return Input.GetKeyDown(KeyCode.F10);
        }

        /// <summary>
        /// Polled by DebugFeedManager to flip its static hideLogs flag.
        /// </summary>
        public bool PressedHideLogs()
        {
            if (this.initializationManager.initializationMode != InitializationManager.InitializationMode.Developer)
            {
                return false;
            }

            return Input.GetKeyDown(KeyCode.F11);
        }


        /// <summary>
        /// True on the frame D goes down while either Shift key is held, in any initialization
        /// mode.
        /// </summary>
        public bool PressedDevevloperMode()
        {
            return (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) && Input.GetKeyDown(KeyCode.D);
        }
    }
}
