/*
 * Recolors each pixel that matches one of sourceColors to the brick color at the same index, or
 * clears it. Whether a source color stays is decided once per source color per call. Pixels that
 * match no source color are left as they are.
 */
namespace BelroTix
{
	using UnityEngine;

	public class BrickColorizer : LanleTor.ColorizerBase
	{
		public float brickChance = .6f;
		public Color brickA;
		public Color brickB;
		public Color brickC;
		public Color brickD;
		public Color brickE;
		public Color brickF;
		public Color brickG;
		public Color brickH;
		public Color[] sourceColors;
		private const float threshold = .1f;

		protected override void OnColorize(Color[] colors, int width, int height)
		{
			Color[] toColors = new Color [] {brickA, brickB, brickC, brickD, brickE, brickF, brickG, brickH};
			// There is one roll per source index, so every pixel that matches the same source
			// color gets the same outcome. With brickChance .6, each index stays about 60% of the
			// time.
			bool[] stays = new bool[sourceColors.Length];
			for (int i = 0; i < stays.Length; i++)
				stays [i] = brickChance > Random.value;
			for (int i = 0; i < colors.Length; i++)
			{
				int index = ColorToIndex(colors [i]);
				if (index == -1)
					continue;
				colors [i] = stays [index] ? toColors [index] : Color.clear;
			}
		} // OnColorize()

		public int ColorToIndex(Color color)
		{
			// The first match wins. For example, (0.95,0.02,0,1) against (1,0,0,1) differs by
			// 0.05+0.02=0.07, which is under threshold.
			for (int i = 0; i < sourceColors.Length; i++)
				if (Difference(color, sourceColors [i]) < threshold)
					return i;
			return -1;
		} // ColorToIndex()

		public float Difference(Color cA, Color cB)
		{
			float diffR = Mathf.Abs(cA.r - cB.r);
			float diffG = Mathf.Abs(cA.g - cB.g);
			float diffB = Mathf.Abs(cA.b - cB.b);
			float diffA = Mathf.Abs(cA.a - cB.a);
			return diffR + diffG + diffB + diffA;
		} // Difference()
	} // class
} // namespace
