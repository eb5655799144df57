using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DravaVia;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Uurnog;

namespace Start
{
    /// <summary>
    /// What several scenes hold: the global Octopus, and the assets that more than one scene reads.
    /// </summary>
    public static class Common
    {
        static AudioMixer mixer;
        static Dictionary<string, AudioMixerGroup> mixerGroups;

        /// <summary>
        /// The Octopus with the managers that live through the whole run. Every scene holds one; the first
        /// persists, and a later scene's copy finds it and destroys itself (killIfCopyExists) before its
        /// managers wake. DebugFeedManager sits on the root before the Octopus, so its Awake has read the
        /// preferences before InitializationManager.OnAwake logs the game version to it.
        /// </summary>
        public static GameObject GlobalOctopus()
        {
            PreferenceSelector preferences = PreferenceSelector();
            GameObject root = SceneKit.Root("Global Octopus", typeof(DebugFeedManager), typeof(Octopus));
            Transform parent = root.transform;
            Octopus octopus = root.GetComponent<Octopus>();
            octopus.identifier = "Global Octopus";
            octopus.persist = true;
            octopus.killIfCopyExists = true;

            DebugFeedManager debugFeed = root.GetComponent<DebugFeedManager>();
            debugFeed.preferencecSelector = preferences;
            debugFeed.typeColors = new Color32[] { Color.red, Color.red, Color.yellow, Color.white, Color.red };
            Transform canvas = SceneKit.Child("Debug Canvas", parent, typeof(Canvas)).transform;
            debugFeed.feedText = SceneKit.Text("Debug Feed", canvas);
            debugFeed.fpsInfo = SceneKit.Text("Frame Time", canvas);
            // The minigame (a computer in a level, the loading screen) is placed before this camera.
            debugFeed.debugCamera = SceneKit.Child<Camera>("Debug Camera", parent);
            debugFeed.minigamePositioner = SceneKit.Child("Minigame Positioner", debugFeed.debugCamera.transform).transform;
            // The bloom image effect (with its camera) lives as long as the managers that set it.
            SceneKit.Child<BloomManager>("Bloom Manager", parent);

            SceneKit.Child<InitializationManager>("Initialization Manager", parent).preferenceSelector = preferences;
            SettingsManager settings = SceneKit.Child<SettingsManager>("Settings Manager", parent);
            settings.preferenceSelector = preferences;
            settings.audioMixer = Mixer;
            SceneKit.Child<LocalizationManager>("Localization Manager", parent).spreadsheet =
                new TextAsset(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "Localization.tsv")));

            GameObject update = SceneKit.Child("Update Manager", parent,
                typeof(UpdateManager), typeof(UpdateManagerFirst), typeof(UpdateManagerLast));
            update.GetComponent<UpdateManager>().first = update.GetComponent<UpdateManagerFirst>();
            update.GetComponent<UpdateManager>().last = update.GetComponent<UpdateManagerLast>();

            SceneKit.Child<FunctionInputManager>("Function Input Manager", parent);
            SceneKit.Child<GeneralInputManagerDefault>("General Input Manager", parent);
            SceneKit.Child<PlayerInputManagerDefault>("Player Input Manager", parent);
            SceneKit.Child<HumanInputManagerDefault>("Human Input Manager", parent);
            SceneKit.Child<DoggyInputManagerDefault>("Doggy Input Manager", parent);

            TutorialManagerDefault tutorial = SceneKit.Child<TutorialManagerDefault>("Tutorial Manager", parent);
            tutorial.color = Color.white;
            tutorial.separatorColor = new Color(0.5f, 0.5f, 0.5f);
            tutorial.joystickBackgroundMesh = new Mesh();
            tutorial.joystickHighlightedBackgroundMesh = new Mesh();
            tutorial.joystickButtonMeshes = Meshes(System.Enum.GetValues(typeof(JoystickButton)).Length);
            tutorial.joystickDirectionalMeshes = Meshes(System.Enum.GetValues(typeof(JoystickDirectional)).Length);

