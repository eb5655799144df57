/*
 * Drives the boot, launcher and main menu scenes by loading them through Host and sending it typed
 * command lines. It then checks the results: the active scene, the dropdown captions, the files
 * written to the data folder and the InitializationManager state the World is opened with. Every
 * test starts from the constructor's fresh host, newly registered scenes and an empty data folder
 * of its own. Components are found by their GameObject name. Progress files are written in the
 * World's JSON form before the main menu opens, so the menu lists them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DravaVia;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Uurnog;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The start's first three scenes, through the start's own builders and typed commands: boot, launcher
    /// and main menu, each run with its own data folder.
    /// </summary>
    public class FrontSceneTests
    {
        readonly string data;

        public FrontSceneTests()
        {
            Host.Reset();
            Start.Scenes.Register();
            // A new GUID folder for each test instance keeps each test's Settings.xml and save
            // files out of the other tests.
            data = Path.Combine(Path.GetTempPath(), "FrontSceneTests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(data);
            Host.SetDataPath(data);
            // cursorIndex is static and so outlives the test instance. It is put back on File A
            // here because the tests that press Submit at once expect File A.
            MainMenu.FileSelector.cursorIndex = 0;
        }

        static void Run(params string[] lines)
        {
            foreach (string line in lines)
            {
                Host.Execute(line);
            }
        }

        // Each action is pressed for one frame.
        static void Press(params string[] actions)
        {
            foreach (string action in actions)
            {
                Run("press " + action, "frames 1");
            }
        }

        /// <summary>
        /// Returns the first component of type T whose GameObject has this name, or null when there
        /// is none.
        /// </summary>
        static T Named<T>(string name) where T : Component
        {
            return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name);
        }

        /// <summary>
        /// Reads the caption of the selected option from the options list at index value, so it
        /// throws if the dropdown is missing or the index is out of range.
        /// </summary>
        static string Chosen(string dropdown)
        {
            Dropdown d = Named<Dropdown>(dropdown);
            return d.options[d.value].text;
        }

        static string ActiveScene => SceneManager.GetActiveScene().name;

        static InitializationManager Initialization => Octopus.GetManager<InitializationManager>();

        // A progress file as the World saves it: the chosen character and the characters that watched an ending.
        string SaveFile(char file, int character, params int[] watchedAs)
        {
            // The letter 'B', for example, gives "Uurnog (File B).json", which is the name
            // GetProgressPath is expected to end with in the load tests.
            string path = Path.Combine(data, "Uurnog (File " + file + ").json");
            // For example, SaveFile('B', 0, 2) writes one entry
            // {"cutscene":"Ending","watchedAsPlayerVariation":2}, which, with numberOfCutscenes 3,
            // the menu is expected to show as "Endings: 1/3".
            string watched = string.Join(",", watchedAs.Select(c => "{\"cutscene\":\"Ending\",\"watchedAsPlayerVariation\":" + c + "}"));
            File.WriteAllText(path, "{\"selectedPlayerVariation\":" + character + ",\"numberOfCutscenes\":3,\"watchedCutscenes\":[" + watched + "]}");
            return path;
        }

        // The main menu, once it has faded in and takes input.
        static void OpenMainMenu()
        {
            Host.LoadScene("Main Menu");
            Run("frames 60");
        }

        [Fact]
        public void BootOpensTheLauncher()
        {
            Host.LoadScene("Initialization");
            // A single frame is enough for the boot scene to hand over to the launcher.
            Run("frames 1");

            Assert.Equal("Launcher", ActiveScene);
            Assert.NotNull(Named<LaunchManager>("Launch Manager"));
        }

        [Fact]
        public void LauncherFillsTheDropdownsFromTheSettings()
        {
            Host.LoadScene("Launcher");

            // The data folder is still empty, with no Settings.xml, so these captions are the
            // launcher's defaults.
            Assert.Equal(8, Named<Dropdown>("Resolution").options.Count);
            Assert.Equal("1920 X 1080", Chosen("Resolution"));
            Assert.Equal("Fullscreen", Chosen("Display Mode"));
            Assert.Equal("8x", Chosen("Antialiasing"));
            Assert.Equal("High", Chosen("Bloom"));
            Assert.Equal("Every Frame", Chosen("Vsync"));
            Assert.Equal("On", Chosen("Controller Vibration"));
        }

        [Fact]
        public void ChoosingASettingAppliesIt()
        {
            Host.LoadScene("Launcher");
            // "choose" selects by option index. Antialiasing index 1 should give antiAliasing 2,
            // and Display Mode 0 should rebuild the resolution list without 1920 X 1080, leaving
            // 1600 X 900 selected.
            Run("choose Antialiasing 1", "choose Display Mode 0");

            Assert.Equal(2, QualitySettings.antiAliasing);
            Assert.DoesNotContain(Named<Dropdown>("Resolution").options, o => o.text == "1920 X 1080");
            Assert.Equal("1600 X 900", Chosen("Resolution"));
        }

        [Fact]
        public void LaunchSavesTheSettingsAndOpensTheMainMenu()
        {
            Host.LoadScene("Launcher");
            // The frame after the click lets the scene change and the settings write happen before
            // they are checked.
            Run("choose Display Mode 0", "choose Vsync 0", "click Launch", "frames 1");

            string settings = File.ReadAllText(Path.Combine(data, "Settings.xml"));
            Assert.Contains("<width>1600</width>", settings);
            Assert.Contains("<displayMode>0</displayMode>", settings);
            Assert.Contains("<vsyncQuality>0</vsyncQuality>", settings);
            Assert.Equal("Main Menu", ActiveScene);
        }

        [Fact]
        public void BloomOffInTheLauncherStaysOffInTheWorld()
        {
            Host.LoadScene("Launcher");
            Run("choose Bloom 0", "click Launch", "frames 60");
            // On the empty File A the first Submit opens the file and the second starts a new
            // game, as in the new-game test.
            Press("Submit", "Submit");
            Run("frames 60");

            Assert.Equal("World", ActiveScene);
            BloomManager bloom = Octopus.GetManager<BloomManager>();
            Assert.False(bloom.applyBloom);
            // Single also throws if a second BloomManager exists, so the World holds only the
            // instance whose applyBloom was checked.
            Assert.Same(bloom, UnityEngine.Object.FindObjectsOfType<BloomManager>().Single());
        }

        [Fact]
        public void MainMenuShowsTheThreeFiles()
        {
            SaveFile('B', 0, 2);
            OpenMainMenu();

            Assert.Equal(new[] { "File A", "File B", "File C" }, Named<MainMenu>("Main Menu").fileSelector.fileSelectors.Select(t => t.text));
            Assert.Equal("Start New Game", Named<Text>("Play").text);
            // Down moves the cursor to File B. Its save should turn the play text into "Load Game"
            // and its one watched ending into the count of one out of three.
            Press("Down");
            Run("frames 1");
            Assert.Equal("Load Game", Named<Text>("Play").text);
            Assert.Equal("Endings: 1/3", Named<Text>("Endings").text);
        }

        [Fact]
        public void NewGameOnAnEmptyFileOpensTheWorld()
        {
            OpenMainMenu();
            Press("Submit", "Submit");
            Run("frames 60");

            Assert.Equal("World", ActiveScene);
            Assert.Equal(InitializationManager.InitializationMode.NewGame, Initialization.initializationMode);
            Assert.Equal(0, Initialization.selectedCharacter);
            Assert.EndsWith("Uurnog (File A).json", Initialization.GetProgressPath());
        }

        [Fact]
        public void ContinuingAFileOpensTheWorldToLoadIt()
        {
            SaveFile('B', 1);
            OpenMainMenu();
            // Down selects File B before the two Submits, so its saved character 1 should reach
            // InitializationManager along with LoadGame.
            Press("Down", "Submit", "Submit");
            Run("frames 60");

            Assert.Equal("World", ActiveScene);
            Assert.Equal(InitializationManager.InitializationMode.LoadGame, Initialization.initializationMode);
            Assert.Equal(1, Initialization.selectedCharacter);
            Assert.EndsWith("Uurnog (File B).json", Initialization.GetProgressPath());
        }

        [Fact]
        public void HoldingEraseDeletesTheFile()
        {
            string path = SaveFile('A', 0);
            OpenMainMenu();
            // Submit still held from opening the file, the cursor moved onto Erase: no countdown ran.
            Run("down Submit", "frames 1");
            Press("Down", "Down");
            // Releasing Submit ends that press without a countdown, so the file must still exist.
            Run("frames 70", "up Submit", "frames 1");
            Assert.True(File.Exists(path));

            // A new press held for 70 frames on Erase deletes the file, and File A then shows as
            // empty.
            Run("down Submit", "frames 70", "up Submit", "frames 1");

            Assert.False(File.Exists(path));
            Assert.Equal("Start New Game", Named<Text>("Play").text);
        }

        [Fact]
        public void NextCharacterChangesTheCharacter()
        {
            OpenMainMenu();
            // Submit opens File A, and Down then Submit step to the next character, whose standing
            // mesh the file panel preview should show.
            Press("Submit", "Down", "Submit");

            MainMenu menu = Named<MainMenu>("Main Menu");
            Assert.Same(menu.humanVariations.variations[1].normalState.standing, menu.filePanel.characterFilter.sharedMesh);
            // Up returns the cursor to the play entry, and Submit starts the game with character
            // 1.
            Press("Up", "Submit");
            Run("frames 60");
            Assert.Equal(1, Initialization.selectedCharacter);
        }

        [Fact]
        public void ContinuingWithACharacterThatWatchedAnEndingIsRefused()
        {
            // Character 0 is saved as the File A character and has watched the ending, so
            // continuing is refused and the menu stays open.
            SaveFile('A', 0, 0);
            OpenMainMenu();
            Press("Submit", "Submit");
            Run("frames 60");

            Assert.Equal("Main Menu", ActiveScene);
            Assert.NotNull(Named<Text>("Select Another Character"));
        }

        [Fact]
        public void ADamagedFileShowsAsEmpty()
        {
            // Text that is not JSON makes the save fail to deserialize.
            File.WriteAllText(Path.Combine(data, "Uurnog (File A).json"), "not a save");
            var logs = new List<string>();
            Application.LogCallback handler = (text, trace, type) => logs.Add(text);
            Application.logMessageReceived += handler;
            try
            {
                OpenMainMenu();
            }
            finally
            {
                // Removing the handler in finally means a failed load does not leave it attached
                // to the static event for later tests.
                Application.logMessageReceived -= handler;
            }

            Assert.Contains("Could not deserialize savedata! The file may be corrupt.", logs);
            Assert.Equal("Start New Game", Named<Text>("Play").text);
        }

        [Fact]
        public void DeveloperModeOpensTheWorldInDeveloperMode()
        {
            OpenMainMenu();
            // Shift is held down while D is pressed for one frame and is then released; after this
            // the two Submits should open the World in Developer mode.
            Run("down LeftShift", "press D", "frames 1", "up LeftShift");
            Press("Submit", "Submit");
            Run("frames 60");

            Assert.Equal("World", ActiveScene);
            Assert.Equal(InitializationManager.InitializationMode.Developer, Initialization.initializationMode);
        }
    }
}
