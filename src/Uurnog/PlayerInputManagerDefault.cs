/*
 * Reads keyboard and gamepad input for two players, human and doggy, and answers button and
 * direction queries according to the controller and keyboard layouts in the settings. Setup waits
 * until Rewired is ready and then runs once in Update. It hooks PreUpdate into the first update
 * stage and PostFixedUpdate into the last fixed-update stage, gives every joystick to a shared
 * all-gamepads Rewired player, and subscribes to connect and disconnect events.
 * ReassignControllers filters joysticks by template and hands them to the two players. Press and
 * release events from the all-gamepads player drive the customization callbacks, including
 * two-button combo detection.
 */
using System.Collections.Generic;
using System.Linq;
using DravaVia;
using UnityEngine;
using Rewired;
using Gadgets;
using System;

namespace Uurnog
{
	public class PlayerInputManagerDefault : OctopusManagerBase
	{
		// out
		public Action<KeyCode> onKeyDown;
		/// <summary>
		/// Raised at the end of every ReassignControllers call, including the calls made on each
		/// controller connect and disconnect.
		/// </summary>
		public Action onControllersReassigned;
		
		// editor settings
		public int humanRewiredID;
		/// <summary>
		/// Rewired player ids looked up once during setup; changing them afterwards has no effect.
		/// </summary>
		public int doggyRewiredID = 1;
		/// <summary>
		/// This player receives every joystick, whether or not it is compatible or assigned, and is
		/// used only for the customization press and release events.
		/// </summary>
		public int allGamepadsID = 2;
		/// <summary>
		/// Every element must be a Rewired HardwareJoystickTemplateMap, because ReassignControllers
		/// casts each one in its foreach.
		/// </summary>
		public UnityEngine.ScriptableObject[] compatibleTemplates;
		/// <summary>
		/// Receives the largest button or combo matched by the most recent presses; see
		/// OnButtonJustPressed.
		/// </summary>
		public Action<JoystickButton> onCustomizeGamepadButtonDown;
		/// <summary>
		/// Raised when releasing a known button leaves heldButtons empty.
		/// </summary>
		public Action onCustomizeLastGamepadButtonUp;
		public Action<JoystickDirectional> onCustomizeGamepadAnyDirectionalDown;

		// privates
		private UpdateManager updateManager;
		private Rewired.InputManager_Base rewiredManager;
		private SettingsManager settingsManager;
		private Rewired.Player humanRewiredPlayer;
		private Rewired.Player doggyRewiredPlayer;
		private Rewired.Player allGamepadsPlayer;
		private Dictionary<string, JoystickButton> _rewiredActionsToPlayerInputButtons;
		private Dictionary<string, JoystickDirectional> _rewiredActionsToPlayerInputDirectionals;
		/// <summary>
		/// Holds the same KeyInfo objects as keycodeTable's values, so flags written through either
		/// one are seen through the other.
		/// </summary>
		private KeyInfo[] keyInfos;

		// publics
		public bool initialized { get; private set; }
		/// <summary>
		/// Disabled means GetButton and GetDirection return false and zero for that player.
		/// </summary>
		public ControllerMode humanMode { get; private set; }
		public ControllerMode doggyMode { get; private set; }

		/// <summary>
		/// Pairs of button and seconds left before the entry expires, in press order with the
		/// newest last; combo matching reads from the end.
		/// </summary>
		private List<KeyValuePair<JoystickButton, float>> heldButtons = new List<KeyValuePair<JoystickButton, float>>();
		/// <summary>
		/// Seconds a pressed button stays in heldButtons when no release event arrives; Update
		/// counts it down.
		/// </summary>
		public float heldButtonTimeout = 3f;

		/// <summary>
		/// Rebuilt on each ReassignControllers; its order sets which joystick each settings index
		/// refers to.
		/// </summary>
		private List<Joystick> compatibleJoysticks = new List<Joystick>();

	#region rewired stuff

		/// <summary>
		/// Indexed by JoystickButton value. Rows with two actions are combo buttons: GetButton
		/// accepts either action, while customization needs both held.
		/// </summary>
		public readonly string[][] playerInputButtonsToRewiredActions = new string[][] {
			null,
			new string[]{ "Start" }, new string[]{ "Select" },
			new string[]{ "Left Stick Left" }, new string[]{ "Left Stick Right" }, new string[]{ "Left Stick Up" }, new string[]{ "Left Stick Down" },
			new string[]{ "Right Stick Left" }, new string[]{ "Right Stick Right" }, new string[]{ "Right Stick Up" }, new string[]{ "Right Stick Down" },
			new string[]{ "Left Trigger" }, new string[]{ "Left Shoulder" }, new string[]{ "Left Trigger", "Left Shoulder" }, new string[]{ "Right Trigger" }, new string[]{ "Right Shoulder" }, new string[]{ "Right Trigger", "Right Shoulder" },
			new string[]{ "Left Stick Button" }, new string[]{ "Right Stick Button" },
			new string[]{ "D Pad Left" }, new string[]{ "D Pad Right" }, new string[]{ "D Pad Up" }, new string[]{ "D Pad Down" },
			new string[]{ "Face Left" }, new string[]{ "Face Right" }, new string[]{ "Face Up" }, new string[]{ "Face Down" },
		};

