/*
 * Asset holding preference modules and a demo flag; GetPreferences returns demoDefaultModule when
 * demo is set and defaultModule otherwise. GetPlatform always reports Default, so
 * ComparePlatformWithCurrent is true for Any and Default and false for None and Switch.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Uurnog {
    [CreateAssetMenu(fileName = "Preference Selector",  menuName = "Game Specific/Preference Selector")]
    public class PreferenceSelector : ScriptableObject {
		
        public enum Platform {
            Any,
			None,
			Switch,
            Default
        }

        [SerializeField]
        private bool demo;

        [SerializeField]
        PreferencesModule editorModule;

		[SerializeField]
        PreferencesModule switchModule;

        [SerializeField]
        PreferencesModule defaultModule;

        [SerializeField]
        PreferencesModule demoEditorModule;

		[SerializeField]
        PreferencesModule demoSwitchModule;

        [SerializeField]
        PreferencesModule demoDefaultModule;

        public PreferencesModule GetPreferences() {
			return demo ? demoDefaultModule : defaultModule;
        }

		public static Platform GetPlatform(){
            return Platform.Default;
		}

		/// <summary>
		/// Any and None return before the comparison, so their result never depends on the current
		/// platform.
		/// </summary>
		public static bool ComparePlatformWithCurrent(Platform platform) {
            if(platform == Platform.Any) {
                return true;
            }

            if(platform == Platform.None) {
                return false;
            }

            return platform == GetPlatform();  
        }
    }
}
