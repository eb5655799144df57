/*
 * Roughens the edges between flat 2x2 blocks. A uniform block may copy a neighbor's color into one
 * of the two pixels on a randomly picked side, but only if the two neighbor pixels on that side
 * match each other. All tests read the unchanged input while writes go to a copy, so the result
 * does not depend on the order in which blocks are visited.
 */
namespace BelroTix
{
	using UnityEngine;

	public class TiltDistortion : LanleTor.ColorizerBase
	{
		[Range(0, 1)]
		public float chance = 1f;

		protected override void OnColorize(Color[] colors, int width, int height)
		{
			if (width % 2 != 0)
			{
				Debug.LogError("Invalid Width!");
				return;
			}
			if (height % 2 != 0)
			{
				Debug.LogError("Invalid Height!");
				return;
			}
			Color[] newColors = (Color [])colors.Clone();
			for (int y = 0; y < height; y += 2)
				for (int x = 0; x < width; x += 2)
				{
					// Random.value covers 0 to 1 inclusive, so chance 1 processes every block and
					// chance 0 almost none.
					if (Random.value > chance)
						continue;
					int topLeft = GetPixelIndex(x, y);
					int topRight = GetPixelIndex(x + 1, y);
					int bottomLeft = GetPixelIndex(x, y + 1);
					int bottomRight = GetPixelIndex(x + 1, y + 1);
					if (colors [topLeft] != colors [topRight])
						continue;
					if (colors [topLeft] != colors [bottomLeft])
						continue;
					if (colors [topLeft] != colors [bottomRight])
						continue;
					// Random.Range(0, 4) gives 0..3, which maps onto Side's four members in their
					// declared order.
					switch ((Side)Random.Range(0, 4))
					{
						case Side.Left:
							// Blocks on the image border have no neighbor on that side and are
							// skipped.
							if (x == 0)
								break;
							int left = GetPixelIndex(x - 1, y);
							int bottomLeft2 = GetPixelIndex(x - 1, y + 1);
							if (colors [left] != colors [bottomLeft2])
								break;
							// For example, a uniform red block with two blue pixels to its left
							// turns either (x,y) or (x,y+1) blue, chosen by a coin flip.
							newColors [Random.value < .5f ? topLeft : bottomLeft] = colors [left];
							break;
						// Bottom reads row y-1 and Top reads row y+2, so these names treat larger
						// y as up.
						case Side.Bottom:
							if (y == 0)
								break;
							int bottom = GetPixelIndex(x, y - 1);
							int bottomRight2 = GetPixelIndex(x + 1, y - 1);
							if (colors [bottom] != colors [bottomRight2])
								break;
							newColors [Random.value < .5f ? topLeft : topRight] = colors [bottom];
							break;
						case Side.Right:
							if (x == width - 2)
								break;
							int right = GetPixelIndex(x + 2, y);
							int topRight2 = GetPixelIndex(x + 2, y + 1);
							if (colors [right] != colors [topRight2])
								break;
							newColors [Random.value < .5f ? topRight : bottomRight] = colors [right];
							break;
						case Side.Top:
							if (y == height - 2)
								break;
							int top = GetPixelIndex(x, y + 2);
							int topRight3 = GetPixelIndex(x + 1, y + 2);
							if (colors [top] != colors [topRight3])
								break;
							newColors [Random.value < .5f ? bottomLeft : bottomRight] = colors [top];
							break;
					}
				} // for for
			// Copying back element by element changes the caller's array; the clone alone would
			// leave it untouched.
			for (int i = 0; i < colors.Length; i++)
				colors [i] = newColors [i];
		} // OnColorize()

		enum Side
		{
			Left,
			Bottom,
			Right,
			Top
		} // enum
	} // class
} // namespace
