/*
 * Builds and tears down the spawner settings dialog. Activate stores the spawner, takes its
 * configuration, positions the dialog at the spawner and calls RecreatePanels. RecreatePanels
 * destroys the old panels and lays out new ones by recursing through the configuration tree with
 * one shared cursor, which moves down as panels are added and right for each child level. Every
 * panel created goes into one list so DestroyPanels can remove them all. OnOK and Deactivate close
 * the dialog and leave the builder's exclusive mode.
 */
using System.Collections.Generic;
using DravaVia;
using Toolbox;
using UnityEngine;

namespace Uurnog
{
    /// <summary>
    /// Spawner settings dialog. It edits a copy of the spawner's configuration: each
    /// configuration in the tree gets a prefab panel, one parameter panel for every setting its
    /// cop names, and rows for its children. OK writes the copy back to the spawner; Escape
    /// throws it away.
    /// </summary>
    public class SpawnerEditor : MonoBehaviour
    {
        /// <summary>
        /// Set on the first Activate so the BuilderManager lookup runs once. Deactivate uses that
        /// manager, so Activate must come first.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// The vertical gap below each panel and the horizontal gap after a child row;
        /// PrefabPanel.Create reads it too.
        /// </summary>
        public const float panelSpacing = 2f;
        private BuilderManager builderManager;
        private Spawner spawner;
        private Configuration editedConfiguration;
        /// <summary>
        /// Every panel made since the last DestroyPanels, in creation order.
        /// </summary>
        private List<SpawnerPanelBase> panels = new List<SpawnerPanelBase>();

        [Header("Panels")]
        public PrefabPanel prefabPanelPrefab;
        public SpawnerIntPanel intPanelPrefab;
        public SpawnerFloatPanel floatPanelPrefab;
        public SpawnerStringPanel stringPanelPrefab;
        public SpawnerBoolPanel boolPanelPrefab;
        public ChildPanel childPanelPrefab;
        public AddChildPanel addChildPanelPrefab;

        public void Activate(Spawner spawner)
        {
            if (!initialized)
            {
                builderManager = Octopus.GetManager<BuilderManager>();
                initialized = true;
            }

            this.spawner = spawner;
            // Edits go to this configuration until OnOK hands it back to the spawner.
            editedConfiguration = spawner.GetConfiguration(true);

            gameObject.SetActive(true);
            TransformTools.SetPositionXY(transform, spawner.transform.position);

            RecreatePanels();
        }

        /// <summary>
        /// Panels hold fixed child indices and parameter lists, so every change to a child list
        /// or a prefab rebuilds all of them from the edited copy.
        /// </summary>
        public void RecreatePanels()
        {
            DestroyPanels();

            // Layout starts 16 units in from the left at y 0. Each prefab panel lowers y by its
            // height plus panelSpacing.
            Vector2 cursor = new Vector2(16f, 0f);
            CreatePanels(editedConfiguration, null, ref cursor);
        }

