/*
 * Builds every spawnable prefab, its configuration cop and every tilemap prefab at run time, and
 * hands them to the SpawnManager and TilemapManager, along with the physics layer masks, leash
 * collision rules and sort depths they use. Fill is the entry point. It creates the shared Assets
 * cache in the static assets field, then builds each row of Table: body, main class, root parts,
 * destruct area and damage settings, fields filled by type through reflection, the row's own
 * setup, then placement. After that it adds the cop, the stickers and the leash, and ends with
 * FillTilemaps. Every factory helper and every row setup reads the static assets field, so Fill
 * must assign it before any of them runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DungeonDangerously;
using QuataTor;
using UnityEngine;
using UnityEngine.UI;
using Uurnog;

namespace Start
{
    /// <summary>
    /// The World's spawnable and tilemap lists, with their prefabs and configuration cops.
    /// Every spawnable class of the game has one row in the table below (the scanner class two: the
    /// scanner and the orb). A row names the id, the category, the class, its cop and the few
    /// values the class's code needs from its prefab; the factory gives each prefab the component and
    /// the children, components and assets its inspector fields refer to, following the field types
    /// (a Transform field gets a child object, a GroundController field a ground controller with its
    /// detector, a Bleep field a silent sound, an Explosion field an explosion prefab ...).
    /// Blank quads, plain materials and silent clips stand in for the art and the sound.
    /// </summary>
    public static class WorldSpawnables
    {
        // ---- physics layers of the play objects (the LayerManager masks are made from them) ----

        public const int TilemapLayer = 8;
        /// <summary>
        /// Layers 8 to 17 are used one per kind of object. DetectorLayer holds every trigger
        /// sensor, every bullet and the railroad damage area. LeashLayer holds only the leash
        /// links. Objects left on layer 0 are the Things and the static Solids.
        /// </summary>
        public const int DestructAreaLayer = 9;
        public const int PlayerLayer = 10;
        public const int HumanLayer = 11;
        public const int PickupableLayer = 12;
        public const int DoorLayer = 13;
        public const int DetectorLayer = 14;
        public const int NoGunTriggerLayer = 15;
        public const int UurnogLayer = 16;
        public const int LeashLayer = 17;

        /// <summary>The LayerManager's masks for the layers the prefabs below put their colliders on.</summary>
        public static void FillLayerMasks(LayerManager layers)
        {
            // Each mask is a single bit shifted by its layer number. For example, PlayerLayer 10
            // gives 1 << 10 = 1024. DetectorLayer and LeashLayer get no mask here.
            layers.tilemaps = 1 << TilemapLayer;
            layers.destructAreas = 1 << DestructAreaLayer;
            layers.playerColliders = 1 << PlayerLayer;
            // Humans are found on both character layers, so the player counts as a human: 1024 |
            // 2048 = 3072.
            layers.humanColliders = (1 << PlayerLayer) | (1 << HumanLayer);
            layers.pickupables = 1 << PickupableLayer;
            layers.doors = 1 << DoorLayer;
            layers.noGunTrigger = 1 << NoGunTriggerLayer;
            layers.uurnog = 1 << UurnogLayer;
        }

        /// <summary>
        /// The project's layer collision matrix: the leash links lie on the ground and solid things, but pass
        /// through the characters and items they hang between (the player, the dog, humans, pickupables), the
        /// detectors (a link under a foot is no ground) and each other (the links are made in piles).
        /// </summary>
        public static void IgnoreLayerCollisions()
        {
            // The leash layer is in its own list, so links ignore each other. Pairs not listed,
            // such as leash with tilemap or with layer 0, keep colliding, which is what lets a
            // link rest on ground and solids.
            foreach (int layer in new[] { PlayerLayer, HumanLayer, PickupableLayer, DetectorLayer, LeashLayer })
                Physics2D.IgnoreLayerCollision(LeashLayer, layer);
        }

        /// <summary>The sort layer ids the prefabs use (play objects, and tilemaps as "name offset"), with their depths.</summary>
        public static void FillSortLayers(SortManager sortManager)
        {
            // The ids here must match the sortLayer strings assigned elsewhere in the code:
            // "Objects", "Items", "Characters" and "Background" by the rows, and "Effects" by
            // stickers, bullets, explosions and indicators. The depths run from 10 for Background
            // down to -20 for Effects.
            sortManager.playObjectDepths = new[]
            {
                SortLayer<SortManager.SortLayer>("Background", 10), SortLayer<SortManager.SortLayer>("Objects", 0),
                SortLayer<SortManager.SortLayer>("Items", -5), SortLayer<SortManager.SortLayer>("Characters", -8),
                SortLayer<SortManager.SortLayer>("Effects", -20)
            };
            List<SortManager.TilemapSortLayer> tilemaps = new List<SortManager.TilemapSortLayer>();
            // Each name gets offsets 0 to 2, and the depth drops by one per offset. "Back 0" is 20
            // and "Back 2" is 18, "Middle 1" is 4, and "Front 2" is -32, giving nine entries. The
            // TilemapKind sortLayer values ("Middle 0", "Front 0", "Back 0", "Front 1", "Front 2")
            // all come from this set.
            foreach (var layer in new[] { ("Back", 20), ("Middle", 5), ("Front", -30) })
                for (int offset = 0; offset < 3; offset++)
                    tilemaps.Add(SortLayer<SortManager.TilemapSortLayer>(layer.Item1 + " " + offset, layer.Item2 - offset));
            sortManager.tilemapDepths = tilemaps.ToArray();
        }

        /// <summary>
        /// The single generic helper lets both the play-object depth array and the tilemap depth
        /// array be built with the same initializer. The new() constraint is what allows the object
        /// initializer on T.
        /// </summary>
        static T SortLayer<T>(string id, int depth) where T : SortManager.SortLayer, new()
        {
            return new T { layerID = id, depth = depth };
        }

        // ---- the spawnables ----

        enum Body { None, Item, Human, Solid, Door }

        /// <summary>
        /// One row of the spawnable table. Body chooses the rigidbody and collider in Build and the
        /// default damage reactions in Damage. Layer becomes the root object's layer and stays 0
        /// unless a helper sets it. Size sizes the root box, the destruct area, the spikes and the
        /// ground detector. Unless a helper changes them, a row has one variation, a 0.8 square
        /// body and the "Objects" sort layer.
        /// </summary>
        sealed class Spawnable
        {
            public readonly string id, category;
            public readonly Type type, cop;
            public int variations = 1;
            public Body body;
            public int layer;
            public Vector2 size = new Vector2(0.8f, 0.8f);
            public string sortLayer = "Objects";
            public bool rootMesh;               // the class reads a MeshFilter on its own object
            public string labels = "";          // editor labels: "fA=Armed;fB=Count;ch=1;dir;spikes"
            public string damage = "";          // damage reactions added to the body's defaults
            public string explosions = "";      // explosion kinds per field: "explosionEffect=Blast"
            public string places = "";          // where parts sit: "spawnPoint=0,1" on the root, "gunPoint>0.6,0" on the visuals (turned with the facing)
            public Action<Kit> setup;           // runs after the fields are furnished

            public Spawnable(string id, string category, Type type, Type cop)
            {
                this.id = id;
                this.category = category;
                this.type = type;
                this.cop = cop;
            }
        }

        /// <summary>
        /// The order here is the order the categories reach the SpawnManager. The category string
        /// of every row, such as "Creatures" or "Uurnog", must be spelled as one of these names.
        /// </summary>
        static readonly (string name, SpawnManager.CategoryContent content)[] Categories =
        {
            ("Items", SpawnManager.CategoryContent.Pickupables),
            ("Creatures", SpawnManager.CategoryContent.Pickupables),
            ("Characters", SpawnManager.CategoryContent.NonPickupable),
            ("Doors", SpawnManager.CategoryContent.NonPickupable),
            ("Machines", SpawnManager.CategoryContent.NonPickupable),
            ("Decorations", SpawnManager.CategoryContent.NonPickupable),
            ("Uurnog", SpawnManager.CategoryContent.NonPickupable),
            ("Markers", SpawnManager.CategoryContent.NonPickupable),
            ("Hidden", SpawnManager.CategoryContent.Hidden)
        };

        /// <summary>
        /// An Item row gets a dynamic Rigidbody2D and a box collider in Build, sits on the
        /// pickupable layer and sorts as "Items". Creatures use this same helper with their own
        /// category name.
        /// </summary>
        static Spawnable Item(string id, Type type, Type cop, string category = "Items")
        {
            return new Spawnable(id, category, type, cop) { body = Body.Item, layer = PickupableLayer, sortLayer = "Items" };
        }

        /// <summary>
        /// A Thing row has Body.None and layer 0, so Build gives it no rigidbody or collider of its
        /// own. Decorations sort to "Background" and every other category sorts to "Objects".
        /// </summary>
        static Spawnable Thing(string id, string category, Type type, Type cop)
        {
            return new Spawnable(id, category, type, cop) { sortLayer = category == "Decorations" ? "Background" : "Objects" };
        }

        /// <summary>
        /// Rows are created new on each call. Each setup lambda only runs later, inside Build and
        /// after Furnish, so it reads the static assets field and fields such as the variations
        /// arrays as they stand at that time. With replaces variations, labels, damage, explosions,
        /// setup and rootMesh all at once, so it is chained only onto Item and Thing rows. Human,
        /// Door, Solid and Module set their own values.
        /// </summary>
        static Spawnable[] Table()
        {
            return new[]
            {
                // Items
                Item("Coin", typeof(Coin), typeof(CoinCop)).With(3, "v=Value", setup: k => k.Each<Coin.Variation>("variations", (v, i) => { v.value = new[] { 1, 5, 10 }[i]; v.color = Color.yellow; })),
                Item("Gem", typeof(Gem), typeof(GemCop)).With(2, "v=Value", setup: k => k.Each<Gem.Variation>("variations", (v, i) => { v.value = 20 * (i + 1); v.color = Color.cyan; v.useGlitterParticles = i == 1; })),
                Item("Heart", typeof(Heart), typeof(GeneralCop)).With(1, "", setup: k => k.Get<Heart>().pickupColor = Color.red),
                Item("Bomb", typeof(Bomb), typeof(BombCop)).With(1, "fA=Armed;fB=Countdown;spikes", "Blast:push,use Heal:callback Rail:delayed", "explosionEffect=Blast"),
                Item("Remote Bomb", typeof(RemoteBomb), typeof(GeneralCop)).With(1, "", "Blast:push,use Rail:delayed", "explosionEffect=Blast"),
                Item("Remote Trigger", typeof(RemoteTrigger), typeof(GeneralCop)),
                Item("Book", typeof(Book), typeof(BookCop)).With(2, "sA=Text;ch=1", setup: k => k.Each<Book.Variation>("variations", (v, i) => v.unlocksBackpack = i == 1)),
                Item("Gun", typeof(Gun), typeof(GunCop)).With(5, "dir", setup: GunVariations).At("gunPoint>0.6,0;button=0,0.45;buttonHumanDetector=0,0.6"),
                Item("Floater", typeof(Floater), typeof(FloaterCop)).With(1, "fA=Floating;spikes;rot", "Blast:push,delayed"),
                Item("Warp", typeof(Warp), typeof(GeneralCop)).With(1, "", "Use:callback,delayed", "explosion=Warp"),
                Item("Lock Unlocker", typeof(LockUnlocker), typeof(GeneralCop)).With(3, "v=Door Group"),
                Item("Scanner", typeof(Scanner), typeof(ScannerCop)).With(1, "fA=Shown Child;ch=4"),
                Item("Orb", typeof(Scanner), typeof(ScannerCop)).With(1, "fB=Recharge", "", "useExplosion=Orb", setup: k =>
                {
                    // The Orb row uses the same class and cop as the Scanner row, so this flag,
                    // set after Furnish, is what tells their prefabs apart. The rotator's master
                    // is the root, whose rolling it follows.
                    k.Get<Scanner>().isOrb = true;
                    // The orb's face keeps to the nearest quarter turn of the world while the orb rolls.
                    k.Visuals().AddComponent<ScannerOrbRotator>().master = k.root.transform;
                }),
                Item("Stack Box", typeof(StackBox), typeof(StackBoxCop)).With(1, "rot").At("spawnPoint=0,1;useColliderDetector=0,1;ejectExplosionPoint=0,0.6;insertDetector=0,0.8;absorbExplosionPoint=0,0.6"),
                Item("Storage Box", typeof(StorageBox), typeof(BoxCop)).With(2, "ch=1;spikes;dir;rot").At("spawnPoint=0,1;useColliderDetector=0,1;ejectExplosionPoint=0,0.6;insertDetector=0,0.8;absorbExplosionPoint=0,0.6"),
                Item("Output Box", typeof(OutputBox), typeof(BoxCop)).With(1, "ch=4;spikes").At("spawnPoint=0,1;useColliderDetector=0,1;ejectExplosionPoint=0,0.6"),
                Item("Infection", typeof(Infection), typeof(GeneralCop)).With(3, "ch=1", "Heal:callback,delayed", "useExplosion=Infect", setup: k => k.Get<Infection>().infectConfiguration = "id=Infection"),
                Item("Plant", typeof(Plant), typeof(GeneralCop)).With(1, "ch=1;dir").At("leavesExplosionPoint=0,0.5"),

                // Creatures
                Item("Bird", typeof(Bird), typeof(GeneralCop), "Creatures").With(2, "dir;spikes"),
                Item("Blargh", typeof(Blargh), typeof(CubeCop), "Creatures").With(2, "fA=Quiet;fB=Voice;spikes", "Hurt:callback Rail:callback", "puffExplosion=Puff", Talker),
                Item("Hopper", typeof(Hopper), typeof(CubeCop), "Creatures").With(2, "fA=Quiet;fB=Voice;spikes", "Hurt:callback Rail:callback", "puffExplosion=Puff", Talker),
                Item("Plopp", typeof(Plopp), typeof(CubeCop), "Creatures").With(2, "fA=Quiet;fB=Voice;spikes", "Hurt:callback Rail:callback", "puffExplosion=Puff", Talker),
                Item("Speedy", typeof(Speedy), typeof(GeneralCop), "Creatures").With(2, "fA=Tame;dir", "Heal:callback"),
                Item("Morphy", typeof(Morphy), typeof(MorphyCop), "Creatures").With(2, "fA=Walk Time;fB=State;fC=Defused;ch=1;dir;spikes", "Heal:callback", "morphExplosion=Blast"),
                Item("Lil Alien", typeof(LilAlien), typeof(GeneralCop), "Creatures").With(2, "fA=Time;fB=State;dir;spikes").At("gunPoint>0.5,0;shotBlockDetector>0.8,0"),
                Item("Battle Cube", typeof(BattleCube), typeof(BattleCubeCop), "Creatures").With(2, "fA=Hack Mode", "Blast:push,callback", setup: k => k.Each<BattleCube.Variation>("variations", (v, i) => v.bullet = assets.Bullet(i == 0 ? "Zap" : "Blast"))),
                Item("Doggy", typeof(Doggy), typeof(DoggyCop), "Creatures").With(2, "fA=Leashed;dir", setup: DoggyParts).At("gunPoint>0.5,0.1;leashAttachPoint>-0.2,0.2"),

                // Characters
                Human("Player", typeof(Player), typeof(HumanCop), PlayerLayer, "Stack:stackPlayer"),
                Human("Nonsense Character", typeof(NonsenseCharacter), typeof(NonsenseCharacterCop), HumanLayer, ""),
                Thing("Audience", "Characters", typeof(Audience), typeof(HumanCop)).With(3, "dir", rootMesh: true),

                // Doors
                Door("Regular Door", typeof(RegularDoor), typeof(RegularDoorCop), "fA=Visitor;fB=Visit Chance;fC=Visitor Coins;fD=Visitor Direction;sA=Code;ch=1"),
                Door("Lockable Door", typeof(LockableDoor), typeof(LockableDoorCop), "fA=Locked;sA=Code"),
                Door("Magical Door", typeof(MagicalDoor), typeof(MagicalDoorCop), "fA=Revealed;sA=Code"),
                Thing("Key Glyph", "Doors", typeof(KeyGlyph), typeof(GeneralCop)).With(3, "v=Door Group", rootMesh: true),
                Thing("Home Teleporter In", "Doors", typeof(HomeTeleporterIn), typeof(HomeTeleporterCop)).With(1, "rot", rootMesh: true),
                Thing("Home Teleporter Out", "Doors", typeof(HomeTeleporterOut), typeof(HomeTeleporterCop)).With(1, "", rootMesh: true).At("extractPoint=0,1;extractPlayerPoint=0,1"),
                Thing("Win Teleporter", "Doors", typeof(WinTeleporter), typeof(GeneralCop)).With(1, "sA=Cutscene;ch=1", rootMesh: true),
                Thing("Win Computer", "Doors", typeof(WinComputer), typeof(GeneralCop)).With(1, "ch=4", rootMesh: true),

                // Machines
                Thing("Computer", "Machines", typeof(Computer), typeof(GeneralCop)).With(1, "sA=Buttons", rootMesh: true),
                Thing("Pressure Button", "Machines", typeof(PressureButton), typeof(PressureButtonCop)).With(2, "fA=On;sA=Group", rootMesh: true, setup: k => k.Each<PressureButton.Variation>("variations", (v, i) => v.toggleMode = i == 1)).At("colliderDetector=0,0.3"),
                Solid("Ray Emitter", typeof(RayEmitter), typeof(RayEmitterCop), 3, "fA=Pressed Buttons;fB=Inverted;sA=Group", setup: RayVariations),
                Thing("Sacrificial Altar", "Machines", typeof(SacrificialAltar), typeof(GeneralCop)).With(4, "sA=Group", rootMesh: true, setup: k => k.root.AddComponent<BoxCollider2D>()).At("insertDetector=0,1;humanDetector=0,1;sacrificeExplosionPoint=0,1;sacrificeHumanExplosionPoint=0,1.2"),
                Solid("Sacrificial Block", typeof(SacrificialBlock), typeof(GeneralCop), 1, "rot;sA=Group", setup: k => k.root.AddComponent<Rigidbody2D>().isKinematic = true),
                Thing("Brick Wall", "Machines", typeof(BrickWall), typeof(GeneralCop)).With(4, "", setup: k =>
                {
                    // The configuration string names the hidden "Brick" row by id. Because the row
                    // declares four variations, Furnish makes four Variation entries, and their
                    // heights become 1, 2, 3 and 4.
                    BrickWall wall = k.Get<BrickWall>();
                    wall.brickConfigurationString = "id=Brick";
                    k.Each<BrickWall.Variation>("variations", (v, i) => v.height = i + 1);
                }),
                Thing("Curse Glyph", "Machines", typeof(CurseGlyph), typeof(GeneralCop)).With(2, "", rootMesh: true),

                // Decorations
                Thing("Background Symbol", "Decorations", typeof(BackgroundSymbol), typeof(GeneralCop)).With(4, "dir", rootMesh: true),
                Thing("Furniture", "Decorations", typeof(Furniture), typeof(GeneralCop)).With(4, "dir", rootMesh: true),
                Thing("Neon Letter", "Decorations", typeof(NeonLetter), typeof(GeneralCop)).With(26, "", rootMesh: true),
                Thing("Outdoorsy", "Decorations", typeof(Outdoorsy), typeof(GeneralCop)).With(4, "dir", rootMesh: true),
                Thing("Rotator", "Decorations", typeof(Rotator), typeof(RotatorCop)).With(2, "fA=Degrees per Second", rootMesh: true),
                Thing("Torch", "Decorations", typeof(Torch), typeof(GeneralCop)).With(2, "dir", rootMesh: true, setup: k => k.Get<Torch>().variationColors = new[] { new Color(1f, 0.6f, 0.2f), new Color(0.4f, 0.7f, 1f) }),
                Thing("Train Part", "Decorations", typeof(TrainPart), typeof(GeneralCop)).With(3, "dir", rootMesh: true),

                // The Uurnog boss and Pluto
                Solid("The Uurnog", typeof(TheUurnog), typeof(GeneralCop), 1, "", "Uurnog", dynamic: true),
                Module("Uurnog Module", typeof(UurnogModuleBase), "Blast"),
                Module("Uurnog Cannon Module", typeof(UurnogCannonModule), "Blast", k => k.Each<UurnogCannonModule.CannonVariation>("cannonVariations", (v, i) => v.isTilted = i == 1)),
                Module("Uurnog Gun Module", typeof(UurnogGunModule), "Blast", k => k.Each<UurnogGunModule.GunVariation>("gunVariations", (v, i) => v.bullet = assets.Bullet("Blast"))).At("gunPoint>0.7,0"),
                Module("Uurnog Null Module", typeof(UurnogNullModule), "Blast", k => k.Each<UurnogNullModule.NullVariation>("nullVariations", (v, i) => v.isTall = i == 1)),
                Module("Uurnog Reactor Module", typeof(UurnogReactorModule), "Item"),
                Thing("Uurnog Link", "Uurnog", typeof(UurnogLink), typeof(GeneralCop)).With(1, "rot", setup: k =>
                {
                    // A link sits on the seam between the module below (the parent) and the one above.
                    k.Get<UurnogLink>().parentSamplePoint.localPosition = new Vector2(0f, -0.5f);
                    // Both sample points already exist here, because Furnish gave every empty
                    // Transform field a child before setup runs. Offsets of half a unit down and
                    // up reach the top and bottom edges of a module whose body is one unit tall.
                    k.Get<UurnogLink>().childSamplePoint.localPosition = new Vector2(0f, 0.5f);
                }),
                Solid("Pluto", typeof(Pluto), typeof(GeneralCop), 1, "ch=9", "Uurnog", dynamic: true, damage: "Blast:callback Zap:callback Rail:callback Heal:callback", setup: PlutoParts),

                // Markers
                Thing("Border", "Markers", typeof(Border), typeof(GeneralCop)).With(Enum.GetValues(typeof(Border.Side)).Length, "v=Side"),
                Thing("Camera Extender", "Markers", typeof(CameraExtender), typeof(GeneralCop)).With(1, "rot").At("extendPoint=8,0"),
                Thing("Cutscene Controller", "Markers", typeof(CutsceneController), typeof(CutsceneControllerCop)).With(1, "v=Order;fA=Speed X;fB=Speed Y;fC=Duration;sA=Cutscene"),
                Thing("Falloff Device", "Markers", typeof(FalloffDevice), typeof(FalloffDeviceCop)).With(Enum.GetValues(typeof(CameraVolumeRolloff.Strength)).Length, "v=Strength;fA=Amount"),
                Thing("Message", "Markers", typeof(Message), typeof(PositiveFloatsCop)).With(1, "sA=Text;fA=Range X;fB=Range Y;fC=Offset X;fD=Offset Y"),
                Thing("Credits Player", "Markers", typeof(CreditsPlayer), typeof(CreditsPlayerCop)).With(1, "fA=Delay;fB=Total Time;fC=Restart"),

                // Hidden
                new Spawnable("Brick", "Hidden", typeof(Brick), typeof(GeneralCop)) { rootMesh = true, damage = "Blast:callback Zap:callback Rail:callback" }
            };
        }

        /// <summary>
        /// Returns the same row so calls can be chained in the table. Parameters left out reset the
        /// matching value to "", null or false, not to what the row had before.
        /// </summary>
        static Spawnable With(this Spawnable s, int variations, string labels, string damage = "", string explosions = "", Action<Kit> setup = null, bool rootMesh = false)
        {
            s.variations = variations;
            s.labels = labels;
            s.damage = damage;
            s.explosions = explosions;
            s.setup = setup;
            s.rootMesh = rootMesh;
            return s;
        }

        /// <summary>
        /// Stores the placement string that Place reads at the end of Build. The format is
        /// "field=x,y" for parts under the root and "field&gt;x,y" for parts under the visuals,
        /// separated by semicolons.
        /// </summary>
        static Spawnable At(this Spawnable s, string places)
        {
            s.places = places;
            return s;
        }

        /// <summary>
        /// Human rows have three variations and a 0.8 x 1.2 body. Their Rigidbody2D has rotation
        /// frozen and the root gets no collider; the standing colliders come from HumanParts. The
        /// Player gets the two leash points. Every other human gets forward, hole and underneath
        /// detectors, and the nonsense character also gets idle, coin and cutscene labels. Every
        /// part marked with "&gt;" sits under the visuals, so it turns with the facing.
        /// </summary>
        static Spawnable Human(string id, Type type, Type cop, int layer, string damage)
        {
            return new Spawnable(id, "Characters", type, cop)
            {
                body = Body.Human, layer = layer, size = new Vector2(0.8f, 1.2f), sortLayer = "Characters",
                variations = 3, labels = "dir" + (type == typeof(NonsenseCharacter) ? ";fA=Idle;fB=Coins;sA=Cutscene" : ""),
                damage = damage, setup = HumanParts,
                places = "pickupDetector>0.6,0;jumpPushDetector=0,-0.8;carryJumpPushDetector=0,-0.8;spawnPickupBlocker=0,1.28"
                    + (type == typeof(Player) ? ";regularLeashAttachPoint=0,0.2;carryingLeashAttachPoint=0,1.2" : ";forwardDetector>0.6,0;holeDetector>0.8,-0.9;underneathDetector=0,-0.8")
            };
        }

        /// <summary>
        /// Doors get a 1 x 2 trigger on the door layer, their mesh on the root, and two variations.
        /// Each door class has its own Variation type, so the setup goes through object and
        /// reflection to set fitsPickupable. It is false for variation 0 and true for variation 1.
        /// </summary>
        static Spawnable Door(string id, Type type, Type cop, string labels)
        {
            return new Spawnable(id, "Doors", type, cop)
            {
                body = Body.Door, layer = DoorLayer, size = new Vector2(1f, 2f), rootMesh = true, variations = 2, labels = labels,
                setup = k => k.Each<object>("variations", (data, i) => data.GetType().GetField("fitsPickupable").SetValue(data, i == 1))
            };
        }

        /// <summary>
        /// By default a Solid is a static 1 x 1 box on layer 0 with no rigidbody. With dynamic set
        /// (The Uurnog, Pluto), it becomes an Item body on the Uurnog layer and gets a rigidbody.
        /// Because its category is "Uurnog", it is still left out of saving, the overlap killer and
        /// the item damage defaults. Only the Ray Emitter carries its mesh on the root.
        /// </summary>
        static Spawnable Solid(string id, Type type, Type cop, int variations, string labels, string category = "Machines", bool dynamic = false, string damage = "", Action<Kit> setup = null)
        {
            return new Spawnable(id, category, type, cop)
            {
                body = dynamic ? Body.Item : Body.Solid, layer = dynamic ? UurnogLayer : 0, size = new Vector2(1f, 1f),
                rootMesh = typeof(RayEmitter) == type, variations = variations, labels = labels, damage = damage, setup = setup
            };
        }

        /// <summary>A module of the Uurnog; its own explosion blasts, or (the reactor) throws out the items it holds.</summary>
        static Spawnable Module(string id, Type type, string moduleExplosion, Action<Kit> setup = null)
        {
            // Every module shares UurnogModuleCop, two variations, four float settings and up to
            // four children. The explosion kind is stored under the field name
            // moduleExplosionPrefab, so Make hands that kind to an Explosion field of exactly that
            // name. For example, "Item" becomes an ItemExplosion.
            return new Spawnable(id, "Uurnog", type, typeof(UurnogModuleCop))
            {
                body = Body.Item, layer = UurnogLayer, size = new Vector2(1f, 1f), variations = 2, labels = "dir;fA=A;fB=B;fC=C;fD=D;ch=4",
                damage = "Blast:callback Zap:callback Rail:callback", explosions = "moduleExplosionPrefab=" + moduleExplosion, setup = setup
            };
        }

        // ---- Fill ----

        static Assets assets;

        public static void Fill(SpawnManager spawnManager, TilemapManager tilemapManager)
        {
            // A fresh cache is made on every Fill, so meshes, materials, sounds, explosions and
            // bullets from an earlier call are not shared with the new prefabs.
            assets = new Assets();
            // All cops are children of one "Configuration Cops" object under the SpawnManager,
            // each named after its row.
            Transform cops = SceneKit.Child("Configuration Cops", spawnManager.transform).transform;

            Spawnable[] table = Table();
            var infos = new List<SpawnManager.SpawnableInfo>();
            // Prefabs are kept by id only for wiring that needs a finished prefab after the loop,
            // such as the Infection prefab for the infect explosion. A repeated id would replace
            // the earlier entry.
            var prefabs = new Dictionary<string, SpawnableBase>();
            foreach (Spawnable s in table)
            {
                SpawnableBase prefab = Build(s);
                prefabs[s.id] = prefab;
                // The flags come from the row alone. A Coin (Item body, "Items" category) is
                // saveable. The Uurnog is not, since its Item body sits in the "Uurnog" category,
                // and the Player is not, since it is Human. Book ("ch=1", Item body) can output
                // from its children; Brick Wall cannot, because it is a Thing. hasSoul covers
                // creatures and both humans.
                var info = new SpawnManager.SpawnableInfo
                {
                    id = s.id,
                    category = s.category,
                    prefab = prefab,
                    preview = assets.quad,
                    previewMaterial = assets.material,
                    singleton = s.type == typeof(Player),
                    saveable = s.body == Body.Item && s.category != "Uurnog",
                    hasSoul = s.category == "Creatures" || s.body == Body.Human,
                    isSecondaryPlayer = s.type == typeof(Doggy),
                    isBurrowed = s.type == typeof(Plant),
                    variationsAreMinor = s.category == "Creatures" || s.type == typeof(Infection) || s.type == typeof(NonsenseCharacter),
                    canOutputFromItsChildren = s.labels.Contains("ch=") && s.body == Body.Item && s.category != "Uurnog",
                    canOutputFromStack = s.type == typeof(StackBox) || s.type == typeof(HomeTeleporterOut)
                };
                // The cop is made after the prefab because Cop stores the prefab in any cop field
                // whose type the prefab fits.
                info.configurationCop = Cop(s, prefab, cops);
                infos.Add(info);
            }
            // The infection explosion wraps what it hits into a new infection.
            assets.Explosion("Infect").GetComponent<InfectExplosion>().infectionPrefab = (Infection)prefabs["Infection"];

            // Set writes the manager's fields by name through reflection, including non-public
            // ones. A field name that does not exist makes GetField return null and SetValue
            // throw. Categories are built here from the static list, each with the shared quad and
            // material as its preview.
            Set(spawnManager, "categories", Categories.Select(c => new SpawnManager.SpawnableCategory
            {
                name = c.name, content = c.content, preview = assets.quad, previewMaterial = assets.material
            }).ToArray());
            Set(spawnManager, "spawnableInfos", infos.ToArray());
            // The default configuration names the Coin row by id.
            spawnManager.defaultConfigurationString = "id=Coin";
            spawnManager.spawnerPrefab = SceneKit.Prefab<Spawner>("Spawner");
            spawnManager.spawnerPrefab.GetComponent<MeshRenderer>().sharedMaterial = assets.material;
            // Stickers pass false for localized when their text comes straight from a Text
            // component. Price stickers switch between white and red depending on whether the
            // price is affordable.
            spawnManager.priceStickerPrefab = Sticker<PriceSticker>("Price Sticker", false, k =>
            {
                k.Get<PriceSticker>().affordableColor = Color.white;
                k.Get<PriceSticker>().tooExpensiveColor = Color.red;
            });
            // Visuals is called only for its side effect: a "Visuals" child with a quad mesh and
            // renderer. With a null row, rootMesh cannot apply.
            spawnManager.previewStickerPrefab = Sticker<PreviewSticker>("Preview Sticker", false, k => k.Visuals());
            spawnManager.messageStickerPrefab = Sticker<MessageSticker>("Message Sticker", true, null);
            spawnManager.creditsPlayerStickerPrefab = Sticker<CreditsPlayerSticker>("Credits Player Sticker", true, k => k.Get<LocalizedText>().colors = new[] { Color.yellow });
            spawnManager.doggyJoinSticker = Sticker<DoggyJoinSticker>("Doggy Join Sticker", true, k =>
            {
                // The countdown bars point from both sides at the dog's jump key.
                k.Get<LocalizedText>().text = "{value:0}{value:2}{value:1}";
                // Three string slots match the three value placeholders in the text, whose order
                // is 0, 2, 1.
                k.Get<LocalizedText>().stringValues = new string[3];
                k.Get<DoggyJoinSticker>().progressColorA = Color.red;
                k.Get<DoggyJoinSticker>().progressColorB = Color.green;
            });
            // The leash and the tilemaps come last. They use the same assets cache, so they share
            // the blank material with the spawnables.
            spawnManager.leashPrefab = LeashPrefab();

            FillTilemaps(tilemapManager);
        }

        /// <summary>
        /// Used for fields the code cannot assign directly. It searches instance fields of both
        /// visibilities on the runtime type of target.
        /// </summary>
        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        // ---- the prefab factory ----

        /// <summary>What one prefab is made of while it is built: its root, its row and its children by name.</summary>
        sealed class Kit
        {
            /// <summary>
            /// The root the prefab is built on, and its table row. Stickers and the leash build a
            /// Kit with a null row.
            /// </summary>
            public readonly GameObject root;
            public readonly Spawnable spec;
            /// <summary>
            /// Both are made lazily on first request and reused, so every part asking for the
            /// visuals or the ground detector gets the same child.
            /// </summary>
            GameObject visuals, groundDetector;
            /// <summary>
            /// Holds the ground controllers that RootParts added to the root and that no field has
            /// taken yet. Ground uses it to hand those out first.
            /// </summary>
            readonly Queue<GroundController> unclaimed = new Queue<GroundController>();

            public Kit(GameObject root, Spawnable spec)
            {
                this.root = root;
                this.spec = spec;
            }

            /// <summary>
            /// Looks only on the root object, not on its children.
            /// </summary>
            public T Get<T>() where T : Component => root.GetComponent<T>();

            /// <summary>
            /// A Kit with no row, as for stickers and the leash, measures as 1 x 1.
            /// </summary>
            public Vector2 Size => spec != null ? spec.size : Vector2.one;

            /// <summary>
            /// Children are found by name first, so two fields whose names turn into the same child
            /// name share one object. A new child takes the root's layer; Sensor and other callers
            /// may change it afterwards.
            /// </summary>
            public GameObject Child(string name, params Type[] types)
            {
                Transform existing = root.transform.Find(name);
                if (existing != null)
                    return existing.gameObject;
                GameObject child = SceneKit.Child(name, root.transform, types);
                child.layer = root.layer;
                return child;
            }

            /// <summary>The object that shows the prefab's mesh: the root when the class reads its own MeshFilter, else a child.</summary>
            public GameObject Visuals()
            {
                // With rootMesh the root itself becomes the visuals, so Place's ">" parts and
                // visuals-named fields attach to the root.
                if (visuals == null)
                {
                    visuals = spec != null && spec.rootMesh ? root : Child("Visuals");
                    Renderable(visuals);
                }
                return visuals;
            }

            /// <summary>
            /// The detector is three quarters of the body's width and 0.2 tall, centred on the
            /// bottom edge. For an item body of 0.8 x 0.8 it is 0.6 wide at y -0.4; for a human of
            /// 0.8 x 1.2 it is 0.6 wide at y -0.6.
            /// </summary>
            public GameObject GroundDetector()
            {
                if (groundDetector == null)
                    groundDetector = Sensor("Ground Detector", typeof(GroundDetector), new Vector2(Size.x * 0.75f, 0.2f), new Vector2(0f, -Size.y / 2f));
                return groundDetector;
            }

            /// <summary>A ground controller on the root (one per field; the one a class reads from its root comes first), on the shared detector.</summary>
            public GroundController Ground(bool fromRoot)
            {
                // RootParts calls this with true: a controller is added and queued. When Furnish
                // then meets a GroundController field, it calls with false and gets that queued
                // controller first, so GetComponent on the root and the field agree. For Hopper,
                // the first such field gets the RootParts controller, and any further field gets a
                // new one on the same shared detector.
                if (!fromRoot && unclaimed.Count > 0)
                    return unclaimed.Dequeue();
                GroundController ground = root.AddComponent<GroundController>();
                ground.groundDetector = GroundDetector().GetComponent<GroundDetector>();
                if (fromRoot)
                    unclaimed.Enqueue(ground);
                return ground;
            }

            /// <summary>A child with a trigger box that finds what touches it.</summary>
            public GameObject Sensor(string name, Type component, Vector2 size, Vector2 offset)
            {
                // If a child of that name already exists it is reused, and its box, layer and
                // position are overwritten. A sensor ends up on the detector layer whatever layer
                // the root has.
                GameObject sensor = Child(name, typeof(BoxCollider2D), component);
                sensor.layer = DetectorLayer;
                BoxCollider2D box = sensor.GetComponent<BoxCollider2D>();
                box.isTrigger = true;
                box.size = size;
                sensor.transform.localPosition = offset;
                return sensor;
            }

            /// <summary>Runs on every entry of a data array (the variations ...) of the root's spawnable component.</summary>
            public void Each<T>(string field, Action<T, int> action)
            {
                // Reads the array from the root's main component by field name. It runs in setup
                // after Furnish, so an array Furnish created has one entry per row variation; one
                // made by the class's own initializer keeps its own length. Changes stick because
                // the entries are class instances, not copies.
                var array = (Array)Field(field).GetValue(Main);
                for (int i = 0; i < array.Length; i++)
                    action((T)array.GetValue(i), i);
            }

            /// <summary>
            /// Needs a row, so Each works only on table prefabs and not on stickers or the leash.
            /// </summary>
            Component Main => root.GetComponent(spec.type);

            FieldInfo Field(string name) => spec.type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Only missing parts are added, so an object whose filter or renderer already exists keeps
        /// what it has.
        /// </summary>
        static void Renderable(GameObject go)
        {
            if (go.GetComponent<MeshFilter>() == null)
                go.AddComponent<MeshFilter>().sharedMesh = assets.quad;
            if (go.GetComponent<MeshRenderer>() == null)
                go.AddComponent<MeshRenderer>().sharedMaterial = assets.material;
        }

        static SpawnableBase Build(Spawnable s)
        {
            // Build order matters: visuals for root-mesh rows, the body, the main class, root
            // parts, the destruct area and damage, Furnish, the row setup, and Place last, so that
            // Place can move parts the earlier steps created.
            GameObject root = SceneKit.Prefab(s.id);
            root.layer = s.layer;
            Kit k = new Kit(root, s);
            if (s.rootMesh)
                k.Visuals();
            // Item gets a dynamic rigidbody and a solid box. Human gets a rotation-locked
            // rigidbody with no collider on the root. Solid gets a box with no rigidbody. Door
            // gets a trigger box. None adds nothing.
            switch (s.body)
            {
                case Body.Item:
                    root.AddComponent<Rigidbody2D>();
                    root.AddComponent<BoxCollider2D>().size = s.size;
                    break;
                case Body.Human:
                    root.AddComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
                    break;
                case Body.Solid:
                    root.AddComponent<BoxCollider2D>().size = s.size;
                    break;
                case Body.Door:
                    BoxCollider2D trigger = root.AddComponent<BoxCollider2D>();
                    trigger.size = s.size;
                    trigger.isTrigger = true;
                    break;
            }
            // Every row type is assumed to derive from SpawnableBase; otherwise the cast throws.
            SpawnableBase spawnable = (SpawnableBase)root.AddComponent(s.type);
            spawnable.sortLayer = s.sortLayer;
            // Root parts come before the main class is furnished, so the queued ground controllers
            // are ready to be claimed by its fields. Any other part, such as an animator or the
            // Doggy and Pluto controllers, is furnished straight away.
            if (RootParts.TryGetValue(s.type, out Type[] parts))
            {
                foreach (Type part in parts)
                {
                    if (part == typeof(GroundController))
                        k.Ground(true);
                    else
                        Furnish(root.AddComponent(part), k, false);
                }
            }
            // The destruct area has the same size as the body. Its damage settings come from
            // Damage below, using the row's body and reactions.
            if (spawnable is DestructableBase destructable)
            {
                // Explosions, spikes and rays find a destructable through the trigger on the destruct-area layer.
                GameObject area = k.Child("Destruct Area", typeof(BoxCollider2D), typeof(DestructArea));
                area.layer = DestructAreaLayer;
                area.GetComponent<BoxCollider2D>().isTrigger = true;
                area.GetComponent<BoxCollider2D>().size = s.size;
                Damage(destructable, s);
                // Humans and non-Uurnog items get the overlap killer. It is a 0.2 square sensor at
                // the centre, so only an object whose middle is inside terrain is caught.
                if (s.body == Body.Human || (s.body == Body.Item && s.category != "Uurnog"))
                {
                    // Stuck inside terrain for a while, it is blasted out (a human dies).
                    k.Sensor("Overlap Killer", typeof(TilemapOverlapKiller), new Vector2(0.2f, 0.2f), Vector2.zero).GetComponent<TilemapOverlapKiller>().target = destructable;
                }
            }
            // Fields set earlier, such as the destructable's damage settings or the ground
            // controllers, are not empty any more, so Furnish keeps them.
            Furnish(spawnable, k, false);
            s.setup?.Invoke(k);
            Place(k, spawnable, s.places);
            return spawnable;
        }

        /// <summary>
        /// Fills the serialized fields the code reads and that the component's own defaults leave
        /// empty, from their types; fields a row set already are kept.
        /// </summary>
        static void Furnish(object target, Kit k, bool inData)
        {
            // Walks up the class chain and stops at MonoBehaviour, so Unity's own base fields are
            // never touched. DeclaredOnly makes each field come up exactly once, at the class that
            // declares it.
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only fields Unity would serialize are filled: public, or marked
                    // SerializeField, and not NonSerialized or readonly. Names in Unread are
                    // skipped even when empty.
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || Unread.Contains(f.Name))
                        continue;
                    // Make returns null to mean "leave as it is", so a non-null current value is
                    // never replaced, except for a keyless AnimationCurve.
                    object value = Make(f.FieldType, f.Name, f.GetValue(target), k, inData);
                    if (value != null)
                        f.SetValue(target, value);
                }
            }
        }

        /// <summary>Fields the code of the game never reads (or sets itself at run time): left empty.</summary>
        static readonly HashSet<string> Unread = new HashSet<string>
        {
            "deSort", "damageModules", "collidersInRange", "spawnedItems", "controlsVisualizerPrefab", "pingMeshFilter",
            "motorSource", "torqueWheels", "extractorMeshes", "extractorMeshFilter", "shieldLoop", "deflectSound",
            "enableShieldSound", "disableShieldSound", "editMaterial", "immuneType", "shakeDelayMachine", "standingTailUp",
            "closingEyesTailUp", "runBarkCycleA", "runBarkCycleB", "barkAnimation", "jumpBarkAnimation", "fallBarkAnimation"
        };

        static object Make(Type t, string name, object value, Kit k, bool inData)
        {
            // Null, a zero-length array and an empty list all count as empty. Any other value is
            // kept and only looked into.
            bool empty = value == null || (value is Array a && a.Length == 0) || (value is IList l && l.Count == 0);
            if (!empty)
            {
                // Data the defaults made (a variation, a settings block) is filled inside.
                if (IsData(t))
                    Furnish(value, k, true);
                // Data objects that the class's own initializer created are furnished in place,
                // entry by entry, with inData set so that component fields inside them stay null.
                if (t.IsArray && IsData(t.GetElementType()))
                    foreach (object data in (Array)value)
                        Furnish(data, k, true);
                // A curve with no keys becomes a flat line at 1 from time 0 to time 1.
                if (t == typeof(AnimationCurve) && ((AnimationCurve)value).keys.Length == 0)
                    return AnimationCurve.Linear(0f, 1f, 1f, 1f);
                return null;
            }
            if (t == typeof(Mesh)) return assets.quad;
            // Ten copies of the quad, so index-based lookups up to 9 find a mesh.
            if (t == typeof(Mesh[])) return Enumerable.Repeat(assets.quad, 10).ToArray();
            if (t == typeof(Material)) return assets.material;
            if (t == typeof(Bleep)) return assets.Bleep(name);
            // The row's explosions table maps the field name to a kind, and "Effect" is the
            // fallback. Bomb's explosionEffect becomes the Blast explosion, Warp's explosion field
            // becomes Warp, and any unlisted field gets the Effect explosion, which applies no
            // damage.
            if (t == typeof(Explosion)) return assets.Explosion(Kind(k.spec?.explosions, name, "Effect"));
            if (t == typeof(Bullet)) return assets.Bullet("Zap");
            if (t == typeof(HumanVariations)) return assets.humans;
            if (t == typeof(PhysicsMaterial2D)) return assets.physics;
            if (t == typeof(AnimationCurve)) return AnimationCurve.Linear(0f, 1f, 1f, 1f);
            if (t == typeof(Game)) return assets.Game();
            // Particle systems inside data objects all share the one particle prefab. Other
            // component fields inside data get nothing, because data has no GameObject to hang a
            // child on.
            if (t == typeof(ParticleSystem) && inData) return assets.Particles();
            if (t == typeof(ParticleSystem[]) && inData) return new ParticleSystem[0];
            if (inData && typeof(Component).IsAssignableFrom(t)) return null;
            // A field named visualTransform or visuals gets the visuals. Any other Transform gets
            // a child named from the field, so raySourceA becomes a child named "Ray Source A".
            if (t == typeof(Transform))
                return name == "visualTransform" || name == "visuals" ? k.Visuals().transform : k.Child(Nice(name)).transform;
            // Transform arrays get two children, named with " 1" and " 2" after the field name.
            if (t == typeof(Transform[])) return new[] { k.Child(Nice(name) + " 1").transform, k.Child(Nice(name) + " 2").transform };
            if (t == typeof(GameObject)) return Part(name, k);
            // A field named meshFilter or visuals gets the visuals' filter. Any other gets its own
            // renderable child named after the field.
            if (t == typeof(MeshFilter))
                return name == "meshFilter" || name == "visuals" ? k.Visuals().GetComponent<MeshFilter>() : Mesh(k, name).GetComponent<MeshFilter>();
            // Four renderable children, numbered 1 to 4.
            if (t == typeof(MeshFilter[])) return Enumerable.Range(1, 4).Select(i => Mesh(k, name + " " + i).GetComponent<MeshFilter>()).ToArray();
            if (t == typeof(MeshRenderer))
                return name == "meshRenderer" ? k.Visuals().GetComponent<MeshRenderer>() : Mesh(k, name).GetComponent<MeshRenderer>();
            if (t == typeof(LineRenderer))
            {
                LineRenderer line = k.Child(Nice(name), typeof(LineRenderer)).GetComponent<LineRenderer>();
                line.sharedMaterial = assets.material;
                return line;
            }
            // The child gets a particle system plus a renderer with the blank material.
            if (t == typeof(ParticleSystem)) return Particles(k.Child(Nice(name)));
            if (t == typeof(ParticleSystem[])) return new[] { Particles(k.Child(Nice(name) + " 1")), Particles(k.Child(Nice(name) + " 2")) };
            if (t == typeof(AutoDestructParticleSystem))
            {
                GameObject go = k.Child(Nice(name));
                Particles(go);
                return go.AddComponent<AutoDestructParticleSystem>();
            }
            // Takes a queued root controller if one is waiting, otherwise adds a new one.
            if (t == typeof(GroundController)) return k.Ground(false);
            // Only the field named groundDetector gets the shared body detector. Others get a 0.4
            // sensor ahead of and below the body, at (0.8, -0.8).
            if (t == typeof(GroundDetector))
                return name == "groundDetector" ? k.GroundDetector().GetComponent<GroundDetector>() : k.Sensor(Nice(name), t, new Vector2(0.4f, 0.4f), new Vector2(0.8f, -0.8f)).GetComponent(t);
            if (t == typeof(CycleAnimator) || t == typeof(EyeAnimator)) return k.root.AddComponent(t);
            // Detectors start as 1.2 square sensors centred on the root; rows move some of them
            // with their places string.
            if (t == typeof(PickupDetector) || t == typeof(ColliderDetector) || t == typeof(HumanDetector) || t == typeof(PlayerDetector))
                return k.Sensor(Nice(name), t, new Vector2(1.2f, 1.2f), Vector2.zero).GetComponent(t);
            // A field named mainCollider gets the root's own collider, which is the box for Item,
            // Solid and Door bodies. Any other Collider2D field gets a child box the size of the
            // body, which is why HumanParts can cast the test colliders to BoxCollider2D.
            if (t == typeof(Collider2D))
            {
                if (name == "mainCollider")
                    return k.root.GetComponent<Collider2D>();
                BoxCollider2D box = k.Child(Nice(name), typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
                box.size = k.spec.size;
                return box;
            }
            if (t == typeof(DestructArea))
            {
                GameObject area = k.Child(Nice(name), typeof(BoxCollider2D), typeof(DestructArea));
                area.layer = DestructAreaLayer;
                area.GetComponent<BoxCollider2D>().isTrigger = true;
                return area.GetComponent<DestructArea>();
            }
            // Indicators and highlights get a renderable child and sort as Effects, and their own
            // fields are filled in turn.
            if (t == typeof(ScannerIndicator) || t == typeof(PickupHilight))
            {
                GameObject go = Mesh(k, name);
                Component c = go.AddComponent(t);
                if (c is PlayObjectBase play)
                    play.sortLayer = "Effects";
                Furnish(c, k, false);
                return c;
            }
            // Only stickers made with localized true carry a LocalizedText on their root.
            if (t == typeof(LocalizedText)) return k.root.GetComponent<LocalizedText>();
            if (IsData(t))
            {
                object data = Activator.CreateInstance(t, true);
                Furnish(data, k, true);
                return data;
            }
            if (t.IsArray && IsData(t.GetElementType()))
            {
                // One new entry per row variation, or one when there is no row. With Coin's
                // With(3), three Variation objects are created here, and its setup later gives
                // them values 1, 5 and 10.
                Array array = Array.CreateInstance(t.GetElementType(), k.spec?.variations ?? 1);
                for (int i = 0; i < array.Length; i++)
                {
                    object data = Activator.CreateInstance(t.GetElementType(), true);
                    Furnish(data, k, true);
                    array.SetValue(data, i);
                }
                return array;
            }
            // What the serializer gives every other field of new data: no nulls.
            if (value == null && t == typeof(string)) return "";
            if (value == null && t == typeof(Gradient)) return new Gradient();
            if (value == null && t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (value == null && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            return null;
        }

        /// <summary>Moves the parts the code reads by position: "field=x,y" under the root, "field>x,y" under the visuals.</summary>
        static void Place(Kit k, Component main, string places)
        {
            // "gunPoint>0.6,0" splits into the field name and "0.6,0", and the part is moved under
            // the visuals at (0.6, 0). With "=" the part goes under the root instead. The named
            // field must hold a Component or a GameObject by this point.
            foreach (string place in places.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = place.Split('=', '>');
                string[] xy = parts[1].Split(',');
                object part = main.GetType().GetField(parts[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(main);
                Transform t = part is Component c ? c.transform : ((GameObject)part).transform;
                t.SetParent(place.Contains('>') ? k.Visuals().transform : k.root.transform, false);
                // Parsing uses the invariant culture, so the decimal separator in the places
                // strings is always a dot, whatever the machine's locale.
                t.localPosition = new Vector2(float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Only concrete, non-generic classes marked Serializable and declared in the game's own
        /// assembly count as data, and never Unity objects. Everything else is left to the type
        /// cases in Make.
        /// </summary>
        static bool IsData(Type t)
        {
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly == typeof(SpawnableBase).Assembly
                && !typeof(UnityEngine.Object).IsAssignableFrom(t) && !t.IsGenericType;
        }

        /// <summary>A child for a GameObject field: spikes that hurt what they touch (shown by the class when set), colliders, particles.</summary>
        static GameObject Part(string name, Kit k)
        {
            switch (name)
            {
                // Spikes are a trigger sensor slightly larger than the body (1.1 times) and start
                // inactive.
                case "spikes":
                    GameObject spikes = k.Sensor("Spikes", typeof(Spikes), k.spec.size * 1.1f, Vector2.zero);
                    spikes.SetActive(false);
                    return spikes;
                case "glitterParticles":
                    return Particles(k.Child("Glitter Particles")).gameObject;
                case "gunSafeCollider":
                case "normalColliders":
                case "tiltedColliders":
                case "gunTriggeringCollider":
                    // Collider children are the size of the body. The gun-safe one moves to the
                    // layer guns ignore, and the tilted set starts inactive.
                    GameObject go = k.Child(Nice(name), typeof(BoxCollider2D));
                    go.GetComponent<BoxCollider2D>().size = k.spec.size;
                    if (name == "gunSafeCollider")
                        go.layer = NoGunTriggerLayer;
                    if (name == "tiltedColliders")
                        go.SetActive(false);
                    return go;
                default:
                    return k.Child(Nice(name));
            }
        }

        static GameObject Mesh(Kit k, string name)
        {
            // A child named from the field, with the quad and blank material.
            GameObject go = k.Child(Nice(name));
            Renderable(go);
            return go;
        }

        static ParticleSystem Particles(GameObject go)
        {
            // An existing system is reused; the renderer is added only when missing and gets the
            // blank material.
            ParticleSystem particles = go.GetComponent<ParticleSystem>() ?? go.AddComponent<ParticleSystem>();
            if (go.GetComponent<ParticleSystemRenderer>() == null)
                go.AddComponent<ParticleSystemRenderer>().sharedMaterial = assets.material;
            return particles;
        }

        /// <summary>"explosionEffect" -> "Explosion Effect".</summary>
        static string Nice(string field)
        {
            // A space goes before each capital that follows a non-capital, and the first letter is
            // raised. "pingMeshRenderer" becomes "Ping Mesh Renderer", while a run of capitals
            // stays together: "aiHUD" becomes "Ai HUD".
            var text = new System.Text.StringBuilder();
            for (int i = 0; i < field.Length; i++)
            {
                if (i > 0 && char.IsUpper(field[i]) && !char.IsUpper(field[i - 1]))
                    text.Append(' ');
                text.Append(i == 0 ? char.ToUpper(field[i]) : field[i]);
            }
            return text.ToString();
        }

        static string Kind(string table, string field, string fallback)
        {
            // Finds the pair whose key matches the field, with spaces trimmed. A null table counts
            // as empty. When no key matches, the fallback is returned; for "explosionEffect=Blast"
            // and the field explosionEffect the result is "Blast".
            foreach (string pair in (table ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=');
                if (parts[0].Trim() == field)
                    return parts[1].Trim();
            }
            return fallback;
        }

        // ---- the parts some classes need beyond their field types ----

        /// <summary>
        /// A human: the collider it stands on (and a taller one while carrying), the ground test colliders,
        /// the detectors it picks up and pushes with, and the points a player needs.
        /// </summary>
        static void HumanParts(Kit k)
        {
            // regularCollider and pickUpCollider are GameObject fields, so Furnish already gave
            // each a child. Here each child gets its box.
            HumanBase human = k.Get<HumanBase>();
            BoxCollider2D regular = human.regularCollider.AddComponent<BoxCollider2D>();
            regular.size = k.spec.size;
            BoxCollider2D pickUp = human.pickUpCollider.AddComponent<BoxCollider2D>();
            // The carrying box grows by carryHeight and is raised by half of it, so its bottom
            // stays where the regular box's bottom is. With a carryHeight of 1 the box is 0.8 x
            // 2.2 with offset 0.5, and its bottom is still at -0.6.
            pickUp.size = new Vector2(k.spec.size.x, k.spec.size.y + human.carryHeight);
            pickUp.offset = new Vector2(0f, human.carryHeight / 2f);
            human.pickUpCollider.SetActive(false);
            // Both ground test boxes sit 0.4 below the centre; the air test box is wider, 0.8
            // against 0.6.
            human.groundedTestCollider.transform.localPosition = new Vector2(0f, -0.4f);
            ((BoxCollider2D)human.groundedTestCollider).size = new Vector2(0.6f, 0.4f);
            ((BoxCollider2D)human.airTestCollider).size = new Vector2(0.8f, 0.4f);
            human.airTestCollider.transform.localPosition = new Vector2(0f, -0.4f);
            human.pickupDetector.distanceThreshold = 1f;
            // Takes the first CycleAnimator on the root, which is the one RootParts added.
            human.GetComponent<CycleAnimator>().numberOfFrames = 4;
            if (human is Player player)
            {
                // Three doggy spawn points at x -1, 0 and 1, half a unit up, under the player's
                // recreateDoggyRoot child.
                for (int i = 0; i < 3; i++)
                    SceneKit.Child("Spawn Point " + (i + 1), player.recreateDoggyRoot).transform.localPosition = new Vector2(i - 1f, 0.5f);
            }
        }

        /// <summary>CycleAnimator/EyeAnimator/GroundController are read from the root by these classes.</summary>
        static readonly Dictionary<Type, Type[]> RootParts = new Dictionary<Type, Type[]>
        {
            { typeof(Bird), new[] { typeof(GroundController), typeof(CycleAnimator), typeof(EyeAnimator) } },
            { typeof(Blargh), new[] { typeof(EyeAnimator) } },
            { typeof(Hopper), new[] { typeof(GroundController), typeof(EyeAnimator) } },
            { typeof(Plopp), new[] { typeof(GroundController), typeof(EyeAnimator) } },
            { typeof(LilAlien), new[] { typeof(GroundController), typeof(CycleAnimator), typeof(EyeAnimator) } },
            { typeof(Morphy), new[] { typeof(GroundController), typeof(CycleAnimator), typeof(EyeAnimator) } },
            { typeof(Speedy), new[] { typeof(GroundController), typeof(CycleAnimator), typeof(EyeAnimator) } },
            { typeof(Player), new[] { typeof(GroundController), typeof(CycleAnimator), typeof(EyeAnimator) } },
            { typeof(NonsenseCharacter), new[] { typeof(GroundController), typeof(CycleAnimator), typeof(EyeAnimator) } },
            { typeof(Doggy), new[] { typeof(CycleAnimator), typeof(EyeAnimator), typeof(DoggyPlayerController) } },
            { typeof(Pluto), new[] { typeof(PlutoThrustController) } }
        };

        static void GunVariations(Kit k)
        {
            // A blast gun, a zap gun, a stack gun (stops while the relay stack is full), a heal gun, and one
            // whose shots turn cubes into Plopps.
            string[] bullets = { "Blast", "Zap", "Stack", "Heal", "Transmute" };
            Color[] colors = { Color.red, Color.yellow, Color.magenta, Color.green, Color.cyan };
            // Both arrays are indexed by variation, so the row's five variations must not exceed
            // their five entries. Variation 2 is the stack gun and variation 3 is immune to
            // infection.
            k.Each<Gun.Variation>("variations", (v, i) =>
            {
                v.bullet = assets.Bullet(bullets[i]);
                v.color = colors[i];
                v.isStackGun = i == 2;
                v.immuneToInfection = i == 3;
            });
        }

        static void RayVariations(Kit k)
        {
            // The three damage types line up with the row's three variations. Heal is variation 1,
            // which is also the variation Cop marks as not dangerous nearby.
            DestructableBase.DamageType[] types = { DestructableBase.DamageType.Zap, DestructableBase.DamageType.Heal, DestructableBase.DamageType.Stack };
            k.Each<RayEmitter.Variation>("variations", (v, i) =>
            {
                v.damageType = types[i];
                v.disableIfStackIsFull = types[i] == DestructableBase.DamageType.Stack;
            });
            // The two ray sources sit 0.3 either side of the centre, 0.6 up.
            k.Get<RayEmitter>().raySourceA.localPosition = new Vector2(-0.3f, 0.6f);
            k.Get<RayEmitter>().raySourceB.localPosition = new Vector2(0.3f, 0.6f);
        }

        static void PlutoParts(Kit k)
        {
            // Pluto fires the Zap bullet, whose explosion deals Zap damage in a 0.6 radius.
            k.Get<Pluto>().bullet = assets.Bullet("Zap");
            // The thrust sound follows thrusters the controller drives.
            PlutoThrustController thrust = k.Get<PlutoThrustController>();
            // The first thrust sound group is given every lift thruster, left followed by right.
            thrust.thrustSoundGroups[0].thrusters = thrust.leftLiftThrusters.Concat(thrust.rightLiftThrusters).ToArray();
        }

        /// <summary>
        /// A talking cube: its kind is its talk group, it talks with its own kind, and it has voices of its own
        /// (a talker is unwilling to talk beside one with the same voice; the configuration's hash picks one).
        /// </summary>
        static void Talker(Kit k)
        {
            TalkableBase talker = k.Get<TalkableBase>();
            // The row id is parsed as a TalkGroup name, so "Blargh", "Hopper" and "Plopp" must
            // each name a member; an unknown name throws.
            talker.talkGroup = (TalkableBase.TalkGroup)Enum.Parse(typeof(TalkableBase.TalkGroup), k.spec.id);
            // The compatible groups are a bit mask holding only the cube's own group. A group with
            // value 2 gives 1 << 2 = 4.
            talker.compatibleTalkGroups = (TalkableBase.TalkGroup)(1 << (int)talker.talkGroup);
            // Four voice trackers, named from the id with "Voice 1" to "Voice 4".
            talker.amplitudeTrackers = Enumerable.Range(1, 4).Select(i => Assets.Tracker(k.spec.id + " Voice " + i)).ToArray();
        }

        static void DoggyParts(Kit k)
        {
            // The AI controller is added in setup, after Furnish has run, so it is furnished here
            // itself. It shares the dog's regular ground controller instead of getting another
            // one.
            Doggy doggy = k.Get<Doggy>();
            DoggyAIController ai = k.root.AddComponent<DoggyAIController>();
            ai.groundController = doggy.regularGroundController;
            Furnish(ai, k, false);
        }

        // ---- damage ----

        /// <summary>
        /// The damage settings of a destructable, one asset per damage type: what a blast, a spike, a ray ...
        /// does to it. Items and bodies are pushed by blasts, puffs and zaps, stacked by stack damage and lost
        /// when they fall out of the zone; humans also lose hearts (and die when none are left); a row adds the
        /// reactions its class's callbacks handle.
        /// </summary>
        static void Damage(DestructableBase destructable, Spawnable s)
        {
            // Non-Uurnog items fall out to death and can be stacked. Humans have the full set.
            // Uurnog-category bodies only get pushed. Doors, Things and static Solids start with
            // nothing.
            string defaults = s.body == Body.Item && s.category != "Uurnog" ? "Blast:push Puff:push Zap:push Stack:stack Fall:death"
                : s.body == Body.Human ? "Blast:push,death Puff:push Zap:push,callback,delayed Hurt:push,callback,delayed Rail:push,callback,delayed Use:callback Heal:callback Fall:death"
                : s.body == Body.Item ? "Blast:push Puff:push" : "";
            var reactions = new Dictionary<string, string>();
            // Row reactions are appended to the defaults by damage type. For the Bomb, Blast
            // becomes "push,push,use", Heal becomes "callback" and Rail becomes "delayed".
            // Repeated words cost nothing, since each sets the same value again.
            foreach (string part in (defaults + " " + s.damage).Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = part.Split(':');
                reactions[kv[0]] = reactions.TryGetValue(kv[0], out string before) ? before + "," + kv[1] : kv[1];
            }
            foreach (var pair in reactions)
                Set(destructable, pair.Key.ToLowerInvariant() + "Settings", assets.Damage(pair.Value));
        }

        // ---- cops ----

        static ConfigurationCopBase Cop(Spawnable s, SpawnableBase prefab, Transform holder)
        {
            // The cop is a child named after the row, under the holder, and its public fields are
            // then filled according to their types.
            ConfigurationCopBase cop = (ConfigurationCopBase)SceneKit.Child(s.id + " Cop", holder, s.cop).GetComponent(s.cop);
            foreach (FieldInfo f in s.cop.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type t = f.FieldType;
                if (t == typeof(ConfigurationCopBase.ParameterInfo))
                    f.SetValue(cop, Labels(s));
                else if (t.IsInstanceOfType(prefab))
                    f.SetValue(cop, prefab);
                else if (t == typeof(Mesh))
                    f.SetValue(cop, assets.quad);
                else if (t == typeof(Mesh[]))
                    f.SetValue(cop, Enumerable.Repeat(assets.quad, f.Name.Contains("ariation") || f.Name.Contains("Sprites") ? s.variations : 10).ToArray());
                else if (t == typeof(bool[]))
                    f.SetValue(cop, new bool[s.variations]);
                else if (t == typeof(HumanVariations))
                    f.SetValue(cop, assets.humans);
                else if (t == typeof(BoxCop.Variation[]))
                    f.SetValue(cop, Enumerable.Range(0, s.variations).Select(i => new BoxCop.Variation { meshByChildcount = Enumerable.Repeat(assets.quad, 10).ToArray() }).ToArray());
            }
            // Direction is offered only when the labels contain "dir". Remote bombs and triggers
            // are dangerous to use, and the Infection is the one that always hurts on touch and is
            // immune to infection.
            if (cop is GeneralCop general)
            {
                general.useDirection = s.labels.Contains("dir");
                general.isDangerousWhenUsed = s.type == typeof(RemoteBomb) || s.type == typeof(RemoteTrigger);
                general.alwaysHurtsWhenTouched = general.isImmuneToInfection = s.type == typeof(Infection);
            }
            if (cop is DoggyCop doggy)
                doggy.immuneToInfection = true;
            if (cop is RotatorCop rotator)
                rotator.useDirection = false;
            if (cop is RayEmitterCop ray)
                ray.proximityDangerStatuses = Enumerable.Range(0, s.variations).Select(i => i != 1).ToArray();
            if (cop is UurnogModuleCop module)
            {
                // All four module floats are capped at 10.
                module.floatAMax = module.floatBMax = module.floatCMax = module.floatDMax = 10f;
                // The gun module's D is the bullet's toLerp, which Bullet divides by.
                if (s.type == typeof(UurnogGunModule))
                    module.floatDMin = 0.1f;
            }
            return cop;
        }

        /// <summary>The editor labels of the settings a class reads ("" hides a setting).</summary>
        static ConfigurationCopBase.ParameterInfo Labels(Spawnable s)
        {
            var info = new ConfigurationCopBase.ParameterInfo();
            // "fA=Armed;spikes" becomes fA mapped to "Armed" and spikes mapped to "". A key given
            // twice makes ToDictionary throw.
            var labels = s.labels.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('=')).ToDictionary(l => l[0], l => l.Length > 1 ? l[1] : "");
            // A missing key hides the setting. A key with no value shows the fallback, so "dir"
            // gives "Direction". A key with a value shows that value. The float and string slots
            // fall back to "", so they show only when named.
            string Label(string key, string fallback) => labels.TryGetValue(key, out string value) ? (value == "" ? fallback : value) : "";
            info.price = s.body == Body.Item ? "Price" : "";
            info.spikes = Label("spikes", "Spikes");
            info.direction = Label("dir", "Direction");
            info.rotation = Label("rot", "Rotation");
            // An explicit "v" label wins. Otherwise the label "Variation" appears only when the
            // row has more than one variation.
            info.variation = labels.ContainsKey("v") ? labels["v"] : s.variations > 1 ? "Variation" : "";
            info.floatA = Label("fA", "");
            info.floatB = Label("fB", "");
            info.floatC = Label("fC", "");
            info.floatD = Label("fD", "");
            info.stringA = Label("sA", "");
            // "ch=4" allows four children; with no ch label the count is 0.
            info.maxChildren = labels.TryGetValue("ch", out string children) ? int.Parse(children) : 0;
            return info;
        }

        // ---- stickers and the leash ----

        static T Sticker<T>(string name, bool localized, Action<Kit> setup) where T : StickerBase
        {
            // A sticker is a Text root with the blank material. Its Kit has no row, so Furnish
            // sizes things as 1 x 1 and makes one entry for each data array.
            GameObject root = SceneKit.Prefab(name, typeof(Text));
            root.GetComponent<Text>().material = assets.material;
            if (localized)
                root.AddComponent<LocalizedText>();
            T sticker = root.AddComponent<T>();
            sticker.sortLayer = "Effects";
            Kit k = new Kit(root, null);
            Furnish(sticker, k, false);
            setup?.Invoke(k);
            return sticker;
        }

        static Leash LeashPrefab()
        {
            // The link template is a 0.2 box on the leash layer, which the collision rules keep
            // clear of characters, items and detectors; its mass is 0.05.
            Rigidbody2D link = SceneKit.Prefab<Rigidbody2D>("Leash Link");
            link.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.2f);
            link.gameObject.layer = LeashLayer;
            link.mass = 0.05f;

            Leash leash = SceneKit.Prefab("Leash", typeof(LineRenderer), typeof(Leash)).GetComponent<Leash>();
            leash.GetComponent<LineRenderer>().sharedMaterial = assets.material;
            leash.linkTemplate = link;
            // Both trackers are kinematic rigidbodies under the leash, one for each end.
            leash.playerTracker = SceneKit.Child<Rigidbody2D>("Player Tracker", leash.transform);
            leash.doggyTracker = SceneKit.Child<Rigidbody2D>("Doggy Tracker", leash.transform);
            leash.playerTracker.isKinematic = leash.doggyTracker.isKinematic = true;
            Furnish(leash, new Kit(leash.gameObject, null), false);
            return leash;
        }

        // ---- shared assets ----

        /// <summary>The blank art, silent sounds, explosions and bullets the prefabs share (made once per World build).</summary>
        sealed class Assets
        {
            /// <summary>
            /// These are created once per Assets instance and shared by every prefab, cop, tilemap
            /// and sticker that Fill builds.
            /// </summary>
            public readonly Mesh quad = Quad();
            public readonly Material material = new Material(Shader.Find("Sprites/Default")) { name = "Blank" };
            public readonly PhysicsMaterial2D physics = new PhysicsMaterial2D { name = "Blank" };
            public readonly HumanVariations humans = Common.HumanVariations();
            /// <summary>
            /// The caches are keyed by name, kind or reaction string, so repeated requests return
            /// the same asset.
            /// </summary>
            readonly Dictionary<string, Bleep> bleeps = new Dictionary<string, Bleep>();
            readonly Dictionary<string, Explosion> explosions = new Dictionary<string, Explosion>();
            readonly Dictionary<string, Bullet> bullets = new Dictionary<string, Bullet>();
            readonly Dictionary<string, DamageModuleSettings> damage = new Dictionary<string, DamageModuleSettings>();
            ParticleSystem particles;
            Game game;

            /// <summary>A silent bleep with twelve clips, so index-based plays (countdowns up to 9) find one.</summary>
            public Bleep Bleep(string field)
            {
                // The cache key is the spaced name, so "BlastExplode" and "blastExplode" both map
                // to "Blast Explode" and share one bleep.
                string name = Nice(field);
                if (!bleeps.TryGetValue(name, out Bleep bleep))
                {
                    bleep = SceneKit.Asset<Bleep>();
                    bleep.name = name;
                    bleep.audioClips = Enumerable.Range(0, 12).Select(i => Common.Silence(name + " " + i)).ToArray();
                    bleeps[name] = bleep;
                }
                return bleep;
            }

            /// <summary>
            /// The explosions: "Effect" only shows particles; Blast, Puff, Zap, Stack and Heal damage what is in
            /// their radius with that damage type; Infect, Item, Orb, Transmute and Warp are the classes of the same name.
            /// </summary>
            public Explosion Explosion(string kind)
            {
                // Explosions are built once per kind, so every bullet and every field asking for
                // "Blast" shares one prefab.
                if (explosions.TryGetValue(kind, out Explosion explosion))
                    return explosion;
                // Only the five kinds listed get their own class; Effect, Blast, Puff, Zap, Stack
                // and Heal are plain Explosion.
                Type type = kind switch
                {
                    "Infect" => typeof(InfectExplosion),
                    "Item" => typeof(ItemExplosion),
                    "Orb" => typeof(OrbExplosion),
                    "Transmute" => typeof(TransmuteCubeExplosion),
                    "Warp" => typeof(WarpExplosion),
                    _ => typeof(Explosion)
                };
                GameObject root = SceneKit.Prefab(kind + " Explosion", type);
                explosion = root.GetComponent<Explosion>();
                explosion.sortLayer = "Effects";
                // Every explosion gets one colour particle child and its own "Explode" bleep.
                explosion.colorParticleSystems = new[] { WorldSpawnables.Particles(SceneKit.Child("Particles", root.transform)) };
                explosion.explodeSFX = Bleep(kind + "Explode");
                (bool damage, DestructableBase.DamageType damageType, float radius, float force) = kind switch
                {
                    "Blast" => (true, DestructableBase.DamageType.Blast, 2.5f, 8f),
                    "Puff" => (true, DestructableBase.DamageType.Puff, 1.5f, 4f),
                    "Zap" => (true, DestructableBase.DamageType.Zap, 0.6f, 3f),
                    "Stack" => (true, DestructableBase.DamageType.Stack, 0.6f, 0f),
                    "Heal" => (true, DestructableBase.DamageType.Heal, 1.5f, 0f),
                    "Infect" => (true, DestructableBase.DamageType.Puff, 2f, 2f),
                    "Transmute" => (true, DestructableBase.DamageType.Puff, 1.5f, 2f),
                    _ => (false, DestructableBase.DamageType.Puff, 2f, 0f)
                };
                // Blast reaches 2.5 units with force 8. Stack and Heal push with force 0. Infect
                // and Transmute deal Puff damage. Effect, Item, Orb and Warp take the default case
                // and apply no damage.
                explosion.applyDamage = damage;
                explosion.damageType = damageType;
                explosion.radius = radius;
                explosion.blastForce = force;
                if (explosion is InfectExplosion infect)
                    infect.infectConfiguration = "id=Infection";
                if (explosion is TransmuteCubeExplosion transmute)
                {
                    // The transmuted cube is built from the "Plopp" row id and the Plopp class's
                    // full name, so both must match that row.
                    transmute.destinationPrefabID = "Plopp";
                    transmute.destinationTypeString = typeof(Plopp).FullName;
                }
                explosions[kind] = explosion;
                return explosion;
            }

            /// <summary>A bullet that flies without gravity and sets off the explosion of its kind where it hits.</summary>
            public Bullet Bullet(string kind)
            {
                // A bullet is a trigger on the detector layer with gravity off. It carries the
                // explosion of its own kind, so asking for a "Transmute" bullet also builds the
                // Transmute explosion.
                if (bullets.TryGetValue(kind, out Bullet bullet))
                    return bullet;
                GameObject root = SceneKit.Prefab(kind + " Bullet", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(Bullet));
                root.layer = DetectorLayer;
                root.GetComponent<Rigidbody2D>().gravityScale = 0f;
                root.GetComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.2f);
                root.GetComponent<BoxCollider2D>().isTrigger = true;
                bullet = root.GetComponent<Bullet>();
                bullet.sortLayer = "Effects";
                bullet.explosionPrefab = Explosion(kind);
                bullet.shootSFX = Bleep(kind + "Shoot");
                GameObject trail = SceneKit.Child("Trail", root.transform);
                WorldSpawnables.Particles(trail);
                bullet.trailParticleDestructor = trail.AddComponent<AutoDestructParticleSystem>();
                bullets[kind] = bullet;
                return bullet;
            }

            /// <summary>A particle system prefab, for the systems a class instantiates itself.</summary>
            public ParticleSystem Particles()
            {
                // Made once and shared by every data object that needs a particle system.
                if (particles == null)
                    particles = WorldSpawnables.Particles(SceneKit.Prefab("Particles"));
                return particles;
            }

            public DamageModuleSettings Damage(string reactions)
            {
                // Reactions are a comma list, and the cache key is the whole string. "push" gives
                // a push vector of (0.5, 1). "delayed" waits 0.1 seconds. Both "death" and the two
                // stack reactions take the Effect explosion as their effect.
                if (damage.TryGetValue(reactions, out DamageModuleSettings settings))
                    return settings;
                settings = SceneKit.Asset<DamageModuleSettings>();
                settings.name = reactions;
                foreach (string reaction in reactions.Split(','))
                {
                    switch (reaction)
                    {
                        case "push": settings.pushVector = new Vector2(0.5f, 1f); break;
                        case "death": settings.death = true; settings.deathEffect = Explosion("Effect"); break;
                        case "use": settings.use = true; break;
                        case "callback": settings.callback = true; break;
                        case "delayed": settings.delayedCallback = true; settings.delayedCallbackTime = 0.1f; break;
                        case "stack": settings.stack = true; settings.stackEffect = Explosion("Effect"); break;
                        case "stackPlayer": settings.stackPlayer = true; settings.stackEffect = Explosion("Effect"); break;
                    }
                }
                // The push vector is zeroed whenever the list has no push, so a list such as
                // "callback" never keeps whatever value the new asset started with.
                if (!reactions.Contains("push"))
                    settings.pushVector = Vector2.zero;
                damage[reactions] = settings;
                return settings;
            }

            /// <summary>The computer's mini-game: the one that the loading screens play too.</summary>
            public Game Game()
            {
                // The minigame is made on first request and reused for every computer.
                return game ?? (game = Common.Minigame());
            }

            /// <summary>A 1x1 quad: blank art with a size, so code that measures a mesh's bounds finds one.</summary>
            static Mesh Quad()
            {
                // Four corners of a unit square centred on the origin, joined into two triangles.
                // RecalculateBounds gives the mesh a 1 x 1 bound.
                Mesh mesh = new Mesh { name = "Blank" };
                mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
                mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
                mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
                mesh.RecalculateBounds();
                return mesh;
            }

            /// <summary>A talking cube's voice: one silent line per category their talk reads, with a flat amplitude.</summary>
            public static AmplitudeTracker Tracker(string name)
            {
                // Six entries, one per talk category, each with a silent clip of the category's
                // name.
                AmplitudeTracker tracker = SceneKit.Asset<AmplitudeTracker>();
                tracker.name = name;
                foreach (string category in new[] { "Hello", "Goodbye", "Hurt", "Question", "Answer", "Flexible" })
                {
                    var entry = new AmplitudeTracker.Entry { audioClip = Common.Silence(category), category = category };
                    // The sampled amplitude is data the asset keeps (baked from the clip): half a second of silence.
                    Set(entry, "sampleRate", 30f);
                    // Fifteen samples at thirty per second fill the half second; both are private
                    // fields, so Set writes them.
                    Set(entry, "sampledData", new float[15]);
                    tracker.entries.Add(entry);
                }
                return tracker;
            }
        }

        // ---- tilemaps ----

        sealed class TilemapKind
        {
            /// <summary>
            /// A tilemap row. Kinds that do not set sortLayer draw at "Middle 0", and the first row
            /// of the table becomes the default prefab.
            /// </summary>
            public string id, category, sortLayer = "Middle 0";
            public Type type;
            public Color[] colors;              // the inner colours of the shape layer (D paints it) and the fill layer (F)
            public bool fillInShape;            // the fill layer recolours the shape's tiles only and leaves the collider to the shape
            public bool solid;                  // tiles become the polygon collider on the tilemap layer
            public Type[] modifiers = new Type[0];
            public string exposed = "";         // "field=Label:min:max;..."
            public Action<TilemapBuilder> setup;
        }

        /// <summary>
        /// Terrain comes first, so it becomes the TilemapManager's default prefab.
        /// </summary>
        static TilemapKind[] TilemapTable()
        {
            return new[]
            {
                new TilemapKind { id = "Terrain", category = "Terrain", type = typeof(TilemapBuilder), colors = new[] { new Color(0.45f, 0.35f, 0.3f), new Color(0.35f, 0.5f, 0.25f) }, fillInShape = true, solid = true },
                new TilemapKind { id = "Railroad", category = "Terrain", type = typeof(Railroad), colors = new[] { new Color(0.5f, 0.5f, 0.55f), new Color(0.55f, 0.4f, 0.3f) }, fillInShape = true, solid = true, exposed = "xSpeed=Speed:-40:40", setup = RailroadParts },
                new TilemapKind { id = "Wind", category = "Effects", type = typeof(Wind), sortLayer = "Front 0", colors = new[] { new Color(1f, 1f, 1f, 0.3f), new Color(1f, 1f, 1f, 0.6f) }, modifiers = new[] { typeof(WindModifier) }, exposed = "weakForce=Weak Force:-50:50;strongForce=Strong Force:-50:50", setup = WindParts },
                new TilemapKind { id = "Clouds", category = "Decoration", type = typeof(Clouds), sortLayer = "Back 0", colors = new[] { new Color(0.9f, 0.9f, 1f, 0.8f), new Color(1f, 1f, 1f, 0.9f) }, fillInShape = true, exposed = "xSpeed=Speed X:-5:5;ySpeed=Speed Y:-5:5", setup = b => ((Clouds)b).xSpeed = 0.5f },
                new TilemapKind { id = "Metal Cover", category = "Decoration", type = typeof(MetalCover), sortLayer = "Front 1", colors = new[] { new Color(0.6f, 0.62f, 0.7f), new Color(0.45f, 0.47f, 0.55f) }, fillInShape = true, exposed = "blendMinOpacity=Minimum Opacity:0:1" },
                new TilemapKind { id = "AI Guide", category = "Guides", type = typeof(AIGuide), sortLayer = "Front 2", colors = new[] { new Color(0f, 1f, 0f, 0.4f), new Color(1f, 0f, 1f, 0.4f) }, setup = AIGuideParts }
            };
        }

        /// <summary>
        /// One tilemap prefab per builder type: builder, mesh filter and renderer, mesh system, generator, two
        /// Tilemap layers, shape and fill (each with a generated tileset), the kind's mesh modifiers, and last the end
        /// relay that puts the mesh on the filter (and the tile outlines on the polygon collider of a solid kind).
        /// </summary>
        static void FillTilemaps(TilemapManager tilemapManager)
        {
            var infos = new List<TilemapManager.TilemapInfo>();
            var categories = new List<TilemapManager.TilemapCategory>();
            foreach (TilemapKind kind in TilemapTable())
            {
                // The prefab root carries the builder's mesh filter, renderer, mesh system and
                // generator. The blank material goes on the renderer.
                GameObject root = SceneKit.Prefab(kind.id, typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshSystem), typeof(TilemapGenerator));
                root.GetComponent<MeshRenderer>().sharedMaterial = assets.material;
                // One Uurnog.Tilemap per colour, in order: index 0 is the shape layer and index 1
                // the fill layer. Each gets its own generated tileset. WindParts and the
                // fillInShape step rely on this order.
                foreach (Color color in kind.colors)
                    root.AddComponent<Uurnog.Tilemap>().innerTileset = Tileset(color);
                if (kind.fillInShape)
                {
                    Uurnog.Tilemap fill = root.GetComponents<Uurnog.Tilemap>()[1];
                    // The fill layer becomes a mask that passes collision through, so it recolours
                    // tiles while the shape layer alone decides the collider.
                    fill.mask = true;
                    fill.innerOperator = Uurnog.Tilemap.CollisionOperator.Pass;
                }
                foreach (Type modifier in kind.modifiers)
                    root.AddComponent(modifier);
                // The relay is added after the modifiers, keeping the component order given above
                // it.
                TilemapEndRelay relay = root.AddComponent<TilemapEndRelay>();
                if (kind.solid)
                {
                    // Only solid kinds get the tilemap layer and a polygon collider for the relay
                    // to fill; the others stay on layer 0 with no collider.
                    root.layer = TilemapLayer;
                    root.AddComponent<PolygonCollider2D>();
                    relay.generatePolygonCollider = true;
                }
                TilemapBuilder builder = (TilemapBuilder)root.AddComponent(kind.type);
                builder.prefab = kind.id;
                builder.sortLayer = kind.sortLayer;
                // "xSpeed=Speed:-40:40" splits on '=' and ':' into field xSpeed, label Speed,
                // minimum -40 and maximum 40. A minus sign is not a separator, and parsing uses
                // the invariant culture.
                builder.exposedParameters = kind.exposed.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(e =>
                {
                    string[] parts = e.Split('=', ':');
                    return new TilemapBuilder.ExposedParameter
                    {
                        monoBehaviour = builder, fieldType = TilemapBuilder.FieldType.Float, field = parts[0], label = parts[1],
                        floatMinValue = float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture),
                        floatMaxValue = float.Parse(parts[3], System.Globalization.CultureInfo.InvariantCulture)
                    };
                }).ToArray();
                // Setup runs after the builder's fields are set, so it can read its layers and
                // relay.
                kind.setup?.Invoke(builder);
                infos.Add(new TilemapManager.TilemapInfo
                {
                    id = kind.id, category = kind.category, prefab = builder,
                    previewMaterial = assets.material, paintPreviewMaterial = assets.material
                });
                // The first kind in each category gives that category its preview generator.
                // Categories are listed in order of first appearance: Terrain, Effects,
                // Decoration, Guides.
                if (!categories.Any(c => c.name == kind.category))
                    categories.Add(new TilemapManager.TilemapCategory { name = kind.category, previewGenerator = root.GetComponent<TilemapGenerator>(), previewMaterial = assets.material });
            }
            Set(tilemapManager, "categories", categories.ToArray());
            Set(tilemapManager, "tilemapInfos", infos.ToArray());
            tilemapManager.defaultPrefab = infos[0].prefab;
        }

        /// <summary>
        /// A tileset of plain colours: cells of 4 pixels, one two-cell column pair per neighbour status (8), one
        /// group of rows. Each quarter tile is the fill colour, with a darker line on the sides whose neighbour
        /// tile is empty, so edge tiles mix colours and inner tiles stay one colour.
        /// </summary>
        static Tileset Tileset(Color fill)
        {
            const int cell = 4;
            // The texture is 8 statuses x 2 cells x 4 pixels wide (64) and 2 cells tall (8), with
            // point filtering so the lines stay sharp.
            Texture2D texture = new Texture2D(8 * 2 * cell, 2 * cell) { name = "Tileset", filterMode = FilterMode.Point };
            // The edge colour is halfway to black with the fill's alpha kept. The Terrain shape
            // colour (0.45, 0.35, 0.3) gives (0.225, 0.175, 0.15).
            Color edge = Color.Lerp(fill, Color.black, 0.5f);
            edge.a = fill.a;
            for (int y = 0; y < texture.height; y++)
            {
                for (int x = 0; x < texture.width; x++)
                {
                    // Each 8-pixel column band is one status. Within it, the second cell is the
                    // right quarter and the upper cell row is the top quarter.
                    int status = x / (2 * cell);
                    bool right = (x / cell) % 2 == 1, top = (y / cell) % 2 == 1;
                    int px = x % cell, py = y % cell;
                    // With bit 4 of the status clear, the quarter's outer pixel column is drawn in
                    // the edge colour; with bit 2 clear, its outer pixel row is. Status 6 keeps
                    // only the outer corner pixel. At x 15, y 0 (status 1, right quarter, px 3)
                    // the pixel is an edge; at x 13, y 2 it is fill.
                    bool horizontalEdge = (status & 4) == 0 && px == (right ? cell - 1 : 0);
                    bool verticalEdge = (status & 2) == 0 && py == (top ? cell - 1 : 0);
                    bool corner = status == 6 && px == (right ? cell - 1 : 0) && py == (top ? cell - 1 : 0);
                    texture.SetPixel(x, y, horizontalEdge || verticalEdge || corner ? edge : fill);
                }
            }
            // Apply uploads the pixels that SetPixel wrote; until then they are not on the GPU.
            texture.Apply();
            Tileset tileset = SceneKit.Asset<Tileset>();
            tileset.name = "Tileset";
            tileset.texture = texture;
            // The cell size matches the 4-pixel cells drawn above.
            tileset.cellSize = cell;
            return tileset;
        }

        static void RailroadParts(TilemapBuilder builder)
        {
            // The rails damage and shove what touches their tiles: a trigger copy of the tile outlines.
            GameObject area = SceneKit.Child("Damage Area", builder.transform, typeof(PolygonCollider2D), typeof(RailroadDamageArea));
            area.GetComponent<PolygonCollider2D>().isTrigger = true;
            area.layer = DetectorLayer;
            TilemapEndRelay relay = builder.GetComponent<TilemapEndRelay>();
            relay.auxiliaryCollider = area.GetComponent<PolygonCollider2D>();
            relay.auxiliaryColliderMode = TilemapEndRelay.AuxiliaryColliderMode.Polygon;
        }

        static void WindParts(TilemapBuilder builder)
        {
            // The builder's Tilemap layers come back in the order they were added: main is the
            // shape layer and accent is the fill layer.
            Uurnog.Tilemap[] layers = builder.GetComponents<Uurnog.Tilemap>();
            ((Wind)builder).main = layers[0];
            ((Wind)builder).accent = layers[1];
        }

        static void AIGuideParts(TilemapBuilder builder)
        {
            // The ping is a renderable child whose renderer the guide drives. With showInPlaymode
            // false, the guide is not shown in play mode.
            GameObject ping = SceneKit.Child("Ping", builder.transform);
            Renderable(ping);
            ((AIGuide)builder).pingMeshRenderer = ping.GetComponent<MeshRenderer>();
            builder.showInPlaymode = false;
        }
    }
}
