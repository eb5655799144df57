/*
 * Adds a new default child configuration to the parent's child list when its button is pressed,
 * then has the spawner editor rebuild its panels.
 */
namespace Uurnog
{
    public class AddChildPanel : ChildPanelBase
    {
        private SpawnManager spawnManager;

        protected override void Initialize()
        {
            spawnManager = DravaVia.Octopus.GetManager<SpawnManager>();
        }

        public void OnButton()
        {
            // The default configuration from SpawnManager is appended, so the new child always
            // lands at the end of the list.
            parentConfiguration.children.Add(spawnManager.GetDefaultConfiguration(true));
            spawnerEditor.RecreatePanels();
        }
    }
}
