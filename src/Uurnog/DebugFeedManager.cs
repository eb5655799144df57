/*
 * Shows recent Unity log messages as a colour-coded on-screen feed that fades over time, plus an
 * animated frame-time label. HandleLog is subscribed in Awake and filters each message by type
 * against the selected DebugFeedPreferences. Messages that pass go through Add, which caps the
 * list and rebuilds the text, and Update counts down each entry's lifetime and drops expired ones.
 * Other managers post notices through LogSpecial, which skips the type filters. After the first
 * assert or exception, HandleLog ignores every later message, but LogSpecial entries still appear.
 */
using System.Collections.Generic;
using System.Linq;
using DravaVia;
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
    public class DebugFeedManager : OctopusManagerBase
    {
        /// <summary>
        /// Serializable so it can be edited and stored as part of the preferences returned by
        /// PreferenceSelector.
        /// </summary>
        [System.Serializable]
        public class DebugFeedPreferences
        {
            public enum LogMode
            {
                Off,
                DeveloperOnly,
                On
            }

            /// <summary>
            /// DeveloperOnly shows plain logs only while InitializationManager is in Developer
            /// mode.
            /// </summary>
            public LogMode logs = LogMode.DeveloperOnly;
            public bool warnings = true;
            public bool errors = true;
            public bool exceptions = true;
            public bool asserts = true;
            public bool specialLogs = true;
            /// <summary>
            /// Read once in Awake to show or hide the frame-time label.
            /// </summary>
            public bool fpsInfo = true;
        }

        InitializationManager initializationManager;
        FunctionInputManager functionInputManager;
        /// <summary>
        /// Must be assigned before Awake runs, since Awake reads the preferences from it straight
        /// away.
        /// </summary>
        public PreferenceSelector preferencecSelector;
        DebugFeedPreferences preferences;

        /// <summary>
        /// Update shows one frame per rendered frame, so the wave scrolls at the frame rate.
        /// </summary>
        readonly string[] fpsAnimation = new string[]
        {
            "¯`·.,.·´",
            "`·.,.·´¯",
            "·.,.·´¯`",
            ".,.·´¯`·",
            ",.·´¯`·.",
            ".·´¯`·.,",
            "·´¯`·.,.",
            "´¯`·.,.·"
        };
        int fpsAnimationFrame;

        public Text feedText;
        public Text fpsInfo;
        public float timeVisible = 6.0f;
        public float exceptionTimeVisible = 30.0f;
        /// <summary>
        /// Add drops the oldest entries beyond this count; at 0 or below the feed is always
        /// emptied.
        /// </summary>
        public int maxItems = 16;
        /// <summary>
        /// Indexed by (int)LogType (Error 0, Assert 1, Warning 2, Log 3, Exception 4), so it needs
        /// at least five colours in that order.
        /// </summary>
        public Color32[] typeColors;
        public Camera debugCamera;
        public Transform minigamePositioner;
        public Color32 specialColor = Color.green;

        /// <summary>
        /// A warning starting with one of these is handled as a plain log, so it takes the log
        /// colour and the log filters.
        /// </summary>
        public string[] convertWarningToLogPrefixes = new string[]
        {
            "Joystick disconnected"
        };

        /// <summary>
        /// One feed line, which is already wrapped in its rich-text colour tag.
        /// </summary>
        class Status
        {
            public string text;
            public float remainingTime;

            public Status(string text, float time)
            {
                this.text = text;
                this.remainingTime = time;
            }
        }

        /// <summary>
        /// Oldest first; RefreshText joins the entries in this order.
        /// </summary>
        List<Status> feed = new List<Status>();

        /// <summary>
        /// Static, so the F11 toggle is shared by all instances and persists across scene loads.
        /// </summary>
        static bool hideLogs = false;
        /// <summary>
        /// Set once by an assert or exception and never cleared.
        /// </summary>
        bool stop;

        void Awake()
        {
            this.initializationManager = Octopus.GetManager<InitializationManager>();
            this.functionInputManager = Octopus.GetManager<FunctionInputManager>();
            this.preferences = this.preferencecSelector.GetPreferences().debugFeedPreferences;

            // Clears whatever text the label held in the scene.
            RefreshText();

            // Removed again in OnDestroy so a destroyed manager stops receiving messages.
            Application.logMessageReceived += HandleLog;

            this.fpsInfo.gameObject.SetActive(this.preferences.fpsInfo);
        }

        public override void OnAwake()
        {
        }

        void OnDestroy()
        {
            Application.logMessageReceived -= HandleLog;
        }

        /// <summary>
        /// Every path that shows a line goes through here, so the cap and the label refresh always
        /// happen together.
        /// </summary>
        void Add(Status status)
        {
            feed.Add(status);

            while (feed.Count > maxItems)
            {
                feed.RemoveAt(0);
            }

            RefreshText();
        }

        void Update()
        {
            if (this.functionInputManager.PressedListHumans())
            {
                ListHumans();
            }

            if (this.functionInputManager.PressedHideLogs())
            {
                // The notice goes through LogSpecial, so it appears even while plain logs are
                // hidden.
                hideLogs = !hideLogs;
                LogSpecial("Hide Logs: " + hideLogs);
            }

            if (this.fpsInfo.gameObject.activeInHierarchy)
            {
                // Wraps after the eighth frame back to the first.
                this.fpsAnimationFrame = (this.fpsAnimationFrame + 1) % this.fpsAnimation.Length;
                // Example: an unscaled delta of 0.02 s gives "20.0 ms (50 fps)" after the wave
                // frame.
                this.fpsInfo.text = this.fpsAnimation[this.fpsAnimationFrame] + " " + string.Format("{0:0.0} ms ({1:0.} fps)",
                    Time.unscaledDeltaTime * 1000.0f, 1.0f / Time.unscaledDeltaTime);
            }

            if (this.feed.Count == 0)
            {
                return;
            }

            int before = feed.Count;
            for (int i = 0; i < this.feed.Count; i++)
            {
                // An entry is removed on the first frame its time is already at or below zero, so
                // it lasts about one frame longer than its time.
                if (this.feed[i].remainingTime <= 0.0f)
                {
                    this.feed.RemoveAt(i);
                    // Steps back so the entry that shifted into slot i is not skipped.
                    i--;
                    continue;
                }

                this.feed[i].remainingTime -= Time.deltaTime;
            }
            // The text is rebuilt only when something expired, not every frame.
            if (before != this.feed.Count)
            {
                RefreshText();
            }
        }

        /// <summary>
        /// Logs an entry for each human spawner and each door spawner whose floatB is non-zero,
        /// sorted by key. Spawners are searched under the zone root, inactive ones included. Human
        /// spawners are keyed by configuration variation, and door spawners by rounded floatA. The
        /// result goes through Debug.Log and so back into HandleLog and its filters.
        /// </summary>
        void ListHumans()
        {
            if (!Octopus.HasManager<ZoneManager>())
            {
                return;
            }

            if (!Octopus.HasManager<SpawnManager>())
            {
                return;
            }

            var zoneManager = Octopus.GetManager<ZoneManager>();
            var spawnManager = Octopus.GetManager<SpawnManager>();

            var results = new Dictionary<int, List<string>>();
            var spawners = zoneManager.zoneRoot.GetComponentsInChildren<Spawner>(true);
            int maxIndex = -1;
            for (int i = 0; i < spawners.Length; i++)
            {
                Configuration c = spawners[i].GetConfiguration(false);
                var spawnable = spawnManager.GetSpawnableInfoByPrefabID(c.prefabID).prefab;
                var human = spawnable as HumanBase;
                if (human != null)
                {
                    AddHuman(results, c.variation, spawners[i].GetZone().name);
                    maxIndex = Mathf.Max(maxIndex, c.variation);
                }

                var door = spawnable as RegularDoor;
                if (door != null && !Mathf.Approximately(c.floatB, 0.0f))
                {
                    AddHuman(results, Mathf.RoundToInt(c.floatA), spawners[i].GetZone().name);
                    maxIndex = Mathf.Max(maxIndex, Mathf.RoundToInt(c.floatA));
                }

            }

            var sb = new System.Text.StringBuilder();
            if (maxIndex != -1)
            {
                // Keys run from 0 to the largest found, so negative keys are never printed.
                // Example: {2:Cave} then {0:Forest} come out as "{0:Forest} {2:Cave} ".
                for (int i = 0; i <= maxIndex; i++)
                {
                    if (results.ContainsKey(i))
                    {
                        for (int j = 0; j < results[i].Count; j++)
                        {
                            sb.Append(results[i][j]);
                        }
                    }
                }
            }
            // With no matches maxIndex stays -1 and an empty line is logged.
            Debug.Log(sb);
        }

        void AddHuman(Dictionary<int, List<string>> results, int variation, string zone)
        {
            // Several spawners can share a key, and each keeps its own entry in insertion order.
            if (!results.ContainsKey(variation))
            {
                results.Add(variation, new List<string>());
            }
            results[variation].Add("{" + variation + ":" + zone + "} ");
        }

        void RefreshText()
        {
            this.feedText.text = string.Join("\n", this.feed.Select(f => f.text).ToArray());
        }

        public void LogSpecial(string message)
        {
            if (!this.preferences.specialLogs)
            {
                return;
            }

            Color32 color = this.specialColor;
            // Each channel becomes two lowercase hex digits, so the default green gives
            // "#00ff00ff".
            string hexCode = "#" + color.r.ToString("x2") + color.g.ToString("x2") + color.b.ToString("x2") + color.a.ToString("x2");

            Add(new Status("<color=" + hexCode + ">" + message + "</color>", this.timeVisible));
        }

        /// <summary>
        /// Filters run in this order: warning-to-log conversion, colour lookup, per-type preference
        /// checks, then the F11 hide toggle. Log, Warning and Error become one line that shows for
        /// timeVisible. Assert and Exception add a type-prefixed line, the stack trace and a
        /// notice, all shown for exceptionTimeVisible, then stop the feed.
        /// </summary>
        void HandleLog(string logString, string stackTrace, LogType type)
        {
            if (this.stop)
            {
                return;
            }

            if (type == LogType.Warning)
            {
                foreach (var prefix in this.convertWarningToLogPrefixes)
                {
                    if (logString.StartsWith(prefix))
                    {
                        type = LogType.Log;
                        break;
                    }
                }
            }

            // Looked up after the conversion, so a converted warning uses the log colour.
            Color32 color = this.typeColors[(int)type];
            string hexCode = "#" + color.r.ToString("x2") + color.g.ToString("x2") + color.b.ToString("x2") + color.a.ToString("x2");

            if (type == LogType.Log)
            {
                if (this.preferences.logs == DebugFeedPreferences.LogMode.Off)
                {
                    return;
                }
                if (this.preferences.logs == DebugFeedPreferences.LogMode.DeveloperOnly)
                {
                    if (this.initializationManager.initializationMode != InitializationManager.InitializationMode.Developer)
                    {
                        return;
                    }
                }
            }

            if (!this.preferences.warnings && type == LogType.Warning)
            {
                return;
            }

            if (!this.preferences.errors && type == LogType.Error)
            {
                return;
            }

            if (!this.preferences.exceptions && type == LogType.Exception)
            {
                return;
            }

            if (!this.preferences.asserts && type == LogType.Assert)
            {
                return;
            }

            // Checked after the preference filters, so hiding only affects plain logs that would
            // otherwise show.
            if (hideLogs && type == LogType.Log)
            {
                return;
            }


            if (type == LogType.Log || type == LogType.Warning || type == LogType.Error)
            {
                Add(new Status("<color=" + hexCode + ">" + logString + "</color>", timeVisible));
            }
            else
            {
                Add(new Status("<color=" + hexCode + ">" + type.ToString() + " - " + logString + "</color>", exceptionTimeVisible));
                Add(new Status("<color=" + hexCode + ">" + stackTrace + "</color>", exceptionTimeVisible));
            }

            if (type == LogType.Assert || type == LogType.Exception)
            {
                Add(new Status("<color=" + hexCode + ">An error occurred! Logging disabled.</color>", exceptionTimeVisible));
                stop = true;
            }
        }
    }
}
