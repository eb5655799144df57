/*
 * Abstract base for the dog player's input, where every query returns 0 or false until a subclass
 * overrides it. Rumble requests pass through a gate, and only requests that clear it reach the
 * overridable OnRumble hook. The mode and settings managers are looked up lazily and cached.
 */
using UnityEngine;

using DravaVia;

namespace Uurnog
{
	public abstract class DoggyInputManagerBase : OctopusManagerBase
    {
        /// <summary>
        /// Looked up on first access rather than in OnAwake, and looked up again on each access for
        /// as long as the lookup yields null.
        /// </summary>
        protected ModeManager modeManager
        {
            get
            {
                if (null == _modeManager)
                {
                    _modeManager = Octopus.GetManager<ModeManager>();
                }

                return _modeManager;
            }
        }

        private ModeManager _modeManager;

        protected SettingsManager settingsManager
        {
            get
            {
                if (null == _settingsManager)
                {
                    _settingsManager = Octopus.GetManager<SettingsManager>();
                }

                return _settingsManager;
            }
        }

        private SettingsManager _settingsManager;

		public virtual float GetHorizontal()
		{
			return 0f;
		}

		public virtual bool PressedJump()
		{
			return false;
		}

		public virtual bool PressedWhine()
		{
			return false;
		}

		public virtual bool PressedRuff()
		{
			return false;
		}

		public virtual bool PressedBark()
		{
			return false;
		}

		protected virtual void OnRumble(float amount, float time) { }

		/// <summary>
		/// The checks run in order. A missing mode manager, a non-empty cutscene name, a missing
		/// settings manager or a vibration setting of 0 each return early, so OnRumble only sees
		/// requests that pass all four.
		/// </summary>
		public void Rumble(float amount, float time)
        {
            if (null == modeManager)
            {
                return;
            }

            if (false == string.IsNullOrEmpty(modeManager.GetCutscene()))
            {
                return;
            }

            if (null == settingsManager)
            {
                return;
            }

            if (0 == settingsManager.settings.controllerVibration)
            {
                return;
            }

            OnRumble(amount, time);
		}
	}
}