		/// <summary>
		/// -1 marks the value as not yet computed.
		/// </summary>
		private int _comboButtonMaxLength = -1;

		/// <summary>
		/// Longest row in the button table, computed on first use; with the rows shown it is 2, so
		/// combo matching tries pairs before single buttons.
		/// </summary>
		private int comboButtonMaxLength {
			get {
				if (_comboButtonMaxLength == -1) {
					foreach(var s in playerInputButtonsToRewiredActions) {
						if (s != null) {
							_comboButtonMaxLength = Mathf.Max(_comboButtonMaxLength, s.Length);
						}
					}
				}
				return _comboButtonMaxLength;
			}
		}

		/// <summary>
		/// Each row is ordered X axis, Y axis, left, right, up, down; GetDirection reads the
		/// actions by those positions, 0 through 5.
		/// </summary>
		public readonly string[][] playerInputDirectionalsToRewiredActions = new string[][] {
			null,
			new string[]{ "Left Stick X", "Left Stick Y", "Left Stick Left", "Left Stick Right", "Left Stick Up", "Left Stick Down" },
			new string[]{ "Right Stick X", "Right Stick Y", "Right Stick Left", "Right Stick Right", "Right Stick Up", "Right Stick Down" },
			new string[]{ "D Pad X", "D Pad Y", "D Pad Left", "D Pad Right", "D Pad Up", "D Pad Down" },
			new string[]{ "Face X", "Face Y", "Face Left", "Face Right", "Face Up", "Face Down" },
		};

		/// <summary>
		/// Maps only single-action rows, so "Left Trigger" resolves to its own row and never to the
		/// combo row that also lists it. Add throws if two single-action rows share a name.
		/// </summary>
		private Dictionary<string, JoystickButton> rewiredActionsToPlayerInputButtons {
			get {
				if (_rewiredActionsToPlayerInputButtons == null) {
					_rewiredActionsToPlayerInputButtons = new Dictionary<string, JoystickButton>();
					for (int i = 0; i < playerInputButtonsToRewiredActions.Length; i++) {
						var rewiredActions = playerInputButtonsToRewiredActions[i];
						if (rewiredActions != null && rewiredActions.Length == 1) {
							_rewiredActionsToPlayerInputButtons.Add(rewiredActions[0], (JoystickButton)i);
						}
					}
				}
				return _rewiredActionsToPlayerInputButtons;
			}
		}

		/// <summary>
		/// Maps every action in every row, so stick, d-pad and face direction names appear both
		/// here and in the button map. Add throws if two rows share a name.
		/// </summary>
		private Dictionary<string, JoystickDirectional> rewiredActionsToPlayerInputDirectionals {
			get {
				if (_rewiredActionsToPlayerInputDirectionals == null) {
					_rewiredActionsToPlayerInputDirectionals = new Dictionary<string, JoystickDirectional>();
					for (int i = 0; i < playerInputDirectionalsToRewiredActions.Length; i++) {
						var rewiredActions = playerInputDirectionalsToRewiredActions[i];
						if (rewiredActions != null)
						{
							for (int j = 0; j < rewiredActions.Length; j++)
							{
								_rewiredActionsToPlayerInputDirectionals.Add(rewiredActions[j], (JoystickDirectional)i);
							}
						}
					}
				}
				return _rewiredActionsToPlayerInputDirectionals;
			}
		}
	#endregion

		/// <summary>
		/// The update flags are this frame's sample. The fixed flags are ORed across frames until
		/// PostFixedUpdate clears them.
		/// </summary>
		public class KeyInfo
		{
			public string name;
			public bool updateDown, updateHold, fixedDown, fixedHold;
			public KeyCode keyCode;
			public KeyInfo(string name)
			{
				this.name = name;
			}
		}

