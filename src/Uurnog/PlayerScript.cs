/*
 * Declares player modes, Human or Doggy, and controller modes, Disabled by default.
 */
using UnityEngine;
using Rewired;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;

namespace Uurnog {
    public enum PlayerMode {
        Human,
        Doggy
    }

    public enum ControllerMode {
        Disabled,
        Keyboard,
        Joystick,
    }
}
