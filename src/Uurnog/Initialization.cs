/*
 * On Awake, reads preferences from the assigned selector and loads the "Launcher" scene if
 * includeLauncher is set, otherwise the "Main Menu" scene.
 */
using Newtonsoft.Json.Linq;
using DravaVia;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Uurnog
{
    public class Initialization : MonoBehaviour {
        public PreferenceSelector preferenceSelector;
        void Awake(){
            PreferencesModule preferences = preferenceSelector.GetPreferences();
            if (preferences.includeLauncher) {
                SceneManager.LoadScene("Launcher");
            }
            else {
                SceneManager.LoadScene("Main Menu");
            }
        }
    }
}
