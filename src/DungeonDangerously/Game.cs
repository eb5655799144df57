/*
 * Runs a small grid dungeon minigame. Initialize sizes an int tile map from the debug camera's
 * aspect and fills it with random houses, mud and a solid central block. It then places the
 * player, gems and enemies and spawns a GameObject for each tile that has a template. Update moves
 * transitionT toward 1, or toward 0 after ExitGame, and Thing components read it to show or hide
 * themselves. Once transitionT is fully 1, input moves the player one tile per moveInterval, and
 * halfway through each interval every enemy runs its handler. Tile positions live in three
 * dictionaries that must change together: entities keyed by tile, and gems and enemies keyed by
 * GameObject.
 */
using Gadgets;
using DravaVia;
using System;
using System.Collections.Generic;
using System.Linq;
using Uurnog;
using UnityEngine;

namespace DungeonDangerously {
    public class Game : MonoBehaviour {

        /// <summary>
        /// Order matters: (int)Entity indexes both entityTemplates and enemyHandlers, and the
        /// Player and Gem slots in enemyHandlers stay null.
        /// </summary>
        public enum Entity {Player, 
            Gem, Bone, Orb, Alien, Eyes, SnakeEyes}
        /// <summary>
        /// Stored as ints in map and used as indices into tileTemplates; Void is 0, so a freshly
        /// allocated map is all Void.
        /// </summary>
        private enum Tile {Void, Wall0, 
            Wall1, InvisibleWall, Rock0, Rock1, Mud, SolidWall}

        private HumanInputManagerBase humanInputManager;
        /// <summary>
        /// Counts enemy turns; Bone reads its parity to move only on even turns.
        /// </summary>
        private int enemyStep;

        [Header("General")]
        public Vector3 scaleMultiplier = Vector3.one * 1.7f;
        public Material sourceMaterial;
        private Material material;
        public Color damageColor = Color.red;
        public Color gemColor = Color.cyan;
        public Color killEnemyColor = Color.yellow;
        public float colorEffectTime = .25f;
        /// <summary>
        /// -1 means no colour effect is active; a positive value counts down to 0, at which point
        /// both material colours are reset.
        /// </summary>
        private float colorEffectCountdown = -1.0f;
        public float moveThreshold = 0.7f;

        public bool isExiting { get; private set; }
        [Header("Transition")]
        public float transitionSpeed = 1.0f;
        /// <summary>
        /// Stays in 0..1; gameplay input and enemy turns run only at exactly 1.
        /// </summary>
        public float transitionT { get; private set; } = 0.0f;

        [Header("Generation")]
        public AnimationCurve wallChances = 
            AnimationCurve.Linear(0f, 0.02f, 1f, 1f);
        [Header("Templates")]
        public GameObject borderTemplate;
        public GameObject[] tileTemplates;
        public GameObject[] entityTemplates;
        public int worldHeight = 23;
        private IntVector2 worldSize;
        private IntVector2 center;
        public IntVector2 centerHouseHalfSize = new IntVector2(8, 4);
        /// <summary>
        /// Indexed [x, y] from 0; world positions subtract center so the middle tile sits at the
        /// local origin.
        /// </summary>
        private int[,] map;
        /// <summary>
        /// Holds objects only for tiles that had a template; digging mud destroys the object stored
        /// here.
        /// </summary>
        private GameObject[,] mapGameObjects;

        [Header("Entities")]
        private Dictionary<IntVector2, KeyValuePair<Entity, GameObject>> 
            entities = new Dictionary<IntVector2, 
            KeyValuePair<Entity, GameObject>>();
        /// <summary>
        /// Reverse lookup of positions for gems; removed when a gem is consumed.
        /// </summary>
        private Dictionary<GameObject, IntVector2> gems = 
            new Dictionary<GameObject, IntVector2>();
        /// <summary>
        /// Enemy GameObject to its current tile; Update iterates this each enemy turn, and
        /// TryMoveEnemy keeps it in step with entities.
        /// </summary>
        private Dictionary<GameObject, IntVector2> enemies = 
            new Dictionary<GameObject, IntVector2>();

