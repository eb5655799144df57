/*
 * Rebuilds each pixel as the four mix colors weighted by its r, g, b and a. With the default mix
 * colors, each pixel comes out as it went in.
 */
namespace BelroTix
{
	using UnityEngine;

	public class RGBAChannelMixer : LanleTor.ColorizerBase
	{
		public Color red = new Color(1f, 0f, 0f, 0f);
		public Color green = new Color(0f, 1f, 0f, 0f);
		public Color blue = new Color(0f, 0f, 1f, 0f);
		public Color alpha = new Color(0f, 0f, 0f, 1f);
		public float forceRedAlpha = -1f;
		public float forceGreenAlpha = -1f;
		public float forceBlueAlpha = -1f;
		public float forceAlphaAlpha = -1f;

		protected override void OnColorize(Color[] colors, int width, int height)
		{
			// -1 means keep the mix color's own alpha, and any other value replaces it. For
			// example, forceRedAlpha .5 makes extraRed (red.r, red.g, red.b, .5). The overrides
			// are worked out once per call, outside the pixel loop.
			Color extraRed = forceRedAlpha == -1f ? red : new Color(red.r, red.g, red.b, forceRedAlpha);
			Color extraGreen = forceGreenAlpha == -1f ? green : new Color(green.r, green.g, green.b, forceGreenAlpha);
			Color extraBlue = forceBlueAlpha == -1f ? blue : new Color(blue.r, blue.g, blue.b, forceBlueAlpha);
			Color extraAlpha = forceAlphaAlpha == -1f ? alpha : new Color(alpha.r, alpha.g, alpha.b, forceAlphaAlpha);
			for (int i = 0; i < colors.Length; i++)
				colors [i] = extraRed * colors [i].r + extraGreen * colors [i].g + extraBlue * colors [i].b + extraAlpha * colors [i].a;
		} // OnColorize()
	} // class
} // namespace
