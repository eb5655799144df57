/*
 * Base class for spawner-editor rows that belong to one child slot of a parent configuration.
 * Create instantiates a row prefab, places it under the editor at a layout cursor, and fills the
 * shared fields. It then calls the subclass's Initialize and can move the cursor down past the new
 * row, so that consecutive calls stack rows vertically.
 */
using UnityEngine;

namespace Uurnog
{
    public abstract class ChildPanelBase :SpawnerPanelBase
    {
        protected SpawnerEditor spawnerEditor;
        protected Configuration parentConfiguration;
        protected PrefabPanel parentPrefabPanel;
        /// <summary>
        /// This is the upper limit on how many children the parent may hold. Subclasses compare it
        /// with the current count.
        /// </summary>
        protected int parentMaxChildren;
        /// <summary>
        /// This is the row's position in parentConfiguration.children, and it stays valid only
        /// until the list changes and the panels are recreated.
        /// </summary>
        protected int index;


        protected abstract void Initialize();


        // Hides unnecessary variables coming from the spawnerEditor.
        public static ChildPanelBase Create
        (
            ChildPanelBase prefab,
            SpawnerEditor spawnerEditor,
            Configuration parentConfiguration,
            PrefabPanel parentPrefabPanel,
            int parentMaxChildren,
            int index,

            ref Vector2 cursor,
            bool updateCursor
        )
        {
            // The localScale reset keeps the instantiated panel at its authored size after it is
            // parented under the editor.
            ChildPanelBase c = Instantiate(prefab);
            c.transform.SetParent(spawnerEditor.transform);
            c.transform.localScale = Vector3.one;
            c.transform.localPosition = cursor;

            c.spawnerEditor = spawnerEditor;
            c.parentConfiguration = parentConfiguration;
            c.parentPrefabPanel = parentPrefabPanel;
            c.parentMaxChildren = parentMaxChildren;
            c.index = index;

            // All fields are assigned before Initialize, because subclasses read index, the parent
            // list and the max-children limit there.
            c.Initialize();

            if (updateCursor)
            {
                // The cursor moves down by the panel height plus a 2-unit gap. For example, at y =
                // 0 with a 40-unit panel it ends at -42.
                cursor.y -= c.GetComponent<RectTransform>().rect.height;
                cursor.y -= 2;
            }
            
            return c;
        }
    }
}
