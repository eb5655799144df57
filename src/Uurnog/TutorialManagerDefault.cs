/*
 * Builds, for each tutorial instruction, the list of input labels a player should press: key names
 * when that character uses the keyboard, or "{gamepad:...}" tokens when it uses a joystick. Setup
 * waits in Update until Rewired is ready, then caches the settings and player input managers and
 * subscribes to controller reassignment. That subscription turns a reassignment into
 * onTutorialInstructionsChanged, so listeners can ask GetInstructions again. OnDestroy removes the
 * subscription.
 */
using System;
using System.Collections.Generic;
using DravaVia;
using Rewired;
using UnityEngine;

namespace Uurnog
{
	public class TutorialManagerDefault : TutorialManagerBase
	{
		private bool initialized;

		private SettingsManager settingsManager;

		private PlayerInputManagerDefault playerInputManager;

		/// <summary>
		/// Rows are indexed by the Instruction's integer value, so row order must follow that enum;
		/// an out-of-range value throws. Column 1 holds an Axis for directional rows, a
		/// KeyValuePair gamepad token for the string row and null for buttons.
		/// </summary>
		public object[,] actionMap = new object[,]
		{
			{
				HumanDirectionalAction.Move,
				TutorialManagerDefault.Axis.Horizontal
			},
			{
				HumanButtonAction.Jump,
				null
			},
			{
				HumanButtonAction.PickUp,
				null
			},
			{
				HumanButtonAction.PutDown,
				null
			},
			{
				HumanButtonAction.Throw,
				null
			},
			{
				HumanButtonAction.Use,
				null
			},
			{
				HumanButtonAction.Door,
				null
			},
			{
				HumanDirectionalAction.Backpack,
				TutorialManagerDefault.Axis.Both
			},
			{
				"Escape",
				new KeyValuePair<string, int>("Button", 1)
			},
			{
				HumanDirectionalAction.Move,
				TutorialManagerDefault.Axis.Vertical
			},
			{
				DoggyButtonAction.Jump,
				null
			},
			{
				DoggyButtonAction.Bark,
				null
			},
			{
				DoggyButtonAction.Ruff,
				null
			},
			{
				DoggyButtonAction.Whine,
				null
			}
		};

		private void Update()
		{
			// Once setup has run, Update does nothing more.
			if (this.initialized)
			{
				return;
			}
			// Until Rewired reports ready, setup is retried on the next frame.
			if (!ReInput.isReady)
			{
				return;
			}
			this.settingsManager = Octopus.GetManager<SettingsManager>();
			this.playerInputManager = Octopus.GetManager<PlayerInputManagerDefault>();
			this.playerInputManager.onControllersReassigned = (Action)Delegate.Combine(this.playerInputManager.onControllersReassigned, new Action(this.OnTutorialInstructionsChanged));
			this.initialized = true;
		}

