/*
 * Stores one bool per grid cell for a map whose size comes from a TilemapGenerator, plus inspector
 * settings for tilesets, colourizers, blending and tile selection. ResizeData shifts the cells
 * into a new grid, and GetTileStatus reads one cell with a fallback for positions outside the
 * grid.
 */
using UnityEngine;

namespace Uurnog
{
	public class Tilemap : MonoBehaviour
	{
		// Data
		[HideInInspector]
		public bool[] tiles = new bool[1]; // One should always be kept, to avoid arrays with 0 elements which cause issues with Unity serialization of prefab asset modifications


		[Header("Inner")]
		public Tileset innerTileset;
		public Tileset innerTilesetWhilePainting;
		public LanleTor.ColorizerBase[] innerTilesetColorizers;
		
		[Header("Outer")]
		public Tileset outerTileset;
		public Tileset outerTilesetWhilePainting;
		public CollisionOperator outerOperator;
		public LanleTor.ColorizerBase[] outerTilesetColorizers;
		
		[Header("Blending")]
		public ZenriLin.Blender.Mode blendMode;
		public bool mask;

		[Header("Tile Selection")]
		public bool overrideTileSelection;
		public int selectFromTilemapIndex;
		public CollisionOperator innerOperator = CollisionOperator.True;
		[Range(0f, 1f)]
		public float opacity = 1f;
		
		
		public enum CollisionOperator
		{
			Pass, True, False, Flip
		}

		/// <summary>
		/// Reallocating discards all contents and leaves every tile false; the return value tells
		/// whether that happened.
		/// </summary>
		public bool ResizeTilesArrayIfRequired(TilemapGenerator generator)
		{
			if (tiles.Length != generator.gridSize.x * generator.gridSize.y)
			{
				Debug.Log("Resizing tiles array!", this);
				tiles = new bool[generator.gridSize.x * generator.gridSize.y];
				return true;
			}
			
			return false;
		}



		public void ResizeData(TilemapGenerator generator, Gadgets.IntVector2 newSize, Gadgets.IntVector2 offset)
		{
			// This must run while generator.gridSize still holds the old size, because that size
			// is used to read the old cells; this call first makes the array match it.
			ResizeTilesArrayIfRequired(generator);
			
			bool[] newTiles = new bool[newSize.x * newSize.y];

			for (int y = 0; y < newSize.y; y++)
			{
				for (int x = 0; x < newSize.x; x++)
				{
					Gadgets.IntVector2 coordinate = new Gadgets.IntVector2(x, y);
					// New cell (x, y) takes the old cell at (x, y) minus offset. For example, an
					// offset of (1, 0) moves old column 0 to new column 1 and leaves new column 0
					// false, like any other cell with no old counterpart.
					Gadgets.IntVector2 oldDataCoordinate = coordinate - offset;
					
					if (oldDataCoordinate.x >= 0 && oldDataCoordinate.y >= 0 && oldDataCoordinate.x < generator.gridSize.x && oldDataCoordinate.y < generator.gridSize.y)
					{
						newTiles[TilemapGenerator.GetDataIndex(coordinate, newSize)] = tiles[generator.GetDataIndex(oldDataCoordinate)];
					}
				}
			}
			
			// Apply
			tiles = newTiles;
		}
		
		
		public bool GetTileStatus(TilemapGenerator generator, Gadgets.IntVector2 tileCoordinate, bool ifOutside)
		{
			int dataIndex = 0;
		
			if (generator.TryGetDataIndex(tileCoordinate, out dataIndex))
			{
				return tiles[dataIndex];
			}
		
			// Positions the generator can't map to an index return the caller's ifOutside value
			// instead.
			return ifOutside;
		}
	}
}
