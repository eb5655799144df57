/*
 * Button handler that toggles the music manager's playmode visualizer and recolors the button's
 * normal and highlighted states to match the manager's resulting flag.
 */
using UnityEngine;
using UnityEngine.UI;
using Toolbox;
using DravaVia;
using Telravan;

namespace Telravan {
    public class PlaymodeVisualizerToggler : MonoBehaviour {
        Button button;
        MusicManager musicManager;
        public Color disabledColor;
        public Color enabledColor;

        /// <summary>
        /// Both references are cached here, so the component must sit on a GameObject that has a
        /// Button.
        /// </summary>
        void Awake() {
            button = GetComponent<Button>();
            musicManager = Octopus.GetManager<MusicManager>();
        }

        public void TogglePlaymodeVisualizer() {
            musicManager.TogglePlaymodeVisualizer();

            // ColorBlock is a struct, so a copy is edited and then assigned back to the button.
            ColorBlock colors = button.colors;
            Color newColor = (musicManager.playmodeVisualizerEnabled) ? enabledColor : disabledColor;
            colors.highlightedColor = newColor;
            colors.normalColor = newColor;
            button.colors = colors;
        }
    }
}
