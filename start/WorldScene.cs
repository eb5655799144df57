/*
 * Builds the whole World scene in code by making root objects, hanging the managers under the
 * Octopus root, and then filling each manager's fields with the objects, prefabs and placeholder
 * assets it needs. Build is the only public entry point and runs everything in order: shared
 * globals first, then the roots, then the managers, then the wiring that depends on earlier steps
 * (sort layers before layer toggles, the HUD before the coin display link, spawnables before the
 * spawner editor), and SceneKit.Open last. The private helpers each build one area (camera, HUD,
 * pause menu, builder, modal editors) and return what Build stores. Placeholder meshes, materials,
 * sprites and gradients come from the small helpers at the end of the class.
 */
using System.Collections.Generic;
using DravaVia;
using FenraRel;
using jp.gulti.ColorBlind;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Uurnog;

namespace Start
{
    /// <summary>
    /// Builder of the World scene: the World's Octopus with its managers, the main camera, the voice pools, the
    /// zone roots, the builder's tools, the canvas (loading text, play UI, pause menu, builder UI) and the prefabs
    /// that the World's code instantiates. The Octopus wakes first, so the other roots find its managers.
    /// </summary>
    public static class WorldScene
    {
        public static void Build()
        {
            // The shared objects come first, so the preferences and human variations exist before
            // the loading text, pause menu, controller display and play settings are handed them
            // further down.
            Common.GlobalOctopus();
            PreferenceSelector preferences = Common.PreferenceSelector();
            HumanVariations humans = Common.HumanVariations();

            // The World's Octopus root is made before the camera and the voice pools. That order
            // matches the class summary's rule that the Octopus wakes first.
            Transform octopus = SceneKit.Root("Octopus", typeof(Octopus)).transform;
            Camera camera = MainCamera();
            // The pools get a second Octopus root of their own, made after MainCamera. Their
            // voices look for the camera when they wake, so moving this line above MainCamera
            // would break that lookup.
            Voices(SceneKit.Root("Sound Octopus", typeof(Octopus)).transform);
            Transform zoneRoot = SceneKit.Root("Zones").transform;
            Transform zoneIndicators = SceneKit.Root("Zone Indicators").transform;
            Transform doorConnectionGuides = SceneKit.Root("Door Connection Guides").transform;
            Transform buildTools = SceneKit.Root("Build Tools").transform;
            // Every root is created here, before any manager. The helpers below only parent
            // objects under these transforms, and never create roots themselves.
            Transform canvas = SceneKit.Root("Canvas", typeof(Canvas)).transform;

            // Most managers are only created here and need no wiring. The ones kept in locals get
            // their fields filled further down in Build.
            ModeManager modeManager = SceneKit.Child<ModeManager>("Mode Manager", octopus);
            ZoneManager zoneManager = SceneKit.Child<ZoneManager>("Zone Manager", octopus);
            BuilderManager builderManager = SceneKit.Child<BuilderManager>("Builder Manager", octopus);
            SceneKit.Child<BuilderSettingsManager>("Builder Settings Manager", octopus);
            ModalUtilityManager modalUtilityManager = SceneKit.Child<ModalUtilityManager>("Modal Utility Manager", octopus);
            SaveManager saveManager = SceneKit.Child<SaveManager>("Save Manager", octopus);
            SceneKit.Child<ProgressManager>("Progress Manager", octopus);
            SceneKit.Child<SingletonManager>("Singleton Manager", octopus);
            SceneKit.Child<StackRelayManager>("Stack Relay Manager", octopus);
            SceneKit.Child<CutsceneManager>("Cutscene Manager", octopus);
            SceneKit.Child<PhysicsManager>("Physics Manager", octopus);
            HUDManager hudManager = SceneKit.Child<HUDManager>("HUD Manager", octopus);
            // The Book Manager's object also carries a Text and a LocalizedText beside
            // BookManager. The other managers are created with only their own component.
            BookManager bookManager = SceneKit.Child("Book Manager", octopus, typeof(Text), typeof(LocalizedText), typeof(BookManager)).GetComponent<BookManager>();
            ControllerDisplayManagerDefault controllerDisplayManager = SceneKit.Child<ControllerDisplayManagerDefault>("Controller Display Manager", octopus);
            ColorBlindnessManager colorBlindnessManager = SceneKit.Child<ColorBlindnessManager>("Color Blindness Manager", octopus);
            // There is a single credit group here, headed "Credits" and listing one name.
            Credits(SceneKit.Child<CreditsManager>("Credits Manager", octopus));
            // The layer masks and the sort layers are filled by the spawnables builder. The
            // builder's own sort layers are added next.
            WorldSpawnables.FillLayerMasks(SceneKit.Child<LayerManager>("Layer Manager", octopus));
            SortManager sortManager = SceneKit.Child<SortManager>("Sort Manager", octopus);
            // The sort layers must be filled before Builder and ModalUtilities run, because
            // LayerToggles and TilemapSelector read sortManager.tilemapDepths.
            WorldSpawnables.FillSortLayers(sortManager);
            // builderObjectDepths comes from BuilderSortLayers, which gives depths -40 to -44.
            sortManager.builderObjectDepths = BuilderSortLayers();
            // Only the player's source is returned, because it alone needs a link to the coin
            // display. That link is made after Hud has created the display.
            PlayerModulationSource playerSource = ModulationSources(SceneKit.Child<ModulationManager>("Modulation Manager", octopus).transform);

            // The spawnables (with the spawner, stickers and leash) and the tilemaps come from their own builder.
            SpawnManager spawnManager = SceneKit.Child<SpawnManager>("Spawn Manager", octopus);
            // The same spawnManager is passed later to ModalUtilities. There SpawnerEditor sizes
            // its category and prefab buttons from spawnManager's categories.
            WorldSpawnables.Fill(spawnManager, SceneKit.Child<TilemapManager>("Tilemap Manager", octopus));

            // Zones: the roots and the prefab that Zone.Create instantiates.
            zoneManager.zoneRoot = zoneRoot;
            zoneManager.zoneIndicators = zoneIndicators;
            zoneManager.doorConnectionGuides = doorConnectionGuides;
            // The Zone prefab keeps its build, play and mixed roots as separate children, so each
            // mode's content can be switched on its own.
            zoneManager.zonePrefab = ZonePrefab();

            // Saving and loading: the level and progress savers, the loading text, the level of a new game.
            saveManager.preferenceSelector = preferences;
            // Both savers are added to the Save Manager's own object, so they live and die with
            // it.
            saveManager.levelSaver = saveManager.gameObject.AddComponent<LevelSaver>();
            saveManager.progressSaver = saveManager.gameObject.AddComponent<ProgressSaver>();
            // The loading text is placed on the canvas and given the main camera. That is why
            // MainCamera and the canvas root are made before this line.
            saveManager.loadingText = LoadingText(canvas, preferences, camera);
            // When no level file exists, this in-code level is the fallback. It holds one empty
            // zone named "Start".
            saveManager.defaultLevelData = DefaultLevelData();

            // Play UI (HUD, book, controller display): active in Play mode only.
            GameObject playUI = SceneKit.Child("Play UI", canvas, typeof(RectTransform));
            // Play UI starts inactive. It is listed in activateInPlaymode below, so it only shows
            // in Play mode.
            playUI.SetActive(false);
            Hud(hudManager, playUI.transform);
            // This must follow Hud, because Hud is what assigns hudManager.coinDisplay. Run
            // earlier, the player source would get whatever the field held before.
            playerSource.coinDisplay = hudManager.coinDisplay;
            Book(bookManager, playUI.transform);
            // The HumanVariations are needed here because the controller display shows the
            // character for each player.
            ControllerDisplay(controllerDisplayManager, playUI.transform, humans);

            // Mode manager: the fade, the pause menu, the objects of each mode and the play-mode initializers.
            modeManager.fadeCamera = camera.GetComponent<FadeCamera>();
            modeManager.playMenuRoot = PlayMenu(canvas, preferences);
            // Play mode activates only the Play UI root. The HUD, book and controller display are
            // its children, so they follow it.
            modeManager.activateInPlaymode = new GameObject[] { playUI };
            // The three play-mode initializers are added to the Mode Manager's own object and run
            // in this order: doors, then borders, then key glyphs.
            modeManager.playModeInitializers = new PlayModeInitializerBase[]
            {
                modeManager.gameObject.AddComponent<DoorLinker>(),
                modeManager.gameObject.AddComponent<BorderLinker>(),
                modeManager.gameObject.AddComponent<KeyGlyphLinker>(),
            };

            // The builder's UI, tools and zone indicators: active in Build mode only.
            GameObject builderUI = SceneKit.Child("Builder UI", canvas, typeof(RectTransform));
            // Builder needs the sort manager because the layer toggles read its tilemap depths. It
            // needs the human variations because the play-test settings list the selectable
            // characters.
            Builder(builderManager, builderUI.transform, buildTools, humans, sortManager);
            // The modal editors are put under buildTools, or on the Builder UI in the case of key
            // help. So they are hidden and shown together with Build mode.
            ModalUtilities(modalUtilityManager, builderUI.transform, buildTools, sortManager, spawnManager);
            // Three objects are tied to Build mode: the Builder UI, the build tools and the zone
            // indicators. All three start switched off below.
            modeManager.activeInBuildmode = new GameObject[] { builderUI, buildTools.gameObject, zoneIndicators.gameObject };
            // The tools and indicators start inactive through SceneKit.StartInactive. The Builder
            // UI is switched off directly after its contents are built.
            SceneKit.StartInactive(buildTools.gameObject);
            SceneKit.StartInactive(zoneIndicators.gameObject);
            builderUI.SetActive(false);

            // F4 and F5 show the colour-blind views through the camera.
            colorBlindnessManager.colorBlindnessSimulator = SceneKit.Child<ColorBlindnessSimulator>("Color Blindness Simulator", camera.transform);
            colorBlindnessManager.colorBlindnessSimulator.gameObject.SetActive(false);

            // The music system; it adds the music editor to the Music mode's objects.
            WorldMusic.Build(octopus, canvas);

            // This runs last, after every root has been made and every field has been filled.
            SceneKit.Open();
        }

