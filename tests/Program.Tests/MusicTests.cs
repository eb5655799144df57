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
    /// back from a level file, a played pattern's notes, and the machine inspector.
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
            // The level loads over a few frames and ends by opening its music layout (a new one: the data
            // folder holds no level file); the editor starts in Build mode.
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
            // The loaded layout has its routes: Verse is reached from Start.
            Assert.Equal(1, loaded.GetSearchPath(1).path[0]);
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

            musicPlayer.PlayFromStart(false);
            Host.RunFrames(3);

            Assert.True(musicPlayer.IsPlaying());
            Assert.Equal(2, musicPlayer.GetStep());
            ToneVoice[] voices = TakenVoices;
            Assert.Equal(6, voices.Length);
            Assert.Equal(new[] { 1.2599f, 2f, 2f, 2f, 2f, 2f }, voices.Select(v => (float)Math.Round(v.leftSource.pitch, 4)).OrderBy(p => p));
            AudioClip silent = ((MultiAccentBank)toneManager.GetSoundbankByName("Silent")).variations[0].accents[0];
            Assert.All(voices, v => Assert.Same(silent, v.leftSource.clip));
            Assert.All(voices, v => Assert.Equal(0.8f, v.leftSource.volume, 4));
            Assert.All(voices, v => Assert.True(v.leftSource.isPlaying));
        }

        [Fact]
        public void AnEditInTheMachineInspectorChangesWhatPlays()
        {
            Host.Execute("press F3");
            RunUntil(() => modeManager.GetMode() == ModeManager.Mode.Music && !modeManager.IsChangingModeOrExiting());

            // The new layout's Mono A trigger never triggers.
            Host.Execute("click Play From Start");
            Host.RunFrames(3);
            Assert.Empty(TakenVoices);
            Host.Execute("click Stop");

            // In the rack, inspect Mono A's trigger; in the inspector, make it a raw trigger that holds scale
            // index 1 (the default scale repeats one note per octave).
            MachineWidget[] widgets = musicManager.patternPanel.GetComponentsInChildren<MachineWidget>();
            widgets[(int)Pattern.MachineEnum.MonoA + 1].GetComponent<Button>().onClick.Invoke();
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
    }
}
