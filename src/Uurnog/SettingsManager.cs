/*
 * Keeps the player's settings: it loads them from an XML file at the path the initialization
 * manager gives, or copies the preference defaults when no file exists, and writes them back on
 * request. On awake it reads the mixer groups' starting levels as linear factors, loads settings,
 * clamps the quality indices to the lookup tables, then initializes localization and, if one is
 * registered, the launch manager. The first frame whose active scene is not named "Launcher"
 * pushes volumes, quality and resolution into the mixer, Unity's QualitySettings, the bloom
 * manager and the screen, and does so only once. The nested Settings class is the serialized data,
 * including one input layout per player and device.
 */
using System.IO;
using System.Xml.Serialization;
using DravaVia;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace Uurnog {
    public class SettingsManager : OctopusManagerBase {
        /// <summary>
        /// Plain data read and written by XmlSerializer, whose public fields become the XML
        /// elements. The serializer constructs the object first and then fills in the elements it
        /// finds, so a field absent from an older file keeps the initializer shown here.
        /// </summary>
        [System.Serializable]
        public class Settings {
            /// <summary>
            /// Selects which of the three volume fields GetVolumeSetting and SetVolumeSetting
            /// touch. Any other value cast to this enum makes both methods throw.
            /// </summary>
            public enum VolumeSetting {
                SFX,
                Speech,
                Music
            }

            [Header("Display Settings")]
            public int width;
            public int height;
            /// <summary>
            /// ApplyResolutionSettings treats 1 as fullscreen and every other value as windowed.
            /// </summary>
            public int displayMode = 1;
            /// <summary>
            /// Index into antialiasResolutions, range 0 to 3. The default 3 selects 8 samples.
            /// </summary>
            public int antialiasQuality = 3;
            /// <summary>
            /// Index into vsyncFrames, range 0 to 2. The table is not in ascending order, so 1
            /// gives a vSyncCount of 2 (every second vertical blank) and the default 2 gives 1
            /// (every blank).
            /// </summary>
            public int vsyncQuality = 2;
            /// <summary>
            /// Index into both bloomIterations and bloomApplyNoises, range 0 to 4. The default 3
            /// gives 6 blur iterations with noise, and 0 turns bloom off.
            /// </summary>
            public int bloomQuality = 3;

            [Header("Controllers")]
            public int controllerVibration = 1;

            [Header("Screen Shots")]
            public int screenshotWidth = 1800;
            public int screenshotHeight = 2560;

            [Header("Volume")]
            public int sfxVolume = 8;
            public int speechVolume = 6;
            public int musicVolume = 8;

            [Header("Controller Assignment")]
            public KeyCode testKeycode = KeyCode.Return;
            public bool autoAssignControllers = true;
            public int humanController = 1;
            public int doggyController;

            [Header("Game Controller Layout")]
            public HumanKeyboardLayout humanKeyboardLayout = new HumanKeyboardLayout();
            public DoggyKeyboardLayout doggyKeyboardLayout = new DoggyKeyboardLayout();
            public HumanControllerLayout humanControllerLayout = new HumanControllerLayout();
            public DoggyControllerLayout doggyControllerLayout = new DoggyControllerLayout();

            /// <summary>
            /// Makes a copy that can be edited without touching the source. MemberwiseClone copies
            /// the number, bool and KeyCode fields, then each of the four layout references is
            /// replaced with a fresh clone, so the copy shares no layout object with the original.
            /// </summary>
            public Settings GetCopy() {
                Settings copy = (Settings) MemberwiseClone();
                copy.humanKeyboardLayout = humanKeyboardLayout.GetCopy();
                copy.doggyKeyboardLayout = doggyKeyboardLayout.GetCopy();
                copy.humanControllerLayout = humanControllerLayout.GetCopy();
                copy.doggyControllerLayout = doggyControllerLayout.GetCopy();
                return copy;
            }

            /// <summary>
            /// Overwrites resolution, display mode and the three quality indices from source. It
            /// also overwrites controller assignment and all four input layouts, while volumes,
            /// vibration, screenshot size and testKeycode keep their current values. Layouts are
            /// cloned rather than shared, so later edits here cannot reach source, which
            /// LoadSettings passes as the preference defaults.
            /// </summary>
            public void CopyDisplaySettingsFrom(Settings source) {
                width = source.width;
                height = source.height;
                displayMode = source.displayMode;
                antialiasQuality = source.antialiasQuality;
                vsyncQuality = source.vsyncQuality;
                bloomQuality = source.bloomQuality;

                autoAssignControllers = source.autoAssignControllers;
                humanController = source.humanController;
                doggyController = source.doggyController;

                humanKeyboardLayout = source.humanKeyboardLayout.GetCopy();
                doggyKeyboardLayout = source.doggyKeyboardLayout.GetCopy();
                humanControllerLayout = source.humanControllerLayout.GetCopy();
                doggyControllerLayout = source.doggyControllerLayout.GetCopy();
            }

            /// <summary>
            /// Returns the field that the enum names. An undefined value such as (VolumeSetting)5
            /// reaches the default branch and throws NotImplementedException.
            /// </summary>
            public int GetVolumeSetting(VolumeSetting volumeSetting) {
                switch (volumeSetting) {
                    case VolumeSetting.SFX:
                        return sfxVolume;
                    case VolumeSetting.Speech:
                        return speechVolume;
                    case VolumeSetting.Music:
                        return musicVolume;
                    default: {
                        throw new System.NotImplementedException("This volume setting doesn't exist!");
                    }
                }
            }

            /// <summary>
            /// Stores the value with no range check. Nothing reaches the mixer until ApplyVolumes
            /// runs.
            /// </summary>
            public void SetVolumeSetting(VolumeSetting volumeSetting, int value) {
                switch (volumeSetting) {
                    case VolumeSetting.SFX:
                        sfxVolume = value;
                        break;
                    case VolumeSetting.Speech:
                        speechVolume = value;
                        break;
                    case VolumeSetting.Music:
                        musicVolume = value;
                        break;
                    default: {
                        throw new System.NotImplementedException("This volume setting doesn't exist!");
                    }
                }
            }

            /// <summary>
            /// Keyboard keys for the human player's actions. Keys need not be unique: by default
            /// pick up, put down and move down share DownArrow, throw and move up share UpArrow,
            /// and door and cheat share Return.
            /// </summary>
            [System.Serializable]
            public class HumanKeyboardLayout {
                public KeyCode moveLeft = KeyCode.LeftArrow;
                public KeyCode moveRight = KeyCode.RightArrow;
                public KeyCode moveUp = KeyCode.UpArrow;
                public KeyCode moveDown = KeyCode.DownArrow;
                public KeyCode jump = KeyCode.Space;
                public KeyCode pickup = KeyCode.DownArrow;
                public KeyCode putdown = KeyCode.DownArrow;
                public KeyCode throwItem = KeyCode.UpArrow;
                public KeyCode use = KeyCode.X;
                public KeyCode door = KeyCode.Return;
                public KeyCode walkSlow = KeyCode.LeftShift;
                public KeyCode cheat = KeyCode.Return;

                public KeyCode backpackLeft = KeyCode.A;
                public KeyCode backpackRight = KeyCode.D;
                public KeyCode backpackUp = KeyCode.W;
                public KeyCode backpackDown = KeyCode.S;

                /// <summary>
                /// Every field is a KeyCode, which is a value type, so MemberwiseClone alone yields
                /// a fully independent copy.
                /// </summary>
                public HumanKeyboardLayout GetCopy() {
                    return (HumanKeyboardLayout) MemberwiseClone();
                }

                /// <summary>
                /// Maps a button action to its key. Directional bindings are reached only through
                /// GetInputDirectional, and any action outside the eight handled cases throws
                /// InvalidOperationException.
                /// </summary>
                public KeyCode GetInputButton(HumanButtonAction buttonAction) {
                    switch (buttonAction) {
                        case HumanButtonAction.Jump:
                            return jump;
                        case HumanButtonAction.PickUp:
                            return pickup;
                        case HumanButtonAction.PutDown:
                            return putdown;
                        case HumanButtonAction.Throw:
                            return throwItem;
                        case HumanButtonAction.Use:
                            return use;
                        case HumanButtonAction.Door:
                            return door;
                        case HumanButtonAction.WalkSlow:
                            return walkSlow;
                        case HumanButtonAction.Cheat:
                            return cheat;
                        default:
                            throw new System.InvalidOperationException("Invalid action!");
                    }
                }

                /// <summary>
                /// Rebinds one action. It does not check whether another action already uses the
                /// key.
                /// </summary>
                public void SetInputButton(HumanButtonAction buttonAction, KeyCode keycode) {
                    switch (buttonAction) {
                        case HumanButtonAction.Jump:
                            jump = keycode;
                            break;
                        case HumanButtonAction.PickUp:
                            pickup = keycode;
                            break;
                        case HumanButtonAction.PutDown:
                            putdown = keycode;
                            break;
                        case HumanButtonAction.Throw:
                            throwItem = keycode;
                            break;
                        case HumanButtonAction.Use:
                            use = keycode;
                            break;
                        case HumanButtonAction.Door:
                            door = keycode;
                            break;
                        case HumanButtonAction.WalkSlow:
                            walkSlow = keycode;
                            break;
                        case HumanButtonAction.Cheat:
                            cheat = keycode;
                            break;
                        default:
                            throw new System.InvalidOperationException("Invalid action!");
                    }
                }

                /// <summary>
                /// Hands back the four keys of a direction group through out parameters. The
                /// default branch throws, which is why the out parameters need no assignment there.
                /// </summary>
                public void GetInputDirectional(HumanDirectionalAction directionalAction, out KeyCode left, out KeyCode right, out KeyCode up, out KeyCode down) {
                    switch (directionalAction) {
                        case HumanDirectionalAction.Move:
                            left = moveLeft;
                            right = moveRight;
                            up = moveUp;
                            down = moveDown;
                            break;
                        case HumanDirectionalAction.Backpack:
                            left = backpackLeft;
                            right = backpackRight;
                            up = backpackUp;
                            down = backpackDown;
                            break;
                        default:
                            throw new System.InvalidOperationException("Invalid action!");
                    }
                }

                /// <summary>
                /// Replaces all four keys of a group together; a single direction cannot be rebound
                /// on its own here.
                /// </summary>
                public void SetInputDirectional(HumanDirectionalAction directionalAction, KeyCode left, KeyCode right, KeyCode up, KeyCode down) {
                    switch (directionalAction) {
                        case HumanDirectionalAction.Move:
                            moveLeft = left;
                            moveRight = right;
                            moveUp = up;
                            moveDown = down;
                            break;
                        case HumanDirectionalAction.Backpack:
                            backpackLeft = left;
                            backpackRight = right;
                            backpackUp = up;
                            backpackDown = down;
                            break;
                        default:
                            throw new System.InvalidOperationException("Invalid action!");
                    }
                }
            }

            [System.Serializable]
            public class DoggyKeyboardLayout {
                public KeyCode moveLeft = KeyCode.LeftArrow;
                public KeyCode moveRight = KeyCode.RightArrow;
                public KeyCode moveUp = KeyCode.UpArrow;
                public KeyCode moveDown = KeyCode.DownArrow;
                public KeyCode jump = KeyCode.Space;
                public KeyCode bark = KeyCode.X;
                public KeyCode ruff = KeyCode.C;
                public KeyCode whine = KeyCode.V;

                public DoggyKeyboardLayout GetCopy() {
                    return (DoggyKeyboardLayout) MemberwiseClone();
                }

                /// <summary>
                /// Only four button actions are handled, and any other DoggyButtonAction value
                /// throws.
                /// </summary>
                public KeyCode GetInputButton(DoggyButtonAction buttonAction) {
                    switch (buttonAction) {
                        case DoggyButtonAction.Jump:
                            return jump;
                        case DoggyButtonAction.Bark:
                            return bark;
                        case DoggyButtonAction.Ruff:
                            return ruff;
                        case DoggyButtonAction.Whine:
                            return whine;
                        default:
                            throw new System.InvalidOperationException("Invalid action!");
                    }
                }

                public void SetInputButton(DoggyButtonAction buttonAction, KeyCode keycode) {
                    switch (buttonAction) {
                        case DoggyButtonAction.Jump:
                            jump = keycode;
                            break;
                        case DoggyButtonAction.Bark:
                            bark = keycode;
                            break;
                        case DoggyButtonAction.Ruff:
                            ruff = keycode;
                            break;
                        case DoggyButtonAction.Whine:
                            whine = keycode;
                            break;
                        default:
                            throw new System.InvalidOperationException("Invalid action!");
                    }
                }

                /// <summary>
                /// Move is the only direction group handled. Any other value throws before the out
                /// parameters are set.
                /// </summary>
                public void GetInputDirectional(DoggyDirectionalAction directionalAction, out KeyCode left, out KeyCode right, out KeyCode up, out KeyCode down) {
                    switch (directionalAction) {
                        case DoggyDirectionalAction.Move:
                            left = moveLeft;
                            right = moveRight;
                            up = moveUp;
                            down = moveDown;
                            break;
                        default:
                            throw new System.InvalidOperationException("Invalid action!");
                    }
                }

                public void SetInputDirectional(DoggyDirectionalAction directionalAction, KeyCode left, KeyCode right, KeyCode up, KeyCode down) {
                    switch (directionalAction) {
                        case DoggyDirectionalAction.Move:
                            moveLeft = left;
                            moveRight = right;
                            moveUp = up;
                            moveDown = down;
                            break;
                        default:
                            throw new System.InvalidOperationException("Invalid action!");
                    }
                }
            }

            [System.Serializable]
            public class HumanControllerLayout {
                public JoystickDirectional move = JoystickDirectional.LeftStick;
                public JoystickDirectional backpack = JoystickDirectional.DPad;
                public JoystickButton jump = JoystickButton.FaceDown;
                public JoystickButton pickup = JoystickButton.LeftTriggerOrShoulder;
                public JoystickButton putdown = JoystickButton.LeftTriggerOrShoulder;
                public JoystickButton throwItem = JoystickButton.RightTriggerOrShoulder;
                public JoystickButton use = JoystickButton.FaceLeft;
                public JoystickButton door = JoystickButton.FaceUp;
                public JoystickButton walkSlow = JoystickButton.FaceRight;
                public JoystickButton cheat = JoystickButton.Select;

                public HumanControllerLayout GetCopy() {
                    return (HumanControllerLayout) MemberwiseClone();
                }

                public JoystickButton GetInputButton(HumanButtonAction buttonAction) {
                    switch (buttonAction) {
                        case HumanButtonAction.Jump:
                            return jump;
                        case HumanButtonAction.PickUp:
                            return pickup;
                        case HumanButtonAction.PutDown:
                            return putdown;
                        case HumanButtonAction.Throw:
                            return throwItem;
                        case HumanButtonAction.Use:
                            return use;
                        case HumanButtonAction.Door:
                            return door;
                        case HumanButtonAction.WalkSlow:
                            return walkSlow;
                        case HumanButtonAction.Cheat:
                            return cheat;
                        default:
                            throw new System.InvalidOperationException("Invalid action!");
                    }
                }

                public void SetInputButton(HumanButtonAction buttonAction, JoystickButton joystickButton) {
                    switch (buttonAction) {
                        case HumanButtonAction.Jump:
                            jump = joystickButton;
                            break;
                        case HumanButtonAction.PickUp:
                            pickup = joystickButton;
                            break;
                        case HumanButtonAction.PutDown:
                            putdown = joystickButton;
                            break;
                        case HumanButtonAction.Throw:
                            throwItem = joystickButton;
                            break;
                        case HumanButtonAction.Use:
                            use = joystickButton;
                            break;
                        case HumanButtonAction.Door:
                            door = joystickButton;
                            break;
                        case HumanButtonAction.WalkSlow:
                            walkSlow = joystickButton;
                            break;
                        case HumanButtonAction.Cheat:
                            cheat = joystickButton;
                            break;
                        default:
                            throw new System.InvalidOperationException("Invalid action!");
                    }
                }

                /// <summary>
                /// Returns the group's single source, unlike the keyboard layout, which fills four
                /// out parameters.
                /// </summary>
                public JoystickDirectional GetInputDirectional(HumanDirectionalAction directionalAction) {
                    switch (directionalAction) {
                        case HumanDirectionalAction.Move:
                            return move;
                        case HumanDirectionalAction.Backpack:
                            return backpack;
                        default:
                            throw new System.InvalidOperationException("Invalid action!");
                    }
                }

                public void SetInputDirectional(HumanDirectionalAction directionalAction, JoystickDirectional joystickDirectional) {
                    switch (directionalAction) {
                        case HumanDirectionalAction.Move:
                            move = joystickDirectional;
                            break;
                        case HumanDirectionalAction.Backpack:
                            backpack = joystickDirectional;
                            break;
                        default:
                            throw new System.InvalidOperationException("Invalid action!");
                    }
                }
            }

            [System.Serializable]
            public class DoggyControllerLayout {
                public JoystickDirectional move = JoystickDirectional.LeftStick;
                public JoystickButton jump = JoystickButton.FaceDown;
                public JoystickButton bark = JoystickButton.FaceLeft;
                public JoystickButton ruff = JoystickButton.FaceUp;
                public JoystickButton whine = JoystickButton.FaceRight;

                public DoggyControllerLayout GetCopy() {
                    return (DoggyControllerLayout) MemberwiseClone();
                }

                public JoystickButton GetInputButton(DoggyButtonAction buttonAction) {
                    switch (buttonAction) {
                        case DoggyButtonAction.Jump:
                            return jump;
                        case DoggyButtonAction.Bark:
                            return bark;
                        case DoggyButtonAction.Ruff:
                            return ruff;
                        case DoggyButtonAction.Whine:
                            return whine;
                        default:
                            throw new System.InvalidOperationException("Invalid action!");
                    }
                }

                public void SetInputButton(DoggyButtonAction buttonAction, JoystickButton joystickButton) {
                    switch (buttonAction) {
                        case DoggyButtonAction.Jump:
                            jump = joystickButton;
                            break;
                        case DoggyButtonAction.Bark:
                            bark = joystickButton;
                            break;
                        case DoggyButtonAction.Ruff:
                            ruff = joystickButton;
                            break;
                        case DoggyButtonAction.Whine:
                            whine = joystickButton;
                            break;
                        default:
                            throw new System.InvalidOperationException("Invalid action!");
                    }
                }

                /// <summary>
                /// Move is the only group handled, and other values throw.
                /// </summary>
                public JoystickDirectional GetInputDirectional(DoggyDirectionalAction directionalAction) {
                    switch (directionalAction) {
                        case DoggyDirectionalAction.Move:
                            return move;
                        default:
                            throw new System.InvalidOperationException("Invalid action!");
                    }
                }

                public void SetInputDirectional(DoggyDirectionalAction directionalAction, JoystickDirectional joystickDirectional) {
                    switch (directionalAction) {
                        case DoggyDirectionalAction.Move:
                            move = joystickDirectional;
                            break;
                        default:
                            throw new System.InvalidOperationException("Invalid action!");
                    }
                }
            }
        }

        /// <summary>
        /// Only LoadSettings assigns this, so it is null until OnAwake has called it. A reload
        /// swaps in a new object, so code holding an older reference keeps seeing the previous
        /// object.
        /// </summary>
        public Settings settings {get; private set;}


        /// <summary>
        /// Expected to expose the float parameters "SFX Volume", "Speech Volume" and "Music
        /// Volume", which OnAwake reads and ApplyVolumes writes.
        /// </summary>
        public AudioMixer audioMixer;
        public PreferenceSelector preferenceSelector;

        /// <summary>
        /// Built once for the Settings type and reused for every load and save.
        /// </summary>
        private XmlSerializer xmlSerializer = new XmlSerializer(typeof(Settings));
        private InitializationManager initializationManager;
        private BloomManager bloomManager;
        private LocalizationManager localizationManager;

        /// <summary>
        /// Starting levels of the three mixer groups as linear factors, where 1 means 0 dB,
        /// captured before any settings are applied. ApplyVolumes scales these baselines rather
        /// than the mixer's current values, so applying repeatedly does not compound.
        /// </summary>
        private float sfxMultiplier;
        private float speechMultiplier;
        private float musicMultiplier;

        /// <summary>
        /// Lookup tables indexed by the quality fields of Settings. antialiasResolutions holds MSAA
        /// sample counts and vsyncFrames holds QualitySettings.vSyncCount values. bloomApplyNoises
        /// is read with the same index as bloomIterations, so it must be at least as long.
        /// </summary>
        private static readonly int[] antialiasResolutions = {0, 2, 4, 8};
        private static readonly int[] bloomIterations = {0, 2, 4, 6, 10};
        private static readonly bool[] bloomApplyNoises = {false, true, true, true, true};
        private static readonly int[] vsyncFrames = {0, 2, 1};

        /// <summary>
        /// The order of steps matters. The mixer levels are read before anything is applied, so
        /// they are true baselines, and settings exist before localization and the launch manager
        /// are initialized.
        /// </summary>
        public override void OnAwake() {
            initializationManager = Octopus.GetManager<InitializationManager>();
            bloomManager = Octopus.GetManager<BloomManager>();
            localizationManager = Octopus.GetManager<LocalizationManager>();

            // The bool that GetFloat returns is not checked. As an example, a group at -6 dB is
            // stored as a factor of about 0.501.
            audioMixer.GetFloat("SFX Volume", out sfxMultiplier);
            sfxMultiplier = DecibelToPercentage(sfxMultiplier);
            audioMixer.GetFloat("Speech Volume", out speechMultiplier);
            speechMultiplier = DecibelToPercentage(speechMultiplier);
            audioMixer.GetFloat("Music Volume", out musicMultiplier);
            musicMultiplier = DecibelToPercentage(musicMultiplier);

            LoadSettings();
            localizationManager.Initialize();
            // The clamps run after loading, so they cover both file values and default values.
            // They bound only from above: a stored antialiasQuality of 9 becomes 3, while a
            // negative index is left unchanged.
            settings.antialiasQuality = Mathf.Min(settings.antialiasQuality, antialiasResolutions.Length - 1);
            settings.vsyncQuality = Mathf.Min(settings.vsyncQuality, vsyncFrames.Length - 1);
            settings.bloomQuality = Mathf.Min(settings.bloomQuality, bloomIterations.Length - 1);

            // The launch manager is optional. When it is registered, it is initialized after
            // settings and localization are ready.
            if (Octopus.HasManager<LaunchManager>()) {
                Octopus.GetManager<LaunchManager>().Initialize();
            }
        }

        /// <summary>
        /// Set once a non-Launcher frame has applied everything, and never cleared. After that,
        /// later changes take effect only through direct calls to the Apply methods.
        /// </summary>
        private bool settingsApplied;

        private void Update() {
            if (!settingsApplied) {
                // Nothing is applied while the active scene is named "Launcher". The check repeats
                // every frame until a different scene is active.
                if (SceneManager.GetActiveScene().name != "Launcher") {
                    ApplyVolumes();
                    ApplyQualitySettings();
                    ApplyResolutionSettings();
                    settingsApplied = true;
                }
            }
        }

        /// <summary>
        /// Replaces settings with a new object. The file is read as UTF-8 XML, and read or parse
        /// errors propagate to the caller, leaving settings as it was. When the preferences force
        /// display settings, the display, controller assignment and layouts from the file are
        /// overwritten by the defaults, while volumes and the other fields keep their saved values.
        /// </summary>
        public void LoadSettings() {
            Debug.Log("Loading settings.");

            string settingsPath = initializationManager.GetSettingsPath();
            PreferencesModule preferences = preferenceSelector.GetPreferences();
            Settings defaultSettings = preferences.defaultSettings;
            // With no file, the result is a copy of the defaults, so later edits never alter the
            // preferences object. Returning early skips the forced-display step, which would
            // change nothing here.
            if (!File.Exists(settingsPath)) {
                settings = preferences.defaultSettings.GetCopy();
                return;
            }

            using (StreamReader streamReader = new StreamReader(settingsPath, System.Text.Encoding.GetEncoding("utf-8"))) {
                settings = (Settings) xmlSerializer.Deserialize(streamReader);
            }

            if (preferences.forceDisplaySettings) {
                settings.CopyDisplaySettingsFrom(defaultSettings);
            }
        }

        /// <summary>
        /// Writes settings as UTF-8 XML to the same path that LoadSettings reads. It replaces any
        /// existing file because append is false, and values are written unvalidated.
        /// </summary>
        public void SaveSettings() {
            Debug.Log("Saving settings.");

            string settingsPath = initializationManager.GetSettingsPath();
            using (StreamWriter writer = new StreamWriter(settingsPath, false, System.Text.Encoding.GetEncoding("utf-8"))) {
                xmlSerializer.Serialize(writer, settings);
            }
        }

        /// <summary>
        /// Each group receives its baseline factor times setting/10, converted back to decibels.
        /// With a 0 dB baseline (1.0), sfxVolume 8 gives 0.8, written as about -1.94 dB. With a -6
        /// dB baseline (0.501), the same setting gives 0.401, about -7.94 dB. In decibels the
        /// result equals baseline plus 20 * log10(setting / 10).
        /// </summary>
        public void ApplyVolumes() {
            audioMixer.SetFloat("SFX Volume", PercentageToDecibel(sfxMultiplier * (settings.sfxVolume / 10f)));
            audioMixer.SetFloat("Speech Volume", PercentageToDecibel(speechMultiplier * (settings.speechVolume / 10f)));
            audioMixer.SetFloat("Music Volume", PercentageToDecibel(musicMultiplier * (settings.musicVolume / 10f)));
        }

        /// <summary>
        /// Indexes the tables with the stored quality values, so every index must lie within its
        /// table. For example, bloomQuality 2 gives 4 blur iterations with noise on. bloomQuality 0
        /// gives 0 iterations, which only turns bloom off and leaves the bloom manager's previous
        /// noise and iteration values in place.
        /// </summary>
        public void ApplyQualitySettings() {
            int iterations = bloomIterations[settings.bloomQuality];

            QualitySettings.antiAliasing = antialiasResolutions[settings.antialiasQuality];
            QualitySettings.vSyncCount = vsyncFrames[settings.vsyncQuality];
            if (iterations == 0) {
                bloomManager.applyBloom = false;
            } else {
                bloomManager.applyBloom = true;
                bloomManager.applyNoise = bloomApplyNoises[settings.bloomQuality];
                bloomManager.blurIterations = iterations;
            }            
        }

        public void ApplyResolutionSettings() {
            Screen.SetResolution(settings.width, settings.height, settings.displayMode == 1);
        }

        /// <summary>
        /// Converts a decibel gain to a linear amplitude factor with 10^(dB/20): 0 dB gives 1, -20
        /// dB gives 0.1 and -80 dB gives 0.0001. The result is a fraction, not a value out of 100.
        /// </summary>
        private float DecibelToPercentage(float dB) {
            return Mathf.Pow(10, dB / 20);
        }

        /// <summary>
        /// Inverse of DecibelToPercentage, computing 20 * log10(factor); for example 0.5 gives
        /// about -6.02 dB. A factor of 0, from a volume setting of 0, gives negative infinity,
        /// which Mathf.Max turns into float.MinValue so the mixer receives a finite but extremely
        /// low value.
        /// </summary>
        private float PercentageToDecibel(float percentage) {
            return Mathf.Max(20 * Mathf.Log10(percentage), float.MinValue);
        }
    }
}
