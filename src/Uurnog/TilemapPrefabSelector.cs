/*
 * Fills a pool of prefab buttons with the tilemaps TilemapManager lists under one category name,
 * showing as many buttons as there are tilemaps and hiding the rest, and rebuilds each shown
 * button from its TilemapInfo. OnBack swaps the view back to the selector's category list.
 */
using Gadgets;
using DravaVia;
using System.Collections.Generic;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
    public class TilemapPrefabSelector : MonoBehaviour
    {
        private bool                            initialized;
        private TilemapManager                  tilemapManager;
        private TilemapSelector                 tilemapSelector;
        public TilemapPrefabSelectorButton[]    buttons;

        /// <summary>
        /// The selector and manager are looked up on the first call only; later calls reuse them.
        /// </summary>
        public void Reinitialize(TilemapManager.TilemapCategory shownCategory)
        {
            if (!this.initialized)
            {
                this.tilemapSelector = this.transform.GetComponentInParentIncludingInactive<TilemapSelector>(true);

                this.tilemapManager = Octopus.GetManager<TilemapManager>();

                this.initialized = true;
            }

            List<TilemapManager.TilemapInfo> tilemaps = this.tilemapManager.GetTilemapsByCategoryName(shownCategory.name);

            for (int i = 0; i < buttons.Length; i++)
            {
                if (i < tilemaps.Count)
                {
                    // Buttons are reactivated here because an earlier call for a smaller category
                    // may have hidden them.
                    this.buttons[i].gameObject.SetActive(true);
                    this.buttons[i].Reinitialize(tilemaps[i]);
                }
                else
                {
                    this.buttons[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Shows the category selector again and hides this prefab list.
        /// </summary>
        public void OnBack()
        {
            this.tilemapSelector.categorySelector.gameObject.SetActive(true);
            this.gameObject.SetActive(false);
        }
    }
}
