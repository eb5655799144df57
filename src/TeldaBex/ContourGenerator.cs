/*
 * Traces closed outlines from an edge map keyed by start corner and color, where each entry lists
 * the directions edges leave that corner. Generate keeps passing the first remaining corner and
 * color to TrackContour, which walks and removes edges until it reaches a corner with none left.
 * Both methods share the map through a static field, so the caller's map is consumed.
 */
using System.Collections.Generic;
using Gadgets;
using UnityEngine;
using System.Linq;
using Toolbox;

namespace TeldaBex
{
	public static class ContourGenerator
	{
		static private Dictionary<Color32, List<float[]>> contours;
		static private DoubleKeyDictionary<IntVector2, Color32, List<IntVector2>> segments;

		/// <summary>
		/// Ordered up, up-right, right and on around, so each index step is a 45 degree turn.
		/// </summary>
		private static readonly List<IntVector2> directions = new List<IntVector2>
		{
			 IntVector2.up,
			 new IntVector2(1,1),
			 IntVector2.right,
			 new IntVector2(1,-1),
			 IntVector2.down,
			 new IntVector2(-1,-1),
			 IntVector2.left,
			 new IntVector2(-1,1)
		};

		public static Dictionary<Color32, List<float[]>> Generate(DoubleKeyDictionary<IntVector2, Color32, List<IntVector2>> segmentData, float shrinkAmount, int shrinkThreshold, bool neverJoinSharedVertices = false)
		{
			segments = segmentData;
			contours = new Dictionary<Color32, List<float[]>>();

			while(true)
			{
				IntVector2[] origins = segmentData.OuterDictionary.Keys.ToArray();

				if(origins.Length == 0)
					break;

				Color32[] colors = segmentData.OuterDictionary[origins[0]].Keys.ToArray();

				if(colors.Length == 0)
					break;

				IntVector2 origin = origins[0];
				Color32 color = colors[0];

				if(!contours.ContainsKey(color))
					contours.Add(color, new List<float[]>());

				contours[color].Add(TrackContour(origin, color, shrinkAmount, shrinkThreshold, neverJoinSharedVertices));
			}
			return contours;
		}

		private static IntVector2 GetNormalized(IntVector2 v)
		{
			v.x = Mathf.Clamp(v.x, -1, 1);
			v.y = Mathf.Clamp(v.y, -1, 1);
			return v;
		}

		private static float[] TrackContour(IntVector2 point, Color32 color, float shrinkAmount, int shrinkThreshold, bool neverJoinSharedVertices)
		{
			List<IntVector2> points = new List<IntVector2>();
			points.Add(point);
			IntVector2 direction = segments[point,color][0];
			while(true)
			{
				segments[point,color].Remove(direction);
				if(segments[point,color].Count == 0)
					segments.Remove(point, color);

				point += direction;

				if(!segments.ContainsKey(point, color))
					break;

				// This local list of outgoing edges shadows the static compass list, which
				// RotateDirection still uses.
				List<IntVector2> directions = segments[point, color];

				// The search starts from the way back and turns up to seven 45 degree steps, so it
				// never picks the way back. A point is recorded only when the heading changes, so
				// a straight run of edges becomes one line.
				IntVector2 rotated = new IntVector2(-direction.x, -direction.y);

				for(int i = 0; i < 7; ++i)
				{
					// Which way the search turns decides which edge wins at a corner that has
					// several. It turns counterclockwise only for unshrunk outlines that may join
					// shared vertices.
					rotated = RotateDirection(rotated, shrinkAmount <= 0 && !neverJoinSharedVertices);

					if(directions.Contains(rotated))
					{
						if(rotated != direction)
							points.Add(point);
						
						break;
					}
				}

				direction = rotated;
			}

			IntVector2 end      = points[points.Count - 1];
			IntVector2 origin   = points[0];
			IntVector2 next     = points[1];

			// A start point in mid-line is dropped. For example, end (3,0), origin (1,0) and next
			// (0,0) both give the heading (1,0).
			IntVector2 end2origin = GetNormalized(end - origin);
			IntVector2 origin2next = GetNormalized(origin - next);
			if(end2origin == origin2next)
				points.RemoveAt(0);

			List<Vector2> floatPoints = new List<Vector2>(points.Select(v => (Vector2)v));

			// Only colors with alpha at or above the threshold are shrunk, and a failed shrink
			// keeps the original outline.
			if(shrinkAmount != 0 && color.a >= shrinkThreshold)
			{
				List<Vector2> shrunkPoints = new List<Vector2>();
				if(GeometryTools2D.TryShrinkPolygon(floatPoints, shrunkPoints, shrinkAmount))
					floatPoints = shrunkPoints;
			}
			
			float[] positions = new float[floatPoints.Count * 2];
			for(int i = 0; i < floatPoints.Count; ++i)
			{
				positions[i*2]   = floatPoints[i].x;
				positions[1+i*2] = floatPoints[i].y;
			}

			return positions;
		}

		private static IntVector2 RotateDirection(IntVector2 direction, bool counterClockwise)
		{
			int index = directions.IndexOf(direction);

			if(index == -1)
				Debug.LogError("Invalid Direction");

			if(counterClockwise)
				--index;
			else
				++index;

			index = MathTools.Repeat(index, directions.Count);

			return directions[index];
		}
	}
}
