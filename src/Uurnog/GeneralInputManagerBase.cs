/*
 * Abstract base for menu and navigation input. Each query is virtual and returns false until a
 * subclass overrides it, so a subclass that overrides nothing reports no input.
 */
using UnityEngine;
using DravaVia;

namespace Uurnog
{
	public abstract class GeneralInputManagerBase : OctopusManagerBase
    {
		public virtual bool PressedMenu()
        {
			return false;
        }

		public virtual bool PressedCancel()
        {
			return false;
        }

		public virtual bool PressedLeft()
        {
			return false;
        }

		public virtual bool PressedRight()
        {
			return false;
        }

		public virtual bool PressedUp()
        {
			return false;
        }

		public virtual bool PressedDown()
        {
			return false;
        }

		public virtual bool PressedSubmit()
        {
			return false;
        }

		/// <summary>
		/// The only query here that asks about holding rather than pressing.
		/// </summary>
		public virtual bool HoldingSubmit()
		{
			return false;
		}
	}
}
