/*
 * Draws the resize tool's drag cursor: TilemapResizer chooses its horizontal or vertical mesh
 * through SetMesh and places it, while this component controls its size and depth. Each LateUpdate
 * divides out the resizer's world scale and multiplies by the value BuilderManager's curve gives
 * for the normalized camera size, so the tilemap's scale does not stretch the cursor and its size
 * follows the camera through that curve. Sort assigns a Z depth from SortManager in its own layer.
 */
using Gadgets;
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.Rendering;

namespace Uurnog
{
    public class TilemapResizeCursor : MonoBehaviour
    {
        private TilemapResizer  tilemapResizer;
        private MeshFilter      meshFilter;
        private MainCameraController mainCameraController;
        private BuilderManager  builderManager;
        public Mesh             horizontal;
        public Mesh             vertical;

        private SortManager            sortManager;
        public string                  sortLayer = "Tilemap Cursor";

        void Awake()
        {
            // The parent search includes inactive objects.
            this.tilemapResizer = HierarchyTools.GetComponentInParentIncludingInactive<TilemapResizer>(this.transform, true);
            this.meshFilter = GetComponent<MeshFilter>();
            this.mainCameraController = Camera.main.GetComponent<MainCameraController>();
            this.builderManager = Octopus.GetManager<BuilderManager>();
        }

        public void Sort()
        {
            // SortManager is fetched on first use, so Sort does not depend on Awake having run;
            // TilemapResizer.Activate calls Sort before activating its object.
            if (sortManager == null)
            {
                sortManager = Octopus.GetManager<SortManager>();
            }

            transform.SetPositionZ(sortManager.AssignDepth(sortLayer, SortManager.Group.Build));
        }

        private void LateUpdate()
        {
            // Example: a resizer lossyScale of (2,2,1) and a curve value of 0.5 give localScale
            // (0.25,0.25,0.5).
            Vector3 scaleFactor = new Vector3(1f / tilemapResizer.transform.lossyScale.x,
                                              1f / tilemapResizer.transform.lossyScale.y,
                                              1f / tilemapResizer.transform.lossyScale.z);

            this.transform.localScale = scaleFactor * this.builderManager.cameraSizeToIndicatorScale.Evaluate(this.mainCameraController.GetCameraSizeNormalized());
        }

        public void SetMesh(Mesh mesh)
        {
            this.meshFilter.sharedMesh = mesh;
        }
    }
}
