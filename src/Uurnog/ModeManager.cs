/*
 * Runs the scene's switching between play, build and music modes and decides which zone is shown.
 * On Start it initializes saving, loads the level, and then picks a first mode from the
 * initialization mode. Every mode change goes through the ActivateMode coroutine. It fades to
 * black, tears down the old mode's objects, sets the mode, camera, save, backpack, start and music
 * fields together with the zone, and then fades back. While isChangingModeOrExiting is set, the
 * menu, level saving, death restarts, delayed zone changes and further switches are held off or
 * dropped. ActivateZone swaps the visible zone, the camera colour and the particle memory, and can
 * trigger saves. PauseCoroutine spreads long loops over several frames.
 */
using DravaVia;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Uurnog
{
    public class ModeManager : OctopusManagerBase
    {
        FunctionInputManager functionInputManager;
        InitializationManager initializationManager;
        BuilderManager builderManager;
        SingletonManager singletonManager;
        ZoneManager zoneManager;
        SaveManager saveManager;
        ProgressManager progressManager;
        BuilderSettingsManager builderSettingsManager;
        StackRelayManager stackRelayManager;
        Telravan.MusicPlayer musicPlayer;
        BookManager bookManager;
        GeneralInputManagerBase generalInputManager;
        CutsceneManager cutsceneManager;
        BloomManager bloomManager;
        /// <summary>
        /// Set only after the level has loaded and the builder and menu are initialized. Update
        /// does nothing until then, and ActivateMode throws if called earlier.
        /// </summary>
        bool initialized = false;

        [Header("References")]
        public HumanVariations humanVariations;
        public FadeCamera fadeCamera;

        [Header("Play Menu")]
        public PlayMenuRoot playMenuRoot;
        /// <summary>
        /// Menu presses are ignored until the countdown reaches zero. With 6, a press sets the
        /// countdown to 6, and the same Update lowers it to 5. It only counts down on frames where
        /// the menu is not active, so it runs out 5 frames after the menu closes. It is set even if
        /// OpenMenu returned early.
        /// </summary>
        public int blockEnterPlayMenuFrames = 6;
        int blockEnterPlayMenuCountdown = 0;

        [Header("Zone")]
        public Zone prologueZone;
        public Zone startZone;
        /// <summary>
        /// Overwritten with startZone during initialization. After that it changes only through
        /// ActivateZone and ActivateMode.
        /// </summary>
        public Zone currentZone;

        [Header("Initialization")]
        public GameObject[] activeInBuildmode; // objects that should be active only in build mode
        public GameObject[] activateInPlaymode; // objects that should be active only in play mode
        public GameObject[] activeInMusicmode; // objects that should be active only in music mode
        /// <summary>
        /// Each initializer's Initialize runs in array order near the end of entering play mode,
        /// after PostSpawn and after activateInPlaymode objects are enabled.
        /// </summary>
        public PlayModeInitializerBase[] playModeInitializers;

        [Header("Coroutines")]
        public float coroutineTargetFPS = 30.0f;
        float coroutineStepInterval = 0;
        /// <summary>
        /// Shared by every PauseCoroutine caller. It records that the previous call asked for a
        /// yield, so the next call restarts the timer instead of measuring.
        /// </summary>
        bool hasPaused = false;
        /// <summary>
        /// Starts at the default DateTime value. The first PauseCoroutine call therefore sees a
        /// huge elapsed time and yields once, and the timer starts properly on the next call.
        /// </summary>
        DateTime lastStepTime;

        [Header("Times")]
        public float deathResetTime          = 3.0f; // the time before the scene resets after the player has died.
        public float teleportHomeTime        = 1.2f; // the time before teleporting the player home.
        public float cutsceneInitialDelay    = 5.0f; // the time before activating cutscene mode after a cutscene is activated.
        public float returnToMainMenuDelay   = 1.0f; // the time before returning to the act selection screen
        
        /// <summary>
        /// Set while ActivateMode runs and permanently by ReturnToMainMenu, which replaces the
        /// scene instead of clearing it.
        /// </summary>
        bool isChangingModeOrExiting = false;
        Mode mode                    = Mode.None;
        CameraMode cameraMode        = CameraMode.Static;
        /// <summary>
        /// These three have no initializer, so they hold their enums' first members (Disabled, Off,
        /// Current) until the first ActivateMode assigns them.
        /// </summary>
        SaveMode saveMode;
        BackpackMode backpackMode;
        StartFrom startFrom;
        MusicMode musicMode          = MusicMode.Unmanaged;
        string cutscene              = null;

        /// <summary>
        /// Filled from the result of saveManager.LoadLevel during initialization, cast to int.
        /// </summary>
        public int coinsFromLoadingGame { get; set; }

        /// <summary>
        /// True while a switch changes the mode or the cutscene. A death restart keeps both the
        /// same and leaves it false.
        /// </summary>
        bool isChangingBetweenDifferentModes = false;
        /// <summary>
        /// Set by OnPlayerDied and cleared inside the restart it starts, once the screen has faded
        /// to black.
        /// </summary>
        bool deathSequenceIsPlaying          = false;
        /// <summary>
        /// Holds zones queued with a delay. Only Update ticks it, and only while the menu is
        /// closed. It is emptied if a mode change starts or the mode is not Play.
        /// </summary>
        CallaLia.DelayMachine<Zone> zoneDelayMachine;

        /// <summary>
        /// Looks up every manager this class uses from Octopus once. The other members use these
        /// fields without null checks.
        /// </summary>
        public override void OnAwake()
        {
            initializationManager = Octopus.GetManager<InitializationManager>();
            singletonManager = Octopus.GetManager<SingletonManager>();
            zoneManager = Octopus.GetManager<ZoneManager>();
            builderManager = Octopus.GetManager<BuilderManager>();
            saveManager = Octopus.GetManager<SaveManager>();
            progressManager = Octopus.GetManager<ProgressManager>();
            builderSettingsManager = Octopus.GetManager<BuilderSettingsManager>();
            stackRelayManager = Octopus.GetManager<StackRelayManager>();
            musicPlayer = Octopus.GetManager<Telravan.MusicPlayer>();
            bookManager = Octopus.GetManager<BookManager>();
            generalInputManager = Octopus.GetManager<GeneralInputManagerBase>();
            // Queued zones reach OnChangeZoneDelayed, which activates them without crossing a mode
            // change.
            zoneDelayMachine = new CallaLia.DelayMachine<Zone>(OnChangeZoneDelayed);
            cutsceneManager = Octopus.GetManager<CutsceneManager>();
            functionInputManager = Octopus.GetManager<FunctionInputManager>();
            bloomManager = Octopus.GetManager<BloomManager>();
        }

        void Start()
        {
            // Initialization runs as a coroutine because loading the level yields across frames.
            StartCoroutine(InitializeAndLoadLevel());
        }

        IEnumerator InitializeAndLoadLevel()
        {
            saveManager.Initialize();
            coroutineStepInterval = 1.0f / coroutineTargetFPS;
            // CoroutineWithData runs LoadLevel on this component. cd.result is read only after
            // cd.coroutine has finished.
            Gadgets.CoroutineWithData cd = new Gadgets.CoroutineWithData(this, saveManager.LoadLevel());
            yield return cd.coroutine;
            coinsFromLoadingGame = (int)cd.result;

            // The builder and play menu are initialized after the level data is loaded.
            builderManager.Initialize();
            playMenuRoot.Initialize();
            // Must be set before ActivateMode is started below, since ActivateMode throws
            // otherwise. From here Update also begins handling input.
            initialized = true;

            // A start from Current in developer mode therefore begins in the start zone.
            currentZone = startZone;

            // If the initialization mode matches none of these cases, no mode is activated and
            // mode stays None.
            switch (initializationManager.initializationMode)
            {
                case InitializationManager.InitializationMode.Developer: 
                    // Developer start goes straight to build mode with a free camera and editor
                    // saving.
                    yield return StartCoroutine(ActivateMode(0, Mode.Build, CameraMode.Free, SaveMode.Editor, BackpackMode.Editor, StartFrom.Current, MusicMode.Unmanaged, null));
                    break;

                case InitializationManager.InitializationMode.NewGame:
                    // A new game starts in play mode from the prologue zone. After entering, the
                    // save mode turns into LoadAndSave.
                    yield return StartCoroutine(ActivateMode(0, Mode.Play, CameraMode.Play, SaveMode.StartNewGame, BackpackMode.Off, StartFrom.Prologue, MusicMode.Managed, null));
                    break;

                case InitializationManager.InitializationMode.LoadGame: // Load Game
                    // Loading resumes in the zone chosen from the save's startZoneDiscovered flag,
                    // with the backpack state taken from the save.
                    yield return StartCoroutine(ActivateMode(0, Mode.Play, CameraMode.Play, SaveMode.LoadAndSave, BackpackMode.Savegame, StartFrom.Savegame, MusicMode.Managed, null));
                    break;
            }
        }

        public Mode GetMode()
        {
            return mode;
        }

        public CameraMode GetCameraMode()
        {
            return cameraMode;
        }

        public SaveMode GetSaveMode()
        {
            return saveMode;
        }

        public string GetCutscene()
        {
            return cutscene;
        }

        /// <summary>
        /// Returns true when the caller should yield a frame. When coroutineStepInterval seconds
        /// have passed since lastStepTime, it returns true and sets hasPaused. The call after the
        /// yield resets lastStepTime to now and returns false. At 30 FPS a loop runs for about 33
        /// ms, yields one frame, and continues. Math.Abs makes a backwards clock jump count as
        /// elapsed time as well.
        /// </summary>
        public bool PauseCoroutine()
        {
            if (hasPaused)
            {
                lastStepTime = DateTime.Now;
                hasPaused = false;
            }
            else
            {
                if (Math.Abs((DateTime.Now - lastStepTime).TotalSeconds) >= coroutineStepInterval)
                {
                    hasPaused = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Ignored during a switch and outside Play. Otherwise it restarts the same mode with the
        /// current settings after deathResetTime. The restart saves the old session when the save
        /// mode is LoadAndSave, then reloads from file, so the player resumes from saved progress.
        /// </summary>
        public void OnPlayerDied()
        {
            if (IsChangingModeOrExiting())
                return;

            if (mode != Mode.Play)
                return;

            // Entering play with StartNewGame changes saveMode to LoadAndSave at the end of
            // ActivateMode, so play mode is never left in StartNewGame by that path.
            if (saveMode == SaveMode.StartNewGame)
                throw new InvalidOperationException("The player should not be able to die in a state where SaveMode is StartNewGame!");

            deathSequenceIsPlaying = true;
            StartCoroutine(ActivateMode(deathResetTime, mode, cameraMode, saveMode, backpackMode, startFrom, musicMode, null));
        }

        public void OnPlayerTeleportedHome()
        {
            // The jump to the start zone happens teleportHomeTime seconds later through Update. It
            // is dropped if a mode change starts or play mode ends first.
            zoneDelayMachine.Delay(startZone, teleportHomeTime);
        }

        /// <summary>
        /// Opens the general play menu only in Play, outside a switch, when the menu is closed and
        /// the player's controls are not blocked. A missing Player singleton does not block it.
        /// </summary>
        void OpenMenu()
        {
            if (mode != Mode.Play)
                return;
            
            if (IsChangingModeOrExiting())
                return;
            
            if (playMenuRoot.IsActive())
                return;

            Player player = singletonManager.GetSingleton<Player>();

            if (player != null)
                if (player.blockControls)
                    return;

            // Particle state is stored before the zone is deactivated. MenuClosed applies it again
            // after reactivating, in reverse order.
            currentZone.ParticleMemoryStore();
            playMenuRoot.Activate(PlayMenuRoot.MenuMode.General);
            currentZone.gameObject.SetActive(false);
        }

        /// <summary>
        /// Has no guards. It assumes the menu was opened by OpenMenu and that currentZone has not
        /// changed since.
        /// </summary>
        public void MenuClosed()
        {
            currentZone.gameObject.SetActive(true);
            currentZone.ParticleMemoryApply();
        }

        /// <summary>
        /// While the play menu is open, Update skips everything: menu input, the countdown, delayed
        /// zone changes and the developer hotkeys.
        /// </summary>
        void Update()
        {
            if (!initialized)
                return;

            if (!playMenuRoot.IsActive())
            {
                // A menu press counts only when the countdown has run out.
                if (generalInputManager.PressedMenu() && blockEnterPlayMenuCountdown == 0)
                {
                    OpenMenu();
                    blockEnterPlayMenuCountdown = blockEnterPlayMenuFrames;
                }

                // Lowers the countdown by one per frame and never below zero.
                blockEnterPlayMenuCountdown = Mathf.Max(blockEnterPlayMenuCountdown - 1, 0);

                // Clearing before Update means queued zones are discarded, not activated, during a
                // switch or outside Play.
                if (zoneDelayMachine.GetItemCount() > 0)
                {
                    if (isChangingModeOrExiting || mode != Mode.Play)
                        zoneDelayMachine.Clear();

                    zoneDelayMachine.Update(Time.deltaTime);
                }
                
                if (initializationManager.initializationMode == InitializationManager.InitializationMode.Developer) // "Developer" initialization mode == we are in the editor
                {
                    // S saves the level in the editor. In a build it saves only while left Ctrl is
                    // held.
                    if (Input.GetKeyDown(KeyCode.S))
                        if (Application.isEditor || Input.GetKey(KeyCode.LeftControl))
                            TrySaveLevel();

                    // While the builder is in exclusive mode, the mode hotkeys are ignored.
                    if (builderManager.IsExclusiveModeActive() == false)
                    {
                        if (functionInputManager.PressedPlayMode())
                        {
                            // Play mode from the editor takes its camera, save, backpack, start
                            // and music settings from builderSettingsManager. Presses during a
                            // running switch are dropped by ActivateMode's own check.
                            if (mode == Mode.Play)
                                Debug.LogWarning("Already in Play mode!", this);
                            else
                                StartCoroutine(ActivateMode(0, Mode.Play, builderSettingsManager.freeCamera ? CameraMode.Free : CameraMode.Play, builderSettingsManager.saveMode, builderSettingsManager.backpackMode, builderSettingsManager.startFrom, builderSettingsManager.musicMode, null));
                        }

                        if (functionInputManager.PressedBuildMode())
                        {
                            if (mode == Mode.Build)
                                Debug.LogWarning("Already in Build mode!", this);
                            else
                                StartCoroutine(ActivateMode(0, Mode.Build, CameraMode.Free, SaveMode.Editor, BackpackMode.Editor, StartFrom.Current, MusicMode.Unmanaged, null));
                        }

                        if (functionInputManager.PressedMusicMode())
                        {
                            if (mode == Mode.Music)
                                Debug.LogWarning("Already in Music mode!", this);
                            else
                                StartCoroutine(ActivateMode(0, Mode.Music, CameraMode.Static, SaveMode.Editor, BackpackMode.Editor, StartFrom.Current, MusicMode.Unmanaged, null));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records the cutscene as watched on its first showing and then switches to a cutscene
        /// play mode after cutsceneInitialDelay.
        /// </summary>
        public void PlayCutscene(string cutscene)
        {
            // count the cutscene if it's the first time the cutscene is played.
            ProgressManager.WatchedCutscene watchedCutscene = progressManager.watchedCutscenes.Find(c => c.cutscene == cutscene);

            if (watchedCutscene == null)
            {
                // The entry stores the selected character with the cutscene. Progress is saved at
                // once, so the first viewing is kept even if the cutscene is not finished.
                progressManager.watchedCutscenes.Add(new ProgressManager.WatchedCutscene(cutscene, initializationManager.selectedCharacter));
                saveManager.SaveProgress(true, false, "Watching cutscene " + cutscene + " for the first time.");
            }

            // Super once every counted cutscene has been watched. With 3 of 3 watched it is
            // Super, with 2 of 3 On.
            initializationManager.victoryMode = progressManager.watchedCutscenes.Count == progressManager.numberOfCutscenes ? InitializationManager.VictoryMode.Super : InitializationManager.VictoryMode.On;

            // LoadAndSave becomes LoadOnly, so the cutscene loads from the save without the save
            // at the end of entering play. Any other save mode becomes Disabled, which
            // ActivateMode treats as a preview start. Because the old saveMode is still
            // LoadAndSave when ActivateMode saves before tearing down, progress is saved on the
            // way in. The music mode is kept, and the cutscene name selects the starting zone.
            StartCoroutine(ActivateMode(cutsceneInitialDelay, Mode.Play, CameraMode.Cutscene, saveMode == SaveMode.LoadAndSave ? SaveMode.LoadOnly : SaveMode.Disabled, BackpackMode.Cutscene, StartFrom.Cutscene, musicMode, cutscene));
        }

        /// <summary>
        /// In developer mode, the end of a cutscene returns to build mode. Otherwise the game saves
        /// and goes back to the main menu.
        /// </summary>
        public void CutsceneEnded()
        {
            if (initializationManager.initializationMode == InitializationManager.InitializationMode.Developer)
                StartCoroutine(ActivateMode(0, Mode.Build, CameraMode.Free, SaveMode.Editor, BackpackMode.Editor, StartFrom.Current, MusicMode.Unmanaged, null));
            else
                StartCoroutine(ReturnToMainMenu());
        }

        /// <summary>
        /// Saves the level only in Build mode, outside a switch and outside the builder's exclusive
        /// mode. In Music mode it returns without a warning.
        /// </summary>
        void TrySaveLevel()
        {
            if (isChangingModeOrExiting)
            {
                Debug.LogWarning("Cannot save level while changing mode!", this);
                return;
            }

            if (mode == Mode.Play)
            {
                Debug.LogWarning("Cannot save level in Play mode!", this);
                return;
            }

            if (mode != Mode.Build)
                return;

            if (builderManager.IsExclusiveModeActive())
                return;

            saveManager.SaveLevel();
        }

        void OnChangeZoneDelayed(Zone zone)
        {
            // Delayed zone changes store and apply particle memory and pass all three save flags.
            // They are dropped during a mode switch because allowWhileChangingMode is false.
            ActivateZone(currentZone, zone, true, true, true, true, true, false);
        }

        public bool IsChangingModeOrExiting()
        {
            return isChangingModeOrExiting;
        }

        public bool IsChangingBetweenDifferentModes()
        {
            return isChangingBetweenDifferentModes;
        }

        public bool IsDeathSequencePlaying()
        {
            return deathSequenceIsPlaying;
        }

        /// <summary>
        /// The order matters. Particle memory of fromZone is stored before currentZone changes, and
        /// the new zone's memory is applied only after its object is active. The saveroom flags
        /// trigger a delayed save directly, and nothing here checks the zones themselves. fromZone
        /// may be null, but toZone must not be, since its name and fields are read.
        /// </summary>
        public void ActivateZone(Zone fromZone, Zone toZone, bool storeParticleMemory, bool applyParticleMemory, bool saveIfLeavingSaveroom, bool saveIfEnteringSaveroom, bool saveIfDiscoveringStartZone, bool allowWhileChangingMode)
        {
            // Calls from ActivateMode pass true because isChangingModeOrExiting is still set while
            // they run.
            if (!allowWhileChangingMode)
                if (isChangingModeOrExiting)
                    return;

            if (storeParticleMemory)
                if (fromZone != null)
                    fromZone.ParticleMemoryStore();

            if (saveIfLeavingSaveroom)
                saveManager.SaveProgressDelayed(true, true, "Leaving save zone.");

            Debug.Log("Active Zone: " + (fromZone == null ? "null" : fromZone.name) + " -> " + toZone.name);
            currentZone = toZone;
            
            // The start zone's discovery is recorded and saved only once. After
            // startZoneDiscovered is true, this block does nothing.
            if (saveIfDiscoveringStartZone) 
            {
                if (!progressManager.startZoneDiscovered)
                {
                    if (currentZone == startZone)
                    {
                        progressManager.startZoneDiscovered = true;
                        Debug.Log("Start zone discovered.");
                        saveManager.SaveProgressDelayed(true, false, "Start zone discovered.");
                    }
                }
            }

            // Only direct children of zoneRoot are toggled. A child without a Zone component gets
            // null, which never equals currentZone, so it is deactivated.
            for (int i = 0; i < zoneManager.zoneRoot.childCount; i++)
            {
                Transform t = zoneManager.zoneRoot.GetChild(i);
                t.gameObject.SetActive(t.GetComponent<Zone>() == currentZone);
            }

            Camera.main.backgroundColor = currentZone.backgroundColor;

            // In Play, the camera snaps to the player or to the cutscene controller, depending on
            // the camera mode. Free and Static cameras are left where they are.
            if (mode == Mode.Play)
                if (cameraMode == CameraMode.Play)
                    Camera.main.GetComponent<MainCameraController>().JumpToPlayer(false);

            if (mode == Mode.Play)
                if (cameraMode == CameraMode.Cutscene)
                    Camera.main.GetComponent<MainCameraController>().JumpToCutsceneController();

            if (applyParticleMemory)
                currentZone.ParticleMemoryApply();

            if (saveIfEnteringSaveroom)
                saveManager.SaveProgressDelayed(true, true, "Entering save zone.");

            // In managed music, the player searches for a pattern again each time the zone
            // changes.
            if (musicMode == MusicMode.Managed)
                musicPlayer.PatternSearch();

            // Tilemaps under the zone, including inactive ones, get AfterZoneActivated last, after
            // the zone is active and the camera and particles are set.
            TilemapBuilder[] tilemaps = currentZone.tilemapsRoot.GetComponentsInChildren<TilemapBuilder>(true);

            foreach (TilemapBuilder tilemap in tilemaps)
                tilemap.AfterZoneActivated();
        }

        /// <summary>
        /// Saves progress first and sets isChangingModeOrExiting so no switch, menu or death
        /// restart starts during the fade. The flag is never cleared because the scene is replaced.
        /// </summary>
        public IEnumerator ReturnToMainMenu()
        {
            saveManager.SaveProgress(true, false, "Returning to Main Menu.");
            isChangingModeOrExiting = true;
            yield return StartCoroutine(fadeCamera.FadeToBlack());
            yield return new WaitForSeconds(returnToMainMenuDelay);
            SceneManager.LoadScene("Main Menu");
        }

        /// <summary>
        /// Callers start this with StartCoroutine and do not wait on it. Teardown only happens for
        /// the mode being left. Leaving Play destroys play objects and clears backpack,
        /// registrations, singletons and relays. Entering Play builds the session again, including
        /// a Play-to-Play restart. The state fields change together just before the new mode's
        /// objects are enabled. Long loops call PauseCoroutine to yield frames. The flags are
        /// cleared only after the fade to clear.
        /// </summary>
        IEnumerator ActivateMode(float initialWaitTime, Mode newMode, CameraMode newCameraMode, SaveMode newSaveMode, BackpackMode newBackpackMode, StartFrom newStartFrom, MusicMode newMusicMode, string newCutscene)
        {
            using (new Timekeeper("Activate Mode " + newMode.ToString()))
            {
                if (!initialized)
                    throw new InvalidOperationException("ActivateMode can't be called before initialization is complete.");

                if (newMode == Mode.None)
                    throw new InvalidOperationException("Mode.None cannot be activated!");

                // Nothing between this check and the flag being set yields, so a second call in
                // the same or a later frame always aborts here.
                if (isChangingModeOrExiting)
                    yield break; // abort if already changing mode.

                // In developer mode, a load-based switch first checks that the save file can be
                // read. If not, it stops before fading and before setting any flag.
                if (initializationManager.initializationMode == InitializationManager.InitializationMode.Developer)
                {
                    if (newSaveMode == SaveMode.LoadAndSave || newSaveMode == SaveMode.LoadOnly)
                    {
                        ProgressSaver.SaveData saveData = null;
                        saveData = saveManager.GenerateSaveDataFromFile();

                        if (saveData == null)
                        {
                            Debug.LogError("Load test failed!");
                            yield break;
                        }
                    }
                }

                isChangingModeOrExiting = true;

                // For example, Build to Play, or Play to a cutscene, sets this. A death restart
                // with the same mode and cutscene does not.
                if (mode != newMode || newCutscene != cutscene)
                    isChangingBetweenDifferentModes = true;

                // The running cutscene stops immediately. Managed music stops when leaving Play or
                // starting a cutscene, before the wait and the fade.
                cutsceneManager.Stop();

                if (musicMode == MusicMode.Managed && mode == Mode.Play && newMode != Mode.Play)
                    musicPlayer.Stop();

                if (musicMode == MusicMode.Managed && !string.IsNullOrEmpty(newCutscene))
                    musicPlayer.Stop();

                // The wait is 0 for hotkeys and startup, deathResetTime for deaths, and
                // cutsceneInitialDelay for cutscenes.
                yield return new WaitForSeconds(initialWaitTime);

                Debug.Log("Fading to black.", this);
                yield return StartCoroutine(fadeCamera.FadeToBlack());

                // The music mode dim is turned off for every switch and turned back on only when
                // entering Music mode.
                bloomManager.musicModeDim = false;

                // Uses the old save mode and mode, so a session started as a new game or a load is
                // saved before it is torn down.
                if (saveMode == SaveMode.StartNewGame || saveMode == SaveMode.LoadAndSave)
                    if (mode == Mode.Play)
                        saveManager.SaveProgress(true, false, "Changing mode.", true);

                deathSequenceIsPlaying = false;

                // Load test

                ProgressSaver.SaveData progressSaveData = null;

                // Save data is read once here, before teardown, and used later by
                // CreatePlayObjectsFromData. A missing result throws.
                if (newSaveMode == SaveMode.LoadAndSave || newSaveMode == SaveMode.LoadOnly)
                {
                    progressSaveData = saveManager.GenerateSaveDataFromFile();

                    if (progressSaveData == null)
                        throw new InvalidOperationException("Load error!");
                }

                // deactivate old mode

                Zone[] zones = zoneManager.zoneRoot.GetComponentsInChildren<Zone>(true);

                // zones was collected with inactive objects included, so every zone is covered
                // even though zoneRoot is about to be disabled.
                using (new Timekeeper("Deactivation"))
                {
                    zoneManager.zoneRoot.gameObject.SetActive(false); // this makes the editor faster

                    // Only objects belonging to the mode being left are disabled. The new mode
                    // enables its own set later.
                    if (mode == Mode.Play)
                        for (int i = 0; i < activateInPlaymode.Length; i++)
                            activateInPlaymode[i].SetActive(false);

                    if (mode == Mode.Build)
                        for (int i = 0; i < activeInBuildmode.Length; i++)
                            activeInBuildmode[i].SetActive(false);

                    if (mode == Mode.Music)
                        for (int i = 0; i < activeInMusicmode.Length; i++)
                            activeInMusicmode[i].SetActive(false);

                    builderManager.isActive = false;

                    // Both roots are turned off in every zone. Each new-mode branch turns on the
                    // one it needs.
                    for (int i = 0; i < zones.Length; i++)
                    {
                        zones[i].buildModeRoot.gameObject.SetActive(false);
                        zones[i].playModeRoot.gameObject.SetActive(false);
                    }

                    // Play teardown runs whenever the old mode was Play, including a restart after
                    // death.
                    if (mode == Mode.Play)
                    {
                        if (PauseCoroutine())
                            yield return null;

                        // The backpack slots are emptied so a restart or load fills them again.
                        for (int i = 0; i < progressManager.backpackContent.Length; i++)
                            progressManager.backpackContent[i] = null;

                        if (PauseCoroutine())
                            yield return null;

                        // Play objects are found under zoneRoot, including inactive ones. Unity
                        // destroys them at the end of the frame rather than immediately.
                        PlayObjectBase[] playObjects = zoneManager.zoneRoot.GetComponentsInChildren<PlayObjectBase>(true);

                        for (int i = 0; i < playObjects.Length; i++)
                        {
                            if (playObjects[i] != null)
                                UnityEngine.Object.Destroy(playObjects[i].gameObject);

                            if (PauseCoroutine())
                                yield return null;
                        }

                        if (PauseCoroutine())
                            yield return null;

                        // Each zone drops its registrations, so entering play mode can register
                        // the new objects from scratch.
                        for (int i = 0; i < zones.Length; i++)
                        {
                            zones[i].UnregisterEverything();

                            if (PauseCoroutine())
                                yield return null;
                        }

                        if (PauseCoroutine())
                            yield return null;

                        bookManager.CloseBook(); // close books so that all play objects can be registered again when entering play mode again
                        singletonManager.Clear();
                        stackRelayManager.Clear();
                        // Cleared here so a later Build or Music switch does not carry the
                        // cutscene name.
                        cutscene = null;

                        if (PauseCoroutine())
                            yield return null;
                    }
                }

                // activate new mode

                if (newMode == Mode.Build)
                {
                    // The state is committed before build objects are notified. From this point,
                    // code that reads GetMode sees Build.
                    startFrom = newStartFrom;
                    mode = newMode;
                    cameraMode = newCameraMode;
                    saveMode = newSaveMode;
                    backpackMode = newBackpackMode;
                    musicMode = newMusicMode;
                    cutscene = newCutscene;

                    // Every zone's build root is enabled, and each build object is told about
                    // build mode. Inactive objects are included.
                    for (int i = 0; i < zones.Length; i++)
                    {
                        zones[i].buildModeRoot.gameObject.SetActive(true);
                        var buildObjects = zones[i].GetComponentsInChildren<BuildObjectBase>(true);
                        for (int j = 0; j < buildObjects.Length; j++)
                        {
                            buildObjects[j].OnEnterBuildMode();

                            if (PauseCoroutine())
                                yield return null;
                        }
                    }

                    for (int i = 0; i < activeInBuildmode.Length; i++)
                        activeInBuildmode[i].SetActive(true);

                    if (PauseCoroutine())
                        yield return null;

                    zoneManager.zoneRoot.gameObject.SetActive(true);

                    // Reactivates the current zone without particle memory or saves, mainly to
                    // show it and set the camera colour.
                    ActivateZone(currentZone, currentZone, false, false, false, false, false, true);

                    // The builder becomes active only after the zones are shown.
                    builderManager.isActive = true;
                }

                if (newMode == Mode.Play)
                {
                    using (new Timekeeper("Enter Play Mode"))
                    {

                        // Stays null for a Cutscene start until the cutscene search below sets it.
                        Zone newZone = null;

                        // Fresh sessions (a new game or a preview) start with no opened doors or
                        // watched cutscenes.
                        if (newSaveMode == SaveMode.StartNewGame || newSaveMode == SaveMode.Disabled)
                        {
                            progressManager.openedDoors.Clear();
                            progressManager.watchedCutscenes.Clear();

                            switch (newStartFrom)
                            {
                                case StartFrom.Savegame:
                                    // Savegame and Cutscene have no zone to start from in this
                                    // block. Savegame is rejected, and Cutscene is resolved later.
                                    throw new InvalidOperationException("StartFrom.Savegame is only supported in SaveMode.LoadAndSave!");

                                case StartFrom.Current:
                                    newZone = currentZone;
                                    // Starting in any zone other than the prologue counts the
                                    // start zone as already discovered.
                                    progressManager.startZoneDiscovered = currentZone != prologueZone;
                                    break;

                                case StartFrom.Prologue:
                                    newZone = prologueZone;
                                    progressManager.startZoneDiscovered = false;
                                    break;

                                case StartFrom.Start:
                                    newZone = startZone;
                                    progressManager.startZoneDiscovered = true;
                                    break;
                            }

                            // A fresh session cannot take the backpack from a save. Only
                            // BackpackMode.On unlocks it. Off, Editor and Cutscene leave it
                            // locked.
                            if (newBackpackMode == BackpackMode.Savegame)
                                throw new InvalidOperationException("BackpackMode.Savegame is only supported in SaveMode.LoadAndSave!");

                            else
                                progressManager.backpackUnlocked = newBackpackMode == BackpackMode.On;

                            using (new Timekeeper("Calculate number of cutscenes"))
                            {
                                // Counts spawners whose prefab is "Cutscene Controller" with
                                // variation 0 across all zones. Three such spawners give 3, which
                                // PlayCutscene compares with the watched count. Load-based starts
                                // keep the value counted earlier.
                                progressManager.numberOfCutscenes = 0;

                                for (int i = 0; i < zones.Length; i++)
                                {
                                    BuildObjectBase[] buildObjects = zones[i].GetComponentsInChildren<BuildObjectBase>(true);

                                    for (int j = 0; j < buildObjects.Length; j++)
                                    {
                                        Spawner spawner = buildObjects[j] as Spawner;

                                        if (spawner == null)
                                            continue;

                                        Configuration c = spawner.GetConfiguration(false);

                                        if (c.prefabID == "Cutscene Controller" && c.variation == 0)
                                            progressManager.numberOfCutscenes++;
                                    }
                                }
                            }
                        }
                        
                        // Load-based starts create play objects from the save data read before
                        // teardown, and then pick the zone.
                        if (newSaveMode == SaveMode.LoadAndSave || newSaveMode == SaveMode.LoadOnly)
                        {
                            yield return StartCoroutine(saveManager.CreatePlayObjectsFromData(progressSaveData));

                            switch (newStartFrom)
                            {
                                case StartFrom.Savegame:
                                    // Resumes in the start zone if it has been discovered,
                                    // otherwise in the prologue.
                                    newZone = progressManager.startZoneDiscovered ? startZone : prologueZone;
                                    break;

                                case StartFrom.Current:
                                    newZone = currentZone;
                                    // The |= keeps a discovered flag loaded from the save, and
                                    // only adds discovery when the start is outside the prologue.
                                    progressManager.startZoneDiscovered |= currentZone != prologueZone;
                                    break;

                                case StartFrom.Prologue:
                                    // A Prologue start leaves startZoneDiscovered as it was
                                    // loaded.
                                    newZone = prologueZone;
                                    break;

                                case StartFrom.Start:
                                    newZone = startZone;
                                    progressManager.startZoneDiscovered = true;
                                    break;
                            }

                            // BackpackMode.Savegame leaves backpackUnlocked untouched here. The
                            // other modes override it.
                            if (newBackpackMode != BackpackMode.Savegame)
                                progressManager.backpackUnlocked = newBackpackMode == BackpackMode.On;
                        }

                        // The zone is the first one holding a "Cutscene Controller" spawner with
                        // variation 0 whose stringA equals the cutscene name. The goto leaves both
                        // loops at the first match. If no match is found, an error is logged and
                        // the current zone is used.
                        if (newStartFrom == StartFrom.Cutscene)
                        {
                            using (new Timekeeper("Set new zone from cutscene start"))
                            {
                                for (int i = 0; i < zones.Length; i++)
                                {
                                    Spawner[] spawners = zones[i].GetComponentsInChildren<Spawner>(true);

                                    for (int j = 0; j < spawners.Length; j++)
                                    {
                                        Configuration c = spawners[j].GetConfiguration(false);

                                        if (c.prefabID == "Cutscene Controller" && c.stringA == newCutscene && c.variation == 0)
                                        {
                                            newZone = zones[i];
                                            goto ZoneFound;
                                        }

                                        if (PauseCoroutine())
                                            yield return null;
                                    }
                                }

                                Debug.LogError("No appropriate Cutscene Controller found!");
                                newZone = currentZone;

                                ZoneFound: { }
                            }
                        }

                        // Kept so the final ActivateZone can report the move from the old zone.
                        Zone previousZone = currentZone;
                        currentZone = newZone;

                        startFrom = newStartFrom;
                        mode = newMode;
                        cameraMode = newCameraMode;
                        saveMode = newSaveMode;
                        backpackMode = newBackpackMode;
                        musicMode = newMusicMode;
                        cutscene = newCutscene;

                        // These flags tell each build object whether play mode comes from a save
                        // or is a preview.
                        bool isLoading = newSaveMode == SaveMode.LoadAndSave || newSaveMode == SaveMode.LoadOnly;
                        bool previewMode = newSaveMode == SaveMode.Disabled;

                        using (new Timekeeper("BuildObject.OnEnterPlayMode"))
                        {
                            {
                                // The starting zone's objects enter play mode first, then every
                                // other zone's objects. All zones are populated, not only the
                                // visible one.
                                BuildObjectBase[] buildObjects = newZone.GetComponentsInChildren<BuildObjectBase>(true);
                                newZone.playModeRoot.gameObject.SetActive(true);

                                for (int i = 0; i < buildObjects.Length; i++)
                                {
                                    buildObjects[i].OnEnterPlayMode(isLoading, previewMode, cutscene, newCameraMode);

                                    if (PauseCoroutine())
                                        yield return null;
                                }
                            }

                            for (int i = 0; i < zones.Length; i++)
                            {
                                if (zones[i] != newZone)
                                {
                                    zones[i].playModeRoot.gameObject.SetActive(true);
                                    BuildObjectBase[] buildObjects = zones[i].GetComponentsInChildren<BuildObjectBase>(true);

                                    for (int j = 0; j < buildObjects.Length; j++)
                                    {
                                        buildObjects[j].OnEnterPlayMode(isLoading, previewMode, cutscene, newCameraMode);

                                        if (PauseCoroutine())
                                            yield return null;
                                    }
                                }
                            }
                        }

                        // Yields frames until Time.fixedTime advances, so at least one physics
                        // step has run before PostSpawn.
                        float fixedTime = Time.fixedTime;

                        while (fixedTime == Time.fixedTime)
                            yield return null;

                        using (new Timekeeper("OnPostSpawn"))
                        {
                            // PostSpawn runs on every spawnable in every zone, after all zones
                            // have entered play mode.
                            for (int i = 0; i < zones.Length; i++)
                            {
                                SpawnableBase[] spawnables = zones[i].GetComponentsInChildren<SpawnableBase>(true);

                                for (int j = 0; j < spawnables.Length; j++)
                                {
                                    spawnables[j].PostSpawn();

                                    if (PauseCoroutine())
                                        yield return null;
                                }
                            }
                        }

                        for (int i = 0; i < activateInPlaymode.Length; i++)
                        {
                            activateInPlaymode[i].SetActive(true);

                            if (PauseCoroutine())
                                yield return null;
                        }

                        for (int i = 0; i < playModeInitializers.Length; i++)
                        {
                            playModeInitializers[i].Initialize();

                            if (PauseCoroutine())
                                yield return null;
                        }

                        // A session started as a new game or a load becomes LoadAndSave with a
                        // Savegame start and backpack, and is saved. Later restarts, such as after
                        // a death, then reload from this save.
                        if (saveMode == SaveMode.StartNewGame || saveMode == SaveMode.LoadAndSave)
                        {
                            saveMode = SaveMode.LoadAndSave;
                            startFrom = StartFrom.Savegame;
                            backpackMode = BackpackMode.Savegame;
                            saveManager.SaveProgress(true, false, "Start/Load.", true);
                        }

                        zoneManager.zoneRoot.gameObject.SetActive(true); // activate with everything inside so that everything awakes

                        // Only a cutscene start plays the cutscene. cutsceneManager was stopped at
                        // the start of every switch.
                        if (!string.IsNullOrEmpty(newCutscene))
                            cutsceneManager.Play();

                        // Music already playing is left alone. The first argument is true when
                        // there is no cutscene.
                        if (musicMode == MusicMode.Managed && !musicPlayer.IsPlaying())
                            musicPlayer.PlayFromStart(string.IsNullOrEmpty(newCutscene), previewMode);

                        // Applies the new zone's particle memory and moves the camera. No saves
                        // are triggered.
                        ActivateZone(previousZone, currentZone, false, true, false, false, false, true);
                    }
                }

                // Music mode turns the dim back on, commits its state, and shows the current zone.
                // It also records the start zone's discovery.
                if (newMode == Mode.Music)
                {
                    bloomManager.musicModeDim = true;

                    startFrom = newStartFrom;
                    mode = newMode;
                    cameraMode = newCameraMode;
                    saveMode = newSaveMode;
                    backpackMode = newBackpackMode;
                    musicMode = newMusicMode;
                    cutscene = newCutscene;

                    zoneManager.zoneRoot.gameObject.SetActive(true); // activate with everything inside so that everything awakes
                    ActivateZone(currentZone, currentZone, false, true, false, false, true, true);

                    for (int i = 0; i < activeInMusicmode.Length; i++)
                        activeInMusicmode[i].SetActive(true);
                }
            }
                
            // Every branch ends here. The flags are cleared only after the fade finishes. The
            // early yield breaks skip this, but in those cases the flags were either never set by
            // this call or belong to the switch already running.
            Debug.Log("Fading to clear.", this);
            yield return StartCoroutine(fadeCamera.FadeToClear());
            isChangingModeOrExiting = false;
            isChangingBetweenDifferentModes = false;
        }

        public enum BackpackMode { Off, On, Savegame, Editor, Cutscene }
        public enum CameraMode   { Play, Free, Cutscene, Static }
        /// <summary>
        /// None is the starting value and cannot be activated.
        /// </summary>
        public enum Mode         { Play, Build, Music, None }
        public enum MusicMode    { Managed, Unmanaged }
        /// <summary>
        /// StartNewGame and LoadAndSave save during play and end up as LoadAndSave. LoadOnly reads
        /// the save but skips the save at the end of entering play. Disabled is the preview start.
        /// </summary>
        public enum SaveMode     { Disabled, StartNewGame, LoadAndSave, Editor, LoadOnly }
        /// <summary>
        /// Savegame is only valid with LoadAndSave or LoadOnly. Cutscene finds its zone by the
        /// cutscene controller.
        /// </summary>
        public enum StartFrom    { Current, Prologue, Start, Savegame, Cutscene }
    }
}
