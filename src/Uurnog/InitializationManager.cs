/*
 * Decides the initialization mode and builds file paths for the game's data. Level files are read
 * from Unity's streaming-assets folder, and progress and settings files from the persistent-data
 * folder. Progress file names come from the level file name plus a save-slot letter. OnAwake
 * switches to Developer mode when the active scene is named World and posts the game version to
 * the debug feed.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using DravaVia;
using System.Xml.Serialization;

namespace Uurnog
{
    public class InitializationManager : OctopusManagerBase
    {
        public PreferenceSelector preferenceSelector;

        string _progressFile;

        public string gameVersion = "1.0.0";

        public int selectedCharacter;

        /// <summary>
        /// NonSerialized, so it starts each load as None instead of a value kept from the
        /// inspector.
        /// </summary>
        [NonSerialized]
        public InitializationMode initializationMode = InitializationMode.None;

        [SerializeField]
        string settingsFile = "Settings.xml";

        public enum InitializationMode
        {
            Developer,
            NewGame,
            LoadGame,
            None
        }

        /// <summary>
        /// Built lazily from the level file when unset. Example: levelFile "Levels/Island.xml"
        /// gives "Island (File A).json".
        /// </summary>
        string progressFile
        {
            get
            {
                if (string.IsNullOrEmpty(_progressFile))
                {
                    _progressFile = Path.GetFileNameWithoutExtension(this.preferenceSelector.GetPreferences().levelFile) + " (File A).json";
                }
                return _progressFile;
            }
            set
            {
                _progressFile = value;
            }
        }

        public override void OnAwake()
        {
            if (SceneManager.GetActiveScene().name == "World")
            {
                this.initializationMode = InitializationMode.Developer;
            }

            // Posted through LogSpecial, so it appears even when plain logs are filtered, unless
            // special logs are turned off.
            if (!string.IsNullOrEmpty(this.gameVersion))
            {
                Octopus.GetManager<DebugFeedManager>().LogSpecial(this.gameVersion);
            }
        }

        public string AddWorldPath(string filename)
        {
            return Application.streamingAssetsPath + "/" + filename;
        }

        public string AddProgressPath(string filename)
        {
            return Application.persistentDataPath + "/" + filename;
        }

        public string GetLevelPath()
        {
            return AddWorldPath(this.preferenceSelector.GetPreferences().levelFile);
        }

        public string GetProgressPath()
        {
            return AddProgressPath(this.progressFile);
        }

        public string GetSettingsPath()
        {
            return Application.persistentDataPath + "/" + this.settingsFile;
        }

        static string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// fileIndex picks the slot letter and must be 0 to 25. Example: 1 with levelFile
        /// "Island.xml" gives "Island (File B).json".
        /// </summary>
        public void SetProgressPathFromLevelPath(int fileIndex)
        {
            this.progressFile = Path.GetFileNameWithoutExtension(this.preferenceSelector.GetPreferences().levelFile);
            this.progressFile += " (File " + alphabet[fileIndex] + ").json";
        }

        public enum VictoryMode
        {
            Off,
            On,
            Super
        }

        public VictoryMode victoryMode;
    }
}
