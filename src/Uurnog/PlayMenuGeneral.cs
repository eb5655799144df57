/*
 * Drives the general pause menu, a vertical list of rows. They return to the game, recover a stuck
 * player, adjust three volume levels, optionally open control customisation and exit to the main
 * menu. Initialize builds menuItems from preferences, plus a parallel volumeItems array whose
 * non-null slots mark the volume rows. Update moves the cursor with MathTools.Repeat and
 * dispatches Submit, Left and Right by what the selected row holds. Volume changes go through
 * OffsetVolume, which saves, relabels and applies them.
 */
using UnityEngine;
using UnityEngine.UI;
using Toolbox;
using DravaVia;

namespace Uurnog
{
	public class PlayMenuGeneral : PlayMenuBase
	{
		public override void Initialize()
		{
			PreferencesModule preferences = preferenceSelector.GetPreferences();

			// Without customisation the list has six rows. With it, the extra row pushes exit down
			// one step and the kill warning half a step, and the whole panel moves up half a step.
			if(!preferences.allowControllerCustomization)
			{
				menuItems = new Text[]
				{
					returnToGame,
					stuck,
					sfxVolume.text,
					speechVolume.text,
					musicVolume.text,
					exit,
				};
			}
			else
			{
				menuItems = new Text[]
				{
					returnToGame,
					stuck,
					sfxVolume.text,
					speechVolume.text,
					musicVolume.text,
					customizeControls,
					exit,
				};

				customizeControls.gameObject.SetActive(true);
				exit.rectTransform.localPosition += Vector3.down * itemStepSize;
				killWarning.rectTransform.localPosition += Vector3.down * itemStepSize / 2;
				GetComponent<RectTransform>().localPosition += Vector3.up * itemStepSize / 2;
			}
			// Indexed like menuItems: rows 2 to 4 are the volume rows in both layouts, and the
			// trailing nulls cover customizeControls and exit. The seventh entry is never reached
			// when menuItems has six rows.
			volumeItems = new VolumeSetting[]
			{
				null,
				null,
				sfxVolume,
				speechVolume,
				musicVolume,
				null,
				null,
			};

			generalinputmanager = Octopus.GetManager<GeneralInputManagerBase>();
			modeManager = Octopus.GetManager<ModeManager>();
			settingsManager = Octopus.GetManager<SettingsManager>();

			// The label text at this point is kept as the prefix that UpdateVolumeText appends the
			// value to. This must run before any UpdateVolumeText call, or the prefix would
			// already contain a value.
			for(int i = 0; i < volumeItems.Length; i++)
			{
				VolumeSetting v = volumeItems[i];
				if(v != null)
				{
					v.prefix = v.localizedText.text;
				}
			}
		}

		public override void OnOpen()
		{
			RefreshIndicator();
			for(int i = 0; i < volumeItems.Length; i++)
			{
				VolumeSetting v = volumeItems[i];
				if(v != null)
				{
					UpdateVolumeText(v);
				}
			}
			
			gameObject.SetActive(true);
		}

		public override void OnClose()
		{
			// Update sets the warning's visibility each frame while the menu is open, so closing
			// hides it explicitly.
			killWarning.gameObject.SetActive(false);
			gameObject.SetActive(false);
		}

		[System.Serializable]
		public class VolumeSetting
		{
			public SettingsManager.Settings.VolumeSetting setting;
			public Text text;
			public LocalizedText localizedText;
			[System.NonSerialized] public string prefix;
		}

		public PreferenceSelector preferenceSelector;
		private SettingsManager settingsManager;

		public float itemStepSize = 80;
		public Text returnToGame;
		public Text stuck;
		public VolumeSetting sfxVolume;
		public VolumeSetting speechVolume;
		public VolumeSetting musicVolume;
		public Text customizeControls;
		public Text exit;

		public Text killWarning;

		public Explosion stuckExplosion;
		public Color stuckExplosionColor;

		private Text[] menuItems;
		private VolumeSetting[] volumeItems;

		private int cursor;
		private GeneralInputManagerBase generalinputmanager;
		private ModeManager modeManager;

		public double volumeSfxDelay = 0.05;