		/// <summary>
		/// Keys are integer KeyCode values, cast to KeyCode during setup. Only these keys are
		/// polled, so a layout key missing here always reads as not pressed.
		/// </summary>
		public readonly Dictionary<int, KeyInfo> keycodeTable = new Dictionary<int, KeyInfo>() {
			{ 8, new KeyInfo("{localized:Keyboard/Backspace}") }, { 127, new KeyInfo("{localized:Keyboard/Delete}") },
			{ 9, new KeyInfo("{localized:Keyboard/Tab}") }, { 13, new KeyInfo("{localized:Keyboard/Enter}") }, { 27, new KeyInfo("{localized:Keyboard/Escape}") }, { 32, new KeyInfo("{localized:Keyboard/Space}") },
			{ 256, new KeyInfo("0 ({localized:Keyboard/Keypad})") }, { 257, new KeyInfo("1 ({localized:Keyboard/Keypad})") }, { 258, new KeyInfo("2 ({localized:Keyboard/Keypad})") }, { 259, new KeyInfo("3 ({localized:Keyboard/Keypad})") }, { 260, new KeyInfo("4 ({localized:Keyboard/Keypad})") }, { 261, new KeyInfo("5 ({localized:Keyboard/Keypad})") }, { 262, new KeyInfo("6 ({localized:Keyboard/Keypad})") }, { 263, new KeyInfo("7 ({localized:Keyboard/Keypad})") }, { 264, new KeyInfo("8 ({localized:Keyboard/Keypad})") }, { 265, new KeyInfo("9 ({localized:Keyboard/Keypad})") }, { 266, new KeyInfo(". ({localized:Keyboard/Keypad})") }, { 267, new KeyInfo("/ ({localized:Keyboard/Keypad})") }, { 268, new KeyInfo("* ({localized:Keyboard/Keypad})") }, { 269, new KeyInfo("- ({localized:Keyboard/Keypad})") }, { 270, new KeyInfo("+ ({localized:Keyboard/Keypad})") }, { 271, new KeyInfo("{localized:Keyboard/Enter} ({localized:Keyboard/Keypad})") }, { 272, new KeyInfo("= ({localized:Keyboard/Keypad})") }, { 273, new KeyInfo("{localized:Keyboard/Up Arrow}") }, { 274, new KeyInfo("{localized:Keyboard/Down Arrow}") }, { 275, new KeyInfo("{localized:Keyboard/Right Arrow}") }, { 276, new KeyInfo("{localized:Keyboard/Left Arrow}") }, { 277, new KeyInfo("{localized:Keyboard/Insert}") }, { 278, new KeyInfo("{localized:Keyboard/Home}") }, { 279, new KeyInfo("{localized:Keyboard/End}") }, { 280, new KeyInfo("{localized:Keyboard/Page Up}") }, { 281, new KeyInfo("{localized:Keyboard/Page Down}") },
			{ 48, new KeyInfo("0") }, { 49, new KeyInfo("1") }, { 50, new KeyInfo("2") }, { 51, new KeyInfo("3") }, { 52, new KeyInfo("4") }, { 53, new KeyInfo("5") }, { 54, new KeyInfo("6") }, { 55, new KeyInfo("7") }, { 56, new KeyInfo("8") }, { 57, new KeyInfo("9") },
			{ 33, new KeyInfo("!") }, { 34, new KeyInfo("\"") }, { 35, new KeyInfo("#") }, { 36, new KeyInfo("$") }, { 38, new KeyInfo("&") }, { 39, new KeyInfo("'") }, { 40, new KeyInfo("(") }, { 41, new KeyInfo(")") }, { 42, new KeyInfo("*") }, { 43, new KeyInfo("+") }, { 44, new KeyInfo(",") }, { 45, new KeyInfo("-") }, { 46, new KeyInfo(".") }, { 47, new KeyInfo("/") }, { 58, new KeyInfo(":") }, { 59, new KeyInfo(";") }, { 60, new KeyInfo("<") }, { 61, new KeyInfo("=") }, { 62, new KeyInfo(">") }, { 63, new KeyInfo("?") }, { 64, new KeyInfo("@") }, { 91, new KeyInfo("[") }, { 92, new KeyInfo("\\") }, { 93, new KeyInfo("]") }, { 94, new KeyInfo("^") }, { 95, new KeyInfo("_") }, { 96, new KeyInfo("`") },
			{ 97, new KeyInfo("A") }, { 98, new KeyInfo("B") }, { 99, new KeyInfo("C") }, { 100, new KeyInfo("D") }, { 101, new KeyInfo("E") }, { 102, new KeyInfo("F") }, { 103, new KeyInfo("G") }, { 104, new KeyInfo("H") }, { 105, new KeyInfo("I") }, { 106, new KeyInfo("J") }, { 107, new KeyInfo("K") }, { 108, new KeyInfo("L") }, { 109, new KeyInfo("M") }, { 110, new KeyInfo("N") }, { 111, new KeyInfo("O") }, { 112, new KeyInfo("P") }, { 113, new KeyInfo("Q") }, { 114, new KeyInfo("R") }, { 115, new KeyInfo("S") }, { 116, new KeyInfo("T") }, { 117, new KeyInfo("U") }, { 118, new KeyInfo("V") }, { 119, new KeyInfo("W") }, { 120, new KeyInfo("X") }, { 121, new KeyInfo("Y") }, { 122, new KeyInfo("Z") },
			{ 303, new KeyInfo("{localized:Keyboard/Right Shift}") }, { 304, new KeyInfo("{localized:Keyboard/Left Shift}") }, { 305, new KeyInfo("{localized:Keyboard/Right Ctrl}") }, { 306, new KeyInfo("{localized:Keyboard/Left Ctrl}") }
		};


