/*
 * Builds the boot scene, the launcher and the main menu. Each builder makes inactive roots and
 * children through SceneKit, wires their components by assigning fields directly, and ends with
 * SceneKit.Open. Open activates the roots in the order Root created them, so the order of Root
 * calls decides which components wake first. Private LaunchDoggy fields are set by reflection
 * through Field. The helpers build dropdowns that report to LaunchManager, localized labels with
 * empty value slots, and two-source music alternators on the Music mixer group.
 */
using System.Collections.Generic;
using System.Reflection;
using DravaVia;
using FenraRel;
using UnityEngine;
using UnityEngine.UI;
using Uurnog;

namespace Start
{
    /// <summary>
    /// Builders of the boot scene, the launcher and the main menu.
    /// </summary>
    public static class FrontScenes
    {
        /// <summary>
        /// The boot scene: the culture initializer (numbers read and written with '.'), and Initialization, which
        /// loads the launcher or the main menu.
        /// </summary>
        public static void BuildBoot()
        {
            // Created before Initialization, so Open activates it first, and the '.' number format
            // is in place before Initialization wakes.
            SceneKit.Root("Culture Initializer", typeof(CultureInitializer));
            // The selector is assigned while the root is still inactive, so Initialization already
            // has it when Open wakes it.
            SceneKit.Root("Initialization", typeof(Initialization)).GetComponent<Initialization>().preferenceSelector =
                Common.PreferenceSelector();
            SceneKit.Open();
        }

        /// <summary>
        /// The launcher: LaunchManager with its six dropdowns, the launch and website buttons, and the camera with
        /// the doggy below the settings. The global Octopus comes last, so that its SettingsManager finds the
        /// LaunchManager awake and initializes it.
        /// </summary>
        public static void BuildLauncher()
        {
            // LaunchManager is a child of this Octopus and wakes when Open activates the Octopus,
            // which comes well before the global Octopus made at the end.
            Transform octopus = SceneKit.Root("Octopus", typeof(Octopus)).transform;
            LaunchManager launch = SceneKit.Child<LaunchManager>("Launch Manager", octopus);
            Transform canvas = SceneKit.Root("Canvas", typeof(Canvas)).transform;
            // No option strings are passed, so the resolution dropdown starts with an empty option
            // list.
            launch.resolution = SettingDropdown("Resolution", canvas, launch);
            // For each dropdown the reported index follows the order of the strings passed; for
            // Vsync below, index 2 is "Every Frame".
            launch.displayMode = SettingDropdown("Display Mode", canvas, launch, "Windowed", "Fullscreen");
            launch.antialiasing = SettingDropdown("Antialiasing", canvas, launch, "Off", "2x", "4x", "8x");
            launch.bloom = SettingDropdown("Bloom", canvas, launch, "Off", "Low", "Medium", "High", "Ultra");
            launch.vsync = SettingDropdown("Vsync", canvas, launch, "Off", "Every Second Frame", "Every Frame");
            launch.controllerVibration = SettingDropdown("Controller Vibration", canvas, launch, "Off", "On");
            // Both buttons call LaunchManager methods directly, so they work only while this
            // LaunchManager exists.
            SceneKit.Button("Launch", canvas, launch.OnLaunch);
            SceneKit.Button("Website", canvas, launch.OpenWebsite);
            Doggy(SceneKit.Root("Main Camera", typeof(Camera)));
            // Made after every other root, so it is last in SceneKit's list and Open activates it
            // last.
            Common.GlobalOctopus();
            SceneKit.Open();
        }

