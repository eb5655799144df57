/*
 * Data asset bundling one configuration's start-up options: display, loading and save flags,
 * switches for the launcher and for controller customization, default settings, a level file name,
 * how timekeeper output is logged, and debug feed preferences.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Uurnog {
    [CreateAssetMenu(fileName = "Preferences Module", menuName = "Game Specific/Preferences Module")]
    public class PreferencesModule : ScriptableObject {
        public bool forceDisplaySettings;
        public bool minigameDuringLoading;
		public Boolean criticalSavesOnly;
        public bool includeLauncher;
        public bool allowControllerCustomization;
        public SettingsManager.Settings defaultSettings;
        public string levelFile = "Uurnog.uurnog";
        public TimekeeperManager.LogAs logTimekeeperAs = TimekeeperManager.LogAs.Log;
        public DebugFeedManager.DebugFeedPreferences debugFeedPreferences;
    }
}
