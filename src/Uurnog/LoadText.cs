/*
 * Shows loading progress as a percentage through the attached LocalizedText and, when the player's
 * preferences allow it, starts a minigame under the loading camera once progress reaches
 * minigameStartValue. loadGameMode moves only forward from Waiting to Running to Ended, so the
 * game is created at most once and its coins are collected at most once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class LoadText : MonoBehaviour
	{
		public int minigameStartValue = 40;

		private enum LoadGameMode { Waiting, Running, Ended }

		/// <summary>
		/// Starts at Waiting, the enum's first value; SetProgress moves it to Running and ExitGame
		/// moves it to Ended.
		/// </summary>
		private LoadGameMode loadGameMode;

		public Camera loadingCamera;

		public PreferenceSelector preferenceSelector;

		private PreferencesModule _preferences;
		private PreferencesModule preferences
		{
			get
			{
				if (_preferences == null)
				{
					_preferences = preferenceSelector.GetPreferences();
				}
				return _preferences;
			}
		}

		public DungeonDangerously.Game loadingGame;

		public DungeonDangerously.Game activeGame { get; private set; }

		private Text text;

		private int collectedCoins;

		private LocalizedText _localizedText;
		private LocalizedText localizedText
		{
			get
			{
				if (_localizedText == null)
				{
					_localizedText = GetComponent<LocalizedText>();
				}
				return _localizedText;
			}
		}

		public void SetProgress(int value)
		{
			if (text == null)
			{
				text = GetComponent<Text>();
			}
			// Slot 0 of the localized string gets the value with a percent sign, e.g. 15 shows as
			// "15%".
			localizedText.stringValues[0] = value + "%";
			localizedText.Refresh();

			if (loadingGame == null) return;

			// The Waiting check stops later progress calls from creating a second game once one
			// has started.
			if (preferences.minigameDuringLoading && value >= minigameStartValue && loadGameMode == LoadGameMode.Waiting)
			{
				loadGameMode = LoadGameMode.Running;
				activeGame = Instantiate(loadingGame, loadingCamera.transform, false) as DungeonDangerously.Game;
				activeGame.Initialize();
			}
		}

		/// <summary>
		/// Collects coins from the running game once and remembers them; later calls return the
		/// same count, and 0 if no game ever started.
		/// </summary>
		public int ExitGame()
		{
			if (loadGameMode == LoadGameMode.Running)
			{
				collectedCoins = activeGame.ExitGame();
				loadGameMode = LoadGameMode.Ended;
			}

			return collectedCoins;
		}
	}
}
