/*
 * Builds the edge map that ContourGenerator traces. Each opaque pixel adds its four sides, walked
 * right, up, left and down from its corner (x,y), and a side is kept only where the pixel across
 * it has a different color. Entries are keyed by the edge's start corner and the pixel's color.
 */
using System.Collections.Generic;
using Gadgets;
using UnityEngine;

namespace TeldaBex
{
	static public class SegmentGenerator
	{
		static private Color32[] pixels;
		static private int pixelWidth;
		static private int pixelHeight;
		
		static private DoubleKeyDictionary<IntVector2, Color32, List<IntVector2>> segments;

		static public DoubleKeyDictionary<IntVector2, Color32, List<IntVector2>> Generate(Color32[] pixelData, int width, int height)
		{
			pixels = pixelData;
			pixelWidth = width;
			pixelHeight = height;

			segments = new DoubleKeyDictionary<IntVector2, Color32, List<IntVector2>>();

			for(int y = 0; y < pixelHeight; ++y)
			for(int x = 0; x < pixelWidth; ++x)
			{
				IntVector2 origin = new IntVector2(x,y);
				Color32 color = GetPixelColor(x,y);

				AddSegment(origin, new IntVector2(x,   y),   color, IntVector2.right);
				AddSegment(origin, new IntVector2(x+1, y),   color, IntVector2.up);
				AddSegment(origin, new IntVector2(x+1, y+1), color, IntVector2.left);
				AddSegment(origin, new IntVector2(x,   y+1), color, IntVector2.down);
			}

			return segments;
		}

		static private int GetPixelIndex(int x, int y)
		{
			return x + y * pixelWidth;
		}

		static private Color32 GetPixelColor(int x, int y)
		{
			// Reads outside the image count as transparent, so sides on the image border are kept
			// for opaque pixels.
			if(x < 0 || y < 0 || x >= pixelWidth || y >= pixelHeight)
				return new Color32(0,0,0,0);
			
			return pixels[GetPixelIndex(x, y)];
		}

		static private bool IsSameColor(Color32 a, Color32 b)
		{
			// Any two fully transparent colors match, whatever their RGB values.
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

		static private void AddSegment(IntVector2 position, IntVector2 lineOrigin, Color32 color, IntVector2 direction)
		{
			// Transparent pixels add no edges, so they never form outlines.
			if(color.a == 0)
				return;

			if(direction.x == 0 || direction.y == 0)
			{
				// Skip if the space in front of this line is already filled
				if(direction.x ==  1 && IsSameColor(color, GetPixelColor(position.x,   position.y-1)))
					return;				
					
				if(direction.y ==  1 && IsSameColor(color, GetPixelColor(position.x+1, position.y)))
					return;		
				
				if(direction.x == -1 && IsSameColor(color, GetPixelColor(position.x,   position.y+1)))
					return;
				
				if(direction.y == -1 && IsSameColor(color, GetPixelColor(position.x-1, position.y)))
					return;
			}

			// A corner can hold several directions of one color where same-colored pixels touch
			// only diagonally. For example, pixel (0,0) adds left at (1,1), and pixel (1,1) adds
			// right at (1,1).
			if(!segments.ContainsKey(lineOrigin, color))
				segments.Add(lineOrigin, color, new List<IntVector2>());

			segments[lineOrigin, color].Add(direction);
		}
	}
}