        [Header("Player")]
        private IntVector2 player;
        public float moveInterval = 0.4f;
        /// <summary>
        /// Parallel to consumedGameObjects: the same index refers to the same consumed item, and
        /// damage trims both from the end.
        /// </summary>
        private List<Entity> consumedEntities = new List<Entity>();
        private List<GameObject> consumedGameObjects = 
            new List<GameObject>();
        private Action<IntVector2>[] enemyHandlers;
        /// <summary>
        /// Each consumed non-gem is worth enemyCoins in ExitGame.
        /// </summary>
        private const int gemCoins = 1, enemyCoins = 2;
        public float digDamageOffset = .8f;
        /// <summary>
        /// 0 means the player may act; any move or dig sets it to moveInterval.
        /// </summary>
        private float moveCountdown = 0.0f;

        [Header("Audio")]
        public AudioClip[] gemSFX;
        public AudioClip[] consumeSFX;
        public AudioClip[] damageSFX;
        public AudioClip[] moveSFX;
        private AudioSource audioSource;

        /// <summary>
        /// Starts the fade-out, and Update destroys the object once transitionT reaches 0. It
        /// returns one coin per consumed gem plus enemyCoins per other consumed entity, so 3 gems
        /// and 2 enemies give 3 + 2*2 = 7. Items lost to damage are no longer counted.
        /// </summary>
        public int ExitGame () {
            isExiting = true;

            int totalCoins = 0;

            int gemCoins = consumedEntities.Where(c => c == Entity.Gem)
                .Count();
            totalCoins += gemCoins;

            int enemyCoins = 
                consumedEntities.Where(c => c != Entity.Gem).Count();
            enemyCoins *= Game.enemyCoins;
            totalCoins += enemyCoins;

            return totalCoins;
        }

