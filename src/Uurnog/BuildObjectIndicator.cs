/*
 * Draws the in-world marker for a build object and switches its mesh each frame between regular,
 * hover and selected states. The mesh set is chosen from the target's type and, for spawners, from
 * its configuration. Initialize must run before the first LateUpdate, because it caches the
 * managers, the MeshFilter and a private material copy. Each frame the scale follows the camera
 * size through the builder's curve, and tilemap indicators fade when their layer is toggled off.
 * OnDestroy frees the material copy.
 */
using UnityEngine;

namespace Uurnog
{
    public class BuildObjectIndicator : MonoBehaviour
    {
        /// <summary>
        /// True only for tilemap targets whose sort layer is switched off in LayerTogglerButton.
        /// Other targets keep the initial false.
        /// </summary>
        public bool selectDisabled { get; private set; } = false;

        public BuildObjectBase target;
        private MainCameraController mainCameraController;
        private BuilderManager builderManager;
        private SpawnManager spawnManager;
        private MeshFilter meshFilter;
        private Material material;

        /// <summary>
        /// Holds the three meshes for one kind of build object: idle, under the pointer, and
        /// currently selected.
        /// </summary>
        [System.Serializable]
        public class IndicatorSet
        {
            public Mesh regular;
            public Mesh hover;
            public Mesh selected;
        }

        public IndicatorSet spawnerIndicators;
        public IndicatorSet previewSpawnerIndicators;
        public IndicatorSet markedSpawnerIndicators;
        public IndicatorSet tilemapIndicators;
        public IndicatorSet zoneIndicators;
        /// <summary>
        /// The set picked by RefreshIndicatorSet, read by LateUpdate on every frame.
        /// </summary>
        private IndicatorSet indicatorSet;
        /// <summary>
        /// The _Blend value used while a tilemap's layer is hidden. A visible layer uses 1.
        /// </summary>
        public float hiddenBlendAmount = 0.2f;
        public string sortLayer = "Indicator";


        public void Initialize()
        {
            builderManager = DravaVia.Octopus.GetManager<BuilderManager>();
            spawnManager = DravaVia.Octopus.GetManager<SpawnManager>();
            // The Z position comes from SortManager's depth for the indicator layer in the Build
            // group, which stacks indicators against other build-mode visuals.
            float depth = DravaVia.Octopus.GetManager<SortManager>().AssignDepth(sortLayer, SortManager.Group.Build);
            Toolbox.TransformTools.SetPositionZ(transform, depth);

            // This runs before the mesh is assigned below, because it decides which set's regular
            // mesh is used.
            RefreshIndicatorSet();

            meshFilter = GetComponent<MeshFilter>();
            meshFilter.sharedMesh = indicatorSet.regular;
            mainCameraController = Camera.main.GetComponent<MainCameraController>();
            // The renderer gets its own copy of the shared material, so that the per-indicator
            // _Blend change in LateUpdate does not change every other indicator. OnDestroy
            // releases this copy.
            GetComponent<MeshRenderer>().sharedMaterial = material = new Material(GetComponent<MeshRenderer>().sharedMaterial);
            material.name += " (Build Object Indicator)";
        }

        /// <summary>
        /// The checks are separate ifs, not an else chain. The Zone check compares exact types, so
        /// a subclass of Zone does not match it. If no branch matches, the previously chosen set
        /// stays in place.
        /// </summary>
        public void RefreshIndicatorSet()
        {
            if (target is TilemapBuilder)
            {
                indicatorSet = tilemapIndicators;
            }

            if (target.GetType() == typeof(Zone))
            {
                indicatorSet = zoneIndicators;
            }

            if (target is Spawner spawner)
            {
                // For a spawner, a preview configuration wins first. Next comes whatever the
                // spawnable's configuration cop marks. Anything else gets the plain spawner set.
                Configuration c = spawner.GetConfiguration(false);
                if (c.preview)
                {
                    indicatorSet = previewSpawnerIndicators;
                }
                else if (spawnManager.GetSpawnableInfoByPrefabID(c.prefabID).configurationCop.MarkInBuilder(c))
                {
                    indicatorSet = markedSpawnerIndicators;
                }
                else
                {
                    indicatorSet = spawnerIndicators;
                }
            }
        }

        private void LateUpdate()
        {
            // The scale follows the normalized camera size through the builder's curve, so the
            // indicator's apparent size can be tuned as the camera zooms.
            transform.localScale = Vector3.one * builderManager.cameraSizeToIndicatorScale.Evaluate(mainCameraController.GetCameraSizeNormalized());

            TilemapBuilder tilemapBuilder = target as TilemapBuilder;
            if (tilemapBuilder)
            {
                selectDisabled = !LayerTogglerButton.GetLayerStatus(tilemapBuilder.sortLayer);
                material.SetFloat("_Blend", selectDisabled ? hiddenBlendAmount : 1);
            }

            // Selection takes priority over hover, so an indicator that is both selected and
            // hovered shows the selected mesh.
            if (builderManager.selectedIndicator == this)
            {
                meshFilter.sharedMesh = indicatorSet.selected;
            }
            else if (builderManager.hoverIndicator == this)
            {
                meshFilter.sharedMesh = indicatorSet.hover;
            }
            else
            {
                meshFilter.sharedMesh = indicatorSet.regular;
            }
        }

        private void OnDestroy()
        {
            if (material != null)
            {
                Destroy(material);
            }
        }
    }
}
