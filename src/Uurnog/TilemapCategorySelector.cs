/*
 * Binds the tilemap categories reported by TilemapManager to a fixed pool of buttons, one category
 * per button in array order; buttons beyond the category count are hidden, and categories beyond
 * the button count get no button.
 */
using Gadgets;
using DravaVia;
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
    public class TilemapCategorySelector : MonoBehaviour
    {
        private TilemapManager                    tilemapManager;
        private TilemapManager.TilemapCategory[]  categories;
        public TilemapCategorySelectorButton[]    buttons;

        public void Initialize()
        {
            this.tilemapManager = Octopus.GetManager<TilemapManager>();
            this.categories = this.tilemapManager.GetCategories();

            // Example: with 5 buttons and 3 categories, buttons 0 to 2 are initialized and buttons
            // 3 and 4 are deactivated.
            for (int i = 0; i < buttons.Length; i++)
            {
                if (i < this.categories.Length)
                {
                    this.buttons[i].Initialize(this.categories[i]);
                }
                else
                {
                    this.buttons[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
