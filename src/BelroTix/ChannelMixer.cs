/*
 * Rebuilds each pixel as the sum of the red, green and blue mix colors, each weighted by the
 * pixel's own channel. The result's alpha is then scaled by the curve evaluated at the pixel's
 * alpha.
 */
namespace BelroTix
{
	using UnityEngine;

	public class ChannelMixer : LanleTor.ColorizerBase
	{
		public Color red = Color.red;
		public Color green = Color.green;
		public Color blue = Color.blue;
		public AnimationCurve alpha = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		protected override void OnColorize(Color[] colors, int width, int height)
		{
			for (int i = 0; i < colors.Length; i++)
				colors [i] = (red * colors [i].r + green * colors [i].g + blue * colors [i].b) * new Color(1f, 1f, 1f, alpha.Evaluate(colors [i].a));
		} // OnColorize()
	} // class
} // namespace
