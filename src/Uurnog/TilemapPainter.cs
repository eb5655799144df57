/*
 * Runs an interactive paint mode over one Tilemap of a TilemapBuilder. Activate snapshots the tile
 * flags, builds a quad spanning the generator's grid, renders every cell into a point-filtered
 * preview texture through TilemapGenerator.GenerateTile, and only then enables this object so
 * Update starts running. Each frame Update maps the mouse to a grid cell, sets or clears that
 * cell's flag while X or C and the left button are held, and regenerates the 3×3 block of preview
 * tiles around a changed cell. Escape restores the snapshot and Return remeshes; both end in
 * Deactivate, which destroys the preview objects and leaves exclusive mode.
 */
using Gadgets;
using QuataTor;
using DravaVia;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
    public class TilemapPainter : MonoBehaviour
    {
        private enum Operation
        {
            None,
            Paint,
            Erase
        }

        /// <summary>
        /// Set after the first Activate so manager and component lookups happen once, while all
        /// per-tilemap state is rebuilt on every Activate.
        /// </summary>
        private bool                      initialized;
        private BuilderManager            builderManager;
        private TilemapManager            tilemapManager;
        private TilemapBuilder            tilemapBuilder;
        private TilemapGenerator          generator;
        private MeshSystem                meshSystem;
        private Tilemap                   tilemap;
        private MeshFilter                meshFilter;
        private MeshRenderer              meshRenderer;

        /// <summary>
        /// Clone of tilemap.tiles taken on Activate; Escape copies it back so an aborted session
        /// leaves the tiles as they were.
        /// </summary>
        private bool[]                    revertToTiles;

        /// <summary>
        /// Recomputed every frame from the held keys while the cursor is inside the grid; it
        /// carries nothing between frames.
        /// </summary>
        private Operation                 operation;
        public TilemapBorderDrawer        borderDrawer;
        public TilemapBorderDrawer        cursor;
        public Color                      regularColor;
        public Color                      paintColor;
        public Color                      eraseColor;

        public GameObject                 paintKeys;

        /// <summary>
        /// Taken from the inner tileset when the tilemap has one, otherwise from the outer tileset.
        /// </summary>
        private int                       cellSize;
        private int                       tilesetWidth;
        /// <summary>
        /// Built once per Activate and reused by every GenerateTile call, both for the initial fill
        /// and for the per-edit refresh in Update.
        /// </summary>
        private Color[][]                 innerTilesetsColorized;
        private Color[][]                 outerTilesetsColorized;
        private Texture2D                 previewTexture;
        private Mesh                      previewMesh;
        private Material                  previewMaterial;

        public void Activate(TilemapBuilder tilemapBuilder, int tilemapIndex)
        {
            if (!initialized)
            {
                this.builderManager = Octopus.GetManager<BuilderManager>();
                this.tilemapManager = Octopus.GetManager<TilemapManager>();

                this.meshFilter = GetComponent<MeshFilter>();
                this.meshRenderer = GetComponent<MeshRenderer>();

                this.initialized = true;
            }

            this.tilemapBuilder = tilemapBuilder;
            this.generator = tilemapBuilder.GetComponent<TilemapGenerator>();
            this.meshSystem = tilemapBuilder.GetComponent<MeshSystem>();
            // tilemapIndex selects among the builder's Tilemap components in GetComponents order;
            // an out-of-range index throws.
            this.tilemap    = tilemapBuilder.GetComponents<Tilemap>()[tilemapIndex];

            // Make a copy before we do anything
            this.revertToTiles = (bool[])this.tilemap.tiles.Clone();

            // Show the paint key hints
            this.paintKeys.SetActive(true);

            // Set up the preview mesh
            this.transform.position   = tilemapBuilder.transform.position;
            // Copying lossyScale into localScale makes the painter cover the tilemap in world
            // space when the painter's own parent is unscaled.
            this.transform.localScale = tilemapBuilder.transform.lossyScale;

            this.borderDrawer.Resize(this.generator.gridSize, this.generator.gridOffset);
            this.borderDrawer.Sort();

            // The cursor outlines a single cell at size one with no offset; Update moves it each
            // frame.
            this.cursor.Resize(Vector2.one, Vector2.zero);
            this.cursor.Sort();

            this.previewMesh = new Mesh();
            this.previewMesh.name = "Tilemap Painter Preview Mesh";
            // These hide flags keep the runtime mesh, texture and material out of saved scenes and
            // builds; Deactivate destroys all three.
            this.previewMesh.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;

            // Vertices are in local grid units: for example gridOffset (-2,-1) with gridSize (4,3)
            // gives corners from (-2,-1) to (2,2).
            Vector2 begin = this.generator.gridOffset;
            Vector2 end   = begin + this.generator.gridSize;

            this.previewMesh.vertices = new Vector3[] { new Vector2(begin.x, begin.y),
                                                        new Vector2(begin.x, end.y),
                                                        new Vector2(end.x,   begin.y),
                                                        new Vector2(end.x,   end.y)   };

            // Triangles 0-1-2 and 2-1-3 share the diagonal from vertex 1 to vertex 2, and the UVs
            // follow the same vertex order so the whole texture spans the grid.
            this.previewMesh.SetTriangles(new[] { 0, 1, 2, 2, 1, 3 }, 0);
            this.previewMesh.normals = Enumerable.Repeat(Vector3.back, 4).ToArray();
            this.previewMesh.uv = new[] { new Vector2(0, 0), new Vector2(0, 1),
                                          new Vector2(1, 0), new Vector2(1, 1)   };
            this.meshFilter.sharedMesh = this.previewMesh;

            if (tilemap.innerTileset != null)
            {
                this.cellSize = tilemap.innerTileset.cellSize;
                this.tilesetWidth = tilemap.innerTileset.texture.width;
            }
            else
            {
                this.cellSize = tilemap.outerTileset.cellSize;
                this.tilesetWidth = tilemap.outerTileset.texture.width;
            }

            // Determine texture size
            IntVector2 textureSize = this.generator.gridSize * this.cellSize * 2;

            // Set up preview texture
            this.previewTexture = new Texture2D(textureSize.x, textureSize.y, TextureFormat.RGBA32, false);
            this.previewTexture.name = "Tilemap Preview Texture";
            this.previewTexture.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            this.previewTexture.filterMode = FilterMode.Point;

            // Set up preview material
            TilemapManager.TilemapInfo tilemapInfo = tilemapManager.GetTilemapInfoByPrefabID(tilemapBuilder.prefab);
            // The source material is copied so that assigning the preview texture changes only
            // this instance, not the shared paint preview material.
            this.previewMaterial = new Material(tilemapInfo.paintPreviewMaterial);
            this.previewMaterial.name += " (Tilemap Painter)";
            this.previewMaterial.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;

            // Assign texture to preview material
            this.previewMaterial.SetTexture(tilemapInfo.paintTextureParameter, previewTexture);
            this.meshRenderer.sharedMaterial = this.previewMaterial;

            // Generate all tiles once
            this.generator.GetColorizedTilesets(tilesetWidth, out innerTilesetsColorized, out outerTilesetsColorized, true);

            // Every cell is generated once so the preview starts complete; Update then regenerates
            // only cells near an edit.
            for (int y = 0; y < this.generator.gridSize.y; y++)
            {
                for (int x = 0; x < this.generator.gridSize.x; x++)
                {
                    IntVector2 cellIndex = new IntVector2(x, y);

                    this.generator.GenerateTile(cellIndex, this.previewTexture,
                                                null, 0,
                                                innerTilesetsColorized, outerTilesetsColorized,
                                                tilesetWidth, cellSize,
                                                usePreviewData: false);
                }
            }

            // Do this last
            this.tilemapBuilder.OnEnterPaintMode();
            // Enabling the object last means Update first runs only after every field above has
            // been set.
            this.gameObject.SetActive(true);
        }

        private void Update()
        {
            // The mouse is projected into world space and then into the painter's local space,
            // where one unit is one grid cell.
            Vector3 worldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Vector3 localPosition = this.transform.InverseTransformPoint(worldPosition);
            // Floor mode makes negative coordinates land in the right cell: local x -0.3 gives
            // cell -1 rather than 0.
            IntVector2 cursorGridPosition = new IntVector2((Vector2)localPosition, IntVector2.Mode.Floor);

            Toolbox.TransformTools.SetPositionXYLocal(this.cursor.transform, cursorGridPosition);

            // Converts to a zero-based cell index: cursor (-2,-1) with gridOffset (-2,-1) gives
            // cell (0,0).
            IntVector2 cellIndex = cursorGridPosition - this.generator.gridOffset;

            bool inBounds = true;

            // Valid cells run from 0 to gridSize minus one on each axis; outside that the cursor
            // is hidden and no editing happens.
            if (cellIndex.x < 0 || cellIndex.y < 0)
            {
                inBounds = false;
            }
            if (cellIndex.x >= this.generator.gridSize.x || cellIndex.y >= this.generator.gridSize.y)
            {
                inBounds = false;
            }

            this.cursor.gameObject.SetActive(inBounds);

            if (inBounds)
            {
                int dataIndex = generator.GetDataIndex(cellIndex);

                bool modified = false;

                // Checked in order, so holding both X and C gives Erase.
                this.operation = Operation.None;

                if (Input.GetKey(KeyCode.X))
                {
                    this.operation = Operation.Paint;
                }
                if (Input.GetKey(KeyCode.C))
                {
                    this.operation = Operation.Erase;
                }

                switch (this.operation)
                {
                    case Operation.None:
                        this.cursor.SetColor(regularColor);
                        break;
                    case Operation.Paint:
                        this.cursor.SetColor(paintColor);
                        if (Input.GetMouseButton(0))
                        {
                            // Only a real change of the flag sets modified, so holding the button
                            // over an already painted cell does not regenerate tiles every frame.
                            if (!tilemap.tiles[dataIndex])
                            {
                                tilemap.tiles[dataIndex] = true;
                                modified = true;
                            }
                        }
                        break;
                    case Operation.Erase:
                        this.cursor.SetColor(eraseColor);
                        if (Input.GetMouseButton(0))
                        {
                            if (tilemap.tiles[dataIndex])
                            {
                                tilemap.tiles[dataIndex] = false;
                                modified = true;
                            }
                        }
                        break;
                }

                // We must update the preview around the modified cell, because some of the edges
                // of the neighbouring tiles are now different.
                if (modified)
                {
                    // The 3×3 block around the edited cell is regenerated; positions for which
                    // TryGetDataIndex fails, such as (-1,-1) when editing cell (0,0), are skipped.
                    IntVector2 begin = cellIndex + new IntVector2(-1, -1);
                    IntVector2 end   = cellIndex + new IntVector2(1, 1);

                    for (int y = begin.y; y <= end.y; y++)
                    {
                        for (int x = begin.x; x <= end.x; x++)
                        {
                            int cornerIndex;

                            if (generator.TryGetDataIndex(new IntVector2(x, y), out cornerIndex))
                            {
                                IntVector2 updateIndex = new IntVector2(x, y);

                                this.generator.GenerateTile(   updateIndex, this.previewTexture,
                                                               null, 0,
                                                               innerTilesetsColorized, outerTilesetsColorized,
                                                               tilesetWidth, cellSize,
                                                               usePreviewData:     false);
                            }
                        }
                    }

                    modified = false;
                }

            }

            // Escape and Return are read even when the cursor is outside the grid.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // A fresh clone is assigned rather than the snapshot array itself, so the tilemap
                // never shares its array with revertToTiles.
                this.tilemap.tiles = (bool[])this.revertToTiles.Clone();
                this.Deactivate();
            }
            if (Input.GetKeyDown(KeyCode.Return))
            {
                // Return keeps the edited tiles and rebuilds the builder's mesh from them; the
                // triangle count in the log is the submesh 0 index count divided by three.
                this.meshSystem.Remesh();

                // Report how many vertices and triangles were generated
                Mesh mesh = this.meshSystem.mesh;
                Debug.Log("Generated mesh with " + mesh.vertexCount + " vertices and " + (mesh.GetTriangles(0).Length / 3) + " triangles", this);

                this.Deactivate();
            }
        }

        /// <summary>
        /// Destroys the three objects created by Activate so each session makes fresh ones, then
        /// hides the painter and notifies the builder last.
        /// </summary>
        public void Deactivate()
        {
            Destroy(previewMesh);
            Destroy(previewTexture);
            Destroy(previewMaterial);

            this.builderManager.ExitExclusiveMode(null);

            this.paintKeys.SetActive(false);
            this.gameObject.SetActive(false);

            this.tilemapBuilder.OnExitPaintMode();
        }
    }
}
