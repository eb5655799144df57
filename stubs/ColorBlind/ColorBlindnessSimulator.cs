// Stand-in for the jp.gulti.ColorBlind plug-in: the colour-blindness simulator component, which keeps the mode to simulate.
using UnityEngine;

namespace jp.gulti.ColorBlind
{
    /// <summary>
    /// An image effect that shows the camera image as a colour-blind viewer would see it while the
    /// component is active. Nothing is drawn here; the component keeps the chosen mode.
    /// </summary>
    public class ColorBlindnessSimulator : MonoBehaviour
    {
        public enum ColorBlindMode
        {
            Protanope,
            Deuteranope,
        }

        public ColorBlindMode BlindMode = ColorBlindMode.Protanope;
    }
}
