/*
 * Represents a level area that owns its spawners, tilemaps, indicators and play-mode objects under
 * separate root transforms. It also stores saved settings such as colour, patterns and music tags.
 * During play it keeps a registry of spawnables indexed by their whole type chain, which other
 * code queries through GetSpawnablesByType and updates through Register, Unregister and Adopt. It
 * can snapshot and restore its particle systems, and it counts local time from the moment play
 * mode is entered. Create builds an empty zone from the ZoneManager prefab. Copy builds one, then
 * clones the settings and every spawner and tilemap at an offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Uurnog
{
    public class Zone : BuildObjectBase
    {
        /// <summary>
        /// Build-mode content: spawners placed by the builder and their indicators.
        /// </summary>
        [Header("Build Mode")]
        public Transform buildModeRoot;
        public Transform spawnersRoot;
        public Transform indicatorsRoot;

        /// <summary>
        /// Play-mode content: spawned objects, bullets, self-destructing objects and stickers.
        /// </summary>
        [Header("Play Mode")]
        public Transform playModeRoot;
        public Transform spawnablesRoot;
        public Transform bulletsRoot;
        public Transform autoDestructingRoot;
        public Transform stickerRoot;

        /// <summary>
        /// Content shown in both modes, such as tilemaps.
        /// </summary>
        [Header("Mixed Mode")]
        public Transform mixedModeRoot;
        public Transform tilemapsRoot;

        /// <summary>
        /// These are the settings that Copy carries over to a duplicated zone.
        /// </summary>
        [Header("Saved Settings")]
        public Color backgroundColor = new Color(38f / 255f, 5f / 255f, 79f / 255f);
        public float cameraShake = 0;
        public bool isSaveRoom = false;
        public bool isCursed = false;
        public string pattern = string.Empty;
        public string musicTags = string.Empty;
        public string cutscenePattern = string.Empty;
        public string cutsceneMusicTags = string.Empty;
        public BloomManager.BloomSettings bloomSettings = new BloomManager.BloomSettings();

        /// <summary>
        /// This holds registered spawnables only, meaning those whose SpawnableInfo has register
        /// set.
        /// </summary>
        [NonSerialized] public List<SpawnableBase> spawnables = new List<SpawnableBase>();
        [NonSerialized] public List<PickupableBase> pickupables = new List<PickupableBase>();
        /// <summary>
        /// Each key is a spawnable type or one of its base types up to SpawnableBase, and each list
        /// holds every registered spawnable of that type.
        /// </summary>
        private Dictionary<Type, List<SpawnableBase>> spawnablesByType = new Dictionary<Type, List<SpawnableBase>>();

        [NonSerialized] public Border bottomBorder;
        [NonSerialized] public Border leftBorder;
        [NonSerialized] public Border topBorder;
        [NonSerialized] public Border rightBorder;
        [NonSerialized] public Border killBorder;
        [NonSerialized] public Border bottomWrapBorder;
        [NonSerialized] public Border leftWrapBorder;
        [NonSerialized] public Border topWrapBorder;
        [NonSerialized] public Border rightWrapBorder;
        [NonSerialized] public Border leftUurnogBorder;
        [NonSerialized] public Border rightUurnogBorder;
        [NonSerialized] public List<Border> xSeparatorBorders = new List<Border>();
        [NonSerialized] public List<Border> ySeparatorBorders = new List<Border>();

        /// <summary>
        /// The three dictionaries share the same keys and are filled together by
        /// ParticleMemoryStore.
        /// </summary>
        private Dictionary<ParticleSystem, ParticleSystem.Particle[]> particles = new Dictionary<ParticleSystem, ParticleSystem.Particle[]>();
        private Dictionary<ParticleSystem, int> particleCounts = new Dictionary<ParticleSystem, int>();
        private Dictionary<ParticleSystem, float> particleTimes = new Dictionary<ParticleSystem, float>();

        /// <summary>
        /// This resets to 0 in OnEnterPlayMode and grows by the frame delta in Update.
        /// </summary>
        public float localTime { get; private set; } = 0;

        private SpawnManager _spawnManager;
        private ModeManager _modeManager;
        private BuilderSettingsManager _builderSettingsManager;
        /// <summary>
        /// Each manager is fetched from DravaVia.Octopus on first use and then cached.
        /// </summary>
        private SpawnManager spawnManager { get { if (_spawnManager == null) { _spawnManager = DravaVia.Octopus.GetManager<SpawnManager>(); } return _spawnManager; } }
        private ModeManager modeManager { get { if (_modeManager == null) { _modeManager = DravaVia.Octopus.GetManager<ModeManager>(); } return _modeManager; } }
        private BuilderSettingsManager builderSettingsManager { get { if (_builderSettingsManager == null) { _builderSettingsManager = DravaVia.Octopus.GetManager<BuilderSettingsManager>(); } return _builderSettingsManager; } }



        public override void OnEnterPlayMode(bool isLoadingProgress, bool isPreviewMode, string cutscene, ModeManager.CameraMode cameraMode)
        {
            localTime = 0;
        }

        public override void OnEnterBuildMode()
        {
            
        }

        private void Update()
        {
            localTime += Time.deltaTime;
        }

        public void ParticleMemoryClear()
        {
            particles.Clear();
            particleCounts.Clear();
            particleTimes.Clear();
        }

        /// <summary>
        /// For every particle system under the zone, including inactive ones, this copies the live
        /// particles into an array sized by maxParticles, together with the live count and playback
        /// time. It clears any previous snapshot first, which also avoids duplicate-key errors in
        /// Add.
        /// </summary>
        public void ParticleMemoryStore()
        {
            ParticleMemoryClear();

            ParticleSystem[] arr = GetComponentsInChildren<ParticleSystem>(true);

            foreach (ParticleSystem p in arr)
            {
                ParticleSystem.Particle[] storedParticles = new ParticleSystem.Particle[p.main.maxParticles];
                int storedCount = p.GetParticles(storedParticles);
                particles.Add(p, storedParticles);
                particleCounts.Add(p, storedCount);
                particleTimes.Add(p, p.time);
            }
        }

        /// <summary>
        /// This restores each stored system's time and particles and then clears the snapshot, so a
        /// second call without a new Store does nothing.
        /// </summary>
        public void ParticleMemoryApply()
        {
            ParticleSystem[] arr = particles.Keys.ToArray();

            foreach (ParticleSystem p in arr)
            {
                if (p == null)
                {
                    // If the particle system does not exist anymore, we just do skip it.
                    continue;
                }

                p.time = particleTimes[p];
                p.SetParticles(particles[p], particleCounts[p]);
            }

            ParticleMemoryClear();
        }
        
        public override void SetIndicatorParent()
        {
            // Unlike spawners, zone indicators go under ZoneManager's shared root rather than
            // inside the zone.
            indicator.transform.parent = DravaVia.Octopus.GetManager<ZoneManager>().zoneIndicators;
        }

        // ---------------------------

        public static Zone Create(string name, Vector2 position)
        {
            ZoneManager zoneManager = DravaVia.Octopus.GetManager<ZoneManager>();

            // The zone prefab comes from ZoneManager and is placed under its zoneRoot, with the
            // build-mode root switched on.
            Zone result = Instantiate(zoneManager.zonePrefab);
            result.name = name;
            result.transform.parent = zoneManager.zoneRoot.transform;
            result.transform.position = position;
            
            result.buildModeRoot.gameObject.SetActive(true);
            
            AttachIndicator(result);

            return result;
        }

        public static Zone Copy(Zone source, string name, Vector2 position)
        {
            Zone result = Create(name, position);

            // Children keep their layout relative to the zone. For example, a source at (10, 0)
            // copied to (30, 5) gives an offset of (20, 5), so a spawner at (12, 3) lands at (32,
            // 8).
            Vector2 relativeChildrenPosition = position - (Vector2) source.transform.position;

            result.isSaveRoom = source.isSaveRoom;
            result.cameraShake = source.cameraShake;
            result.isCursed = source.isCursed;
            result.backgroundColor = source.backgroundColor;
            result.pattern = source.pattern;
            result.musicTags = source.musicTags;
            result.cutscenePattern = source.cutscenePattern;
            result.cutsceneMusicTags = source.cutsceneMusicTags;
            // GetCopy gives the new zone its own bloom settings object.
            result.bloomSettings = source.bloomSettings.GetCopy();

            // Copying spawners is the hardest part here
            Spawner[] spawners = source.spawnersRoot.GetComponentsInChildren<Spawner>(true);
            for (int i = 0; i < spawners.Length; i++)
            {
                Spawner s = spawners[i];
                Vector2 oldPosition = s.transform.position;
                Vector2 newPosition = oldPosition + relativeChildrenPosition;
                // Spawner.Copy clones the configuration and parents the new spawner under the
                // result's spawnersRoot.
                Spawner.Copy(s, result, newPosition);
            }
            
            TilemapBuilder[] tilemaps = source.tilemapsRoot.GetComponentsInChildren<TilemapBuilder>(true);
            for (int i = 0; i < tilemaps.Length; i++)
            {
                TilemapBuilder t = tilemaps[i];
                Vector2 oldPosition = t.transform.position;
                Vector2 newPosition = oldPosition + relativeChildrenPosition;
                TilemapBuilder.Copy(t, result, newPosition);
            }

            result.transform.position = position;
            
            result.buildModeRoot.gameObject.SetActive(true);

            return result;
        }

        /// <summary>
        /// In play mode, cutscenePattern is used whenever a cutscene is playing and pattern
        /// otherwise. In other modes, the builder setting useCutsceneTagsInBuilder chooses between
        /// them.
        /// </summary>
        public string GetPattern()
        {
            if (modeManager.GetMode() == ModeManager.Mode.Play)
            {
                return string.IsNullOrEmpty(modeManager.GetCutscene()) ? pattern : cutscenePattern;
            }
            else
            {
                return builderSettingsManager.useCutsceneTagsInBuilder ? cutscenePattern : pattern;
            }
        }

        /// <summary>
        /// The choice between cutsceneMusicTags and musicTags follows the same rules as GetPattern.
        /// </summary>
        public string GetMusicTags()
        {
            if (modeManager.GetMode() == ModeManager.Mode.Play)
            {
                return string.IsNullOrEmpty(modeManager.GetCutscene()) ? musicTags : cutsceneMusicTags;
            }
            else
            {
                return builderSettingsManager.useCutsceneTagsInBuilder ? cutsceneMusicTags : musicTags;
            }

        }

        /// <summary>
        /// This keeps the dictionary entries and clears their lists in place, so lists already
        /// handed out by GetSpawnablesByType stay the same objects, now empty.
        /// </summary>
        public void UnregisterEverything()
        {
            spawnables.Clear();
            pickupables.Clear();

            foreach (KeyValuePair<Type, List<SpawnableBase>> pair in spawnablesByType)
            {
                pair.Value.Clear();
            }
        }

        /// <summary>
        /// This walks from the runtime type up through each base type to SpawnableBase. For a type
        /// C derived from B derived from SpawnableBase, the spawnable joins the lists for C, B and
        /// SpawnableBase. Spawnables whose info has register off are ignored.
        /// </summary>
        public void RegisterSpawnable(SpawnableBase spawnable)
        {
            string prefabID = spawnable.GetConfiguration(false).prefabID;
            if (spawnManager.GetSpawnableInfoByPrefabID(prefabID).register)
            {
                spawnables.Add(spawnable);

                Type t = spawnable.GetType();
                while (true)
                {
                    if (!spawnablesByType.ContainsKey(t))
                    {
                        spawnablesByType.Add(t, new List<SpawnableBase>());
                    }
                    
                    spawnablesByType[t].Add(spawnable);
                    if (t == typeof(SpawnableBase))
                    {
                        break;
                    }
                    t = t.BaseType;
                }

                if (spawnable is PickupableBase pickupable)
                {
                    pickupables.Add(pickupable);
                }
            }
        }

        /// <summary>
        /// This undoes RegisterSpawnable along the same type chain, again only for spawnables whose
        /// info has register set.
        /// </summary>
        public void UnregisterSpawnable(SpawnableBase spawnable)
        {
            string prefabID = spawnable.GetConfiguration(false).prefabID;
            if (spawnManager.GetSpawnableInfoByPrefabID(prefabID).register)
            {
                spawnables.Remove(spawnable);

                Type t = spawnable.GetType();
                while (true)
                {
                    spawnablesByType[t].Remove(spawnable);
                    if (t == typeof(SpawnableBase))
                    {
                        break;
                    }
                    t = t.BaseType;
                }

                if (spawnable is PickupableBase pickupable)
                {
                    pickupables.Remove(pickupable);
                }
            }
        }

        /// <summary>
        /// This moves a spawnable from its current zone's registry into this one. Spawnables
        /// flagged for removal are left alone. Stickers are reparented with their world position
        /// kept. A save-room zone schedules a delayed save, and the spawnable is notified last,
        /// after its zone field already points here.
        /// </summary>
        public void AdoptSpawnable(SpawnableBase spawnable, bool changeParent = true)
        {
            if (spawnable.flaggedForRemoval)
            {
                return;
            }
            
            
            // This must run before zone is reassigned, because it uses the old zone's registry.
            spawnable.zone.UnregisterSpawnable(spawnable);

            if (changeParent)
            {
                spawnable.transform.parent = spawnablesRoot;
            }
            RegisterSpawnable(spawnable);

            spawnable.zone = this;

            for (int i = 0; i < spawnable.stickers.Count; i++)
            {
                spawnable.stickers[i].transform.SetParent(stickerRoot, true);
            }
            

            if (isSaveRoom)
            {
                DravaVia.Octopus.GetManager<SaveManager>().SaveProgressDelayed(false, true, "Zone " + name + " adopted " + spawnable.name + ".");
            }

            spawnable.OnAdopted();
        }

        /// <summary>
        /// This returns the live registry list, creating an empty one for a type not seen yet, so
        /// callers see later registrations without calling again.
        /// </summary>
        public List<SpawnableBase> GetSpawnablesByType(Type type)
        {
            if (!spawnablesByType.ContainsKey(type))
            {
                spawnablesByType.Add(type, new List<SpawnableBase>());
            }

            return spawnablesByType[type];
        }
    }
}
