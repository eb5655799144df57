/*
 * One category button in the prefab picker. It shows the category's preview mesh and material, and
 * when pressed it asks the enclosing PrefabPanel to switch to that category. Initialize must run
 * before OnButton, because it looks up the PrefabPanel.
 */
using UnityEngine;

namespace Uurnog
{
    public class PrefabCategorySelectorButton : MonoBehaviour
    {
        public Transform previewTransform;
        private MeshFilter previewMeshFilter;
        private MeshRenderer previewMeshRenderer;
        private SpawnManager.SpawnableCategory category;
        private PrefabPanel prefabPanel;

        public void Initialize(SpawnManager.SpawnableCategory category)
        {
            this.category = category;

            // The lookup includes inactive objects, so it still finds the panel while the
            // hierarchy is disabled during setup.
            prefabPanel = Toolbox.HierarchyTools.GetComponentInParentIncludingInactive<PrefabPanel>(transform, true);

            previewMeshFilter = previewTransform.GetComponent<MeshFilter>();

            // The size comes from PrefabPanel.GetPreviewScale, which is given the mesh and the
            // panel's target button size.
            previewTransform.localScale = Vector3.one * PrefabPanel.GetPreviewScale(category.preview, prefabPanel.buttonPreviewTargetScale);
            previewMeshFilter.sharedMesh = category.preview;
            previewMeshRenderer = previewTransform.GetComponent<MeshRenderer>();
            previewMeshRenderer.sharedMaterial = category.previewMaterial;
        }

        public void OnButton()
        {
            prefabPanel.ChangeCategory(category);
        }
    }
}
