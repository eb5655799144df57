/*
 * Abstract base for the human player's input, where every query returns 0, false or
 * BackpackDirection.None until a subclass overrides it. Rumble only forwards to the OnRumble hook
 * when a mode manager and a settings manager exist, no cutscene name is set and the vibration
 * setting is not 0. Both managers are fetched lazily and cached once a lookup succeeds.
 */
using UnityEngine;
using DravaVia;

namespace Uurnog
{
    public abstract class HumanInputManagerBase : OctopusManagerBase
    {
        /// <summary>
        /// A null lookup is not cached, so it is retried on the next access.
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

		/// <summary>
		/// Has an empty body with no base.OnAwake call, so the inherited OnAwake does not run for
		/// this type or for subclasses that keep this override.
		/// </summary>
		public override void OnAwake()
		{
		}

		public virtual float GetHorizontal()
		{
			return 0f;
		}

		public virtual float GetVertical()
		{
			return 0f;
		}

		public virtual bool PressedJump()
		{
			return false;
		}

		public virtual bool PressedPickup()
		{
			return false;
		}

		public virtual bool PressedPutdown()
		{
			return false;
		}

		public virtual bool PressedThrow()
		{
			return false;
		}

		public virtual bool PressedUse()
		{
			return false;
		}

		public virtual bool PressedDoor()
		{
			return false;
		}

		public virtual bool IsWalkingSlow()
		{
			return false;
		}

		public virtual bool IsHoldingCheat()
		{
			return false;
		}

		/// <summary>
		/// The base always reports None. Subclasses return one of the four directions or None.
		/// </summary>
		public virtual ProgressManager.BackpackDirection PressedBackpack()
        {
			return ProgressManager.BackpackDirection.None;
        }

		public virtual bool JointBackpackMode()
        {
			return false;
        }

		public virtual bool PressedToggleBackpack()
        {
			return false;
        }

		/// <summary>
		/// Each null check comes before the member access that would dereference it: modeManager
		/// before GetCutscene, and settingsManager before settings.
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

		protected virtual void OnRumble(float amount, float time) { }

	}
}
