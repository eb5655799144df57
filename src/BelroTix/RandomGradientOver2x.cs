/*
 * Splits the image into 2x2 blocks and blends one random gradient sample into all four pixels of
 * each block. The result is noise at half resolution.
 */
namespace BelroTix
{
	using ZenriLin;
	using UnityEngine;

	public class RandomGradientOver2x : LanleTor.ColorizerBase
	{
		public Blender.Mode blendMode;
		public Gradient gradient;
		public bool mask = true;

		protected override void OnColorize(Color[] colors, int width, int height)
		{
			// Blocks must tile the image exactly. An odd width or height logs an error and leaves
			// colors unchanged.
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
					Color newColor = gradient.Evaluate(Random.value);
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
