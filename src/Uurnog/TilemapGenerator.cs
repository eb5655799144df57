/*
 * Builds a mesh from the Tilemap components on this object. Each grid cell becomes a tile two
 * tileset cells wide and high, made by blending, layer by layer, quarters taken from each
 * tilemap's inner or outer tileset according to neighbouring cells; the post colorizers then run
 * on the result. GenerateMesh draws every tile into one pixel buffer, moves tiles whose pixels are
 * all one color into a one-pixel-per-tile buffer, and merges the meshes of both buffers.
 * CreatePreviewMesh runs the same tile path on fixed preview patterns. Both methods first need
 * ValidateTilesetConfiguration to supply the cell size and tileset width that all the pixel
 * indexing uses.
 */
using System.Linq;
using Gadgets;
using LanleTor;
using QuataTor;
using UnityEngine;

namespace Uurnog
{
    public class TilemapGenerator : MeshGeneratorBase
    {
        /// <summary>
        /// Run in order on each finished tile's pixels, after every layer has been blended.
        /// </summary>
        [Header("Colorizers")] public ColorizerBase[] postColorizers;

        public bool autoHideRendererInEditMode = true;
        /// <summary>
        /// Passed to both pixel-mesh calls. For the per-tile mesh it is divided by cellSize*2; with
        /// cellSize 8, -0.01 becomes -0.000625.
        /// </summary>
        [Header("Shrink")] public float shrinkAmount = -0.01f;
        public int shrinkThreshold = 250;
        [Header("Offset")] public IntVector2 gridOffset = IntVector2.zero;
        /// <summary>
        /// Grid dimensions in tiles, used as the row width when indexing Tilemap.tiles through
        /// GetDataIndex.
        /// </summary>
        [HideInInspector] public IntVector2 gridSize = new IntVector2(1, 1);
        IntVector2 previewSize = new IntVector2(4, 4);
        /// <summary>
        /// One 4x4 pattern per layer, indexed [x, y] in GenerateTile. A preview therefore draws at
        /// most the first two tilemaps.
        /// </summary>
        static readonly bool[][,] previewData = new[] {
            new [,] {
                {false, false, false, false},
                {false, true, true, false},
                {false, true, true, false},
                {false, false, false, false}
            },

            new [,] {
                {true, true, false, false},
                {true, true, false, false},
                {true, true, false, false},
                {true, true, false, false}
            }
        };

        public Mesh CreatePreviewMesh()
        {
            int cellSize;
            int tilesetWidth;

            if (!ValidateTilesetConfiguration(out cellSize, out tilesetWidth))
                return null;

            Color[][] innerTilesetsColorized;
            Color[][] outerTilesetsColorized;
            GetColorizedTilesets(tilesetWidth, out innerTilesetsColorized, out outerTilesetsColorized, false);

            // With previewSize 4 and cellSize 8, each tile is 16 pixels wide and the buffer is
            // 64x64.
            int width = previewSize.x * cellSize * 2;
            int height = previewSize.y * cellSize * 2;
            int tileSize = cellSize * 2;
            Color[] averageColors = new Color[width * height];

            for (int i = 0; i < averageColors.Length; i++)
            {
                averageColors[i] = Color.clear;
            }

            for (int y = 0; y < previewSize.y; y++)
            {
                for (int x = 0; x < previewSize.x; x++)
                {
                    GenerateTile(new IntVector2(x, y),
                                 null,
                                 averageColors,
                                 width,
                                 innerTilesetsColorized,
                                 outerTilesetsColorized,
                                 tilesetWidth,
                                 cellSize,
                                 true);
                }
            }

            // previewSize / 2 * tileSize gives (32, 32) for 4x4 tiles of 16 pixels. Negating and
            // halving that gives an offset of (-16, -16).
            Vector2 meshOffset = -(previewSize / 2 * tileSize);
            meshOffset /= 2f;
            Vector2 meshCellSize = Vector2.one / cellSize;
            ListMesh listMesh = TeldaBex.PixelMesh.Generate2X(averageColors.Select(c => (Color32) c).ToArray(), width, height, meshOffset, meshCellSize, shrinkAmount, shrinkThreshold);
            Mesh mesh = listMesh.NewMesh();
            // The flags keep this generated preview mesh out of saved scenes and builds.
            mesh.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            mesh.RecalculateBounds();
            return mesh;
        }

