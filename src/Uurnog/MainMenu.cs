/*
 * Runs the title menu. Awake reads three save slots from disk into summaries, then a two-state
 * machine moves between picking a slot (or exit) and a slot panel offering play, character cycling
 * and hold-to-erase. Choosing play writes the start mode and character into the initialization
 * manager, fades to black and loads the World scene asynchronously, after which Update feeds the
 * curved progress to the loading text and noise. The static file cursor and the progress path set
 * for the highlighted slot are shared by the panel, erase and character handlers.
 */
using Newtonsoft.Json;
using DravaVia;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using Toolbox;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Uurnog
{
	public class MainMenu : MonoBehaviour
	{
		/// <summary>
		/// Used in Awake to deserialize each slot's progress file into ProgressSaver.SaveData.
		/// </summary>
		private static readonly JsonSerializer serializer = new JsonSerializer();
		/// <summary>
		/// Slot count; the file cursor has one more position, numberOfFiles itself, which is the
		/// exit row.
		/// </summary>
		private const int numberOfFiles = 3;
		/// <summary>
		/// Gates stateMachine.Update: false until the fade-in ends and again once a fade-out to
		/// play or quit begins, so no menu input is read during fades.
		/// </summary>
		private bool menuIsActive;
		private MainMenuManager mainMenuManager;
		private GeneralInputManagerBase generalInputManager;
		private BleepManager bleepManager;
		private LoopManager loopManager;
		private FunctionInputManager _functionInputManager;
		private FunctionInputManager functionInputManager
		{
			get
			{
				if (_functionInputManager == null)
				{
					_functionInputManager = Octopus.GetManager<FunctionInputManager>();
				}
				return _functionInputManager;
			}
		}

		private InitializationManager _initializationManager;
		private InitializationManager initializationManager
		{
			get
			{
				if (_initializationManager == null)
				{
					_initializationManager = Octopus.GetManager<InitializationManager>();
				}
				return _initializationManager;
			}
		}

		private LocalizationManager _localizationManager;
		private LocalizationManager localizationManager
		{
			get
			{
				if (_localizationManager == null)
				{
					_localizationManager = Octopus.GetManager<LocalizationManager>();
				}
				return _localizationManager;
			}
		}

		private SettingsManager _settingsManager;
		private SettingsManager settingsManager
		{
			get
			{
				if (_settingsManager == null)
				{
					_settingsManager = Octopus.GetManager<SettingsManager>();
				}
				return _settingsManager;
			}
		}

		[HeaderAttribute("References")]
		public PreferenceSelector preferenceSelector;
		public HumanVariations humanVariations;
		public FadeCamera fadeCamera;
		public LoadText loadingText;
		/// <summary>
		/// Set only when the World load starts; its being non-null is what IsLoading and
		/// GetLoadingProgress report and what makes Update drive the loading text.
		/// </summary>
		private AsyncOperation loadAsyncOperation;

		public Bleep selectBleep;
		public Bleep navigateVerticalBleep;
		public Bleep navigateRightBleep;
		public Bleep navigateLeftBleep;
		public Bleep eraseBleep;
		public Bleep invalidBleep;
		/// <summary>
		/// Looping erase sound, held only while submit is held on the erase row and released when
		/// the hold stops or the panel exits.
		/// </summary>
		private LoopVoice eraseVoice;

		[HeaderAttribute("Color")]
		public Color unselected;
		public Color selected;
		public Color cursor;

		[HeaderAttribute("Sound")]
		public AnimationCurve pitchCurve = AnimationCurve.Linear(0.0f, 3.0f, 1.0f, 1.0f);

		[HeaderAttribute("Loading")]
		public AnimationCurve loadingCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
		public int loadingMaxValue = 30;

		/// <summary>
		/// Set as the play fade starts, before loadAsyncOperation exists, so IsLoading(true)
		/// already reports loading during the fade.
		/// </summary>
		private bool loadingTriggered;

		private StateMachine stateMachine;

		private int numberOfEndings;

		[HeaderAttribute("Menu")]
		public FileSelector fileSelector = new FileSelector();

		[Serializable]
		public class FileSelector
		{
			/// <summary>
			/// Static, so the highlighted slot is shared by every MainMenu instance and kept when a
			/// new one is created; 0 to numberOfFiles - 1 are slots and numberOfFiles is exit.
			/// </summary>
			public static int cursorIndex;
			public Text[] fileSelectors;
			public Text exitSelector;

			/// <summary>
			/// Built in Awake as the file rows followed by the exit row, so list index matches
			/// cursorIndex.
			/// </summary>
			[NonSerialized] public System.Collections.Generic.List<Text> items = new System.Collections.Generic.List<Text>();
		}

		public FilePanel filePanel = new FilePanel();

		[Serializable]
		public class FilePanel
		{
			public GameObject root;

			[NonSerialized]
			public int cursorIndex;

			public Text playSelector;
			public Text nextCharacterSelector;
			public Text eraseSelector;
			public Text endingCount;


			/// <summary>
			/// Filled in Awake as play, next character, erase; OnFilePanelUpdate finds rows by
			/// IndexOf here, so this order sets both navigation and the row count.
			/// </summary>
			[NonSerialized] public System.Collections.Generic.List<Text> items = new System.Collections.Generic.List<Text>();

			public MeshFilter characterFilter;
			public MeshRenderer characterRenderer;
			public ParticleSystem characterParticles;

			[NonSerialized]
			public Material characterMaterial;

			[NonSerialized]
			public float eraseTime = 1f;

			[NonSerialized]
			public float eraseCountdown;

			public Gradient eraseGradient;

			public RectTransform selectAnotherCharacter;
			public ParticleSystem selectAnotherCharacterParticles;
		}

		private ProgressInfo[] progressInfos = new ProgressInfo[numberOfFiles];

		/// <summary>
		/// Summary of one save slot; isEmpty becomes false only after its file deserializes, and
		/// blockedCharacters lists the variation each watched cutscene was seen as.
		/// </summary>
		private class ProgressInfo
		{
			public int selectedCharacter;
			public int[] blockedCharacters;
			public int watchedCutscenes;
			public int numberOfCutscenes;

			public bool isEmpty = true;
		}

		public enum StateEnum { SelectFile, FilePanel }

		private void Awake()
		{
			mainMenuManager = Octopus.GetManager<MainMenuManager>();
			generalInputManager = Octopus.GetManager<GeneralInputManagerBase>();
			bleepManager = Octopus.GetManager<BleepManager>();
			loopManager = Octopus.GetManager<LoopManager>();

			// A start mode left from an earlier visit is cleared, so a choice on this menu starts
			// from None.
			if (initializationManager.initializationMode != InitializationManager.InitializationMode.None)
			{
				initializationManager.initializationMode = InitializationManager.InitializationMode.None;
			}

			fileSelector.items.AddRange(fileSelector.fileSelectors);
			fileSelector.items.Add(fileSelector.exitSelector);

			filePanel.items.Add(filePanel.playSelector);
			filePanel.items.Add(filePanel.nextCharacterSelector);
			filePanel.items.Add(filePanel.eraseSelector);

			filePanel.characterMaterial = filePanel.characterRenderer.sharedMaterial = new Material(filePanel.characterRenderer.sharedMaterial);

			for (int i = 0; i < numberOfFiles; i++)
			{
				ProgressInfo info = progressInfos[i] = new ProgressInfo();

				// The progress path is per slot, so it is pointed at slot i before reading;
				// SelectFile later repoints it at the highlighted slot.
				initializationManager.SetProgressPathFromLevelPath(i);
				var path = initializationManager.GetProgressPath();
				bool fileExists = File.Exists(path);

				// A missing file leaves the slot empty; a file that fails to read or deserialize
				// is logged and then handled as missing.
				if (fileExists)
				{
					try
					{
						ProgressSaver.SaveData progress;
						using (StreamReader reader = new StreamReader(path, Encoding.GetEncoding("utf-8")))
						{
							progress = (ProgressSaver.SaveData)serializer.Deserialize(reader, typeof(ProgressSaver.SaveData));
						}

						info.selectedCharacter = progress.selectedPlayerVariation;
						info.numberOfCutscenes = progress.numberOfCutscenes;
						info.watchedCutscenes = progress.watchedCutscenes.Length;
						info.blockedCharacters = progress.watchedCutscenes.Select(c => c.watchedAsPlayerVariation).ToArray();
						info.isEmpty = false;
					}
					catch
					{
						Debug.LogError("Could not deserialize savedata! The file may be corrupt.");

						fileExists = false;
					}
				}

				if (fileExists == false)
				{
					info.isEmpty = true;
					// Empty slot i starts with the i-th selectable character, which needs at least
					// numberOfFiles entries in selectableCharacters.
					info.selectedCharacter = humanVariations.selectableCharacters[i];
				}
			}

			// State machine initialization
			stateMachine = new StateMachine
			(
				(int)StateEnum.SelectFile,
				false,
				true,
				new StateMachine.State
				(
					OnSelectFileEnter,
					OnSelectFileUpdate,
					null,
					OnSelectFileExit
				),

				new StateMachine.State
				(
					OnFilePanelEnter,
					OnFilePanelUpdate,
					null,
					OnFilePanelExit
				)
			);
		}

		private void Start()
		{
			StartCoroutine(Initialize());
		}

		private IEnumerator Initialize()
		{
			yield return fadeCamera.FadeToClear();

			menuIsActive = true;
		}

		private void Update()
		{
			// These function keys are checked in every state, even while loading; the developer
			// toggle flips between Developer and None and logs the result.
			if (functionInputManager.PressedRevealSaveFolder())
			{
				SystemTools.RevealInExplorer(Path.GetDirectoryName(initializationManager.GetSettingsPath()));
			}

			if (functionInputManager.PressedDevevloperMode())
			{
				bool developerMode = initializationManager.initializationMode == InitializationManager.InitializationMode.Developer;

				if (developerMode)
				{
					initializationManager.initializationMode = InitializationManager.InitializationMode.None;
				}
				else
				{
					initializationManager.initializationMode = InitializationManager.InitializationMode.Developer;
				}

				Octopus.GetManager<DebugFeedManager>().LogSpecial("Developer mode: " + (initializationManager.initializationMode == InitializationManager.InitializationMode.Developer));
			}

			if (menuIsActive)
			{
				stateMachine.Update();
			}

			// Runs only after FadeOutAndStartGame showed the loading text and began the load; e.g.
			// progress 0.9 with the default curve and max 30 gives RoundToInt(27) = 27.
			if (loadingText.gameObject.activeInHierarchy && loadAsyncOperation != null)
			{
				int loadingProgressBetweenZeroAndMaxValue = Mathf.RoundToInt(loadingCurve.Evaluate(loadAsyncOperation.progress) * loadingMaxValue);

				loadingText.SetProgress(loadingProgressBetweenZeroAndMaxValue);

				mainMenuManager.SetNoiseProgress(loadingProgressBetweenZeroAndMaxValue);
			}
		}

		/// <summary>
		/// Without the flag, true only once the scene load has begun; with it, also true during the
		/// fade that precedes the load.
		/// </summary>
		public bool IsLoading(bool returnTrueIfFading = false)
		{
			if (returnTrueIfFading && loadingTriggered)
			{
				return true;
			}

			return loadAsyncOperation != null;
		}

		public StateEnum GetState()
		{
			return (StateEnum)stateMachine.GetCurrentState();
		}

		public float GetLoadingProgress()
		{
			if (loadAsyncOperation == null) return 0;

			return loadingCurve.Evaluate(loadAsyncOperation.progress);
		}

		/// <summary>
		/// Returns the highlighted slot's character variation, or -1 while the cursor is on the
		/// exit row.
		/// </summary>
		public int GetCharacterIndex()
		{
			var info = GetProgressInfo();
			if (info != null)
			{
				return info.selectedCharacter;
			}
			return -1;
		}

		/// <summary>
		/// Input stops and settings are saved before the fade, and the loading text is shown before
		/// the load begins so Update reports progress from its first frame.
		/// </summary>
		private IEnumerator FadeOutAndStartGame()
		{
			menuIsActive = false;

			loadingTriggered = true;

			settingsManager.SaveSettings();

			yield return fadeCamera.FadeToBlack();

			mainMenuManager.StartNoise();

			loadingText.gameObject.SetActive(true);

			loadAsyncOperation = SceneManager.LoadSceneAsync("World", LoadSceneMode.Single);
		}

		private IEnumerator FadeOutAndExit()
		{
			menuIsActive = false;
			settingsManager.SaveSettings();

			yield return fadeCamera.FadeToBlack();

			Application.Quit();
		}

		/// <summary>
		/// Null when the cursor is on the exit row.
		/// </summary>
		private ProgressInfo GetProgressInfo()
		{
			if (FileSelector.cursorIndex < numberOfFiles)
			{
				return progressInfos[FileSelector.cursorIndex];
			}

			return null;
		}

		private void OnSelectFileEnter()
		{
			UpdateFileCursor();
			SelectFile();
		}

		private void OnSelectFileUpdate()
		{
			if (generalInputManager.PressedUp())
			{
				// The modulus numberOfFiles + 1 spans the three slots plus the exit row.
				FileSelector.cursorIndex = MathTools.Repeat(FileSelector.cursorIndex - 1, numberOfFiles + 1);
				UpdateFileCursor();
				SelectFile();
				bleepManager.AllocateAndPlay(navigateVerticalBleep, transform);
			}

			if (generalInputManager.PressedDown())
			{
				FileSelector.cursorIndex = MathTools.Repeat(FileSelector.cursorIndex + 1, numberOfFiles + 1);
				UpdateFileCursor();
				SelectFile();
				bleepManager.AllocateAndPlay(navigateVerticalBleep, transform);
			}

			// If we can enter the character/file panel
			// and we press the "Right" button
			// Then we clip to the file panel
			if (FileSelector.cursorIndex <= numberOfFiles && (generalInputManager.PressedSubmit() || generalInputManager.PressedRight()))
			{
				// The exit row passes the index test, but SelectFile hides the panel root there,
				// so this check keeps the cursor out of the panel.
				if (CanEnterFilePanel())
				{
					stateMachine.ChangeState((int)StateEnum.FilePanel);
					bleepManager.AllocateAndPlay(navigateRightBleep, transform);
				}
			}

			// If it is the Exit selector and we confirm - exit the game
			if (FileSelector.cursorIndex == numberOfFiles && generalInputManager.PressedSubmit())
			{
				bleepManager.AllocateAndPlay(selectBleep, transform);
				StartCoroutine(FadeOutAndExit());
			}
		}

		private void OnSelectFileExit()
		{
			for (int i = 0; i < fileSelector.items.Count; i++)
			{
				// Leaving for the panel marks the chosen slot with the selected color instead of
				// the cursor color, so it stays marked while the panel has focus.
				fileSelector.items[i].color = FileSelector.cursorIndex == i ? selected : unselected;
			}
		}

		private void UpdateFileCursor()
		{
			for (int i = 0; i < fileSelector.items.Count; i++)
			{
				fileSelector.items[i].color = FileSelector.cursorIndex == i ? cursor : unselected;
			}
		}

		/// <summary>
		/// Updates the panel preview: a saved slot shows a white character, Load Game, erase and
		/// the ending count; an empty one a black silhouette with particles and Start New Game. It
		/// also points the progress path at this slot, which erase relies on.
		/// </summary>
		private void SelectFile()
		{
			ProgressInfo info = GetProgressInfo();

			if (info != null)
			{
				filePanel.root.SetActive(true);

				if (info.isEmpty == false)
				{
					filePanel.characterMaterial.SetColor("_Color", Color.white);
					filePanel.characterParticles.Stop();

					LocalizedText playSelectorText = filePanel.playSelector.GetComponent<LocalizedText>();
					playSelectorText.text = "{localized:Main Menu/Load Game}";
					playSelectorText.Refresh();

					filePanel.eraseSelector.gameObject.SetActive(true);
				
					var endingCountText = filePanel.endingCount.GetComponent<LocalizedText>();
					// Shows watched out of total cutscenes, e.g. 2 of 5, through string values 0
					// and 1.
					endingCountText.stringValues[0] = info.watchedCutscenes.ToString();
					endingCountText.stringValues[1] = info.numberOfCutscenes.ToString();;
					endingCountText.Refresh();

					filePanel.endingCount.gameObject.SetActive(true);
				}
				else
				{
					filePanel.characterMaterial.SetColor("_Color", Color.black);
					filePanel.characterParticles.Play();

					LocalizedText playSelectorText = filePanel.playSelector.GetComponent<LocalizedText>();
					playSelectorText.text = "{localized:Main Menu/Start New Game}";
					playSelectorText.Refresh();

					filePanel.eraseSelector.gameObject.SetActive(false);

					filePanel.endingCount.gameObject.SetActive(false);
				}

				initializationManager.SetProgressPathFromLevelPath(FileSelector.cursorIndex); 

				RefreshCharacterMesh();
			}

			if (info == null)
			{
				filePanel.root.SetActive(false);
			}
		}

		private bool CanEnterFilePanel()
		{
			return filePanel.root.activeInHierarchy;
		}

		private void OnFilePanelEnter()
		{
			// The panel always opens on the play row, and the character turns white even for an
			// empty slot, unlike its silhouette in the select state.
			filePanel.cursorIndex = 0;
			UpdateFilePanelCursor();
			RefreshSelectAnotherCharacter();

			filePanel.characterMaterial.SetColor("_Color", Color.white);
			filePanel.characterParticles.Stop();
		}

		private void OnFilePanelUpdate()
		{
			ProgressInfo info = GetProgressInfo();

			// Rows reachable here: with items ordered play, next, erase, an empty slot gives
			// IndexOf(next) + 1 = 2, leaving out erase, and a saved slot gives 3.
			var selectorCount = info.isEmpty ? filePanel.items.IndexOf(filePanel.nextCharacterSelector) + 1 : filePanel.items.IndexOf(filePanel.eraseSelector) + 1;

			// If it is the "Load game"
			// and we are submitting and the file is empty - load a new game
			if (filePanel.cursorIndex == filePanel.items.IndexOf(filePanel.playSelector) && info.isEmpty && generalInputManager.PressedSubmit())
			{
				// The start mode is written only in None mode; in Developer mode the World opens
				// the editor with this slot's files.
				if (initializationManager.initializationMode == InitializationManager.InitializationMode.None)
				{
					initializationManager.initializationMode = InitializationManager.InitializationMode.NewGame;
				}

				// The character is passed on in every mode, including Developer, where the mode
				// above is left unchanged.
				initializationManager.selectedCharacter = info.selectedCharacter;

				bleepManager.AllocateAndPlay(selectBleep, transform);
				StartCoroutine(FadeOutAndStartGame());
			}

			// If it is the "Load game"
			// and we are submitting and the file is not empty - load the game
			if (filePanel.cursorIndex == filePanel.items.IndexOf(filePanel.playSelector) && !info.isEmpty && generalInputManager.PressedSubmit())
			{
				// A saved game cannot go on as a character that already watched a cutscene; the
				// invalid sound plays and the hint particles flash instead.
				if (info.blockedCharacters.Contains(info.selectedCharacter) == false)
				{
					if (initializationManager.initializationMode == InitializationManager.InitializationMode.None)
					{
						initializationManager.initializationMode = InitializationManager.InitializationMode.LoadGame;
					}

					initializationManager.selectedCharacter = info.selectedCharacter;

					bleepManager.AllocateAndPlay(selectBleep, transform);
					StartCoroutine(FadeOutAndStartGame());
				}
				else
				{
					bleepManager.AllocateAndPlay(invalidBleep, transform);

					// Particle scale copies the hint's width and height, and adding
					// Vector3.forward sets z to 1 so the scale is not flat.
					filePanel.selectAnotherCharacterParticles.transform.localScale = (Vector3)filePanel.selectAnotherCharacter.sizeDelta + Vector3.forward;
					filePanel.selectAnotherCharacterParticles.Play();
				}
			}

			if (generalInputManager.PressedUp())
			{
				filePanel.cursorIndex = MathTools.Repeat(filePanel.cursorIndex - 1, selectorCount);
				UpdateFilePanelCursor();

				bleepManager.AllocateAndPlay(navigateVerticalBleep, transform);
			}

			if (generalInputManager.PressedDown())
			{
				filePanel.cursorIndex = MathTools.Repeat(filePanel.cursorIndex + 1, selectorCount);
				UpdateFilePanelCursor();

				bleepManager.AllocateAndPlay(navigateVerticalBleep, transform);
			}

			if (generalInputManager.PressedLeft() || generalInputManager.PressedCancel())
			{
				stateMachine.ChangeState((int)StateEnum.SelectFile);
				bleepManager.AllocateAndPlay(navigateLeftBleep, transform);
				// Returning skips the rest of this frame's panel handling after the state change.
				return;
			}
			else
			{
				if (filePanel.cursorIndex == filePanel.items.IndexOf(filePanel.nextCharacterSelector) && generalInputManager.PressedSubmit())
				{
					bleepManager.AllocateAndPlay(selectBleep, transform);

					// Cycles to the next selectable character; e.g. with [4, 7, 9] and 9 selected,
					// index 2 becomes 3 % 3 = 0, giving 4. A character not in the list leaves
					// index 0, so the result is index 1 modulo the length.
					int currentIndex = 0;

					for (int i = 0; i < humanVariations.selectableCharacters.Length; i++)
					{
						if (humanVariations.selectableCharacters[i] == info.selectedCharacter)
						{
							currentIndex = i;
							break;
						}
					}

					currentIndex++;
					currentIndex %= humanVariations.selectableCharacters.Length;

					info.selectedCharacter = humanVariations.selectableCharacters[currentIndex];

					RefreshCharacterMesh();
					RefreshSelectAnotherCharacter();
				}

				if (filePanel.cursorIndex == filePanel.items.IndexOf(filePanel.eraseSelector))
				{
					// Pressing submit starts the countdown; each held frame takes off deltaTime
					// and tints the row along eraseGradient, e.g. with eraseTime 1 and 0.25 s left
					// the gradient is read at 0.75.
					if (generalInputManager.PressedSubmit())
					{
						filePanel.eraseCountdown = filePanel.eraseTime;
					}
					else
					{
						if (generalInputManager.HoldingSubmit() && filePanel.eraseCountdown > 0f)
						{
							filePanel.eraseCountdown = Mathf.Max(filePanel.eraseCountdown - Time.deltaTime, 0f);

							filePanel.eraseSelector.color = filePanel.eraseGradient.Evaluate(1 - filePanel.eraseCountdown / filePanel.eraseTime);

							if (filePanel.eraseCountdown == 0f)
							{
								// The path points at this slot because SelectFile set it on
								// highlight; after deleting, the slot is marked empty and the menu
								// returns to slot selection, whose enter handler redraws it as
								// empty, and the return skips the rest of the frame.
								var path = initializationManager.GetProgressPath();
								File.Delete(path);

								info.isEmpty = true;

								stateMachine.ChangeState((int)StateEnum.SelectFile);

								return;
							}
						}
						else
						{
							// Letting go early resets the countdown and restores the row colors
							// the gradient overwrote.
							if (filePanel.eraseCountdown != 0)
							{
								UpdateFilePanelCursor();
								filePanel.eraseCountdown = 0;
							}
						}
					}
				}
			}

			// The erase voice starts on the first held frame at pitchCurve(1), then follows the
			// remaining fraction each frame; releasing submit or leaving the row frees it.
			if (filePanel.cursorIndex == filePanel.items.IndexOf(filePanel.eraseSelector) && generalInputManager.HoldingSubmit())
			{
				if (eraseVoice == null)
				{
					eraseVoice = loopManager.GetFreeVoice().Take(transform);
					eraseVoice.Play(eraseBleep, 1.0f, pitchCurve.Evaluate(1.0f));
				}

				eraseVoice.SetPitchMultiplier(pitchCurve.Evaluate(filePanel.eraseCountdown / filePanel.eraseTime));
			}
			else
			{
				if (eraseVoice != null)
				{
					eraseVoice.ReleaseVoice();
					eraseVoice = null;
				}
			}
		}

		/// <summary>
		/// Frees any playing erase voice and clears panel highlights and the hint, so nothing from
		/// the panel stays visible in the select state.
		/// </summary>
		private void OnFilePanelExit()
		{
			if (eraseVoice != null)
			{
				eraseVoice.ReleaseVoice();
				eraseVoice = null;
			}

			for (int i = 0; i < filePanel.items.Count; i++)
			{
				filePanel.items[i].color = unselected;
			}

			filePanel.selectAnotherCharacter.gameObject.SetActive(false);
		}

		private void UpdateFilePanelCursor()
		{
			for (int i = 0; i < filePanel.items.Count; i++)
			{
				filePanel.items[i].color = filePanel.cursorIndex == i ? cursor : unselected;
			}
		}

		/// <summary>
		/// Shows the standing mesh of the slot's selected variation, or no mesh on the exit row.
		/// </summary>
		private void RefreshCharacterMesh()
		{
			ProgressInfo info = GetProgressInfo();

			if (info != null)
			{
				filePanel.characterFilter.sharedMesh = humanVariations.variations[info.selectedCharacter].normalState.standing;
			}
			else
			{
				filePanel.characterFilter.sharedMesh = null;
			}
		}

		/// <summary>
		/// The select-another-character hint shows only for a saved slot whose selected character
		/// is in blockedCharacters.
		/// </summary>
		private void RefreshSelectAnotherCharacter()
		{
			var info = GetProgressInfo();

			if (info == null || info.isEmpty)
			{
				filePanel.selectAnotherCharacter.gameObject.SetActive(false);
			}
			else
			{
				filePanel.selectAnotherCharacter.gameObject.SetActive(info.blockedCharacters.Contains(info.selectedCharacter));
			}
		}

		/// <summary>
		/// Destroys the material copy made in Awake.
		/// </summary>
		private void OnDestroy()
		{
			if (filePanel.characterMaterial != null)
			{
				Destroy(filePanel.characterMaterial);
			}
		}
	}
}
