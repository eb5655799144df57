/*
 * Runs the controls-rebinding submenu, laid out as a two-column grid of items. Left and Right
 * switch columns, Up and Down move two slots at a time past Blank entries, and Submit on a binding
 * row starts a capture. Starting a capture subscribes handlers to playerInputManager events,
 * chosen by keyboard or gamepad mode and by button or directional row. The handler writes the new
 * binding into settingsManager.settings, clears customizeInProgress and unsubscribes itself;
 * Update can instead abort the capture on the menu input. RefreshIndicator redraws a row from the
 * stored layouts, or from the capture state while customizeInProgress is set.
 */
using UnityEngine;
using UnityEngine.UI;
using Toolbox;
using DravaVia;
using System;

namespace Uurnog
{
	public class PlayMenuCustomization : PlayMenuBase
	{
		public override void Initialize()
		{
			generalinputmanager = Octopus.GetManager<GeneralInputManagerBase>();
			settingsManager = Octopus.GetManager<SettingsManager>();
			playerInputManager = Octopus.GetManager<PlayerInputManagerDefault>();
			tutorialManager = Octopus.GetManager<TutorialManagerBase>();

			// Each Item records its own position so RefreshIndicator, which receives only the
			// Item, can compare it with cursor.
			for(int i = 0; i < items.Length; i++)
			{
				items[i].itemIndex = i;
			}
		}

		public override void OnOpen()
		{
			// cursor is -1 on first open and after leaving to the Controls menu, so the selection
			// restarts at the first non-Blank item; otherwise the previous position is kept.
			if(cursor == -1)
			{
				for(int i = 0; i < items.Length; i++)
				{
					if(items[i].itemType != ItemType.Blank)
					{
						cursor = i;
						break;
					}
				}
			}

			// Binding labels are refreshed as well as colours, so every row shows the layout
			// currently held in settings.
			RefreshIndicators(true, true);

			gameObject.SetActive(true);
		}

		public override void OnClose()
		{
			gameObject.SetActive(false);
		}

