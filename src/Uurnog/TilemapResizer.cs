/*
 * Runs resize mode for a TilemapBuilder's grid. Activate copies the generator's gridSize and
 * gridOffset into working fields and shows the border; Update lets the user hover and click one of
 * four edge indicators and then drag that edge while holding X and the left mouse button, changing
 * only the working copy and redrawing the border. Return applies the working size to every Tilemap
 * on the generator and to the generator itself, then remeshes; Escape discards it. Both go through
 * Deactivate, which exits BuilderManager's exclusive mode and hides the tool.
 */
using Gadgets;
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
    public class TilemapResizer : MonoBehaviour
    {
        private enum Operation
        {
            None,
            ResizeLeft,
            ResizeRight,
            ResizeBottom,
            ResizeTop,
        }

        private bool                      initialized;
        private Operation                 operation;
        public TilemapBorderDrawer        borderDrawer;
        public TilemapResizeIndicator     leftIndicator;
        public TilemapResizeIndicator     rightIndicator;
        public TilemapResizeIndicator     topIndicator;
        public TilemapResizeIndicator     bottomIndicator;
        /// <summary>
        /// Ordered left, right, top, bottom; on a hover distance tie the earlier entry wins,
        /// because only a strictly smaller distance replaces the current one.
        /// </summary>
        private TilemapResizeIndicator[]  indicators;
        public TilemapResizeCursor        cursor;
        public GameObject                 resizeKeys;

        /// <summary>
        /// hoverIndicator is cleared at the start of every frame and recomputed only when no drag
        /// is running; selectedIndicator persists until a click with no drag running or Deactivate.
        /// </summary>
        public TilemapResizeIndicator     hoverIndicator { get; private set; }
        public TilemapResizeIndicator     selectedIndicator { get; private set; }

        private BuilderManager            builderManager;
        private TilemapGenerator          generator;
        private QuataTor.MeshSystem   meshSystem;
        /// <summary>
        /// Working copies of the generator's grid; the generator itself changes only when Return is
        /// pressed.
        /// </summary>
        private IntVector2                gridSize;
        private IntVector2                gridOffset;

        public void Activate(TilemapBuilder tilemapBuilder)
        {
            if (!this.initialized)
            {
                this.builderManager = Octopus.GetManager<BuilderManager>();
                // Built once, so the four public indicator references must be assigned before the
                // first Activate.
                this.indicators     = new[] { leftIndicator, rightIndicator, topIndicator, bottomIndicator };

                this.initialized = true;
            }

            this.generator = tilemapBuilder.GetComponent<TilemapGenerator>();
            this.meshSystem = tilemapBuilder.GetComponent<QuataTor.MeshSystem>();

            // Align with the tilemap
            this.transform.position = tilemapBuilder.transform.position;
            this.transform.localScale = tilemapBuilder.transform.lossyScale;

            // Sorting happens before the object is activated, which relies on the indicators and
            // cursor fetching SortManager on first use.
            this.borderDrawer.Sort();
            this.cursor.Sort();

            for (int i = 0; i < indicators.Length; i++)
            {
                indicators[i].Sort();
            }

            // Each Activate reloads the working copy from the generator, so changes discarded with
            // Escape do not carry into the next session.
            this.gridSize = this.generator.gridSize;
            this.gridOffset = this.generator.gridOffset;

            this.borderDrawer.Resize(this.generator.gridSize, this.generator.gridOffset);

            this.gameObject.SetActive(true);
        }

        private void Update()
        {
            this.hoverIndicator = null;

            // Hover is searched only while no drag is running, so during a drag hoverIndicator
            // stays null.
            if (operation == Operation.None)
            {
                float hoverMinDistance = float.MaxValue;

                for (int i = 0; i < indicators.Length; i++)
                {
                    // Distances are in screen pixels; among indicators closer than
                    // hoverMaxDistance the nearest wins, so with a limit of 20 and handles at 12
                    // and 8 pixels the 8-pixel one is hovered.
                    Vector2 screenPosition = Camera.main.WorldToScreenPoint(indicators[i].transform.position);
                    float distance = Vector2.Distance(screenPosition, Input.mousePosition);

                    if (distance < builderManager.hoverMaxDistance)
                    {
                        if (distance < hoverMinDistance)
                        {
                            hoverMinDistance = distance;
                            this.hoverIndicator = indicators[i];
                        }
                    }
                }
            }

            // operation still holds the previous frame's value here, so a click during a drag does
            // not change the selection; a click with no drag selects the hovered indicator, or
            // clears the selection when none is hovered.
            if (Input.GetMouseButtonDown(0))
            {
                if (this.operation == Operation.None)
                {
                    this.selectedIndicator = this.hoverIndicator;
                }
            }
            
            this.resizeKeys.SetActive(this.selectedIndicator != null);

            // Determine the operation
            this.operation = Operation.None;

            // A drag requires a selected indicator and X held; releasing X ends it because
            // operation was reset above.
            if (this.selectedIndicator != null)
            {
                if (Input.GetKey(KeyCode.X))
                {
                    if (this.selectedIndicator == leftIndicator)
                    {
                        operation = Operation.ResizeLeft;
                    }
                    if (this.selectedIndicator == rightIndicator)
                    {
                        operation = Operation.ResizeRight;
                    }
                    if (this.selectedIndicator == bottomIndicator)
                    {
                        operation = Operation.ResizeBottom;
                    }
                    if (this.selectedIndicator == topIndicator)
                    {
                        operation = Operation.ResizeTop;
                    }
                }
            }

            this.cursor.gameObject.SetActive(this.operation != Operation.None);
            if (this.operation != Operation.None)
            {
                // The mouse position is taken into the resizer's local space, where one unit is
                // one grid cell.
                Vector2 grabPosition = this.transform.InverseTransformPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));

                switch (this.operation)
                {
                    case Operation.ResizeLeft:
                    case Operation.ResizeRight:
                        this.cursor.SetMesh(this.cursor.horizontal);
                        // Rounded to the nearest grid line; for both left and right drags the
                        // cursor's y is taken from leftIndicator.
                        grabPosition.x = Mathf.Round(grabPosition.x);
                        grabPosition.y = leftIndicator.transform.localPosition.y;
                        break;
                    case Operation.ResizeTop:
                    case Operation.ResizeBottom:
                        this.cursor.SetMesh(this.cursor.vertical);
                        // For both top and bottom drags the cursor's x is taken from
                        // bottomIndicator.
                        grabPosition.x = bottomIndicator.transform.localPosition.x;
                        grabPosition.y = Mathf.Round(grabPosition.y);
                        break;
                }

                bool mouseDown = Input.GetMouseButton(0);

                switch (this.operation)
                {
                    case Operation.ResizeLeft:
                        // Clamping keeps the left edge at least one unit left of the right
                        // indicator: with left at -2 and right at 2, a grab at 3.4 rounds to 3 and
                        // clamps to 1, a displacement of 3 that adds 3 to gridOffset.x and removes
                        // 3 from gridSize.x.
                        grabPosition.x = Mathf.Min(grabPosition.x, rightIndicator.transform.localPosition.x - 1f);
                        int indicatorDisplacementX = Mathf.RoundToInt(grabPosition.x - leftIndicator.transform.localPosition.x);
                        if (mouseDown && indicatorDisplacementX != 0)
                        {
                            // Adjust offset and size
                            this.gridOffset.x += indicatorDisplacementX;
                            this.gridSize.x   -= indicatorDisplacementX;
                            this.borderDrawer.Resize(this.gridSize, this.gridOffset);
                        }
                        break;
                    case Operation.ResizeRight:
                        // The right edge stays at least one unit right of the left indicator; only
                        // the size changes, because the offset marks the left edge.
                        grabPosition.x = Mathf.Max(grabPosition.x, leftIndicator.transform.localPosition.x + 1f);
                        int resizeDisplacementX = Mathf.RoundToInt(grabPosition.x - rightIndicator.transform.localPosition.x);
                        if (mouseDown && resizeDisplacementX != 0)
                        {
                            // Adjust size
                            this.gridSize.x += resizeDisplacementX;
                            this.borderDrawer.Resize(this.gridSize, this.gridOffset);
                        }
                        break;
                    case Operation.ResizeBottom:
                        // The bottom edge works like the left: moving it up by d raises
                        // gridOffset.y by d and shrinks gridSize.y by d.
                        grabPosition.y = Mathf.Min(grabPosition.y, topIndicator.transform.localPosition.y - 1f);
                        int indicatorDisplacementY = Mathf.RoundToInt(grabPosition.y - bottomIndicator.transform.localPosition.y);
                        if (mouseDown && indicatorDisplacementY != 0)
                        {
                            // Adjust offset and size
                            this.gridOffset.y += indicatorDisplacementY;
                            this.gridSize.y   -= indicatorDisplacementY;
                            this.borderDrawer.Resize(this.gridSize, this.gridOffset);
                        }
                        break;
                    case Operation.ResizeTop:
                        // The top edge works like the right: only gridSize.y grows or shrinks by
                        // the displacement.
                        grabPosition.y = Mathf.Max(grabPosition.y, bottomIndicator.transform.localPosition.y + 1f);
                        int resizeDisplacementY = Mathf.RoundToInt(grabPosition.y - topIndicator.transform.localPosition.y);
                        if (mouseDown && resizeDisplacementY != 0)
                        {
                            // Resize
                            this.gridSize.y += resizeDisplacementY;
                            this.borderDrawer.Resize(this.gridSize, this.gridOffset);
                        }
                        break;
                }

                this.cursor.transform.SetPositionXYLocal(grabPosition);
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                this.Deactivate();
            }
            if (Input.GetKeyDown(KeyCode.Return))
            {
                // shift is the old generator offset minus the new working offset: an old offset of
                // (-2,-1) and a working offset of (0,-1) give (-2,0), and subtracting it below
                // brings the generator's offset to (0,-1).
                IntVector2 shift = new IntVector2((Vector2)(this.generator.gridOffset - this.gridOffset), IntVector2.Mode.Round);

                Tilemap[] tilemaps = this.generator.GetComponents<Tilemap>();

                for (int i = 0; i < tilemaps.Length; i++)
                {
                    // Each Tilemap is resized while the generator still holds the old size and
                    // offset, because the generator is passed to ResizeData and is updated only
                    // afterwards.
                    tilemaps[i].ResizeData(this.generator, this.gridSize, shift);
                }

                this.generator.gridSize = this.gridSize;
                this.generator.gridOffset -= shift;

                this.meshSystem.Remesh();

                // Report how many vertices and triangles were generated
                Mesh mesh = this.meshSystem.mesh;
                // The triangle count is the submesh 0 index count divided by three.
                Debug.Log("Generated mesh with " + mesh.vertexCount + " vertices and " + (mesh.GetTriangles(0).Length / 3) + " triangles", this);

                this.Deactivate();
            }
        }

        /// <summary>
        /// Clears the selection so the next session starts with no indicator selected; the working
        /// grid is not restored here because Activate reloads it.
        /// </summary>
        public void Deactivate()
        {
            builderManager.ExitExclusiveMode(null);

            this.selectedIndicator = null;
            this.resizeKeys.SetActive(false);
            this.gameObject.SetActive(false);
        }
    }
}
