/*
 * Builds the same kind of edge map as SegmentGenerator, but at half resolution and with diagonals.
 * Generate first classifies each 2x2 pixel block into a grid cell that is either one color or
 * split into two triangles. It then emits each cell's outline, checking neighbor cells, so the
 * output corners are in grid units.
 */
using System.Collections.Generic;
using Gadgets;
using UnityEngine;

namespace TeldaBex
{
	static public class SegmentGenerator2X
	{
		static private Color32[] pixels;
		static private int pixelWidth;
		static private int pixelHeight;
		static private int gridWidth;
		static private int gridHeight;

		/// <summary>
		/// Square holds the color on each of a cell's four sides, and each triangle of a diagonal
		/// cell owns two of those sides.
		/// </summary>
		private enum Shape { Full, DiagonalA, DiagonalB }
		private struct Square
		{
			public Shape shape;
			public Color32 top;
			public Color32 right;
			public Color32 bottom;
			public Color32 left;
		}

		static private Square[] grid;
		static private DoubleKeyDictionary<IntVector2, Color32, List<IntVector2>> segments;

		static public DoubleKeyDictionary<IntVector2, Color32, List<IntVector2>> Generate(Color32[] pixelData, int width, int height)
		{
			pixels = pixelData;
			pixelWidth = width;

			// Both sizes must be even so that every pixel read in the block loop stays inside the
			// array; otherwise an error is logged and null is returned.
			if(pixelWidth % 2 != 0)
			{
				Debug.LogError("Invalid width");
				return null;
			}

			gridWidth = pixelWidth / 2;

			pixelHeight = height;

			if(pixelHeight % 2 != 0)
			{
				Debug.LogError("Invalid height");
				return null;
			}

			gridHeight = pixelHeight / 2;

			grid = new Square[gridWidth * gridHeight];

			segments = new DoubleKeyDictionary<IntVector2, Color32, List<IntVector2>>();

			for(int py = 0; py < pixelHeight; py += 2)
			{
				for(int px = 0; px < pixelWidth; px += 2)
				{
					int i = GetGridIndex(px/2, py/2);

					// DiagonalA wins when pixels (px,py) and (px+1,py+1) differ, and then only
					// those two pixels count. For example, a block of four different colors
					// becomes two triangles in just those two colors.
					if(!IsSameColor(GetPixelColor(px, py), GetPixelColor(px+1, py+1)))
					{
						grid[i].shape = Shape.DiagonalA;
						Color color = GetPixelColor(px, py);;
						grid[i].bottom = color;
						grid[i].left   = color;

						color = GetPixelColor(px+1, py+1);
						grid[i].top    = color;
						grid[i].right  = color;
					}
					else if(!IsSameColor(GetPixelColor(px+1, py), GetPixelColor(px, py+1)))
					{
						grid[i].shape = Shape.DiagonalB;
						Color color = GetPixelColor(px+1, py);

						grid[i].bottom = color;
						grid[i].right  = color;

						color = GetPixelColor(px, py+1);

						grid[i].top  = color;
						grid[i].left = color;
					}
					else
					{
						// This branch leaves shape unset and relies on the new array's default
						// value, Full, which is the first enum member.
						Color color = GetPixelColor(px, py);
						grid[i].top   = color;
						grid[i].right = color;
						grid[i].bottom  = color;
						grid[i].left = color;
					}
				}
			}

			for(int y = 0; y < gridHeight; ++y)
			{
				for(int x = 0; x < gridWidth; ++x)
				{
					IntVector2 origin = new IntVector2(x,y);

					Square square = grid[GetGridIndex(x,y)];

					switch(square.shape)
					{
						// The lower triangle runs (x,y), (x+1,y), (x,y+1) and the upper one runs
						// (x+1,y), (x+1,y+1), (x,y+1). Both turn the same way as the Full square
						// and cross the shared diagonal in opposite directions.
						case Shape.DiagonalA:
						{
							AddSegment(origin, new IntVector2(x,   y+1), square.bottom, IntVector2.down);
							AddSegment(origin, new IntVector2(x,   y),   square.bottom, IntVector2.right);
							AddSegment(origin, new IntVector2(x+1, y),   square.bottom, new IntVector2(-1,1));

							AddSegment(origin, new IntVector2(x+1, y),   square.top,    IntVector2.up);
							AddSegment(origin, new IntVector2(x+1, y+1), square.top,    IntVector2.left);
							AddSegment(origin, new IntVector2(x,   y+1), square.top,    new IntVector2(1,-1));
						} break;

						// Splits along the other diagonal, between (x,y) and (x+1,y+1), with the
						// bottom color on the lower right.
						case Shape.DiagonalB:
						{
							AddSegment(origin, new IntVector2(x,   y),   square.bottom, IntVector2.right);
							AddSegment(origin, new IntVector2(x+1, y),   square.bottom, IntVector2.up);
							AddSegment(origin, new IntVector2(x+1, y+1), square.bottom, new IntVector2(-1,-1));

							AddSegment(origin, new IntVector2(x+1, y+1), square.top,    IntVector2.left);
							AddSegment(origin, new IntVector2(x,   y+1), square.top,    IntVector2.down);
							AddSegment(origin, new IntVector2(x,   y),   square.top,    new IntVector2(1,1));
						} break;

						case Shape.Full:
						{
							AddSegment(origin, new IntVector2(x,   y),   square.bottom, IntVector2.right);
							AddSegment(origin, new IntVector2(x+1, y),   square.bottom, IntVector2.up);
							AddSegment(origin, new IntVector2(x+1, y+1), square.bottom, IntVector2.left);
							AddSegment(origin, new IntVector2(x,   y+1), square.bottom, IntVector2.down);
						} break;
					}
				}
			}

			return segments;
		}

