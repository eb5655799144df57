/*
 * Shows a target's price as "$" plus the amount, coloured by whether the player can afford it. The
 * price text is updated every LateUpdate. When no player exists, the too-expensive colour is used.
 * Once the price reaches zero, the sticker detaches.
 */
using Toolbox;
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class PriceSticker : StickerBase
	{
		//================================================================================
		// Public
		//--------------------------------------------------------------------------------

		public Color affordableColor;

		public Color tooExpensiveColor;

		private SingletonManager singletonManager;
		private Text text;

		//================================================================================
		// Methods
		//--------------------------------------------------------------------------------

		public static PriceSticker Attach(SpawnableBase target, Vector2 positionOffset = default(Vector2))
		{
			PriceSticker sticker = (PriceSticker) StickerBase.Attach(DravaVia.Octopus.GetManager<SpawnManager>().priceStickerPrefab, target, positionOffset);
			sticker.text = sticker.GetComponent<Text>();
			sticker.text.text = "$" + target.GetConfiguration().price;
			sticker.singletonManager = DravaVia.Octopus.GetManager<SingletonManager>();
			return sticker;
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();

			int price = target.GetConfiguration().price;

			// Destroy takes effect later in the frame, so the rest of this method still runs once
			// after detaching.
			if (price == 0)
			{
				DetachAndDestroy();
			}

			text.text = "$" + price;

			Player player = singletonManager.GetSingleton<Player>();
			if (player == null)
			{
				text.color = tooExpensiveColor;
			}
			else
			{
				// Affordable when the coins equal or exceed the price. For example, 5 coins can
				// buy a $5 item.
				text.color = player.numberOfCoins >= price ? affordableColor : tooExpensiveColor;
			}
		}
    }
}
