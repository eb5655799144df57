/*
 * Drives the controls page of the play menu, a list of five rows for toggling automatic controller
 * assignment, choosing the human controller, opening keyboard or gamepad customization, and going
 * back. Initialize builds three parallel arrays indexed by the cursor and must run before OnOpen,
 * since row texts are rebuilt from prefixes it captures. While the page is open, Update reads
 * input each frame, writes choices into the shared settings, and redraws rows through
 * RefreshIndicator and RefreshControllerSettingTexts.
 */
using System;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog {
	public class PlayMenuControls : PlayMenuBase {
		GeneralInputManagerBase generalinputmanager;
		SettingsManager settingsManager;
		PlayerInputManagerDefault playerInputManager;
		public ControllerSetting autoAssign, humanInputDevice;
		public Text humanKeyboardCustomization, humanGamepadCustomization;
		public Text back;
		public Color parenthesesColor;

		/// <summary>
		/// Parallel arrays indexed by cursor: row texts, the setting a row edits (null for rows
		/// that act only on Submit), and whether the row is skipped while auto-assign is on.
		/// </summary>
		private Text[] menuItems;
		private ControllerSetting[] controllerItems;
		private bool[] disableIfAutoAssign;
		private int cursor = 0;
		private bool assignmentChanged;

		[Serializable]
		public class ControllerSetting {
			public ControllerSettingMode controllerSettingMode;
			public Text text;
			public LocalizedText localizedText;
			[NonSerialized]
			public string prefix;
		}
		public enum ControllerSettingMode {
			AutoAssign,
			Player
		}

		public override void Initialize() {
			menuItems = new Text[] { autoAssign.text, humanInputDevice.text, humanKeyboardCustomization, humanGamepadCustomization, back };
			controllerItems = new ControllerSetting[] { autoAssign, humanInputDevice, null, null, null };
			disableIfAutoAssign = new bool[] { false, true, false, false, false };
			generalinputmanager = DravaVia.Octopus.GetManager<GeneralInputManagerBase>();
			settingsManager = DravaVia.Octopus.GetManager<SettingsManager>();
			playerInputManager = DravaVia.Octopus.GetManager<PlayerInputManagerDefault>();

			for( int i = 0; i < controllerItems.Length; i++  )
			{
				ControllerSetting controllerSetting = controllerItems[i];
				if( controllerSetting != null )
				{
					// The label before any value is appended; each refresh starts again from it,
					// so values never pile up. Capturing it after a refresh would fold the old
					// value into the label.
					controllerSetting.prefix = controllerSetting.localizedText.text;
				}
			}

		}
		public override void OnOpen() {
			RefreshIndicator();
			RefreshControllerSettingTexts();
			// Keeps value texts current if controllers are reassigned while the page is open;
			// OnClose removes the same handler so reopening does not subscribe twice.
			playerInputManager.onControllersReassigned += RefreshControllerSettingTexts;
			gameObject.SetActive( true );
		}
		public override void OnClose() {
			playerInputManager.onControllersReassigned -= RefreshControllerSettingTexts;
			gameObject.SetActive( false );
		}

		private void Update() {
			if( !playMenuRoot.IsInteractionBlocked() )
			{
				ControllerSetting selectedItem = controllerItems[cursor];
				// Submit, Left and Right all count as a change on the two setting rows; on the
				// auto-assign row any of them just flips the flag.
				bool anyHorizontal = generalinputmanager.PressedSubmit() || generalinputmanager.PressedLeft() || generalinputmanager.PressedRight();
				if( anyHorizontal && selectedItem == autoAssign )
				{
					settingsManager.settings.autoAssignControllers = !settingsManager.settings.autoAssignControllers;
					RefreshIndicator();
					if( settingsManager.settings.autoAssignControllers )
					{
						playMenuRoot.RightBleep();
					}
					else
					{
						playMenuRoot.LeftBleep();
					}
					RefreshControllerSettingTexts();
					playMenuRoot.OnSettingsChanged();
				}
				else if( anyHorizontal && selectedItem == humanInputDevice )
				{
					int h = 0;
					if( generalinputmanager.PressedSubmit() || generalinputmanager.PressedRight() )
					{
						h = 1;
						playMenuRoot.RightBleep();
					}
					else if( generalinputmanager.PressedLeft() )
					{
						h = -1;
						playMenuRoot.LeftBleep();
					}
					if( h != 0 )
					{
						// humanController is 0 for unassigned, 1 for keyboard and 2 or more for a
						// gamepad. With 2 joysticks the values run 0 to 3, and Right from 3 wraps
						// to 0. If the stored gamepad is past the connected count, such as 3 with
						// one joystick, any step resets to keyboard.
						int index = settingsManager.settings.humanController;
						if( index - 2 < playerInputManager.GetCompatibleJoystickCount() )
						{
							index += h;
							index = index.Repeat( playerInputManager.GetCompatibleJoystickCount() + 2 );
						}
						else
						{
							index = 1;
						}
						settingsManager.settings.humanController = index;
						RefreshControllerSettingTexts();
						playMenuRoot.OnSettingsChanged();
					}
				}
				else if( generalinputmanager.PressedSubmit() && menuItems[cursor] == humanKeyboardCustomization )
				{
					playMenuRoot.ChangeMode( PlayMenuRoot.MenuMode.HumanKeyboard );
				}
				else if( generalinputmanager.PressedSubmit() && menuItems[cursor] == humanGamepadCustomization )
				{
					playMenuRoot.ChangeMode( PlayMenuRoot.MenuMode.HumanGamepad );
				}
				else if( generalinputmanager.PressedMenu() || generalinputmanager.PressedCancel() )
				{
					cursor = 0;
					playMenuRoot.ChangeMode( PlayMenuRoot.MenuMode.General );
				}
				else if( generalinputmanager.PressedSubmit() && menuItems[cursor] == back )
				{
					cursor = 0;
					playMenuRoot.ChangeMode( PlayMenuRoot.MenuMode.General );
				}
				else if( generalinputmanager.PressedUp() )
				{
					// Moves at least one row and keeps going past rows disabled by auto-assign;
					// only the device row can be disabled, so the loop ends. With auto-assign on,
					// Down from row 0 lands on row 2.
					do
					{
						cursor = ( cursor - 1 ).Repeat( menuItems.Length );
					}
					while( settingsManager.settings.autoAssignControllers && disableIfAutoAssign[cursor] );
					RefreshIndicator();
					playMenuRoot.VerticalBleep();
				}
				else if( generalinputmanager.PressedDown() )
				{
					do
					{
						cursor = ( cursor + 1 ).Repeat( menuItems.Length );
					}
					while( settingsManager.settings.autoAssignControllers && disableIfAutoAssign[cursor] );
					RefreshIndicator();
					playMenuRoot.VerticalBleep();
				}
				else
				{
				}
			}
		}

		private void RefreshIndicator() {
			for( int i = 0; i < menuItems.Length; i++ )
			{
				// The disabled color overrides the selection highlight.
				if( settingsManager.settings.autoAssignControllers && disableIfAutoAssign[i] )
				{
					menuItems[i].color = playMenuRoot.disabledColor;
				}
				else
				{
					menuItems[i].color = cursor == i ? playMenuRoot.selectedColor : playMenuRoot.unselectedColor;
				}
			}
		}

		private void RefreshControllerSettingTexts() {
			for( int i = 0; i < controllerItems.Length; i++ )
			{
				var controllerSetting = controllerItems[i];
				if( controllerSetting != null )
				{
					// The value is added in the parameter color as {localized:key} placeholders
					// passed to the LocalizedText.
					string str = controllerSetting.prefix;
					switch( controllerSetting.controllerSettingMode )
					{
						case ControllerSettingMode.AutoAssign:
							str += "  <color=" + ColorTools.Color32ToString( playMenuRoot.parameterColor ) + ">";
							str += "{localized:";
							str += settingsManager.settings.autoAssignControllers ? "In-Game Menu/Auto" : "In-Game Menu/Manual";
							str += "}";
							str += "</color>";
							break;
						case ControllerSettingMode.Player:
							// With auto-assign on, the device row shows only its label.
							if( !settingsManager.settings.autoAssignControllers )
							{
								str += "  <color=" + ColorTools.Color32ToString( playMenuRoot.parameterColor ) + ">";
								str += "{localized:";

								int setting = settingsManager.settings.humanController;
								if( setting == 0 ) str += "General/Unassigned";
								if( setting == 1 ) str += "In-Game Menu/Keyboard";
								if( setting >= 2 ) str += "In-Game Menu/Gamepad";
								str += "} ";
								// A gamepad shows its 1-based number in parentheses, so setting 2
								// reads (1); a setting beyond the connected joystick count shows
								// unassigned inside them.
								if( setting >= 2 )
								{
									str += "<color=" + ColorTools.Color32ToString( parenthesesColor ) + ">(</color>";
									if( (setting - 2) >= playerInputManager.GetCompatibleJoystickCount() )
									{
										str += "{localized:General/Unassigned}";
									}
									else
									{
										str += ( setting - 1 );
									}
									str += "<color=" + ColorTools.Color32ToString( parenthesesColor ) + ">)</color>";
								}

								str += "</color>";
							}
							break;
					}
					controllerSetting.localizedText.text = str;
					controllerSetting.localizedText.Refresh();
				}
			}
		}
	}
}