		private void Update()
		{
			if(modeManager.IsChangingModeOrExiting())
				return;

			// The warning shows only while the stuck row is selected, and it is updated even while
			// interaction is blocked.
			killWarning.gameObject.SetActive(menuItems[cursor] == stuck);

			if(playMenuRoot.IsInteractionBlocked())
			{
			
			}
			else
			{
				VolumeSetting volume = volumeItems[cursor];

				if(generalinputmanager.PressedMenu() || generalinputmanager.PressedCancel())
				{
					// Resetting cursor makes the next open start on the first row; opening
					// customisation or exiting leaves it unchanged.
					cursor = 0;
					playMenuRoot.ReturnToGame();
				}
				else if(generalinputmanager.PressedSubmit() && menuItems[cursor] == returnToGame)
				{
					cursor = 0;
					playMenuRoot.ReturnToGame();
				}
				else if(generalinputmanager.PressedSubmit() && menuItems[cursor] == stuck)
				{
					// Recovery is refused while a cutscene is set; otherwise the player, if found,
					// gets an explosion at its position and is despawned.
					if(string.IsNullOrEmpty(modeManager.GetCutscene()))
					{
						playMenuRoot.ReturnToGame();
						Player player = Octopus.GetManager<SingletonManager>().GetSingleton<Player>(true);
						if(player != null)
						{
							Explosion.Create(stuckExplosion, player.zone, player.transform.position, stuckExplosionColor);
							player.Despawn(true);
						}
					}
					else
					{
						playMenuRoot.InvalidBleep();
					}
				}
				else if(volume != null && (generalinputmanager.PressedSubmit() || generalinputmanager.PressedRight()))
				{
					OffsetVolume(+1, volume);
					// The bleep is scheduled volumeSfxDelay seconds ahead on the DSP clock.
					playMenuRoot.RightBleep(1, AudioSettings.dspTime + volumeSfxDelay);
				}
				else if(volume != null && generalinputmanager.PressedLeft())
				{
					OffsetVolume(-1, volume);
					playMenuRoot.LeftBleep(1, AudioSettings.dspTime + volumeSfxDelay);
				}
				else if(generalinputmanager.PressedSubmit() && menuItems[cursor] == customizeControls)
				{
					playMenuRoot.ChangeMode(PlayMenuRoot.MenuMode.Controls);
				}
				else if(generalinputmanager.PressedSubmit() && menuItems[cursor] == exit)
				{
					playMenuRoot.ReturnToMainMenu();
				}
				else if(generalinputmanager.PressedUp())
				{
					cursor = MathTools.Repeat(cursor - 1, menuItems.Length);
					RefreshIndicator();
					playMenuRoot.VerticalBleep();
				}
				else if(generalinputmanager.PressedDown())
				{
					cursor = MathTools.Repeat(cursor + 1, menuItems.Length);
					RefreshIndicator();
					playMenuRoot.VerticalBleep();
				}
				else
				{
					
				}
			}
		}

		private void RefreshIndicator()
		{
			for(int i = 0; i < menuItems.Length; i++)
			{
				menuItems[i].color = cursor == i ? playMenuRoot.selectedColor : playMenuRoot.unselectedColor;
			}
		}

		private void OffsetVolume(int offset, VolumeSetting v)
		{
			// MathTools.Repeat over 11 bounds the level to the eleven steps, 0 to 10, that
			// UpdateVolumeText displays.
			settingsManager.settings.SetVolumeSetting(v.setting, MathTools.Repeat(settingsManager.settings.GetVolumeSetting(v.setting) + offset, 11));
			UpdateVolumeText(v);
			settingsManager.ApplyVolumes();
			playMenuRoot.OnSettingsChanged();
		}

		private void UpdateVolumeText(VolumeSetting v)
		{
			// The level is shown as tens of percent by appending a literal 0, in parameterColor.
			// Level 7 prints 70%, level 10 prints 100%, and level 0 prints 0% rather than 00%.
			int value = settingsManager.settings.GetVolumeSetting(v.setting);
			v.localizedText.text = v.prefix 
				+ "  <color=" + ColorTools.Color32ToString(playMenuRoot.parameterColor) + ">" 
				+ value + (value == 0 ? string.Empty : "0") + "%</color>";
			v.localizedText.Refresh();
		}
	}
}
