using System.Collections.Generic;
using DravaVia;
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
    /// <summary>
    /// Picks the prefab of one configuration in the spawner editor: the category buttons choose
    /// which SpawnManager category is shown, and the prefab buttons show its spawnables. The
    /// current prefab's button is not interactable.
    /// </summary>
    public class PrefabPanel : SpawnerPanelBase
    {
        private SpawnManager spawnManager;
        private SpawnerEditor spawnerEditor;
        private Configuration configuration;
        private List<SpawnManager.SpawnableInfo> shownSpawnables = new List<SpawnManager.SpawnableInfo>();

        [Header("Scale")]
        public float buttonPreviewTargetScale = 10f;

        [Header("Selectors")]
        public PrefabCategorySelector categorySelector;
        /// <summary>
        /// prefabPreviews[i] is the object with a MeshFilter and MeshRenderer that shows the
        /// spawnable of prefabButtons[i]; button i calls OnPrefabButton(i).
        /// </summary>
        public Button[] prefabButtons;
        public Transform[] prefabPreviews;

        [Header("Description")]
        public Text prefabDescription;

        /// <summary>
        /// Places the panel at the cursor and moves the cursor down by its height plus the panel
        /// spacing, like the other spawner editor panels. A null parentConfiguration means the
        /// spawner's own configuration.
        /// </summary>
        public static PrefabPanel Create(PrefabPanel prefab, SpawnerEditor spawnerEditor, Configuration configuration, Configuration parentConfiguration, ref Vector2 cursor)
        {
            PrefabPanel c = Instantiate(prefab);
            c.transform.SetParent(spawnerEditor.transform);
            c.transform.localScale = Vector3.one;
            c.transform.localPosition = cursor;

            c.spawnManager = Octopus.GetManager<SpawnManager>();
            c.spawnerEditor = spawnerEditor;
            c.configuration = configuration;

            // The category buttons find this panel through their parents, so they are set up
            // after the panel is placed.
            c.categorySelector.Initialize(parentConfiguration);

            if (configuration.spawnableInfo != null)
            {
                c.ChangeCategory(c.spawnManager.GetCategoryByPrefabID(configuration.prefabID));
            }
            else
            {
                c.ShowSpawnables(new List<SpawnManager.SpawnableInfo>());
            }

            cursor.y -= c.GetComponent<RectTransform>().rect.height;
            cursor.y -= SpawnerEditor.panelSpacing;

            return c;
        }

        public void ChangeCategory(SpawnManager.SpawnableCategory category)
        {
            ShowSpawnables(this.spawnManager.GetSpawnablesByCategoryName(category.name));
        }

        /// <summary>
        /// A new prefab starts from the default settings and no children, since the old values
        /// and children were checked against the old prefab's rules. The panels are rebuilt for
        /// the new prefab's parameters.
        /// </summary>
        public void OnPrefabButton(int index)
        {
            string prefabID = this.shownSpawnables[index].id;
            if (prefabID == this.configuration.prefabID)
            {
                return;
            }

            this.configuration.ResetToDefault();
            this.configuration.prefabID = prefabID;

            this.spawnerEditor.RecreatePanels();
        }

        /// <summary>
        /// The same fit as the tilemap previews.
        /// </summary>
        public static float GetPreviewScale(Mesh mesh, float targetSize)
        {
            return TilemapSelector.GetPreviewScale(mesh, targetSize);
        }

        /// <summary>
        /// Spawnables beyond the button count get no button; buttons beyond the spawnable count
        /// are hidden.
        /// </summary>
        private void ShowSpawnables(List<SpawnManager.SpawnableInfo> spawnables)
        {
            this.shownSpawnables = spawnables;

            for (int i = 0; i < this.prefabButtons.Length; i++)
            {
                if (i < spawnables.Count)
                {
                    SpawnManager.SpawnableInfo info = spawnables[i];

                    this.prefabButtons[i].gameObject.SetActive(true);
                    this.prefabButtons[i].interactable = info.id != this.configuration.prefabID;

                    this.prefabPreviews[i].localScale = Vector3.one * GetPreviewScale(info.preview, this.buttonPreviewTargetScale);
                    this.prefabPreviews[i].GetComponent<MeshFilter>().sharedMesh = info.preview;
                    this.prefabPreviews[i].GetComponent<MeshRenderer>().sharedMaterial = info.previewMaterial;
                }
                else
                {
                    this.prefabButtons[i].gameObject.SetActive(false);
                }
            }

            this.prefabDescription.text = this.configuration.spawnableInfo != null ?
                this.configuration.spawnableInfo.category + '/' + this.configuration.prefabID :
                this.configuration.prefabID;
        }
    }
}
