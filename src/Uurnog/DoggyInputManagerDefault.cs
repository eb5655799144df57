/*
 * Maps the dog player's queries onto the shared player input manager, which is fetched lazily.
 * Horizontal movement reads the Move direction in Hold mode and shapes it through a response
 * curve. The bark, ruff, whine and jump actions are read in Down mode. Rumble is forwarded tagged
 * as the dog mode.
 */
using UnityEngine;
using Rewired;
using DravaVia;

namespace Uurnog
{
	public class DoggyInputManagerDefault : DoggyInputManagerBase
    {
        protected PlayerInputManagerDefault playerInputManager
        {
            get
            {
                if (null == _playerInputManager)
                {
                    _playerInputManager = Octopus.GetManager<PlayerInputManagerDefault>();
                }

                return _playerInputManager;
            }
        }

        private PlayerInputManagerDefault _playerInputManager;

        /// <summary>
        /// A linear curve from (0.2, 0) to (1, 1). Magnitudes below 0.2 evaluate to the first key's
        /// value of 0, which gives a dead zone.
        /// </summary>
        public AnimationCurve axisCurve = AnimationCurve.Linear(0.2f, 0f, 1f, 1f);

		public override float GetHorizontal()
		{
			float axis = playerInputManager.GetDirection(DoggyDirectionalAction.Move, ButtonPressMode.Hold).x;
			// The magnitude is shaped and then the sign is restored. For an axis of -0.6,
			// Evaluate(0.6) is (0.6 - 0.2) / 0.8 = 0.5, and 0.5 * -1 gives -0.5. Mathf.Sign(0) is
			// 1, but Evaluate(0) is 0, so a centred stick still gives 0.
			return axisCurve.Evaluate(Mathf.Abs(axis)) * Mathf.Sign(axis);
		}

		public override bool PressedJump()
		{
			// Uses ButtonPressMode.Down, as do the other three action queries, whereas movement
			// uses Hold.
			return playerInputManager.GetButton(DoggyButtonAction.Jump, ButtonPressMode.Down);
		}

        public override bool PressedWhine()
        {
			return playerInputManager.GetButton(DoggyButtonAction.Whine, ButtonPressMode.Down);
        }

        public override bool PressedRuff()
        {
			return playerInputManager.GetButton(DoggyButtonAction.Ruff, ButtonPressMode.Down);
        }

        public override bool PressedBark()
        {
			return playerInputManager.GetButton(DoggyButtonAction.Bark, ButtonPressMode.Down);
        }

        protected override void OnRumble(float amount, float time)
        {
            // Reached only through the base Rumble gate.
            playerInputManager.Rumble(PlayerMode.Doggy, amount, time);
        }
    }

}
