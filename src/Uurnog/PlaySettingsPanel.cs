/*
 * Shows and edits the builder's play settings. Each handler writes the chosen value into a
 * settings manager and calls RefreshPanel, which restyles every button from the stored values.
 * Each button array is indexed by enum value: button i stands for value i and gets the selected
 * sprite when it matches. Savegame start and backpack options are kept only in LoadAndSave mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
    public class PlaySettingsPanel : MonoBehaviour
    {
        public Sprite normal;
        public Sprite selected;
        public Sprite disabled;
        public UnityEngine.UI.Image[] saveModeButtons;
        public UnityEngine.UI.Image[] startFromButtons;
        public UnityEngine.UI.Image[] backpackButtons;
        public UnityEngine.UI.Image[] characterButtons;
        public UnityEngine.UI.Image[] musicButtons;
        public UnityEngine.UI.Toggle useCutsceneTagsInBuilder;
        public UnityEngine.UI.Toggle freeCamera;
        public HumanVariations humanVariations;

        private InitializationManager initializationManager;
        private BuilderSettingsManager builderSettingsManager;

        private void Awake()
        {
            initializationManager = DravaVia.Octopus.GetManager<InitializationManager>();
            builderSettingsManager = DravaVia.Octopus.GetManager<BuilderSettingsManager>();
        }

        public void OnChangeFreeCamera()
        {
            builderSettingsManager.freeCamera = freeCamera.isOn;
        }

        public void OnChangeUseCutsceneTagsInBuilder()
        {
            builderSettingsManager.useCutsceneTagsInBuilder = useCutsceneTagsInBuilder.isOn;
        }

        /// <summary>
        /// newMode is cast straight to the enum, so each button's int must equal its enum value.
        /// Leaving LoadAndSave moves a Savegame start point to Current and a Savegame backpack mode
        /// to On, so neither keeps a Savegame value.
        /// </summary>
        public void OnChangeSaveMode(int newMode)
        {
            builderSettingsManager.saveMode = (ModeManager.SaveMode)newMode;

            if(builderSettingsManager.saveMode != ModeManager.SaveMode.LoadAndSave)
            {
                if(builderSettingsManager.startFrom == ModeManager.StartFrom.Savegame)
                {
                    builderSettingsManager.startFrom = ModeManager.StartFrom.Current;
                }

                if(builderSettingsManager.backpackMode == ModeManager.BackpackMode.Savegame)
                {
                    builderSettingsManager.backpackMode = ModeManager.BackpackMode.On;
                }
            }

            RefreshPanel();
        }

        public void OnChangeStartFrom(int newMode)
        {
            builderSettingsManager.startFrom = (ModeManager.StartFrom)newMode;
            RefreshPanel();
        }

        public void OnChangeBackpackMode(int newMode)
        {
            builderSettingsManager.backpackMode = (ModeManager.BackpackMode)newMode;
            RefreshPanel();
        }

        public void OnChangeMusicMode(int newMode)
        {
            builderSettingsManager.musicMode = (ModeManager.MusicMode)newMode;
            RefreshPanel();
        }

        public void OnChangeCharacter(int newCharacter)
        {
            // newCharacter indexes selectableCharacters, in the same order characterButtons uses
            // in RefreshPanel.
            initializationManager.selectedCharacter = humanVariations.selectableCharacters[newCharacter];
            RefreshPanel();
        }

        void OnEnable()
        {
            // Refreshing on enable shows values that changed while the panel was hidden.
            RefreshPanel();
        }

        public void RefreshPanel()
        {
            for(int i = 0; i < saveModeButtons.Length; i++)
            {
                saveModeButtons[i].sprite = (builderSettingsManager.saveMode == (ModeManager.SaveMode)i) ? selected : normal;
            }

            for(int i = 0; i < startFromButtons.Length; i++)
            {
                startFromButtons[i].sprite = (builderSettingsManager.startFrom == (ModeManager.StartFrom)i) ? selected : normal;
            }

            for(int i = 0; i < backpackButtons.Length; i++)
            {
                backpackButtons[i].sprite = (builderSettingsManager.backpackMode == (ModeManager.BackpackMode)i) ? selected : normal;
            }

            for(int i = 0; i < musicButtons.Length; i++)
            {
                musicButtons[i].sprite = (builderSettingsManager.musicMode == (ModeManager.MusicMode)i) ? selected : normal;
            }

            for(int i = 0; i < characterButtons.Length; i++)
            {
                // Button i is matched to selectableCharacters[i], so that list needs at least as
                // many entries as there are buttons.
                characterButtons[i].sprite = (humanVariations.selectableCharacters[i] == initializationManager.selectedCharacter) ? selected : normal;
            }

            bool loadAndSave = builderSettingsManager.saveMode == ModeManager.SaveMode.LoadAndSave;
            // Outside LoadAndSave, start-from button 3 and backpack button 2 stop taking clicks.
            // The disabled sprite then overwrites whatever the loops above set, so this step has
            // to come after them.
            startFromButtons[3].GetComponent<Button>().enabled = loadAndSave;
            backpackButtons[2].GetComponent<Button>().enabled = loadAndSave;

            if(!loadAndSave)
            {
                startFromButtons[3].sprite = disabled;
                backpackButtons[2].sprite = disabled;
            }

            // The toggles are set from the stored values, so they show what the settings manager
            // holds.
            freeCamera.isOn = builderSettingsManager.freeCamera;
            useCutsceneTagsInBuilder.isOn = builderSettingsManager.useCutsceneTagsInBuilder;
        }


    }
}