		private void Update()
		{
			// While interaction is blocked no input is read here, including the abort check
			// further down.
			if(playMenuRoot.IsInteractionBlocked())
			{

			}
			else
			{
				if(!customizeInProgress)
				{
					// Only binding rows start a capture; Submit on Back or on other rows falls
					// through to the later branches.
					if(generalinputmanager.PressedSubmit() && (items[cursor].itemType == ItemType.ButtonAction || items[cursor].itemType == ItemType.DirectionalAction))
					{
						customizeInProgress = true;
						// Reset capture state: a keyboard directional capture fills
						// customizeKeycodes from slot 0, and a gamepad button capture treats
						// Unassigned as nothing pressed yet.
						customizeIndex = 0;
						lastCustomizeJoystickButton = JoystickButton.Unassigned;
						playMenuRoot.SelectBleep(1);
						// Only the current row is redrawn, so the highlightedColor branch in
						// RefreshIndicator, taken whenever customizeInProgress is set, colours
						// just this row.
						RefreshIndicator(items[cursor], true, true);
						// The capture handlers return early while interaction is blocked, so none
						// of them records input until playMenuRoot lifts the block.
						playMenuRoot.BlockInteraction();

						// The handlers subscribed here must match the ones removed later. Keyboard
						// modes use the keyboard handler; gamepad modes use either the button
						// down/up pair or the directional handler, depending on the row type.
						if(currentMenu == PlayMenuRoot.MenuMode.HumanKeyboard || currentMenu == PlayMenuRoot.MenuMode.DoggyKeyboard)
						{
							playerInputManager.onKeyDown += OnCustomizeKeyboard;
						}
						else
						{
							if(items[cursor].itemType == ItemType.ButtonAction)
							{
								playerInputManager.onCustomizeGamepadButtonDown += OnCustomizeGamepadButtonDown;
								playerInputManager.onCustomizeLastGamepadButtonUp += OnCustomizeLastGamepadButtonUp;
							}
							else
							{
								playerInputManager.onCustomizeGamepadAnyDirectionalDown += OnCustomizeGamepadDirectionalDown;
							}
						}
					}
					else if(generalinputmanager.PressedMenu() || generalinputmanager.PressedCancel())
					{
						// Resetting to -1 makes OnOpen pick the first selectable item next time
						// the menu opens.
						cursor = -1;
						playMenuRoot.ChangeMode(PlayMenuRoot.MenuMode.Controls);
					}
					else if(generalinputmanager.PressedSubmit() && items[cursor].itemType == ItemType.Back)
					{
						cursor = -1;
						playMenuRoot.ChangeMode(PlayMenuRoot.MenuMode.Controls);
					}
					else if(generalinputmanager.PressedRight() && cursor % 2 == 0 && items[cursor + 1].itemType != ItemType.Blank)
					{
						cursor = cursor + 1;
						RefreshIndicators(true, false);
						playMenuRoot.RightBleep();
					}
					else if(generalinputmanager.PressedLeft() && cursor % 2 == 1 && items[cursor - 1].itemType != ItemType.Blank)
					{
						cursor = cursor - 1;
						RefreshIndicators(true, false);
						playMenuRoot.LeftBleep();
					}
					else if(generalinputmanager.PressedUp() || generalinputmanager.PressedDown())
					{
						// A step of two stays in the same column. The do-while keeps stepping
						// while it lands on Blank rows; for example, with 8 items and cursor 1, Up
						// first tries MathTools.Repeat(-1, 8).
						int step = generalinputmanager.PressedUp() ? -2 : +2;
						do
						{
							cursor = MathTools.Repeat(cursor + step, items.Length);
						}
						while(items[cursor].itemType == ItemType.Blank);
						RefreshIndicators(true, false);
						playMenuRoot.VerticalBleep();
					}
					else
					{

					}
				}
				else if(customizeInProgress && generalinputmanager.PressedMenu())
				{
					// Aborting a capture writes nothing to settings and redraws the row from the
					// stored binding. It removes the same handlers that were subscribed when the
					// capture began, chosen by the same mode and row-type tests.
					customizeInProgress = false;
					playMenuRoot.LeftBleep();
					RefreshIndicator(items[cursor], true, true);
					playMenuRoot.BlockInteraction();

					if(currentMenu == PlayMenuRoot.MenuMode.HumanKeyboard || currentMenu == PlayMenuRoot.MenuMode.DoggyKeyboard)
					{
						playerInputManager.onKeyDown -= OnCustomizeKeyboard;
					}
					else
					{
						if(items[cursor].itemType == ItemType.ButtonAction)
						{
							playerInputManager.onCustomizeGamepadButtonDown -= OnCustomizeGamepadButtonDown;
							playerInputManager.onCustomizeLastGamepadButtonUp -= OnCustomizeLastGamepadButtonUp;
						}
						else
						{
							playerInputManager.onCustomizeGamepadAnyDirectionalDown -= OnCustomizeGamepadDirectionalDown;
						}
					}
				}
			}
		}