        /// <summary>
        /// Must run before the first Update; GameTester calls it from Awake. Everything placed here
        /// is in tile units under this transform's scale.
        /// </summary>
        public void Initialize () {
            material = new Material(sourceMaterial);
            humanInputManager = Octopus.GetManager<HumanInputManagerBase>();
            audioSource = GetComponent<AudioSource>();
            DebugFeedManager debugFeedManager = 
                Octopus.GetManager<DebugFeedManager>();
            transform.localScale = Vector3.Scale(transform.localScale, 
                scaleMultiplier);
            transform.position = 
                debugFeedManager.minigamePositioner.transform.position;
            Camera camera = debugFeedManager.debugCamera;
            // Width follows the camera aspect, e.g. 23 * 1920 / 1080 = 40.9, which rounds up to
            // 41.
            int worldWidth = Mathf.CeilToInt((float)(worldHeight * 
                camera.pixelWidth) / (float)camera.pixelHeight);
            // An odd width and height give a whole centre tile: 41 x 23 puts center at (20, 11).
            if (worldWidth % 2 == 0) {
                worldWidth++;
            }
            worldSize = new IntVector2(worldWidth, worldHeight);
            map = new int[worldSize.x, worldSize.y];
            mapGameObjects = new GameObject[worldSize.x, worldSize.y];
            center.x = (worldSize.x - 1) / 2;
            center.y = (worldSize.y - 1) / 2;

            // Sized to the full enum so it can be indexed by an entity's kind directly.
            enemyHandlers = new Action<IntVector2>[
                Enum.GetValues(typeof(Entity)).Length];
            enemyHandlers[(int)Entity.Bone] = Bone;
            enemyHandlers[(int)Entity.Orb] = Orb;
            enemyHandlers[(int)Entity.Alien] = Alien;
            enemyHandlers[(int)Entity.Eyes] = Eyes;
            enemyHandlers[(int)Entity.SnakeEyes] = SnakeEyes;

            // Outer Walls
            for (int x = 0; x < worldSize.x; x++) {    
                // Draws one border row at y = -1 and one at y = worldSize.y, just outside the map.
                for (int j = 0; j < 2; j++) {
                    GameObject gameObject = Instantiate(borderTemplate, 
                        transform, false);
                    gameObject.AddComponent<Thing>()
                        .Initialize(this);
                    gameObject.name = "Border";
                    gameObject.transform.localPosition = new Vector2(x, 
                        j == 0 ? -1 : worldSize.y) - (Vector2)center;
                    gameObject.SetActive(true);
                }
            }
            // Runs from -1 to worldSize.y inclusive so the side columns also fill the four
            // corners.
            for (int y = -1; y <= worldSize.y; y++) {
                for (int j = 0; j < 2; j++) {
                    GameObject gameObject = Instantiate(borderTemplate, 
                        transform, false);
                    gameObject.AddComponent<Thing>()
                        .Initialize(this);
                    gameObject.name = "Border";
                    gameObject.transform.localPosition = 
                        new Vector2(j == 0 ? -1 : worldSize.x, y) -
                        (Vector2)center;
                    gameObject.SetActive(true);
                }
            }

            // Houses
            int houseCount = UnityEngine.Random.Range(3, 10);
            // Random.Range with ints excludes the maximum, so this gives 3 to 9 houses with
            // half-sizes of 1 to 4.
            for (int i = 0; i < houseCount; i++) {
                IntVector2 position = GetRandomTilePosition();
                IntVector2 halfSize = new IntVector2(
                    UnityEngine.Random.Range(1, 5), UnityEngine.Random.Range(
                        1, 5));
                GenerateHouse(position, halfSize, false, 
                    UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.value 
                    >= 0.5f ? Tile.Wall0 : Tile.Wall1, false);
            }

            // Mud
            int mudPatchCount = UnityEngine.Random.Range(0, 8);
            // Mud comes after the first houses and only lands on Void, so it never replaces their
            // walls.
            for (int i = 0; i < mudPatchCount; i++) {
                GenerateMud(GetRandomTilePosition(), 
                    UnityEngine.Random.Range(15, 90));
            }

            // Houses
            houseCount = UnityEngine.Random.Range(3, 10);
            // This second set of houses overwrites, so it can cut through earlier walls and mud.
            for (int i = 0; i < houseCount; i++) {
                IntVector2 position = GetRandomTilePosition();
                IntVector2 halfSize = new IntVector2(
                    UnityEngine.Random.Range(1, 5), UnityEngine.Random.Range(
                        1, 5));
                GenerateHouse(position, halfSize, false, UnityEngine.Random
                    .Range(0f, 1f), UnityEngine.Random.value >= 0.5f ?
                    Tile.Wall0 : Tile.Wall1, true);
            }

            // With the default curve, the value is never below 0.02, which clears a doorChance of
            // 0, so every border cell becomes SolidWall. The interior becomes InvisibleWall.
            GenerateHouse(center, centerHouseHalfSize, true, 0f, 
                Tile.SolidWall, true);

            // Entities
            CreateEntity(GetFreeTilePosition(), Entity.Player, 0);  
            for (int i = 0; i < 48; i++) {
                CreateEntity(GetFreeTilePosition(), Entity.Gem, 4);
            }
            for (int i = 0; i < 7; i++) {
                CreateEntity(GetFreeTilePosition(), Entity.Bone, 6);
            }
            for (int i = 0; i < 5; i++) {
                CreateEntity(GetFreeTilePosition(), Entity.Orb, 6);
            }
            for (int i = 0; i < 4; i++) {
                CreateEntity(GetFreeTilePosition(), Entity.Alien, 6);
            }
            for (int i = 0; i < 3; i++) {
                CreateEntity(GetFreeTilePosition(), Entity.Eyes, 6);
            }
            for (int i = 0; i < 6; i++) {
                CreateEntity(GetFreeTilePosition(), Entity.SnakeEyes, 6);
            }

            // Clears a 13x13 square of tiles around the player; cells outside the map are ignored
            // by SetTile.
            for (int y = player.y - 6; y <= player.y + 6; y++) {
                for (int x = player.x - 6; x <= player.x + 6; x++) {
                    SetTile(new IntVector2(x, y), Tile.Void);
                }
            }
            // Redrawn because the clearing above may have cut into the central house.
            GenerateHouse(center, centerHouseHalfSize, true, 0f, 
                Tile.SolidWall, true);

            // Map GameObjects
            for (int y = 0; y < worldSize.y; y++) {
                for (int x = 0; x < worldSize.x; x++) {
                    int i = (int)GetTile(new IntVector2(x, y));
                    if (i < tileTemplates.Length && 
                        tileTemplates[i] != null) {

                        CreateTile(new IntVector2(x, y), (Tile)i);
                    }
                }
            }
        }

