/*
 * Base class for spawner-editor panels that each edit one parameter of a configuration. Create
 * instantiates a panel prefab under the editor at a layout cursor and fills the shared fields. It
 * then calls the subclass's Initialize and always moves the cursor down past the panel, so that
 * consecutive calls stack panels vertically.
 */
using UnityEngine;

namespace Uurnog
{
    public abstract class SpawnerParameterPanelBase : SpawnerPanelBase
    {
        /// <summary>
        /// This names which configuration field a panel edits. A subclass reads it from
        /// targetParameter to decide which value to show and write.
        /// </summary>
        public enum TargetParameter
        {
            Prefab,
            Price,
            Spikes,
            Variation,
            Direction,
            Rotation,
            FloatA,
            FloatB,
            FloatC,
            FloatD,
            StringA,
            SpawnCutscene,
            OnlyDuringCutscene,
            Preview
        }
        
        protected Spawner spawner;
        protected Configuration configuration;
        /// <summary>
        /// This is the cop for the edited configuration's spawnable, passed in by the caller
        /// alongside the configuration.
        /// </summary>
        protected ConfigurationCopBase configurationCop;
        protected PrefabPanel prefabPanel;
        protected string title;
        /// <summary>
        /// This is the configuration that holds the edited one as a child, if there is one.
        /// </summary>
        protected Configuration parentConfiguration;
        protected TargetParameter targetParameter;
        protected abstract void Initialize();

        // Hides unnecessary variables coming from the spawnerEditor.
        public static SpawnerParameterPanelBase Create
        (
            Spawner spawner,
            TargetParameter targetParameter,
            string title,
            SpawnerParameterPanelBase prefab,
            Configuration configuration,
            ConfigurationCopBase configurationCop,
            SpawnerEditor spawnerEditor,
            PrefabPanel prefabPanel,
            Configuration parentConfiguration,

            ref Vector2 cursor
        )
        {
            SpawnerParameterPanelBase c = Instantiate(prefab);
            c.targetParameter = targetParameter;
            c.title = title;
            c.transform.SetParent(spawnerEditor.transform);
            c.transform.localScale = Vector3.one;
            c.transform.localPosition = cursor;

            // These are filled before Initialize, because subclasses read the configuration, the
            // cop and the spawner there.
            c.configuration = configuration;
            c.configurationCop = configurationCop;
            c.spawner = spawner;
            c.prefabPanel = prefabPanel;
            c.parentConfiguration = parentConfiguration;

            c.Initialize();

            // Unlike ChildPanelBase.Create there is no option to skip this step. The cursor drops
            // by the panel height plus a 2-unit gap, for example from -42 to -102 for a 58-unit
            // panel.
            cursor.y -= c.GetComponent<RectTransform>().rect.height;
            cursor.y -= 2;

            return c;
        }
    }
}
