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

            SceneKit.Child<InitializationManager>("Initialization Manager", parent).preferenceSelector = preferences;
            SettingsManager settings = SceneKit.Child<SettingsManager>("Settings Manager", parent);
            settings.preferenceSelector = preferences;
            settings.audioMixer = new AudioMixer();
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
        /// The preference selector asset with its default module: the launcher is included, and the
        /// default settings are the Settings class's own.
        /// </summary>
        public static PreferenceSelector PreferenceSelector()
        {
            PreferencesModule module = SceneKit.Asset<PreferencesModule>();
            module.includeLauncher = true;
            PreferenceSelector selector = SceneKit.Asset<PreferenceSelector>();
            typeof(PreferenceSelector).GetField("defaultModule", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(selector, module);
            return selector;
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
