/*
 * Edits a tilemap builder through a hidden copy called the template. The preview mesh, the
 * parameter panels and the sort-layer buttons all act on the template, while the original stays
 * untouched. OnOK moves the original's grid and tiles into the template, destroys the original and
 * activates the template. Escape destroys the template and leaves the original in place. Activate
 * must run before the other methods, because it fetches the managers lazily, builds the sort
 * buttons and creates the template. Sort layer IDs are strings made of a name and an integer
 * offset, split at the last space.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Toolbox;
using DravaVia;
using QuataTor;
using System.Linq;

namespace Uurnog
{
    public class TilemapSelector : MonoBehaviour
    {
        private bool initialized;
        private ModeManager modeManager;
        private BuilderManager builderManager;
        private TilemapManager tilemapManager;
        private SortManager sortManager;
        private Zone currentZone;

        [Header("Scale")]
        public float previewTargetScale = 25f;
        public float buttonPreviewTargetScale = 10f;

        /// <summary>
        /// These fields record the builder being edited, so that OnOK can copy its tiles and then
        /// remove it.
        /// </summary>
        private TilemapBuilder originalTilemapBuilder;
        private TilemapGenerator originalTilemapGenerator;
        private BuildObjectIndicator originalIndicator;

        private Vector2 originalPosition;

        /// <summary>
        /// This is the working copy that every edit changes. It is kept inactive until OnOK.
        /// </summary>
        private TilemapBuilder templateTilemapBuilder;
        private TilemapGenerator templateTilemapGenerator;
        private BuildObjectIndicator templateIndicator;

        [Header("Selectors")]
        public RectTransform selectorRectTransform;
        public TilemapCategorySelector categorySelector;
        public TilemapPrefabSelector prefabSelector;

        [Header("Preview")]
        public Transform previewTransform;
        private MeshFilter previewMeshFilter;
        private MeshRenderer previewMeshRenderer;
        private Mesh previewMesh;
        public Text tilemapDescription;

        [Header("Sort Layers")]
        public SortButton[] sortButtons;
        public SortButton[] sortOffsetButtons;

        [Header("Panels")]
        public TilemapFloatPanel floatPanelPrefab;
        public TilemapColorPanel colorPanelPrefab;
        public const float panelSpacing = 2f;
        /// <summary>
        /// The panels currently shown. DestroyPanels clears them before each rebuild.
        /// </summary>
        private List<TilemapParameterPanelBase> panels = new List<TilemapParameterPanelBase>();

        public void Activate(TilemapBuilder tilemapBuilder)
        {
            if (!initialized)
            {
                modeManager = DravaVia.Octopus.GetManager<ModeManager>();
                builderManager = DravaVia.Octopus.GetManager<BuilderManager>();
                tilemapManager = DravaVia.Octopus.GetManager<TilemapManager>();
                sortManager = DravaVia.Octopus.GetManager<SortManager>();

                previewMeshFilter = previewTransform.GetComponent<MeshFilter>();
                previewMeshRenderer = previewTransform.GetComponent<MeshRenderer>();

                categorySelector.Initialize();

                
                // Only layers not hidden in the builder are used, ordered by depth, so the buttons
                // follow depth order.
                var layersForBuilder = sortManager.tilemapDepths
                    .Where(d => d.hideInBuilder == false)
                    .Select(d => (SortManager.SortLayer)d)
                    .ToArray();

                var layersOrdered = layersForBuilder
                    .OrderBy(l => l.depth)
                    .ToArray();

                int sortIndex = 0;
                for (int i = 0; i < layersOrdered.Length; i++)
                {
                    // Layers with a nonzero offset are skipped, so each name gets one button. For
                    // example, the layers "Ground 0", "Ground 1" and "Wall 0" give the buttons
                    // Ground and Wall. Buttons past the number of names keep their existing text.
                    ParseLayerID(layersOrdered[i].layerID, out var name, out var offset);
                    if (offset != 0)
                    {
                        continue;
                    }

                    sortButtons[sortIndex].text.text = name;
                    sortButtons[sortIndex].sortName = name;
                    sortIndex++;

                    if (sortIndex == sortButtons.Length)
                    {
                        break;
                    }
                }
                
                initialized = true;
            }

            originalTilemapBuilder = tilemapBuilder;
            originalTilemapGenerator = tilemapBuilder.GetComponent<TilemapGenerator>();
            originalIndicator = tilemapBuilder.indicator;
            originalPosition = tilemapBuilder.transform.position;
            // The copy is placed in the current zone at the original's position and then
            // deactivated, so only the original shows while the user edits.
            templateTilemapBuilder = TilemapBuilder.Copy(tilemapBuilder, modeManager.currentZone, originalPosition);
            templateTilemapGenerator = templateTilemapBuilder.GetComponent<TilemapGenerator>();
            templateIndicator = templateTilemapBuilder.indicator;
            templateTilemapBuilder.gameObject.SetActive(false);

            TransformTools.SetPositionXY(transform, tilemapBuilder.transform.position);

            // The prefab list opens on the category of the builder's current prefab. The category
            // selector is hidden below.
            prefabSelector.Reinitialize(tilemapManager.GetCategoryByPrefabID(tilemapBuilder.prefab));
            UpdatePreview();
            RecreatePanels();
            HilightSortLayer();

            categorySelector.gameObject.SetActive(false);
            prefabSelector.gameObject.SetActive(true);

            gameObject.SetActive(true);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Only the template and its indicator are removed. Deactivate(null) hands back no
                // indicator, so the original stays as it was.
                Destroy(templateTilemapBuilder.gameObject);
                templateIndicator.transform.parent = null;
                Destroy(templateIndicator.gameObject);
                Deactivate(null);
            }
        }

        public void ChangeCategory(TilemapManager.TilemapCategory category)
        {
            categorySelector.gameObject.SetActive(false);
            prefabSelector.gameObject.SetActive(true);
            prefabSelector.Reinitialize(category);

            RecreatePanels();
            HilightSortLayer();
        }

        /// <summary>
        /// Replaces the template with one built from the given builder, at the original's position.
        /// The old template and its indicator are destroyed first. The preview, panels and
        /// highlights are then rebuilt for the new template.
        /// </summary>
        public void ReinitializeTemplate(TilemapBuilder tilemapBuilder)
        {
            Destroy(templateTilemapBuilder.indicator.gameObject);
            Destroy(templateTilemapBuilder.gameObject);

            templateTilemapBuilder = TilemapBuilder.Create(tilemapBuilder, modeManager.currentZone, originalPosition, false);
            templateIndicator = templateTilemapBuilder.indicator;
            templateTilemapGenerator = templateTilemapBuilder.GetComponent<TilemapGenerator>();
            templateTilemapBuilder.gameObject.SetActive(false);


            UpdatePreview();
            RecreatePanels();
            HilightSortLayer();
        }

        /// <summary>
        /// Starts one panel spacing below the selector's rectangle. Each Create call moves the
        /// cursor down by reference, so the panels stack. Only Float and Color parameters get a
        /// panel, and other field types are skipped.
        /// </summary>
        public void RecreatePanels()
        {
            DestroyPanels();

            Vector2 cursor = selectorRectTransform.localPosition;
            cursor.y -= selectorRectTransform.rect.height;
            cursor.y -= panelSpacing;

            for (int i = 0; i < templateTilemapBuilder.exposedParameters.Length; i++)
            {
                var parameter = templateTilemapBuilder.exposedParameters[i];

                if (parameter.fieldType == TilemapBuilder.FieldType.Float)
                {
                    panels.Add(TilemapParameterPanelBase.Create(floatPanelPrefab, this, templateTilemapBuilder, parameter, ref cursor));
                }

                if (parameter.fieldType == TilemapBuilder.FieldType.Color)
                {
                    panels.Add(TilemapParameterPanelBase.Create(colorPanelPrefab, this, templateTilemapBuilder, parameter, ref cursor));
                }
            }
        }

        /// <summary>
        /// The name and the offset are matched separately. One name button and one offset button
        /// are highlighted, and every other button is reset.
        /// </summary>
        public void HilightSortLayer()
        {
            ParseLayerID(templateTilemapBuilder.sortLayer, out var name, out var offset);

            for (int i = 0; i < sortButtons.Length; i++)
            {
                if (sortButtons[i].sortName == name)
                {
                    sortButtons[i].Hilight();
                }
                else
                {
                    sortButtons[i].Dehilight();
                }
            }

            for (int i = 0; i < sortOffsetButtons.Length; i++)
            {
                if (sortOffsetButtons[i].sortOffset == offset)
                {
                    sortOffsetButtons[i].Hilight();
                }
                else
                {
                    sortOffsetButtons[i].Dehilight();
                }
            }
        }

        public void SelectSortLayer(int buttonIndex)
        {
            ParseLayerID(templateTilemapBuilder.sortLayer, out var name, out var offset);
            // Keeps the current offset and replaces only the name. For example, "Ground 2" with a
            // Wall button becomes "Wall 2".
            templateTilemapBuilder.sortLayer = sortButtons[buttonIndex].sortName + ' ' + offset;
            templateTilemapBuilder.ApplySortLayer();
            HilightSortLayer();
        }

        public void SelectSortOffset(int newOffset)
        {
            ParseLayerID(templateTilemapBuilder.sortLayer, out var name, out var offset);
            // Keeps the current name and replaces only the offset.
            templateTilemapBuilder.sortLayer = name + ' ' + newOffset.ToString();
            templateTilemapBuilder.ApplySortLayer();
            HilightSortLayer();
        }

        public string GetTemplatePrefabID() => templateTilemapBuilder.prefab;

        private void DestroyPanels()
        {
            for (int i = 0; i < panels.Count; i++)
            {
                Destroy(panels[i].gameObject);
            }
            panels.Clear();
        }

        /// <summary>
        /// A mesh created at runtime is not freed with its GameObject, so the previous preview mesh
        /// is destroyed before a new one replaces it. OnDestroy does the same for the last mesh.
        /// </summary>
        public void UpdatePreview()
        {
            var tilemapInfo = tilemapManager.GetTilemapInfoByPrefabID(templateTilemapBuilder.prefab);

            if (previewMesh != null)
            {
                Destroy(previewMesh);
            }
            previewMesh = templateTilemapGenerator.CreatePreviewMesh();
            previewTransform.localScale = Vector3.one * GetPreviewScale(previewMesh, previewTargetScale);
            previewMeshFilter.sharedMesh = previewMesh;
            previewMeshRenderer.sharedMaterial = tilemapInfo.previewMaterial;

            tilemapDescription.text = tilemapInfo.category + '/' + tilemapInfo.id;
        }

        /// <summary>
        /// Takes the largest absolute value of center±size on x and y as the extent, and divides
        /// the target by it. For example, center (0,0) with size (2,4) gives 4, so a target of 25
        /// gives a scale of 6.25.
        /// </summary>
        public static float GetPreviewScale(Mesh mesh, float targetSize)
        {
            var bounds = mesh.bounds;

            float size = 0f;
            size = Mathf.Max(size, Mathf.Abs(bounds.center.x + bounds.size.x));
            size = Mathf.Max(size, Mathf.Abs(bounds.center.x - bounds.size.x));
            size = Mathf.Max(size, Mathf.Abs(bounds.center.y + bounds.size.y));
            size = Mathf.Max(size, Mathf.Abs(bounds.center.y - bounds.size.y));

            return targetSize / size;
        }

        public void OnOK()
        {
            // The template takes over the original's grid and tiles, so that only the edited
            // parameters, prefab and sort layer differ.
            templateTilemapGenerator.gridSize = originalTilemapGenerator.gridSize;
            templateTilemapGenerator.gridOffset = originalTilemapGenerator.gridOffset;

            var originalTilemaps = originalTilemapBuilder.GetComponents<Tilemap>();
            var templateTilemaps = templateTilemapBuilder.GetComponents<Tilemap>();
            // The Tilemap components are paired by index, so the template must have at least as
            // many Tilemap components as the original, in the same order.
            for (int i = 0; i < originalTilemaps.Length; i++)
            {
                templateTilemaps[i].tiles = originalTilemaps[i].tiles;
            }

            // Rebuilds the template's mesh after its tiles have been replaced.
            templateTilemapBuilder.GetComponent<MeshSystem>().Remesh();

            Destroy(originalTilemapBuilder.gameObject);
            originalIndicator.transform.parent = null;
            Destroy(originalIndicator.gameObject);
            templateTilemapBuilder.gameObject.SetActive(true);
            // The template's indicator is handed to ExitExclusiveMode in place of the destroyed
            // original's indicator.
            Deactivate(templateIndicator);
        }

        public void Deactivate(BuildObjectIndicator indicator)
        {
            builderManager.ExitExclusiveMode(indicator);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The ID must contain a space. The name is everything before the last space and the offset
        /// is everything after it. When the offset does not parse, a warning is logged and offset
        /// is 0.
        /// </summary>
        private void ParseLayerID(string layerID, out string name, out int offset)
        {
            name = layerID.Substring(0, layerID.LastIndexOf(' '));

            if (!int.TryParse(layerID.Substring(layerID.LastIndexOf(' ') + 1), out offset))
            {
                Debug.LogWarning("Could not parse layerID " + layerID);
            }
        }

        private void OnDestroy()
        {
            if (previewMesh != null)
            {
                Destroy(previewMesh);
            }
        }
    }
}
