/*
 * Coordinates level loading and progress saving. Initialize sets up both savers; LoadLevel then
 * resolves the mode and initialization managers and the file paths, which Update, SaveLevel and
 * the progress saves rely on. Progress is saved either at once through SaveProgress or after
 * SaveProgressDelayed arms a countdown that Update runs down. Saves are skipped outside play mode
 * or during mode changes, when a non-critical save meets the critical-only preference, and
 * optionally outside save rooms.
 */
using System.Collections;
using System.Collections.Generic;
using Gadgets;
using DravaVia;
using UnityEngine;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using System;

namespace Uurnog {
	public class SaveManager: OctopusManagerBase {
		#region MEMBERS!
		public PreferenceSelector preferenceSelector;
		[Header("Level")]
		public LevelSaver levelSaver;
		public LevelSaver.LevelData defaultLevelData;
		[Header("General")]
		public int zipCodePage = 850;
		[Header("Game Progress")]
		public float progressSaveDelay = 0.3f;
		/// <summary>
		/// -1 means no delayed save is pending; any other value is the seconds left before Update
		/// saves.
		/// </summary>
		float progressSaveCountdown = -1;
		[Header("Loading Progress Indicator")]
		public LoadText loadingText;
		/// <summary>
		/// Context string handed to the save that the countdown eventually triggers.
		/// </summary>
		public string delayedSaveContext;
		public ProgressSaver progressSaver;

		ModeManager modeManager;
		InitializationManager initializationManager;
		string levelPath;
		string progressPath;
		#endregion
		#region OCTOPUS OVERRIDES!
		public override void OnAwake() {

		}
		#endregion
		#region INITIALIZATION!
		public void Initialize() {
			levelSaver.Initialize();
			progressSaver.Initialize();
		}
		#endregion
		#region LOADING AND CREATION!
		public IEnumerator LoadLevel() {
			using (new Timekeeper("Load Level")) {			
				loadingText.gameObject.SetActive(true);


				ZipConstants.DefaultCodePage = zipCodePage;

				modeManager = Octopus.GetManager<ModeManager>();
				initializationManager = Octopus.GetManager<InitializationManager>();

				// Paths are stored here and reused by SaveLevel and every progress save.
				levelPath = initializationManager.GetLevelPath();
				progressPath = initializationManager.GetProgressPath();

				CoroutineWithData cd = new CoroutineWithData(this, levelSaver.TryGenerateSaveDataFromFile(levelPath));
				yield return cd.coroutine;

				// A null result means the level file could not be read.
				if (cd.result != null) {
					// If the file exists and everything went well, create the level from save data instead.
					yield return StartCoroutine(levelSaver.CreateLevelFromData((LevelSaver.SaveData)cd.result));
				} else {
					// Falling back to the default level is allowed only for a new game; any other
					// mode throws.
					if (initializationManager.initializationMode != InitializationManager.InitializationMode.NewGame)
						throw new InvalidOperationException("The level failed to load!");

					// If the file load fails, it means it doesn't exist. We're ready to create the level from the default data.
					LevelSaver.SaveData defaultSaveData = new LevelSaver.SaveData();
					defaultSaveData.levelData = defaultLevelData;

					yield return levelSaver.CreateLevelFromData(defaultSaveData);
				}

				// The coin count is kept and returned as the last yielded value, after the loading
				// game has ended.
				int coins = loadingText.ExitGame();

				while (loadingText.activeGame != null)
					yield return null;

				loadingText.gameObject.SetActive(false);


				if (Octopus.HasManager<MainMenuManager>()) {
					MainMenuManager main = Octopus.GetManager<MainMenuManager>();
					main.StopNoise();
				}

				yield return coins;
			}
		}
		void Update() {
			// modeManager is assigned in LoadLevel, so nothing runs before a level has started
			// loading.
			if (modeManager == null)
				return;
			// Checks if the game should not be saved.
			if (modeManager.IsChangingModeOrExiting() || modeManager.GetMode() != ModeManager.Mode.Play) {
				// Leaving play mode or changing modes cancels any pending delayed save.
				progressSaveCountdown = -1f; // So we can't save! scram!
			}

			if (progressSaveCountdown != -1f) {
				// Clamped at zero so the save fires exactly once: with a 0.3 s delay and 0.1 s
				// frames it fires on the third frame.
				progressSaveCountdown = Mathf.Max(progressSaveCountdown - Time.deltaTime, 0f); // CountDOWN.
				if (progressSaveCountdown == 0f) {
					// Passed as critical, since the preference check already ran when the delayed
					// save was requested.
					SaveProgress(true, false, delayedSaveContext);
					progressSaveCountdown = -1f;
				}
			}
		}
		/// <summary>
		/// Saves one last time on quit if a level was loaded; the mode checks in SaveProgress still
		/// apply.
		/// </summary>
		void OnApplicationQuit() {
			if (modeManager != null)
				SaveProgress(true, false, "Application Quit");
		}
		#endregion
		#region SAVING PROGRESS AND LEVEL!
		public void SaveLevel() {
			using (new Timekeeper("Save Level")) {
				LevelSaver.LevelData data;
				Telravan.Layout layout;
				List<TilemapEndRelay.TilemapEndProduct> tileNumbers;
				if (levelSaver.TryGenerateDataFromScene(out data, out layout, out tileNumbers)) {
					levelSaver.SaveToFile(levelPath, data, layout, tileNumbers);
				}
			}
		}

