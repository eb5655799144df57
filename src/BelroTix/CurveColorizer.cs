/*
 * Remaps each channel of every pixel through its own curve. The default linear curves map 0..1
 * onto itself, so they leave pixels unchanged.
 */
namespace BelroTix
{
	using UnityEngine;

	public class CurveColorizer : LanleTor.ColorizerBase
	{
		public AnimationCurve r = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		public AnimationCurve g = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		public AnimationCurve b = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		public AnimationCurve a = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		protected override void OnColorize(Color[] colors, int width, int height)
		{
			for (int i = 0; i < colors.Length; i++)
			{
				// Each channel reads only its own old value, so the order of these four lines does
				// not matter.
				colors [i].r = r.Evaluate(colors [i].r);
				colors [i].g = g.Evaluate(colors [i].g);
				colors [i].b = b.Evaluate(colors [i].b);
				colors [i].a = a.Evaluate(colors [i].a);
			} // for
		} // OnColorize()
	} // class
} // namespace