            SceneKit.Child<TimekeeperManager>("Timekeeper Manager", parent).preferenceSelector = preferences;
            SceneKit.Child<CursorManager>("Cursor Manager", parent);
            return root;
        }

        /// <summary>
        /// The preference selector asset with its default module (the desktop build's): the launcher is included,
        /// controls can be customized, the minigame plays while loading, and the default settings are the
        /// Settings class's own.
        /// </summary>
        public static PreferenceSelector PreferenceSelector()
        {
            PreferencesModule module = SceneKit.Asset<PreferencesModule>();
            module.includeLauncher = true;
            module.allowControllerCustomization = true;
            module.minigameDuringLoading = true;
            PreferenceSelector selector = SceneKit.Asset<PreferenceSelector>();
            typeof(PreferenceSelector).GetField("defaultModule", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(selector, module);
            return selector;
        }

        /// <summary>
        /// Makes the game's one mixer asset, once per run: Master holds SFX, Speech and Music, and Music holds the
        /// music system's six groups (Music 0 to Music 5). "SFX Volume", "Speech Volume" and "Music Volume" are
        /// the volumes of the three groups; the lowpass and the music player's effects sit on Music.
        /// </summary>
        public static void MakeMixer()
        {
            mixer = new AudioMixer();
            mixer.name = "Mixer";
            mixerGroups = new Dictionary<string, AudioMixerGroup>();
            foreach (string group in new[] { "Master", "SFX", "Speech", "Music", "Music 0", "Music 1", "Music 2", "Music 3", "Music 4", "Music 5" })
            {
                mixerGroups[group] = new AudioMixerGroup(mixer, group);
            }
        }

        /// <summary>The mixer that every scene's sounds play through.</summary>
        public static AudioMixer Mixer
        {
            get { return mixer; }
        }

        /// <summary>The mixer's group of that name.</summary>
        public static AudioMixerGroup MixerGroup(string name)
        {
            return mixerGroups[name];
        }

        /// <summary>
        /// A voice prefab: an audio source that plays through the mixer group, and the voice script.
        /// </summary>
        public static T Voice<T>(string name, string mixerGroup) where T : Component
        {
            GameObject voice = SceneKit.Prefab(name, typeof(AudioSource), typeof(T));
            voice.GetComponent<AudioSource>().outputAudioMixerGroup = MixerGroup(mixerGroup);
            return voice.GetComponent<T>();
        }

        /// <summary>
        /// The minigame (a computer's, the loading screen's): an audio source on the SFX group, blank tile and entity
        /// templates (hidden until the game reveals them), and silent sounds.
        /// </summary>
        public static DungeonDangerously.Game Minigame()
        {
            GameObject root = SceneKit.Prefab("Minigame", typeof(AudioSource), typeof(DungeonDangerously.Game));
            root.GetComponent<AudioSource>().outputAudioMixerGroup = MixerGroup("SFX");
            DungeonDangerously.Game game = root.GetComponent<DungeonDangerously.Game>();
            Material material = new Material(Shader.Find("Sprites/Default"));
            game.sourceMaterial = material;
            GameObject Template(string name)
            {
                if (name == null)
                    return null;
                GameObject template = SceneKit.Child(name, root.transform, typeof(MeshFilter), typeof(MeshRenderer));
                template.GetComponent<MeshFilter>().sharedMesh = new Mesh();
                template.GetComponent<MeshRenderer>().sharedMaterial = material;
                template.GetComponent<MeshRenderer>().enabled = false;
                template.SetActive(false);
                return template;
            }
            game.borderTemplate = Template("Border");
            game.tileTemplates = System.Array.ConvertAll(new[] { null, "Wall 0", "Wall 1", null, "Rock 0", "Rock 1", "Mud", "Solid Wall" }, Template);
            game.entityTemplates = System.Array.ConvertAll(new[] { "Player", "Gem", "Bone", "Orb", "Alien", "Eyes", "Snake Eyes" }, Template);
            game.gemSFX = new[] { Silence("Gem") };
            game.consumeSFX = new[] { Silence("Consume") };
            game.damageSFX = new[] { Silence("Damage") };
            game.moveSFX = new[] { Silence("Move") };
            return game;
        }

        /// <summary>
        /// The loading text's colour cycles through the rainbow.
        /// </summary>
        public static void LoadRainbow(Text text)
        {
            LoadRainbow rainbow = text.gameObject.AddComponent<LoadRainbow>();
            rainbow.text = text;
            rainbow.gradient = new Gradient();
            rainbow.gradient.SetKeys(
                new[]
                {
                    new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.yellow, 0.2f), new GradientColorKey(Color.green, 0.4f),
                    new GradientColorKey(Color.cyan, 0.6f), new GradientColorKey(Color.blue, 0.8f), new GradientColorKey(Color.red, 1f)
                },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
        }

        /// <summary>
        /// The characters: three, all selectable, each with blank meshes (four walk frames) and silent sounds.
        /// </summary>
        public static HumanVariations HumanVariations()
        {
            HumanVariations humans = SceneKit.Asset<HumanVariations>();
            humans.selectableCharacters = new[] { 0, 1, 2 };
            humans.variations = new HumanVariations.Variation[3];
            for (int i = 0; i < humans.variations.Length; i++)
            {
                humans.variations[i] = new HumanVariations.Variation
                {
                    name = "Character " + i,
                    normalState = AnimationState(),
                    carryingState = AnimationState(),
                    footstepSFX = Bleep("Footstep"),
                    jumpSFX = Bleep("Jump"),
                    pickUpSFX = Bleep("Pick Up"),
                    putDownSFX = Bleep("Put Down"),
                    throwSFX = Bleep("Throw")
                };
            }
            return humans;
        }

        /// <summary>A bleep asset with one silent clip.</summary>
        public static Bleep Bleep(string name)
        {
            Bleep bleep = SceneKit.Asset<Bleep>();
            bleep.name = name;
            bleep.audioClips = new[] { Silence(name) };
            return bleep;
        }

        /// <summary>A silent one-second clip.</summary>
        public static AudioClip Silence(string name)
        {
            return AudioClip.Create(name, 8000, 1, 8000, false);
        }

        static HumanVariations.AnimationState AnimationState()
        {
            return new HumanVariations.AnimationState
            {
                standing = new Mesh(),
                eyesClosed = new Mesh(),
                jumping = new Mesh(),
                walkCycle = Meshes(4)
            };
        }

        static Mesh[] Meshes(int count)
        {
            Mesh[] meshes = new Mesh[count];
            for (int i = 0; i < count; i++)
            {
                meshes[i] = new Mesh();
            }
            return meshes;
        }
    }
}
