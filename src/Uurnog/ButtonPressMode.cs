/*
 * Two press modes, Down and Hold; Down is the default value.
 */
using UnityEngine;
using Rewired;

namespace Uurnog {
    public enum ButtonPressMode {
        Down,
        Hold
    }
}