        /// <summary>
        /// Covers a (2*halfSize.x+1) by (2*halfSize.y+1) rectangle, e.g. 5x3 for halfSize (2,1). A
        /// higher doorChance leaves more gaps in the border. Without overwrite, only Void cells are
        /// touched, so interior clearing changes nothing there. Cells off the map read as Void and
        /// their writes are dropped, so a house can hang off an edge.
        /// </summary>
        private void GenerateHouse(IntVector2 center, IntVector2 halfSize, 
            bool fill, float doorChance, Tile tile, bool overwrite) {

            for (int y = -halfSize.y; y <= halfSize.y; y++) {
                for (int x = -halfSize.x; x <= halfSize.x; x++) {
                    IntVector2 position = new IntVector2(x, y) + center;
                    if (!overwrite && GetTile(position) != Tile.Void) {
                        continue;
                    }
                    if (x == -halfSize.x || x == halfSize.x || 
                        y == -halfSize.y || y == halfSize.y) {

                        if (wallChances.Evaluate(UnityEngine.Random.value) 
                            >= doorChance) {
                            SetTile(position, tile);
                        }
                    } else if (fill) {
                        SetTile(position, Tile.InvisibleWall);
                    } else {
                        SetTile(position, Tile.Void);
                    }
                }
            }
        }

        /// <summary>
        /// A random walk of single steps in one of four directions that turns only Void cells into
        /// mud. The walk may leave the map and come back.
        /// </summary>
        private void GenerateMud (IntVector2 position, int iterations) {
            for (int i = 0; i < iterations; i++) {
                if (GetTile(position) == Tile.Void) {
                    SetTile(position, Tile.Mud);
                }
                if (UnityEngine.Random.value >= 0.5f) {
                    position.x += UnityEngine.Random.value >= 0.5f ? 1 : -1;
                } else {
                    position.y += UnityEngine.Random.value >= 0.5f ? 1 : -1;
                }
            }
        }

        /// <summary>
        /// Every tile shares the single material instance, so colour effects tint the whole board
        /// at once. The Thing component makes the tile fade in and out.
        /// </summary>
        private void CreateTile (IntVector2 position, 
            Tile tile) {

            GameObject gameObject = 
                Instantiate(tileTemplates[(int)tile], 
                transform, false);
            gameObject.AddComponent<Thing>().Initialize(this);
            SetGameObjectPosition(position, gameObject);
            gameObject.name = Enum.GetName(typeof(Tile), tile);
            gameObject.GetComponent<MeshRenderer>().sharedMaterial = material;
            mapGameObjects[position.x, position.y] = gameObject;
            gameObject.SetActive(true);
        }

        private void CreateEntity (IntVector2 position, Entity entity, 
            int minPlayerDistance) {

            // Measured against the player field, so gems and enemies keep their distance from the
            // player placed first.
            int dist = Mathf.Abs(position.x - player.x) + 
                Mathf.Abs(position.y - player.y);
            if (dist < minPlayerDistance) {
                return;
            }

            GameObject gameObject = Instantiate
                (entityTemplates[(int)entity], transform, false);
            gameObject.AddComponent<Thing>().Initialize(this);
            SetGameObjectPosition(position, gameObject);
            gameObject.name = Enum.GetName(typeof(Entity), entity);
            gameObject.GetComponent<MeshRenderer>().sharedMaterial = material;
            gameObject.SetActive(true);

            // Add throws if the tile is already taken; GetFreeTilePosition keeps callers off
            // occupied tiles.
            entities.Add(position, new KeyValuePair<Entity, 
                GameObject>(entity, gameObject));
            if (entity == Entity.Player) {
                player = position;
            } else if (entity == Entity.Gem) {
                gems.Add(gameObject, position);
            } else {
                enemies.Add(gameObject, position);
            }
        }

