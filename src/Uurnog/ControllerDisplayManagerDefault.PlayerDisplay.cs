using UnityEngine;
using DravaVia;

namespace Uurnog
{
    // -------------------------------------------------------------------------
    // PlayerDisplay                                                           -
    // -------------------------------------------------------------------------
    // Type: Custom                                                            -
    // Kind: Concrete                                                          -
    // -------------------------------------------------------------------------
    // A nested type of script 'ControllerDisplayManagerDefault'.              -
    // Shows the input device assignment of this specific player, such as     -
    // the input device mesh and the current character mesh.                   -
    // -------------------------------------------------------------------------
    // Public API                    | Description                             -
    // -------------------------------------------------------------------------
    // Initialize                    | Initialize this player display.         -
    // Show                          | Shows this player display.              -
    // Update                        | Update this player display.             -
    // -------------------------------------------------------------------------
    // Serialized Variables          | Description                             -
    // -------------------------------------------------------------------------
    // showTime                      | The duration to display the display box -
    //                                 after an update.                        -
    // startFrameWidth               | The start width of the display frame.   -
    // frameWidthWithoutText         | The width of the frame without the      -
    //                                 width of the input device text.         -
    // expandSpeed                   | The speed of the width expansion.       -
    // -------------------------------------------------------------------------
    // Serialized Component Fields   | Description                             -
    // -------------------------------------------------------------------------
    // root                          | The root object of the display.         -
    // frame                         | The frame image that is resized to fit  -
    //                                 the input device text.                  -
    // playerMode                    | The mode of the player.                 -
    // characterMeshFilter           | The mesh filter to display the current  -
    //                                 character mesh on.                      -
    // inputDeviceMeshFilter         | The mesh filter to display the current  -
    //                                 icon with.                              -
    // inputDeviceText               | The human-readable text of the input    -
    //                                 device name.                            -
    // expandGradient                | The colour gradient of the frame while  -
    //                                 resizing.                               -
    // -------------------------------------------------------------------------
    // Non-Serialized Variables      | Description                             -
    // -------------------------------------------------------------------------
    // inputDeviceTextTransform      | The cached rect transform of the input  -
    //                                 device text.                            -
    // showCountdown                 | The display countdown in seconds left.  -
    // frameWidth                    | The current frame width of the display -
    //                                 panel.                                  -
    // controllerDisplayManager      | The cached controller display manager.  -
    // playerInputManager            | The cached player input manager.        -
    // initializationManager         | The cached initialization manager.      -
    // singletonManager              | The cached singleton manager.           -
    // humanVariations               | The cached human variations prefab.     -
    // -------------------------------------------------------------------------
    public partial class ControllerDisplayManagerDefault : OctopusManagerBase
    {
        /// <summary>
        /// One on-screen box showing a player's character and input device. It widens to fit the
        /// device text while it is shown, then shrinks and hides itself.
        /// </summary>
        [System.Serializable]
        public class PlayerDisplay
        {
            public GameObject root;
            public UnityEngine.UI.Image frame;
            public PlayerMode playerMode;
            public MeshFilter characterMeshFilter;
            public MeshFilter inputDeviceMeshFilter;
            public LocalizedText inputDeviceText;
            public Gradient expandGradient;

            public float showTime = 4f;
            public float startFrameWidth = 24f;
            public float frameWidthWithoutText = 127f;
            public float expandSpeed = 1500f;

            private RectTransform inputDeviceTextTransform;
            private float          showCountdown;
            private float          frameWidth;

            private ControllerDisplayManagerDefault controllerDisplayManager;
            private PlayerInputManagerDefault       playerInputManager;
            private InitializationManager           initializationManager;
            private SingletonManager                singletonmanager;
            private HumanVariations                 humanVariations;