        // ---- Camera and managers -------------------------------------------------------------------------------

        static Camera MainCamera()
        {
            // All the camera's behaviours go on one object, so that later GetComponent calls can
            // find them on it.
            GameObject go = SceneKit.Root("Main Camera", typeof(Camera), typeof(MainCameraController), typeof(CameraCapture), typeof(CameraVolumeRolloff), typeof(OrthographicSortMode), typeof(ImageEffectFade), typeof(FadeCamera), typeof(TransparencyCaptureToFile));
            // The tag lets Camera.main and any tag lookup find this camera.
            go.tag = "MainCamera";

            MainCameraController controller = go.GetComponent<MainCameraController>();
            // Look-ahead rises linearly with speed: 0 at speed 0, and 3 at speed 10. For example,
            // speed 5 gives 1.5. Past 10 the curve's default clamping keeps the value at 3.
            controller.velocityToLookAheadX = AnimationCurve.Linear(0f, 0f, 10f, 3f);
            controller.velocityToLookAheadY = AnimationCurve.Linear(0f, 0f, 10f, 3f);

            // The capture camera is a disabled child. CameraCapture gets a reference to it, so it
            // is not rendering by itself.
            Camera captureCamera = SceneKit.Child<Camera>("Capture Camera", go.transform);
            captureCamera.enabled = false;
            go.GetComponent<CameraCapture>().captureCamera = captureCamera;

            ImageEffectFade fadePlayer = go.GetComponent<ImageEffectFade>();
            // The fade player gets its own Sprites/Default material from Blank().
            fadePlayer.material = Blank();
            FadeCamera fadeCamera = go.GetComponent<FadeCamera>();
            fadeCamera.fadePlayer = fadePlayer;
            // There is one fade gradient, going from clear black to opaque black.
            fadeCamera.gradients = new Gradient[] { Fade(Color.black) };
            // The Camera component is returned. Build uses it for the loading text, the fade
            // camera and the colour-blindness simulator.
            return go.GetComponent<Camera>();
        }

        /// <summary>
        /// The voice pools: sound effects and loops play through the SFX group, talk through Speech. Their voices
        /// look for the main camera when they wake, and the camera's scripts look for the World's managers when they
        /// wake, so the pools have their own Octopus after the camera.
        /// </summary>
        static void Voices(Transform octopus)
        {
            // Each pool gets a voice template from Common.Voice. Its second argument names the
            // output group: bleeps and loops use "SFX", talk uses "Speech".
            SceneKit.Child<BleepManager>("Bleep Manager", octopus).template = Common.Voice<BleepVoice>("Bleep Voice", "SFX");
            SceneKit.Child<LoopManager>("Loop Manager", octopus).template = Common.Voice<LoopVoice>("Loop Voice", "SFX");
            SceneKit.Child<TalkManager>("Talk Manager", octopus).template = Common.Voice<TalkVoice>("Talk Voice", "Speech");
        }

        /// <summary>The sort layers of the builder's indicators, cursors and borders, in front of everything.</summary>
        static SortManager.SortLayer[] BuilderSortLayers()
        {
            string[] ids = { "Tilemap Border", "Indicator", "Tilemap Indicator", "Cursor", "Tilemap Cursor" };
            SortManager.SortLayer[] layers = new SortManager.SortLayer[ids.Length];
            // Each id's depth is -40 minus its index. For example, "Tilemap Border" gets -40,
            // "Cursor" gets -43 and "Tilemap Cursor" gets -44. Adding an id to the list extends
            // the range downward by one.
            for (int i = 0; i < ids.Length; i++)
                layers[i] = new SortManager.SortLayer { layerID = ids[i], depth = -40 - i };
            return layers;
        }

        /// <summary>One modulation source per child, found by the child's name; gives the player's source.</summary>
        static PlayerModulationSource ModulationSources(Transform modulationManager)
        {
            // Each child is named after the thing it modulates, and each gets its own source type.
            // The order of these children is the only order among them.
            PlayerModulationSource player = SceneKit.Child<PlayerModulationSource>("Player", modulationManager);
            SceneKit.Child<BombModulationSource>("Bomb", modulationManager);
            SceneKit.Child<CubeModulationSource>("Cube", modulationManager);
            SceneKit.Child<GunModulationSource>("Gun", modulationManager);
            SceneKit.Child<KeyModulationSource>("Key", modulationManager);
            SceneKit.Child<InfectionModulationSource>("Infection", modulationManager);
            SceneKit.Child<SpeedyModulationSource>("Speedy", modulationManager);
            SceneKit.Child<UurnogModulationSource>("Uurnog", modulationManager);
            SceneKit.Child<PlutoModulationSource>("Pluto", modulationManager);
            SceneKit.Child<WinTeleporterModulationSource>("Win Teleporter", modulationManager);
            SceneKit.Child<BirdModulationSource>("Bird", modulationManager);
            SceneKit.Child<ClockModulationSource>("Clock", modulationManager);
            SceneKit.Child<FalloffDeviceModulationSource>("Falloff Device", modulationManager);
            SceneKit.Child<ZoneModulationSource>("Zone", modulationManager);
            // The other sources are not returned. Build only has to wire the player's source to
            // the coin display.
            return player;
        }

        static void Credits(CreditsManager creditsManager)
        {
            // creditGroups is replaced outright with a one-element array, so it never keeps values
            // from elsewhere.
            creditsManager.creditGroups = new CreditsManager.CreditGroup[]
            {
                new CreditsManager.CreditGroup { header = "Credits", credits = new string[] { "Uurnog" } },
            };
        }

        // ---- Zones and saving ----------------------------------------------------------------------------------

        static Zone ZonePrefab()
        {
            // The Zone is a prefab, not a scene object. ZoneManager.zonePrefab holds it, and the
            // World's code instantiates it.
            Zone zone = SceneKit.Prefab<Zone>("Zone");
            Transform buildMode = SceneKit.Child("Build Mode", zone.transform).transform;
            Transform playMode = SceneKit.Child("Play Mode", zone.transform).transform;
            Transform mixedMode = SceneKit.Child("Mixed Mode", zone.transform).transform;
            // Inside the prefab, only the Play Mode subtree starts inactive. Build Mode and Mixed
            // Mode stay active.
            playMode.gameObject.SetActive(false);
            zone.buildModeRoot = buildMode;
            // Spawners and indicators live under Build Mode, so they are hidden whenever that root
            // is switched off.
            zone.spawnersRoot = SceneKit.Child("Spawners", buildMode).transform;
            zone.indicatorsRoot = SceneKit.Child("Indicators", buildMode).transform;
            zone.playModeRoot = playMode;
            // Spawnables, bullets, auto-destructing objects and stickers live under Play Mode,
            // which starts inactive in the prefab.
            zone.spawnablesRoot = SceneKit.Child("Spawnables", playMode).transform;
            zone.bulletsRoot = SceneKit.Child("Bullets", playMode).transform;
            zone.autoDestructingRoot = SceneKit.Child("Auto Destructing", playMode).transform;
            zone.stickerRoot = SceneKit.Child("Stickers", playMode).transform;
            zone.mixedModeRoot = mixedMode;
            // Tilemaps go under Mixed Mode, the only root outside both mode-specific subtrees.
            zone.tilemapsRoot = SceneKit.Child("Tilemaps", mixedMode).transform;
            return zone;
        }

        /// <summary>A new game without a level file starts in one empty zone, both prologue and start.</summary>
        static LevelSaver.LevelData DefaultLevelData()
        {
            // The text fields are set to empty strings and the arrays to zero-length arrays, not
            // left null. The background colour converts the 0–255 values 38, 5, 79 to Unity's 0–1
            // range, which gives about 0.149, 0.020, 0.310.
            LevelSaver.SaveZone start = new LevelSaver.SaveZone
            {
                name = "Start",
                pattern = "",
                musicTags = "",
                cutscenePattern = "",
                cutsceneMusicTags = "",
                backgroundColor = new Color(38f / 255f, 5f / 255f, 79f / 255f),
                saveSpawners = new LevelSaver.SaveSpawner[0],
                saveTilemaps = new LevelSaver.SaveTilemap[0],
                bloomSettings = new BloomManager.BloomSettings(),
            };
            // Both prologueZone and startZone name "Start", so they must match the single zone's
            // name. Renaming the zone without changing these would leave them pointing at nothing.
            return new LevelSaver.LevelData { prologueZone = "Start", startZone = "Start", saveZones = new[] { start } };
        }

        /// <summary>The loading text in rainbow colours, and the minigame it starts before the main camera.</summary>
        static LoadText LoadingText(Transform canvas, PreferenceSelector preferences, Camera camera)
        {
            // The label's format string and stringValues are set together. stringValues gets a
            // single empty entry.
            LocalizedText text = Label("Loading Text", canvas, "Loading {value:0}");
            text.stringValues = new string[] { "" };
            // The label starts inactive. Only the LoadText added below holds a reference to it.
            text.gameObject.SetActive(false);
            Common.LoadRainbow(text.GetComponent<Text>());
            // LoadText is added to the label's own object after the rainbow styling has been
            // applied to its Text.
            LoadText loadText = text.gameObject.AddComponent<LoadText>();
            loadText.preferenceSelector = preferences;
            loadText.loadingCamera = camera;
            // The minigame from Common.Minigame is given to the LoadText, along with the main
            // camera from Build.
            loadText.loadingGame = Common.Minigame();
            return loadText;
        }