        /// <summary>
        /// The main menu: the camera with the fade, the global Octopus, an Octopus with the bleep and loop
        /// managers, the menu music under its own persisting Octopus (it plays on while the World loads and
        /// then destroys it), the backgrounds, the file list and file panel, and MainMenu, which wakes last.
        /// </summary>
        public static void BuildMainMenu()
        {
            // The tag makes Camera.main find this camera; the fade components sit on the same
            // object because FadeCamera is pointed at this ImageEffectFade.
            GameObject camera = SceneKit.Root("Main Camera", typeof(Camera), typeof(ImageEffectFade), typeof(FadeCamera));
            camera.tag = "MainCamera";
            ImageEffectFade fade = camera.GetComponent<ImageEffectFade>();
            fade.material = new Material(Shader.Find("Sprites/Default"));
            FadeCamera fadeCamera = camera.GetComponent<FadeCamera>();
            fadeCamera.fadePlayer = fade;
            // One gradient that is black throughout, with alpha going from 0 at the start to 1 at
            // the end; halfway through, the screen is black at alpha 0.5.
            fadeCamera.gradients = new[] { new Gradient() };
            fadeCamera.gradients[0].SetKeys(
                new[] { new GradientColorKey(Color.black, 0f), new GradientColorKey(Color.black, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 1f) });

            // Made right after the camera, so it wakes before every Octopus built below.
            Common.GlobalOctopus();

            Transform octopus = SceneKit.Root("Octopus", typeof(Octopus)).transform;
            BleepManager bleeps = SceneKit.Child<BleepManager>("Bleep Manager", octopus);
            // Both voice templates go to the SFX mixer group with rolloff evaluation off.
            bleeps.template = Common.Voice<BleepVoice>("Bleep Voice", "SFX");
            bleeps.template.evaluateRolloff = false;
            LoopManager loops = SceneKit.Child<LoopManager>("Loop Manager", octopus);
            loops.template = Common.Voice<LoopVoice>("Loop Voice", "SFX");
            loops.template.evaluateRolloff = false;

            // The same HumanVariations instance goes to the music manager and to MainMenu, so both
            // see the same selectableCharacters.
            HumanVariations humans = Common.HumanVariations();
            GameObject musicOctopus = SceneKit.Root("Main Menu Octopus", typeof(Octopus));
            // Set before Open, so the flag is already on when this Octopus wakes.
            musicOctopus.GetComponent<Octopus>().persist = true;
            MainMenuManager music = SceneKit.Child<MainMenuManager>("Main Menu Manager", musicOctopus.transform);
            music.audioMixer = Common.Mixer;
            music.humanVariations = humans;
            music.victoryMusic = Alternator("Victory Music", music.transform);
            music.superVictoryMusic = Alternator("Super Victory Music", music.transform);
            music.victoryMusicSeconds = 1;
            music.superVictoryMusicSeconds = 1;
            // One melody alternator per selectable character; with three characters they are
            // "Character Melody 0" to "Character Melody 2".
            music.characterMelodies = new AudioSourceAlternator[humans.selectableCharacters.Length];
            for (int i = 0; i < music.characterMelodies.Length; i++)
            {
                music.characterMelodies[i] = Alternator("Character Melody " + i, music.transform);
            }
            music.rhythmLayers = new[] { Alternator("Rhythm", music.transform) };
            music.supportLayers = new[] { Alternator("Support", music.transform) };
            music.noiseAudioSource = SceneKit.Child<AudioSource>("Noise", music.transform);
            music.noiseAudioSource.clip = Common.Silence("Noise");
            music.noiseAudioSource.outputAudioMixerGroup = Common.MixerGroup("Music");
            // Linear from pitch 0.5 at 0 to pitch 1 at 100; for example, 50 gives 0.75.
            music.noisePitchCurve = AnimationCurve.Linear(0f, 0.5f, 100f, 1f);
            // The three backgrounds are empty roots that MainMenuManager gets as references.
            music.regularBackground = SceneKit.Root("Regular Background");
            music.victoryBackground = SceneKit.Root("Victory Background");
            music.superVictoryBackground = SceneKit.Root("Super Victory Background");

            Transform canvas = SceneKit.Root("Canvas", typeof(Canvas)).transform;
            // MainMenu is the last root this builder makes, so Open activates it after every
            // object it refers to.
            MainMenu menu = SceneKit.Root("Main Menu", typeof(MainMenu)).GetComponent<MainMenu>();
            music.mainMenu = menu;
            menu.humanVariations = humans;
            menu.fadeCamera = fadeCamera;
            menu.selectBleep = Common.Bleep("Select");
            menu.navigateVerticalBleep = Common.Bleep("Navigate Vertical");
            menu.navigateRightBleep = Common.Bleep("Navigate Right");
            menu.navigateLeftBleep = Common.Bleep("Navigate Left");
            menu.eraseBleep = Common.Bleep("Erase");
            menu.invalidBleep = Common.Bleep("Invalid");
            // Grey for unselected entries, white for selected, yellow for the cursor.
            menu.unselected = new Color(0.5f, 0.5f, 0.5f);
            menu.selected = Color.white;
            menu.cursor = Color.yellow;

            // The three file entries are plain labels on the canvas; their array order is the
            // order of the files A, B and C.
            menu.fileSelector.fileSelectors = new[]
            {
                SceneKit.Text("File A", canvas, "File A"),
                SceneKit.Text("File B", canvas, "File B"),
                SceneKit.Text("File C", canvas, "File C")
            };
            menu.fileSelector.exitSelector = SceneKit.Text("Exit", canvas, "Exit");

            MainMenu.FilePanel panel = menu.filePanel;
            panel.root = SceneKit.Child("File Panel", canvas);
            Transform panelRoot = panel.root.transform;
            // An empty format with no value slots.
            panel.playSelector = LocalizedText("Play", panelRoot, "", 0);
            panel.nextCharacterSelector = SceneKit.Text("Next Character", panelRoot, "Next Character");
            panel.eraseSelector = SceneKit.Text("Erase", panelRoot, "Erase");
            // The format reads two values, so two value slots are made, both starting as empty
            // strings.
            panel.endingCount = LocalizedText("Endings", panelRoot, "Endings: {value:0}/{value:1}", 2);
            GameObject character = SceneKit.Child("Character", panelRoot, typeof(MeshFilter), typeof(MeshRenderer));
            panel.characterFilter = character.GetComponent<MeshFilter>();
            panel.characterRenderer = character.GetComponent<MeshRenderer>();
            // Shader.Find looks the shader up by name; the material is made new for this renderer.
            panel.characterRenderer.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            panel.characterParticles = SceneKit.Child<ParticleSystem>("Character Particles", character.transform);
            Text selectAnother = SceneKit.Text("Select Another Character", panelRoot, "Select another character");
            panel.selectAnotherCharacter = selectAnother.rectTransform;
            panel.selectAnotherCharacterParticles = SceneKit.Child<ParticleSystem>("Select Another Character Particles", selectAnother.transform);
            // A child, not a root, so Open leaves it inactive.
            selectAnother.gameObject.SetActive(false);

            // One value slot for the single "{value:0}" in the format.
            Text loading = LocalizedText("Loading", canvas, "{value:0}", 1);
            Common.LoadRainbow(loading);
            menu.loadingText = loading.gameObject.AddComponent<LoadText>();
            menu.loadingText.preferenceSelector = Common.PreferenceSelector();
            menu.loadingText.loadingCamera = camera.GetComponent<Camera>();
            menu.loadingText.loadingGame = Common.Minigame();
            // Also a child, so it stays hidden after Open.
            loading.gameObject.SetActive(false);
            SceneKit.Open();
        }

