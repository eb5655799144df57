/*
 * Each test rebuilds the World scene from scratch and switches it into Play mode before acting.
 * The constructor resets the host, gives the test a fresh data folder, loads World and waits for
 * loading to end. It then presses F1 and waits again, checks the mode is Play and keeps the
 * current zone. Tests create objects by parsing a configuration string through the Spawn helper,
 * and build solid ground with Ground, then run frames and assert. Errors and exceptions logged
 * from setup to Dispose go into problems; setup's own are cleared, so tests that assert problems
 * empty check only their own frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DravaVia;
using Gadgets;
using QuataTor;
using UnityEngine;
using Uurnog;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The World's spawnables and tilemaps, in Play mode of the World scene as the start builds it: objects come
    /// from configurations through SpawnableBase.Spawn, and tilemaps from the tilemap list through TilemapBuilder.
    /// </summary>
    public class SpawnableTests : IDisposable
    {
        readonly ModeManager modeManager;
        readonly Zone zone;
        /// <summary>
        /// Holds each error or exception message with its stack trace; warnings and plain logs
        /// never land here.
        /// </summary>
        readonly List<string> problems = new List<string>();
        /// <summary>
        /// Kept in a field so Dispose removes the same delegate instance; unsubscribing a new
        /// lambda would leave this one attached.
        /// </summary>
        readonly Application.LogCallback logged;

        public SpawnableTests()
        {
            Host.Reset();
            Start.Scenes.Register();
            // A new Guid folder per test instance keeps files written by one test out of another's
            // data path.
            string data = Path.Combine(Path.GetTempPath(), "SpawnableTests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(data);
            Host.SetDataPath(data);
            logged = (text, trace, type) =>
            {
                if (type == LogType.Exception || type == LogType.Error)
                    problems.Add(text + "\n" + trace);
            };
            Application.logMessageReceived += logged;
            Host.LoadScene("World");
            modeManager = Octopus.GetManager<ModeManager>();
            Settle();
            Host.Execute("press F1");
            // One frame lets the F1 press start the mode change; otherwise Settle could see the
            // still-settled Build mode and return at once.
            Host.RunFrames(1);
            Settle();
            Assert.Equal(ModeManager.Mode.Play, modeManager.GetMode());
            zone = modeManager.currentZone;
            // Anything logged while loading or switching modes is dropped here.
            problems.Clear();
        }

        public void Dispose()
        {
            Application.logMessageReceived -= logged;
        }

        /// <summary>
        /// Waits while the mode is None or changing, capped at 600 frames, then runs one more
        /// frame. It does not assert, so a switch that never finishes shows up as the Play check in
        /// the constructor failing.
        /// </summary>
        void Settle()
        {
            for (int frame = 0; frame < 600 && (modeManager.GetMode() == ModeManager.Mode.None || modeManager.IsChangingModeOrExiting()); frame++)
            {
                Host.RunFrames(1);
            }
            Host.RunFrames(1);
        }

        SpawnableBase Spawn(string configuration, Vector2 position)
        {
            // The result can be null, as when a second player is refused.
            return SpawnableBase.Spawn(Configuration.StringToConfiguration(configuration), zone, position);
        }

        /// <summary>A strip of solid terrain tiles (the shape layer), painted and remeshed as the painter's Enter does.</summary>
        internal static TilemapBuilder Ground(Zone zone, Vector2 position, int width, int height)
        {
            TilemapBuilder prefab = Octopus.GetManager<TilemapManager>().GetTilemapInfoByPrefabID("Terrain").prefab;
            TilemapBuilder ground = TilemapBuilder.Create(prefab, zone, position, false);
            // The grid size is set first so each Tilemap layer resizes its tile array to width ×
            // height before tiles are written.
            TilemapGenerator generator = ground.GetComponent<TilemapGenerator>();
            generator.gridSize = new IntVector2(width, height);
            foreach (Uurnog.Tilemap layer in ground.GetComponents<Uurnog.Tilemap>())
                layer.ResizeTilesArrayIfRequired(generator);
            // Only the first Tilemap component, the shape layer, is filled, every cell set solid.
            Uurnog.Tilemap tiles = ground.GetComponent<Uurnog.Tilemap>();
            for (int i = 0; i < tiles.tiles.Length; i++)
                tiles.tiles[i] = true;
            // Remesh turns the painted tiles into the mesh and collider the tests then inspect.
            ground.GetComponent<MeshSystem>().Remesh();
            return ground;
        }

        [Fact]
        public void AnObjectSpawnsFromAConfigurationThroughTheShortFormOfSpawn()
        {
            // "v=1" sets variation 1, read back below; 30 frames with no ground under it must
            // lower its y.
            SpawnableBase coin = Spawn("id=Coin\nv=1", new Vector2(0f, 20f));

            Assert.IsType<Coin>(coin);
            Assert.Same(zone.spawnablesRoot, coin.transform.parent);
            Assert.Contains(coin, zone.GetSpawnablesByType(typeof(PickupableBase)));
            Assert.Equal(1, coin.GetConfiguration().variation);
            Host.RunFrames(30);
            Assert.True(coin.transform.position.y < 20f, "the coin falls");
            Assert.Empty(problems);
        }

        [Fact]
        public void PaintedTilesBecomeTheTilemapsMeshAndTheGroundItemsRestOn()
        {
            TilemapBuilder ground = Ground(zone, new Vector2(-5f, 0f), 10, 2);

            Mesh mesh = ground.GetComponent<MeshFilter>().sharedMesh;
            Assert.True(mesh.vertexCount > 0);
            // Mesh bounds are local: a 10 × 2 grid is centred on (5, 1) whatever the ground's
            // position.
            Assert.Equal(new Vector3(5f, 1f, 0f), mesh.bounds.center);
            // A solid rectangle of tiles gives one collider outline.
            Assert.Equal(1, ground.GetComponent<PolygonCollider2D>().pathCount);

            SpawnableBase coin = Spawn("id=Coin", new Vector2(0f, 4f));
            Host.RunFrames(120);
            Assert.True(((Coin)coin).IsGrounded());
            // The ground placed at y 0 with height 2 tops out at y 2, so a resting coin sits a
            // little above that.
            Assert.InRange(coin.transform.position.y, 2.2f, 2.7f);
            Assert.Empty(problems);
        }

        [Fact]
        public void ARegularDoorLetsOutANonsenseCharacterWhenThePlayerPassesInRange()
        {
            Ground(zone, new Vector2(-15f, -2f), 30, 2);
            // The player is a singleton, so one is spawned only if the level has none; it is then
            // moved to x −9, left of the door, onto ground whose top is at y 0.
            if (Octopus.GetManager<SingletonManager>().GetSingleton<Player>() == null)
                Spawn("id=Player", new Vector2(-9f, 1f));
            Player player = Octopus.GetManager<SingletonManager>().GetSingleton<Player>();
            player.transform.position = new Vector2(-9f, 0.7f);

            Spawn("id=Regular Door\nfB=1", new Vector2(0f, 1f));
            Host.RunFrames(20);

            Assert.Single(zone.GetSpawnablesByType(typeof(NonsenseCharacter)));
            Assert.Empty(problems);
        }

        [Fact]
        public void ASecondPlayerIsRefusedWhileTheFirstLives()
        {
            Ground(zone, new Vector2(-10f, -2f), 20, 2);
            if (Octopus.GetManager<SingletonManager>().GetSingleton<Player>() == null)
                Assert.NotNull(Spawn("id=Player", new Vector2(0f, 1f)));
            Player first = Octopus.GetManager<SingletonManager>().GetSingleton<Player>();

            // While the first player lives, Spawn returns null instead of a second one.
            Assert.Null(Spawn("id=Player", new Vector2(3f, 1f)));

            first.Despawn(false);
            // A frame after despawning frees the singleton slot, so the next spawn succeeds.
            Host.RunFrames(1);
            Assert.IsType<Player>(Spawn("id=Player", new Vector2(3f, 1f)));
        }

        [Fact]
        public void TwoBlarghsSideBySideTalkToEachOther()
        {
            // A spawner gives each configuration a hash from its place; the hash picks the cube's voice.
            TalkableBase a = (TalkableBase)Spawn("id=Blargh\nh=1", new Vector2(2f, 1f));
            TalkableBase b = (TalkableBase)Spawn("id=Blargh\nh=2", new Vector2(3f, 1f));
            // Stops as soon as either cube has a talk voice, or after 7200 frames.
            for (int frame = 0; frame < 7200 && a.talkVoice == null && b.talkVoice == null; frame++)
                Host.RunFrames(1);

            Assert.Contains(b, a.GetConnected());
            // Either cube may be the one speaking.
            TalkVoice voice = a.talkVoice ?? b.talkVoice;
            Assert.NotNull(voice);
            Assert.True(voice.GetComponent<AudioSource>().isPlaying);
            Assert.Empty(problems);
        }

        [Fact]
        public void ALeashedPlayerStandingStillStaysWhereTheyStand()
        {
            // The start's level: the player stands on its floor, picks up the dog in front and uses it (the leash).
            Player player = Octopus.GetManager<SingletonManager>().GetSingleton<Player>();
            Doggy doggy = (Doggy)Spawn("id=Doggy", (Vector2)player.transform.position + new Vector2(0.9f, 0f));
            // The dog gets 60 frames to land before the player picks it up.
            Host.RunFrames(60);
            player.PickUp();
            Host.RunFrames(30);
            doggy.Use();
            Host.RunFrames(1);
            // Recorded one frame after the leash is used; over the next 180 frames the player may
            // drift at most 0.05.
            Vector2 standing = player.transform.position;

            Host.RunFrames(180);

            Assert.True(player.IsLeashAttached());
            Assert.InRange(Vector2.Distance(standing, player.transform.position), 0f, 0.05f);
            Assert.Empty(problems);
        }

        [Fact]
        public void ABlastPushesAwayTheItemsAroundIt()
        {
            Ground(zone, new Vector2(-10f, -2f), 20, 2);
            SpawnableBase coin = Spawn("id=Coin", new Vector2(1f, 0.5f));
            PickupableBase bomb = (PickupableBase)Spawn("id=Remote Bomb", new Vector2(0f, 0.5f));
            Host.RunFrames(60);

            // Using the bomb detonates it; two frames later it is destroyed, which Unity's bool
            // conversion reports as false.
            bomb.Use();
            Host.RunFrames(2);

            Assert.False(bomb);
            // The coin, right of the bomb, must be thrown right and upward, both velocity parts
            // above 1.
            Assert.True(coin.rigidbody2D.velocity.x > 1f && coin.rigidbody2D.velocity.y > 1f);
        }

        [Fact]
        public void AnAltarGivenItsSacrificesBreaksTheBlocksOfItsGroup()
        {
            // On the start zone's floor (top at y = -2), away from the player at x = -2.
            SpawnableBase altar = Spawn("id=Sacrificial Altar\nv=1\nsA=A", new Vector2(2f, -1.5f));
            SpawnableBase linked = Spawn("id=Sacrificial Block\nsA=A", new Vector2(4f, -1.5f));
            SpawnableBase other = Spawn("id=Sacrificial Block\nsA=B", new Vector2(5f, -1.5f));
            Spawn("id=Blargh", new Vector2(2f, -0.5f));

            // The creature on the altar is its one sacrifice; the blocks of its group then break on the beats.
            for (int frame = 0; frame < 1200 && linked != null; frame++)
                Host.RunFrames(1);

            Assert.Empty(problems);
            // Spawned with variation 1, the altar reads 0 after its sacrifice.
            Assert.Equal(0, altar.GetConfiguration().variation);
            Assert.True(linked == null);
            // The group B block is outside the altar's group and must survive.
            Assert.False(other == null);
        }

        [Fact]
        public void ARayEmitterLinkedToAButtonIsOnOnlyWhileThePlayerStandsOnIt()
        {
            // On the start zone's floor, right of the player at x = -2: a button of group A, and a ray emitter of
            // that group needing one pressed button, inverted (fB 1: on only while pressed).
            PressureButton button = (PressureButton)Spawn("id=Pressure Button\nsA=A", new Vector2(0f, -1.5f));
            RayEmitter ray = (RayEmitter)Spawn("id=Ray Emitter\nfA=1\nfB=1\nsA=A", new Vector2(5f, -1.5f));
            // The ray's state is a private field, read by reflection.
            var rayIsEnabled = typeof(RayEmitter).GetField("rayIsEnabled", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Host.RunFrames(10);
            // With nobody on the button, the inverted emitter stays off.
            Assert.False((bool)rayIsEnabled.GetValue(ray));

            Host.Execute("down RightArrow");
            // Holding the right arrow walks the player from x −2 toward the button at x 0 until
            // the button's floatA reads 1, for at most 120 frames; the test treats that value as
            // pressed.
            for (int frame = 0; frame < 120 && button.GetConfiguration().floatA != 1f; frame++)
                Host.RunFrames(1);
            Host.Execute("up RightArrow");
            // The key is released with the player still on the button, so the ray must be on.
            Host.RunFrames(2);

            Assert.True((bool)rayIsEnabled.GetValue(ray));
            Assert.Empty(problems);
        }

        [Fact]
        public void AComputerWithNoButtonsPlaysItsMinigameAndRemovesItWhenTurnedOff()
        {
            SpawnableBase computer = Spawn("id=Computer", new Vector2(2f, -1.5f));
            Host.RunFrames(2);
            // The minigame's game object is found under the computer while it is active.
            GameObject game = computer.GetComponentInChildren<DungeonDangerously.Game>().gameObject;

            computer.gameObject.SetActive(false);
            Host.RunFrames(1);

            // Unity's null check is true once the minigame object has been destroyed.
            Assert.True(game == null, "the minigame is gone with its terminal off");
            Assert.Empty(problems);
        }

        [Fact]
        public void AGunModuleRefusesADOfZeroAndFiresBulletsThatFly()
        {
            Spawn("id=The Uurnog", new Vector2(6f, -1f));
            SpawnableBase gun = Spawn("id=Uurnog Gun Module\nfA=3\nfD=0.5", new Vector2(3f, -1.5f));
            // D is the bullet's toLerp, which the bullet divides by.
            Assert.False(gun.GetConfiguration().spawnableInfo.configurationCop.IsValidFloatD(0f));

            Bullet bullet = null;
            for (int frame = 0; frame < 300 && bullet == null; frame++)
            {
                Host.RunFrames(1);
                // Polls the scene each frame for the first bullet, up to 300 frames; if none
                // appears, the next line throws.
                bullet = UnityEngine.Object.FindObjectOfType<Bullet>();
            }
            Vector2 start = bullet.transform.position;
            Host.RunFrames(2);

            Assert.False(float.IsNaN(start.x) || float.IsNaN(start.y));
            // A bullet destroyed within the two frames also passes.
            Assert.True(bullet == null || (Vector2)bullet.transform.position != start, "the bullet flies");
            Assert.Empty(problems);
        }
    }
}
