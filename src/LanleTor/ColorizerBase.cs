/*
 * Base for in-place pixel filters. Colorize records the width that GetPixelIndex needs and passes
 * the height as array length divided by width.
 */
namespace LanleTor
{
	using UnityEngine;

	public abstract class ColorizerBase : MonoBehaviour
	{
		private int width;

		public void Colorize(Color[] colors, int width)
		{
			this.width = width;
			OnColorize(colors, width, colors.Length / width);
		} // Colorize()

		protected abstract void OnColorize(Color[] colors, int width, int height);

		protected int GetPixelIndex(int x, int y)
		{
			// Row-major indexing: (3, 2) at width 8 gives 19.
			return x + y * this.width;
		} // GetPixelIndex()
	} // class
} // namespace
