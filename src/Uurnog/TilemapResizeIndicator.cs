/*
 * Draws one of the four edge handles of the resize tool and picks its mesh from TilemapResizer's
 * state each LateUpdate: the selected mesh when it is the resizer's selected indicator, the hover
 * mesh when it is the hovered one, and the regular mesh otherwise. Like the resize cursor, it
 * divides out the resizer's world scale and multiplies by BuilderManager's camera-size curve so
 * the handle's size follows the camera rather than the tilemap's scale. Sort places it at a Z
 * depth from SortManager in its own layer.
 */
using Gadgets;
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.Rendering;

namespace Uurnog
{
    public class TilemapResizeIndicator : MonoBehaviour
    {
        private TilemapResizer  tilemapResizer;
        private MeshFilter      meshFilter;
        private MainCameraController mainCameraController;
        private BuilderManager  builderManager;
        public Mesh             regular;
        public Mesh             hover;
        public Mesh             selected;

        private SortManager            sortManager;
        public string                  sortLayer = "Tilemap Indicator";

        void Awake()
        {
            this.tilemapResizer = HierarchyTools.GetComponentInParentIncludingInactive<TilemapResizer>(this.transform, true);
            this.meshFilter = GetComponent<MeshFilter>();
            this.mainCameraController = Camera.main.GetComponent<MainCameraController>();
            this.builderManager  = Octopus.GetManager<BuilderManager>();
        }

        public void Sort()
        {
            // SortManager is looked up on the first Sort, so Sort works even before Awake has run;
            // TilemapResizer.Activate sorts indicators before activating its object.
            if (sortManager == null)
            {
                sortManager = Octopus.GetManager<SortManager>();
            }

            transform.SetPositionZ(sortManager.AssignDepth(sortLayer, SortManager.Group.Build));
        }

        private void LateUpdate()
        {
            Vector3 scaleFactor = new Vector3(1f / tilemapResizer.transform.lossyScale.x,
                                              1f / tilemapResizer.transform.lossyScale.y,
                                              1f / tilemapResizer.transform.lossyScale.z);
            
            // Example: a resizer lossyScale of (4,4,1) and a curve value of 2 give localScale
            // (0.5,0.5,2).
            this.transform.localScale = scaleFactor * this.builderManager.cameraSizeToIndicatorScale.Evaluate(this.mainCameraController.GetCameraSizeNormalized());

            // Selection is checked before hover, so an indicator that is both selected and hovered
            // shows the selected mesh.
            if (this.tilemapResizer.selectedIndicator == this)
            {
                this.meshFilter.sharedMesh = selected;
            }
            else if (this.tilemapResizer.hoverIndicator == this)
            {
                this.meshFilter.sharedMesh = hover;
            }
            else
            {
                this.meshFilter.sharedMesh = regular;
            }
        }
    }
}
