/*
 * Names joystick inputs: buttons, including each stick direction, triggers, shoulders, stick
 * presses, D-pad and face buttons, and four directional sources. Both enums put Unassigned first,
 * so a default value maps to no input.
 */
using UnityEngine;
using Rewired;

namespace Uurnog {
    public enum JoystickButton {
        Unassigned,
        Start,
        Select,
        LeftStickLeft,
        LeftStickRight,
        LeftStickUp,
        LeftStickDown,
        RightStickLeft,
        RightStickRight,
        RightStickUp,
        RightStickDown,
        LeftTrigger,
        LeftShoulder,
        LeftTriggerOrShoulder,
        RightTrigger,
        RightShoulder,
        RightTriggerOrShoulder,
        LeftStickButton,
        RightStickButton,
        DPadLeft,
        DPadRight,
        DPadUp,
        DPadDown,
        FaceLeft,
        FaceRight,
        FaceUp,
        FaceDown
    }

    public enum JoystickDirectional {
        Unassigned,
        LeftStick,
        RightStick,
        DPad,
        Face
    }
}
