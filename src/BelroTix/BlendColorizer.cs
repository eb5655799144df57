/*
 * Blends one fixed color into every pixel through Blender, with a choice of which side is the
 * bottom layer.
 */
namespace BelroTix
{
	using ZenriLin;
	using UnityEngine;

	public class BlendColorizer : LanleTor.ColorizerBase
	{
		public Blender.Mode blendMode;
		public Color color = Color.white;
		public bool mask = true;
		public bool swap;

		protected override void OnColorize(Color[] colors, int width, int height)
		{
			for (int i = 0; i < colors.Length; i++)
				colors[i] = Blender.Blend(blendMode, swap ? color : colors[i], swap ? colors[i] : color, mask);
		} // OnColorize()
	} // class
} // namespace
