/*
 * Catalogue of spawnable types and their categories, set up as inspector arrays, alongside prefab
 * references for the spawner, stickers and leash. Each lookup by prefab ID or category name builds
 * its own dictionary from the arrays on first use and reuses it afterward. The default
 * configuration string is parsed on the first request and then cached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DravaVia;

namespace Uurnog {
    public class SpawnManager : OctopusManagerBase {
        [Serializable]
        public class SpawnableCategory {
            public string        name;
            public CategoryContent content;
            public Mesh          preview;
            public Material      previewMaterial;
        }
        
        public enum CategoryContent {
            Pickupables,
            NonPickupable,
            Abstract,
            Hidden
        }
        
        
        [Serializable]
        public class SpawnableInfo {
            [Header("Settings")] 
            public string           id;
            public string           category;
            public SpawnableBase    prefab;
            public ConfigurationCopBase configurationCop;
            public bool             singleton = false;
            
            [Header("Preview")]
            public Mesh             preview;
            public Material         previewMaterial;

            [Header("Pickupable Behaviour")] 
            public bool isSecondaryPlayer;
            public bool hasSoul;
            public bool isBurrowed;
            
            [Header("Behaviour")]
            public bool             saveable = false;
            public bool             register = true;
            public bool             variationsAreMinor = false;
            public bool             spawnInCutscenes = true;
            public bool             canOutputFromItsChildren = false;
            public bool             canOutputFromStack = false;
        }
        
        public Spawner      spawnerPrefab;
        
        [Multiline(3)]
        public string       defaultConfigurationString;
        private Configuration defaultConfiguration;
        
        [Header("Stickers")]
        public PriceSticker priceStickerPrefab;
        public PreviewSticker previewStickerPrefab;
        public CreditsPlayerSticker creditsPlayerStickerPrefab;
        public MessageSticker messageStickerPrefab;
        public DoggyJoinSticker doggyJoinSticker;
        
        [Header("Leash")]
        public Leash        leashPrefab;

        [Header("Spawnables")] 
        [SerializeField]
        private SpawnableCategory[] categories = new SpawnableCategory[0];
        
        [SerializeField]
        private SpawnableInfo[]     spawnableInfos = new SpawnableInfo[0];



        /// <summary>
        /// Each cache stays null until its getter first runs and is never rebuilt afterward, so it
        /// reflects the arrays as they were at that moment.
        /// </summary>
        private Dictionary<string, SpawnableInfo>                                spawnableByPrefabID;
        private Dictionary<string, SpawnableCategory>                            categoryByName;
        private Dictionary<string, SpawnableCategory>                            categoryByPrefabID;
        private Dictionary<string, List<SpawnableInfo>> spawnablesByCategoryName;
        
        
        
        public override void OnAwake() {
        }

        /// <summary>
        /// With cloneConfiguration false, the cached instance itself is returned, so any change a
        /// caller makes appears in every later call. Passing true returns the result of
        /// Configuration.Clone instead.
        /// </summary>
        public Configuration GetDefaultConfiguration(bool cloneConfiguration) {
            if (defaultConfiguration == null) {
                defaultConfiguration = Configuration.StringToConfiguration(defaultConfigurationString);
            }

            return cloneConfiguration ? 
                Configuration.Clone(defaultConfiguration) : 
                defaultConfiguration;
        }
        
        public SpawnableCategory[] GetCategories() {
            return categories;
        }

        /// <summary>
        /// Groups infos by their category string, keeping array order. The returned list is the
        /// cached one, so adding to it changes later results. A name with no spawnables throws
        /// KeyNotFoundException, even when that category exists in categories.
        /// </summary>
        public List<SpawnableInfo> GetSpawnablesByCategoryName(string categoryName) {
            if (spawnablesByCategoryName == null) {
                spawnablesByCategoryName = new Dictionary<string, List<SpawnableInfo>>();
                for (int i = 0; i < spawnableInfos.Length; i++) {
                    if (!spawnablesByCategoryName.ContainsKey(spawnableInfos[i].category)) {
                        spawnablesByCategoryName.Add(spawnableInfos[i].category, new List<SpawnableInfo>());
                    }
                    spawnablesByCategoryName[spawnableInfos[i].category].Add(spawnableInfos[i]);
                }
            }

            return spawnablesByCategoryName[categoryName];
        }

        /// <summary>
        /// Duplicate category names make the first build throw ArgumentException, and an unknown
        /// name throws KeyNotFoundException.
        /// </summary>
        public SpawnableCategory GetCategoryByName(string name) {
            if (categoryByName == null) {
                categoryByName = new Dictionary<string, SpawnableCategory>();
                for (int i = 0; i < categories.Length; i++) {
                    categoryByName.Add(categories[i].name, categories[i]);
                }
            }

            return categoryByName[name];
        }

        /// <summary>
        /// The map is built through GetCategoryByName, so every info's category must name an entry
        /// in categories, and prefab IDs must be unique.
        /// </summary>
        public SpawnableCategory GetCategoryByPrefabID(string prefabID) {
            if (categoryByPrefabID == null) {
                categoryByPrefabID = new Dictionary<string, SpawnableCategory>();
                for (int i = 0; i < spawnableInfos.Length; i++) {
                    categoryByPrefabID.Add(spawnableInfos[i].id, GetCategoryByName(spawnableInfos[i].category));
                }
            }
            
            return categoryByPrefabID[prefabID];
        }
        
        /// <summary>
        /// Unlike the other lookups, an unknown ID logs a warning and returns null instead of
        /// throwing, so callers must handle null.
        /// </summary>
        public SpawnableInfo GetSpawnableInfoByPrefabID(string id) {
            if (spawnableByPrefabID == null) {
                spawnableByPrefabID = new Dictionary<string, SpawnableInfo>(); 
                for (int i = 0; i < spawnableInfos.Length; i++) {
                    spawnableByPrefabID.Add(spawnableInfos[i].id, spawnableInfos[i]);
                }
            }

            if (!spawnableByPrefabID.ContainsKey(id)) {
                Debug.LogWarning("Couldn't spawn " + id);
                return null;
            }
            return spawnableByPrefabID[id];
        }
    }
}
