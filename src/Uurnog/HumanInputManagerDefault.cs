/*
 * Maps the human player's queries onto the shared player input manager, which is fetched lazily.
 * Movement reads the Move direction in Hold mode and shapes each axis separately through one
 * response curve. One-shot actions use Down mode, while walking slow and the cheat use Hold. A
 * backpack press resolves to a direction only when exactly one axis is non-zero. Rumble is
 * forwarded tagged as the human mode.
 */
using UnityEngine;
using Rewired;
using DravaVia;

namespace Uurnog
{
	public class HumanInputManagerDefault : HumanInputManagerBase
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
        /// Linear from (0.2, 0) to (1, 1). Magnitudes under 0.2 evaluate to 0, and the full range
        /// is reached at 1.
        /// </summary>
        public AnimationCurve axisCurve = AnimationCurve.Linear(0.2f, 0f, 1f, 1f);

		public override float GetHorizontal()
		{
			float axis = playerInputManager.GetDirection(HumanDirectionalAction.Move, ButtonPressMode.Hold).x;
			// For x = 0.1, Evaluate gives 0 because 0.1 lies below the first key. For x = -1,
			// Evaluate(1) * -1 gives -1.
			return axisCurve.Evaluate(Mathf.Abs(axis)) * Mathf.Sign(axis);
		}

        public override float GetVertical()
        {
			float axis = playerInputManager.GetDirection(HumanDirectionalAction.Move, ButtonPressMode.Hold).y;
			// Shaped independently of horizontal, so a stick at (0.6, 0.6) gives (0.5, 0.5) rather
			// than a normalized vector.
			return axisCurve.Evaluate(Mathf.Abs(axis)) * Mathf.Sign(axis);
        }

        public override bool PressedJump()
		{
			return playerInputManager.GetButton(HumanButtonAction.Jump, ButtonPressMode.Down);
		}

		public override bool PressedPickup()
		{
			return playerInputManager.GetButton(HumanButtonAction.PickUp, ButtonPressMode.Down);
		}

		public override bool PressedPutdown()
		{
			return playerInputManager.GetButton(HumanButtonAction.PutDown, ButtonPressMode.Down);
		}

		public override bool PressedThrow()
		{
			return playerInputManager.GetButton(HumanButtonAction.Throw, ButtonPressMode.Down);
		}

		public override bool PressedUse()
		{
			return playerInputManager.GetButton(HumanButtonAction.Use, ButtonPressMode.Down);
		}

		public override bool PressedDoor()
		{
			return playerInputManager.GetButton(HumanButtonAction.Door, ButtonPressMode.Down);
		}

		public override bool IsWalkingSlow()
		{
			// Hold mode is used here, so this reports true across frames, unlike the Down-mode
			// action queries above it.
			return playerInputManager.GetButton(HumanButtonAction.WalkSlow, ButtonPressMode.Hold);
		}

		public override bool IsHoldingCheat()
		{
			return playerInputManager.GetButton(HumanButtonAction.Cheat, ButtonPressMode.Hold);
		}

        public override ProgressManager.BackpackDirection PressedBackpack()
        {
            // Read in Down mode, so this is a press query rather than a continuous direction.
            Vector2 direction = playerInputManager.GetDirection(HumanDirectionalAction.Backpack, ButtonPressMode.Down);

			// Diagonals fall through to None. For example, (1, 0) gives Right, (0, -1) gives Down,
			// and (1, 1) and (0, 0) both give None.
			if (direction.x != 0f && direction.y == 0f)
            {
				return direction.x < 0 ? ProgressManager.BackpackDirection.Left : ProgressManager.BackpackDirection.Right;
            }
			else if (direction.x == 0f && direction.y != 0f)
            {
				// Negative y maps to Down and positive y maps to Up.
				return direction.y < 0 ? ProgressManager.BackpackDirection.Down : ProgressManager.BackpackDirection.Up;
			}

			return ProgressManager.BackpackDirection.None;
        }

        public override bool JointBackpackMode()
		{
			// Also false in this override, so this input source never reports joint backpack mode
			// or the toggle.
			return false;
		}

		public override bool PressedToggleBackpack()
		{
			return false;
		}

        protected override void OnRumble(float amount, float time)
        {
            // Reached only after the base Rumble gate passes.
            playerInputManager.Rumble(PlayerMode.Human, amount, time);
        }
    }

}