        public override void GenerateMesh(Mesh mesh)
        {
            int cellSize;
            int tilesetWidth;

            if (!ValidateTilesetConfiguration(out cellSize, out tilesetWidth))
                return;

            Color[][] innerTilesetsColorized;
            Color[][] outerTilesetsColorized;
            GetColorizedTilesets(tilesetWidth, out innerTilesetsColorized, out outerTilesetsColorized, false);

            int width = gridSize.x * cellSize * 2;
            int height = gridSize.y * cellSize * 2;
            int tileSize = cellSize * 2;
            // One color per grid cell. A cell stays clear unless its tile turns out to be a single
            // uniform color.
            Color[] tileContents = new Color[gridSize.x * gridSize.y];

            for (int i = 0; i < tileContents.Length; i++)
            {
                tileContents[i] = Color.clear;
            }

            Color[] averageColors = new Color[width * height];

            for (int i = 0; i < averageColors.Length; i++)
            {
                averageColors[i] = Color.clear;
            }

            for (int y = 0; y < gridSize.y; y++)
            {
                for (int x = 0; x < gridSize.x; x++)
                {
                    GenerateTile(new IntVector2(x, y),
                                 null,
                                 averageColors,
                                 width,
                                 innerTilesetsColorized,
                                 outerTilesetsColorized,
                                 tilesetWidth,
                                 cellSize,
                                 false);
                    Color uniformColor = Color.clear;
                    bool isUniform = true;

                    // The tile's first pixel sets the reference color, and the first pixel that
                    // differs stops both loops. A fully transparent tile counts as uniform, but it
                    // only records clear, so it adds nothing.
                    for (int tileY = 0; tileY < cellSize * 2; tileY++)
                    {
                        for (int tileX = 0; tileX < cellSize * 2; tileX++)
                        {
                            if (tileX == 0 && tileY == 0)
                            {
                                uniformColor = averageColors[GetPixelIndex(x * cellSize * 2 + tileX, y * cellSize * 2 + tileY, width)];
                            }
                            else if (averageColors[GetPixelIndex(x * cellSize * 2 + tileX, y * cellSize * 2 + tileY, width)] != uniformColor)
                            {
                                isUniform = false;
                                break;
                            }
                        }

                        if (!isUniform)
                        {
                            break;
                        }
                    }

                    if (!isUniform)
                    {
                        continue;
                    }

                    // Clearing the pixels of a uniform tile keeps it out of the pixel mesh, so the
                    // single-quad tile mesh below is its only geometry.
                    for (int tileY = 0; tileY < cellSize * 2; tileY++)
                    {
                        for (int tileX = 0; tileX < cellSize * 2; tileX++)
                        {
                            averageColors[GetPixelIndex(x * cellSize * 2 + tileX, y * cellSize * 2 + tileY, width)] = Color.clear;
                        }
                    }

                    tileContents[GetPixelIndex(x, y, gridSize.x)] = uniformColor;
                }
            }

            // With gridOffset (1, 0) and cellSize 8, this is (16, 0) halved to (8, 0). The tile
            // mesh takes gridOffset unscaled, because its cells are one unit each.
            Vector2 meshOffset = gridOffset * tileSize;
            meshOffset /= 2f;
            Vector2 meshCellSize = Vector2.one / cellSize;
            ListMesh listMesh = TeldaBex.PixelMesh.Generate2X(averageColors.Select(c => (Color32) c).ToArray(), width, height, meshOffset, meshCellSize, shrinkAmount, shrinkThreshold);
            ListMesh listMeshTiles = TeldaBex.PixelMesh.Generate(tileContents.Select(c => (Color32) c).ToArray(), gridSize.x, gridSize.y, gridOffset, Vector2.one, shrinkAmount / cellSize / 2f, shrinkThreshold);
            // The tile mesh's indices are shifted by the pixel mesh's vertex count. With 400
            // pixel-mesh vertices, tile index 0 becomes 400. Only submesh 0 is merged.
            int indiceOffset = listMesh.vertices.Count;
            listMesh.vertices.AddRange(listMeshTiles.vertices);
            listMesh.submeshes[0].indices.AddRange(listMeshTiles.submeshes[0].indices.Select(i => i + indiceOffset));
            listMesh.uvs.AddRange(listMeshTiles.uvs);
            listMesh.uv2s.AddRange(listMeshTiles.uv2s);
            listMesh.uv3s.AddRange(listMeshTiles.uv3s);
            listMesh.uv4s.AddRange(listMeshTiles.uv4s);
            listMesh.tangents.AddRange(listMeshTiles.tangents);
            listMesh.normals.AddRange(listMeshTiles.normals);
            listMesh.colors.AddRange(listMeshTiles.colors);
            listMesh.ReplaceMesh(mesh);
        }

