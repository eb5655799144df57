/*
 * Central editor manager that owns the current Layout and references the UI camera, the editor
 * panels and the playmode visualizer. Initialize must run before GetLayout or GetDateTimeAdjusted
 * are useful. It looks up other managers, initializes the panels in a fixed order, makes a fresh
 * reset Layout when none is given, opens it in the layout panel, and only then initializes the
 * MusicPlayer. OnAwake creates a 1×1 clear texture for the visualizer image, and OnDestroy frees
 * it. Update shows the visualizer only in Play mode while it is toggled on, and while it is on it
 * updates the open machine every frame.
 */
using DravaVia;
using Rewired;
using System;
using System.Xml.Serialization;
using Uurnog;
using Toolbox;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Telravan
{
    public class MusicManager : OctopusManagerBase
    {
        public bool playmodeVisualizerEnabled { get; private set; }
        public Texture2D visualizer { get; private set; }

        private InitializationManager initializationManager;
        private ModeManager modeManager;
        private Layout layout;

        /// <summary>
        /// Camera passed to RectTransformUtility for screen-point tests by the tools and widgets.
        /// </summary>
        public Camera uiCamera;

        /// <summary>
        /// ConnectionTool only acts while this is Panel.Layout.
        /// </summary>
        public Panel hilightedPanel;

        [Header("Visualizer")]
        public GameObject playmodeVisualizer;
        public RawImage playmodeVisualizerImage;
        private MachineBase visualizedMachine;

        [Header("Panels")]
        public TopPanel topPanel;
        public LayoutPanel layoutPanel;
        public PatternSettingsPanel patternSettingsPanel;
        public PatternPanel patternPanel;
        public MachinePanel machinePanel;

        [Header("Brains")]
        public Transform brainRoot;
        /// <summary>
        /// Found lazily on first access, including inactive children; the array is cached, so
        /// BrainJars added under brainRoot afterwards are not picked up.
        /// </summary>
        public BrainJar[] brainJars
        {
            get
            {
                if (_brainJars == null)
                {
                    _brainJars = brainRoot.GetComponentsInChildren<BrainJar>(true);
                }
                return _brainJars;
            }
        }
        private BrainJar[] _brainJars;

        [Header("Search")]
        public float patternPatternDistance = 10;
        public float patternConnectorDistance = 5.5f;
        public float connectorConnectorDistance = 1f;

        /// <summary>
        /// The offset between editor time and real time.
        /// </summary>
        public TimeSpan editorTimeOffset { get; private set; }

        public void Initialize(Layout layout)
        {
            initializationManager = Octopus.GetManager<InitializationManager>();
            modeManager = Octopus.GetManager<ModeManager>();

            topPanel.Initialize();
            layoutPanel.Initialize();
            patternSettingsPanel.Initialize();
            patternPanel.Initialize();
            machinePanel.Initialize();

            // Without a saved layout, a new one is created and reset so the editor always has a
            // layout to open.
            if (layout == null)
            {
                layout = new Layout();
                layout.Reset();
            }
            // The layout is stored before MusicPlayer.Initialize runs below, because that method
            // reads it back through GetLayout.
            this.layout = layout;
            layoutPanel.OpenLayout(layout);

            Octopus.GetManager<MusicPlayer>().Initialize();
        }

        public Layout GetLayout()
        {
            return layout;
        }

        public void SetEditorTimeOffset(TimeSpan offset)
        {
            editorTimeOffset = offset;
        }

        /// <summary>
        /// The editor offset applies only in Developer initialization mode; other modes get the plain
        /// local time.
        /// </summary>
        public DateTime GetDateTimeAdjusted()
        {
            DateTime dateTime = DateTime.Now;
            // Reads initializationManager, so Initialize must have run first.
            if (initializationManager.initializationMode == InitializationManager.InitializationMode.Developer)
            {
                dateTime += editorTimeOffset;
            }
            return dateTime;
        }

        public Type[] GetRequiredSerializationTypes()
        {
            return TypeTools.GetAllSubTypes(typeof(MachineBase));
        }

        public override void OnAwake()
        {
            // A 1×1 point-filtered, clamped texture holding one clear pixel; the HideFlags keep
            // this runtime-made texture from being saved with the scene or build, and Apply
            // uploads the pixel.
            visualizer = new Texture2D(1, 1);
            visualizer.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            visualizer.name = "Machine Visualizer";
            visualizer.filterMode = FilterMode.Point;
            visualizer.wrapMode = TextureWrapMode.Clamp;
            visualizer.SetPixel(0, 0, Color.clear);
            visualizer.Apply();
            playmodeVisualizerImage.texture = visualizer;
        }

        private void OnDestroy()
        {
            // A texture created in code is not freed with this component, so it is destroyed
            // explicitly.
            Destroy(visualizer);
        }

        public void TogglePlaymodeVisualizer()
        {
            playmodeVisualizerEnabled = !playmodeVisualizerEnabled;
        }

        private void Update()
        {
            // Visibility needs both the toggle and Play mode, while the machine update below
            // depends only on the toggle.
            playmodeVisualizer.SetActive(playmodeVisualizerEnabled && modeManager.GetMode() == ModeManager.Mode.Play);

            if (playmodeVisualizerEnabled)
            {
                if (machinePanel.openMachine!=null)
                {
                    machinePanel.openMachine.Update(false);
                }
            }
        }

        public enum Panel
        {
            Top,
            Layout,
            PatternSettings,
            Pattern,
            Machine
        }


    }
}
