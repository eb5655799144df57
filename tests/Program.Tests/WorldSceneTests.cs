/*
 * Loads the World scene through the Host harness and drives it with simulated key presses and
 * clicks, then checks the ModeManager's mode, which managers are active, the saved Settings.xml
 * and the active scene. xUnit builds a new instance for each test, so the constructor's setup runs
 * before every test. The setup resets Host, registers the scenes, points the data path at a fresh
 * temporary folder, hooks Unity's log and waits for the opening mode. Settle waits out a mode
 * change, and Press sends one key and then runs one frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DravaVia;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using Uurnog;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The World scene as the start builds it: it opens in Build mode, F1, F2 and F3 switch between Play, Build
    /// and Music, and the pause menu's exit returns to the Main Menu.
    /// </summary>
    public class WorldSceneTests : IDisposable
    {
        readonly ModeManager modeManager;
        /// <summary>
        /// A new GUID folder for each test, so the Settings.xml checked by
        /// ACustomizedJumpKeyIsSaved can only have been written by that test.
        /// </summary>
        readonly string data;
        readonly List<string> log = new List<string>();
        /// <summary>
        /// Kept in a field so Dispose removes the same delegate it added; a new lambda would not
        /// match.
        /// </summary>
        readonly Application.LogCallback logged;

        public WorldSceneTests()
        {
            // Scenes are registered and the data path is set before LoadScene, so the World loads
            // with this test's folder.
            Host.Reset();
            Start.Scenes.Register();
            data = Path.Combine(Path.GetTempPath(), "WorldSceneTests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(data);
            Host.SetDataPath(data);
            // Only the message text is kept; F2InBuildModeOnlyWarns looks for an exact string in
            // it.
            logged = (text, trace, type) => log.Add(text);
            Application.logMessageReceived += logged;
            Host.LoadScene("World");
            modeManager = Octopus.GetManager<ModeManager>();
            Settle();
        }

        public void Dispose()
        {
            Application.logMessageReceived -= logged;
        }

        /// <summary>Runs frames until the mode change under way (with its fades) is over, and one frame of the new mode.</summary>
        void Settle()
        {
            // Keeps running frames while no mode is chosen yet (None) or a change is under way,
            // capped at 600 frames; if the cap is hit, the assert below fails instead of the test
            // hanging.
            for (int frame = 0; frame < 600 && (modeManager.GetMode() == ModeManager.Mode.None || modeManager.IsChangingModeOrExiting()); frame++)
            {
                Host.RunFrames(1);
            }
            Assert.False(modeManager.IsChangingModeOrExiting());
            // One more frame so the new mode's objects have run once before the caller checks
            // them.
            Host.RunFrames(1);
        }

        void Press(string key)
        {
            Host.Execute("press " + key);
            Host.RunFrames(1);
        }

        [Fact]
        public void F1SwitchesToPlay()
        {
            Press("F1");
            Settle();

            Assert.Equal(ModeManager.Mode.Play, modeManager.GetMode());
            Assert.True(Octopus.GetManager<HUDManager>().hudRoot.activeInHierarchy);
            Assert.False(Octopus.GetManager<BuilderManager>().isActive);
        }

        [Fact]
        public void F2SwitchesBackToBuild()
        {
            Press("F1");
            Settle();
            Press("F2");
            Settle();

            Assert.Equal(ModeManager.Mode.Build, modeManager.GetMode());
            Assert.True(Octopus.GetManager<BuilderManager>().isActive);
            Assert.False(Octopus.GetManager<HUDManager>().hudRoot.activeInHierarchy);
        }

        [Fact]
        public void F3SwitchesToMusic()
        {
            Press("F3");
            Settle();

            Assert.Equal(ModeManager.Mode.Music, modeManager.GetMode());
            // Assert.All passes on an empty list, so this only checks whatever objects the manager
            // lists.
            Assert.All(modeManager.activeInMusicmode, shown => Assert.True(shown.activeInHierarchy));
            Assert.False(Octopus.GetManager<BuilderManager>().isActive);
        }

        [Fact]
        public void ThePauseMenusExitReturnsToTheMainMenu()
        {
            Press("F1");
            Settle();
            Press("Menu");
            Assert.True(modeManager.playMenuRoot.IsActive());

            // The menu ignores input for a few frames after it opens; Exit is the last of its seven rows.
            Host.RunFrames(modeManager.playMenuRoot.blockInteractionFrames);
            // Starting on the first row, six moves down land on the seventh.
            for (int i = 0; i < 6; i++)
                Press("Down");
            Press("Submit");
            // Waits up to 600 frames for the scene to stop being World.
            for (int frame = 0; frame < 600 && SceneManager.GetActiveScene().name == "World"; frame++)
                Host.RunFrames(1);

            Assert.Equal("Main Menu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void MusicAtZeroInThePauseMenuSilencesTheMusicGroups()
        {
            Press("F1");
            Settle();
            Press("Menu");
            Host.RunFrames(modeManager.playMenuRoot.blockInteractionFrames);

            // Music is the fifth row, at 80%.
            for (int i = 0; i < 4; i++)
                Press("Down");
            // Eight steps take 80% down to zero, ten points a step.
            for (int i = 0; i < 8; i++)
                Press("Left");

            foreach (AudioMixerGroup group in Octopus.GetManager<ToneManager>().mixerGroups)
            {
                Assert.True(group.audioMixer.GetFloat("Music Volume", out float volume));
                // Each mixer's exposed "Music Volume" parameter must read float.MinValue once the
                // setting reaches zero.
                Assert.Equal(float.MinValue, volume);
            }
        }

        [Fact]
        public void ACustomizedJumpKeyIsSaved()
        {
            Press("F1");
            Settle();
            Press("Menu");
            // Each submenu opening blocks input again, so this wait follows every key below.
            Action wait = () => Host.RunFrames(modeManager.playMenuRoot.blockInteractionFrames);
            wait();

            // Customize Controls, then Customize Keyboard (Input Device is skipped while controllers are
            // assigned automatically), then Jump, below Move.
            for (int i = 0; i < 5; i++)
                Press("Down");
            // Submit opens Customize Controls, Down and Submit open Customize Keyboard, Down and
            // Submit start rebinding Jump, K binds it, and three Menu presses back out and close
            // the pause menu.
            foreach (string key in new[] { "Submit", "Down", "Submit", "Down", "Submit", "K", "Menu", "Menu", "Menu" })
            {
                Press(key);
                wait();
            }

            Assert.False(modeManager.playMenuRoot.IsActive());
            Assert.Contains("<jump>K</jump>", File.ReadAllText(Path.Combine(data, "Settings.xml")));
        }

        [Fact]
        public void F2InBuildModeOnlyWarns()
        {
            Press("F2");

            // The log holds the text of every message since the constructor hooked it.
            Assert.Contains("Already in Build mode!", log);
            Assert.False(modeManager.IsChangingModeOrExiting());
        }

        [Fact]
        public void ThePauseMenuOpensOnlyInPlay()
        {
            Press("Menu");

            // The scene opens in Build, so Menu here must not open the pause menu.
            Assert.False(modeManager.playMenuRoot.IsActive());
        }

        [Fact]
        public void ARightClickOnALayerButtonSetsEveryLayerAndALeftClickOnlyItsOwn()
        {
            // "Mouse1" makes this a right-click: it hides every layer, including those of other
            // buttons.
            Host.Execute("click Front 0 Mouse1");

            Assert.False(LayerTogglerButton.GetLayerStatus("Back 0"));
            Assert.False(LayerTogglerButton.GetLayerStatus("Front 0"));

            // A left-click with everything hidden shows only its own layer.
            Host.Execute("click Back 1");

            Assert.True(LayerTogglerButton.GetLayerStatus("Back 1"));
            Assert.False(LayerTogglerButton.GetLayerStatus("Back 0"));

            // The layers are shared by every World: all shown again.
            Host.Execute("click Back 0 Mouse1");
            Assert.True(LayerTogglerButton.GetLayerStatus("Front 0"));

            // In a World loaded again, a right-click refreshes that World's own buttons.
            Host.LoadScene("World");
            ModeManager reloaded = Octopus.GetManager<ModeManager>();
            // The reloaded scene has its own ModeManager, so Settle, which reads the field, can't
            // be used; this loop waits for that manager to reach Build.
            for (int frame = 0; frame < 600 && (reloaded.GetMode() != ModeManager.Mode.Build || reloaded.IsChangingModeOrExiting()); frame++)
            {
                Host.RunFrames(1);
            }
            Host.Execute("click Front 0 Mouse1");
            LayerTogglerButton back = UnityEngine.Object.FindObjectsOfType<LayerTogglerButton>().First(b => b.sortLayer == "Back 0");
            // The right-click hid every layer again, so the new World's Back 0 button must show
            // its inactive sprite.
            Assert.Same(back.inactiveSprite, back.GetComponent<UnityEngine.UI.Image>().sprite);
        }
    }
}
