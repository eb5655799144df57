/*
 * Interprets the spawn configuration's variation number as a Side, naming which kind of edge this
 * border is.
 */
namespace Uurnog
{
	public class Border : SpawnableBase
	{
		public Side GetSide()
		{
			return (Side)configuration.variation;
		}

		public enum Side
		{
			Bottom,
			Left,
			Top,
			Right,
			BottomWrap,
			LeftWrap,
			TopWrap,
			RightWrap,
			XSeparator,
			YSeparator,
			Kill,
			UurnogLeft,
			UurnogRight
		}
	}
}
