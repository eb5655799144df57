/*
 * Shows the builder's operation cursor mesh. Its depth is set once in the Cursor sort layer, and
 * its scale follows the camera size every frame. Initialize must be called before LateUpdate or
 * SetMesh, because it caches the BuilderManager, the camera controller and the MeshFilter. Callers
 * pick one of the exposed meshes and pass it to SetMesh.
 */
using UnityEngine;

namespace Uurnog
{
    public class OperationCursor : MonoBehaviour
    {
        private BuilderManager interactionManager;
        private MainCameraController mainCameraController;
        public Mesh moveCursor;
        public Mesh copyCursor;
        public Mesh zoneCursor;
        public Mesh spawnerCursor;
        public Mesh tilemapCursor;
        private MeshFilter meshFilter;
        public string sortLayer = "Cursor";

        public void Initialize()
        {
            float depth = DravaVia.Octopus.GetManager<SortManager>().AssignDepth(sortLayer, SortManager.Group.Build);
            Toolbox.TransformTools.SetPositionZ(transform, depth);
            interactionManager = DravaVia.Octopus.GetManager<BuilderManager>();
            mainCameraController = Camera.main.GetComponent<MainCameraController>();
            meshFilter = GetComponent<MeshFilter>();
        }

        private void LateUpdate()
        {
            // This uses the same camera-size-to-scale curve as the build object indicators, so the
            // cursor and the indicators scale together.
            transform.localScale = Vector3.one * interactionManager.cameraSizeToIndicatorScale.Evaluate(mainCameraController.GetCameraSizeNormalized());
        }

        public void SetMesh(Mesh mesh)
        {
            meshFilter.sharedMesh = mesh;
        }
    }
}