        // ---- Play UI -------------------------------------------------------------------------------------------

        static void Hud(HUDManager hudManager, Transform playUI)
        {
            // The HUD root gets a RectTransform so it can sit in the canvas layout. Every display
            // below is parented under it.
            Transform hud = SceneKit.Child("HUD", playUI, typeof(RectTransform)).transform;
            hudManager.hudRoot = hud.gameObject;

            HeartsDisplay hearts = SceneKit.Child<HeartsDisplay>("Hearts", hud);
            // The heart mesh object gets an empty material from MeshObject. The three heart states
            // are separate placeholder meshes.
            hearts.heartMeshFilter = MeshObject("Heart", hearts.transform);
            hearts.fullHeart = Blank("Full Heart");
            hearts.emptyHeart = Blank("Empty Heart");
            hearts.deadHeart = Blank("Dead Heart");
            // Each spark is a separate ParticleSystem child named by its event, so one display can
            // play different effects for increment, decrement and failed use.
            hearts.incrementSpark = Particles("Increment Spark", hearts.transform);
            hearts.decrementSpark = Particles("Decrement Spark", hearts.transform);
            hearts.failedUseSpark = Particles("Failed Use Spark", hearts.transform);
            hudManager.heartDisplay = hearts;

            CoinDisplay coins = SceneKit.Child<CoinDisplay>("Coins", hud);
            // The count text goes under Shake Root, not directly under the coin display. So
            // anything that moves Shake Root moves the text with it, while the sparks stay put.
            coins.shakeRoot = SceneKit.Child("Shake Root", coins.transform, typeof(RectTransform)).GetComponent<RectTransform>();
            // The count text starts at "0".
            coins.displayText = SceneKit.Text("Coin Count", coins.shakeRoot, "0");
            coins.incrementSpark = Particles("Increment Spark", coins.transform);
            coins.fastIncrementSpark = Particles("Fast Increment Spark", coins.transform);
            coins.decrementSpark = Particles("Decrement Spark", coins.transform);
            coins.fastDecrementSpark = Particles("Fast Decrement Spark", coins.transform);
            coins.failedUseSpark = Particles("Failed Use Spark", coins.transform);
            // The coin display is the only HUD display given a bleep here: the "Coin Roll" sound.
            coins.rollBleep = Common.Bleep("Coin Roll");
            // This field is read back in Build to link the player's modulation source.
            hudManager.coinDisplay = coins;

            BackpackDisplay backpack = SceneKit.Child<BackpackDisplay>("Backpack", hud);
            Transform backpackRoot = SceneKit.Child("Backpack Root", backpack.transform).transform;
            backpack.backpackRoot = backpackRoot.gameObject;
            backpack.putIn = Blank("Put In");
            backpack.takeOut = Blank("Take Out");
            backpack.putInZ = SceneKit.Child("Put In Z", backpackRoot).transform;
            backpack.takeOutZ = SceneKit.Child("Take Out Z", backpackRoot).transform;
            backpack.appearEffect = Particles("Appear Effect", backpackRoot);
            backpack.curseGradient = Fade(Color.black);
            // The highlight is a mesh object under the backpack root. The CycleAnimator added next
            // goes on the backpack display's own object, not on the highlight.
            backpack.hilightGameObject = MeshObject("Hilight", backpackRoot).gameObject;
            backpack.hilightCycler = backpack.gameObject.AddComponent<CycleAnimator>();
            backpack.getCurseBleep = Common.Bleep("Get Curse");
            backpack.exploreBleepOn = Common.Bleep("Explore On");
            backpack.exploreBleepOff = Common.Bleep("Explore Off");
            // Each explore effect list holds one ParticleSystem under the backpack root.
            backpack.exploreParticleSystems = new ParticleSystem[] { Particles("Explore", backpackRoot) };
            backpack.exploreParticleSystemsOn = new ParticleSystem[] { Particles("Explore On", backpackRoot) };
            backpack.exploreParticleSystemsOff = new ParticleSystem[] { Particles("Explore Off", backpackRoot) };
            // The slots array follows this order, so slot 0 is Down, 1 is Left, 2 is Up and 3 is
            // Right. Reordering the names changes which index each direction gets.
            string[] directions = { "Down", "Left", "Up", "Right" };
            backpack.slots = new BackpackDisplay.Slot[directions.Length];
            for (int i = 0; i < directions.Length; i++)
            {
                // Each slot is an empty child named after its direction plus " Slot". For example,
                // index 2 gives "Up Slot". Its meshes and sparks are parented under it.
                Transform slot = SceneKit.Child(directions[i] + " Slot", backpackRoot).transform;
                // curseRenderer is the MeshRenderer of the "Curse" mesh object. The other three
                // mesh fields keep its MeshFilter form.
                backpack.slots[i] = new BackpackDisplay.Slot
                {
                    previewFilter = MeshObject("Preview", slot),
                    previewDetailFilter = MeshObject("Preview Detail", slot),
                    indicatorFilter = MeshObject("Indicator", slot),
                    curseRenderer = MeshObject("Curse", slot).GetComponent<MeshRenderer>(),
                    incrementSpark = Particles("Increment Spark", slot),
                    decrementSpark = Particles("Decrement Spark", slot),
                    failedUseSpark = Particles("Failed Use Spark", slot),
                };
            }
            hudManager.backpackDisplay = backpack;

            // The frame mesh object is placed inside Frame Area. Its renderer is read back from
            // the same object on the next lines.
            ItemGuideDisplay itemGuide = SceneKit.Child<ItemGuideDisplay>("Item Guide", hud);
            itemGuide.frameArea = SceneKit.Child("Frame Area", itemGuide.transform, typeof(RectTransform)).GetComponent<RectTransform>();
            itemGuide.frameFilter = MeshObject("Frame", itemGuide.frameArea);
            itemGuide.frameRenderer = itemGuide.frameFilter.GetComponent<MeshRenderer>();
            // The three frame sizes are ordered small, medium, large, so each size's index is
            // fixed by this array.
            itemGuide.frameMeshes = new Mesh[] { Blank("Small Frame"), Blank("Medium Frame"), Blank("Large Frame") };
            itemGuide.previewFilter = MeshObject("Preview", itemGuide.transform);
            itemGuide.previewDetailFilter = MeshObject("Preview Detail", itemGuide.transform);
            // The usage text starts empty and has one empty string value, just like the loading
            // text.
            itemGuide.usageText = Label("Usage Text", itemGuide.transform, "");
            itemGuide.usageText.stringValues = new string[] { "" };
            // Inactive is mid grey (0.5 for each channel) and active is white.
            itemGuide.inactiveColor = new Color(0.5f, 0.5f, 0.5f);
            itemGuide.activeColor = Color.white;
            itemGuide.incrementSpark = Particles("Increment Spark", itemGuide.transform);
            itemGuide.decrementSpark = Particles("Decrement Spark", itemGuide.transform);
            itemGuide.failedUseSpark = Particles("Failed Use Spark", itemGuide.transform);
            hudManager.itemGuideDisplay = itemGuide;

            StackDisplay stack = SceneKit.Child<StackDisplay>("Stack", hud);
            // The stack count text is placed straight under the stack display, with no shake root
            // as the coins have.
            stack.displayText = SceneKit.Text("Stack Count", stack.transform, "0");
            stack.incrementSpark = Particles("Increment Spark", stack.transform);
            stack.decrementSpark = Particles("Decrement Spark", stack.transform);
            stack.failedUseSpark = Particles("Failed Use Spark", stack.transform);
            hudManager.stackDisplay = stack;
        }

        static void Book(BookManager bookManager, Transform playUI)
        {
            // The book root starts inactive under Play UI, so it stays hidden even while Play mode
            // is showing the HUD.
            GameObject book = SceneKit.Child("Book", playUI, typeof(RectTransform));
            book.SetActive(false);
            bookManager.bookRoot = book;
            bookManager.bookBackgroundFilter = MeshObject("Background", book.transform);
            // The preview objects get a RectTransform as an extra component. The background mesh
            // does not.
            bookManager.previewFilter = MeshObject("Preview", book.transform, typeof(RectTransform));
            bookManager.previewDetailFilter = MeshObject("Preview Detail", book.transform, typeof(RectTransform));
            // openBookMeshes holds two placeholder meshes: index 0 is "Open Book" and index 1 is
            // "Open Backpack Book".
            bookManager.openBookMeshes = new Mesh[] { Blank("Open Book"), Blank("Open Backpack Book") };
        }

        /// <summary>The boxes that show which controller the human and the doggy play with.</summary>
        static void ControllerDisplay(ControllerDisplayManagerDefault manager, Transform playUI, HumanVariations humans)
        {
            // The three sprite fields hold empty placeholder meshes named after the state they
            // show.
            manager.humanVariations = humans;
            manager.unassignedSprite = Blank("Unassigned");
            manager.keyboardSprite = Blank("Keyboard");
            manager.gamepadSprite = Blank("Gamepad");
            // There is one display per player mode, in the order Human then Doggy. Both are built
            // by PlayerDisplay under Play UI.
            manager.playerDisplays = new ControllerDisplayManagerDefault.PlayerDisplay[]
            {
                PlayerDisplay("Human Display", playUI, PlayerMode.Human),
                PlayerDisplay("Doggy Display", playUI, PlayerMode.Doggy),
            };
        }

