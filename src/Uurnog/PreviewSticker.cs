/*
 * Creates the spawn manager's preview sticker on a target at an optional offset; following and
 * removal come from StickerBase.
 */
using DravaVia;
using Toolbox;
using UnityEngine;

namespace Uurnog
{
	public class PreviewSticker : StickerBase
	{
		//================================================================================
		// Methods
		//--------------------------------------------------------------------------------

		public static PreviewSticker Attach(SpawnableBase target, Vector2 positionOffset = default(Vector2))
		{
			return (PreviewSticker) StickerBase.Attach(DravaVia.Octopus.GetManager<SpawnManager>().previewStickerPrefab, target, positionOffset);
		}
	}
}
