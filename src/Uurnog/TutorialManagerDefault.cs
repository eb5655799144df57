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
		/// Rows are indexed by the Instruction value cast to int, so row order must match that
		/// enum. Column 1 holds the Axis for directional actions, a gamepad element for the string
		/// row, and null for buttons.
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

		/// <summary>
		/// Setup waits until Rewired reports ready, then runs once. Until then GetInstructions
		/// returns null.
		/// </summary>
		private void Update()
		{
			if (this.initialized)
			{
				return;
			}
			if (!ReInput.isReady)
			{
				return;
			}
			this.settingsManager = Octopus.GetManager<SettingsManager>();
			this.playerInputManager = Octopus.GetManager<PlayerInputManagerDefault>();
			// The subscription is removed in OnDestroy, so reassigning controllers refreshes the
			// prompts only while this object lives.
			this.playerInputManager.onControllersReassigned = (Action)Delegate.Combine(this.playerInputManager.onControllersReassigned, new Action(this.OnTutorialInstructionsChanged));
			this.initialized = true;
		}

		/// <summary>
		/// Returns display names for keyboard keys or "{gamepad:Kind,index}" tokens for joystick.
		/// Keys missing from keycodeTable are skipped, so the list can be empty.
		/// </summary>
		protected override List<string> GetInstructions(TutorialManagerBase.Instruction instruction)
		{
			if (!this.initialized)
			{
				return null;
			}
			SettingsManager.Settings settings = this.settingsManager.settings;
			List<string> list = new List<string>();
			// Throws if the instruction's int value is outside the table's rows.
			object obj = this.actionMap[(int)instruction, 0];
			object obj2 = this.actionMap[(int)instruction, 1];
			Type type = obj.GetType();
			if (type == typeof(HumanButtonAction) || type == typeof(DoggyButtonAction))
			{
				bool flag = type == typeof(HumanButtonAction);
				// The actor's mode picks keyboard or gamepad. A mode that is neither adds nothing.
				if ((flag && this.playerInputManager.humanMode == ControllerMode.Keyboard) || (!flag && this.playerInputManager.doggyMode == ControllerMode.Keyboard))
				{
					KeyCode key;
					if (flag)
					{
						key = settings.humanKeyboardLayout.GetInputButton((HumanButtonAction)obj);
					}
					else
					{
						key = settings.doggyKeyboardLayout.GetInputButton((DoggyButtonAction)obj);
					}
					if (this.playerInputManager.keycodeTable.ContainsKey((int)key))
					{
						list.Add(this.playerInputManager.keycodeTable[(int)key].name);
					}
				}
				if ((flag && this.playerInputManager.humanMode == ControllerMode.Joystick) || (!flag && this.playerInputManager.doggyMode == ControllerMode.Joystick))
				{
					if (flag)
					{
						list.Add("{gamepad:Button," + (int)settings.humanControllerLayout.GetInputButton((HumanButtonAction)obj) + "}");
					}
					else
					{
						list.Add("{gamepad:Button," + (int)settings.doggyControllerLayout.GetInputButton((DoggyButtonAction)obj) + "}");
					}
				}
			}
			if (obj.GetType() == typeof(HumanDirectionalAction) || obj.GetType() == typeof(DoggyDirectionalAction))
			{
				bool flag2 = type == typeof(HumanDirectionalAction);
				if ((flag2 && this.playerInputManager.humanMode == ControllerMode.Keyboard) || (!flag2 && this.playerInputManager.doggyMode == ControllerMode.Keyboard))
				{
					KeyCode key2;
					KeyCode key3;
					KeyCode key4;
					KeyCode key5;
					if (flag2)
					{
						settings.humanKeyboardLayout.GetInputDirectional((HumanDirectionalAction)obj, out key2, out key3, out key4, out key5);
					}
					else
					{
						settings.doggyKeyboardLayout.GetInputDirectional((DoggyDirectionalAction)obj, out key2, out key3, out key4, out key5);
					}
					// Unboxing throws if a directional row's second column is not an Axis.
					TutorialManagerDefault.Axis axis = (TutorialManagerDefault.Axis)obj2;
					bool flag3 = axis == TutorialManagerDefault.Axis.Horizontal || axis == TutorialManagerDefault.Axis.Both;
					bool flag4 = axis == TutorialManagerDefault.Axis.Vertical || axis == TutorialManagerDefault.Axis.Both;
					// Order is key4, key2, key5, key3, with vertical keys first. For Both, up to
					// four names are added in that order.
					if (flag4 && this.playerInputManager.keycodeTable.ContainsKey((int)key4))
					{
						list.Add(this.playerInputManager.keycodeTable[(int)key4].name);
					}
					if (flag3 && this.playerInputManager.keycodeTable.ContainsKey((int)key2))
					{
						list.Add(this.playerInputManager.keycodeTable[(int)key2].name);
					}
					if (flag4 && this.playerInputManager.keycodeTable.ContainsKey((int)key5))
					{
						list.Add(this.playerInputManager.keycodeTable[(int)key5].name);
					}
					if (flag3 && this.playerInputManager.keycodeTable.ContainsKey((int)key3))
					{
						list.Add(this.playerInputManager.keycodeTable[(int)key3].name);
					}
				}
				if ((flag2 && this.playerInputManager.humanMode == ControllerMode.Joystick) || (!flag2 && this.playerInputManager.doggyMode == ControllerMode.Joystick))
				{
					if (flag2)
					{
						list.Add("{gamepad:Directional," + (int)settings.humanControllerLayout.GetInputDirectional((HumanDirectionalAction)obj) + "}");
					}
					else
					{
						list.Add("{gamepad:Directional," + (int)settings.doggyControllerLayout.GetInputDirectional((DoggyDirectionalAction)obj) + "}");
					}
				}
			}
			// Plain string rows read only the human controller mode, even for shared prompts like
			// Escape.
			if (obj.GetType() == typeof(string))
			{
				if (this.playerInputManager.humanMode == ControllerMode.Joystick)
				{
					// With the table as given this yields "{gamepad:Button,1}".
					KeyValuePair<string, int> keyValuePair = (KeyValuePair<string, int>)obj2;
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
					// In keyboard mode the label itself is shown, e.g. "Escape".
					list.Add((string)obj);
				}
			}
			return list;
		}

		private void OnTutorialInstructionsChanged()
		{
			if (this.onTutorialInstructionsChanged != null)
			{
				this.onTutorialInstructionsChanged();
			}
		}

		/// <summary>
		/// If Update never finished setup, nothing was subscribed and playerInputManager is null.
		/// </summary>
		private void OnDestroy()
		{
			if (!this.initialized)
			{
				return;
			}
			// Removal matches the earlier delegate by target and method, so a new Action instance
			// still unsubscribes it.
			this.playerInputManager.onControllersReassigned = (Action)Delegate.Remove(this.playerInputManager.onControllersReassigned, new Action(this.OnTutorialInstructionsChanged));
		}

		private enum Axis
		{
			Horizontal,
			Vertical,
			Both
		}
	}
}