        /// <summary>
        /// Builds one player's controller box under the given parent and returns it as a
        /// PlayerDisplay entry.
        /// </summary>
        static ControllerDisplayManagerDefault.PlayerDisplay PlayerDisplay(string name, Transform parent, PlayerMode playerMode)
        {
            GameObject root = SceneKit.Child(name, parent, typeof(RectTransform));
            // The box starts inactive. Its frame, meshes and label are children of this root.
            root.SetActive(false);
            return new ControllerDisplayManagerDefault.PlayerDisplay
            {
                root = root,
                playerMode = playerMode,
                frame = SceneKit.Child<Image>("Frame", root.transform),
                characterMeshFilter = MeshObject("Character", root.transform),
                inputDeviceMeshFilter = MeshObject("Input Device", root.transform),
                inputDeviceText = Label("Input Device Name", root.transform, ""),
                expandGradient = Fade(Color.white),
            };
        }

        // ---- Pause menu ----------------------------------------------------------------------------------------

        static PlayMenuRoot PlayMenu(Transform canvas, PreferenceSelector preferences)
        {
            // The pause menu's root carries a RawImage and PlayMenuRoot, and starts inactive on
            // the canvas.
            GameObject go = SceneKit.Child("Play Menu", canvas, typeof(RawImage), typeof(PlayMenuRoot));
            go.SetActive(false);
            PlayMenuRoot root = go.GetComponent<PlayMenuRoot>();
            // These colours mark the item states: cyan for parameters, white for selected, grey
            // 0.5 for unselected, grey 0.25 for disabled, yellow for highlighted and red while
            // awaiting a key.
            root.parameterColor = Color.cyan;
            root.selectedColor = Color.white;
            root.unselectedColor = new Color(0.5f, 0.5f, 0.5f);
            root.disabledColor = new Color(0.25f, 0.25f, 0.25f);
            root.highlightedColor = Color.yellow;
            root.awaitingKeyColor = Color.red;
            root.selectBleep = Common.Bleep("Select");
            root.navigateVerticalBleep = Common.Bleep("Navigate Vertical");
            root.navigateLeftBleep = Common.Bleep("Navigate Left");
            root.navigateRightBleep = Common.Bleep("Navigate Right");
            root.invalidBleep = Common.Bleep("Invalid");

            // Each submenu is made inactive by Menu, so none shows until the menu code turns it
            // on.
            PlayMenuGeneral general = Menu<PlayMenuGeneral>("General", go.transform);
            general.preferenceSelector = preferences;
            general.returnToGame = SceneKit.Text("Return to Game", general.transform, "Return to Game");
            general.stuck = SceneKit.Text("Stuck", general.transform, "I'm Stuck");
            general.sfxVolume = Volume("SFX Volume", general.transform, SettingsManager.Settings.VolumeSetting.SFX);
            general.speechVolume = Volume("Speech Volume", general.transform, SettingsManager.Settings.VolumeSetting.Speech);
            general.musicVolume = Volume("Music Volume", general.transform, SettingsManager.Settings.VolumeSetting.Music);
            general.customizeControls = SceneKit.Text("Customize Controls", general.transform, "Customize Controls");
            // Customize Controls and the kill warning are built but switched off. The other items
            // in the general menu stay active.
            general.customizeControls.gameObject.SetActive(false);
            general.exit = SceneKit.Text("Exit", general.transform, "Exit to Main Menu");
            general.killWarning = SceneKit.Text("Kill Warning", general.transform, "Respawn at the last save");
            general.killWarning.gameObject.SetActive(false);
            // The stuck explosion is a prefab from ExplosionPrefab. Its name is also used for its
            // bleep.
            general.stuckExplosion = ExplosionPrefab("Stuck Explosion");
            general.stuckExplosionColor = Color.white;
            root.generalMenu = general;

            PlayMenuControls controls = Menu<PlayMenuControls>("Controls", go.transform);
            // The two controller settings differ only in mode: AutoAssign for assigning
            // controllers, and Player for the human's input device.
            controls.autoAssign = ControllerSetting("Assign Controllers", controls.transform, PlayMenuControls.ControllerSettingMode.AutoAssign);
            controls.humanInputDevice = ControllerSetting("Input Device", controls.transform, PlayMenuControls.ControllerSettingMode.Player);
            controls.humanKeyboardCustomization = SceneKit.Text("Customize Keyboard", controls.transform, "Customize Keyboard");
            controls.humanGamepadCustomization = SceneKit.Text("Customize Gamepad", controls.transform, "Customize Gamepad");
            controls.back = SceneKit.Text("Back", controls.transform, "Back");
            controls.parenthesesColor = new Color(0.5f, 0.5f, 0.5f);
            root.controlsMenu = controls;

            // Which actions count as directional is set by the count passed to Customization. For
            // the human, the first two entries (Move and Backpack) are directional; for the doggy,
            // only Move is.
            string[] human = { "Move", "Backpack", "Jump", "PickUp", "PutDown", "Throw", "Use", "Door", "WalkSlow" };
            string[] doggy = { "Move", "Jump", "Bark", "Ruff", "Whine" };
            // All four screens share the two action lists. They differ only in the keyboard flag,
            // which picks key labels or gamepad meshes.
            root.playerKeyboardMenu = Customization("Human Keyboard", go.transform, human, 2, true);
            root.doggyKeyboardMenu = Customization("Doggy Keyboard", go.transform, doggy, 1, true);
            root.playerGamepadMenu = Customization("Human Gamepad", go.transform, human, 2, false);
            root.doggyGamepadMenu = Customization("Doggy Gamepad", go.transform, doggy, 1, false);
            return root;
        }

        /// <summary>
        /// Makes a submenu under the parent with a RectTransform and the menu component T, then
        /// hides it.
        /// </summary>
        static T Menu<T>(string name, Transform parent) where T : PlayMenuBase
        {
            T menu = SceneKit.Child(name, parent, typeof(RectTransform), typeof(T)).GetComponent<T>();
            // Every submenu starts inactive.
            menu.gameObject.SetActive(false);
            return menu;
        }

        /// <summary>
        /// The label shows its own name as text. The VolumeSetting keeps both the Text and the
        /// LocalizedText of that label.
        /// </summary>
        static PlayMenuGeneral.VolumeSetting Volume(string name, Transform parent, SettingsManager.Settings.VolumeSetting setting)
        {
            LocalizedText label = Label(name, parent, name);
            return new PlayMenuGeneral.VolumeSetting { setting = setting, text = label.GetComponent<Text>(), localizedText = label };
        }

        /// <summary>
        /// Built the same way as Volume, but records a controller setting mode instead of a volume
        /// setting.
        /// </summary>
        static PlayMenuControls.ControllerSetting ControllerSetting(string name, Transform parent, PlayMenuControls.ControllerSettingMode mode)
        {
            LocalizedText label = Label(name, parent, name);
            return new PlayMenuControls.ControllerSetting { controllerSettingMode = mode, text = label.GetComponent<Text>(), localizedText = label };
        }

        /// <summary>
        /// A key or gamepad customization screen: two columns of actions (the first <paramref name="directionals"/>
        /// are directional), then Back. Keyboard rows show their keys in the children "Key" or "Key 0".."Key 3",
        /// gamepad rows in "Background" and "Buttons".
        /// </summary>
        static PlayMenuCustomization Customization(string name, Transform parent, string[] actions, int directionals, bool keyboard)
        {
            PlayMenuCustomization menu = Menu<PlayMenuCustomization>(name, parent);
            // The action items plus Back are rounded up to an even count, so both columns have the
            // same length. For the human, 9 actions plus Back is 10, so no filler. For 4 actions,
            // 4 plus Back is 5, which becomes 6, with a blank at index 4.
            int count = actions.Length + 1 + (actions.Length + 1) % 2;
            menu.items = new PlayMenuCustomization.Item[count];
            for (int i = 0; i < actions.Length; i++)
            {
                Text text = SceneKit.Text(actions[i], menu.transform, actions[i]);
                // Actions at indices below the directionals count are directional. For example,
                // with directionals 2, indices 0 and 1 are directional.
                bool directional = i < directionals;
                if (keyboard)
                {
                    // A directional keyboard row gets four key labels, "Key 0" to "Key 3". A
                    // button row gets one label named "Key". All of them start empty.
                    for (int k = 0; k < (directional ? 4 : 1); k++)
                        Label(directional ? "Key " + k : "Key", text.transform, "");
                }
                else
                {
                    // Gamepad rows get two mesh children, Background and Buttons. They have no key
                    // labels.
                    MeshObject("Background", text.transform);
                    MeshObject("Buttons", text.transform);
                }
                // The action string is both the row's object name and the action key stored in the
                // item.
                menu.items[i] = new PlayMenuCustomization.Item
                {
                    action = actions[i],
                    text = text,
                    itemType = directional ? PlayMenuCustomization.ItemType.DirectionalAction : PlayMenuCustomization.ItemType.ButtonAction,
                };
            }
            // This is true only when padding was added. The filler then sits between the last
            // action and Back.
            if (count > actions.Length + 1)
                menu.items[actions.Length] = new PlayMenuCustomization.Item { itemType = PlayMenuCustomization.ItemType.Blank };
            // Back is always the last item, at count-1. For example, with 6 items Back is at index
            // 5.
            menu.items[count - 1] = new PlayMenuCustomization.Item { text = SceneKit.Text("Back", menu.transform, "Back"), itemType = PlayMenuCustomization.ItemType.Back };
            return menu;
        }

        // ---- Builder -------------------------------------------------------------------------------------------

