/*
 * For every Zone under the zone manager's root, including inactive ones, it first empties that
 * zone's border slots and separator lists. It then refills them from the Border components found
 * beneath the zone, sorted by the side each border reports. Single-side slots hold one border,
 * while the X and Y separator sides collect all matches in lists.
 */
using DravaVia;
using UnityEngine;

namespace Uurnog
{
	public class BorderLinker : PlayModeInitializerBase
	{
		/// <summary>
		/// Fetched on the first Initialize and reused on later runs.
		/// </summary>
		private ZoneManager zoneManager;

		public override void Initialize()
		{
			if (zoneManager == null)
			{
				zoneManager = Octopus.GetManager<ZoneManager>();
			}

			Zone[] zones = zoneManager.zoneRoot.GetComponentsInChildren<Zone>(true);
			for (int i = 0; i < zones.Length; i++)
			{
				// Clearing before the scan means that borders which no longer exist under the zone
				// leave null slots instead of stale references from an earlier run.
				zones[i].bottomBorder = null;
				zones[i].leftBorder = null;
				zones[i].topBorder = null;
				zones[i].rightBorder = null;
				zones[i].bottomWrapBorder = null;
				zones[i].leftWrapBorder = null;
				zones[i].topWrapBorder = null;
				zones[i].rightWrapBorder = null;
				zones[i].leftUurnogBorder = null;
				zones[i].rightUurnogBorder = null;
				zones[i].xSeparatorBorders.Clear();
				zones[i].ySeparatorBorders.Clear();

				Border[] borders = zones[i].GetComponentsInChildren<Border>(true);
				for (int j = 0; j < borders.Length; j++)
				{
					// If two borders report the same single side, the one found later by
					// GetComponentsInChildren overwrites the earlier one. Sides without a case
					// here are ignored.
					switch (borders[j].GetSide())
					{
						case Border.Side.Bottom:
							zones[i].bottomBorder = borders[j];
							break;

						case Border.Side.Left:
							zones[i].leftBorder = borders[j];
							break;

						case Border.Side.Top:
							zones[i].topBorder = borders[j];
							break;

						case Border.Side.Right:
							zones[i].rightBorder = borders[j];
							break;

						case Border.Side.BottomWrap:
							zones[i].bottomWrapBorder = borders[j];
							break;

						case Border.Side.LeftWrap:
							zones[i].leftWrapBorder = borders[j];
							break;

						case Border.Side.TopWrap:
							zones[i].topWrapBorder = borders[j];
							break;

						case Border.Side.RightWrap:
							zones[i].rightWrapBorder = borders[j];
							break;

						case Border.Side.XSeparator:
							zones[i].xSeparatorBorders.Add(borders[j]);
							break;

						case Border.Side.YSeparator:
							zones[i].ySeparatorBorders.Add(borders[j]);
							break;

						case Border.Side.Kill:
							zones[i].killBorder = borders[j];
							break;

						case Border.Side.UurnogLeft:
							zones[i].leftUurnogBorder = borders[j];
							break;

						case Border.Side.UurnogRight:
							zones[i].rightUurnogBorder = borders[j];
							break;
					}
				}
			}
		}
	}
}