		/// <summary>
		/// Returns until Rewired is ready, so setup can run on a later frame; after setup it only
		/// ages heldButtons.
		/// </summary>
		private void Update()
		{
			if (!ReInput.isReady)
			{
				return;
			}
			
			if (!initialized)
			{
				updateManager = Octopus.GetManager<UpdateManager>();
				settingsManager = Octopus.GetManager<SettingsManager>();
				// The array holds the same objects whose keyCode is set just below, so the order
				// of these two steps does not matter.
				keyInfos = keycodeTable.Values.ToArray();

				foreach (var pair in keycodeTable)
				{
					pair.Value.keyCode = (KeyCode)pair.Key;
				}

				updateManager.first.onUpdate += PreUpdate;
				updateManager.last.onFixedUpdate += PostFixedUpdate;

				rewiredManager = GameObject.FindObjectOfType<InputManager_Base>();

				humanRewiredPlayer = ReInput.players.GetPlayer(humanRewiredID);
				doggyRewiredPlayer = ReInput.players.GetPlayer(doggyRewiredID);
				allGamepadsPlayer = ReInput.players.GetPlayer(allGamepadsID);

				// Joysticks already connected raise no connect event, so they are added here
				// directly.
				foreach (var joystick in ReInput.controllers.Joysticks)
				{
					allGamepadsPlayer.controllers.AddController(joystick, false);
				}

				// ReassignControllers must be before OnControllerConnected
				ReInput.ControllerConnectedEvent += ReassignControllers;
				ReInput.ControllerConnectedEvent += OnControllerConnected;
				ReInput.ControllerDisconnectedEvent += ReassignControllers;
				// For a disconnect, reassignment runs before the joystick is removed from the
				// all-gamepads player.
				ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;

				allGamepadsPlayer.AddInputEventDelegate(OnButtonJustPressed, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed);
				allGamepadsPlayer.AddInputEventDelegate(OnButtonJustReleased, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased);

				// Gives an initial assignment, because no event has fired yet for the controllers
				// present now.
				ReassignControllers();

				initialized = true;
			}

			// Runs backwards so that RemoveAt does not skip the next entry. An entry that reaches
			// zero is removed on the following Update. For example, with a timeout of 3 and frames
			// of 1/60 s, it lasts about 180 frames plus one.
			for (int i = heldButtons.Count - 1; i >= 0; i--)
			{
				if (heldButtons[i].Value == 0)
				{
					heldButtons.RemoveAt(i);
				}
				else
				{
					// KeyValuePair is immutable, so the entry is replaced with its reduced,
					// clamped time.
					heldButtons[i] = new KeyValuePair<JoystickButton, float>(heldButtons[i].Key, Mathf.Max(heldButtons[i].Value - Time.deltaTime, 0f));
				}
			}
		}


		private void OnControllerConnected(ControllerStatusChangedEventArgs args)
		{
			if (args.controllerType == ControllerType.Joystick)
			{
				// Whether or not the new joystick is compatible, it joins the shared player so
				// that it can raise customization events.
				var c = ReInput.controllers.GetJoystick(args.controllerId);
				allGamepadsPlayer.controllers.AddController(c, false);
			}
		}


		private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
		{
			if (args.controllerType == ControllerType.Joystick)
			{
				var c = ReInput.controllers.GetJoystick(args.controllerId);
				allGamepadsPlayer.controllers.RemoveController(c);
			}
		}


		/// <summary>
		/// Matches a press, together with the buttons pressed just before it, against the button
		/// table. Bigger combos are tried first.
		/// </summary>
		private void OnButtonJustPressed(InputActionEventData data)
		{
			if (rewiredActionsToPlayerInputButtons.ContainsKey(data.actionName))
			{
				var button = rewiredActionsToPlayerInputButtons[data.actionName];
				bool alreadyContainsButton = false;
				for (int i = 0; i < heldButtons.Count; i++)
				{
					if (heldButtons[i].Key == button)
					{
						alreadyContainsButton = true;
						break;
					}
				}
				if (!alreadyContainsButton)
				{
					// A button already in the list is not added again, and it also skips combo
					// matching, so no customization event fires for it.
					heldButtons.Add(new KeyValuePair<JoystickButton, float>(button, heldButtonTimeout));

					// We found a button! Check combos.
					bool comboFound = false;
					// Say Left Trigger is held and Left Shoulder is then pressed, so heldButtons
					// ends with [LT, LS]. At size 2, the row {"Left Trigger", "Left Shoulder"}
					// matches, so the combo button is reported and the single Left Shoulder button
					// is not.
					for (int i = comboButtonMaxLength; i >= 1 && !comboFound; i--) // iterate from largest comboButtonMaxLength to smallest
					{
						for (int j = 0; j < playerInputButtonsToRewiredActions.Length && !comboFound; j++)
						{
							var rewiredActions = playerInputButtonsToRewiredActions[j];
							// The count check keeps the indexing into the last i held buttons
							// within range.
							if (rewiredActions != null && rewiredActions.Length == i && heldButtons.Count >= i)
							{
								// Counts the pairs in which a row action equals one of the last i
								// held buttons. Reaching i means each of the row's i actions
								// matched.
								int x = 0;
								for (int k = 0; k < i; k++)
								{
									for (int l = 0; l < i; l++)
									{
										// Every action in a row checked here must exist in the
										// single-action map, or the lookup throws
										// KeyNotFoundException.
										var b = rewiredActionsToPlayerInputButtons[rewiredActions[k]];
										if (b == heldButtons[heldButtons.Count - 1 - l].Key)
										{
											x++;
										}
									}
								}
								if (x == i)
								{
									var foundButton = (JoystickButton)j;
									// A stick button is reported as its stick to the directional
									// callback when that callback is set; otherwise it falls
									// through to the button callback.
									if (foundButton == JoystickButton.LeftStickButton && onCustomizeGamepadAnyDirectionalDown != null)
									{
										onCustomizeGamepadAnyDirectionalDown(JoystickDirectional.LeftStick);
									}
									else if (foundButton == JoystickButton.RightStickButton && onCustomizeGamepadAnyDirectionalDown != null)
									{
										onCustomizeGamepadAnyDirectionalDown(JoystickDirectional.RightStick);
									}
									else
									{
										if (onCustomizeGamepadButtonDown != null)
										{
											onCustomizeGamepadButtonDown(foundButton);
										}
									}
									comboFound = true;
								}
							}
						}
					}
				}
			}
			// Runs separately from the button branch. A direction action such as "Face Left" is
			// also a button, so one press can raise both callbacks.
			if (rewiredActionsToPlayerInputDirectionals.ContainsKey(data.actionName) && onCustomizeGamepadAnyDirectionalDown != null)
			{
				onCustomizeGamepadAnyDirectionalDown(rewiredActionsToPlayerInputDirectionals[data.actionName]);
			}
		}


