// Agreement with the World builder (start/WorldScene.cs): it makes the ModulationManager and its named game
// sources, the managers the music code asks for (ModeManager, InitializationManager, UpdateManager, ...) and the
// UI canvas. It calls Build with the Octopus and that canvas after the ModeManager is under the Octopus: Build
// appends the music editor to ModeManager.activeInMusicmode, so the editor shows in Music mode (F3) only.
using System;
using System.Collections.Generic;
using System.Linq;
using Gadgets;
using NeuralSequence;
using Telravan;
using Uurnog;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The World's music system: the music managers and their voices, banks and effects under the Octopus, and the
    /// music editor (top, layout, pattern settings, pattern rack and machine inspector panels) on the canvas.
    /// The editor is laid out in screen pixels of the 1920x1080 display (an overlay canvas, so no UI camera).
    /// </summary>
    public static class WorldMusic
    {
        /// <summary>
        /// The editor's height in pixels. Coordinates given to Place count y downward from the top
        /// edge, so a panel at y 640 with height 440 ends at this bottom edge.
        /// </summary>
        const float screenHeight = 1080f;
        /// <summary>
        /// Used as the specialColor of every inspector row that sets one.
        /// </summary>
        static readonly Color grey = new Color(0.5f, 0.5f, 0.5f);

        /// <summary>
        /// Builds the tone manager and music player, then the music manager with its brain, then
        /// the playmode visualizer and the editor. Last, the editor is added to the Music-mode list
        /// of every ModeManager under the Octopus.
        /// </summary>
        public static void Build(Transform octopus, Transform canvas)
        {
            BuildToneManager(octopus);
            BuildMusicPlayer(octopus, Common.Mixer);

            var musicManager = SceneKit.Child<MusicManager>("Music Manager", octopus);
            musicManager.brainRoot = SceneKit.Child("Brains", musicManager.transform).transform;
            BuildBrain(musicManager.brainRoot);

            // A 300x300 square with its top-left corner at (1600, 760), so it ends at (1900,
            // 1060), inside the 1920x1080 screen. It starts hidden, and the music manager gets
            // both the object and its RawImage.
            var visualizer = SceneKit.Child<RawImage>("Playmode Visualizer", canvas);
            Place(visualizer.gameObject, 1600f, 760f, 300f, 300f);
            visualizer.gameObject.SetActive(false);
            musicManager.playmodeVisualizer = visualizer.gameObject;
            musicManager.playmodeVisualizerImage = visualizer;

            // The editor is built inactive, and the ModeManagers below are what show it.
            GameObject editor = BuildEditor(musicManager, canvas);
            // Passing true also finds ModeManagers on inactive objects, which matters because the
            // scene is still inactive while it is being built.
            foreach (ModeManager modeManager in octopus.GetComponentsInChildren<ModeManager>(true))
            {
                // Grows the list by one and keeps the existing entries; for example, two entries
                // become three, with the editor at index 2. A null list becomes a list holding
                // only the editor.
                var shown = new GameObject[modeManager.activeInMusicmode == null ? 1 : modeManager.activeInMusicmode.Length + 1];
                if (modeManager.activeInMusicmode != null)
                    modeManager.activeInMusicmode.CopyTo(shown, 0);
                shown[shown.Length - 1] = editor;
                modeManager.activeInMusicmode = shown;
            }
        }

        static void BuildToneManager(Transform octopus)
        {
            var toneManager = SceneKit.Child<ToneManager>("Tone Manager", octopus);
            // The manager gets 64 voices and six mixer groups, "Music 0" to "Music 5".
            toneManager.numberOfVoices = 64;
            toneManager.mixerGroups = new AudioMixerGroup[6];
            for (int i = 0; i < toneManager.mixerGroups.Length; i++)
                toneManager.mixerGroups[i] = Common.MixerGroup("Music " + i);

            // The voice is a prefab under SceneKit's inactive holder, so it gets no messages until
            // it is instantiated. Its two AudioSources are its left and right outputs.
            var voice = SceneKit.Prefab<ToneVoice>("Tone Voice");
            voice.evaluateRolloff = false;
            voice.leftSource = voice.gameObject.AddComponent<AudioSource>();
            voice.rightSource = voice.gameObject.AddComponent<AudioSource>();
            toneManager.template = voice;

            // A silent sample bank: the sampler settings need one bank to default to.
            toneManager.soundbankRoot = SceneKit.Child("Soundbanks", toneManager.transform).transform;
            // A one-second, mono, 44100 Hz clip with no samples written to it. The bank and
            // variation are both named "Silent", and BuildBrain's instrument looks them up by
            // those names.
            var bank = SceneKit.Child<MultiAccentBank>("Silent", toneManager.soundbankRoot);
            bank.variations = new[]
            {
                new MultiAccentBank.Variation
                {
                    name = "Silent",
                    accents = new[] { AudioClip.Create("Silent", 44100, 1, 44100, false) }
                }
            };
        }

        static void BuildMusicPlayer(Transform octopus, AudioMixer mixer)
        {
            // The player gets one instrument per sampler machine, each tagged with the enum value
            // that links it to its machine.
            var musicPlayer = SceneKit.Child<MusicPlayer>("Music Player", octopus);

            // One instrument per sampler group of the pattern rack.
            musicPlayer.instrumentRoot = SceneKit.Child("Instruments", musicPlayer.transform).transform;
            SceneKit.Child<MonoSampler>("Mono A", musicPlayer.instrumentRoot).settings = Pattern.MachineEnum.MonoA;
            SceneKit.Child<MonoSampler>("Mono B", musicPlayer.instrumentRoot).settings = Pattern.MachineEnum.MonoB;
            SceneKit.Child<PolySampler>("Poly A", musicPlayer.instrumentRoot).settings = Pattern.MachineEnum.PolyA;
            SceneKit.Child<PolySampler>("Poly B", musicPlayer.instrumentRoot).settings = Pattern.MachineEnum.PolyB;

            // All five effect handlers are components on this one object; each is paired with its
            // machine in the player's list.
            GameObject effects = SceneKit.Child("Effects", musicPlayer.transform);
            musicPlayer.effectHandlers = new[]
            {
                Effect<ChorusEffectHandler>(effects, mixer, Pattern.MachineEnum.Chorus),
                Effect<DistortionEffectHandler>(effects, mixer, Pattern.MachineEnum.Distortion),
                Effect<EchoEffectHandler>(effects, mixer, Pattern.MachineEnum.Echo),
                Effect<LowpassEffectHandler>(effects, mixer, Pattern.MachineEnum.Lowpass),
                Effect<ReverbEffectHandler>(effects, mixer, Pattern.MachineEnum.Reverb)
            };
        }

        /// <summary>
        /// The one brain, made and trained with the NeuralSequence library itself in its plainest working form: one
        /// instrument on the silent bank, the notes of a major scale, one input timeline (the step's place in a bar
        /// of eight), and one example sequence at the map's origin (where a Brain machine's X and Y start) that
        /// walks up the scale, a short note on every step; a network with one hidden layer of eight neurons is
        /// trained on it.
        /// </summary>
        static void BuildBrain(Transform brainRoot)
        {
            // Eight steps make one bar, and the scale below has eight notes, so step i plays scale
            // degree i.
            const int steps = 8;
            var brain = new Brain
            {
                name = "Scale Walk",
                description = "Walks up a major scale, a note on every step.",
                neuralNetwork = new NeuralNetwork(),
                awkwardSet = new AwkwardSet(),
                inputTimelines = new List<Timeline>(),
                memoryBuffers = new List<MemoryBuffer>(),
                sequences = new List<Sequence>(),
                instruments = new List<Instrument>()
            };
            // The brain's sampler configuration gets its defaults before any instrument is added.
            brain.samplerConfiguration.Initialize();

            // The scale's notes, the same in all four scales, none more awkward than another.
            int[] pitches = { 0, 2, 4, 5, 7, 9, 11, 12 };
            // One entry per pitch, with the same pitch for all four scales and an awkwardness of
            // 0. For example, the entry for 7 is (7, 7, 7, 7, 0).
            brain.awkwardSet.Initialize(pitches.Select(pitch =>
            {
                var entry = new AwkwardSet.Entry();
                entry.Initialize(pitch, pitch, pitch, pitch, 0f);
                return entry;
            }).ToList());

            var instrument = new Instrument();
            instrument.Initialize();
            // These names must match the bank and variation made in BuildToneManager.
            instrument.soundbank = "Silent";
            instrument.variation = "Silent";
            brain.instruments.Add(instrument);

            // The one input timeline: step i has the value i/7, so step 0 is 0, step 3 is about
            // 0.43 and step 7 is 1.
            var place = new Timeline();
            place.Initialize(Timeline.Interpolation.Linear, 0f, steps);
            for (int i = 0; i < steps; i++)
                place.entries[i].value = i / (steps - 1f);
            brain.inputTimelines.Add(place);

            var sequence = new Sequence();
            // Makes one track per instrument, so tracks[0] is the single instrument's track.
            sequence.Initialize(brain.instruments.Count);
            Track track = sequence.tracks[0];
            // Accents stay at 1 and octaves stay at 0.5 on every step.
            track.accents.Initialize(Timeline.Interpolation.Linear, 1f, steps);
            track.octaves.Initialize(Timeline.Interpolation.ZeroOrder, 0.5f, steps);
            track.approximations.Initialize(Timeline.Interpolation.ZeroOrder, 0f, steps);
            // Approximation i/(8-1) picks scale degree i; for example, step 4 gets 4/7, the fifth
            // note of the scale, which is pitch 7.
            for (int i = 0; i < steps; i++)
                track.approximations.entries[i].value = i / (pitches.Length - 1f);
            // Every step triggers a note lasting 0.25.
            track.triggers.Initialize(Timeline.Interpolation.None, 1f, steps);
            track.durations.Initialize(Timeline.Interpolation.None, 0.25f, steps);
            brain.sequences.Add(sequence);

            // One hidden layer of eight neurons. References and training state are set up before
            // the 4000 training passes, all of which run while the World scene is built.
            brain.ReinitializeNeuralNetwork(new[] { 8 });
            brain.ReinitializeReferences();
            brain.InitializeTraining();
            for (int i = 0; i < 4000; i++)
                brain.Train();

            // The trained brain is kept in a BrainJar named after it, under the music manager's
            // brain root.
            SceneKit.Child<BrainJar>(brain.name, brainRoot).brain = brain;
        }

        static MusicPlayer.EffectHandlerSettings Effect<T>(GameObject holder, AudioMixer mixer, Pattern.MachineEnum machine) where T : EffectHandlerBase
        {
            // Each handler is added to the shared holder and gets the mixer, and the returned
            // settings pair it with its machine.
            T handler = holder.AddComponent<T>();
            handler.audioMixer = mixer;
            return new MusicPlayer.EffectHandlerSettings { machine = machine, effectHandler = handler };
        }

        // ---------------------------------------------------------------------------------------------------------
        // The editor

        static GameObject BuildEditor(MusicManager musicManager, Transform canvas)
        {
            // An overlay canvas's world position is in screen pixels, so a zero pivot at position
            // zero puts the editor's bottom-left corner at the screen's bottom-left corner, with
            // the size of the whole screen.
            GameObject editor = SceneKit.Child("Music Editor", canvas, typeof(RectTransform));
            var editorRect = editor.GetComponent<RectTransform>();
            editorRect.pivot = Vector2.zero;
            editorRect.sizeDelta = new Vector2(1920f, screenHeight);
            editorRect.position = Vector3.zero;
            editor.SetActive(false);

            // The five panels tile the screen. The top bar is 40 tall across the full width. Below
            // it, on the left, the layout area is 600 tall and the pattern area fills the rest. On
            // the right, x 1100 to 1920, the pattern settings are 200 tall and the machine
            // inspector fills the remaining 840.
            musicManager.topPanel = BuildTopPanel(editor.transform);
            musicManager.layoutPanel = BuildLayoutPanel(editor.transform);
            musicManager.patternSettingsPanel = BuildPatternSettingsPanel(editor.transform);
            musicManager.patternPanel = BuildPatternPanel(editor.transform);
            musicManager.machinePanel = BuildMachinePanel(editor.transform);
            return editor;
        }

        static TopPanel BuildTopPanel(Transform editor)
        {
            // The full-width bar at the top, 40 pixels tall.
            GameObject area = Area("Top Panel", editor, MusicManager.Panel.Top, 0f, 0f, 1920f, 40f);
            var topPanel = area.AddComponent<TopPanel>();
            topPanel.infoLabel = Label("Info", area.transform, "", 10f, 5f, 700f, 30f);
            // The slider's changes reach TopPanel.TimeOffsetChanged through a bound forwarder; the
            // slider value itself is not passed on.
            topPanel.timeOffsetSlider = Place(SceneKit.Child("Time Offset", area.transform, typeof(RectTransform), typeof(Slider)), 720f, 10f, 200f, 20f).GetComponent<Slider>();
            topPanel.timeOffsetSlider.onValueChanged.AddListener(Call<TopPanel, float>(topPanel, TimeOffsetChanged));

            // Buttons 150 wide at 160-pixel steps (940, 1100, 1260, 1420), which leaves 10 pixels
            // between them.
            PlaceButton("Play From Start", area.transform, topPanel.PlayFromStart, 940f);
            PlaceButton("Play From Pattern", area.transform, topPanel.PlayFromPattern, 1100f);
            PlaceButton("Play From Pattern Random Step", area.transform, topPanel.PlayFromPatternRandomStep, 1260f);
            PlaceButton("Stop", area.transform, topPanel.Stop, 1420f);

            // A plain button that the toggler recolours: white when off and light green when on.
            GameObject toggle = Place(SceneKit.Child("Playmode Visualizer Toggle", area.transform, typeof(RectTransform), typeof(Button)), 1580f, 5f, 150f, 25f);
            var toggler = toggle.AddComponent<PlaymodeVisualizerToggler>();
            toggler.disabledColor = Color.white;
            toggler.enabledColor = new Color(0.5f, 1f, 0.5f);
            toggle.GetComponent<Button>().onClick.AddListener(toggler.TogglePlaymodeVisualizer);
            return topPanel;
        }

        static LayoutPanel BuildLayoutPanel(Transform editor)
        {
            // The area is the viewport; the panel inside it holds the node widgets, whose positions are measured from
            // its centre.
            GameObject area = Area("Layout Area", editor, MusicManager.Panel.Layout, 0f, 40f, 1100f, 600f);
            // The panel is as large as the viewport and centred in it, which is where the node
            // widgets' positions are measured from.
            var viewport = area.GetComponent<RectTransform>();
            GameObject panel = SceneKit.Child("Layout Panel", area.transform, typeof(RectTransform));
            panel.GetComponent<RectTransform>().sizeDelta = viewport.sizeDelta;
            panel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            var layoutPanel = panel.AddComponent<LayoutPanel>();

            // The node tool sits on an Image child, gets the viewport for its bounds and has a
            // Text child for its caption.
            var nodeTool = SceneKit.Child<Image>("Node Tool", panel.transform).gameObject.AddComponent<NodeTool>();
            nodeTool.viewport = viewport;
            nodeTool.image = nodeTool.GetComponent<Image>();
            nodeTool.text = SceneKit.Text("Text", nodeTool.transform);
            layoutPanel.nodeTool = nodeTool;

            var line = SceneKit.Child<Image>("Connection Line", panel.transform).gameObject.AddComponent<UILine>();
            // The line starts 4 pixels thick and zero long.
            line.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 4f);
            // The connection tool covers the whole viewport, and its space converter is an empty
            // rectangle inside it.
            var connectionTool = SceneKit.Child("Connection Tool", panel.transform, typeof(RectTransform)).AddComponent<ConnectionTool>();
            connectionTool.GetComponent<RectTransform>().sizeDelta = viewport.sizeDelta;
            connectionTool.viewport = viewport;
            connectionTool.uiLine = line;
            connectionTool.spaceConverter = SceneKit.Child("Space Converter", connectionTool.transform, typeof(RectTransform)).GetComponent<RectTransform>();
            layoutPanel.connectionTool = connectionTool;

            // The widget's width is read from the new NodeTool's patternWidth, so it takes that
            // component's starting value.
            var patternWidget = SceneKit.Prefab("Pattern Widget", typeof(RectTransform), typeof(Image), typeof(Button)).AddComponent<PatternWidget>();
            patternWidget.GetComponent<RectTransform>().sizeDelta = new Vector2(nodeTool.patternWidth, 30f);
            // The label is not stored in any field; it is simply a child of the widget.
            SceneKit.Text("Label", patternWidget.transform);
            patternWidget.selectMarker = SceneKit.Child<Image>("Select Marker", patternWidget.transform);
            patternWidget.playStatusImage = SceneKit.Child<Image>("Play Status", patternWidget.transform);
            patternWidget.GetComponent<Button>().onClick.AddListener(patternWidget.OnButtonClicked);
            layoutPanel.patternWidgetPrefab = patternWidget;

            // A square whose sides are the NodeTool's nodeWidth, with its click going to the
            // widget itself.
            var connectorWidget = SceneKit.Prefab("Connector Widget", typeof(RectTransform), typeof(Button)).AddComponent<ConnectorWidget>();
            connectorWidget.GetComponent<RectTransform>().sizeDelta = new Vector2(nodeTool.nodeWidth, nodeTool.nodeWidth);
            connectorWidget.selectMarker = SceneKit.Child<Image>("Select Marker", connectorWidget.transform);
            connectorWidget.GetComponent<Button>().onClick.AddListener(connectorWidget.OnButtonClicked);
            layoutPanel.connectorWidgetPrefab = connectorWidget;

            // A connection is drawn as a UILine 4 pixels thick; its length starts at zero.
            var connectionWidget = SceneKit.Prefab("Connection Widget", typeof(RectTransform), typeof(Image), typeof(UILine)).AddComponent<ConnectionWidget>();
            connectionWidget.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 4f);
            layoutPanel.connectionWidgetPrefab = connectionWidget;
            return layoutPanel;
        }

        static PatternSettingsPanel BuildPatternSettingsPanel(Transform editor)
        {
            // 820x200 to the right of the layout area, directly under the top bar.
            GameObject area = Area("Pattern Settings Panel", editor, MusicManager.Panel.PatternSettings, 1100f, 40f, 820f, 200f);
            var panel = area.AddComponent<PatternSettingsPanel>();
            // The name field's edits reach OnNameChanged through a forwarder; the text itself is
            // not passed on.
            panel.nameField = Field("Pattern Name", area.transform, 10f, 10f, 300f);
            panel.nameField.onValueChanged.AddListener(Call<PatternSettingsPanel, string>(panel, NameChanged));

            // The two minimum times and the exit offset may be 0; the quantize and the exit period divide the step.
            LengthInput(panel, panel.minimumSearchTime, "Minimum Search Time", 0, 45f);
            LengthInput(panel, panel.minimumPlayTime, "Minimum Play Time", 0, 75f);
            LengthInput(panel, panel.enterQuantize, "Enter Quantize", 1, 105f);
            LengthInput(panel, panel.exitMod, "Exit Mod", 1, 135f);
            LengthInput(panel, panel.exitModOffset, "Exit Mod Offset", 0, 165f);
            return panel;
        }

        static void LengthInput(PatternSettingsPanel panel, PatternSettingsPanel.LengthInput input, string name, int minValue, float y)
        {
            // The label is sized by the input's labelValidSize. The field sits at x 120 and the
            // invalid marker at x 225, and every field reports to the same OnLengthInputChanged.
            input.minValue = minValue;
            input.labelRectTransform = Label(name, panel.transform, name, 10f, y, input.labelValidSize, 25f).rectTransform;
            input.inputField = Field(name + " Field", panel.transform, 120f, y, 100f);
            input.inputField.onValueChanged.AddListener(Call<PatternSettingsPanel, string>(panel, LengthInputChanged));
            input.invalidIndicator = Place(SceneKit.Child<Image>(name + " Invalid", panel.transform).gameObject, 225f, y, 25f, 25f).GetComponent<Image>();
        }

        static PatternPanel BuildPatternPanel(Transform editor)
        {
            // The rack is wider than its area (one column per five slots); the area is what a click highlights.
            GameObject area = Area("Pattern Area", editor, MusicManager.Panel.Pattern, 0f, 640f, 1100f, 440f);
            // The panel matches its area's size and top-left corner.
            var patternPanel = Place(SceneKit.Child("Pattern Panel", area.transform, typeof(RectTransform)), 0f, 0f, 1100f, 440f).AddComponent<PatternPanel>();

            patternPanel.headerPrefab = SceneKit.Prefab<Text>("Header");
            // Header and machine widget sizes come from the new PatternPanel's widgetSize and
            // headerHeight, so they take that component's starting values.
            Place(patternPanel.headerPrefab.gameObject, 0f, 0f, patternPanel.widgetSize.x, patternPanel.headerHeight);

            var machineWidget = Place(SceneKit.Prefab("Machine Widget", typeof(RectTransform), typeof(Image), typeof(Button)), 0f, 0f, patternPanel.widgetSize.x, patternPanel.widgetSize.y).AddComponent<MachineWidget>();
            SceneKit.Text("Label", machineWidget.transform);
            // A click goes to the widget's own handler.
            machineWidget.GetComponent<Button>().onClick.AddListener(machineWidget.OnButtonClicked);
            patternPanel.machineWidgetPrefab = machineWidget;
            return patternPanel;
        }

        static MachinePanel BuildMachinePanel(Transform editor)
        {
            // Fills the right side under the pattern settings, from y 240 to the bottom of the
            // screen.
            GameObject area = Area("Machine Area", editor, MusicManager.Panel.Machine, 1100f, 240f, 820f, 840f);
            var machinePanel = Place(SceneKit.Child("Machine Panel", area.transform, typeof(RectTransform)), 0f, 0f, 820f, 840f).AddComponent<MachinePanel>();
            machinePanel.machineLabel = Label("Machine Label", machinePanel.transform, "", 10f, 5f, 500f, 20f);
            machinePanel.machineDescription = Label("Machine Description", machinePanel.transform, "", 10f, 25f, 500f, 20f);
            // A 250x250 square in the top-right part of the panel, next to the label and
            // description.
            machinePanel.visualizer = Place(SceneKit.Child<RawImage>("Visualizer", machinePanel.transform).gameObject, 560f, 5f, 250f, 250f).GetComponent<RawImage>();

            machinePanel.subHeaderPrefab = SceneKit.Prefab<Text>("Sub Header");
            Place(machinePanel.subHeaderPrefab.gameObject, 0f, 0f, 300f, 20f);
            // The type selector is kept apart from the per-type inputs.
            machinePanel.typeSelectorPrefab = DropdownInput<MachineTypeSelector>("Type Input", "Type", (i, d) => i.dropdown = d, TypeChanged);
            // The inspector picks the prefab for a field by these type strings; there are twelve
            // of them, one per kind of field.
            machinePanel.inputPrefabsByType = new[]
            {
                InputPrefab("StringField", StringInput()),
                InputPrefab("IntField", IntInput()),
                InputPrefab("FloatField", FloatInput()),
                InputPrefab("ChanceField", ChanceInput()),
                InputPrefab("CombinerField", DropdownInput<MachineCombinerSelector>("Combiner Input", "Combiner", (i, d) => i.dropdown = d, CombinerChanged)),
                InputPrefab("OperatorField", DropdownInput<MachineOperationSelector>("Operator Input", "Operator", (i, d) => i.dropdown = d, OperatorChanged)),
                InputPrefab("IntArrayField", IntArrayInput()),
                InputPrefab("FloatArrayField", FloatArrayInput()),
                InputPrefab("BankField", BankInput()),
                InputPrefab("BrainField", DropdownInput<MachineBrainSelector>("Brain Input", "Brain", (i, d) => i.dropdown = d, BrainChanged)),
                InputPrefab("ModulationSourceField", ModulationSourceInput()),
                InputPrefab("TagField", TagInput())
            };
            return machinePanel;
        }

        static MachinePanel.InputPrefabByType InputPrefab(string type, MachineInputBase prefab)
        {
            return new MachinePanel.InputPrefabByType { type = type, prefab = prefab };
        }

        // ---------------------------------------------------------------------------------------------------------
        // Inspector rows (prefabs). Every row is a label and its controls, laid out from the row's top-left corner.

        static T Row<T>(string name) where T : MachineInputBase
        {
            // A row prefab 800x30 under the inactive holder. Its label takes x 0 to 200, and the
            // controls start at x 210.
            GameObject row = Place(SceneKit.Prefab(name, typeof(RectTransform)), 0f, 0f, 800f, 30f);
            T input = row.AddComponent<T>();
            input.label = Label("Label", row.transform, "", 0f, 0f, 200f, 25f);
            return input;
        }

        static T DropdownInput<T>(string name, string dropdownName, Action<T, Dropdown> assign, Action<T, int> changed) where T : MachineInputBase
        {
            // The dropdown fields differ by input type, so assign puts the dropdown into the right
            // one. Changes reach the input through a forwarder bound to it.
            T input = Row<T>(name);
            Dropdown dropdown = Choice(dropdownName, input.transform, 210f, 0f);
            dropdown.onValueChanged.AddListener(Call(input, changed));
            assign(input, dropdown);
            return input;
        }

        static MachineStringInput StringInput()
        {
            var input = Row<MachineStringInput>("String Input");
            // The field's text child is what the row colours: white by default and grey for
            // special values.
            input.inputField = Field("Text Field", input.transform, 210f, 0f, 200f);
            input.inputFieldText = FieldText(input.inputField);
            input.inputField.onValueChanged.AddListener(Call<MachineStringInput, string>(input, StringChanged));
            input.textColor = Color.white;
            input.specialColor = grey;
            return input;
        }

        static MachineTagInput TagInput()
        {
            var input = Row<MachineTagInput>("Tag Input");
            input.inputField = Field("Tag Field", input.transform, 210f, 0f, 200f);
            input.inputFieldText = FieldText(input.inputField);
            input.inputField.onValueChanged.AddListener(Call<MachineTagInput, string>(input, TagChanged));
            return input;
        }

        static MachineIntInput IntInput()
        {
            var input = Row<MachineIntInput>("Int Input");
            Transform row = input.transform;
            UnityAction<string> changed = Call<MachineIntInput, string>(input, IntChanged);
            // The value, modulator and range fields all share one forwarder, so an edit to any of
            // them calls OnFieldChanged.
            input.valueField = Field("Value Field", row, 210f, 0f, 80f, changed);
            input.valueFieldText = FieldText(input.valueField);
            input.modulatorField = Field("Modulator Field", row, 295f, 0f, 40f, changed);
            input.modulatorFieldText = FieldText(input.modulatorField);
            // The "use to" toggle has its own handler, OnUseToToggleChanged.
            input.useToToggle = Check("Use To Toggle", row, 340f, 0f);
            input.useToToggle.onValueChanged.AddListener(Call<MachineIntInput, bool>(input, IntUseToChanged));
            input.invalidIndicator = Place(SceneKit.Child("Invalid Indicator", row, typeof(RectTransform)), 370f, 0f, 25f, 25f);

            input.expandedControls = Place(SceneKit.Child("Range", row, typeof(RectTransform)), 210f, 30f, 590f, 30f);
            Transform range = input.expandedControls.transform;
            input.toValueField = Field("To Value Field", range, 0f, 0f, 80f, changed);
            input.toValueFieldText = FieldText(input.toValueField);
            input.toModulatorField = Field("To Modulator Field", range, 85f, 0f, 40f, changed);
            input.toModulatorFieldText = FieldText(input.toModulatorField);
            input.seedOffsetField = Field("Seed Offset Field", range, 130f, 0f, 80f, changed);
            input.minDeltaField = Field("Min Delta Field", range, 215f, 0f, 60f, changed);
            input.minDeltaFieldText = FieldText(input.minDeltaField);
            input.textColor = Color.white;
            input.specialColor = grey;
            // Modulator text is cyan, and the other value text is white or grey.
            input.modulatorColor = Color.cyan;
            return input;
        }

        static MachineFloatInput FloatInput()
        {
            var input = Row<MachineFloatInput>("Float Input");
            Transform row = input.transform;
            // Same layout as the int row, with one extra toggle on the range line.
            UnityAction<string> changed = Call<MachineFloatInput, string>(input, FloatChanged);
            input.valueField = Field("Value Field", row, 210f, 0f, 80f, changed);
            input.valueFieldText = FieldText(input.valueField);
            input.modulatorField = Field("Modulator Field", row, 295f, 0f, 40f, changed);
            input.modulatorFieldText = FieldText(input.modulatorField);
            input.useToToggle = Check("Use To Toggle", row, 340f, 0f);
            input.useToToggle.onValueChanged.AddListener(Call<MachineFloatInput, bool>(input, FloatUseToChanged));
            input.invalidIndicator = Place(SceneKit.Child("Invalid Indicator", row, typeof(RectTransform)), 370f, 0f, 25f, 25f);

            input.expandedControls = Place(SceneKit.Child("Range", row, typeof(RectTransform)), 210f, 30f, 590f, 30f);
            Transform range = input.expandedControls.transform;
            input.toValueField = Field("To Value Field", range, 0f, 0f, 80f, changed);
            input.toValueFieldText = FieldText(input.toValueField);
            input.toModulatorField = Field("To Modulator Field", range, 85f, 0f, 40f, changed);
            input.toModulatorFieldText = FieldText(input.toModulatorField);
            input.minDeltaField = Field("Min Delta Field", range, 130f, 0f, 60f, changed);
            input.minDeltaFieldText = FieldText(input.minDeltaField);
            input.generateIntToggle = Check("Generate Integer Toggle", range, 195f, 0f);
            // The integer toggle calls OnFieldChanged, just like a field edit.
            input.generateIntToggle.onValueChanged.AddListener(Call<MachineFloatInput, bool>(input, FloatGenerateIntegerChanged));
            input.seedOffsetField = Field("Seed Offset Field", range, 225f, 0f, 80f, changed);
            input.textColor = Color.white;
            input.specialColor = grey;
            input.modulatorColor = Color.cyan;
            return input;
        }

        static MachineChanceInput ChanceInput()
        {
            var input = Row<MachineChanceInput>("Chance Input");
            Transform row = input.transform;
            // The chance, seed and modulator fields share one forwarder to OnFieldChanged.
            UnityAction<string> changed = Call<MachineChanceInput, string>(input, ChanceChanged);
            input.chanceValueField = Field("Chance Field", row, 210f, 0f, 80f, changed);
            input.seedOffsetField = Field("Seed Offset Field", row, 295f, 0f, 80f, changed);
            input.modulatorField = Field("Modulator Field", row, 380f, 0f, 40f, changed);
            input.modulatorFieldText = FieldText(input.modulatorField);
            input.invalidIndicator = Place(SceneKit.Child("Invalid Indicator", row, typeof(RectTransform)), 425f, 0f, 25f, 25f);
            input.textColor = Color.white;
            input.specialColor = grey;
            input.modulatorColor = Color.cyan;
            return input;
        }

        static MachineIntArrayInput IntArrayInput()
        {
            var input = Row<MachineIntArrayInput>("Int Array Input");
            Transform row = input.transform;
            // Size edits call OnSizeChanged, and the Resize button, 80 wide, calls Resize.
            input.sizeField = Field("Size Field", row, 210f, 0f, 60f);
            input.sizeField.onValueChanged.AddListener(Call<MachineIntArrayInput, string>(input, IntArraySizeChanged));
            PlaceButton("Resize", row, input.Resize, 275f, 80f);
            input.invalidIndicator = Place(SceneKit.Child("Invalid Indicator", row, typeof(RectTransform)), 360f, 0f, 25f, 25f);

            // The item row is a hidden template that the input copies once per element.
            GameObject template = Place(SceneKit.Child("Item", row, typeof(RectTransform)), 0f, 0f, 800f, 30f);
            // The item's three kinds of edits go to its own OnFieldChanged through a forwarder
            // bound to this template item.
            var item = template.AddComponent<IntArrayFieldItem>();
            UnityAction<string> changed = Call<IntArrayFieldItem, string>(item, IntItemChanged);
            item.label = Label("Label", template.transform, "", 0f, 0f, 200f, 25f);
            item.valueField = Field("Value Field", template.transform, 210f, 0f, 80f, changed);
            item.valueFieldText = FieldText(item.valueField);
            item.modulatorField = Field("Modulator Field", template.transform, 295f, 0f, 40f, changed);
            item.modulatorFieldText = FieldText(item.modulatorField);
            item.invalidIndicator = Place(SceneKit.Child("Invalid Indicator", template.transform, typeof(RectTransform)), 340f, 0f, 25f, 25f);
            item.textColor = Color.white;
            item.specialColor = grey;
            item.modulatorColor = Color.cyan;
            // Deactivated so that the template itself does not show.
            template.SetActive(false);
            input.itemTemplate = item;
            return input;
        }

        static MachineFloatArrayInput FloatArrayInput()
        {
            var input = Row<MachineFloatArrayInput>("Float Array Input");
            Transform row = input.transform;
            input.sizeField = Field("Size Field", row, 210f, 0f, 60f);
            input.sizeField.onValueChanged.AddListener(Call<MachineFloatArrayInput, string>(input, FloatArraySizeChanged));
            PlaceButton("Resize", row, input.Resize, 275f, 80f);
            input.invalidIndicator = Place(SceneKit.Child("Invalid Indicator", row, typeof(RectTransform)), 360f, 0f, 25f, 25f);

            // The float array row has the same layout as the int array row, with its own item
            // type.
            GameObject template = Place(SceneKit.Child("Item", row, typeof(RectTransform)), 0f, 0f, 800f, 30f);
            var item = template.AddComponent<FloatArrayFieldItem>();
            UnityAction<string> changed = Call<FloatArrayFieldItem, string>(item, FloatItemChanged);
            item.label = Label("Label", template.transform, "", 0f, 0f, 200f, 25f);
            item.valueField = Field("Value Field", template.transform, 210f, 0f, 80f, changed);
            item.valueFieldText = FieldText(item.valueField);
            item.modulatorField = Field("Modulator Field", template.transform, 295f, 0f, 40f, changed);
            item.modulatorFieldText = FieldText(item.modulatorField);
            item.invalidIndicator = Place(SceneKit.Child("Invalid Indicator", template.transform, typeof(RectTransform)), 340f, 0f, 25f, 25f);
            item.textColor = Color.white;
            item.specialColor = grey;
            item.modulatorColor = Color.cyan;
            template.SetActive(false);
            input.itemTemplate = item;
            return input;
        }

        static MachineBankSelector BankInput()
        {
            var input = Row<MachineBankSelector>("Bank Input");
            // The bank and variation dropdowns are 165 pixels apart, each with its own handler.
            input.bankDropdown = Choice("Bank", input.transform, 210f, 0f);
            input.bankDropdown.onValueChanged.AddListener(Call<MachineBankSelector, int>(input, BankChanged));
            input.variationDropdown = Choice("Variation", input.transform, 375f, 0f);
            input.variationDropdown.onValueChanged.AddListener(Call<MachineBankSelector, int>(input, VariationChanged));
            // Two 30-wide buttons that call ChangeVariation with -1 and +1.
            PlaceButton("Previous Variation", input.transform, Call<MachineBankSelector>(input, PreviousVariation), 540f, 30f);
            PlaceButton("Next Variation", input.transform, Call<MachineBankSelector>(input, NextVariation), 575f, 30f);
            return input;
        }

        static ModulationSourceSelector ModulationSourceInput()
        {
            var input = Row<ModulationSourceSelector>("Modulation Source Input");
            Transform row = input.transform;
            // Each dropdown has its own handler; the range label sits between them and the builder
            // value field.
            input.sourceDropdown = Choice("Source", row, 210f, 0f);
            input.sourceDropdown.onValueChanged.AddListener(Call<ModulationSourceSelector, int>(input, SourceChanged));
            input.parameterDropdown = Choice("Parameter", row, 375f, 0f);
            input.parameterDropdown.onValueChanged.AddListener(Call<ModulationSourceSelector, int>(input, ParameterChanged));
            input.rangeLabel = Label("Range", row, "", 540f, 0f, 100f, 25f);
            input.builderValueField = Field("Builder Value Field", row, 645f, 0f, 80f);
            input.builderValueField.onValueChanged.AddListener(Call<ModulationSourceSelector, string>(input, BuilderValueChanged));
            input.invalidIndicator = Place(SceneKit.Child("Invalid Indicator", row, typeof(RectTransform)), 730f, 0f, 25f, 25f);
            return input;
        }

        // ---------------------------------------------------------------------------------------------------------
        // Event forwarders. The controls call parameterless handlers, so each event gets a static forwarder bound to
        // the handler's object; a copy of the object (Instantiate) then calls its own handler.

        static UnityAction<TArg> Call<TTarget, TArg>(TTarget target, Action<TTarget, TArg> forwarder) where TTarget : Component
        {
            // Binds target as the first parameter of the forwarder's method, so the resulting
            // delegate takes only the event's argument. The forwarder must be a static method
            // whose first parameter is the target type, like the ones below; otherwise
            // CreateDelegate throws.
            return (UnityAction<TArg>)Delegate.CreateDelegate(typeof(UnityAction<TArg>), target, forwarder.Method);
        }

        static UnityAction Call<TTarget>(TTarget target, Action<TTarget> forwarder) where TTarget : Component
        {
            // The same binding for events that carry no argument, such as the variation buttons.
            return (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, forwarder.Method);
        }

        /// <summary>
        /// Each forwarder drops the event's value and calls the handler with no arguments.
        /// </summary>
        static void TimeOffsetChanged(TopPanel panel, float value) => panel.TimeOffsetChanged();
        static void NameChanged(PatternSettingsPanel panel, string text) => panel.OnNameChanged();
        static void LengthInputChanged(PatternSettingsPanel panel, string text) => panel.OnLengthInputChanged();
        static void TypeChanged(MachineTypeSelector input, int value) => input.OnValueChanged();
        static void CombinerChanged(MachineCombinerSelector input, int value) => input.OnValueChanged();
        static void OperatorChanged(MachineOperationSelector input, int value) => input.OnValueChanged();
        static void BrainChanged(MachineBrainSelector input, int value) => input.OnValueChanged();
        static void StringChanged(MachineStringInput input, string text) => input.OnFieldChanged();
        static void TagChanged(MachineTagInput input, string text) => input.OnFieldChanged();
        static void IntChanged(MachineIntInput input, string text) => input.OnFieldChanged();
        static void IntUseToChanged(MachineIntInput input, bool on) => input.OnUseToToggleChanged();
        static void FloatChanged(MachineFloatInput input, string text) => input.OnFieldChanged();
        static void FloatUseToChanged(MachineFloatInput input, bool on) => input.OnUseToToggleChanged();
        static void FloatGenerateIntegerChanged(MachineFloatInput input, bool on) => input.OnFieldChanged();
        static void ChanceChanged(MachineChanceInput input, string text) => input.OnFieldChanged();
        static void IntArraySizeChanged(MachineIntArrayInput input, string text) => input.OnSizeChanged();
        static void FloatArraySizeChanged(MachineFloatArrayInput input, string text) => input.OnSizeChanged();
        static void IntItemChanged(IntArrayFieldItem item, string text) => item.OnFieldChanged();
        static void FloatItemChanged(FloatArrayFieldItem item, string text) => item.OnFieldChanged();
        static void BankChanged(MachineBankSelector input, int value) => input.OnBankChanged();
        static void VariationChanged(MachineBankSelector input, int value) => input.OnVariationChanged();
        /// <summary>
        /// The button forwarders pass the step, -1 or +1.
        /// </summary>
        static void PreviousVariation(MachineBankSelector input) => input.ChangeVariation(-1);
        static void NextVariation(MachineBankSelector input) => input.ChangeVariation(1);
        static void SourceChanged(ModulationSourceSelector input, int value) => input.OnSourceChanged();
        static void ParameterChanged(ModulationSourceSelector input, int value) => input.OnParameterChanged();
        static void BuilderValueChanged(ModulationSourceSelector input, string text) => input.OnBuilderValueChanged();

        // ---------------------------------------------------------------------------------------------------------
        // Layout helpers

        /// <summary>Puts a rectangle at (x, y) from its parent's top-left corner, y downwards.</summary>
        static GameObject Place(GameObject go, float x, float y, float width, float height)
        {
            var rect = go.GetComponent<RectTransform>();
            // Anchors and pivot go to the top-left corner so that (x, y) measure from the parent's
            // top-left corner; y is negated, so y 40 is 40 pixels down.
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
            rect.sizeDelta = new Vector2(width, height);
            rect.anchoredPosition = new Vector2(x, -y);
            return go;
        }

        /// <summary>A panel's area: a click in it highlights the panel, which scopes the panel's keys.</summary>
        static GameObject Area(string name, Transform editor, MusicManager.Panel panel, float x, float y, float width, float height)
        {
            GameObject area = Place(SceneKit.Child(name, editor, typeof(RectTransform), typeof(Image)), x, y, width, height);
            // A translucent white image, at alpha 0.15, marks the area and catches its clicks for
            // the PanelHilighter.
            area.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.15f);
            area.AddComponent<PanelHilighter>().panel = panel;
            return area;
        }

        static Text Label(string name, Transform parent, string text, float x, float y, float width, float height)
        {
            Text label = SceneKit.Text(name, parent, text);
            Place(label.gameObject, x, y, width, height);
            return label;
        }

        static InputField Field(string name, Transform parent, float x, float y, float width, UnityAction<string> changed = null)
        {
            // Every field is 25 pixels tall. A listener is added only when one is given; several
            // callers add theirs after this returns.
            var field = Place(SceneKit.Child(name, parent, typeof(RectTransform), typeof(InputField)), x, y, width, 25f).GetComponent<InputField>();
            if (changed != null)
                field.onValueChanged.AddListener(changed);
            return field;
        }

        /// <summary>The text graphic of a field, coloured by the rows.</summary>
        static Text FieldText(InputField field)
        {
            Text text = SceneKit.Text("Text", field.transform);
            // The text spans the field's full width.
            Place(text.gameObject, 0f, 0f, field.GetComponent<RectTransform>().sizeDelta.x, 25f);
            return text;
        }

        static Dropdown Choice(string name, Transform parent, float x, float y)
        {
            // Every dropdown is 160x25.
            return Place(SceneKit.Child(name, parent, typeof(RectTransform), typeof(Dropdown)), x, y, 160f, 25f).GetComponent<Dropdown>();
        }

        static Toggle Check(string name, Transform parent, float x, float y)
        {
            // A 25-pixel square.
            return Place(SceneKit.Child(name, parent, typeof(RectTransform), typeof(Toggle)), x, y, 25f, 25f).GetComponent<Toggle>();
        }

        static Button PlaceButton(string name, Transform parent, UnityAction onClick, float x, float width = 150f)
        {
            Button button = SceneKit.Button(name, parent, onClick);
            // Every placed button sits at y 5 and is 25 tall; the width defaults to 150.
            Place(button.gameObject, x, 5f, width, 25f);
            return button;
        }
    }
}
