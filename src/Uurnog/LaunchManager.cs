/*
 * Drives the launcher's settings screen. Initialize checks the launch command line for screen
 * arguments, falls back to a small window if they are missing, and fills the dropdowns from
 * SettingsManager. OnChangeSetting copies the dropdowns back into the shared settings object and
 * applies quality settings. The resolution list is rebuilt whenever the display mode changes, and
 * OnLaunch saves the settings and loads the main menu.
 */
using System.Collections.Generic;
using DravaVia;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using Rewired;

namespace Uurnog
{
    public class LaunchManager : OctopusManagerBase
    {
        /// <summary>
        /// Stays false until Initialize finishes, so dropdown callbacks fired while it fills the
        /// controls are ignored by OnChangeSetting.
        /// </summary>
        bool initialized;

        SettingsManager settingsManager;
        SettingsManager.Settings settings;

        List<Resolution> uniqueResolutions = new List<Resolution>();
        List<string> uniqueResolutionStrings = new List<string>();

        /// <summary>
        /// Windowed size used when the screen arguments are missing or the launcher opened
        /// fullscreen.
        /// </summary>
        public int fallbackWidth = 700, fallbackHeight = 500;
        public int windowedMargin = 100;

        public Dropdown resolution, displayMode, antialiasing, bloom, vsync, controllerVibration;

        public override void OnAwake()
        {
        }

        public void Initialize()
        {
            this.settingsManager = Octopus.GetManager<SettingsManager>();
            this.settings = this.settingsManager.settings;

            string[] arguments = Environment.GetCommandLineArgs();
            bool commandLinePresenceFullscreen = false, commandLinePresenceWidth = false, commandLinePresenceHeight = false;
            // Only the presence of the flag names is checked, not their values.
            if (arguments != null)
            {
                for (int i = 0; i < arguments.Length; i++)
                {
                    if (arguments[i].Trim() == "-screen-fullscreen")
                    {
                        commandLinePresenceFullscreen = true;
                    }
                    if (arguments[i].Trim() == "-screen-width")
                    {
                        commandLinePresenceWidth = true;
                    }
                    if (arguments[i].Trim() == "-screen-height")
                    {
                        commandLinePresenceHeight = true;
                    }
                }
                if (!commandLinePresenceFullscreen || !commandLinePresenceWidth || !commandLinePresenceHeight)
                {
                    Debug.LogWarning("Required command lines missing! Using fallback.");
                    Screen.SetResolution(fallbackWidth, fallbackHeight, false);
                }
                else if (Screen.fullScreen)
                {
                    Debug.LogWarning("Launcher started in fullscreen! Using fallback.");
                    Screen.SetResolution(fallbackWidth, fallbackHeight, false);
                }
            }

            this.displayMode.value = this.settings.displayMode; // First to know if it'll show windowed or fullscreen options only. Necessary to determine unique resolutions.
            PopulateResolutionList();
            SelectBestResolution(this.settings.width, this.settings.height);
            // Saved here so a resolution corrected by SelectBestResolution is written back at
            // once.
            this.settingsManager.SaveSettings();
            this.antialiasing.value = this.settings.antialiasQuality;
            this.bloom.value = this.settings.bloomQuality;
            this.vsync.value = this.settings.vsyncQuality;
            this.controllerVibration.value = this.settings.controllerVibration;

            this.settingsManager.ApplyQualitySettings();

            this.initialized = true;
        }