		/// <summary>
		/// Removes only the first matching entry. The last-button-up callback fires even when the
		/// released button had already timed out of the list.
		/// </summary>
		private void OnButtonJustReleased(InputActionEventData data)
		{
			if (rewiredActionsToPlayerInputButtons.ContainsKey(data.actionName))
			{
				for (int i = 0; i < heldButtons.Count; i++)
				{
					if (heldButtons[i].Key == rewiredActionsToPlayerInputButtons[data.actionName])
					{
						heldButtons.RemoveAt(i);
						break;
					}
				}
				if (heldButtons.Count == 0 && onCustomizeLastGamepadButtonUp != null)
				{
					onCustomizeLastGamepadButtonUp();
				}
			}
		}


		/// <summary>
		/// Samples every table key once per frame. The Down result is ORed into fixedDown, so a
		/// press seen in a frame with no fixed step stays visible to fixed-step queries.
		/// </summary>
		private void PreUpdate()
		{
			for (int i = 0; i < keyInfos.Length; i++)
			{
				var k = keyInfos[i];
				k.fixedDown |= k.updateDown = Input.GetKeyDown(k.keyCode);
				k.fixedHold |= k.updateHold = Input.GetKey(k.keyCode);
				if (k.updateDown && onKeyDown != null)
				{
					onKeyDown(k.keyCode);
				}
			}
		}


		/// <summary>
		/// Returns while setup is still running. Clearing after the fixed step means that when
		/// several fixed steps run between two PreUpdate calls, only the first one sees the flags.
		/// </summary>
		private void PostFixedUpdate()
		{
			if (!initialized)
			{
				return;
			}
			for (int i = 0; i < keyInfos.Length; i++)
			{
				var k = keyInfos[i];
				k.fixedDown = false;
				k.fixedHold = false;
			}
		}