		static private int GetGridIndex(int x, int y)
		{
			return x + y * gridWidth;
		}

		static private int GetPixelIndex(int x, int y)
		{
			return x + y * pixelWidth;
		}

		static private Color32 GetPixelColor(int x, int y)
		{
			return pixels[GetPixelIndex(x, y)];
		}

		/// <summary>
		/// Gives the color of a neighbor cell's side facing the direction. Cells outside the grid,
		/// and any diagonal direction, give transparent, so edges on the grid border are kept.
		/// </summary>
		static private Color32 GetGridColor(int x, int y, IntVector2 direction)
		{
			if(x < 0 || y < 0 || x >= gridWidth || y >= gridHeight)
				return new Color32(0,0,0,0);

			Square square = grid[GetGridIndex(x, y)];

			if(direction == IntVector2.up)
				return square.top;
			
			if(direction == IntVector2.right)
				return square.right;

			if(direction == IntVector2.down)
				return square.bottom;
			
			if(direction == IntVector2.left)
				return square.left;

			return new Color32(0,0,0,0);
		}

		static private bool IsSameColor(Color32 a, Color32 b)
		{
			// Two transparent colors match, so a block whose two diagonal pixels are both
			// transparent is not split along that diagonal.
			if(a.a == 0 && b.a == 0)
				return true;

			if(a.r != b.r)
				return false;

			if(a.g != b.g)
				return false;

			if(a.b != b.b)
				return false;

			if(a.a != b.a)
				return false;

			return true;
		}

		static private void AddSegment(IntVector2 gridPosition, IntVector2 lineOrigin, Color32 color, IntVector2 direction)
		{
			if(color.a == 0)
				return;

			// Side edges are dropped when the touching side of the neighbor matches, so a
			// rightward bottom edge is checked against the top of the cell below. Diagonal edges
			// always stay.
			if(direction.x == 0 || direction.y == 0)
			{
				if(direction.x ==  1 && IsSameColor(color, GetGridColor(gridPosition.x,   gridPosition.y-1, IntVector2.up)))
					return;
				
				if(direction.y ==  1 && IsSameColor(color, GetGridColor(gridPosition.x+1, gridPosition.y, IntVector2.left)))
					return;
				
				if(direction.x == -1 && IsSameColor(color, GetGridColor(gridPosition.x,   gridPosition.y+1, IntVector2.down)))
					return;

				if(direction.y == -1 && IsSameColor(color, GetGridColor(gridPosition.x-1, gridPosition.y, IntVector2.right)))
					return;
			}

			if(!segments.ContainsKey(lineOrigin, color))
				segments.Add(lineOrigin, color, new List<IntVector2>());

			segments[lineOrigin, color].Add(direction);
		}
	}
}
