// Stand-in for the Rewired input plug-in: Player, whose actions are read from the typed input by action name.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Rewired
{
    /// <summary>
    /// A Rewired player. An action is pressed while the typed input holds that action name
    /// (`press Jump` presses "Jump" for one frame; `down`/`up` hold and release it).
    /// </summary>
    public class Player
    {
        private readonly int id;
        private readonly ControllerHelper controllerHelper;
        private readonly List<InputEventDelegate> inputEventDelegates = new List<InputEventDelegate>();

        internal Player(int id)
        {
            this.id = id;
            controllerHelper = new ControllerHelper(this);
        }

        /// <summary>The controllers assigned to this player.</summary>
        public ControllerHelper controllers
        {
            get { return controllerHelper; }
        }

        /// <summary>True while the action is held.</summary>
        public bool GetButton(string actionName)
        {
            return UnityEngine.Host.IsActionHeld(actionName);
        }

        /// <summary>True in the frame the action was pressed.</summary>
        public bool GetButtonDown(string actionName)
        {
            return UnityEngine.Host.IsActionDown(actionName);
        }

        /// <summary>Two axis actions as a vector; a held axis action reads 1, a released one 0.</summary>
        public UnityEngine.Vector2 GetAxis2D(string xAxisActionName, string yAxisActionName)
        {
            return new UnityEngine.Vector2(
                UnityEngine.Host.IsActionHeld(xAxisActionName) ? 1f : 0f,
                UnityEngine.Host.IsActionHeld(yAxisActionName) ? 1f : 0f);
        }

        /// <summary>
        /// Registers a callback for button events of this player's actions. Button events come from
        /// the controllers assigned to the player.
        /// </summary>
        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType)
        {
            if (callback == null)
            {
                return;
            }
            inputEventDelegates.Add(new InputEventDelegate(callback, updateLoop, eventType));
        }

        /// <summary>Removes every registration of the callback.</summary>
        public void RemoveInputEventDelegate(Action<InputActionEventData> callback)
        {
            inputEventDelegates.RemoveAll(d => d.callback == callback);
        }

        private sealed class InputEventDelegate
        {
            public readonly Action<InputActionEventData> callback;
            public readonly UpdateLoopType updateLoop;
            public readonly InputActionEventType eventType;

            public InputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType)
            {
                this.callback = callback;
                this.updateLoop = updateLoop;
                this.eventType = eventType;
            }
        }

        public sealed class ControllerHelper
        {
            private readonly Player player;
            private readonly List<Controller> assigned = new List<Controller>();

            internal ControllerHelper(Player player)
            {
                this.player = player;
            }

            /// <summary>The joysticks assigned to the player.</summary>
            public IList<Joystick> Joysticks
            {
                get
                {
                    List<Joystick> result = new List<Joystick>();
                    foreach (Controller controller in assigned)
                    {
                        Joystick joystick = controller as Joystick;
                        if (joystick != null)
                        {
                            result.Add(joystick);
                        }
                    }
                    return new ReadOnlyCollection<Joystick>(result);
                }
            }

            public int joystickCount
            {
                get { return Joysticks.Count; }
            }

            /// <summary>Assigns the controller, first taking it from every other player when asked to.</summary>
            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null)
                {
                    return;
                }
                if (removeFromOtherPlayers)
                {
                    foreach (Player other in ReInput.players.All())
                    {
                        if (other != player)
                        {
                            other.controllers.RemoveController(controller);
                        }
                    }
                }
                if (!assigned.Contains(controller))
                {
                    assigned.Add(controller);
                }
            }

            public void RemoveController(Controller controller)
            {
                assigned.Remove(controller);
            }

            public void ClearAllControllers()
            {
                assigned.Clear();
            }
        }
    }
}