		/// <summary>
		/// Receives each key press during a keyboard capture. A ButtonAction row is bound by the
		/// first key. A DirectionalAction row collects four keys into customizeKeycodes in the
		/// order left, up, right, down, matching the Key 0 to Key 3 labels, and writes them only
		/// after the fourth.
		/// </summary>
		private void OnCustomizeKeyboard(KeyCode keycode)
		{
			if(playMenuRoot.IsInteractionBlocked())
				return;

			if(!customizeInProgress)
				return;

			// Escape is ignored and leaves the capture running, so it can never become a binding.
			if(keycode == KeyCode.Escape)
				return;

			Item item = items[cursor];

			if(item.itemType == ItemType.ButtonAction)
			{
				if(currentMenu == PlayMenuRoot.MenuMode.HumanKeyboard)
				{
					// item.action must be the exact name of a member of the enum for the current
					// mode, or Enum.Parse throws.
					HumanButtonAction button = (HumanButtonAction)Enum.Parse(typeof(HumanButtonAction), item.action);
					settingsManager.settings.humanKeyboardLayout.SetInputButton(button, keycode);
				}
				else
				{
					DoggyButtonAction button = (DoggyButtonAction)Enum.Parse(typeof(DoggyButtonAction), item.action);
					settingsManager.settings.doggyKeyboardLayout.SetInputButton(button, keycode);
				}
			}
			if(item.itemType == ItemType.DirectionalAction)
			{
				customizeKeycodes[customizeIndex] = keycode;
			}

			playMenuRoot.SelectBleep();
			playMenuRoot.BlockInteraction();
			// A customizeIndex of 0 to 2 means more keys are needed, so it advances, redraws the
			// next slot as awaiting and stays subscribed. At index 3 the fourth key is already
			// stored and the code falls through to commit.
			if(item.itemType == ItemType.DirectionalAction && customizeIndex < 3)
			{
				customizeIndex++;
				RefreshIndicator(items[cursor], true, true);
				return;
			}
			else
			{
				if(item.itemType == ItemType.DirectionalAction)
				{
					if(currentMenu == PlayMenuRoot.MenuMode.HumanKeyboard)
					{
						HumanDirectionalAction directional = (HumanDirectionalAction)Enum.Parse(typeof(HumanDirectionalAction), item.action);
						// Slots are reordered to the up, down, left, right argument order that
						// GetInputDirectional uses in RefreshIndicator: slot 1 is up, 3 is down, 0
						// is left and 2 is right.
						settingsManager.settings.humanKeyboardLayout.SetInputDirectional(directional, customizeKeycodes[1], customizeKeycodes[3], customizeKeycodes[0], customizeKeycodes[2]);
					}
					else
					{
						DoggyDirectionalAction directional = (DoggyDirectionalAction)Enum.Parse(typeof(DoggyDirectionalAction), item.action);
						settingsManager.settings.doggyKeyboardLayout.SetInputDirectional(directional, customizeKeycodes[1], customizeKeycodes[3], customizeKeycodes[0], customizeKeycodes[2]);
					}
				}
			}

			// Clearing customizeInProgress before the redraw makes the row show the new binding in
			// the selected colour.
			customizeInProgress = false;
			RefreshIndicator(items[cursor], true, true);
			playMenuRoot.OnSettingsChanged();

			// Unsubscribing ends the capture, and the abort branch in Update is no longer taken
			// because customizeInProgress is false.
			playerInputManager.onKeyDown -= OnCustomizeKeyboard;
		}

		/// <summary>
		/// Records the most recent gamepad button pressed during a button capture and redraws the
		/// row to show it; the binding is written only when the last held button is released.
		/// </summary>
		private void OnCustomizeGamepadButtonDown(JoystickButton button)
		{
			if(playMenuRoot.IsInteractionBlocked())
				return;

			// Start is never recorded, so it cannot be bound.
			if(button == JoystickButton.Start)
				return;

			lastCustomizeJoystickButton = button;
			playMenuRoot.RightBleep();

			RefreshIndicator(items[cursor], true, true);
		}

