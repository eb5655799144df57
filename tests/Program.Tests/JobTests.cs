/*
 * Tests drive the game's subsystems headlessly through the Host driver, which resets state, loads
 * scenes, runs frames and executes typed commands. The subsystems are pixel and contour geometry,
 * a modifier-based mesh system, a block colorizer, input managers, a scheduled audio voice, a
 * dungeon minigame, a cannon's timed state machine, and polygon shrinking. Logged captures log
 * text around an action, and Managers builds a woken manager object for the input and minigame
 * tests. SignedArea and TriangleArea turn generated geometry into signed areas, so the tests can
 * check orientation as well as size. Tests that build game objects or run frames first call
 * Host.Reset, either directly or through Managers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Gadgets;
using Uurnog;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Fully transparent black. The tests use it for empty pixels, and no geometry of this
        /// colour appears in the meshes they check.
        /// </summary>
        static readonly Color32 Clear = new Color32(0, 0, 0, 0);

        /// <summary>
        /// Returns only the message text of each log entry, with no stack trace or type. The
        /// handler is removed in finally, so an action that throws does not leave it attached to
        /// later tests.
        /// </summary>
        static List<string> Logged(Action action)
        {
            var logs = new List<string>();
            Application.LogCallback handler = (text, trace, type) => logs.Add(text);
            Application.logMessageReceived += handler;
            try { action(); }
            finally { Application.logMessageReceived -= handler; }
            return logs;
        }

        // The managers the boot scene holds for input and the minigame, under one Octopus that wakes them
        // (OnAwake) when it is switched on, as at a scene load. Settings come from the preferences' defaults
        // (the data folder holds no settings file).
        static GameObject Managers()
        {
            Host.Reset();
            Start.Scenes.Register();
            // The temp data folder holds no settings file, which is why settings fall back to the
            // defaults.
            Host.SetDataPath(Path.Combine(Path.GetTempPath(), "JobTests"));
            var selector = ScriptableObject.CreateInstance<PreferenceSelector>();
            // Reflection writes the selector's non-public defaultModule field. If that field is
            // renamed, GetField returns null and SetValue throws a NullReferenceException.
            typeof(PreferenceSelector).GetField("defaultModule", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(selector, ScriptableObject.CreateInstance<PreferencesModule>());
            var root = new GameObject("Octopus");
            // The root stays inactive while components are added. Unity does not run Awake on
            // inactive objects, so every reference below must be assigned before SetActive(true)
            // at the end.
            root.SetActive(false);
            root.AddComponent<DravaVia.Octopus>();
            var go = Start.SceneKit.Child("Managers", root.transform, typeof(UpdateManager), typeof(UpdateManagerFirst),
                typeof(UpdateManagerLast), typeof(SettingsManager), typeof(LocalizationManager), typeof(InitializationManager),
                typeof(FunctionInputManager), typeof(DebugFeedManager), typeof(PlayerInputManagerDefault),
                typeof(HumanInputManagerDefault), typeof(GeneralInputManagerDefault));
            var update = go.GetComponent<UpdateManager>();
            // The UpdateManager is linked to its first and last phase siblings. The input test
            // later hooks last.onUpdate.
            update.first = go.GetComponent<UpdateManagerFirst>();
            update.last = go.GetComponent<UpdateManagerLast>();
            go.GetComponent<SettingsManager>().audioMixer = new UnityEngine.Audio.AudioMixer();
            go.GetComponent<SettingsManager>().preferenceSelector = selector;
            go.GetComponent<LocalizationManager>().spreadsheet = new TextAsset("");
            go.GetComponent<InitializationManager>().preferenceSelector = selector;
            go.GetComponent<InitializationManager>().gameVersion = "";
            var feed = go.GetComponent<DebugFeedManager>();
            feed.preferencecSelector = selector;
            // Five entries, all default (0, 0, 0, 0).
            feed.typeColors = new Color32[5];
            feed.feedText = Start.SceneKit.Text("Feed", root.transform);
            feed.fpsInfo = Start.SceneKit.Text("Fps", root.transform);
            root.SetActive(true);
            return go;
        }

        /// <summary>
        /// Unity's Vector3 == is approximate: it is true when the difference's squared length is
        /// under 1e-10. Vector2 arguments convert implicitly with z = 0.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) => Assert.True(expected == actual, expected + " != " + actual);

        /// <summary>
        /// Shoelace formula. The modulo closes the polygon back to its first point. For the unit
        /// square (0,0),(1,0),(1,1),(0,1), the terms are 0 + 1 + 1 + 0 = 2, which halves to +1;
        /// counter-clockwise is positive.
        /// </summary>
        static float SignedArea(IList<Vector2> p)
        {
            float area = 0;
            for (int i = 0; i < p.Count; i++)
                area += p[i].x * p[(i + 1) % p.Count].y - p[(i + 1) % p.Count].x * p[i].y;
            return area / 2;
        }

        // Signed area of the triangles whose corners carry the colour (negative = clockwise with y up).
        static float TriangleArea(ListMesh mesh, Color color)
        {
            // Reads only submesh 0. Each index triple is one triangle, and the first corner's
            // colour decides whether it counts.
            var indices = mesh.submeshes[0].indices;
            float area = 0;
            for (int i = 0; i < indices.Count; i += 3)
                if (mesh.colors[indices[i]] == color)
                    area += SignedArea(new Vector2[] { mesh.vertices[indices[i]], mesh.vertices[indices[i + 1]], mesh.vertices[indices[i + 2]] });
            return area;
        }

        [Fact]
        public void PixelImageBecomesAColouredMeshWithItsHoles()
        {
            // 4x4: a red ring around a 2x2 hole holding one green pixel and three clear ones.
            Color32 r = Color.red, g = Color.green, o = Clear;
            var pixels = new[] { r, r, r, r,  r, g, o, r,  r, o, o, r,  r, r, r, r };

            // A 4x4 image at cell size 0.5 gives each pixel an area of 0.25. The 12 red pixels
            // give -3 and the green pixel gives -0.25; the negative sign means clockwise
            // triangles.
            ListMesh mesh = TeldaBex.PixelMesh.Generate(pixels, 4, 4, Vector2.zero, new Vector2(0.5f, 0.5f));

            Assert.Equal(-12 * 0.25f, TriangleArea(mesh, Color.red), 3);
            Assert.Equal(-1 * 0.25f, TriangleArea(mesh, Color.green), 3);
            // Vertex colours are only red or green, so clear pixels produce no geometry.
            Assert.All(mesh.colors, c => Assert.True(c == Color.red || c == Color.green));
            Assert.All(mesh.normals, n => Assert.Equal(Vector3.back, n));

            // 2x2 blocks: three blue pixels and a clear one make one diagonal half of the cell.
            Color32 b = Color.blue;
            // x runs from 2 to 4, so the mesh is a 2x2 square starting at x = 2. The blue triangle
            // covers half of it, giving area -2.
            mesh = TeldaBex.PixelMesh.Generate2X(new[] { b, b, b, o }, 2, 2, new Vector2(1, 0), new Vector2(2, 2));

            Assert.Equal(-2f, TriangleArea(mesh, Color.blue), 3);
            // Both extents are compared in one array, so a failure shows the minimum and maximum
            // together.
            Assert.Equal(new[] { 2f, 4f }, new[] { mesh.vertices.Min(v => v.x), mesh.vertices.Max(v => v.x) });
        }

        [Fact]
        public void ContoursForCollidersKeepTilesThatTouchAtACornerApart()
        {
            // 4x4 tiles: a 3x3 ring with a hole, and one tile touching the ring's top-right corner.
            Color32 w = Color.white, o = Clear;
            // Row by row. In the joined case, the lone white pixel at the end touches the ring
            // only at a corner.
            var image = new[] { w, w, w, o,  w, o, w, o,  w, w, w, o,  o, o, o, w };
            // Each contour is a flat float array of x,y pairs. The pairs become points, their
            // signed areas are taken, and the areas are sorted ascending. The [w] lookup keeps the
            // white contours only.
            float[] Areas(bool neverJoinSharedVertices) => TeldaBex.ContourGenerator
                .Generate(TeldaBex.SegmentGenerator.Generate(image, 4, 4), 0f, 255, neverJoinSharedVertices)[w]
                .Select(c => SignedArea(Enumerable.Range(0, c.Length / 2).Select(i => new Vector2(c[i * 2], c[i * 2 + 1])).ToList()))
                .OrderBy(a => a).ToArray();

            // As TilemapEndRelay asks: outer outlines counter-clockwise, the hole clockwise, corner tile separate.
            Assert.Equal(new[] { -1f, 1f, 9f }, Areas(true));
            // Joining at shared vertices merges the corner tile into the ring's outline.
            Assert.Equal(new[] { -1f, 10f }, Areas(false));
        }

        [Fact]
        public void MeshSystemRebuildsARoundedCubeThroughItsModifiers()
        {
            // Remesh runs twice so the test can check that the second build reuses the same Mesh
            // instance rather than replacing it.
            Host.Reset();
            var go = new GameObject("Box");
            var system = go.AddComponent<QuataTor.MeshSystem>();
            var cube = go.AddComponent<QuataTorComponents.RoundedCube>();
            cube.size = new Vector3(2, 2, 2);
            var trs = go.AddComponent<QuataTorComponents.TRSModifier>();
            trs.position = new Vector3(5, 0, 0);
            trs.scale = new Vector3(2, 1, 1);

            system.Remesh();
            Mesh mesh = system.mesh;
            system.Remesh();

            Assert.Same(mesh, system.mesh);
            Near(new Vector3(5, 0, 0), mesh.bounds.center);
            // The 2x2x2 cube with x scaled by 2 has size (4, 2, 2), and the translation puts its
            // centre at (5, 0, 0).
            Near(new Vector3(4, 2, 2), mesh.bounds.size);
            Assert.Equal(mesh.vertices.Length, mesh.normals.Length);
            // A disabled modifier is skipped on the next Remesh, so the centre returns to the
            // origin.
            trs.enabled = false;
            system.Remesh();
            Near(Vector3.zero, mesh.bounds.center);

            cube.iterations = 1;
            // A method group converts to Action. With iterations below 2, the error is logged and
            // the mesh is left with no vertices.
            Assert.Contains("Iterations must be 2 or more", Logged(system.Remesh));
            Assert.Empty(mesh.vertices);
        }

        [Fact]
        public void RandomPixelOver2xColoursWhole2x2BlocksOrRefusesOddSizes()
        {
            Host.Reset();
            var colorizer = new GameObject("Colorizer").AddComponent<BelroTix.RandomPixelOver2x>();
            // Six pixels. Width 3 gives height 2 and is rejected on width; width 2 gives height 3
            // and is rejected on height. Each case logs exactly one message and leaves the pixels
            // unchanged.
            var odd = Enumerable.Repeat(Color.white, 6).ToArray();

            Assert.Equal(new[] { "Invalid Width!" }, Logged(() => colorizer.Colorize(odd, 3)));
            Assert.Equal(new[] { "Invalid Height!" }, Logged(() => colorizer.Colorize(odd, 2)));
            Assert.All(odd, c => Assert.Equal(Color.white, c));

            var pixels = Enumerable.Repeat(Color.white, 16).ToArray();
            colorizer.Colorize(pixels, 4);
            // Steps over the four 2x2 blocks of a 4x4 image. Indices are row-major (x + y * 4), so
            // offsets 1, 4 and 5 are the right, lower and diagonal neighbours of each block's
            // first pixel.
            for (int by = 0; by < 4; by += 2)
                for (int bx = 0; bx < 4; bx += 2)
                {
                    Color block = pixels[bx + by * 4];
                    Assert.Contains(block, new[] { Color.red, Color.green, Color.blue });
                    Assert.All(new[] { 1, 4, 5 }, d => Assert.Equal(block, pixels[bx + by * 4 + d]));
                }
        }

        [Fact]
        public void HumanInputReadsTheKeyboardAndMenuInputReadsTypedActions()
        {
            GameObject managers = Managers();
            var human = managers.GetComponent<HumanInputManagerDefault>();
            var general = managers.GetComponent<GeneralInputManagerDefault>();
            var seen = new List<string>();
            // One frame first, so the handler sees frames numbered from 2.
            Host.RunFrames(1);
            // Read inside the update phase, as the player's scripts do.
            managers.GetComponent<UpdateManager>().last.onUpdate += () =>
            {
                if (human.PressedJump()) seen.Add("jump " + Time.frameCount);
                if (general.PressedSubmit()) seen.Add("submit " + Time.frameCount);
            };

            // A press is seen in exactly one frame: Space gives jump on frame 2 and no submit,
            // Submit gives submit on frame 4, and Jump gives nothing.
            Host.Execute("press Space");
            Host.RunFrames(2);
            Host.Execute("press Submit");
            Host.RunFrames(2);
            // With no gamepad the human plays on the keyboard, so the gamepad action Jump is not read.
            Host.Execute("press Jump");
            Host.RunFrames(2);

            Assert.Equal(new[] { "jump 2", "submit 4" }, seen);
        }

        [Fact]
        public void ScheduledBleepStartsAtItsDspTime()
        {
            Host.Reset();
            var go = new GameObject("Bleep Voice");
            // Inactive while the AudioSource is added and evaluateRolloff is set, so BleepVoice's
            // Awake, which runs on activation, finds both in place.
            go.SetActive(false);
            var source = go.AddComponent<AudioSource>();
            var voice = go.AddComponent<BleepVoice>();
            voice.evaluateRolloff = false;
            go.SetActive(true);
            var bleep = ScriptableObject.CreateInstance<Bleep>();
            // One second of clip: 44100 mono samples at 44100 Hz.
            bleep.audioClips = new[] { AudioClip.Create("Bleep", 44100, 1, 44100, false) };
            Host.RunFrames(1);

            double start = AudioSettings.dspTime + 0.5;
            voice.AllocateAndPlay(null, bleep, 0, 1f, 1f, start);

            Assert.Same(bleep.audioClips[0], source.clip);
            Assert.False(voice.IsFree());
            // The timings fit frames of about 1/60 s. After 29 frames, about 0.483 s has passed,
            // before the 0.5 s start. After 31 frames, about 0.517 s has passed, so roughly 0.017
            // s of clip has played. The last 60 frames cover the one-second clip.
            Host.RunFrames(29);
            Assert.True(AudioSettings.dspTime < start);
            // Scheduled counts as playing, so the voice stays taken until its clip has played.
            Assert.True(source.isPlaying);
            Assert.False(voice.IsFree());
            Assert.Equal(0f, source.time);
            Host.RunFrames(2);
            Assert.InRange(source.time, 0.01f, 0.05f);
            Host.RunFrames(60);
            Assert.False(source.isPlaying);
            Assert.True(voice.IsFree());
        }

        [Fact]
        public void DungeonMinigameRevealsItselfTakesAStepAndPaysOut()
        {
            GameObject managers = Managers();
            var feed = managers.GetComponent<DebugFeedManager>();
            feed.debugCamera = new GameObject("Debug Camera").AddComponent<Camera>();
            feed.minigamePositioner = new GameObject("Minigame Positioner").transform;
            Func<string, GameObject> template = name => Start.SceneKit.Prefab(name, typeof(MeshRenderer));
            var game = new GameObject("Game").AddComponent<DungeonDangerously.Game>();
            game.gameObject.AddComponent<AudioSource>();
            game.sourceMaterial = new Material(Shader.Find("Sprites/Default"));
            game.borderTemplate = template("Border");
            // Templates are indexed by tile type, and indices 0 and 3 have no template.
            game.tileTemplates = new[] { null, template("Wall0"), template("Wall1"), null, template("Rock0"), template("Rock1"), template("Mud"), template("SolidWall") };
            game.entityTemplates = Enumerable.Range(0, 7).Select(i => template("Entity")).ToArray();
            // One short clip serves all four sound effects.
            game.gemSFX = game.consumeSFX = game.damageSFX = game.moveSFX = new[] { AudioClip.Create("Sound", 4410, 1, 44100, false) };
            Host.RunFrames(1);

            game.Initialize();
            Transform[] things = game.GetComponentsInChildren<Transform>();
            Transform player = things.Single(t => t.name == "Player");
            Assert.InRange(things.Count(t => t.name == "Gem"), 1, 48);
            // About a second of frames, so the reveal finishes before input is sent.
            Host.RunFrames(65);

            // Cells next to the player are cleared and hold no entity; stepping toward the middle line
            // along the side of the central house never meets a wall.
            Vector3 from = player.localPosition;
            // Beyond |x| = 9 the player moves vertically toward y = 0, otherwise horizontally
            // toward x = 0. For example, a start at (10, 3) gives Vector3.down and the key
            // DownArrow.
            Vector3 step = Mathf.Abs(from.x) >= 9 ? (from.y > 0 ? Vector3.down : Vector3.up) : (from.x > 0 ? Vector3.left : Vector3.right);
            string key = (step.x < 0 ? "Left" : step.x > 0 ? "Right" : step.y > 0 ? "Up" : "Down") + "Arrow";
            Host.Execute("down " + key);
            Host.RunFrames(1);
            Host.Execute("up " + key);
            Host.RunFrames(1);
            Near(from + step, player.localPosition);

            Assert.Equal(0, game.ExitGame());
            Host.RunFrames(65);
            // Unity's overloaded == is true for a destroyed object, which is how the test detects
            // that the game was torn down.
            Assert.True(game == null);
        }

        [Fact]
        public void TimedStatesRunTheCannonCycle()
        {
            // The World in Play mode as the start builds it, with the Uurnog and a cannon module loaded with a coin.
            Host.Reset();
            Start.Scenes.Register();
            // A fresh GUID folder for each run, so no data left by an earlier run is read.
            Host.SetDataPath(Path.Combine(Path.GetTempPath(), "JobTests", Guid.NewGuid().ToString()));
            Host.LoadScene("World");
            var modes = DravaVia.Octopus.GetManager<ModeManager>();
            Action settle = () =>
            {
                // Waits up to 600 frames for a mode to be set and any change or exit to end, then
                // runs one frame of the new mode.
                for (int frame = 0; frame < 600 && (modes.GetMode() == ModeManager.Mode.None || modes.IsChangingModeOrExiting()); frame++)
                    Host.RunFrames(1);
                Host.RunFrames(1);
            };
            settle();
            // F1 switches from Build to Play, and a second settle waits out that change.
            Host.Execute("press F1");
            Host.RunFrames(1);
            settle();
            Zone zone = modes.currentZone;
            // Spawns the Uurnog only when the zone has none, so there is never a second one.
            if (zone.GetSpawnablesByType(typeof(TheUurnog)).Count == 0)
                SpawnableBase.Spawn(Configuration.StringToConfiguration("id=The Uurnog"), zone, new Vector2(0f, 20f));
            var cannon = (UurnogCannonModule)SpawnableBase.Spawn(Configuration.StringToConfiguration(
                "id=Uurnog Cannon Module\nfA=2\nfB=2\n[\nid=Coin\n]"), zone, new Vector2(0f, 21f));
            // The state machine is a non-public field, read through reflection after each frame.
            FieldInfo machine = typeof(UurnogCannonModule).GetField("stateMachine", BindingFlags.NonPublic | BindingFlags.Instance);

            // With no modules hanging on it, the cannon wakes after 0.7 s: preview (0.5 s), charge (1 s), wait (1 s), preview.
            var changes = new List<int[]>();
            for (int frame = 0; frame < 210; frame++)
            {
                Host.RunFrames(1);
                var stateMachine = (StateMachine)machine.GetValue(cannon);
                // A row is added for the first non-null state and for each state change after it.
                // Each row holds the frame, the state, the number of spawned items, and 1 or 0 for
                // whether the display has a mesh.
                if (stateMachine != null && (changes.Count == 0 || changes.Last()[1] != stateMachine.GetCurrentState()))
                    changes.Add(new[] { frame, stateMachine.GetCurrentState(), cannon.spawnedItems.Count, cannon.normalDisplay.sharedMesh == null ? 0 : 1 });
            }

            // 42 frames at 1/60 s is the 0.7 s wake delay. The one-frame margin allows for the
            // frame in which the cannon wakes.
            Assert.InRange(changes[0][0], 42, 44);
            Assert.Equal(new[] { 0, 1, 2, 0 }, changes.Select(c => c[1]));
            // The coin is spawned on entering state 2, and the display has no mesh while in that
            // state.
            Assert.Equal(new[] { 0, 0, 1, 1 }, changes.Select(c => c[2]));
            Assert.Equal(new[] { 1, 1, 0, 1 }, changes.Select(c => c[3]));
            // The preview counts down already in the frame the cannon wakes (Update activates, then counts).
            Assert.InRange(changes[1][0] - changes[0][0], 29, 30);
            // 60 frames is about one second, for both the charge and the wait.
            Assert.InRange(changes[2][0] - changes[1][0], 60, 61);
            Assert.InRange(changes[3][0] - changes[2][0], 60, 61);
            Assert.IsType<Coin>(cannon.spawnedItems[0]);
        }

        [Fact]
        public void ShrinkingAPolygonMovesEveryEdgeInward()
        {
            var square = new List<Vector2> { new Vector2(0, 0), new Vector2(4, 0), new Vector2(4, 4), new Vector2(0, 4) };
            var shrunk = new List<Vector2>();

            // An inset of 1 from the counter-clockwise 0..4 square gives the 1..3 square, with
            // corners in the same order.
            Assert.True(Toolbox.GeometryTools2D.TryShrinkPolygon(square, shrunk, 1f));
            Assert.Equal(4, shrunk.Count);
            Near(new Vector2(1, 1), shrunk[0]);
            Near(new Vector2(3, 1), shrunk[1]);
            Near(new Vector2(3, 3), shrunk[2]);
            Near(new Vector2(1, 3), shrunk[3]);

            // A point in the middle of a straight edge joins two parallel edges: no corner to find.
            square.Insert(1, new Vector2(2, 0));
            Assert.False(Toolbox.GeometryTools2D.TryShrinkPolygon(square, new List<Vector2>(), 1f));
        }
    }
}