		public ProgressSaver.SaveData GenerateSaveDataFromFile() {
			return progressSaver.GenerateSaveDataFromFile(progressPath);
		}

		public IEnumerator CreatePlayObjectsFromData(ProgressSaver.SaveData progressSaveData)
		{
			yield return progressSaver.CreatePlayObjectsFromData(progressSaveData);
		}

		// Fixes the amount of saves into one every 0.3 seconds.
		// Minimizes stuttering during the game, at no visual issues.
		// So no progress will be lost!
		public void SaveProgressDelayed(bool critical, bool onlyIfInSaveroom, string context) {
			// Each accepted call restarts the countdown, so a burst of requests leads to one save
			// progressSaveDelay seconds after the last one.
			if (!critical && preferenceSelector.GetPreferences().criticalSavesOnly)
				return;

			if (modeManager.IsChangingModeOrExiting() || modeManager.GetMode() != ModeManager.Mode.Play)
				return;

			if (onlyIfInSaveroom && !modeManager.currentZone.isSaveRoom)
				return;

			progressSaveCountdown = progressSaveDelay;
			delayedSaveContext = context;
		}
		// Critical saves are performed even when the player only wants critical saves.
		public void SaveProgress(bool critical, bool onlyIfInSaveroom, string context, bool skipModeCheck = false) {
			if (!critical && preferenceSelector.GetPreferences().criticalSavesOnly)
				return;

			// skipModeCheck bypasses both the play-mode and save-mode checks, but not the
			// preference and save-room checks.
			if (!skipModeCheck) {
				if (modeManager.IsChangingModeOrExiting() || modeManager.GetMode() != ModeManager.Mode.Play)
					return;

				// Only the LoadAndSave and StartNewGame save modes write progress.
				if (modeManager.GetSaveMode() != ModeManager.SaveMode.LoadAndSave && modeManager.GetSaveMode() != ModeManager.SaveMode.StartNewGame)
					return;
			}

			if (onlyIfInSaveroom && !modeManager.currentZone.isSaveRoom)
				return;

			using (new Timekeeper("Save Progress")) {
				// Data is gathered here on the main thread; SaveToFile only queues the bytes for
				// the background write.
				ProgressSaver.SaveData data = progressSaver.GenerateDataFromScene(); // Saving data...
				progressSaver.SaveToFile(progressPath, data, context); // Saving... also data o.o

				// An immediate save also cancels any pending delayed save.
				progressSaveCountdown = -1;
			}
		}
		#endregion

		void OnDestroy() {
			
		}
	}
}
