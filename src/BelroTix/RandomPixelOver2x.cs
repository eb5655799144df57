/*
 * Gives each 2x2 block one of colorA, colorB or colorC, blended into all four of its pixels, as
 * noise at half resolution.
 */
namespace BelroTix
{
	using ZenriLin;
	using UnityEngine;

	public class RandomPixelOver2x : LanleTor.ColorizerBase
	{
		public Blender.Mode blendMode;
		public bool mask = true;
		public Color colorA = Color.red;
		public Color colorB = Color.green;
		public Color colorC = Color.blue;

		protected override void OnColorize(Color[] colors, int width, int height)
		{
			// Odd sizes are rejected before any pixel is touched, because the inner loops read x+1
			// and y+1.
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
			for (int y = 0; y < height; y += 2)
				for (int x = 0; x < width; x += 2)
				{
					// Integer Random.Range excludes its maximum, so choice is 0, 1 or 2, each with
					// equal chance.
					int choice = Random.Range(0, 3);
					Color newColor = choice == 0 ? colorA : choice == 1 ? colorB : colorC;
					for (int j = 0; j < 2; j++)
						for (int i = 0; i < 2; i++)
						{
							int pixelIndex = GetPixelIndex(x + i, y + j);
							colors [pixelIndex] = Blender.Blend(blendMode, colors [pixelIndex], newColor, mask);
						} // for for
				} // for for
		} // OnColorize()
	} // class
} // namespace