		public int GetCompatibleJoystickCount()
		{
			return compatibleJoysticks.Count;
		}

		
		/// <summary>
		/// Ignores args; the default null lets setup call it directly as well as through the
		/// controller events.
		/// </summary>
		public void ReassignControllers(ControllerStatusChangedEventArgs args = null)
		{
			Joystick[] joysticks = ReInput.controllers.Joysticks.ToArray();
			compatibleJoysticks.Clear();
			for (int i = 0; i < joysticks.Length; i++)
			{
				var j = joysticks[i];
				if (!j.isConnected)
				{
					continue;
				}

				bool joystickIsCompatible = false;
				// A joystick with no hardware map is treated as incompatible and skipped.
				var hardwareJoystickMap = rewiredManager.dataFiles.GetHardwareJoystickMap(j.hardwareTypeGuid);
				if (hardwareJoystickMap == null)
				{
					continue;
				}
				// A joystick counts as compatible when any of its template GUIDs equals the GUID
				// of any configured template.
				foreach (var guid in hardwareJoystickMap.TemplateGuids)
				{
					foreach (Rewired.Data.Mapping.HardwareJoystickTemplateMap template in compatibleTemplates)
					{
						if (guid == template.Guid)
						{
							joystickIsCompatible = true;
							break;
						}
					}
					if (joystickIsCompatible)
					{
						break;
					}
				}
				if (joystickIsCompatible)
				{
					compatibleJoysticks.Add(j);
				}
			}

			var settings = settingsManager.settings;
			// Both players are emptied first, so no joystick stays attached from an earlier
			// assignment.
			humanRewiredPlayer.controllers.ClearAllControllers();
			doggyRewiredPlayer.controllers.ClearAllControllers();

			// With no joysticks, the human uses the keyboard and the doggy is off. With one, the
			// human takes the joystick and the doggy gets the keyboard. With two or more, the
			// first two go to human and doggy and any others are ignored.
			if (settings.autoAssignControllers)
			{
				int compatibleJoysticksCount = compatibleJoysticks.Count;
				if (compatibleJoysticksCount == 0)
				{
					humanMode = ControllerMode.Keyboard;
					doggyMode = ControllerMode.Disabled;
				}
				else if (compatibleJoysticksCount == 1)
				{
					humanMode = ControllerMode.Joystick;
					humanRewiredPlayer.controllers.AddController(compatibleJoysticks[0], false);
					doggyMode = ControllerMode.Keyboard;
				}
				else
				{
					humanMode = ControllerMode.Joystick;
					humanRewiredPlayer.controllers.AddController(compatibleJoysticks[0], false);
					doggyMode = ControllerMode.Joystick;
					doggyRewiredPlayer.controllers.AddController(compatibleJoysticks[1], false);
				}
			}
			// A setting of 0 disables the player and 1 selects the keyboard. A value n of 2 or
			// more picks compatibleJoysticks[n - 2], so 3 means the second joystick. From 2 plus
			// the joystick count upward, the player is disabled. Both players may get the same
			// joystick.
			if (!settings.autoAssignControllers)
			{
				int compatibleJoysticksCount = compatibleJoysticks.Count;
				if (settings.humanController == 0)
				{
					humanMode = ControllerMode.Disabled;
				}
				else if (settings.humanController == 1)
				{
					humanMode = ControllerMode.Keyboard;
				}
				else if (settings.humanController - 2 < compatibleJoysticksCount)
				{
					humanMode = ControllerMode.Joystick;
					humanRewiredPlayer.controllers.AddController(compatibleJoysticks[settings.humanController - 2], false);
				}
				else
				{
					humanMode = ControllerMode.Disabled;
				}
				if (settings.doggyController == 0)
				{
					doggyMode = ControllerMode.Disabled;
				}
				else if (settings.doggyController == 1)
				{
					doggyMode = ControllerMode.Keyboard;
				}
				else if (settings.doggyController - 2 < compatibleJoysticksCount)
				{
					doggyMode = ControllerMode.Joystick;
					doggyRewiredPlayer.controllers.AddController(compatibleJoysticks[settings.doggyController - 2], false);
				}
				else
				{
					doggyMode = ControllerMode.Disabled;
				}
			}

			if (onControllersReassigned != null)
			{
				onControllersReassigned();
			}
		}


		/// <summary>
		/// Gets the button.
		/// </summary>
		/// <returns><c>true</c>, if the button is currently pressed, <c>false</c> otherwise.</returns>
		/// <param name="buttonAction">The enum value that specifies the button action.</param>
		/// <param name="pressMode">How long will the button have to be pressed? If a joystick accepts two rewired actions but one of them is pressed, then oh well!</param>
		public bool GetButton(HumanButtonAction buttonAction, ButtonPressMode pressMode)
		{
			// The enum is passed on as an int and cast back to the matching action type inside the
			// private overload.
			return GetButton(PlayerMode.Human, (int)buttonAction, pressMode);
		}


		/// <returns><c>true</c>, if the button is currently pressed, <c>false</c> otherwise.</returns>
		/// <param name="buttonAction">The enum value that specifies the button action.</param>
		/// <param name="pressMode">How long will the button have to be pressed? If a joystick accepts two rewired actions but one of them is pressed, then oh well!</param>
		public bool GetButton(DoggyButtonAction buttonAction, ButtonPressMode pressMode)
		{
			return GetButton(PlayerMode.Doggy, (int)buttonAction, pressMode);
		}


		/// <returns>The direction in which the directional is currently pressed, as appropriate for pressMode.</returns>
		/// <param name="directionalAction">The enum value that specifies the directional action.</param>
		public Vector2 GetDirection(HumanDirectionalAction directionalAction, ButtonPressMode pressMode)
		{
			return GetDirection(PlayerMode.Human, (int)directionalAction, pressMode);
		}


		/// <returns>The direction in which the directional is currently pressed, as appropriate for pressMode.</returns>
		/// <param name="directionalAction">The enum value that specifies the directional action.</param>
		public Vector2 GetDirection(DoggyDirectionalAction directionalAction, ButtonPressMode pressMode)
		{
			return GetDirection(PlayerMode.Doggy, (int)directionalAction, pressMode);
		}


