/*
 * Multiplies every pixel component by component, alpha included, by color. White leaves pixels
 * unchanged.
 */
namespace BelroTix
{
	using UnityEngine;

	public class MultiplyColorizer : LanleTor.ColorizerBase
	{
		public Color color = Color.white;

		protected override void OnColorize(Color[] colors, int width, int height)
		{
			for (int i = 0; i < colors.Length; i++)
				colors[i] *= color;
		}
	} // class
} // namespace