		/// <summary>
		/// Commits the recorded button. A release while nothing is recorded (still Unassigned) is
		/// ignored, so the capture continues.
		/// </summary>
		private void OnCustomizeLastGamepadButtonUp()
		{
			if(playMenuRoot.IsInteractionBlocked())
				return;

			if(lastCustomizeJoystickButton == JoystickButton.Unassigned)
				return;

			if(currentMenu == PlayMenuRoot.MenuMode.HumanGamepad)
			{
				HumanButtonAction button = (HumanButtonAction)Enum.Parse(typeof(HumanButtonAction), items[cursor].action);
				settingsManager.settings.humanControllerLayout.SetInputButton(button, lastCustomizeJoystickButton);
			}
			else
			{
				DoggyButtonAction button = (DoggyButtonAction)Enum.Parse(typeof(DoggyButtonAction), items[cursor].action);
				settingsManager.settings.doggyControllerLayout.SetInputButton(button, lastCustomizeJoystickButton);
			}

			playMenuRoot.SelectBleep();
			playMenuRoot.BlockInteraction();

			customizeInProgress = false;
			RefreshIndicator(items[cursor], true, true);
			playMenuRoot.OnSettingsChanged();
			
			playerInputManager.onCustomizeGamepadButtonDown -= OnCustomizeGamepadButtonDown;
			playerInputManager.onCustomizeLastGamepadButtonUp -= OnCustomizeLastGamepadButtonUp;
		}

		/// <summary>
		/// A gamepad directional capture commits on the first directional input reported, with no
		/// separate confirm step.
		/// </summary>
		private void OnCustomizeGamepadDirectionalDown(JoystickDirectional directional)
		{
			if(playMenuRoot.IsInteractionBlocked())
				return;

			if(currentMenu == PlayMenuRoot.MenuMode.HumanGamepad)
			{
				HumanDirectionalAction humanDirectional = (HumanDirectionalAction)Enum.Parse(typeof(HumanDirectionalAction), items[cursor].action);
				settingsManager.settings.humanControllerLayout.SetInputDirectional(humanDirectional, directional);
			}
			else
			{
				DoggyDirectionalAction doggyDirectional = (DoggyDirectionalAction)Enum.Parse(typeof(DoggyDirectionalAction), items[cursor].action);
				settingsManager.settings.doggyControllerLayout.SetInputDirectional(doggyDirectional, directional);
			}

			playMenuRoot.SelectBleep();
			playMenuRoot.BlockInteraction();

			customizeInProgress = false;
			RefreshIndicator(items[cursor], true, true);
			playMenuRoot.OnSettingsChanged();

			playerInputManager.onCustomizeGamepadAnyDirectionalDown -= OnCustomizeGamepadDirectionalDown;
		}

		/// <summary>
		/// highlight updates text colours and buttons updates binding labels or meshes. Navigation
		/// passes false for buttons because bindings do not change when only the cursor moves.
		/// </summary>
		private void RefreshIndicators(bool highlight, bool buttons)
		{
			for(int i = 0; i < items.Length; i++)
			{
				RefreshIndicator(items[i], highlight, buttons);
			}
		}
		
