/*
 * Shows a preview of one tilemap prefab on a reusable button and asks the TilemapSelector to
 * switch its template when clicked. Reinitialize can run many times: component lookups happen on
 * the first call, and each call destroys the previous preview mesh before creating a new one from
 * the prefab's TilemapGenerator, scaling it to the selector's target size and applying the
 * tilemap's preview material. OnDestroy releases whichever mesh is current.
 */
using Gadgets;
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
    public class TilemapPrefabSelectorButton : MonoBehaviour
    {
        private bool                initialized;
        public Transform            previewTransform;
        private MeshFilter          previewMeshFilter;
        private MeshRenderer        previewMeshRenderer;
        private TilemapManager.TilemapInfo tilemapInfo;
        private TilemapSelector     tilemapSelector;
        private Mesh                previewMesh;

        public void Reinitialize(TilemapManager.TilemapInfo tilemapInfo)
        {
            if (!this.initialized)
            {
                this.tilemapSelector = this.transform.GetComponentInParentIncludingInactive<TilemapSelector>(true);

                this.previewMeshFilter   = this.previewTransform.GetComponent<MeshFilter>();
                this.previewMeshRenderer = this.previewTransform.GetComponent<MeshRenderer>();

                this.initialized = true;
            }

            this.tilemapInfo = tilemapInfo;

            // Destroy our old preview mesh
            if (this.previewMesh != null)
            {
                // The old mesh is destroyed before its reference is replaced, because a mesh
                // assigned to sharedMesh is not freed automatically and would otherwise stay
                // alive.
                Destroy(this.previewMesh);
            }

            // Create preview mesh
            this.previewMesh = tilemapInfo.prefab.GetComponent<TilemapGenerator>().CreatePreviewMesh();

            // Scale mesh
            this.previewTransform.localScale = Vector3.one * TilemapSelector.GetPreviewScale(this.previewMesh, this.tilemapSelector.buttonPreviewTargetScale);
            this.previewMeshFilter.sharedMesh = this.previewMesh;

            // Load preview material
            this.previewMeshRenderer.sharedMaterial = tilemapInfo.previewMaterial;
        }

        public void OnButton()
        {
            // The template is rebuilt only when the chosen prefab's id differs from the current
            // template's, so clicking the active tilemap does nothing.
            if (this.tilemapInfo.id != tilemapSelector.GetTemplatePrefabID())
            {
                this.tilemapSelector.ReinitializeTemplate(this.tilemapInfo.prefab);
            }
        }

        void OnDestroy()
        {
            if (previewMesh != null)
            {
                Destroy(previewMesh);
            }
        }
    }
}
