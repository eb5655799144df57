/*
 * Draws one row for a child configuration in the spawner editor, with buttons to move it up or
 * down, delete it, or insert a default sibling after it. Initialize enables each button only when
 * its action is valid for this row's index. Each handler edits the parent's children list in place
 * and then calls RecreatePanels, so that every row is rebuilt with fresh indices.
 */
using UnityEngine.UI;
using UnityEngine;

namespace Uurnog
{
    public class ChildPanel : ChildPanelBase
    {
        private SpawnManager spawnManager;
        public Button moveUp;
        public Button moveDown;
        public Button delete;
        public Button insert;


        protected override void Initialize()
        {
            spawnManager = DravaVia.Octopus.GetManager<SpawnManager>();

            // For example, with 3 children, row 2 can move up but not down (2 < 2 is false).
            // Insert stays enabled only while the count is below parentMaxChildren.
            moveUp.interactable = index != 0;
            moveDown.interactable = index < parentConfiguration.children.Count - 1;
            insert.interactable = parentConfiguration.children.Count < parentMaxChildren;
        }

        public void OnMoveUp()
        {
            // This depends on index > 0, which the moveUp button's interactable state guarantees.
            Configuration temp = parentConfiguration.children[index - 1];
            parentConfiguration.children[index - 1] = parentConfiguration.children[index];
            parentConfiguration.children[index] = temp;

            spawnerEditor.RecreatePanels();
        }

        public void OnMoveDown()
        {
            // This depends on index not being the last row, which the moveDown button's
            // interactable state guarantees.
            Configuration temp = parentConfiguration.children[index + 1];
            parentConfiguration.children[index + 1] = parentConfiguration.children[index];
            parentConfiguration.children[index] = temp;

            spawnerEditor.RecreatePanels();
        }

        public void OnDelete()
        {
            parentConfiguration.children.RemoveAt(index);

            spawnerEditor.RecreatePanels();
        }

        public void OnInsert()
        {
            // The new default child goes directly after this row, at index + 1.
            parentConfiguration.children.Insert(index + 1, spawnManager.GetDefaultConfiguration(true));

            spawnerEditor.RecreatePanels();
        }
    }
}
