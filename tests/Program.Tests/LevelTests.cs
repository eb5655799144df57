using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using DravaVia;
using Telravan;
using UnityEngine;
using UnityEngine.SceneManagement;
using Uurnog;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The level jobs of the World scene as the start builds it, on the level file shipped in StreamingAssets:
    /// opening it, editing it with the builder's tools, saving and opening it again, the spawner editor, and
    /// bodies coming to rest on its tilemap. Each test works on its own copy of the shipped file, named in the
    /// preferences, so that saving does not touch the shipped file.
    /// </summary>
    public class LevelTests : IDisposable
    {
        const string ShippedLevel = "Uurnog.uurnog";

        readonly string levelFile = "LevelTests " + Guid.NewGuid().ToString("N") + ".uurnog";
        readonly List<string> log = new List<string>();
        readonly Application.LogCallback logged;
        ModeManager modeManager;

        public LevelTests()
        {
            string data = Path.Combine(Path.GetTempPath(), "LevelTests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(data);
            Host.Reset();
            Host.SetDataPath(data);
            logged = (text, trace, type) => log.Add(text);
            Application.logMessageReceived += logged;
            File.Copy(LevelPath(ShippedLevel), LevelPath(levelFile));
        }

        public void Dispose()
        {
            Application.logMessageReceived -= logged;
            File.Delete(LevelPath(levelFile));
        }

        static string LevelPath(string file)
        {
            return Path.Combine(Application.streamingAssetsPath, file);
        }

        /// <summary>Opens the World on the named level file (the preferences' file, read when the World starts).</summary>
        void OpenWorld(string file)
        {
            Host.Reset();
            Start.Scenes.Register();
            Host.LoadScene("World");
            Octopus.GetManager<InitializationManager>().preferenceSelector.GetPreferences().levelFile = file;
            modeManager = Octopus.GetManager<ModeManager>();
            Settle();
        }

        /// <summary>Runs frames until the mode change under way (with its fades) is over, and one frame of the new mode.</summary>
        void Settle()
        {
            for (int frame = 0; frame < 600 && (modeManager.GetMode() == ModeManager.Mode.None || modeManager.IsChangingModeOrExiting()); frame++)
            {
                Host.RunFrames(1);
            }
            Host.RunFrames(1);
        }

        /// <summary>Runs typed commands, one a line.</summary>
        static void Type(params string[] lines)
        {
            foreach (string line in lines)
            {
                Host.Execute(line);
            }
        }

        /// <summary>The mouse over a world point, as the main camera shows it.</summary>
        static string Mouse(float x, float y)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0f));
            return "mouse " + screen.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + screen.y.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        static void Click(float x, float y)
        {
            Type(Mouse(x, y), "press Mouse0", "frames 2");
        }

        /// <summary>Holds a key and clicks: 1 makes a spawner, 2 a tilemap, 3 a zone.</summary>
        static void HoldAndClick(string key, float x, float y)
        {
            Type("down " + key, "frames 1");
            Click(x, y);
            Type("up " + key, "frames 1");
        }

        Zone[] Zones()
        {
            return Octopus.GetManager<ZoneManager>().zoneRoot.GetComponentsInChildren<Zone>(true);
        }

        Zone ZoneNamed(string name)
        {
            return Zones().Single(z => z.name == name);
        }

        /// <summary>
        /// What the level file keeps: the start and prologue zones, each zone with its settings, spawners (position,
        /// chance, configuration) and tilemaps (type, sort layer, position, grid, tiles), and the music layout.
        /// </summary>
        string Level()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("prologue " + modeManager.prologueZone.name + ", start " + modeManager.startZone.name);
            foreach (Zone zone in Zones())
            {
                text.AppendLine("zone " + zone.name + " at " + zone.transform.position + ": pattern " + zone.pattern + ", tags " + zone.musicTags + ", save room " + zone.isSaveRoom + ", cursed " + zone.isCursed + ", background " + zone.backgroundColor + ", shake " + zone.cameraShake);
                foreach (Spawner spawner in zone.GetComponentsInChildren<Spawner>(true))
                {
                    text.AppendLine("  spawner at " + spawner.transform.position + ", chance " + spawner.spawnChance + ": " + spawner.GetConfiguration(false).ToString().Replace("\n", "; "));
                }
                foreach (TilemapBuilder tilemap in zone.GetComponentsInChildren<TilemapBuilder>(true))
                {
                    TilemapGenerator generator = tilemap.GetComponent<TilemapGenerator>();
                    text.Append("  tilemap " + tilemap.prefab + " on " + tilemap.sortLayer + " at " + tilemap.transform.position + ", grid at " + generator.gridOffset.x + "," + generator.gridOffset.y + " of " + generator.gridSize.x + "x" + generator.gridSize.y + ":");
                    foreach (Uurnog.Tilemap layer in tilemap.GetComponents<Uurnog.Tilemap>())
                    {
                        text.Append(" " + new string(layer.tiles.Select(t => t ? '#' : '.').ToArray()));
                    }
                    text.AppendLine();
                }
            }
            MusicManager musicManager = Octopus.GetManager<MusicManager>();
            StringWriter layout = new StringWriter();
            new XmlSerializer(typeof(Layout), musicManager.GetRequiredSerializationTypes()).Serialize(layout, musicManager.GetLayout());
            text.Append(layout);
            return text.ToString();
        }

        static int StartPatterns(Layout layout)
        {
            return layout.nodes.OfType<Pattern>().Count(p => p.name == "Start");
        }

        // ---- Opening, saving and opening again ----------------------------------------------------------------

        [Fact]
        public void TheWorldOpensTheShippedLevelInBuildMode()
        {
            OpenWorld(ShippedLevel);

            Assert.Equal(ModeManager.Mode.Build, modeManager.GetMode());
            Assert.Equal(new[] { "Prologue", "Start" }, Zones().Select(z => z.name));
            Assert.Equal("Prologue", modeManager.prologueZone.name);
            Assert.Equal("Start", modeManager.startZone.name);
            Assert.Same(modeManager.startZone, modeManager.currentZone);
            foreach (Zone zone in Zones())
            {
                Assert.Equal("id=Player", zone.GetComponentsInChildren<Spawner>(true).Single().GetConfiguration(false).ToString().Trim());
                TilemapBuilder terrain = zone.GetComponentsInChildren<TilemapBuilder>(true).Single();
                Assert.Equal("Terrain", terrain.prefab);
                Assert.All(terrain.GetComponent<Uurnog.Tilemap>().tiles, Assert.True);
                Assert.NotEmpty(terrain.GetComponent<TilemapEndRelay>().GetStoredEndProduct().polygonColliders);
            }
            Assert.Equal(1, StartPatterns(Octopus.GetManager<MusicManager>().GetLayout()));
        }

        [Fact]
        public void ALevelEditedSavedAndOpenedAgainIsTheSame()
        {
            OpenWorld(levelFile);

            // In the start zone: a new spawner (a coin), one floor tile erased with the painter, and a new zone.
            HoldAndClick("Alpha1", 1f, 0f);
            Click(-8f, -4f);
            Click(5f, -3f);
            Type("press D", "frames 2", "down C", Mouse(0.5f, -2.5f), "press Mouse0", "frames 2", "up C", "press Return", "frames 2");
            Click(-8f, -4f);
            HoldAndClick("Alpha3", 3f, 3f);
            Click(-8f, -4f);
            string edited = Level();
            Assert.Contains("zone New 0", edited);
            Assert.Contains("id=Coin", edited);
            Assert.Contains("######.#####", edited);

            // Left Control and S save the level in Build mode.
            Type("down LeftControl", "press S", "frames 1", "up LeftControl", "frames 1");
            Assert.Contains("Generating level save data from scene.", log);

            OpenWorld(levelFile);

            Assert.Equal(edited, Level());
        }

        [Fact]
        public void TheSavedFileHoldsTheLevelTheLayoutAndATilemapEntryForEachTilemap()
        {
            OpenWorld(levelFile);
            HoldAndClick("Alpha2", 2f, 2f);
            Type("down LeftControl", "press S", "frames 1", "up LeftControl", "frames 1");

            using (ZipArchive zip = ZipFile.OpenRead(LevelPath(levelFile)))
            {
                Assert.Equal(new[] { "Level.xml", "Layout.xml", "0.tilemap", "1.tilemap", "2.tilemap" }, zip.Entries.Select(e => e.FullName));
            }
        }

        [Fact]
        public void AMissingLevelFileFailsToLoadOutsideANewGame()
        {
            OpenWorld("No Such Level.uurnog");

            Assert.Contains("File doesn't exist.", log);
            Assert.Contains(log, line => line.Contains("The level failed to load!"));
            Assert.Equal(ModeManager.Mode.None, modeManager.GetMode());
            Assert.Empty(Zones());
        }

        [Fact]
        public void AFileWithoutItsLayoutOpensAFreshLayoutWithOneStartPattern()
        {
            using (ZipArchive zip = ZipFile.Open(LevelPath(levelFile), ZipArchiveMode.Update))
            {
                zip.GetEntry("Layout.xml").Delete();
            }

            OpenWorld(levelFile);

            Assert.Equal(ModeManager.Mode.Build, modeManager.GetMode());
            Assert.Equal(new[] { "Prologue", "Start" }, Zones().Select(z => z.name));
            Layout layout = Octopus.GetManager<MusicManager>().GetLayout();
            Assert.Single(layout.nodes);
            Assert.Equal(1, StartPatterns(layout));
        }

        /// <summary>
        /// A tilemap entry that cannot be read (a wrong tag after the header) leaves its tilemap without a stored
        /// product, and the tilemap is remeshed from its tiles.
        /// </summary>
        [Fact]
        public void ADamagedTilemapEntryIsRebuiltFromItsTiles()
        {
            OpenWorld(ShippedLevel);
            Vector2[] intact = ZoneNamed("Prologue").GetComponentsInChildren<TilemapEndRelay>(true).Single().GetStoredEndProduct().polygonColliders.Single().array;

            using (ZipArchive zip = ZipFile.Open(LevelPath(levelFile), ZipArchiveMode.Update))
            {
                zip.GetEntry("0.tilemap").Delete();
                using (BinaryWriter writer = new BinaryWriter(zip.CreateEntry("0.tilemap").Open()))
                {
                    writer.Write("Tilemap End Product");
                    writer.Write("Damaged");
                }
            }

            OpenWorld(levelFile);

            Assert.Equal(ModeManager.Mode.Build, modeManager.GetMode());
            TilemapEndRelay relay = ZoneNamed("Prologue").GetComponentsInChildren<TilemapEndRelay>(true).Single();
            Assert.Equal(intact, relay.GetStoredEndProduct().polygonColliders.Single().array);
            Assert.Equal(1, relay.GetComponent<PolygonCollider2D>().pathCount);
        }

        [Fact]
        public void ANewGameStartsInThePrologueZoneWithThePlayer()
        {
            Host.Reset();
            Start.Scenes.Register();
            Host.LoadScene("Main Menu");
            Octopus.GetManager<InitializationManager>().preferenceSelector.GetPreferences().levelFile = levelFile;
            Type("frames 120", "press Submit", "frames 60", "press Submit", "frames 60", "press Submit");
            for (int frame = 0; frame < 600 && SceneManager.GetActiveScene().name != "World"; frame++)
            {
                Host.RunFrames(1);
            }
            modeManager = Octopus.GetManager<ModeManager>();
            Settle();

            Assert.Equal(InitializationManager.InitializationMode.NewGame, Octopus.GetManager<InitializationManager>().initializationMode);
            Assert.Equal(ModeManager.Mode.Play, modeManager.GetMode());
            Assert.Equal("Prologue", modeManager.currentZone.name);
            Player player = Octopus.GetManager<SingletonManager>().GetSingleton<Player>();
            Assert.NotNull(player);
            Assert.Same(modeManager.currentZone, player.GetComponentInParent<Zone>());
        }

        // ---- The spawner editor -------------------------------------------------------------------------------

        /// <summary>Selects the start zone's player spawner at (-2, 0) and opens the spawner editor on it.</summary>
        Spawner EditPlayerSpawner()
        {
            OpenWorld(ShippedLevel);
            Click(-2f, 0f);
            Type("press E", "frames 2");
            return modeManager.startZone.GetComponentsInChildren<Spawner>(true).Single();
        }

        [Fact]
        public void AParameterTypedInTheSpawnerEditorIsSavedToTheConfigurationOnOK()
        {
            Spawner spawner = EditPlayerSpawner();

            // The player's first parameter panel is its variation.
            Type("type Value 2");
            Assert.Equal(0, spawner.GetConfiguration(false).variation);
            Type("click OK", "frames 2");

            Assert.Equal(2, spawner.GetConfiguration(false).variation);
            Assert.False(Octopus.GetManager<BuilderManager>().IsExclusiveModeActive());
        }

        [Fact]
        public void AValueTheCopRefusesIsMarkedAndNotSaved()
        {
            Spawner spawner = EditPlayerSpawner();

            // The player has three variations.
            Type("type Value 3");
            Assert.True(Octopus.GetManager<ModalUtilityManager>().spawnerEditor.GetComponentInChildren<SpawnerIntPanel>().invalidIndicator.activeSelf);
            Type("click OK", "frames 2");

            Assert.Equal(0, spawner.GetConfiguration(false).variation);
        }

        /// <summary>
        /// Makes a spawner at (x, y) and gives it, in the spawner editor, the prefab of a category button and prefab
        /// button and the typed values ("Value#K TEXT"); then clicks empty space, so nothing stays selected.
        /// </summary>
        static void Place(float x, float y, int category, int prefab, params string[] values)
        {
            HoldAndClick("Alpha1", x, y);
            Type("press E", "frames 2", "click Category " + category, "frames 1", "click Prefab " + prefab, "frames 1");
            Type(values.Select(v => "type " + v).ToArray());
            Type("click OK", "frames 2");
            Click(-8f, -4f);
        }

        /// <summary>Erases the start zone's floor tiles under the player's spawner with the painter.</summary>
        static void EraseFloorUnderThePlayer()
        {
            Click(5f, -3f);
            Type("press D", "frames 2", "down C", Mouse(-2.5f, -2.5f), "press Mouse0", "frames 1", Mouse(-1.5f, -2.5f), "press Mouse0", "frames 1", "up C", "press Return", "frames 2");
            Click(-8f, -4f);
        }

        [Fact]
        public void ABorderPlacedUnderTheZoneKillsAFallingPlayer()
        {
            OpenWorld(ShippedLevel);
            // Markers (category 7): a Border, of side 0 (bottom).
            Place(0f, -4f, 7, 0);
            EraseFloorUnderThePlayer();
            Play();
            Player player = Octopus.GetManager<SingletonManager>().GetSingleton<Player>();

            Host.RunFrames(120);

            // Fallen two units below the border, the player is destroyed by fall damage and the zone starts again.
            Assert.True(player == null);
            Assert.True(modeManager.IsChangingModeOrExiting());
        }

        [Fact]
        public void AWinPlaysTheCutsceneOfItsControllerAndReturnsToTheEditor()
        {
            OpenWorld(ShippedLevel);
            // Doors (category 3): a Win Teleporter playing "End" and a Win Computer with an empty win list; Markers
            // (category 7): a Cutscene Controller of "End" lasting 2 seconds.
            Place(1f, -1f, 3, 6, "Value#1 End");
            Place(4f, -1f, 3, 7);
            Place(0f, 1f, 7, 2, "Value#4 2", "Value#5 End");
            Play();

            // The player walks into the teleporter, which takes it in and plays the cutscene.
            Type("down RightArrow", "frames 25", "up RightArrow", "frames 120");
            for (int frame = 0; frame < 600 && modeManager.GetCameraMode() != ModeManager.CameraMode.Cutscene; frame++)
            {
                Host.RunFrames(1);
            }
            Assert.Equal("End", modeManager.GetCutscene());
            Assert.Equal(ModeManager.Mode.Play, modeManager.GetMode());

            for (int frame = 0; frame < 600 && modeManager.GetMode() == ModeManager.Mode.Play; frame++)
            {
                Host.RunFrames(1);
            }
            Settle();
            Assert.Equal(ModeManager.Mode.Build, modeManager.GetMode());
            Assert.DoesNotContain("No appropriate Cutscene Controller found!", log);
        }

        [Fact]
        public void AWinWhoseCutsceneHasNoControllerReturnsToTheEditor()
        {
            OpenWorld(ShippedLevel);
            // The teleporter plays "End", and no Cutscene Controller of "End" is placed.
            Place(1f, -1f, 3, 6, "Value#1 End");
            Place(4f, -1f, 3, 7);
            Play();

            Type("down RightArrow", "frames 25", "up RightArrow", "frames 120");
            for (int frame = 0; frame < 1200 && modeManager.GetMode() != ModeManager.Mode.Build; frame++)
            {
                Host.RunFrames(1);
            }
            Assert.Contains("No appropriate Cutscene Controller found!", log);
            Assert.Equal(ModeManager.Mode.Build, modeManager.GetMode());
        }

        [Fact]
        public void TwoDoorsGivenOneCodeLeadToEachOther()
        {
            OpenWorld(ShippedLevel);
            // Doors (category 3): a Regular Door at the player's spawner in the start zone, and one in the prologue
            // zone (entered with D on its indicator), both with the code "A".
            Place(-2f, -1f, 3, 0, "Value#6 A");
            Click(0f, 0f);
            Type("press D", "frames 2");
            Click(-8f, -4f);
            Place(3f, -1f, 3, 0, "Value#6 A");
            Click(-3f, 3f);
            Type("press D", "frames 2");
            Click(-8f, -4f);
            Play();
            Host.RunFrames(120);

            Type("press Return");
            Host.RunFrames(200);

            Assert.Equal("Prologue", modeManager.currentZone.name);
            Player player = Octopus.GetManager<SingletonManager>().GetSingleton<Player>();
            Assert.Equal(3f, player.transform.position.x, 1);
        }

        [Fact]
        public void ALockedDoorInASaveRoomIsUnlockedInPlay()
        {
            OpenWorld(ShippedLevel);
            // Doors (category 3): a Lockable Door, locked, in the start zone, made a save room in the zone editor.
            Place(1f, -1f, 3, 1, "Value#2 1");
            Click(-3f, 3f);
            Type("press E", "frames 2", "click Save Room", "frames 1", "click OK", "frames 2");
            Click(-8f, -4f);
            Assert.True(modeManager.currentZone.isSaveRoom);
            Play();
            Host.RunFrames(5);

            LockableDoor door = UnityEngine.Object.FindObjectsOfType<LockableDoor>().Single();
            Assert.False(door.IsLocked());
        }

        // ---- The tilemap tools -------------------------------------------------------------------------------

        static bool[][] Layers(TilemapBuilder tilemap)
        {
            return tilemap.GetComponents<Uurnog.Tilemap>().Select(l => l.tiles).ToArray();
        }

        [Fact]
        public void FPaintsTheFillLayerOfATerrainAndLeavesItsShapeAndCollider()
        {
            OpenWorld(ShippedLevel);
            TilemapBuilder terrain = modeManager.startZone.GetComponentsInChildren<TilemapBuilder>(true).Single();
            Vector2[] collider = terrain.GetComponent<TilemapEndRelay>().GetStoredEndProduct().polygonColliders.Single().array;
            Click(5f, -3f);

            Type("press F", "frames 2", "down X", Mouse(-5.5f, -2.5f), "press Mouse0", "frames 1", "up X", "press Return", "frames 2");

            Assert.Equal("#...........", new string(Layers(terrain)[1].Select(t => t ? '#' : '.').ToArray()));
            Assert.All(Layers(terrain)[0], Assert.True);
            Assert.Equal(collider, terrain.GetComponent<TilemapEndRelay>().GetStoredEndProduct().polygonColliders.Single().array);
            Assert.False(Octopus.GetManager<BuilderManager>().IsExclusiveModeActive());
        }

        [Fact]
        public void ATerrainChangedToWindKeepsItsTiles()
        {
            OpenWorld(ShippedLevel);
            bool[][] tiles = Layers(modeManager.startZone.GetComponentsInChildren<TilemapBuilder>(true).Single());
            Click(5f, -3f);

            // E opens the tilemap type dialog on the Terrain's category; Back shows the categories, Effects is the second.
            Type("press E", "frames 2", "click Back", "frames 1", "click Category 1", "frames 1", "click Tilemap 0", "frames 1", "click OK", "frames 2");

            TilemapBuilder wind = modeManager.startZone.GetComponentsInChildren<TilemapBuilder>(true).Single();
            Assert.IsType<Wind>(wind);
            Assert.Equal(tiles, Layers(wind));
            Assert.False(Octopus.GetManager<BuilderManager>().IsExclusiveModeActive());
        }

        // ---- Bodies on the level's tilemap --------------------------------------------------------------------

        /// <summary>Play mode in the start zone: the player's spawner stands at (-2, 0), the floor's top at y = -2.</summary>
        void Play()
        {
            Type("press F1");
            Host.RunFrames(1);
            Settle();
            Assert.Equal(ModeManager.Mode.Play, modeManager.GetMode());
        }

        [Fact]
        public void ThePlayerFallsOntoTheTilemapAndComesToRestOnIt()
        {
            OpenWorld(ShippedLevel);
            Play();
            Player player = Octopus.GetManager<SingletonManager>().GetSingleton<Player>();
            BoxCollider2D body = player.GetComponentsInChildren<BoxCollider2D>().Single(c => c.name == "Regular Collider");
            TilemapEndRelay floor = modeManager.currentZone.GetComponentsInChildren<TilemapEndRelay>(true).Single();
            float top = floor.transform.position.y + floor.GetComponent<PolygonCollider2D>().offset.y + floor.GetStoredEndProduct().polygonColliders.Single().array.Max(p => p.y);

            Host.RunFrames(120);
            Vector2 rested = player.rigidbody2D.position;
            Host.RunFrames(60);

            Assert.Equal(rested, player.rigidbody2D.position);
            Assert.Equal(0f, player.rigidbody2D.velocity.y, 3);
            Assert.True(player.GetComponent<GroundController>().IsGrounded());
            Assert.Equal(top, body.transform.position.y + body.offset.y - body.size.y / 2f, 3);
        }

        [Fact]
        public void ThePlayersPickupDetectorReportsACoinLyingBesideIt()
        {
            OpenWorld(ShippedLevel);
            HoldAndClick("Alpha1", -1f, -1f);
            Play();
            Host.RunFrames(120);

            Player player = Octopus.GetManager<SingletonManager>().GetSingleton<Player>();
            Coin coin = modeManager.currentZone.GetComponentInChildren<Coin>();
            Assert.NotNull(coin);
            Assert.Contains(coin, player.pickupDetector.GetPickupables());
        }
    }
}