        static void Builder(BuilderManager builderManager, Transform builderUI, Transform buildTools, HumanVariations humans, SortManager sortManager)
        {
            // Indicator scale grows linearly with camera size: size 0 gives scale 1, size 1 gives
            // 6, and 0.5 gives 3.5.
            builderManager.cameraSizeToIndicatorScale = AnimationCurve.Linear(0f, 1f, 1f, 6f);
            // The indicator and the door connection guide are prefabs, not scene objects, so the
            // builder can make copies of them.
            builderManager.indicatorPrefab = IndicatorPrefab();
            builderManager.doorConnectionGuidePrefab = SceneKit.Prefab<LineRenderer>("Door Connection Guide");
            // The guide's LineRenderer gets its own Sprites/Default material.
            builderManager.doorConnectionGuidePrefab.sharedMaterial = Blank();

            // The cursor is a mesh object under buildTools, so it is only present in Build mode.
            // It also starts inactive, and its five cursor meshes are placeholders.
            OperationCursor cursor = MeshObject("Operation Cursor", buildTools, typeof(OperationCursor)).GetComponent<OperationCursor>();
            cursor.gameObject.SetActive(false);
            cursor.moveCursor = Blank("Move Cursor");
            cursor.copyCursor = Blank("Copy Cursor");
            cursor.zoneCursor = Blank("Zone Cursor");
            cursor.spawnerCursor = Blank("Spawner Cursor");
            cursor.tilemapCursor = Blank("Tilemap Cursor");
            builderManager.operationCursor = cursor;

            // Key help: one panel for each kind of selection.
            GameObject keys = SceneKit.Child("Keys", builderUI, typeof(RectTransform));
            builderManager.keysRoot = keys;
            // Only the no-selection help starts visible. The other key panels are passed false and
            // start hidden.
            builderManager.noSelectionKeys = Keys("No Selection Keys", keys.transform, "Hold 1 / 2 / 3 and click: new spawner / tilemap / zone. Click: select. Shift: settings.", true);
            builderManager.selectionKeys = Keys("Selection Keys", keys.transform, "Hold X and drag: move. Hold C and click: copy. Backspace: delete.", false);
            builderManager.spawnerKeys = Keys("Spawner Keys", keys.transform, "E: edit.", false);
            builderManager.tilemapKeys = Keys("Tilemap Keys", keys.transform, "E: type. R: resize. D: draw. F: fill.", false);
            builderManager.zoneKeys = Keys("Zone Keys", keys.transform, "E: edit. D: enter.", false);

            // Shift shows the play-test settings, the current zone's bloom and the layer toggles.
            GameObject settings = SceneKit.Child("Settings Panel", builderUI, typeof(RectTransform));
            // The settings panel starts hidden. The play settings and bloom settings are built
            // inside it.
            settings.SetActive(false);
            PlaySettings(settings.transform, humans);
            BloomSettings(settings.transform);
            builderManager.settingsPanel = settings;
            // The layer toggles go straight under the Builder UI, not inside the settings panel.
            LayerToggles(builderUI, sortManager);
        }

        /// <summary>
        /// Makes a key help text under the parent, shows or hides it, and returns its object.
        /// </summary>
        static GameObject Keys(string name, Transform parent, string text, bool active)
        {
            GameObject keys = SceneKit.Text(name, parent, text).gameObject;
            keys.SetActive(active);
            return keys;
        }

        static BuildObjectIndicator IndicatorPrefab()
        {
            // A null parent makes MeshObject build a prefab, so the indicator is not placed in the
            // scene.
            BuildObjectIndicator indicator = MeshObject("Indicator", null, typeof(BuildObjectIndicator)).GetComponent<BuildObjectIndicator>();
            indicator.spawnerIndicators = Indicators("Spawner");
            indicator.previewSpawnerIndicators = Indicators("Preview Spawner");
            indicator.markedSpawnerIndicators = Indicators("Marked Spawner");
            indicator.tilemapIndicators = Indicators("Tilemap");
            indicator.zoneIndicators = Indicators("Zone");
            return indicator;
        }

        /// <summary>
        /// Each set's placeholder mesh names follow the pattern name, name + " Hover", name + "
        /// Selected". For example, "Zone" gives "Zone", "Zone Hover" and "Zone Selected".
        /// </summary>
        static BuildObjectIndicator.IndicatorSet Indicators(string name)
        {
            return new BuildObjectIndicator.IndicatorSet { regular = Blank(name), hover = Blank(name + " Hover"), selected = Blank(name + " Selected") };
        }

        /// <summary>The play-test settings; each button calls the panel's handler with its choice.</summary>
        static void PlaySettings(Transform parent, HumanVariations humans)
        {
            // The panel's three button sprites are new, empty Sprite objects.
            PlaySettingsPanel panel = SceneKit.Child("Play Settings", parent, typeof(RectTransform), typeof(PlaySettingsPanel)).GetComponent<PlaySettingsPanel>();
            panel.humanVariations = humans;
            panel.normal = new Sprite();
            panel.selected = new Sprite();
            panel.disabled = new Sprite();
            // Each row's button index is the value passed to the handler. For example, "Load and
            // Save" is index 2, so clicking it calls OnChangeSaveMode(2).
            panel.saveModeButtons = Choices(panel.transform, "Save Mode", new[] { "Disabled", "New Game", "Load and Save" }, panel.OnChangeSaveMode);
            panel.startFromButtons = Choices(panel.transform, "Start From", new[] { "Current", "Prologue", "Start", "Savegame" }, panel.OnChangeStartFrom);
            panel.backpackButtons = Choices(panel.transform, "Backpack", new[] { "Off", "On", "Savegame" }, panel.OnChangeBackpackMode);
            panel.musicButtons = Choices(panel.transform, "Music", new[] { "Managed", "Unmanaged" }, panel.OnChangeMusicMode);
            string[] characters = new string[humans.selectableCharacters.Length];
            // selectableCharacters holds indices into variations. Each character button is
            // labelled with that variation's name, and button i passes i, the position in
            // selectableCharacters.
            for (int i = 0; i < characters.Length; i++)
                characters[i] = humans.variations[humans.selectableCharacters[i]].name;
            panel.characterButtons = Choices(panel.transform, "Character", characters, panel.OnChangeCharacter);
            panel.freeCamera = SceneKit.Child<Toggle>("Free Camera", panel.transform);
            // Both toggle listeners ignore the new bool. The panel's handlers take no argument.
            panel.freeCamera.onValueChanged.AddListener(on => panel.OnChangeFreeCamera());
            panel.useCutsceneTagsInBuilder = SceneKit.Child<Toggle>("Use Cutscene Tags", panel.transform);
            panel.useCutsceneTagsInBuilder.onValueChanged.AddListener(on => panel.OnChangeUseCutsceneTagsInBuilder());
        }

        /// <summary>A row of buttons; button i calls <paramref name="onChoose"/>(i).</summary>
        static Image[] Choices(Transform parent, string name, string[] labels, UnityAction<int> onChoose)
        {
            Transform row = SceneKit.Child(name, parent, typeof(RectTransform)).transform;
            Image[] images = new Image[labels.Length];
            for (int i = 0; i < labels.Length; i++)
            {
                // Copying i into a per-iteration local gives each lambda its own index. A C# for
                // loop shares one variable, so capturing i directly would make every button pass
                // labels.Length.
                int choice = i;
                // Each button is named after the row and its label, for example "Music: Managed".
                // The button's Image is returned in label order.
                images[i] = SceneKit.Button(name + ": " + labels[i], row, () => onChoose(choice)).GetComponent<Image>();
            }
            return images;
        }

        /// <summary>The current zone's bloom: sliders and the blend mode call OnSettingChanged, the step buttons step.</summary>
        static void BloomSettings(Transform parent)
        {
            BloomSettingsPanel panel = SceneKit.Child("Bloom Settings", parent, typeof(RectTransform), typeof(BloomSettingsPanel)).GetComponent<BloomSettingsPanel>();
            // The step buttons at the end call ThresholdStep and IntensityStep with -1 or +1.
            // stepLength is 0.01.
            panel.stepLength = 0.01f;
            panel.blendMode = SceneKit.Child<Dropdown>("Blend Mode", panel.transform);
            // The option index follows this list: Screen is 0, Lighter is 1 and Add is 2.
            panel.blendMode.AddOptions(new System.Collections.Generic.List<string> { "Screen", "Lighter", "Add" });
            // Dropdown changes ignore the index and simply call OnSettingChanged.
            panel.blendMode.onValueChanged.AddListener(value => panel.OnSettingChanged());
            // One delegate is shared by every slider. It drops the value and calls
            // OnSettingChanged, so the panel reads the sliders itself.
            UnityAction<float> changed = value => panel.OnSettingChanged();
            panel.rLowerThreshold = Slider("Lower Threshold R", panel.transform, 1f, changed);
            panel.gLowerThreshold = Slider("Lower Threshold G", panel.transform, 1f, changed);
            panel.bLowerThreshold = Slider("Lower Threshold B", panel.transform, 1f, changed);
            panel.rUpperThreshold = Slider("Upper Threshold R", panel.transform, 1f, changed);
            panel.gUpperThreshold = Slider("Upper Threshold G", panel.transform, 1f, changed);
            panel.bUpperThreshold = Slider("Upper Threshold B", panel.transform, 1f, changed);
            panel.rIntensity = Slider("Intensity R", panel.transform, 1f, changed);
            panel.gIntensity = Slider("Intensity G", panel.transform, 1f, changed);
            panel.bIntensity = Slider("Intensity B", panel.transform, 1f, changed);
            // The swap sliders go up to 5 and blur distance up to 10. All the other sliders stay
            // at 1.
            panel.preColorSwap = Slider("Pre-Swap", panel.transform, 5f, changed);
            panel.preSwapLabel = SceneKit.Text("Pre-Swap Label", panel.transform);
            panel.hue = Slider("Hue", panel.transform, 1f, changed);
            panel.hueShiftFrequency = Slider("Hue Shift Frequency", panel.transform, 1f, changed);
            panel.hueShiftAmount = Slider("Hue Shift Amount", panel.transform, 1f, changed);
            panel.postColorSwap = Slider("Post-Swap", panel.transform, 5f, changed);
            panel.postSwapLabel = SceneKit.Text("Post-Swap Label", panel.transform);
            panel.blurDistance = Slider("Blur Distance", panel.transform, 10f, changed);
            // These four buttons pass a direction, -1 or +1, instead of calling OnSettingChanged.
            SceneKit.Button("Threshold Down", panel.transform, () => panel.ThresholdStep(-1));
            SceneKit.Button("Threshold Up", panel.transform, () => panel.ThresholdStep(1));
            SceneKit.Button("Intensity Down", panel.transform, () => panel.IntensityStep(-1));
            SceneKit.Button("Intensity Up", panel.transform, () => panel.IntensityStep(1));
        }