		/// <summary>
		/// On the keyboard, reads the KeyInfo flags for the current update phase. On a joystick,
		/// asks the player's Rewired player about each action in the mapped row.
		/// </summary>
		private bool GetButton(PlayerMode playerMode, int buttonAction, ButtonPressMode pressMode)
		{
			if (!initialized)
			{
				return false;
			}
			ControllerMode mode = playerMode == PlayerMode.Human ? humanMode : doggyMode;
			if (mode == ControllerMode.Disabled)
			{
				return false;
			}
			else if (mode == ControllerMode.Keyboard)
			{
				KeyCode keyCode;
				if (playerMode == PlayerMode.Human)
				{
					keyCode = settingsManager.settings.humanKeyboardLayout.GetInputButton((HumanButtonAction)buttonAction);
				}
				else if (playerMode == PlayerMode.Doggy)
				{
					keyCode = settingsManager.settings.doggyKeyboardLayout.GetInputButton((DoggyButtonAction)buttonAction);
				}
				else
				{
					throw new InvalidOperationException("Invalid mode!");
				}
				if (keycodeTable.ContainsKey((int)keyCode))
				{
					// A call made outside both the update and fixed-update phases returns false.
					if (updateManager.isUpdate)
					{
						if (pressMode == ButtonPressMode.Down)
						{
							return keycodeTable[(int)keyCode].updateDown;
						}
						else if (pressMode == ButtonPressMode.Hold)
						{
							return keycodeTable[(int)keyCode].updateHold;
						}
					}
					else if (updateManager.isFixedUpdate)
					{
						if (pressMode == ButtonPressMode.Down)
						{
							return keycodeTable[(int)keyCode].fixedDown;
						}
						else if (pressMode == ButtonPressMode.Hold)
						{
							return keycodeTable[(int)keyCode].fixedHold;
						}
					}
				}
				return false;
			}
			if (mode == ControllerMode.Joystick)
			{
				string[] rewiredActions = null;
				JoystickButton joystickButton = JoystickButton.Unassigned;
				if (playerMode == PlayerMode.Human)
				{
					joystickButton = settingsManager.settings.humanControllerLayout.GetInputButton((HumanButtonAction)buttonAction);
				}
				if (playerMode == PlayerMode.Doggy)
				{
					joystickButton = settingsManager.settings.doggyControllerLayout.GetInputButton((DoggyButtonAction)buttonAction);
				}
				if (joystickButton == JoystickButton.Unassigned)
				{
					return false;
				}
				// JoystickButton is used directly as a row index into the button table.
				rewiredActions = playerInputButtonsToRewiredActions[(int)joystickButton];

				if (rewiredActions == null)
				{
					return false;
				}
				var rewiredPlayer = playerMode == PlayerMode.Human ? humanRewiredPlayer : doggyRewiredPlayer;
				// For a combo row, either action alone is enough to return true.
				for (int i = 0; i < rewiredActions.Length; i++)
				{
					if (pressMode == ButtonPressMode.Down && rewiredPlayer.GetButtonDown(rewiredActions[i]))
					{
						return true;
					}
					if (pressMode == ButtonPressMode.Hold && rewiredPlayer.GetButton(rewiredActions[i]))
					{
						return true;
					}
				}
				return false;
			}
			throw new InvalidOperationException("Non-existing mode!");
		}


		/// <summary>
		/// Keyboard results hold only -1, 0 or 1 per axis and are not normalized. Opposite keys
		/// cancel out, so holding left and up gives (-1, 1) and holding left and right gives 0 on
		/// x.
		/// </summary>
		private Vector2 GetDirection(PlayerMode playerMode, int directionalAction, ButtonPressMode pressMode)
		{
			if (!initialized)
			{
				return Vector2.zero;
			}
			ControllerMode mode = playerMode == PlayerMode.Human ? humanMode : doggyMode;
			if (mode == ControllerMode.Disabled)
			{
				return Vector2.zero;
			}
			else if (mode == ControllerMode.Keyboard)
			{
				KeyCode left, right, up, down;
				if (playerMode == PlayerMode.Human)
				{
					settingsManager.settings.humanKeyboardLayout.GetInputDirectional((HumanDirectionalAction)directionalAction, out left, out right, out up, out down);
				}
				else if (playerMode == PlayerMode.Doggy)
				{
					settingsManager.settings.doggyKeyboardLayout.GetInputDirectional((DoggyDirectionalAction)directionalAction, out left, out right, out up, out down);
				}
				else
				{
					throw new InvalidOperationException("Invalid mode!");
				}
				IntVector2 result = IntVector2.zero;
				// If any of the four keys is missing from keycodeTable, the result stays zero.
				if (keycodeTable.ContainsKey((int)left) && keycodeTable.ContainsKey((int)right) &&
					keycodeTable.ContainsKey((int)up) && keycodeTable.ContainsKey((int)down))
				{
					if (updateManager.isUpdate)
					{
						if (pressMode == ButtonPressMode.Down)
						{
							result.x -= keycodeTable[(int)left].updateDown ? 1 : 0;
							result.x += keycodeTable[(int)right].updateDown ? 1 : 0;
							result.y += keycodeTable[(int)up].updateDown ? 1 : 0;
							result.y -= keycodeTable[(int)down].updateDown ? 1 : 0;
						}
						else if (pressMode == ButtonPressMode.Hold)
						{
							result.x -= keycodeTable[(int)left].updateHold ? 1 : 0;
							result.x += keycodeTable[(int)right].updateHold ? 1 : 0;
							result.y += keycodeTable[(int)up].updateHold ? 1 : 0;
							result.y -= keycodeTable[(int)down].updateHold ? 1 : 0;
						}
					}
					else if (updateManager.isFixedUpdate)
					{
						if (pressMode == ButtonPressMode.Down)
						{
							result.x -= keycodeTable[(int)left].fixedDown ? 1 : 0;
							result.x += keycodeTable[(int)right].fixedDown ? 1 : 0;
							result.y += keycodeTable[(int)up].fixedDown ? 1 : 0;
							result.y -= keycodeTable[(int)down].fixedDown ? 1 : 0;
						}
						else if (pressMode == ButtonPressMode.Hold)
						{
							result.x -= keycodeTable[(int)left].fixedHold ? 1 : 0;
							result.x += keycodeTable[(int)right].fixedHold ? 1 : 0;
							result.y += keycodeTable[(int)up].fixedHold ? 1 : 0;
							result.y -= keycodeTable[(int)down].fixedHold ? 1 : 0;
						}
					}
				}
				return (Vector2)result;
			}
			if (mode == ControllerMode.Joystick)
			{
				string[] rewiredActions = null;
				JoystickDirectional joystickDirectional = JoystickDirectional.Unassigned;
				if (playerMode == PlayerMode.Human)
				{
					joystickDirectional = settingsManager.settings.humanControllerLayout.GetInputDirectional((HumanDirectionalAction)directionalAction);
				}
				if (playerMode == PlayerMode.Doggy)
				{
					joystickDirectional = settingsManager.settings.doggyControllerLayout.GetInputDirectional((DoggyDirectionalAction)directionalAction);
				}
				if (joystickDirectional == JoystickDirectional.Unassigned)
				{
					return Vector2.zero;
				}
				rewiredActions = playerInputDirectionalsToRewiredActions[(int)joystickDirectional];

				if (rewiredActions == null)
				{
					return Vector2.zero;
				}

				var rewiredPlayer = playerMode == PlayerMode.Human ? humanRewiredPlayer : doggyRewiredPlayer;
				// Down sums the four digital actions at positions 2 to 5. Hold returns the analog
				// X and Y axes at positions 0 and 1, so its values can be fractional.
				if (pressMode == ButtonPressMode.Down)
				{
					IntVector2 result = IntVector2.zero;
					result.x -= rewiredPlayer.GetButtonDown(rewiredActions[2]) ? 1 : 0;
					result.x += rewiredPlayer.GetButtonDown(rewiredActions[3]) ? 1 : 0;
					result.y += rewiredPlayer.GetButtonDown(rewiredActions[4]) ? 1 : 0;
					result.y -= rewiredPlayer.GetButtonDown(rewiredActions[5]) ? 1 : 0;
					return (Vector2)result;

				}
				else if (pressMode == ButtonPressMode.Hold)
				{
					return rewiredPlayer.GetAxis2D(rewiredActions[0], rewiredActions[1]);
				}
				return Vector2.zero;
			}
			throw new InvalidOperationException("Non-existing mode!");
		}


