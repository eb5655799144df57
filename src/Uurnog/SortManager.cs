/*
 * Hands out depth values for named sort layers in three groups (play, build and tilemap), each
 * configured as an inspector array. Successive requests on the same layer get different fractional
 * offsets above the layer's whole depth, so objects sharing a layer still sort apart.
 */
using System;
using System.Collections.Generic;
using DravaVia;
using UnityEngine;

namespace Uurnog {
    public class SortManager : OctopusManagerBase {
        public const int nearLayer = -50; // this is the lowest layer that FG and BG layers can be placed on.
        public const int farLayer = 49; // this is the highest layer that FG and BG layers can be placed on.

        public SortLayer[] playObjectDepths = new SortLayer[0];
        private Dictionary<string, SortLayer> playObjectSortLayersByID = new Dictionary<string, SortLayer>();

        public SortLayer[] builderObjectDepths = new SortLayer[0];
        private Dictionary<string, SortLayer> buildObjectSortLayersByID = new Dictionary<string, SortLayer>();

        public TilemapSortLayer[] tilemapDepths = new TilemapSortLayer[0];
        private Dictionary<string, SortLayer> tilemapSortLayersByID = new Dictionary<string, SortLayer>();

        public override void OnAwake() {
        }

        /// <summary>
        /// Finds the layer by ID within the chosen group. An unknown ID logs a warning and returns
        /// 0, and an ID that appears twice in one array makes Add throw ArgumentException.
        /// </summary>
        public float AssignDepth(string layerID, Group group) {
            SortLayer[] layers = null;
            Dictionary<string,SortLayer> dictionary = null;
            switch (group) {
                case Group.Play:
                    layers = playObjectDepths;
                    dictionary = playObjectSortLayersByID;
                    break;
                case Group.Build:
                    layers = builderObjectDepths;
                    dictionary = buildObjectSortLayersByID;
                    break;
                case Group.Tilemap:
                    layers = tilemapDepths;
                    dictionary = tilemapSortLayersByID;
                    break;
            }

            if (dictionary.Count == 0) {
                dictionary = new Dictionary<string, SortLayer>();
                for (int i = 0; i < layers.Length; i++) {
                    dictionary.Add(layers[i].layerID, layers[i]);
                }
            }

            if (!dictionary.ContainsKey(layerID)) {
                Debug.LogWarning("Invalid Play Object Layer ID: " + layerID);
                return 0f;
            }

            SortLayer sortLayer = dictionary[layerID];
            // Depth is the layer's integer depth plus nextSubDepth/1024, so it stays within
            // [depth, depth + 1). The counter advances by 71 modulo 1024, and because 71 is odd,
            // all 1024 offsets appear before any repeats. For depth 5 the calls return 5.0, then
            // about 5.069, then about 5.139; after 15 steps the counter wraps from 994 to 41.
            float depth = depth = sortLayer.depth + sortLayer.nextSubDepth / (float)subDepthLevels;
            sortLayer.nextSubDepth += subDepthStep;
            sortLayer.nextSubDepth %= subDepthLevels;
            return depth;
        }

        private const int subDepthLevels = 1024;
        private const int subDepthStep = 71;

        public enum Group {
            Play,
            Build,
            Tilemap
        }

        [Serializable]
        public class SortLayer {
            [Range(nearLayer, farLayer)]
            public int depth;
            public string layerID = string.Empty;

            [NonSerialized]
            public int nextSubDepth;
        }

        [Serializable]
        public class TilemapSortLayer : SortLayer {
            public bool hideInBuilder;
        }


        
    }
}