        /// <summary>
        /// Makes a Slider child, sets its top value, and adds the change listener. The minimum
        /// stays at the Slider default.
        /// </summary>
        static Slider Slider(string name, Transform parent, float maxValue, UnityAction<float> onChange)
        {
            Slider slider = SceneKit.Child<Slider>(name, parent);
            // With the default minimum of 0, the range is 0 to maxValue. For example, 5 for the
            // swap sliders.
            slider.maxValue = maxValue;
            slider.onValueChanged.AddListener(onChange);
            return slider;
        }

        /// <summary>One toggle for each tilemap sort layer: a click hides or shows that layer in the builder.</summary>
        static void LayerToggles(Transform builderUI, SortManager sortManager)
        {
            Transform row = SceneKit.Child("Layers", builderUI, typeof(RectTransform)).transform;
            // There is one toggle for every entry in tilemapDepths, with no check of
            // hideInBuilder. The object name and sortLayer both take the layer ID.
            foreach (SortManager.TilemapSortLayer layer in sortManager.tilemapDepths)
            {
                LayerTogglerButton toggle = SceneKit.Child(layer.layerID, row, typeof(RectTransform), typeof(Image), typeof(LayerTogglerButton)).GetComponent<LayerTogglerButton>();
                toggle.sortLayer = layer.layerID;
                toggle.activeSprite = new Sprite();
                toggle.inactiveSprite = new Sprite();
                // Every toggle points at the shared Layers row as its toggleButtonRoot.
                toggle.toggleButtonRoot = row;
            }
        }

        // ---- Builder's modal editors ---------------------------------------------------------------------------

        static void ModalUtilities(ModalUtilityManager modalUtilityManager, Transform builderUI, Transform buildTools, SortManager sortManager, SpawnManager spawnManager)
        {
            // The zone, spawner and tilemap-type editors are built under buildTools only. The
            // painter and resizer also put their key help on the Builder UI.
            modalUtilityManager.zoneEditor = ZoneEditor(buildTools);
            modalUtilityManager.spawnerEditor = SpawnerEditor(buildTools, spawnManager);
            modalUtilityManager.tilemapSelector = TilemapSelector(buildTools, sortManager);
            modalUtilityManager.tilemapPainter = TilemapPainter(builderUI, buildTools);
            modalUtilityManager.tilemapResizer = TilemapResizer(builderUI, buildTools);
        }

        /// <summary>The zone settings dialog and the panels it creates, one for each kind of setting.</summary>
        static ZoneEditor ZoneEditor(Transform buildTools)
        {
            // The dialog starts inactive. Its OK button calls editor.OnOK.
            ZoneEditor editor = SceneKit.Child("Zone Editor", buildTools, typeof(RectTransform), typeof(ZoneEditor)).GetComponent<ZoneEditor>();
            editor.gameObject.SetActive(false);
            SceneKit.Button("OK", editor.transform, editor.OnOK);

            ZoneNamePanel name = Panel<ZoneNamePanel>("Name");
            // Field's listener is the extension method Edited bound to this panel. It drops the
            // typed text and calls the panel's own OnInputFieldChanged.
            name.inputField = Field("Name Field", name.transform, name.Edited);
            name.invalidIndicator = Invalid(name.transform);

            ZoneIsStartOrProloguePanel startOrPrologue = Panel<ZoneIsStartOrProloguePanel>("Start or Prologue");
            startOrPrologue.prologueButtonImage = SceneKit.Button("Prologue", startOrPrologue.transform, startOrPrologue.OnPrologueButton).GetComponent<Image>();
            startOrPrologue.startButtonImage = SceneKit.Button("Start", startOrPrologue.transform, startOrPrologue.OnStartButton).GetComponent<Image>();
            startOrPrologue.activeSprite = new Sprite();

            ZoneIsSaveRoomOrCursedPanel saveRoomOrCursed = Panel<ZoneIsSaveRoomOrCursedPanel>("Save Room or Cursed");
            saveRoomOrCursed.isSaveRoomToggle = SceneKit.Child<Toggle>("Save Room", saveRoomOrCursed.transform);
            saveRoomOrCursed.isCursedToggle = SceneKit.Child<Toggle>("Cursed", saveRoomOrCursed.transform);

            ZoneMusicTagsPanel music = Panel<ZoneMusicTagsPanel>("Music");
            music.patternField = SceneKit.Child<InputField>("Pattern", music.transform);
            music.tagsField = SceneKit.Child<InputField>("Tags", music.transform);
            music.cutscenePatternField = SceneKit.Child<InputField>("Cutscene Pattern", music.transform);
            music.cutsceneTagsField = SceneKit.Child<InputField>("Cutscene Tags", music.transform);

            ZoneScreenshakePanel screenshake = Panel<ZoneScreenshakePanel>("Screenshake");
            screenshake.inputField = Field("Screenshake Field", screenshake.transform, screenshake.Edited);
            screenshake.invalidIndicator = Invalid(screenshake.transform);

            ZoneBackgroundPanel background = Panel<ZoneBackgroundPanel>("Background");
            background.inputField = Field("Background Field", background.transform, background.Edited);
            background.invalidIndicator = Invalid(background.transform);
            background.colorPreview = SceneKit.Child<Image>("Color Preview", background.transform);

            // The six panel prefabs are listed in this order: name, start/prologue, save
            // room/cursed, music, screenshake, background.
            editor.panelPrefabs = new ZoneParameterPanelBase[] { name, startOrPrologue, saveRoomOrCursed, music, screenshake, background };
            return editor;
        }

