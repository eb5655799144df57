/*
 * Stands in for one spawnable in build mode, showing its configuration's preview mesh, and on
 * entering play mode decides whether to spawn it. The spawn gets a clone of the configuration with
 * hashes seeded from the spawner's position, so the stored configuration is left unchanged. Create
 * is the factory: it caches the components that SetConfiguration needs before calling it, then
 * attaches the build indicator. Copy reuses Create with a cloned configuration.
 */
using System.Linq;
using UnityEngine;

namespace Uurnog
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class Spawner : BuildObjectBase
    {
        /// <summary>
        /// Copied into each play-mode spawn as the chance passed to SpawnableBase.Spawn.
        /// </summary>
        public float spawnChance = 1f;

        private Configuration configuration;
        private SortManager sortManager;
        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;


        public Zone GetZone()
        {
            return Toolbox.HierarchyTools.GetComponentInParentIncludingInactive<Zone>(transform, true);
        }

        /// <summary>
        /// The early returns skip spawning. This happens when progress is being loaded into a save
        /// room for a saveable spawnable. Outside preview mode it also happens for preview
        /// configurations, for cutscene-only ones whose cutscene is not the current one, and for
        /// any configuration whose cutscene is not yet in the watched list. In preview mode only
        /// the first check applies.
        /// </summary>
        public override void OnEnterPlayMode(bool isLoadingProgress, bool isPreviewMode, string cutscene, ModeManager.CameraMode cameraMode)
        {
            if (isLoadingProgress && GetZone().isSaveRoom && configuration.spawnableInfo.saveable)
            {
                return;
            }

            if (!isPreviewMode)
            {
                if (configuration.preview)
                {
                    return;
                }

                if (configuration.onlyDuringCutscene)
                {
                    if (string.IsNullOrEmpty(cutscene) || cutscene != configuration.cutscene)
                    {
                        return;
                    }
                }

                // This check also applies to configurations that are not cutscene-only. A named
                // cutscene has to appear among ProgressManager's watched cutscenes before the
                // object spawns.
                if (!string.IsNullOrEmpty(configuration.cutscene) &&
                    !DravaVia.Octopus.GetManager<ProgressManager>().watchedCutscenes.Select(s => s.cutscene).Contains(configuration.cutscene))
                {
                    return;
                }
            }
            

            Configuration copiedConfiguration = Configuration.Clone(configuration);

            // The seed uses the position rounded to half-unit steps. For example, (1.2, 3.4) gives
            // 2 and 7, then 2 * 397 ^ 7 = 794 ^ 7 = 797, which is fed to JenkinsHash.
            int initialHash = HashTools.JenkinsHash((Mathf.RoundToInt(transform.position.x * 2) * 397 ^ Mathf.RoundToInt(transform.position.y * 2)));
            int salt = 0;
            AssignHashRecursively(copiedConfiguration, initialHash, ref salt, 157609);
            float copiedChance = spawnChance;

            SpawnableBase.Spawn(copiedConfiguration, GetZone(), transform.position, false, false, false, copiedChance);
        }

        /// <summary>
        /// Each node's hash is the shared seed XORed with the current salt. The salt grows by
        /// saltIncrement only after a node's whole subtree has been visited.
        /// </summary>
        private void AssignHashRecursively(Configuration c, int initialHash, ref int salt, int saltIncrement)
        {
            c.hash = initialHash ^ salt;
            for (int i = 0; i < c.children.Count; i++)
            {
                AssignHashRecursively(c.children[i], initialHash, ref salt, saltIncrement);
            }
            salt += saltIncrement;
        }

        public override void OnEnterBuildMode()
        {
            
        }

        public override void SetIndicatorParent()
        {
            // The indicator goes under the owning zone's indicatorsRoot, found even when the zone
            // is inactive.
            indicator.transform.parent = Toolbox.HierarchyTools.GetComponentInParentIncludingInactive<Zone>(transform, true).indicatorsRoot;
        }


        // ---------------------------

        public static Spawner Create(Configuration sourceConfiguration, bool cloneConfiguration, Zone zone, Vector2 position, float spawnChance)
        {
            // The new spawner goes under the zone's spawnersRoot, which Zone.Copy later reads back
            // with GetComponentsInChildren.
            Spawner result = Instantiate(DravaVia.Octopus.GetManager<SpawnManager>().spawnerPrefab);
            result.transform.parent = zone.spawnersRoot;
            result.transform.position = position;
            result.spawnChance = spawnChance;

            // These are cached before SetConfiguration, which uses them for the mesh, the material
            // and the depth.
            result.sortManager = DravaVia.Octopus.GetManager<SortManager>();
            result.meshFilter = result.GetComponent<MeshFilter>();
            result.meshRenderer = result.GetComponent<MeshRenderer>();

            result.SetConfiguration(sourceConfiguration, cloneConfiguration);
            AttachIndicator(result);

            return result;
        }

        public static Spawner Copy(Spawner source, Zone zone, Vector2 position)
        {
            // This always clones the configuration, so edits to the copy do not reach the source
            // spawner.
            return Create(source.GetConfiguration(false), true, zone, position, source.spawnChance);
        }

        public void SetConfiguration(Configuration sourceConfiguration, bool cloneConfiguration)
        {
            // If cloneConfiguration is false, the spawner shares the caller's instance, and later
            // edits to it show up here.
            configuration = cloneConfiguration ? Configuration.Clone(sourceConfiguration) : sourceConfiguration;

            if (configuration == null)
            {
                // A null configuration only hides the renderer and leaves the mesh, transform and
                // name as they were.
                meshRenderer.enabled = false;
            }
            else
            {
                SpawnManager.SpawnableInfo spawnableInfo = configuration.spawnableInfo;

                meshFilter.sharedMesh = spawnableInfo.configurationCop.GetPreviewMesh(configuration, out bool useDirection);

                if (useDirection)
                {
                    // The direction value is used directly as the X scale, so -1 mirrors the
                    // preview horizontally.
                    transform.localScale = new Vector3(configuration.direction, 1, 1);
                }
                else
                {
                    transform.localScale = Vector3.one;
                }

                // Rotation is counted in quarter turns, so 1 gives 90 degrees and 3 gives 270
                // degrees about Z.
                transform.eulerAngles = new Vector3(0, 0, configuration.rotation * 90);

                meshRenderer.sharedMaterial = spawnableInfo.previewMaterial;

                // The depth comes from the spawned prefab's own sort layer in the Play group, so
                // the preview sits where the real object would.
                float depth = sortManager.AssignDepth(spawnableInfo.prefab.sortLayer, SortManager.Group.Play);
                Toolbox.TransformTools.SetPositionZ(transform, depth);

                name = spawnableInfo.id + " (Spawner)";
            }
            

            
        }

        /// <summary>
        /// By default this returns the live configuration, and callers that edit it change this
        /// spawner directly.
        /// </summary>
        public Configuration GetConfiguration(bool cloneConfiguration = false) => cloneConfiguration ? Configuration.Clone(configuration) : configuration;
    }
}
