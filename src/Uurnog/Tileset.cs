/*
 * Holds a tileset texture cut into square cells of cellSize pixels and picks the cell used for a
 * tile quarter. The pick builds a status value from the quarter's diagonal, vertical and
 * horizontal neighbours, read from a Tilemap or a preview pattern. Positions off the preview grid
 * count as ifOutside. The status moves the pick right by two cells per unit unless the texture is
 * exactly two cells wide. Random mode also moves it down by a random group of two cell rows.
 */
using System;
using Gadgets;
using UnityEngine;

namespace Uurnog
{
    [CreateAssetMenu(fileName = "Tileset", menuName = "NiStuff/NiTiles/Tileset")]
    public class Tileset : ScriptableObject
    {
        public Texture2D texture;
        public SelectMode selectMode;
        public int cellSize = 8;

        public IntVector2 GetCellCursorInTileset(TilemapGenerator generator, Tilemap tilemap, IntVector2 tileCoordinate, IntVector2 cell, bool ifOutside)
        {
            return GetCellCursorInTileset(generator, tilemap, null, tileCoordinate, cell, ifOutside);
        }

        public IntVector2 GetCellCursorInTileset(bool[,] previewData, IntVector2 tileCoordinate, IntVector2 cell, bool ifOutside)
        {
            return GetCellCursorInTileset(null, null, previewData, tileCoordinate, cell, ifOutside);
        }

        IntVector2 GetCellCursorInTileset(TilemapGenerator generator, Tilemap tilemap, bool[,] previewData, IntVector2 tileCoordinate, IntVector2 cell, bool ifOutside)
        {
            int status = 0;

            if (tilemap != null)
            {
                // The diagonal neighbour weighs 1, the vertical 2 and the horizontal 4, giving 0
                // to 7. For example, quarter (1, -1) with only its vertical neighbour set gives
                // status 2, so the cursor x is 1 + 4 = 5 and y is 0.
                status += tilemap.GetTileStatus(generator, tileCoordinate + cell, ifOutside) ? 1 : 0;
                status += tilemap.GetTileStatus(generator, tileCoordinate + new IntVector2(0, cell.y), ifOutside) ? 2 : 0;
                status += tilemap.GetTileStatus(generator, tileCoordinate + new IntVector2(cell.x, 0), ifOutside) ? 4 : 0;
            }

            if (previewData != null)
            {
                IntVector2 previewSize = new IntVector2(previewData.GetLength(0), previewData.GetLength(1));
                status += GetPreviewStatus(previewData, previewSize, tileCoordinate + cell, ifOutside) ? 1 : 0;
                status += GetPreviewStatus(previewData, previewSize, tileCoordinate + new IntVector2(0, cell.y), ifOutside) ? 2 : 0;
                status += GetPreviewStatus(previewData, previewSize, tileCoordinate + new IntVector2(cell.x, 0), ifOutside) ? 4 : 0;
            }

            IntVector2 cellCursor = IntVector2.zero;

            if (cell.x == 1)
            {
                cellCursor.x += 1;
            }

            if (cell.y == 1)
            {
                cellCursor.y += 1;
            }

            // A texture exactly two cells wide holds a single 2x2 block, so the status does not
            // move the cursor.
            if (texture.width != cellSize * 2)
            {
                cellCursor.x += status * 2;
            }

            // A height of 32 with cellSize 8 gives 4 cell rows, or 2 groups, so the offset is 0 or
            // 2. Each call picks again, so quarters vary independently and change on every
            // regeneration.
            int groups = (texture.height / cellSize) / 2;

            switch (selectMode)
            {
                case SelectMode.Random:
                    cellCursor.y += UnityEngine.Random.Range(0, groups) * 2;
                    break;
            }

            return cellCursor;
        }

        bool GetPreviewStatus(bool[,] previewData, IntVector2 previewSize, IntVector2 tileCoordinate, bool ifOutside)
        {
            if (tileCoordinate.x < 0 || tileCoordinate.y < 0)
            {
                return ifOutside;
            }

            if (tileCoordinate.x >= previewSize.x ||
                tileCoordinate.y >= previewSize.y)
            {
                return ifOutside;
            }

            return previewData[tileCoordinate.x, tileCoordinate.y];
        }

        public enum SelectMode
        {
            Random,
        }
    }
}
