/*
 * Mixes flower, pedicel and an outline color by each pixel's red, green and blue channels, then
 * scales by the pixel's alpha.
 */
namespace BelroTix
{
	using UnityEngine;

	public class FlowerAndPedicelMixer : LanleTor.ColorizerBase
	{
		public Color flower = Color.red;
		public Color pedicel = Color.green;

		protected override void OnColorize(Color[] colors, int width, int height)
		{
			// The outline color is pedicel lowered by one 8-bit step per channel, so (0,255,0)
			// becomes (0,254,0). Black becomes (1,1,1) instead, so the outline color always
			// differs from pedicel.
			Color32 currentPedicel = pedicel;
			if (currentPedicel.r == 0 && currentPedicel.g == 0 && currentPedicel.b == 0)
				currentPedicel = new Color32(1, 1, 1, currentPedicel.a);
			else
				currentPedicel = new Color32((byte)Mathf.Max(currentPedicel.r - 1, 0), (byte)Mathf.Max(currentPedicel.g - 1, 0), (byte)Mathf.Max(currentPedicel.b - 1, 0), currentPedicel.a);
            Color outlinesMask = currentPedicel;
			for (int i = 0; i < colors.Length; i++)
				colors [i] = (flower * colors [i].r + pedicel * colors [i].g + outlinesMask * colors [i].b) * new Color(1f, 1f, 1f, colors [i].a);
		} // OnColorize()
	} // class
} // namespace
