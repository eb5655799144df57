/*
 * Base for UI controls whose content depends on localization. A refresh request only sets a flag,
 * and the subclass's OnRefresh runs in LateUpdate once LocalizationManager reports it is
 * initialized. The flag starts set, so each control refreshes once on startup. RefreshAll flags
 * every such control under the active scene's root objects.
 */
using DravaVia;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Uurnog
{
    public abstract class LocalizedUIControlBase : MonoBehaviour
    {
        LocalizationManager _localizationManager;
        protected LocalizationManager localizationManager
        {
            get
            {
                if (this._localizationManager == null)
                {
                    this._localizationManager = Octopus.GetManager<LocalizationManager>();
                }
                return this._localizationManager;
            }
        }

        /// <summary>
        /// True until the first OnRefresh, so every control refreshes once without being asked.
        /// </summary>
        bool refresh = true;

        public static void RefreshAll()
        {
            GameObject[] gameObjects = SceneManager.GetActiveScene().GetRootGameObjects();
            foreach (var go in gameObjects)
            {
                // Includes inactive objects; they stay flagged and refresh once they are enabled
                // and LateUpdate runs.
                var localizedObjects = go.GetComponentsInChildren<LocalizedUIControlBase>(true);

                foreach (var localizedObject in localizedObjects)
                {
                    localizedObject.Refresh();
                }
            }
        }

        protected abstract void OnRefresh();

        public void Refresh()
        {
            this.refresh = true;
        }

        void LateUpdate()
        {
            if (this.refresh)
            {
                // While localization is not ready the flag stays set and the check repeats every
                // frame.
                if (this.localizationManager.initialized)
                {
                    this.refresh = false;
                    OnRefresh();
                }
            }
        }
    }
}