        /// <summary>
        /// Returns false with both outputs at 0 when there are no tilemaps, when a tilemap has
        /// neither tileset, or when any tileset's cellSize differs from the first one. tilesetWidth
        /// comes from the first tilemap alone: its inner tileset if present, otherwise its outer
        /// tileset.
        /// </summary>
        public bool ValidateTilesetConfiguration(out int cellSize, out int tilesetWidth)
        {
            cellSize = 0;
            tilesetWidth = 0;
            Tilemap[] tilemaps = GetComponents<Tilemap>();

            if (tilemaps.Length == 0)
            {
                Debug.LogWarning("There are no tilemaps!");
                return false;
            }

            for (int i = 0; i < tilemaps.Length; i++)
            {
                Tileset tileset1 = tilemaps[i].innerTileset;
                Tileset tileset2 = tilemaps[i].outerTileset;

                if (tileset1 == null && tileset2 == null)
                {
                    Debug.LogWarning("Tilemap is missing both inner and outer tilesets.");
                    return false;
                }

                if (i == 0)
                {
                    if (tileset1 != null)
                    {
                        cellSize = tileset1.cellSize;
                        tilesetWidth = tileset1.texture.width;

                        if (tileset2 != null && tileset2.cellSize != cellSize)
                        {
                            Debug.LogWarning("Cell size mismatch!");
                            return false;
                        }
                    }
                    else
                    {
                        cellSize = tileset2.cellSize;
                        tilesetWidth = tileset2.texture.width;
                    }
                }

                if (i >= 1)
                {
                    if (tileset1 != null && tileset1.cellSize != cellSize ||
                        tileset2 != null && tileset2.cellSize != cellSize)
                    {
                        Debug.LogWarning("Cell size mismatch!");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Produces one colorized pixel array per tilemap index; an entry stays null where that
        /// tileset is missing. With paintMode set, the WhilePainting tileset is used when it is
        /// assigned. Colorizers run in array order with tilesetWidth as the row width.
        /// </summary>
        public void GetColorizedTilesets(int tilesetWidth, out Color[][] innerTilesetsColorized, out Color[][] outerTilesetsColorized, bool paintMode)
        {
            Tilemap[] tilemaps = GetComponents<Tilemap>();
            innerTilesetsColorized = new Color[tilemaps.Length][];
            outerTilesetsColorized = new Color[tilemaps.Length][];

            for (int t = 0; t < tilemaps.Length; t++)
            {
                Tilemap tilemap = tilemaps[t];

                if (tilemap.innerTileset != null)
                {
                    if (!paintMode)
                    {
                        innerTilesetsColorized[t] = tilemap.innerTileset.texture.GetPixels();
                    }
                    else
                    {
                        innerTilesetsColorized[t] = (tilemap.innerTilesetWhilePainting ?? tilemap.innerTileset).texture.GetPixels();
                    }

                    for (int i = 0; i < tilemap.innerTilesetColorizers.Length; i++)
                    {
                        tilemap.innerTilesetColorizers[i].Colorize(innerTilesetsColorized[t], tilesetWidth);
                    }
                }

                if (tilemap.outerTileset != null)
                {
                    if (!paintMode)
                    {
                        outerTilesetsColorized[t] = tilemap.outerTileset.texture.GetPixels();
                    }
                    else
                    {
                        outerTilesetsColorized[t] = (tilemap.outerTilesetWhilePainting ?? tilemap.outerTileset).texture.GetPixels();
                    }

                    for (int i = 0; i < tilemap.outerTilesetColorizers.Length; i++)
                    {
                        tilemap.outerTilesetColorizers[i].Colorize(outerTilesetsColorized[t], tilesetWidth);
                    }
                }
            }
        }

        /// <summary>
        /// Blends the tilemaps in component order into one tileSize x tileSize buffer, runs the
        /// post colorizers, then copies the result to the texture and/or color array at
        /// tileCoordinate * tileSize. Each layer's inside flag chooses its inner or outer tileset,
        /// and the tileset picks a cell for each of the four quarters.
        /// </summary>
        public void GenerateTile(IntVector2 tileCoordinate, Texture2D targetTexture, Color[] targetColors, int targetWidth, Color[][] innerTilesetsColorized, Color[][] outerTilesetsColorized, int tilesetWidth, int cellSize, bool usePreviewData)
        {
            int tileSize = cellSize * 2;
            Tilemap[] tilemaps = GetComponents<Tilemap>();
            Color[] blended = new Color[tileSize * tileSize];

            int layerCount = usePreviewData ? Mathf.Min(tilemaps.Length, previewData.Length) : tilemaps.Length;

            for (int i = 0; i < layerCount; i++)
            {
                Tilemap originalTilemap = tilemaps[i];
                int tilemapIndex = i;
                Tilemap tilemap = originalTilemap;
                int anotherTilemapIndex = i;

                // With overrideTileSelection, neighbour lookups read another tilemap's tiles. The
                // inside flag, tileset, opacity and blend mode still come from the original
                // tilemap.
                if (originalTilemap.overrideTileSelection)
                {
                    tilemap = tilemaps[originalTilemap.selectFromTilemapIndex];
                    anotherTilemapIndex = originalTilemap.selectFromTilemapIndex;
                }

                bool inside;

                if (!usePreviewData)
                {
                    inside = originalTilemap.tiles[GetDataIndex(tileCoordinate)];
                }
                else
                {
                    inside = previewData[tilemapIndex][tileCoordinate.x, tileCoordinate.y];
                }

                Tileset tileset = inside ? originalTilemap.innerTileset : originalTilemap.outerTileset;
                Color[] tilesetColorized = inside ? innerTilesetsColorized[i] : outerTilesetsColorized[i];

                // x and y each take -1 and 1, giving the four quarters of the tile. The value -1
                // places a quarter at pixel offset 0 and 1 places it at cellSize.
                for (int y = -1; y <= 1; y += 2)
                {
                    for (int x = -1; x <= 1; x += 2)
                    {
                        IntVector2 cell = new IntVector2(x, y);
                        IntVector2 cellCursor = IntVector2.zero;

                        if (tileset != null)
                        {
                            if (!usePreviewData)
                            {
                                cellCursor = tileset.GetCellCursorInTileset(this, tilemap, new IntVector2(tileCoordinate.x, tileCoordinate.y), cell, inside);
                            }
                            else
                            {
                                cellCursor = tileset.GetCellCursorInTileset(previewData[anotherTilemapIndex], new IntVector2(tileCoordinate.x, tileCoordinate.y), cell, inside);
                            }

                            // The tileset returns the cursor in cells; scaling by cellSize turns
                            // it into a pixel position in the tileset texture.
                            cellCursor.x *= cellSize;
                            cellCursor.y *= cellSize;
                        }

                        for (int cy = 0; cy < cellSize; cy++)
                        {
                            for (int cx = 0; cx < cellSize; cx++)
                            {
                                int pixelX = (x == -1 ? 0 : cellSize) + cx;
                                int pixelY = (y == -1 ? 0 : cellSize) + cy;
                                // The first layer blends onto clear. Each later layer blends onto
                                // what the earlier layers left in blended.
                                Color dest = i == 0 ? Color.clear : blended[GetPixelIndex(pixelX, pixelY, tileSize)];
                                // A layer without the needed tileset still blends, using a clear
                                // source.
                                Color src = tileset == null ? Color.clear : tilesetColorized[GetPixelIndex(cellCursor.x + cx, cellCursor.y + cy, tilesetWidth)];
                                src.a *= originalTilemap.opacity;
                                blended[GetPixelIndex(pixelX, pixelY, tileSize)] = ZenriLin.Blender.Blend(originalTilemap.blendMode, dest, src, originalTilemap.mask);
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < postColorizers.Length; i++)
            {
                postColorizers[i].Colorize(blended, tileSize);
            }

            int xOnTexture = tileCoordinate.x * tileSize;
            int yOnTexture = tileCoordinate.y * tileSize;

            for (int y = 0; y < tileSize; y++)
            {
                for (int x = 0; x < tileSize; x++)
                {
                    if (targetTexture != null)
                    {
                        targetTexture.SetPixel(x + xOnTexture, y + yOnTexture, blended[GetPixelIndex(x, y, tileSize)]);
                    }

                    if (targetColors != null)
                    {
                        targetColors[GetPixelIndex(x + xOnTexture, y + yOnTexture, targetWidth)] = blended[GetPixelIndex(x, y, tileSize)];
                    }
                }
            }

            if (targetTexture != null)
            {
                targetTexture.Apply();
            }
        }

        /// <summary>
        /// Row-major index, so for example (3, 2) in a 10-wide buffer is 23.
        /// </summary>
        public static int GetPixelIndex(int x,
                                        int y,
                                        int width)
        {
            return x + y * width;
        }

        public int GetDataIndex(IntVector2 gridPosition)
        {
            return GetDataIndex(gridPosition, gridSize);
        }

        public bool TryGetDataIndex(IntVector2 gridPosition, out int index)
        {
            return TryGetDataIndex(gridPosition, gridSize, out index);
        }

        /// <summary>
        /// Returns false with index 0 for any position outside the grid, without logging.
        /// </summary>
        public static bool TryGetDataIndex(IntVector2 gridPosition,
                                           IntVector2 customGridSize,
                                           out int index)
        {
            index = 0;

            if (gridPosition.x < 0 || gridPosition.y < 0)
            {
                return false;
            }

            if (gridPosition.x >= customGridSize.x ||
                gridPosition.y >= customGridSize.y)
            {
                return false;
            }

            index = GetDataIndex(gridPosition, customGridSize);
            return true;
        }

        /// <summary>
        /// Out-of-range positions log an error but still return the computed index. For example,
        /// (3, 2) on a 5-wide grid gives 13.
        /// </summary>
        public static int GetDataIndex(IntVector2 gridPosition,
                                       IntVector2 customGridSize)
        {
            if (gridPosition.x < 0 || gridPosition.y < 0)
            {
                Debug.LogError("Invalid grid position!");
            }

            if (gridPosition.x >= customGridSize.x ||
                gridPosition.y >= customGridSize.y)
            {
                Debug.LogError("Invalid grid position!");
            }

            int index = gridPosition.x;
            index += gridPosition.y * customGridSize.x;
            return index;
        }

        /// <summary>
        /// Grid and local points differ only by gridOffset; LocalToGridPoint below undoes this
        /// shift.
        /// </summary>
        public Vector2 GridToLocalPoint(Vector2 position)
        {
            position += gridOffset;
            return position;
        }

        public Vector2 LocalToGridPoint(Vector2 position)
        {
            position -= gridOffset;
            return position;
        }
    }
}
