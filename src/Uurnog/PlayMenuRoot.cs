/*
 * Runs the pause menu, which holds six submenus indexed by MenuMode and opens over a captured
 * screenshot. It switches between submenus and, on return, saves settings if any changed. It
 * reassigns controllers if the controller settings differ from a snapshot taken when the menu
 * opened. A frame countdown blocks input briefly after opening or switching. The helper methods
 * play UI sounds at the main camera.
 */
using DravaVia;
using Toolbox;
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class PlayMenuRoot : MonoBehaviour
	{
		/// <summary>
		/// The values are cast to int to index playMenus, so their order must match the array built
		/// in Initialize.
		/// </summary>
		public enum MenuMode
		{
			General,
			Controls,
			HumanKeyboard,
			DoggyKeyboard,
			HumanGamepad,
			DoggyGamepad,
		}

		public MenuMode currentMenu { get; private set; }
		public PlayMenuGeneral generalMenu;
		public PlayMenuControls controlsMenu;
		public PlayMenuCustomization playerKeyboardMenu;
		public PlayMenuCustomization doggyKeyboardMenu;
		public PlayMenuCustomization playerGamepadMenu;
		public PlayMenuCustomization doggyGamepadMenu;
		/// <summary>
		/// Counts the Updates during which input is ignored after BlockInteraction. Since Update
		/// only runs while the object is active, the countdown advances only while the menu is
		/// open.
		/// </summary>
		public int blockInteractionFrames = 6;
		private PlayerInputManagerDefault playerInputManager;
		private SettingsManager settingsManager;
		private BleepManager bleepManager;
		private ModeManager modeManager;
		private TutorialManagerBase tutorialManager;
		private PlayMenuBase[] playMenus;
		private Texture2D backgroundTexture;
		private RawImage backgroundImage;
		private int blockInteractionCountdown;
		public Color parameterColor;
		public Color selectedColor;
		public Color unselectedColor;
		public Color disabledColor;
		public Color highlightedColor;
		public Color awaitingKeyColor;
		public Bleep selectBleep;
		public Bleep navigateVerticalBleep;
		public Bleep navigateRightBleep;
		public Bleep navigateLeftBleep;
		public Bleep invalidBleep;
		private bool settingsChanged;
		/// <summary>
		/// A snapshot taken in Activate and compared in ReturnToGame.
		/// </summary>
		private bool lastAutoAssignControllers;
		private int lastHumanController;
		private int lastDoggyController;

		/// <summary>
		/// Must run before Activate, because it resolves the managers and the background image and
		/// initializes every submenu.
		/// </summary>
		public void Initialize()
		{
			backgroundImage = GetComponent<RawImage>();

			settingsManager = Octopus.GetManager<SettingsManager>();
			modeManager = Octopus.GetManager<ModeManager>();
			bleepManager = Octopus.GetManager<BleepManager>();
			tutorialManager = Octopus.GetManager<TutorialManagerBase>();
			playerInputManager = Octopus.GetManager<PlayerInputManagerDefault>();

			playMenus = new PlayMenuBase[]
			{
				generalMenu,
				controlsMenu,
				playerKeyboardMenu,
				doggyKeyboardMenu,
				playerGamepadMenu,
				doggyGamepadMenu,
			};
			for (int i = 0; i < playMenus.Length; i++)
			{
				playMenus[i].Initialize();
			}
		}

		public void Activate(MenuMode menuMode)
		{
			// Calling this while the menu is open throws; switching submenus while open goes
			// through ChangeMode.
			if (gameObject.activeSelf)
			{
				throw new System.InvalidOperationException("Menu is already open! Did you mean to call ChangeMode?");
			}

			// A new screen-sized texture is filled by CameraCapture on every open and destroyed in
			// ReturnToGame.
			backgroundTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			Camera.main.GetComponent<CameraCapture>().Capture(backgroundTexture);
			backgroundImage.texture = backgroundTexture;

			// The countdown starts before activation, so input in the first frames after opening
			// is ignored.
			BlockInteraction();
			gameObject.SetActive(true);
			currentMenu = menuMode;

			lastAutoAssignControllers = settingsManager.settings.autoAssignControllers;
			lastHumanController = settingsManager.settings.humanController;
			lastDoggyController = settingsManager.settings.doggyController;

			playMenus[(int)currentMenu].OnOpen();
			SelectBleep();
		}

		public void ReturnToGame()
		{
			// The open submenu is closed before the root is deactivated.
			playMenus[(int)currentMenu].OnClose();
			Object.Destroy(backgroundTexture);
			gameObject.SetActive(false);
			// Settings are saved only if a submenu called OnSettingsChanged. Tutorial listeners
			// are notified after the save.
			if (settingsChanged)
			{
				settingsManager.SaveSettings();
				settingsChanged = false;
				if (tutorialManager.onTutorialInstructionsChanged != null)
				{
					tutorialManager.onTutorialInstructionsChanged.Invoke();
				}
			}
			// Any difference from the snapshot in auto-assign, the human controller or the doggy
			// controller triggers ReassignControllers, even when settingsChanged is false.
			bool controllerConfigurationChanged = lastAutoAssignControllers != settingsManager.settings.autoAssignControllers;
			controllerConfigurationChanged |= lastHumanController != settingsManager.settings.humanController;
			controllerConfigurationChanged |= lastDoggyController != settingsManager.settings.doggyController;
			if (controllerConfigurationChanged)
			{
				playerInputManager.ReassignControllers();
			}
			modeManager.MenuClosed();
			SelectBleep();
		}

		public void ChangeMode(MenuMode menuMode)
		{
			BlockInteraction();
			playMenus[(int)currentMenu].OnClose();
			currentMenu = menuMode;
			playMenus[(int)currentMenu].OnOpen();
			SelectBleep();
		}

		public void ReturnToMainMenu()
		{
			// Unlike ReturnToGame, this path closes no submenu and does not reassign controllers.
			// The mode manager's coroutine runs on this MonoBehaviour, so deactivating this object
			// would stop it.
			if (settingsChanged)
			{
				settingsManager.SaveSettings();
				settingsChanged = false;
			}
			SelectBleep();
			StartCoroutine(modeManager.ReturnToMainMenu());
		}

		public bool IsActive()
		{
			return gameObject.activeSelf;
		}

		public void BlockInteraction()
		{
			blockInteractionCountdown = blockInteractionFrames;
		}

		public bool IsInteractionBlocked()
		{
			// Example: with 6 frames, this stays true for the next 6 Updates after
			// BlockInteraction.
			return blockInteractionCountdown != 0;
		}

		private void Update()
		{
			blockInteractionCountdown = Mathf.Max(blockInteractionCountdown - 1, 0);
		}

		public void OnSettingsChanged()
		{
			settingsChanged = true;
		}

		public void LeftBleep(float pitch = 1, double dspTime = -1)
		{
			// Each of these helpers plays its sound at the main camera and forwards pitch and
			// dspTime.
			bleepManager.AllocateAndPlay(navigateLeftBleep, Camera.main.transform, pitch, dspTime);
		}

		public void RightBleep(float pitch = 1, double dspTime = -1)
		{
			bleepManager.AllocateAndPlay(navigateRightBleep, Camera.main.transform, pitch, dspTime);
		}

		public void VerticalBleep(float pitch = 1, double dspTime = -1)
		{
			bleepManager.AllocateAndPlay(navigateVerticalBleep, Camera.main.transform, pitch, dspTime);
		}

		public void SelectBleep(float pitch = 1, double dspTime = -1)
		{
			bleepManager.AllocateAndPlay(selectBleep, Camera.main.transform, pitch, dspTime);
		}

		public void InvalidBleep(float pitch = 1, double dspTime = -1)
		{
			bleepManager.AllocateAndPlay(invalidBleep, Camera.main.transform, pitch, dspTime);
		}
	}
}