		protected override List<string> GetInstructions(TutorialManagerBase.Instruction instruction)
		{
			// Callers must handle null, which they get until Update has completed setup.
			if (!this.initialized)
			{
				return null;
			}
			SettingsManager.Settings settings = this.settingsManager.settings;
			List<string> list = new List<string>();
			object action = this.actionMap[(int)instruction, 0];
			object actionDetail = this.actionMap[(int)instruction, 1];
			// The action's runtime type picks one of the three blocks below; only one can match,
			// and any other type yields an empty list.
			Type type = action.GetType();
			if (type == typeof(HumanButtonAction) || type == typeof(DoggyButtonAction))
			{
				bool isHuman = type == typeof(HumanButtonAction);
				// Keys missing from keycodeTable are skipped, so the keyboard case can return an
				// empty list.
				if ((isHuman && this.playerInputManager.humanMode == ControllerMode.Keyboard) || (!isHuman && this.playerInputManager.doggyMode == ControllerMode.Keyboard))
				{
					KeyCode key;
					if (isHuman)
					{
						key = settings.humanKeyboardLayout.GetInputButton((HumanButtonAction)action);
					}
					else
					{
						key = settings.doggyKeyboardLayout.GetInputButton((DoggyButtonAction)action);
					}
					if (this.playerInputManager.keycodeTable.ContainsKey((int)key))
					{
						list.Add(this.playerInputManager.keycodeTable[(int)key].name);
					}
				}
				// Example: a controller button whose value is 3 adds "{gamepad:Button,3}". A mode
				// that is neither Keyboard nor Joystick adds nothing.
				if ((isHuman && this.playerInputManager.humanMode == ControllerMode.Joystick) || (!isHuman && this.playerInputManager.doggyMode == ControllerMode.Joystick))
				{
					if (isHuman)
					{
						list.Add("{gamepad:Button," + (int)settings.humanControllerLayout.GetInputButton((HumanButtonAction)action) + "}");
					}
					else
					{
						list.Add("{gamepad:Button," + (int)settings.doggyControllerLayout.GetInputButton((DoggyButtonAction)action) + "}");
					}
				}
			}
			if (action.GetType() == typeof(HumanDirectionalAction) || action.GetType() == typeof(DoggyDirectionalAction))
			{
				bool isHuman = type == typeof(HumanDirectionalAction);
				if ((isHuman && this.playerInputManager.humanMode == ControllerMode.Keyboard) || (!isHuman && this.playerInputManager.doggyMode == ControllerMode.Keyboard))
				{
					KeyCode left;
					KeyCode right;
					KeyCode up;
					KeyCode down;
					if (isHuman)
					{
						settings.humanKeyboardLayout.GetInputDirectional((HumanDirectionalAction)action, out left, out right, out up, out down);
					}
					else
					{
						settings.doggyKeyboardLayout.GetInputDirectional((DoggyDirectionalAction)action, out left, out right, out up, out down);
					}
					// Directional rows must carry an Axis in column 1, or this unboxing throws.
					TutorialManagerDefault.Axis axis = (TutorialManagerDefault.Axis)actionDetail;
					bool showHorizontal = axis == TutorialManagerDefault.Axis.Horizontal || axis == TutorialManagerDefault.Axis.Both;
					bool showVertical = axis == TutorialManagerDefault.Axis.Vertical || axis == TutorialManagerDefault.Axis.Both;
					// Order is up, left, down, right, with vertical keys first. For Both, up to
					// four names are added in that order.
					if (showVertical && this.playerInputManager.keycodeTable.ContainsKey((int)up))
					{
						list.Add(this.playerInputManager.keycodeTable[(int)up].name);
					}
					if (showHorizontal && this.playerInputManager.keycodeTable.ContainsKey((int)left))
					{
						list.Add(this.playerInputManager.keycodeTable[(int)left].name);
					}
					if (showVertical && this.playerInputManager.keycodeTable.ContainsKey((int)down))
					{
						list.Add(this.playerInputManager.keycodeTable[(int)down].name);
					}
					if (showHorizontal && this.playerInputManager.keycodeTable.ContainsKey((int)right))
					{
						list.Add(this.playerInputManager.keycodeTable[(int)right].name);
					}
				}
				// The gamepad token covers the whole direction control, whatever the Axis.
				if ((isHuman && this.playerInputManager.humanMode == ControllerMode.Joystick) || (!isHuman && this.playerInputManager.doggyMode == ControllerMode.Joystick))
				{
					if (isHuman)
					{
						list.Add("{gamepad:Directional," + (int)settings.humanControllerLayout.GetInputDirectional((HumanDirectionalAction)action) + "}");
					}
					else
					{
						list.Add("{gamepad:Directional," + (int)settings.doggyControllerLayout.GetInputDirectional((DoggyDirectionalAction)action) + "}");
					}
				}
			}
			// Only humanMode is checked here. The Escape row in joystick mode gives
			// "{gamepad:Button,1}"; otherwise the literal "Escape" is shown.
			if (action.GetType() == typeof(string))
			{
				if (this.playerInputManager.humanMode == ControllerMode.Joystick)
				{
					KeyValuePair<string, int> keyValuePair = (KeyValuePair<string, int>)actionDetail;
					list.Add(string.Concat(new object[]
					{
						"{gamepad:",
						keyValuePair.Key,
						",",
						keyValuePair.Value,
						"}"
					}));
				}
				else
				{
					list.Add((string)action);
				}
			}
			return list;
		}

		private void OnTutorialInstructionsChanged()
		{
			// No event is raised when nothing has subscribed.
			if (this.onTutorialInstructionsChanged != null)
			{
				this.onTutorialInstructionsChanged();
			}
		}

		private void OnDestroy()
		{
			// Before setup, playerInputManager is still null and there is no subscription to
			// remove.
			if (!this.initialized)
			{
				return;
			}
			// A new delegate with the same target and method matches the one added in Update, so
			// Delegate.Remove takes it off.
			this.playerInputManager.onControllersReassigned = (Action)Delegate.Remove(this.playerInputManager.onControllersReassigned, new Action(this.OnTutorialInstructionsChanged));
		}

		/// <summary>
		/// Chooses which keyboard keys of a directional action are listed.
		/// </summary>
		private enum Axis
		{
			Horizontal,
			Vertical,
			Both
		}
	}
}
