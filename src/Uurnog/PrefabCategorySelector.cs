/*
 * Sets up the category buttons of a prefab picker, showing only the categories that fit the
 * current context. With no parent configuration, the allowed set is pickupables and
 * non-pickupables. With a parent, the parent's configuration cop supplies the allowed child
 * categories. Each remaining category is passed to one button in order, and the unused buttons are
 * hidden.
 */
using System.Linq;
using UnityEngine;

namespace Uurnog
{
    public class PrefabCategorySelector : MonoBehaviour
    {
        private SpawnManager spawnManager;
        public PrefabCategorySelectorButton[] buttons;


        public void Initialize(Configuration parentConfiguration)
        {
            spawnManager = DravaVia.Octopus.GetManager<SpawnManager>();


            SpawnManager.SpawnableCategory[] categories = spawnManager.GetCategories();


            if (parentConfiguration == null)
            {
                SpawnManager.CategoryContent[] allowedContent = new SpawnManager.CategoryContent[]
                {
                    SpawnManager.CategoryContent.Pickupables,
                    SpawnManager.CategoryContent.NonPickupable
                };

                // The filter keeps SpawnManager's category order, so the button order follows that
                // order.
                categories = categories
                    .Where(c => allowedContent.Contains(c.content))
                    .ToArray();
            }
            else
            {
                SpawnManager.CategoryContent[] allowedContent = spawnManager.GetSpawnableInfoByPrefabID(parentConfiguration.prefabID).configurationCop.GetAllowedChildCategories();

                categories = categories
                    .Where(c => allowedContent.Contains(c.content))
                    .ToArray();
            }

            // When there are more categories than buttons, only the error is logged and no button
            // is initialized or hidden.
            if (categories.Length > buttons.Length)
            {
                Debug.LogError("Not enough buttons for every category!");
                return;
            }

            // For example, 2 categories and 5 buttons initialize buttons 0 and 1 and deactivate
            // buttons 2 through 4.
            for (int i = 0; i < buttons.Length; i++)
            {
                if (i < categories.Length)
                {
                    buttons[i].Initialize(categories[i]);
                }
                else
                {
                    buttons[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