        /// <summary>
        /// Integer Random.Range excludes the maximum, so the result is always inside the map.
        /// </summary>
        private IntVector2 GetRandomTilePosition () {
            int x = UnityEngine.Random.Range(0, worldSize.x);
            int y = UnityEngine.Random.Range(0, worldSize.y);
            return new IntVector2(x, y);
        }

        private void SetTile (IntVector2 position, Tile value) {
            if (IsOutsideMap(position)) {
                return;
            }

            map[position.x, position.y] = (int)value;
        }

        /// <summary>
        /// Reads outside the map as Void, so generation code can step past the edges without
        /// checks.
        /// </summary>
        private Tile GetTile (IntVector2 position) {
            if (IsOutsideMap(position)) {
                return Tile.Void;
            }

            return (Tile)map[position.x, position.y];
        }

        /// <summary>
        /// Keeps sampling random tiles until it finds an empty Void tile with no entity.
        /// </summary>
        private IntVector2 GetFreeTilePosition () {
            while (true) {
                IntVector2 position = GetRandomTilePosition();
                if (IsTileFree(position)) {
                    return position;
                }
            }
        }

        private bool IsTileFree (IntVector2 position) {
            if (entities.ContainsKey(position)) {
                return false;
            }

            return GetTile(position) == Tile.Void;
        }

        private bool IsOutsideMap (IntVector2 position) {
            if (position.x < 0) {
                return true;
            }
            if (position.x >= worldSize.x) {
                return true;
            }
            if (position.y < 0) {
                return true;
            }
            if (position.y >= worldSize.y) {
                return true;
            }

            return false;
        }

        private void 
            SetGameObjectPosition (IntVector2 position, GameObject gameObject) {

            gameObject.transform.localPosition = new Vector2(
                position.x - center.x, position.y - center.y);
        }

        private void Update () {
            // With transitionSpeed 1, the fade takes one second each way. Clamp01 makes exactly 1
            // and 0 reachable, which the checks below rely on.
            transitionT = Mathf.Clamp01(transitionT + 
                Time.deltaTime * transitionSpeed * (isExiting ? -1 : 1));
            if (isExiting && transitionT == 0.0f) {
                Destroy(gameObject);
            }

            // Resets both shader colours together, since damage tints _Color while gems and kills
            // tint _AddColor.
            if (colorEffectCountdown >= 0.0f) {
                colorEffectCountdown = 
                    Mathf.Max(colorEffectCountdown - 
                    Time.deltaTime, 0.0f);
                if (colorEffectCountdown == 0.0f) {
                    material.SetColor("_Color", Color.white);
                    material.SetColor("_AddColor", Color.black);
                    colorEffectCountdown = -1.0f;
                }
            }

            if (transitionT != 1f) {
                return;
            }

            // Player
            if (moveCountdown == 0.0f) {
                // Horizontal input wins over vertical; only the sign of the axis is used, once it
                // passes moveThreshold.
                if (Mathf.Abs(humanInputManager.GetHorizontal()) 
                    >= moveThreshold) {

                    MovePlayer(new IntVector2(Mathf.RoundToInt(Mathf.Sign(
                        humanInputManager.GetHorizontal())), 0));
                } else if (Mathf.Abs(humanInputManager.GetVertical()) 
                    >= moveThreshold) {

                    MovePlayer(new IntVector2(0, Mathf.RoundToInt(Mathf.Sign(
                        humanInputManager.GetVertical()))));
                }
            } else {
                float previousMoveCountdown = moveCountdown;
                // This uses unscaled time, while the transition uses scaled time.
                moveCountdown = Mathf.Max(moveCountdown - 
                    Time.unscaledDeltaTime, 0.0f);

                float moveStep = moveInterval / 2f;
                // True only on the frame the countdown crosses moveInterval / 2, e.g. 0.2 s after
                // a move with the default 0.4, so enemies act once per player action.
                if (moveCountdown <= moveStep && moveStep < 
                    previousMoveCountdown) {

                    // Keys are copied because handlers change the enemies dictionary while the
                    // loop runs.
                    GameObject[] enemyKeys = enemies.Keys.ToArray();
                    for (int i = 0; i < enemyKeys.Length; i++) {
                        // Looks up the enemy's tile, then its kind in entities, then the handler
                        // for that kind.
                        enemyHandlers[(int)entities[enemies[
                            enemyKeys[i]]].Key](enemies[enemyKeys[i]]);
                    }
                    enemyStep++;
                }
            }
        }

