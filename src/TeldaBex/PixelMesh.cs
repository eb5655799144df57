/*
 * Turns an image into a colored mesh in three passes: border edges, traced outlines, then
 * triangulation. Generate uses one cell per pixel, while Generate2X uses one cell per 2x2 block
 * and allows diagonal edges.
 */
using UnityEngine;
using Gadgets;

namespace TeldaBex
{
	static public class PixelMesh
	{
		static public ListMesh Generate2X(Color32[] pixels, int width, int height, Vector2 offset, Vector2 scale, float shrinkAmount = 0f, int shrinkThreshold = 250)
		{
			var segments = SegmentGenerator2X.Generate(pixels, width, height);
			var contours = ContourGenerator.Generate(segments, shrinkAmount, shrinkThreshold);
			// Rounding is turned on only when there is no shrinking, since shrunk outlines leave
			// the integer corners.
			return MeshGenerator.Generate(contours, offset, scale, shrinkAmount == 0);
		}

		static public ListMesh Generate(Color32[] pixels, int width, int height, Vector2 offset, Vector2 scale, float shrinkAmount = 0f, int shrinkThreshold = 250)
		{
			var segments = SegmentGenerator.Generate(pixels, width, height);
			var contours = ContourGenerator.Generate(segments, shrinkAmount, shrinkThreshold);
			return MeshGenerator.Generate(contours, offset, scale, shrinkAmount == 0);
		}
	}
}
