/*
 * Keeps serialized tilemap categories and tilemap entries and answers lookups by category name and
 * prefab ID. Each lookup builds its dictionary from the arrays on its first call and keeps it, so
 * later array changes are not seen. Duplicate keys make a build throw ArgumentException, and an
 * unknown key throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Uurnog
{
    public class TilemapManager : DravaVia.OctopusManagerBase
    {
        [Serializable]
        public class TilemapCategory
        {
            public string name;
            public TilemapGenerator previewGenerator;
            public Material previewMaterial;
        }

        [Serializable]
        public class TilemapInfo
        {
            public string id;
            public string category;
            public TilemapBuilder prefab;
            public Material previewMaterial;
            public Material paintPreviewMaterial;
            /// <summary>
            /// Defaults to Unity's standard main texture property name.
            /// </summary>
            public string paintTextureParameter = "_MainTex";
        }

        public TilemapBuilder defaultPrefab;

        [Header("Tilemap Info")]
        [SerializeField] private TilemapCategory[] categories = new TilemapCategory[0];
        [SerializeField] private TilemapInfo[] tilemapInfos = new TilemapInfo[0];
        private Dictionary<string, TilemapInfo> tilemapsByPrefabID;
        private Dictionary<string, TilemapCategory> categoryByName;
        private Dictionary<string, TilemapCategory> categoryByPrefabID;
        private Dictionary<string, List<TilemapInfo>> tilemapsByCategoryName;

        public override void OnAwake()
        {
        }

        /// <summary>
        /// Returns the serialized array itself, not a copy.
        /// </summary>
        public TilemapCategory[] GetCategories()
        {
            return categories;
        }

        /// <summary>
        /// Groups entries by their category string in array order. A category with no entries
        /// throws rather than returning an empty list, and the returned list is the cached one, so
        /// edits to it persist.
        /// </summary>
        public List<TilemapInfo> GetTilemapsByCategoryName(string categoryName)
        {
            if(tilemapsByCategoryName == null)
            {
                tilemapsByCategoryName = new Dictionary<string, List<TilemapInfo>>();
                for(int i = 0; i < tilemapInfos.Length; i++)
                {
                    if(!tilemapsByCategoryName.ContainsKey(tilemapInfos[i].category))
                    {
                        tilemapsByCategoryName.Add(tilemapInfos[i].category, new List<TilemapInfo>());
                    }
                    tilemapsByCategoryName[tilemapInfos[i].category].Add(tilemapInfos[i]);
                }
            }
            return tilemapsByCategoryName[categoryName];
        }

        public TilemapCategory GetCategoryByName(string name)
        {
            if(categoryByName == null)
            {
                categoryByName = new Dictionary<string, TilemapCategory>();
                for(int i = 0; i < categories.Length; i++)
                {
                    categoryByName.Add(categories[i].name, categories[i]);
                }
            }
            return categoryByName[name];
        }

        /// <summary>
        /// Resolves each entry's category through GetCategoryByName, so every entry must name a
        /// defined category or the whole build throws.
        /// </summary>
        public TilemapCategory GetCategoryByPrefabID(string prefabID)
        {
            if(categoryByPrefabID == null)
            {
                categoryByPrefabID = new Dictionary<string, TilemapCategory>();
                for(int i = 0; i < tilemapInfos.Length; i++)
                {
                    categoryByPrefabID.Add(tilemapInfos[i].id, GetCategoryByName(tilemapInfos[i].category));
                }
            }
            return categoryByPrefabID[prefabID];
        }

        /// <summary>
        /// IDs match exactly and case-sensitively, because the dictionary uses the default string
        /// comparer.
        /// </summary>
        public TilemapInfo GetTilemapInfoByPrefabID(string id)
        {
            if(tilemapsByPrefabID == null)
            {
                tilemapsByPrefabID = new Dictionary<string, TilemapInfo>();
                for(int i = 0; i < tilemapInfos.Length; i++)
                {
                    tilemapsByPrefabID.Add(tilemapInfos[i].id, tilemapInfos[i]);
                }
            }
            return tilemapsByPrefabID[id];
        }
    }
}
