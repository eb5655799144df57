/*
 * Switches a button's Image between a selected sprite and the sprite it had when first used. The
 * Image and its starting sprite are cached lazily by Initialize on the first Hilight or Dehilight
 * call.
 */
using UnityEngine;
using UnityEngine.UI;
using Toolbox;
using DravaVia;

namespace Uurnog
{
    public class SortButton : MonoBehaviour
    {
        private bool initialized;
        public Sprite selectedSprite;
        private Sprite originalSprite;
        public Text text;
        public string sortName;
        /// <summary>
        /// Compared against a layer offset by TilemapSelector.HilightSortLayer.
        /// </summary>
        public int sortOffset;
        private Image image;

        public SortButton()
        {
        }

        public void Hilight()
        {
            Initialize();

            image.sprite = selectedSprite;
        }

        public void Dehilight()
        {
            Initialize();

            image.sprite = originalSprite;
        }

        /// <summary>
        /// Runs once. originalSprite is the sprite that is present at the first call, and Dehilight
        /// restores that sprite.
        /// </summary>
        private void Initialize()
        {
            if (initialized)
            {
                return;
            }

            image = GetComponent<Image>();
            originalSprite = image.sprite;

            initialized = true;
        }
    }
}
