/*
 * A spawned marker whose configured rotation picks one screen edge; Extend widens a camera bound
 * on that edge out to the marker's extendPoint.
 */
using UnityEngine;

namespace Uurnog
{
	public class CameraExtender : SpawnableBase
	{
		public Transform extendPoint;

		public Side GetSide()
		{
			// Rotation counts quarter turns, so 0 to 3 map onto Right, Top, Left and Bottom in
			// order.
			return (Side)configuration.rotation;
		}

		public bool IsHorizontal()
		{
			Side side = GetSide();
			return (side == Side.Left || side == Side.Right);
		}

		/// <summary>
		/// Only ever widens. Right and Top keep the larger coordinate, Left and Bottom the smaller;
		/// e.g. Right with value 5 and extendPoint x 8 returns 8.
		/// </summary>
		public float Extend(float value)
		{
			Side side = GetSide();
			switch (side)
			{
				case Side.Right:
					return Mathf.Max(value, extendPoint.position.x);
				case Side.Top:
					return Mathf.Max(value, extendPoint.position.y);
				case Side.Left:
					return Mathf.Min(value, extendPoint.position.x);
				case Side.Bottom:
					return Mathf.Min(value, extendPoint.position.y);
			}
			throw new System.NotImplementedException("This side doesn't exist!");
		}

		public enum Side
		{
			Right,
			Top,
			Left,
			Bottom
		}
	}
}