        private void CreatePanels(Configuration configuration, Configuration parentConfiguration, ref Vector2 cursor)
        {
            // Each configuration opens with its prefab panel, which is then passed to every
            // parameter and child panel below it.
            PrefabPanel prefabPanel = PrefabPanel.Create(prefabPanelPrefab, this, configuration, parentConfiguration, ref cursor);
            panels.Add(prefabPanel);

            // An unknown prefab ID has no rules to edit by; only a new prefab can be picked.
            if (configuration.spawnableInfo == null)
            {
                return;
            }

            // The order of the calls below sets the top-to-bottom order of the panels, since each
            // one gets the same cursor by ref.
            ConfigurationCopBase cop = configuration.spawnableInfo.configurationCop;
            // The cop supplies this prefab's label for each setting and its child limit.
            ConfigurationCopBase.ParameterInfo info = cop.GetParameterInfo();

            // An empty label marks a setting the type does not use.
            CreateParameterPanel(SpawnerParameterPanelBase.TargetParameter.Price, info.price, intPanelPrefab, configuration, cop, prefabPanel, parentConfiguration, ref cursor);
            CreateParameterPanel(SpawnerParameterPanelBase.TargetParameter.Spikes, info.spikes, boolPanelPrefab, configuration, cop, prefabPanel, parentConfiguration, ref cursor);
            CreateParameterPanel(SpawnerParameterPanelBase.TargetParameter.Variation, info.variation, intPanelPrefab, configuration, cop, prefabPanel, parentConfiguration, ref cursor);
            CreateParameterPanel(SpawnerParameterPanelBase.TargetParameter.Direction, info.direction, intPanelPrefab, configuration, cop, prefabPanel, parentConfiguration, ref cursor);
            CreateParameterPanel(SpawnerParameterPanelBase.TargetParameter.Rotation, info.rotation, intPanelPrefab, configuration, cop, prefabPanel, parentConfiguration, ref cursor);
            CreateParameterPanel(SpawnerParameterPanelBase.TargetParameter.FloatA, info.floatA, floatPanelPrefab, configuration, cop, prefabPanel, parentConfiguration, ref cursor);
            CreateParameterPanel(SpawnerParameterPanelBase.TargetParameter.FloatB, info.floatB, floatPanelPrefab, configuration, cop, prefabPanel, parentConfiguration, ref cursor);
            CreateParameterPanel(SpawnerParameterPanelBase.TargetParameter.FloatC, info.floatC, floatPanelPrefab, configuration, cop, prefabPanel, parentConfiguration, ref cursor);
            CreateParameterPanel(SpawnerParameterPanelBase.TargetParameter.FloatD, info.floatD, floatPanelPrefab, configuration, cop, prefabPanel, parentConfiguration, ref cursor);
            CreateParameterPanel(SpawnerParameterPanelBase.TargetParameter.StringA, info.stringA, stringPanelPrefab, configuration, cop, prefabPanel, parentConfiguration, ref cursor);
            CreateParameterPanel(SpawnerParameterPanelBase.TargetParameter.SpawnCutscene, info.spawnCutscene, stringPanelPrefab, configuration, cop, prefabPanel, parentConfiguration, ref cursor);
            CreateParameterPanel(SpawnerParameterPanelBase.TargetParameter.OnlyDuringCutscene, info.onlyDuringCutscene, boolPanelPrefab, configuration, cop, prefabPanel, parentConfiguration, ref cursor);
            CreateParameterPanel(SpawnerParameterPanelBase.TargetParameter.Preview, info.preview, boolPanelPrefab, configuration, cop, prefabPanel, parentConfiguration, ref cursor);

            // A prefab with no child slots gets neither child rows nor an add button, even if the
            // configuration still holds children.
            if (info.maxChildren <= 0)
            {
                return;
            }

            for (int i = 0; i < configuration.children.Count; i++)
            {
                // The child's row of buttons sits at the left without moving the cursor; the
                // child's own panels are laid out beside it, indented by the row's width.
                ChildPanelBase childPanel = ChildPanelBase.Create(childPanelPrefab, this, configuration, prefabPanel, info.maxChildren, i, ref cursor, false);
                panels.Add(childPanel);

                // Worked example: a row 40 wide gives an indent of 42, so with the root at x 16
                // the child's panels start at x 58.
                float indent = childPanel.GetComponent<RectTransform>().rect.width + panelSpacing;
                cursor.x += indent;
                CreatePanels(configuration.children[i], configuration, ref cursor);
                // Undoing the indent returns x to this level before the next child, while y keeps
                // the depth the child's panels reached, so the next row starts below them.
                cursor.x -= indent;
            }

            // Shown only while there is room. With maxChildren 3 and two children, the add panel
            // takes index 2; with three children, none is made.
            if (configuration.children.Count < info.maxChildren)
            {
                panels.Add(ChildPanelBase.Create(addChildPanelPrefab, this, configuration, prefabPanel, info.maxChildren, configuration.children.Count, ref cursor, true));
            }
        }

        private void CreateParameterPanel
        (
            SpawnerParameterPanelBase.TargetParameter targetParameter,
            string title,
            SpawnerParameterPanelBase prefab,
            Configuration configuration,
            ConfigurationCopBase configurationCop,
            PrefabPanel prefabPanel,
            Configuration parentConfiguration,
            ref Vector2 cursor
        )
        {
            // Null titles are skipped as well as empty ones.
            if (string.IsNullOrEmpty(title))
            {
                return;
            }

            panels.Add(SpawnerParameterPanelBase.Create(spawner, targetParameter, title, prefab, configuration, configurationCop, this, prefabPanel, parentConfiguration, ref cursor));
        }

        /// <summary>
        /// Unity calls Update only while the dialog's object is active and enabled, so Escape is
        /// read only while the dialog is open.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape closes without writing back, throwing away every edit.
                Deactivate();
            }
        }

        public void OnOK()
        {
            // The edited configuration is handed over before the panels are destroyed.
            spawner.SetConfiguration(editedConfiguration, false);

            Deactivate();
        }

        public void Deactivate()
        {
            DestroyPanels();

            // Hands control back to the builder; OK and Escape both close through here.
            builderManager.ExitExclusiveMode(null);
            gameObject.SetActive(false);
        }

        private void DestroyPanels()
        {
            for (int i = 0; i < panels.Count; i++)
            {
                // Unity's Destroy takes effect at the end of the frame, so the old panels,
                // including one whose button started a rebuild, stay valid until then. The list is
                // cleared at once so new panels are not mixed with the old.
                Destroy(panels[i].gameObject);
            }
            panels.Clear();
        }
    }
}
