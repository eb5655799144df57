/*
 * Blends a top color onto a bottom color with straight alpha, by one of four modes. Every mode
 * computes a result alpha and returns bottom unchanged when that alpha is zero. With mask set, the
 * result keeps bottom's alpha instead.
 */
namespace ZenriLin
{
	using UnityEngine;

	public static class Blender
	{
		public enum Mode
		{
			Over,
			Add,
			Multiply,
			Screen
		} // Mode

		private delegate Color BlendDelegate(Color bottom, Color top, bool mask);

		/// <summary>
		/// This array is indexed by (int)mode, so its order must match Mode's.
		/// </summary>
		private static BlendDelegate[] blendDelegates = new BlendDelegate [] {Over, Add, Multiply, Screen};

		public static Color Blend(Mode mode, Color bottom, Color top, bool mask = false)
		{
			return blendDelegates [(int)mode] (bottom, top, mask);
		} // Blend()

		private static Color Over(Color bottom, Color top, bool mask)
		{
			// For example, top (1,0,0,.5) over bottom (0,0,1,1) gives alpha .5+.5=1 and rgb
			// (.5,0,.5).
			float newAlpha = top.a + bottom.a * (1f - top.a);
			if (newAlpha <= 0f)
				return bottom;
			Color blended = (top * top.a + bottom * bottom.a * (1f - top.a)) / newAlpha;
			return mask ? new Color(blended.r, blended.g, blended.b, bottom.a) : new Color(blended.r, blended.g, blended.b, newAlpha);
		} // Over()

		private static Color Add(Color bottom, Color top, bool mask)
		{
			// The alpha sum is clamped at 1 but rgb is not, so two opaque (.6,0,0,1) colors give
			// red 1.2.
			float newAlpha = Mathf.Min(top.a + bottom.a, 1f);
			if (newAlpha <= 0f)
				return bottom;
			Color blended = (top * top.a + bottom * bottom.a) / newAlpha;
			return mask ? new Color(blended.r, blended.g, blended.b, bottom.a) : new Color(blended.r, blended.g, blended.b, newAlpha);
		} // Add()

		private static Color Multiply(Color bottom, Color top, bool mask)
		{
			return BlendAdvanced(bottom * top, bottom, top, mask);
		} // Multiply()

		private static Color Screen(Color bottom, Color top, bool mask)
		{
			return BlendAdvanced(top + bottom - (top * bottom), bottom, top, mask);
		} // Screen()

		private static Color BlendAdvanced(Color blended, Color bottom, Color top, bool mask)
		{
			float newAlpha = top.a + bottom.a * (1f - top.a);
			if (newAlpha <= 0f)
				return bottom;
			// Weights the bottom-only, top-only and overlapping coverage separately, and uses
			// blended only where both colors are present.
			Color blendedAdvanced = (1f / newAlpha) * ((1f - top.a) * (bottom * bottom.a) + (1f - bottom.a) * (top * top.a) + bottom.a * top.a * blended);
			return mask ? new Color(blendedAdvanced.r, blendedAdvanced.g, blendedAdvanced.b, bottom.a) : new Color(blendedAdvanced.r, blendedAdvanced.g, blendedAdvanced.b, newAlpha);
		} // BlendAdvanced()
	} // class
} // namespace