        private void MovePlayer (IntVector2 direction) {
            IntVector2 to = player + direction;
            if (IsOutsideMap(to)) {
                return;
            }

            // Digging removes the mud and its object but leaves the player in place. It still uses
            // a full move interval and plays a damage sound starting digDamageOffset of the way in
            // (0.8 means the last 20%).
            if (GetTile(to) == Tile.Mud) {
                Destroy(mapGameObjects[to.x, to.y]);
                SetTile(to, Tile.Void);
                moveCountdown = moveInterval;

                audioSource.clip = damageSFX[
                    UnityEngine.Random.Range(0, damageSFX.Length)];
                audioSource.time = audioSource.clip.length * digDamageOffset;
                audioSource.Play();
                return;
            } else if (GetTile(to) != Tile.Void) {
                return;
            } else if (entities.ContainsKey(to)) {
                KeyValuePair<Entity, GameObject> d = entities[to];
                consumedEntities.Add(d.Key);
                consumedGameObjects.Add(d.Value);
                // Consumed items line up right to left in a row above the top border; with width
                // 41, height 23 and center (20, 11), the first sits at local (20, 13).
                d.Value.transform.localPosition = 
                    new Vector2(worldSize.x - consumedGameObjects.Count, 
                        worldSize.y + 1) - (Vector2)center;
                if (d.Key == Entity.Gem) {
                    gems.Remove(d.Value);
                    audioSource.clip = gemSFX[UnityEngine.Random.Range(
                        0, gemSFX.Length)];
                    material.SetColor("_AddColor", gemColor);
                    colorEffectCountdown = colorEffectTime;
                } else {
                    enemies.Remove(d.Value);
                    audioSource.clip = consumeSFX[UnityEngine.Random.Range(
                        0, consumeSFX.Length)];
                    material.SetColor("_AddColor", killEnemyColor);
                    colorEffectCountdown = colorEffectTime;
                }
                audioSource.time = 0f;
                audioSource.Play();
                // The key already exists, so the player's entry overwrites the consumed one
                // instead of being added.
                entities[to] = entities[player];
            } else {
                entities.Add(to, entities[player]);
                audioSource.clip = moveSFX[
                    UnityEngine.Random.Range(0, moveSFX.Length)];
                audioSource.time = 0f;
                audioSource.Play();
            }
            // The old tile is cleared only after the entry has been copied to the new tile.
            entities.Remove(player);

            player = to;
            SetGameObjectPosition(to, entities[player].Value);
            moveCountdown = moveInterval;
        }

        /// <summary>
        /// The target must be an in-map Void tile. A gem or another enemy there blocks the move;
        /// the player there destroys this enemy instead of moving it.
        /// </summary>
        private void TryMoveEnemy (IntVector2 from, IntVector2 to) {
            if (IsOutsideMap(to)) {
                return;
            }

            GameObject enemy = entities[from].Value;
            if (GetTile(to) != Tile.Void) {
                return;
            }
            if (entities.ContainsKey(to)) {
                if (entities[to].Key == Entity.Player) {
                    enemies.Remove(enemy);
                    entities.Remove(from);
                    Destroy(enemy);
                    material.SetColor("_Color", damageColor);
                    colorEffectCountdown = colorEffectTime;

                    // The player keeps fewer than half of the items: 5 becomes 5 - 3 - 1 = 1, and
                    // 1 or 0 becomes 0. The newest items go first, and their objects are
                    // destroyed.
                    int targetConsumedEntities = consumedEntities.Count;
                    targetConsumedEntities -= (consumedEntities.Count 
                        + 1) / 2;
                    targetConsumedEntities = 
                        Mathf.Max(targetConsumedEntities - 1, 0);
                    while (consumedEntities.Count > 
                        targetConsumedEntities) {

                        int index = consumedEntities.Count - 1;
                        consumedEntities.RemoveAt(index);
                        Destroy(consumedGameObjects[index]);
                        consumedGameObjects.RemoveAt(index);
                    }

                    audioSource.clip = damageSFX[
                        UnityEngine.Random.Range(0, damageSFX.Length)];
                    audioSource.time = 0f;
                    audioSource.Play();
                }
            } else {
                entities.Add(to, entities[from]);
                entities.Remove(from);
                SetGameObjectPosition(to, enemy);
                enemies[enemy] = to;
            }
        }

