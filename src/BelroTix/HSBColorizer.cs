/*
 * Shifts hue by hue and scales saturation and brightness for every pixel through an HSBColor round
 * trip. The defaults 0, 1 and 1 leave h, s and b as they were.
 */
namespace BelroTix
{
	using Gadgets;

	public class HSBColorizer : LanleTor.ColorizerBase
	{
		public float hue;
		public float saturation = 1f;
		public float brightness = 1f;

		protected override void OnColorize(UnityEngine.Color[] colors, int width, int height)
		{
			for (int i = 0; i < colors.Length; i++)
			{
				HSBColor hsbColor = new HSBColor(colors [i]);
				hsbColor.h += this.hue;
				hsbColor.s *= this.saturation;
				hsbColor.b *= this.brightness;
				colors [i] = hsbColor.ToColor();
			} // for
		} // OnColorize()
	} // class
} // namespace
