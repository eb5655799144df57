using DravaVia;
using UnityEngine;

namespace Uurnog {
    /// <summary>
    /// Base for objects that can be placed in the level. Each instance is paired with an indicator
    /// object that lives and dies with it.
    /// </summary>
    public abstract class BuildObjectBase : MonoBehaviour {
        public BuildObjectIndicator indicator {
            get;
            private set;
        }

        /// <summary>
        /// Attaches this instance to an indicator. This method
        /// should be called exactly once on every instance
        /// when the instance is created during runtime (not serialized).
        /// </summary>
        protected static void AttachIndicator(BuildObjectBase instance) {
            // The indicator is created from the builder manager's prefab and placed at the
            // instance's position.
            BuildObjectIndicator indicatorPrefab = Octopus.GetManager<BuilderManager>().indicatorPrefab;
            BuildObjectIndicator newIndicator = Instantiate(indicatorPrefab);
            newIndicator.name = instance.name + " (Indicator)";
            newIndicator.transform.position = instance.transform.position;

            // Both links are set before the parent is assigned and before Initialize runs, so
            // those steps can rely on them.
            instance.indicator = newIndicator;
            newIndicator.target = instance;
            instance.SetIndicatorParent();
            newIndicator.Initialize();
        }

        public abstract void OnEnterPlayMode(
            bool isLoadingProgress,
            bool isPreviewMode,
            string cutscene,
            ModeManager.CameraMode cameraMode);

        public abstract void OnEnterBuildMode();

        /// <summary>
        /// The indicator is destroyed first, so it does not outlive its target. 'indicator' must
        /// already be set when this runs.
        /// </summary>
        public void Remove() {
            Destroy(indicator.gameObject);
            Destroy(gameObject);
        }

        public abstract void SetIndicatorParent();
    }
}