        /// <summary>
        /// The spawner dialog and the panels it creates: the prefab panel (category and prefab buttons), a panel
        /// for each kind of parameter, and the child list panels.
        /// </summary>
        static SpawnerEditor SpawnerEditor(Transform buildTools, SpawnManager spawnManager)
        {
            SpawnerEditor editor = SceneKit.Child("Spawner Editor", buildTools, typeof(RectTransform), typeof(SpawnerEditor)).GetComponent<SpawnerEditor>();
            editor.gameObject.SetActive(false);
            SceneKit.Button("OK", editor.transform, editor.OnOK);

            // As many category and prefab buttons as the spawnable list needs.
            int categories = spawnManager.GetCategories().Length;
            // The number of prefab buttons is the largest spawnable count among the categories.
            // For example, categories with 3, 7 and 5 spawnables give 7 buttons. With no
            // categories, there are none.
            int prefabs = 0;
            foreach (SpawnManager.SpawnableCategory category in spawnManager.GetCategories())
                prefabs = Mathf.Max(prefabs, spawnManager.GetSpawnablesByCategoryName(category.name).Count);
            PrefabPanel prefab = Panel<PrefabPanel>("Prefab");
            prefab.prefabDescription = SceneKit.Text("Description", prefab.transform);
            prefab.categorySelector = SceneKit.Child<PrefabCategorySelector>("Categories", prefab.transform);
            // Each category gets one button, with a preview mesh child. Each button's click calls
            // its own OnButton.
            prefab.categorySelector.buttons = new PrefabCategorySelectorButton[categories];
            for (int i = 0; i < categories; i++)
            {
                PrefabCategorySelectorButton button = SceneKit.Child("Category " + i, prefab.categorySelector.transform, typeof(RectTransform), typeof(Image), typeof(Button), typeof(PrefabCategorySelectorButton)).GetComponent<PrefabCategorySelectorButton>();
                button.GetComponent<Button>().onClick.AddListener(button.OnButton);
                button.previewTransform = MeshObject("Preview", button.transform).transform;
                prefab.categorySelector.buttons[i] = button;
            }
            // The buttons and their previews are built in parallel arrays, so preview i belongs to
            // button i.
            prefab.prefabButtons = new Button[prefabs];
            prefab.prefabPreviews = new Transform[prefabs];
            for (int i = 0; i < prefabs; i++)
            {
                Button button = SceneKit.Child("Prefab " + i, prefab.transform, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
                // ChoosePrefab is bound to this button. On a click it finds the button's index in
                // the parent panel's prefabButtons.
                button.onClick.AddListener(button.ChoosePrefab);
                prefab.prefabButtons[i] = button;
                prefab.prefabPreviews[i] = MeshObject("Preview", button.transform).transform;
            }
            editor.prefabPanelPrefab = prefab;

            // The int, float and string panels are built the same way: a title, a value field
            // whose edits go through Edited, and a hidden "!" indicator.
            editor.intPanelPrefab = Panel<SpawnerIntPanel>("Int Parameter");
            editor.intPanelPrefab.titleDisplay = SceneKit.Text("Title", editor.intPanelPrefab.transform);
            editor.intPanelPrefab.inputField = Field("Value", editor.intPanelPrefab.transform, editor.intPanelPrefab.Edited);
            editor.intPanelPrefab.invalidIndicator = Invalid(editor.intPanelPrefab.transform);
            editor.floatPanelPrefab = Panel<SpawnerFloatPanel>("Float Parameter");
            editor.floatPanelPrefab.titleDisplay = SceneKit.Text("Title", editor.floatPanelPrefab.transform);
            editor.floatPanelPrefab.inputField = Field("Value", editor.floatPanelPrefab.transform, editor.floatPanelPrefab.Edited);
            editor.floatPanelPrefab.invalidIndicator = Invalid(editor.floatPanelPrefab.transform);
            editor.stringPanelPrefab = Panel<SpawnerStringPanel>("String Parameter");
            editor.stringPanelPrefab.titleDisplay = SceneKit.Text("Title", editor.stringPanelPrefab.transform);
            editor.stringPanelPrefab.inputField = Field("Value", editor.stringPanelPrefab.transform, editor.stringPanelPrefab.Edited);
            editor.stringPanelPrefab.invalidIndicator = Invalid(editor.stringPanelPrefab.transform);
            editor.boolPanelPrefab = Panel<SpawnerBoolPanel>("Bool Parameter");
            editor.boolPanelPrefab.titleDisplay = SceneKit.Text("Title", editor.boolPanelPrefab.transform);
            editor.boolPanelPrefab.toggle = SceneKit.Child<Toggle>("Value", editor.boolPanelPrefab.transform);
            // The bool panel has a toggle instead of a field. Toggled drops the bool and calls
            // OnToggleChanged.
            editor.boolPanelPrefab.toggle.onValueChanged.AddListener(editor.boolPanelPrefab.Toggled);

            ChildPanel child = Panel<ChildPanel>("Child");
            child.moveUp = SceneKit.Button("Move Up", child.transform, child.OnMoveUp);
            child.moveDown = SceneKit.Button("Move Down", child.transform, child.OnMoveDown);
            child.delete = SceneKit.Button("Delete", child.transform, child.OnDelete);
            child.insert = SceneKit.Button("Insert", child.transform, child.OnInsert);
            // The child panel's four buttons call its own move, delete and insert handlers. The
            // add-child panel has a single Add button.
            editor.childPanelPrefab = child;
            AddChildPanel addChild = Panel<AddChildPanel>("Add Child");
            SceneKit.Button("Add", addChild.transform, addChild.OnButton);
            editor.addChildPanelPrefab = addChild;
            return editor;
        }

        /// <summary>
        /// The tilemap type dialog: category and tilemap buttons, the preview, the sort layer buttons, the
        /// parameter panels it creates, and OK.
        /// </summary>
        static TilemapSelector TilemapSelector(Transform buildTools, SortManager sortManager)
        {
            TilemapSelector selector = SceneKit.Child("Tilemap Selector", buildTools, typeof(RectTransform), typeof(TilemapSelector)).GetComponent<TilemapSelector>();
            selector.gameObject.SetActive(false);
            SceneKit.Button("OK", selector.transform, selector.OnOK);
            selector.previewTransform = MeshObject("Preview", selector.transform).transform;
            selector.tilemapDescription = SceneKit.Text("Description", selector.transform);

            selector.selectorRectTransform = SceneKit.Child("Selectors", selector.transform, typeof(RectTransform)).GetComponent<RectTransform>();
            selector.categorySelector = SceneKit.Child<TilemapCategorySelector>("Categories", selector.selectorRectTransform);
            // The tilemap category count is fixed at 8 and the tilemap button count at 12. Unlike
            // the spawner editor, neither is sized from data.
            selector.categorySelector.buttons = new TilemapCategorySelectorButton[8];
            for (int i = 0; i < selector.categorySelector.buttons.Length; i++)
            {
                TilemapCategorySelectorButton button = SceneKit.Child("Category " + i, selector.categorySelector.transform, typeof(RectTransform), typeof(Image), typeof(Button), typeof(TilemapCategorySelectorButton)).GetComponent<TilemapCategorySelectorButton>();
                button.GetComponent<Button>().onClick.AddListener(button.OnButton);
                button.previewTransform = MeshObject("Preview", button.transform).transform;
                selector.categorySelector.buttons[i] = button;
            }
            selector.prefabSelector = SceneKit.Child<TilemapPrefabSelector>("Tilemaps", selector.selectorRectTransform);
            SceneKit.Button("Back", selector.prefabSelector.transform, selector.prefabSelector.OnBack);
            // The Back button under the tilemap list calls the prefab selector's OnBack.
            selector.prefabSelector.buttons = new TilemapPrefabSelectorButton[12];
            for (int i = 0; i < selector.prefabSelector.buttons.Length; i++)
            {
                TilemapPrefabSelectorButton button = SceneKit.Child("Tilemap " + i, selector.prefabSelector.transform, typeof(RectTransform), typeof(Image), typeof(Button), typeof(TilemapPrefabSelectorButton)).GetComponent<TilemapPrefabSelectorButton>();
                button.GetComponent<Button>().onClick.AddListener(button.OnButton);
                button.previewTransform = MeshObject("Preview", button.transform).transform;
                selector.prefabSelector.buttons[i] = button;
            }

            // A button for each sort layer name, and one for each offset within a layer ("Name offset").
            List<string> names = new List<string>();
            List<int> offsets = new List<int>();
            foreach (SortManager.TilemapSortLayer layer in sortManager.tilemapDepths)
            {
                // Each layer ID must end with a space and an integer offset. For example, "Ground
                // 2" splits into the name "Ground" and the offset 2. An ID with no space gives -1
                // here, and Substring then throws.
                int space = layer.layerID.LastIndexOf(' ');
                // Names from layers with hideInBuilder set are left out. Each name is added once,
                // in first-seen order.
                if (!layer.hideInBuilder && !names.Contains(layer.layerID.Substring(0, space)))
                    names.Add(layer.layerID.Substring(0, space));
                // Offsets are collected from every layer, hidden or not, with duplicates dropped.
                // For example, "A 0", "A 1" and "B 0" give offsets 0 and 1.
                if (!offsets.Contains(int.Parse(layer.layerID.Substring(space + 1))))
                    offsets.Add(int.Parse(layer.layerID.Substring(space + 1)));
            }
            // Sort button i selects name index i, following the order in which names were first
            // seen.
            selector.sortButtons = new SortButton[names.Count];
            for (int i = 0; i < names.Count; i++)
            {
                // This copy gives each lambda its own index. Capturing the loop variable would
                // make every button pass names.Count.
                int index = i;
                selector.sortButtons[i] = SortButton("Sort Layer " + i, selector.transform, () => selector.SelectSortLayer(index));
            }
            selector.sortOffsetButtons = new SortButton[offsets.Count];
            for (int i = 0; i < offsets.Count; i++)
            {
                // Offset buttons are named and labelled by the offset value itself, not by the
                // button index. For example, "Sort Offset 2" shows "2" and selects offset 2.
                int offset = offsets[i];
                selector.sortOffsetButtons[i] = SortButton("Sort Offset " + offset, selector.transform, () => selector.SelectSortOffset(offset));
                selector.sortOffsetButtons[i].sortOffset = offset;
                // The label text is set after SortButton has made the Label child.
                selector.sortOffsetButtons[i].text.text = offset.ToString();
            }

            selector.floatPanelPrefab = Panel<TilemapFloatPanel>("Float Parameter");
            selector.floatPanelPrefab.titleDisplay = SceneKit.Text("Title", selector.floatPanelPrefab.transform);
            selector.floatPanelPrefab.inputField = Field("Value", selector.floatPanelPrefab.transform, selector.floatPanelPrefab.Edited);
            selector.floatPanelPrefab.invalidIndicator = Invalid(selector.floatPanelPrefab.transform);
            selector.colorPanelPrefab = Panel<TilemapColorPanel>("Color Parameter");
            selector.colorPanelPrefab.titleDisplay = SceneKit.Text("Title", selector.colorPanelPrefab.transform);
            selector.colorPanelPrefab.inputField = Field("Value", selector.colorPanelPrefab.transform, selector.colorPanelPrefab.Edited);
            selector.colorPanelPrefab.invalidIndicator = Invalid(selector.colorPanelPrefab.transform);
            selector.colorPanelPrefab.colorPreview = SceneKit.Child<Image>("Color Preview", selector.colorPanelPrefab.transform);
            return selector;
        }

        /// <summary>
        /// Makes a button whose click runs onClick, adds SortButton to it, and gives it an empty
        /// selected sprite and a Label text.
        /// </summary>
        static SortButton SortButton(string name, Transform parent, UnityAction onClick)
        {
            // SortButton is added to the object of the button SceneKit returns, so the click and
            // the sort data live together.
            SortButton button = SceneKit.Button(name, parent, onClick).gameObject.AddComponent<SortButton>();
            button.selectedSprite = new Sprite();
            button.text = SceneKit.Text("Label", button.transform);
            return button;
        }

        /// <summary>The tile painter: the grid border, the cell cursor and the key help.</summary>
        static TilemapPainter TilemapPainter(Transform builderUI, Transform buildTools)
        {
            // The painter is a mesh object under buildTools and starts inactive. Its border and
            // cell cursor are two separate border drawers.
            TilemapPainter painter = MeshObject("Tilemap Painter", buildTools, typeof(TilemapPainter)).GetComponent<TilemapPainter>();
            painter.gameObject.SetActive(false);
            painter.borderDrawer = BorderDrawer("Border", painter.transform);
            painter.cursor = BorderDrawer("Cursor", painter.transform);
            // Regular is white, paint is green and erase is red.
            painter.regularColor = Color.white;
            painter.paintColor = Color.green;
            painter.eraseColor = Color.red;
            // The paint key help goes on the Builder UI and starts hidden.
            painter.paintKeys = Keys("Paint Keys", builderUI, "Hold X and click: paint. Hold C and click: erase. Enter: done. Escape: cancel.", false);
            return painter;
        }

        /// <summary>The tilemap resizer: the grid border, a handle on each side, the drag cursor and the key help.</summary>
        static TilemapResizer TilemapResizer(Transform builderUI, Transform buildTools)
        {
            // The resizer has no mesh of its own. Its border, handles and cursor are its children.
            TilemapResizer resizer = SceneKit.Child<TilemapResizer>("Tilemap Resizer", buildTools);
            resizer.gameObject.SetActive(false);
            resizer.borderDrawer = BorderDrawer("Border", resizer.transform);
            resizer.leftIndicator = ResizeIndicator("Left", resizer.transform);
            resizer.rightIndicator = ResizeIndicator("Right", resizer.transform);
            resizer.topIndicator = ResizeIndicator("Top", resizer.transform);
            resizer.bottomIndicator = ResizeIndicator("Bottom", resizer.transform);
            // The border drawer gets the transforms of the same four handle objects the resizer
            // holds, so both refer to the same handles.
            resizer.borderDrawer.leftHandle = resizer.leftIndicator.transform;
            resizer.borderDrawer.rightHandle = resizer.rightIndicator.transform;
            resizer.borderDrawer.topHandle = resizer.topIndicator.transform;
            resizer.borderDrawer.bottomHandle = resizer.bottomIndicator.transform;
            // The resize cursor has two placeholder meshes, one for horizontal dragging and one
            // for vertical.
            resizer.cursor = MeshObject("Cursor", resizer.transform, typeof(TilemapResizeCursor)).GetComponent<TilemapResizeCursor>();
            resizer.cursor.horizontal = Blank("Horizontal Resize Cursor");
            resizer.cursor.vertical = Blank("Vertical Resize Cursor");
            resizer.resizeKeys = Keys("Resize Keys", builderUI, "Hold X and drag: resize. Enter: done. Escape: cancel.", false);
            return resizer;
        }

        /// <summary>
        /// A mesh object with a TilemapBorderDrawer. The painter uses two of these, and the resizer
        /// one.
        /// </summary>
        static TilemapBorderDrawer BorderDrawer(string name, Transform parent)
        {
            return MeshObject(name, parent, typeof(TilemapBorderDrawer)).GetComponent<TilemapBorderDrawer>();
        }

        static TilemapResizeIndicator ResizeIndicator(string name, Transform parent)
        {
            // All four handles share the same three placeholder mesh names for the regular, hover
            // and selected states.
            TilemapResizeIndicator indicator = MeshObject(name, parent, typeof(TilemapResizeIndicator)).GetComponent<TilemapResizeIndicator>();
            indicator.regular = Blank("Resize Handle");
            indicator.hover = Blank("Resize Handle Hover");
            indicator.selected = Blank("Resize Handle Selected");
            return indicator;
        }

        /// <summary>A panel prefab, sized so that the editor can stack the panels it creates.</summary>
        static T Panel<T>(string name) where T : MonoBehaviour
        {
            // Panels are prefabs, not children, so they stay out of the scene. The editors use
            // them as templates.
            GameObject panel = SceneKit.Prefab(name, typeof(RectTransform), typeof(T));
            // Every panel is 300 by 40 units.
            panel.GetComponent<RectTransform>().sizeDelta = new Vector2(300f, 40f);
            return panel.GetComponent<T>();
        }

        /// <summary>
        /// Makes an InputField child and adds the listener, which receives the new text on every
        /// change.
        /// </summary>
        static InputField Field(string name, Transform parent, UnityAction<string> onChange)
        {
            InputField field = SceneKit.Child<InputField>(name, parent);
            // The listener is added at run time through AddListener.
            field.onValueChanged.AddListener(onChange);
            return field;
        }

        /// <summary>
        /// Makes the "!" marker that panels show for bad input. It starts hidden.
        /// </summary>
        static GameObject Invalid(Transform parent)
        {
            // The marker's text is a single "!".
            GameObject invalid = SceneKit.Text("Invalid", parent, "!").gameObject;
            invalid.SetActive(false);
            return invalid;
        }

        // The panels' change handlers take no argument, and a prefab panel's buttons pass their index; these are
        // bound to the panel or button itself, so that a panel's copy calls its own handler.
        static void Edited(this ZoneNamePanel panel, string text)
        {
            // The text is unused. These overloads only adapt the panel's no-argument handler to
            // the UnityAction<string> that Field expects, and writing panel.Edited binds the
            // delegate to that panel.
            panel.OnInputFieldChanged();
        }

        /// <summary>
        /// Same adapter as the other Edited overloads, for the screenshake panel.
        /// </summary>
        static void Edited(this ZoneScreenshakePanel panel, string text)
        {
            panel.OnInputFieldChanged();
        }

        static void Edited(this ZoneColorPanelBase panel, string text)
        {
            panel.OnInputFieldChanged();
        }

        static void Edited(this TilemapFloatPanel panel, string text)
        {
            panel.OnInputFieldChanged();
        }

        static void Edited(this TilemapColorPanel panel, string text)
        {
            panel.OnInputFieldChanged();
        }

        static void Edited(this SpawnerIntPanel panel, string text)
        {
            panel.OnInputFieldChanged();
        }

        static void Edited(this SpawnerFloatPanel panel, string text)
        {
            panel.OnInputFieldChanged();
        }

        static void Edited(this SpawnerStringPanel panel, string text)
        {
            panel.OnInputFieldChanged();
        }

        /// <summary>
        /// Adapts OnToggleChanged to the toggle's UnityAction&lt;bool&gt;. The new value is
        /// dropped.
        /// </summary>
        static void Toggled(this SpawnerBoolPanel panel, bool on)
        {
            panel.OnToggleChanged();
        }

        /// <summary>A prefab button of a prefab panel chooses the prefab at its own index.</summary>
        static void ChoosePrefab(this Button button)
        {
            // The panel is found by looking upward from the button, so a copy's button reaches the
            // panel it sits in.
            PrefabPanel panel = button.GetComponentInParent<PrefabPanel>();
            // The index is the button's position in prefabButtons. For example, the button stored
            // at [3] calls OnPrefabButton(3). If the button is not in that array, IndexOf gives
            // -1.
            panel.OnPrefabButton(System.Array.IndexOf(panel.prefabButtons, button));
        }

        // ---- Prefabs -------------------------------------------------------------------------------------------

        static Explosion ExplosionPrefab(string name)
        {
            // The explosion is a prefab. It draws on the "Effects" sort layer and has one colour
            // particle system.
            Explosion explosion = SceneKit.Prefab<Explosion>(name);
            // This layer name must match a sort layer filled by the spawnables builder.
            explosion.sortLayer = "Effects";
            explosion.colorParticleSystems = new ParticleSystem[] { Particles("Particles", explosion.transform) };
            explosion.explodeSFX = Common.Bleep(name);
            return explosion;
        }

        // ---- Placeholders --------------------------------------------------------------------------------------

        static Mesh Blank(string name)
        {
            // Every call returns a new, empty Mesh that is only named. Two calls with the same
            // name give two separate meshes.
            Mesh mesh = new Mesh();
            mesh.name = name;
            return mesh;
        }

        static Material Blank()
        {
            // Each call makes a new Material with the built-in Sprites/Default shader. That shader
            // must be findable through Shader.Find at run time.
            return new Material(Shader.Find("Sprites/Default"));
        }

        /// <summary>From clear to the colour.</summary>
        static Gradient Fade(Color color)
        {
            // The colour stays the same at both ends, and only alpha changes: 0 at time 0 and 1 at
            // time 1, so time 0.5 gives alpha 0.5.
            Gradient gradient = new Gradient();
            // Two colour keys and two alpha keys are enough for a straight blend from one end to
            // the other.
            gradient.SetKeys(new[] { new GradientColorKey(color, 0f), new GradientColorKey(color, 1f) }, new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 1f) });
            return gradient;
        }