        /// <summary>
        /// The doggy that wags and turns toward the cursor when it comes near: two wag frames with eyes open and
        /// closed, seen by the launcher's camera.
        /// </summary>
        static void Doggy(GameObject camera)
        {
            // Tagged MainCamera so Camera.main returns it, and moved to z -10 so it looks at the
            // doggy placed at z 0.
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            // The doggy object carries the eye, cycle and LaunchDoggy components; the mesh that
            // shows the frames is its child.
            GameObject doggy = SceneKit.Root("Launch Doggy", typeof(EyeAnimator), typeof(CycleAnimator), typeof(LaunchDoggy));
            doggy.transform.position = new Vector3(0f, -3f, 0f);
            GameObject mesh = SceneKit.Child("Doggy", doggy.transform, typeof(MeshFilter), typeof(MeshRenderer));
            mesh.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            LaunchDoggy launchDoggy = doggy.GetComponent<LaunchDoggy>();
            // These LaunchDoggy fields are non-public, so they are set by name through Field.
            Field(launchDoggy, "camera", camera.GetComponent<Camera>());
            Field(launchDoggy, "meshFilter", mesh.GetComponent<MeshFilter>());
            // Each array has two frames, still and wagging, as empty meshes named after their
            // frames.
            Field(launchDoggy, "wagEyesOpen", new[] { Blank("Doggy"), Blank("Doggy Wag") });
            Field(launchDoggy, "wagEyesClosed", new[] { Blank("Doggy Eyes Closed"), Blank("Doggy Wag Eyes Closed") });
            Field(launchDoggy, "bark", Blank("Doggy Bark"));
        }

        /// <summary>
        /// Finds the named non-public instance field on the object's runtime type and sets it. A
        /// name that is not found makes GetField return null, and the call then throws a
        /// NullReferenceException.
        /// </summary>
        static void Field(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        static Mesh Blank(string name)
        {
            // An empty mesh with nothing but its name set.
            Mesh mesh = new Mesh();
            mesh.name = name;
            return mesh;
        }

        /// <summary>
        /// Adds a dropdown with the given options under the parent. Every change calls
        /// LaunchManager.OnChangeSetting, and the chosen index is not passed on.
        /// </summary>
        static Dropdown SettingDropdown(string name, Transform parent, LaunchManager launch, params string[] options)
        {
            Dropdown dropdown = SceneKit.Child<Dropdown>(name, parent);
            dropdown.AddOptions(new List<string>(options));
            dropdown.onValueChanged.AddListener(value => launch.OnChangeSetting());
            return dropdown;
        }

        /// <summary>
        /// Makes a Text with a LocalizedText beside it, sets the format and makes one value slot
        /// per placeholder.
        /// </summary>
        static Text LocalizedText(string name, Transform parent, string text, int values)
        {
            Text label = SceneKit.Child(name, parent, typeof(Text), typeof(LocalizedText)).GetComponent<Text>();
            LocalizedText localized = label.GetComponent<LocalizedText>();
            localized.text = text;
            localized.stringValues = new string[values];
            for (int i = 0; i < values; i++)
            {
                // Slots start as empty strings rather than null.
                localized.stringValues[i] = "";
            }
            return label;
        }

        /// <summary>
        /// Puts two AudioSources and the alternator on one object; GetComponents returns both
        /// sources, and they become a and b.
        /// </summary>
        static AudioSourceAlternator Alternator(string name, Transform parent)
        {
            GameObject go = SceneKit.Child(name, parent, typeof(AudioSource), typeof(AudioSource), typeof(AudioSourceAlternator));
            AudioSource[] sources = go.GetComponents<AudioSource>();
            AudioSourceAlternator alternator = go.GetComponent<AudioSourceAlternator>();
            alternator.a = sources[0];
            alternator.b = sources[1];
            // Both sources output to the Music group; each alternator gets its own placeholder
            // clip named after it.
            alternator.a.outputAudioMixerGroup = alternator.b.outputAudioMixerGroup = Common.MixerGroup("Music");
            alternator.audioClip = Common.Silence(name);
            return alternator;
        }
    }
}