        /// <summary>
        /// Rebuilds the list of distinct width-and-height pairs and the dropdown options. Each
        /// dropdown index matches the same index in uniqueResolutions.
        /// </summary>
        void PopulateResolutionList()
        {
            Resolution[] resolutions = Screen.resolutions;
            this.uniqueResolutions.Clear();
            this.uniqueResolutionStrings.Clear();
            for (int index = 0; index < resolutions.Length; index++)
            {
                // Screen.resolutions can repeat a size at several refresh rates, so only the first
                // of each size is kept.
                if (this.uniqueResolutions.FindIndex(r => r.width == resolutions[index].width && r.height == resolutions[index].height) == -1)
                {
                    if (this.settings.displayMode == 0) // Windowed mode only
                    {
                        // In windowed mode a size must be at least windowedMargin smaller than the
                        // desktop in both directions. Example: on a 1920x1080 desktop with a
                        // margin of 100, 1280x1024 is dropped because 1024 exceeds 980.
                        if (resolutions[index].width > Screen.currentResolution.width - this.windowedMargin)
                        {
                            continue;
                        }
                        if (resolutions[index].height > Screen.currentResolution.height - this.windowedMargin)
                        {
                            continue;
                        }
                    }

                    this.uniqueResolutions.Add(resolutions[index]);
                    this.uniqueResolutionStrings.Add(resolutions[index].width + " X " + resolutions[index].height);
                }
            }
            this.resolution.ClearOptions();
            this.resolution.AddOptions(this.uniqueResolutionStrings);
        }

        /// <summary>
        /// Chooses the exact width-and-height match, or the last entry if there is none, and writes
        /// the chosen size into settings. Example: with three entries and a target of 1366x768 not
        /// among them, index 2 is chosen.
        /// </summary>
        void SelectBestResolution(int targetWidth, int targetHeight)
        {
            int match = 0;
            for (int i = 0; i < this.uniqueResolutions.Count; i++)
            {
                if (targetWidth == this.uniqueResolutions[i].width)
                {
                    if (targetHeight == this.uniqueResolutions[i].height)
                    {
                        match = i;
                        break;
                    }
                }

                match = this.uniqueResolutions.Count - 1; // If resoltion cannot be found, open in the highest resolution.
            }

            // Setting the dropdown value can fire its change callback, which blockOnChangeSettings
            // or initialized turns away.
            this.resolution.value = match;
            this.settings.width = this.uniqueResolutions[match].width;
            this.settings.height = this.uniqueResolutions[match].height;
        }

        /// <summary>
        /// Guards against re-entry, since rebuilding and selecting the resolution dropdown inside
        /// OnChangeSetting triggers OnChangeSetting again.
        /// </summary>
        bool blockOnChangeSettings;

        public void OnChangeSetting()
        {
            if (!this.initialized || this.blockOnChangeSettings)
            {
                return;
            }
            this.blockOnChangeSettings = true;

            // Read before the list is rebuilt, so the same size can be selected again if the new
            // display mode still offers it; an out-of-range index yields 0x0, which falls back to
            // the last entry.
            int previousWidth = this.resolution.value < this.uniqueResolutions.Count ? this.uniqueResolutions[this.resolution.value].width : 0;
            int previousHeight = this.resolution.value < this.uniqueResolutions.Count ? this.uniqueResolutions[this.resolution.value].height : 0;

            this.settings.displayMode = this.displayMode.value;
            PopulateResolutionList();
            SelectBestResolution(previousWidth, previousHeight);

            this.settings.antialiasQuality = antialiasing.value;
            this.settings.bloomQuality = bloom.value;
            this.settings.vsyncQuality = vsync.value;
            this.settings.controllerVibration = controllerVibration.value;

            this.settingsManager.ApplyQualitySettings();

            // Makes every localized control in the scene run its refresh on the next LateUpdate.
            LocalizedUIControlBase.RefreshAll();

            this.blockOnChangeSettings = false;
        }

        /// <summary>
        /// Settings changed in the dropdowns are only written to disk here or in Initialize.
        /// </summary>
        public void OnLaunch()
        {
            this.settingsManager.SaveSettings();
            SceneManager.LoadScene("Main Menu");
        }

        /// <summary>
        /// Hands a fixed store address to Application.OpenURL.
        /// </summary>
        public void OpenWebsite()
        {
            Application.OpenURL("https://www.humblebundle.com/store/uurnog-uurnlimited");
        }
    }
}
