using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DravaVia;
using Telravan;
using UnityEngine;
using UnityEngine.UI;
using Uurnog;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The music system in the World scene, built by the start's own builders: the layout saved in and read
    /// back from a level file, a played pattern's notes, and the machine inspector; then the modulators fed by the
    /// game's sources and the pattern route that playback rests on.
    /// </summary>
    public class MusicTests
    {
        readonly MusicManager musicManager;
        readonly MusicPlayer musicPlayer;
        readonly ToneManager toneManager;
        readonly ModeManager modeManager;
        readonly string data;

        public MusicTests()
        {
            Host.Reset();
            Start.Scenes.Register();
            data = Path.Combine(Path.GetTempPath(), "MusicTests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(data);
            Host.SetDataPath(data);
            Host.LoadScene("World");

            musicManager = Octopus.GetManager<MusicManager>();
            musicPlayer = Octopus.GetManager<MusicPlayer>();
            toneManager = Octopus.GetManager<ToneManager>();
            modeManager = Octopus.GetManager<ModeManager>();
            // The start's level file loads over a few frames and ends by opening its music layout, one Start
            // pattern; the World then opens in Build mode.
            RunUntil(() => musicManager.GetLayout() != null && modeManager.GetMode() == ModeManager.Mode.Build && !modeManager.IsChangingModeOrExiting());
        }

        static void RunUntil(Func<bool> done)
        {
            for (int frame = 0; frame < 600 && !done(); frame++)
            {
                Host.RunFrames(1);
            }
            Assert.True(done());
        }

        Pattern StartPattern => (Pattern)musicManager.GetLayout().nodes.Single(n => n is Pattern && ((Pattern)n).name == "Start");

        ToneVoice[] TakenVoices => toneManager.voices.Cast<ToneVoice>().Where(v => !v.IsFree()).ToArray();

        static T Machine<T>(Action<T> set) where T : MachineBase, new()
        {
            var machine = new T();
            machine.Reset();
            set(machine);
            return machine;
        }

        static string Xml(XmlSerializer serializer, Layout layout)
        {
            var writer = new StringWriter();
            serializer.Serialize(writer, layout);
            return writer.ToString();
        }

        [Fact]
        public void TwoConnectedPatternsWithTheirMachinesSurviveTheLevelFile()
        {
            Layout layout = musicManager.GetLayout();
            Pattern start = StartPattern;
            LayoutPanel layoutPanel = musicManager.layoutPanel;
            layoutPanel.CreateSelectAndInspectPattern(new Vector2(240f, -60f));
            var verse = (Pattern)layout.nodes[1];
            verse.name = "Verse";
            verse.enterQuantize = 4;
            verse.minimumPlayTime = 32;
            layoutPanel.ConnectNode(start, 1);
            layoutPanel.ConnectNode(verse, 0);
            verse.machines[(int)Pattern.MachineEnum.MonoA + 1] = Machine<RawTriggerMachine>(m =>
            {
                m.customName.rawString = "Bass line";
                m.indexes.rawValues = new[] { 0f, 2f, 4f, 7f };
                m.indexes.modulators = new[] { -1, 3, -1, -1 };
            });
            verse.machines[3] = Machine<FloatModulatorMachine>(m => { });
            var scale = (ScaleRepeaterMachine)start.GetMachine(Pattern.MachineEnum.Scale0);
            scale.scale0.rawValues = new[] { 0f, 2f, 4f, 5f, 7f, 9f, 11f };
            scale.scale0.modulators = new[] { -1, -1, -1, -1, -1, -1, -1 };
            scale.transpose.rawValue = 3f;

            // Written and read as the level file's Layout.xml, by the level saver's own serializer.
            LevelSaver levelSaver = Octopus.GetManager<SaveManager>().levelSaver;
            string path = Path.Combine(data, "Music Level.zip");
            levelSaver.SaveToFile(path, new LevelSaver.LevelData(), layout, new List<TilemapEndRelay.TilemapEndProduct>());
            IEnumerator reading = levelSaver.TryGenerateSaveDataFromFile(path);
            object result = null;
            while (reading.MoveNext())
            {
                result = reading.Current;
            }
            Layout loaded = ((LevelSaver.SaveData)result).layout;

            var serializer = new XmlSerializer(typeof(Layout), musicManager.GetRequiredSerializationTypes());
            Assert.Equal(Xml(serializer, layout), Xml(serializer, loaded));
            var loadedStart = (Pattern)loaded.nodes[0];
            var loadedVerse = (Pattern)loaded.nodes[1];
            Assert.Equal(new[] { "Start", "Verse" }, new[] { loadedStart.name, loadedVerse.name });
            Assert.Equal(new[] { 1 }, loadedStart.connections);
            Assert.Equal(new[] { 0 }, loadedVerse.connections);
            Assert.Equal(new Vector2(240f, -60f), loadedVerse.position);
            var trigger = Assert.IsType<RawTriggerMachine>(loadedVerse.GetMachine(Pattern.MachineEnum.MonoA + 1));
            Assert.Equal("Bass line", trigger.customName.Evaluate());
            Assert.Equal(new[] { 0f, 2f, 4f, 7f }, trigger.indexes.rawValues);
            Assert.Equal(new[] { -1, 3, -1, -1 }, trigger.indexes.modulators);
            // The field attributes (ranges, limits) are not in the file: loading gives them back.
            Assert.Equal(48f, trigger.indexes.settings.to);
            Assert.IsType<FloatModulatorMachine>(loadedVerse.GetModulatorMachine(3));
            Assert.Equal(3f, ((ScaleRepeaterMachine)loadedStart.GetScaleMachine(0)).transpose.rawValue);
            // The loaded layout has its routes: Verse is one pattern-to-pattern step from Start.
            Assert.Equal(musicManager.patternPatternDistance, loaded.GetSearchPath(0).dist[1]);
        }

        [Fact]
        public void APlayedPatternSchedulesVoicesAtTheScalesPitches()
        {
            Pattern start = StartPattern;
            var scale = (ScaleRepeaterMachine)start.GetMachine(Pattern.MachineEnum.Scale0);
            scale.notesInScale.rawValue = 12;
            scale.scale0.rawValues = new[] { 0f, 2f, 4f, 5f, 7f, 9f, 11f };
            scale.scale0.modulators = new[] { -1, -1, -1, -1, -1, -1, -1 };
            // Mono A plays scale index 2 (the third, 4 semitones up); Poly A plays index 7 (the next octave) on
            // all five voices. Both hold their note for the whole step.
            start.machines[(int)Pattern.MachineEnum.MonoA + 1] = Machine<RawTriggerMachine>(m =>
            {
                m.durations.rawValues = new[] { 1f };
                m.indexes.rawValues = new[] { 2f };
            });
            start.machines[(int)Pattern.MachineEnum.PolyA + 1] = Machine<RawTriggerMachine>(m =>
            {
                m.durations.rawValues = new[] { 1f };
                m.indexes.rawValues = new[] { 7f };
            });

            // At 16 steps a second, steps 0, 1 and 2 are due within 9 frames (0.15 s); the notes were scheduled
            // 0.1 s ahead of step 0 and sound by then.
            musicPlayer.PlayFromStart(false);
            Host.RunFrames(9);

            Assert.True(musicPlayer.IsPlaying());
            Assert.Equal(3, musicPlayer.GetStep());
            ToneVoice[] voices = TakenVoices;
            Assert.Equal(6, voices.Length);
            Assert.Equal(new[] { 1.2599f, 2f, 2f, 2f, 2f, 2f }, voices.Select(v => (float)Math.Round(v.leftSource.pitch, 4)).OrderBy(p => p));
            AudioClip silent = ((MultiAccentBank)toneManager.GetSoundbankByName("Silent")).variations[0].accents[0];
            Assert.All(voices, v => Assert.Same(silent, v.leftSource.clip));
            Assert.All(voices, v => Assert.Equal(0.8f, v.leftSource.volume, 4));
            Assert.All(voices, v => Assert.True(v.leftSource.isPlaying));
        }

        // Mono A's note index 0 is modulated by slot 3, a relay of the player's hearts (the default scale goes up an
        // octave per index).
        void RelayPlayerHeartsToMonoA()
        {
            StartPattern.machines[(int)Pattern.MachineEnum.MonoA + 1] = Machine<RawTriggerMachine>(m =>
            {
                m.durations.rawValues = new[] { 1f };
                m.indexes.modulators = new[] { 3 };
            });
            StartPattern.machines[3] = Machine<RelayModulatorMachine>(m =>
            {
                m.modulationSource.modulationSource = "Player";
                m.modulationSource.parameterIndex = 16;
                m.modulationSource.builderReturnValue = 1f;
            });
        }

        [Fact]
        public void OutsidePlayAModulatorGetsTheSourcesBuilderValue()
        {
            RelayPlayerHeartsToMonoA();

            musicPlayer.PlayFromStart(false);
            Host.RunFrames(1);

            Assert.Equal("Player Hearts", Octopus.GetManager<ModulationManager>().GetSourceByID("Player").GetParameterName(16));
            Assert.Equal(2f, Assert.Single(TakenVoices).leftSource.pitch, 4);
        }

        [Fact]
        public void InPlayTheGameSourceFeedsTheModulatorItsParameter()
        {
            Host.Execute("press F1");
            RunUntil(() => modeManager.GetMode() == ModeManager.Mode.Play && !modeManager.IsChangingModeOrExiting());
            RelayPlayerHeartsToMonoA();

            // Play mode's music is restarted with the new machines. The player has two hearts: two octaves up.
            musicPlayer.Stop();
            musicPlayer.PlayFromStart(false);
            Host.RunFrames(1);

            Assert.Equal(4f, Assert.Single(TakenVoices).leftSource.pitch, 4);
        }

        [Fact]
        public void PlaybackSwitchesAlongTheSearchedRouteAtTheExitStep()
        {
            // Start -> connector -> Verse; the current zone asks for Verse while step 3 plays.
            LayoutPanel layoutPanel = musicManager.layoutPanel;
            layoutPanel.CreateAndSelectConnector(new Vector2(100f, 0f));
            layoutPanel.CreateSelectAndInspectPattern(new Vector2(200f, 0f));
            Layout layout = musicManager.GetLayout();
            ((Pattern)layout.nodes[2]).name = "Verse";
            layoutPanel.ConnectNode(layout.nodes[0], 1);
            layoutPanel.ConnectNode(layout.nodes[1], 2);
            modeManager.currentZone.pattern = "Verse";
            var logs = new List<string>();
            Application.LogCallback logged = (text, trace, type) => logs.Add(text);

            musicPlayer.PlayFromStart(false);
            Host.RunFrames(10);
            Application.logMessageReceived += logged;
            musicPlayer.PatternSearch();
            Application.logMessageReceived -= logged;

            Assert.Contains("Pattern Search: Start -> Verse", logs);
            // Start's exit period is 16 steps: it plays on until step 16 is due, 1 s (60 frames) after step 0.
            Host.RunFrames(45);
            Assert.Equal("Start", musicPlayer.GetPlayingPattern().name);
            Host.RunFrames(15);
            Assert.Equal("Verse", musicPlayer.GetPlayingPattern().name);
        }

        [Fact]
        public void AnEditInTheMachineInspectorChangesWhatPlays()
        {
            Host.Execute("press F3");
            RunUntil(() => modeManager.GetMode() == ModeManager.Mode.Music && !modeManager.IsChangingModeOrExiting());

            // The level's Mono A trigger is a null trigger, which never triggers.
            Host.Execute("click Play From Start");
            Host.RunFrames(3);
            Assert.Empty(TakenVoices);
            Host.Execute("click Stop");

            // In the rack, inspect Mono A's trigger; in the inspector, make it a raw trigger that holds scale
            // index 1 (the default scale repeats one note per octave).
            MachineWidget[] widgets = musicManager.patternPanel.GetComponentsInChildren<MachineWidget>();
            // The inspector's old rows go at the end of the frame.
            widgets[(int)Pattern.MachineEnum.MonoA + 1].GetComponent<Button>().onClick.Invoke();
            Host.RunFrames(1);
            Dropdown type = musicManager.machinePanel.GetComponentInChildren<MachineTypeSelector>().dropdown;
            Host.Execute("choose Type " + type.options.FindIndex(o => o.text == "Raw Trigger"));
            Host.RunFrames(1);
            MachineFloatArrayInput[] arrays = musicManager.machinePanel.GetComponentsInChildren<MachineFloatArrayInput>();
            arrays.Single(a => a.label.text == "Durations").GetComponentInChildren<FloatArrayFieldItem>().valueField.text = "1";
            arrays.Single(a => a.label.text == "Indexes").GetComponentInChildren<FloatArrayFieldItem>().valueField.text = "1";

            Assert.IsType<RawTriggerMachine>(StartPattern.GetMachine(Pattern.MachineEnum.MonoA + 1));
            Assert.Equal("[61] Mono A: Trigger", musicManager.machinePanel.machineLabel.text);
            Host.Execute("click Play From Start");
            Host.RunFrames(3);
            ToneVoice voice = Assert.Single(TakenVoices);
            Assert.Equal(2f, voice.leftSource.pitch, 4);
        }
    

        [Fact]
        public void BrainMachinesChosenInTheInspectorPlayTheBrainsNotesInPlay()
        {
            Host.Execute("press F3");
            RunUntil(() => modeManager.GetMode() == ModeManager.Mode.Music && !modeManager.IsChangingModeOrExiting());

            // Poly A: the brain's settings, the brain as the first manipulator, and a raw trigger on every step (each
            // note held for the whole step).
            MachineWidget[] widgets = musicManager.patternPanel.GetComponentsInChildren<MachineWidget>();
            foreach (var (slot, type) in new[] { (Pattern.MachineEnum.PolyA, "Brain Settings"), (Pattern.MachineEnum.PolyA + 2, "Brain"), (Pattern.MachineEnum.PolyA + 1, "Raw Trigger") })
            {
                widgets[(int)slot].GetComponent<Button>().onClick.Invoke();
                Host.RunFrames(1);
                Dropdown dropdown = musicManager.machinePanel.GetComponentInChildren<MachineTypeSelector>().dropdown;
                Host.Execute("choose Type " + dropdown.options.FindIndex(o => o.text == type));
                Host.RunFrames(1);
            }
            musicManager.machinePanel.GetComponentsInChildren<MachineFloatArrayInput>().Single(a => a.label.text == "Durations")
                .GetComponentInChildren<FloatArrayFieldItem>().valueField.text = "1";
            Assert.Equal("Scale Walk", ((BrainSettingsMachine)StartPattern.GetMachine(Pattern.MachineEnum.PolyA)).brain.brainName);
            Assert.Equal("Scale Walk", ((BrainMachine)StartPattern.GetMachine(Pattern.MachineEnum.PolyA + 2)).inputBrain.brainName);

            // The brain walks up the scale (the default scale goes up an octave per index, the bank plays up to 4).
            Host.Execute("press F1");
            RunUntil(() => modeManager.GetMode() == ModeManager.Mode.Play && !modeManager.IsChangingModeOrExiting());
            var pitches = new HashSet<float>();
            for (int frame = 0; frame < 60; frame++)
            {
                Host.RunFrames(1);
                foreach (ToneVoice voice in TakenVoices)
                    pitches.Add(voice.leftSource.pitch);
            }
            Assert.Superset(new HashSet<float> { 2f, 4f }, pitches);
        }
    }
}