		/// <summary>
		/// Blank items are skipped entirely. The text colour is highlightedColor while a capture
		/// runs; otherwise it is selected or unselected, depending on whether itemIndex equals
		/// cursor.
		/// </summary>
		private void RefreshIndicator(Item item, bool highlight, bool buttons)
		{
			if(item.itemType != ItemType.Blank)
			{
				if(highlight)
				{
					if(customizeInProgress)
					{
						item.text.color = playMenuRoot.highlightedColor;
					}
					else
					{
						item.text.color = cursor == item.itemIndex ? playMenuRoot.selectedColor : playMenuRoot.unselectedColor;
					}
				}
			
		

				if(buttons)
				{
					// Keyboard modes write key names into child texts, and gamepad modes swap
					// meshes on the Background and Buttons children. These children must exist
					// under item.text for Find to locate them.
					if(currentMenu == PlayMenuRoot.MenuMode.HumanKeyboard || currentMenu == PlayMenuRoot.MenuMode.DoggyKeyboard)
					{
						if(item.itemType == ItemType.ButtonAction)
						{
							LocalizedText k = item.text.transform.Find("Key").GetComponent<LocalizedText>();
							if(!customizeInProgress)
							{
								KeyCode keycode;
								if(currentMenu == PlayMenuRoot.MenuMode.HumanKeyboard)
								{
									HumanButtonAction button = (HumanButtonAction)Enum.Parse(typeof(HumanButtonAction), item.action);
									keycode = settingsManager.settings.humanKeyboardLayout.GetInputButton(button);
								}
								else
								{
									DoggyButtonAction button = (DoggyButtonAction)Enum.Parse(typeof(DoggyButtonAction), item.action);
									keycode = settingsManager.settings.doggyKeyboardLayout.GetInputButton(button);
								}
								// The name is looked up by the integer value of the KeyCode, so
								// keycodeTable needs an entry at every such index.
								k.text = playerInputManager.keycodeTable[(int)keycode].name;
								k.GetComponent<Text>().color = playMenuRoot.parameterColor;
								k.Refresh();
							}
							else
							{
								k.text = "{localized:General/Question Mark}";
								k.GetComponent<Text>().color = playMenuRoot.awaitingKeyColor;
								k.Refresh();
							}
						}
						if(item.itemType == ItemType.DirectionalAction)
						{
							// Directional rows hold four children named Key 0 to Key 3, which show
							// left, up, right and down in that order.
							LocalizedText[] k = new LocalizedText[4];
							for(int i = 0; i < k.Length; i++)
							{
								k[i] = item.text.transform.Find("Key " + i).GetComponent<LocalizedText>();
							}
							if(!customizeInProgress)
							{
								KeyCode up, right, left, down;
								if(currentMenu == PlayMenuRoot.MenuMode.HumanKeyboard)
								{
									HumanDirectionalAction directional = (HumanDirectionalAction)Enum.Parse(typeof(HumanDirectionalAction), item.action);
									settingsManager.settings.humanKeyboardLayout.GetInputDirectional(directional, out up, out down, out left, out right);
								}
								else
								{
									DoggyDirectionalAction directional = (DoggyDirectionalAction)Enum.Parse(typeof(DoggyDirectionalAction), item.action);
									settingsManager.settings.doggyKeyboardLayout.GetInputDirectional(directional, out up, out down, out left, out right);
								}
								k[0].text = playerInputManager.keycodeTable[(int)left].name;
								k[1].text = playerInputManager.keycodeTable[(int)up].name;
								k[2].text = playerInputManager.keycodeTable[(int)right].name;
								k[3].text = playerInputManager.keycodeTable[(int)down].name;
								for(int i = 0; i < 4; i++)
								{
									k[i].Refresh();
									k[i].GetComponent<Text>().color = playMenuRoot.parameterColor;
								}
							}
							else
							{
								// During a capture, slots before customizeIndex show the keys
								// already entered, the current slot shows a question mark and
								// later slots are blank. For example, with customizeIndex 2, left
								// and up are shown, right awaits and down is empty.
								for(int i = 0; i < 4; i++)
								{
									if(i < customizeIndex)
									{
										k[i].text = playerInputManager.keycodeTable[(int)customizeKeycodes[i]].name;
										k[i].GetComponent<Text>().color = playMenuRoot.parameterColor;
									}
									else if(i == customizeIndex)
									{
										k[i].text = "{localized:General/Question Mark}";
										k[i].GetComponent<Text>().color = playMenuRoot.awaitingKeyColor;
									}
									else
									{
										k[i].text = string.Empty;
									}
									k[i].Refresh();
								}
							}
						}
					}
					if(currentMenu == PlayMenuRoot.MenuMode.HumanGamepad || currentMenu == PlayMenuRoot.MenuMode.DoggyGamepad)
					{
						if(item.itemType == ItemType.ButtonAction || item.itemType == ItemType.DirectionalAction)
						{
							if(!customizeInProgress)
							{
								// The background mesh marks whether this row is the one being
								// captured.
								item.text.transform.Find("Background").GetComponent<MeshFilter>().sharedMesh = tutorialManager.joystickBackgroundMesh;
							}
							else
							{
								item.text.transform.Find("Background").GetComponent<MeshFilter>().sharedMesh = tutorialManager.joystickHighlightedBackgroundMesh;
							}
						}
						if(item.itemType == ItemType.ButtonAction)
						{
							if(!customizeInProgress)
							{
								JoystickButton button;
								if(currentMenu == PlayMenuRoot.MenuMode.HumanGamepad)
								{
									HumanButtonAction humanButton = (HumanButtonAction)Enum.Parse(typeof(HumanButtonAction), item.action);
									button = settingsManager.settings.humanControllerLayout.GetInputButton(humanButton);
								}
								else
								{
									DoggyButtonAction doggyButton = (DoggyButtonAction)Enum.Parse(typeof(DoggyButtonAction), item.action);
									button = settingsManager.settings.doggyControllerLayout.GetInputButton(doggyButton);
								}
								item.text.transform.Find("Buttons").GetComponent<MeshFilter>().sharedMesh = tutorialManager.joystickButtonMeshes[(int)button];
							}
							else
							{
								// While capturing, the mesh follows the last pressed button;
								// before any press it is indexed by Unassigned.
								item.text.transform.Find("Buttons").GetComponent<MeshFilter>().sharedMesh = tutorialManager.joystickButtonMeshes[(int)lastCustomizeJoystickButton];
							}
						}
						if(item.itemType == ItemType.DirectionalAction)
						{
							if(!customizeInProgress)
							{
								JoystickDirectional directional;
								if(currentMenu == PlayMenuRoot.MenuMode.HumanGamepad)
								{
									HumanDirectionalAction humanDirection = (HumanDirectionalAction)Enum.Parse(typeof(HumanDirectionalAction), item.action);
									directional = settingsManager.settings.humanControllerLayout.GetInputDirectional(humanDirection);
								}
								else
								{
									DoggyDirectionalAction doggyDirection = (DoggyDirectionalAction)Enum.Parse(typeof(DoggyDirectionalAction), item.action);
									directional = settingsManager.settings.doggyControllerLayout.GetInputDirectional(doggyDirection);
								}
								item.text.transform.Find("Buttons").GetComponent<MeshFilter>().sharedMesh = tutorialManager.joystickDirectionalMeshes[(int)directional];
							}
							else
							{
								// A directional capture has no value to show yet, so the first
								// button mesh is displayed.
								item.text.transform.Find("Buttons").GetComponent<MeshFilter>().sharedMesh = tutorialManager.joystickButtonMeshes[0];
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// One row of the grid, set up in the Inspector. action names an enum member for the
		/// current mode, and text is the row label whose children hold the binding display.
		/// </summary>
		[System.Serializable]
		public class Item
		{
			public string action;
			public Text text;
			public ItemType itemType;
			/// <summary>
			/// Set in Initialize from the array position and not saved.
			/// </summary>
			[NonSerialized] public int itemIndex;
		}

		/// <summary>
		/// Blank rows cannot be selected and are not drawn; Submit on Back returns to the Controls
		/// menu.
		/// </summary>
		public enum ItemType
		{
			Blank,
			ButtonAction,
			DirectionalAction,
			Back,
		}

		private TutorialManagerBase tutorialManager;
		/// <summary>
		/// Keys gathered during a keyboard directional capture, indexed left, up, right, down and
		/// filled up to customizeIndex.
		/// </summary>
		private KeyCode[] customizeKeycodes = new KeyCode[4];

		private GeneralInputManagerBase generalinputmanager;
		/// <summary>
		/// -1 means no row is selected yet; OnOpen replaces it with the first non-Blank index.
		/// </summary>
		private int cursor = -1;
		private SettingsManager settingsManager;
		private PlayerInputManagerDefault playerInputManager;

		public Item[] items;

		private bool customizeInProgress;
		/// <summary>
		/// The slot of customizeKeycodes awaiting the next key, 0 to 3.
		/// </summary>
		private int customizeIndex;
		/// <summary>
		/// Unassigned until a button is pressed in the current gamepad capture.
		/// </summary>
		private JoystickButton lastCustomizeJoystickButton;
	}
}