        /// <summary>
        /// Moves one tile up or down at random, on even enemy turns only.
        /// </summary>
        private void Bone (IntVector2 position) {
            if (enemyStep % 2 != 0) {
                return;
            }
            TryMoveEnemy(position, position + new IntVector2(0, 
                UnityEngine.Random.value >= 0.5f ? 1 : -1));
        }

        /// <summary>
        /// Chases within Manhattan distance 11 along the axis with the larger gap, picking at
        /// random on a tie. E.g. d = (3, -5) steps y by -1.
        /// </summary>
        private void Orb (IntVector2 position) {
            IntVector2 d = player - position;
            IntVector2 dAbs = new IntVector2(Mathf.Abs(d.x), Mathf.Abs(d.y));
            if ((dAbs.x + dAbs.y) > 11) {
                return;
            }
            bool moveHorizontal = true;
            if (dAbs.x == dAbs.y) {
                moveHorizontal = UnityEngine.Random.value >= 0.5f;
            } else if (dAbs.x < dAbs.y) {
                moveHorizontal = false;
            }
            if (moveHorizontal) {
                TryMoveEnemy(position, position + new IntVector2(d.x > 0 ? 
                    1 : -1, 0));
            } else {
                TryMoveEnemy(position, position + new IntVector2(0, d.y > 0 ? 
                    1 : -1));
            }
        }

        /// <summary>
        /// Steps one tile in a random direction out of four.
        /// </summary>
        private void Alien (IntVector2 position) {
            int plus = UnityEngine.Random.value >= 0.5f ? 1 : -1;
            if (UnityEngine.Random.value >= 0.5f) {
                TryMoveEnemy(position, position + new IntVector2(plus, 0));
            } else {
                TryMoveEnemy(position, position + new IntVector2(0, plus));
            }
        }

        /// <summary>
        /// Moves toward the player only when it shares a row or column with them.
        /// </summary>
        private void Eyes (IntVector2 position) {
            if (position.x == player.x) {
                TryMoveEnemy(position, position + new IntVector2(0, 
                    position.y < player.y ? 1 : -1));
            } else if (position.y == player.y) {
                TryMoveEnemy(position, position + new IntVector2(position.x < 
                    player.x ? 1 : -1, 0));
            }
        }

        /// <summary>
        /// Within distance 14, it backs away when it shares a row or column with the player.
        /// Otherwise it steps diagonally toward them: at (2,2) with the player at (5,7), it tries
        /// (3,3).
        /// </summary>
        private void SnakeEyes (IntVector2 position) {
            IntVector2 d = player - position;
            IntVector2 dAbs = new IntVector2(Mathf.Abs(d.x), Mathf.Abs(d.y));
            if ((dAbs.x + dAbs.y) > 14) {
                return;
            }

            IntVector2 final = IntVector2.zero;
            if (position.x == player.x) {
                TryMoveEnemy(position, position + new IntVector2(0, 
                    position.y < player.y ? -1 : 1));
                return;
            } else if (position.y == player.y) {
                TryMoveEnemy(position, position + new IntVector2(position.x < 
                    player.x ? -1 : 1, 0));
                return;
            } else {
                final.x += position.x < player.x ? 1 : -1;
                final.y += position.y < player.y ? 1 : -1;
            }
            TryMoveEnemy(position, position + final);
        }

        /// <summary>
        /// Destroys the material instance created in Initialize, which all tiles and entities
        /// share.
        /// </summary>
        private void OnDestroy () {
            if (material != null) {
                Destroy(material);
            }
        }
    }
}