            /// <summary>
            /// Must run before Show or Update, because it caches the manager references and the
            /// text transform. It also starts the frame collapsed.
            /// </summary>
            public void Initialize(ControllerDisplayManagerDefault controllerDisplayManager)
            {
                this.controllerDisplayManager = controllerDisplayManager;
                this.playerInputManager       = controllerDisplayManager.playerInputManager;
                this.initializationManager    = controllerDisplayManager.initializationManager;
                this.singletonmanager         = controllerDisplayManager.singletonManager;
                this.humanVariations          = controllerDisplayManager.humanVariations;

                this.inputDeviceTextTransform = this.inputDeviceText.GetComponent<RectTransform>();
                this.frameWidth               = this.startFrameWidth;
            }

            /// <summary>
            /// Activates the box, sets the character and device meshes and the text, and restarts
            /// the visibility countdown.
            /// </summary>
            public void Show()
            {
                root.SetActive(true);

                ControllerMode activeMode = playerMode == PlayerMode.Human ? 
                    playerInputManager.humanMode : playerInputManager.doggyMode;

                if (playerMode == PlayerMode.Human)
                {
                    // The selected character must be a valid index into
                    // humanVariations.variations.
                    characterMeshFilter.sharedMesh = humanVariations.variations[initializationManager.selectedCharacter].normalState.standing;
                }

                // The dog mesh is only set when a player with an attached leash and dog exists.
                // Otherwise the previous mesh stays in place.
                if (playerMode == PlayerMode.Doggy)
                {
                    Player player = singletonmanager.GetSingleton<Player>(true);
                    if (null != player)
                    {
                        Leash leash = player.GetAttachedLeash();
                        if (null != leash)
                        {
                            Doggy doggy = leash.doggy;
                            if (null != doggy)
                            {
                                characterMeshFilter.sharedMesh = doggy.variations[doggy.GetConfiguration(false).variation].standing;
                            }
                        }
                    }
                }

                // These are separate ifs, so a mode outside the three listed leaves the previous
                // mesh and text unchanged.
                if (activeMode == ControllerMode.Disabled)
                {
                    inputDeviceMeshFilter.sharedMesh = controllerDisplayManager.unassignedSprite;
                    inputDeviceText.text = "{localized:General/Unassigned}";
                }
                if (activeMode == ControllerMode.Keyboard)
                {
                    inputDeviceMeshFilter.sharedMesh = controllerDisplayManager.keyboardSprite;
                    inputDeviceText.text = "{localized:In-Game Menu/Keyboard}";
                }
                if (activeMode == ControllerMode.Joystick)
                {
                    inputDeviceMeshFilter.sharedMesh = controllerDisplayManager.gamepadSprite;
                    inputDeviceText.text = playerInputManager.GetJoystickName(playerMode);
                }

                // Refresh is called after the text is set so that the localized tags are resolved.
                inputDeviceText.Refresh();
                showCountdown = showTime;
            }

            public void Update()
            {
                float target;
                // The target width is the fixed frame part plus the measured text width. For
                // example, 127 plus 80 gives 207.
                float textExpandedWidth = frameWidthWithoutText + inputDeviceTextTransform.rect.width;

                // Expands while the countdown is above zero. After that it shrinks, and the root
                // is disabled only once the frame has fully collapsed to the start width.
                if (showCountdown != 0)
                {
                    target = textExpandedWidth;
                }
                else
                {
                    target = startFrameWidth;
                    if (frameWidth == startFrameWidth)
                    {
                        root.SetActive(false);
                    }
                }

                // The countdown is clamped at zero, which lets the exact != 0 test above end the
                // shown state.
                showCountdown = Mathf.Max(showCountdown - Time.deltaTime, 0);

                if (frameWidth < target)
                {
                    // Moves toward the target at expandSpeed per second without overshooting. At
                    // 1500 per second and 0.016 s, one step is 24.
                    frameWidth = Mathf.Min(frameWidth + expandSpeed * Time.deltaTime, target);
                }
                else if (frameWidth > target)
                {
                    frameWidth = Mathf.Max(frameWidth - expandSpeed * Time.deltaTime, target);
                }

                frame.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, frameWidth);
                // The gradient runs from 0 at the collapsed width to 1 at the full text width.
                frame.color = expandGradient.Evaluate(Mathf.InverseLerp(startFrameWidth, textExpandedWidth, frameWidth));
            }
        }
    }
}