		/// <summary>
		/// Vibrates every motor of every joystick assigned to the player. Nothing happens unless
		/// that player is in Joystick mode.
		/// </summary>
		public void Rumble(PlayerMode playerMode, float amount, float time)
		{
			if (!initialized)
			{
				return;
			}
			ControllerMode mode = playerMode == PlayerMode.Human ? humanMode : doggyMode;
			if (mode != ControllerMode.Joystick)
			{
				return;
			}
			var controllers = playerMode == PlayerMode.Human ? humanRewiredPlayer.controllers.Joysticks : doggyRewiredPlayer.controllers.Joysticks;
			for (int i = 0; i < controllers.Count; i++)
			{
				var joystick = controllers[i];
				if (joystick.supportsVibration)
				{
					for (int j = 0; j < joystick.vibrationMotorCount; j++)
					{
						joystick.SetVibration(j, amount, time);
					}
				}
			}
		}


		/// <summary>
		/// Returns a bracketed marker string instead of a name unless the player is in Joystick
		/// mode with exactly one joystick.
		/// </summary>
		public string GetJoystickName(PlayerMode playerMode)
		{
			if (playerMode == PlayerMode.Human && humanMode != ControllerMode.Joystick)
			{
				return "[Controller Mode Mismatch]";
			}
			if (playerMode == PlayerMode.Doggy && doggyMode != ControllerMode.Joystick)
			{
				return "[Controller Mode Mismatch]";
			}
			var controllers = playerMode == PlayerMode.Human ? humanRewiredPlayer.controllers : doggyRewiredPlayer.controllers;
			if (controllers.joystickCount != 1)
			{
				return "[Joystick Count Mismatch]";
			}
			return controllers.Joysticks[0].name;
		}
		
		
		/// <summary>
		/// Unsubscribes only when setup ran, because the managers and players are assigned there.
		/// </summary>
		private void OnDestroy()
		{
			if (initialized)
			{
				updateManager.first.onUpdate -= PreUpdate;
				updateManager.last.onFixedUpdate -= PostFixedUpdate;

				ReInput.ControllerConnectedEvent -= ReassignControllers;
				ReInput.ControllerConnectedEvent -= OnControllerConnected;
				ReInput.ControllerDisconnectedEvent -= ReassignControllers;
				ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;

				allGamepadsPlayer.RemoveInputEventDelegate(OnButtonJustPressed);
				allGamepadsPlayer.RemoveInputEventDelegate(OnButtonJustReleased);
			}
		}
	}
}
