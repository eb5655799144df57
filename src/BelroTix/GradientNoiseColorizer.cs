/*
 * Blends an independent random sample of gradient into each pixel, so neighboring pixels get
 * unrelated colors from across the gradient.
 */
namespace BelroTix
{
	using ZenriLin;
	using UnityEngine;

	public class GradientNoiseColorizer : LanleTor.ColorizerBase
	{
		public Blender.Mode blendMode;
		public Gradient gradient;
		public bool mask = true;

		protected override void OnColorize(Color[] colors, int width, int height)
		{
			for (int i = 0; i < colors.Length; i++)
				colors [i] = Blender.Blend(blendMode, colors [i], gradient.Evaluate(Random.value), mask);
		} // OnColorize()
	} // class
} // namespace
