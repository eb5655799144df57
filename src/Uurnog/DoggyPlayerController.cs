/*
 * Drives a Doggy from the shared input manager after a short delay: speed and jump are read in
 * fixed steps, barks every frame. Both references stay null until Initialize runs, so it has to be
 * called before the delay ends.
 */
using UnityEngine;
using DravaVia;

namespace Uurnog
{
	/// <summary>
	/// Controls the player's Doggy character if enabled.
	/// </summary>
	public class DoggyPlayerController : MonoBehaviour
	{
		private Doggy doggy;

		private DoggyInputManagerBase doggyInputManager;

		/// <summary>
		/// Fixed steps left before input is read. It is reset on every enable, so re-enabling
		/// repeats the delay.
		/// </summary>
		private int enableControlsCountdown;

		public int enableControlsDelay = 3;

		public void Initialize()
		{
			doggy = GetComponent<Doggy>();
			doggyInputManager = Octopus.GetManager<DoggyInputManagerBase>();
		}

		private void OnEnable()
		{
			enableControlsCountdown = enableControlsDelay;
		}

		private void FixedUpdate()
		{
			// With the default delay of 3, three fixed steps only count down (3, 2, 1 to 0) and
			// input is first read on the fourth.
			if (enableControlsCountdown > 0)
			{
				enableControlsCountdown = Mathf.Max(enableControlsCountdown - 1, 0);
				return;
			}
			doggy.SetSpeed(doggyInputManager.GetHorizontal());
			if (doggyInputManager.PressedJump())
			{
				doggy.Jump();
			}
		}

		private void Update()
		{
			// Only FixedUpdate lowers the countdown, so barks wait for the same fixed steps.
			if (enableControlsCountdown > 0)
			{
				return;
			}
			// The checks are independent, so several bark types can fire in one frame.
			if (doggyInputManager.PressedWhine())
			{
				doggy.Bark(Doggy.BarkType.Whine);
			}
			if (doggyInputManager.PressedRuff())
			{
				doggy.Bark(Doggy.BarkType.Ruff);
			}
			if (doggyInputManager.PressedBark())
			{
				doggy.Bark(Doggy.BarkType.Bark);
			}
		}
	}
}
