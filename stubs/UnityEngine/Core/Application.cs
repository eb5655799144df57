// Stand-in for the Unity engine: Time, Debug, Application and their enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The frame clock: every frame lasts 1/60 s, fixed steps last 0.02 s. Host advances it.
    /// </summary>
    public static class Time
    {
        internal const double FrameStep = 1.0 / 60.0;
        internal const double FixedStep = 0.02;
        internal static int s_FrameCount;
        internal static long s_FixedSteps;
        internal static bool s_InFixedStep;

        /// <summary>
        /// Every frame lasts exactly 1/60 s and there is no timeScale, so deltaTime and time equal
        /// their unscaled forms outside fixed steps. In Unity, deltaTime follows the real length of
        /// each frame, and the scaled values follow Time.timeScale.
        /// </summary>
        public static float deltaTime => s_InFixedStep ? (float)FixedStep : (float)FrameStep;

        public static float time => s_InFixedStep ? fixedTime : (float)(s_FrameCount * FrameStep);

        public static float unscaledDeltaTime => (float)FrameStep;

        public static float unscaledTime => (float)(s_FrameCount * FrameStep);

        public static float fixedTime => (float)(s_FixedSteps * FixedStep);

        public static float fixedDeltaTime => (float)FixedStep;

        public static int frameCount => s_FrameCount;

        internal static double exactTime => s_FrameCount * FrameStep;
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    /// <summary>
    /// Writes to standard output and raises Application.logMessageReceived. Safe to call from any thread:
    /// messages logged away from the main thread reach logMessageReceived on the main thread at the next frame.
    /// </summary>
    public static class Debug
    {
        static readonly object s_Lock = new object();
        static readonly Queue<KeyValuePair<string, LogType>> s_Pending = new Queue<KeyValuePair<string, LogType>>();
        internal static int s_MainThread = Thread.CurrentThread.ManagedThreadId;

        public static void Log(object message) => Write(message, LogType.Log);

        /// <summary>
        /// The context object is ignored here. Unity uses it to ping that object when the message
        /// is selected in the editor console.
        /// </summary>
        public static void Log(object message, Object context) => Write(message, LogType.Log);

        public static void LogWarning(object message) => Write(message, LogType.Warning);

        public static void LogWarning(object message, Object context) => Write(message, LogType.Warning);

        public static void LogError(object message) => Write(message, LogType.Error);

        public static void LogError(object message, Object context) => Write(message, LogType.Error);

        internal static void LogExceptionInternal(Exception e)
        {
            if (e is System.Reflection.TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            Write(e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace, LogType.Exception);
        }

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? "" : type + ": ";
            lock (s_Lock)
            {
                Console.Out.WriteLine(prefix + text);
                if (Thread.CurrentThread.ManagedThreadId != s_MainThread)
                {
                    s_Pending.Enqueue(new KeyValuePair<string, LogType>(text, type));
                    return;
                }
            }
            Application.RaiseLog(text, type);
        }

        internal static void DeliverPending(bool discard)
        {
            while (true)
            {
                KeyValuePair<string, LogType> item;
                lock (s_Lock)
                {
                    if (s_Pending.Count == 0) return;
                    item = s_Pending.Dequeue();
                }
                if (!discard)
                {
                    Application.RaiseLog(item.Key, item.Value);
                }
            }
        }
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41,
        Unknown = 42
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Data goes under the system temp folder here. Unity's persistentDataPath is a
        /// per-platform folder named after the company and product.
        /// </summary>
        internal static string s_DataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn", "PersistentData");
        internal static bool s_QuitRequested;

        public static bool isPlaying => true;

        public static bool isEditor => false;

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(s_DataPath);
                return s_DataPath;
            }
        }

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>
        /// This stub only records the request, while Unity's Quit shuts down a built player.
        /// </summary>
        public static void Quit() => s_QuitRequested = true;

        /// <summary>
        /// This stub prints the link instead of opening it in a browser as Unity does.
        /// </summary>
        public static void OpenURL(string url) => Console.Out.WriteLine("OpenURL: " + url);

        internal static void RaiseLog(string text, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler == null) return;
            string stackTrace = "";
            int newline = text.IndexOf('\n');
            if (type == LogType.Exception && newline >= 0)
            {
                stackTrace = text.Substring(newline + 1);
                text = text.Substring(0, newline).TrimEnd('\r');
            }
            try
            {
                handler(text, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("Exception in a logMessageReceived handler: " + e);
            }
        }
    }
}
