using DravaVia;
using Toolbox;
using UnityEngine;

namespace Uurnog
{
    /// <summary>
    /// Draws a rectangle outline over a tilemap grid, in the parent's local units where one unit
    /// is one cell: the painter's grid border and its one-cell cursor, and the resizer's border.
    /// Handles given in the inspector are moved to the middle of their edge on every Resize.
    /// </summary>
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class TilemapBorderDrawer : MonoBehaviour
    {
        /// <summary>
        /// Line width in cells; the line is centred on the edge of the rectangle.
        /// </summary>
        public float thickness = 0.125f;
        public Color color = Color.white;

        [Header("Edge Handles")]
        public Transform leftHandle;
        public Transform rightHandle;
        public Transform bottomHandle;
        public Transform topHandle;

        private SortManager sortManager;
        public string sortLayer = "Tilemap Border";

        private MeshFilter meshFilter;
        private Mesh mesh;

        /// <summary>
        /// Outlines the cells from offset to offset + size. Resize can run before Awake (the
        /// drawer is still inactive when its tool activates), so the mesh is made here.
        /// </summary>
        public void Resize(Vector2 size, Vector2 offset)
        {
            if (this.mesh == null)
            {
                this.meshFilter = GetComponent<MeshFilter>();
                this.mesh = new Mesh();
                this.mesh.name = "Tilemap Border Mesh";
                this.mesh.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
                this.meshFilter.sharedMesh = this.mesh;
            }

            float h = this.thickness / 2f;
            Vector2 begin = offset;
            Vector2 end = offset + size;

            // Bottom and top bars run the full width plus the corners; the side bars fill the
            // space between them, so no area is covered twice.
            Vector3[] vertices = new Vector3[16];
            SetQuad(vertices, 0, begin.x - h, begin.y - h, end.x + h, begin.y + h);
            SetQuad(vertices, 4, begin.x - h, end.y - h, end.x + h, end.y + h);
            SetQuad(vertices, 8, begin.x - h, begin.y + h, begin.x + h, end.y - h);
            SetQuad(vertices, 12, end.x - h, begin.y + h, end.x + h, end.y - h);

            int[] triangles = new int[24];
            Vector3[] normals = new Vector3[16];
            for (int i = 0; i < 4; i++)
            {
                // Same winding as the painter's preview quad: clockwise seen from -Z.
                int v = i * 4;
                triangles[i * 6 + 0] = v + 0;
                triangles[i * 6 + 1] = v + 1;
                triangles[i * 6 + 2] = v + 2;
                triangles[i * 6 + 3] = v + 2;
                triangles[i * 6 + 4] = v + 1;
                triangles[i * 6 + 5] = v + 3;
            }
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = Vector3.back;
            }

            this.mesh.Clear();
            this.mesh.vertices = vertices;
            this.mesh.SetTriangles(triangles, 0);
            this.mesh.normals = normals;
            this.mesh.colors = GetColors();
            this.mesh.RecalculateBounds();

            PlaceHandle(this.leftHandle, new Vector2(begin.x, (begin.y + end.y) / 2f));
            PlaceHandle(this.rightHandle, new Vector2(end.x, (begin.y + end.y) / 2f));
            PlaceHandle(this.bottomHandle, new Vector2((begin.x + end.x) / 2f, begin.y));
            PlaceHandle(this.topHandle, new Vector2((begin.x + end.x) / 2f, end.y));
        }

        public void Sort()
        {
            if (this.sortManager == null)
            {
                this.sortManager = Octopus.GetManager<SortManager>();
            }

            this.transform.SetPositionZ(this.sortManager.AssignDepth(this.sortLayer, SortManager.Group.Build));
        }

        /// <summary>
        /// The colour is kept for later Resize calls and written into the vertex colours.
        /// </summary>
        public void SetColor(Color color)
        {
            this.color = color;

            if (this.mesh != null)
            {
                this.mesh.colors = GetColors();
            }
        }

        private Color[] GetColors()
        {
            Color[] colors = new Color[16];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = this.color;
            }
            return colors;
        }

        /// <summary>
        /// Vertices 0..3 of a quad are lower-left, upper-left, lower-right, upper-right.
        /// </summary>
        private static void SetQuad(Vector3[] vertices, int start, float x0, float y0, float x1, float y1)
        {
            vertices[start + 0] = new Vector3(x0, y0, 0f);
            vertices[start + 1] = new Vector3(x0, y1, 0f);
            vertices[start + 2] = new Vector3(x1, y0, 0f);
            vertices[start + 3] = new Vector3(x1, y1, 0f);
        }

        /// <summary>
        /// The handle keeps its own depth; only x and y follow the edge.
        /// </summary>
        private void PlaceHandle(Transform handle, Vector2 localPosition)
        {
            if (handle == null)
            {
                return;
            }

            handle.SetPositionXY(this.transform.TransformPoint(localPosition));
        }

        private void OnDestroy()
        {
            if (this.mesh != null)
            {
                Destroy(this.mesh);
            }
        }
    }
}