        /// <summary>A mesh with a blank material; without a parent it is a prefab.</summary>
        static MeshFilter MeshObject(string name, Transform parent, params System.Type[] components)
        {
            // A null parent makes this a prefab; any other parent makes it a child. Either way the
            // object gets a MeshFilter and a MeshRenderer first.
            GameObject go = parent == null ? SceneKit.Prefab(name, typeof(MeshFilter), typeof(MeshRenderer)) : SceneKit.Child(name, parent, typeof(MeshFilter), typeof(MeshRenderer));
            // Extra components are added after the mesh components, so they can find the filter
            // and the renderer on the same object.
            foreach (System.Type component in components)
                go.AddComponent(component);
            // Each mesh object gets its own new material. None is shared.
            go.GetComponent<MeshRenderer>().sharedMaterial = Blank();
            return go.GetComponent<MeshFilter>();
        }

        /// <summary>
        /// Makes a ParticleSystem child with the given name. Every spark and effect in the HUD
        /// comes from here.
        /// </summary>
        static ParticleSystem Particles(string name, Transform parent)
        {
            return SceneKit.Child<ParticleSystem>(name, parent);
        }

        static LocalizedText Label(string name, Transform parent, string text)
        {
            // LocalizedText is added to the Text object that SceneKit.Text makes, so the label's
            // object has both components.
            LocalizedText label = SceneKit.Text(name, parent, text).gameObject.AddComponent<LocalizedText>();
            // The LocalizedText gets the same string that was passed to SceneKit.Text.
            label.text = text;
            return label;
        }
    }
}
