/*
 * Gives one category button its preview and click action. Initialize stores the category, finds
 * the enclosing TilemapSelector even if it is inactive, builds a mesh from the category's preview
 * generator, scales it toward the selector's target preview size and renders it with the
 * category's material. Clicking forwards the stored category to the selector, and OnDestroy frees
 * the mesh created here.
 */
using Gadgets;
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
    public class TilemapCategorySelectorButton : MonoBehaviour
    {
        public Transform                        previewTransform;
        private MeshFilter                      previewMeshFilter;
        private TilemapManager.TilemapCategory  category;
        private TilemapSelector                 tilemapSelector;
        private Mesh                            previewMesh;


        public void Initialize(TilemapManager.TilemapCategory category)
        {
            this.category = category;

            this.tilemapSelector = this.transform.GetComponentInParentIncludingInactive<TilemapSelector>(true);

            this.previewMeshFilter      = this.previewTransform.GetComponent<MeshFilter>();

            this.previewMesh = category.previewGenerator.CreatePreviewMesh();
            // The scale is computed from the freshly created mesh, so the mesh must exist before
            // localScale is set.
            this.previewTransform.localScale = Vector3.one * TilemapSelector.GetPreviewScale(this.previewMesh, this.tilemapSelector.buttonPreviewTargetScale);
            this.previewMeshFilter.sharedMesh = this.previewMesh;

            this.previewTransform.GetComponent<MeshRenderer>().sharedMaterial = category.previewMaterial;
        }

        public void OnButton()
        {
            this.tilemapSelector.ChangeCategory(category);
        }

        /// <summary>
        /// Assigning a mesh to sharedMesh does not make Unity destroy it with the button, so the
        /// mesh built in Initialize is released here.
        /// </summary>
        void OnDestroy()
        {
            if (previewMesh != null)
            {
                Destroy(previewMesh);
            }
        }
    }
}
