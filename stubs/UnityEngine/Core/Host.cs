// Stand-in for the Unity engine: the host loop (not Unity API) that the start and the tests drive.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Registers scenes, runs frames and reads typed commands. One frame: input edges, Start for new scripts,
    /// fixed steps (FixedUpdate, physics, WaitForFixedUpdate), Update, coroutines, LateUpdate, end-of-frame
    /// coroutines, deferred destroys, scene loads.
    /// </summary>
    public static partial class Host
    {
        static Host()
        {
            // The engine's runtime carries the legacy code pages (the zip library's default is 850).
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        internal static bool s_InFrame;
        static bool s_Quit;
        static readonly List<KeyValuePair<Object, double>> s_PendingDestroys = new List<KeyValuePair<Object, double>>();

        static partial void StepPhysics2D(float dt);
        static partial void ExecuteUICommand(string verb, string rest, ref bool handled);
        static partial void DescribeUI(GameObject go, StringBuilder line);
        static partial void OnReset();

        /// <summary>True once the application has quit (the `quit` command, the end of input, or Application.Quit).</summary>
        public static bool HasQuit => s_Quit;

        public static void RegisterScene(string name, Action build) => Scenes.Register(name, build);

        public static void LoadScene(string name) => SceneManagement.SceneManager.LoadScene(name);

        public static void SetDataPath(string path) => Application.s_DataPath = Path.GetFullPath(path);

        /// <summary>Script execution order: lower runs first (per type; a derived type without its own order uses its base's).</summary>
        public static void SetExecutionOrder(Type type, int order) => Lifecycle.SetOrder(type, order);

        public static bool IsActionHeld(string name) => Input.s_Actions.held.Contains(name);

        public static bool IsActionDown(string name) => Input.s_Actions.down.Contains(name);

        public static bool IsActionUp(string name) => Input.s_Actions.up.Contains(name);

        /// <summary>Destroys every object and forgets scenes, execution orders, clock, input and the quit flag.</summary>
        public static void Reset()
        {
            Debug.s_MainThread = Thread.CurrentThread.ManagedThreadId;
            s_InFrame = false;
            DestroyAll();
            s_PendingDestroys.Clear();
            Coroutines.s_All.Clear();
            Lifecycle.Clear();
            Scenes.Clear();
            GameObject.s_All.Clear();
            ScriptableObject.s_All.Clear();
            Time.s_FrameCount = 0;
            Time.s_FixedSteps = 0;
            Time.s_InFixedStep = false;
            Input.Clear();
            Application.s_QuitRequested = false;
            s_Quit = false;
            Debug.DeliverPending(true);
            OnReset();
        }

        static void DestroyAll()
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
                {
                    Lifecycle.DestroyNow(go);
                }
            }
            foreach (ScriptableObject so in ScriptableObject.s_All.ToArray())
            {
                Lifecycle.DestroyNow(so);
            }
            Lifecycle.Compact();
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_PendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.exactTime + Math.Max(0f, delay)));
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !s_Quit; i++)
            {
                Frame();
                if (Application.s_QuitRequested)
                {
                    Quit();
                }
            }
        }

        static void Frame()
        {
            Debug.s_MainThread = Thread.CurrentThread.ManagedThreadId;
            s_InFrame = true;
            try
            {
                Time.s_FrameCount++;
                Input.BeginFrame();
                Debug.DeliverPending(false);
                Lifecycle.RunStarts();
                // This stub has no cap on the fixed steps run in one frame, unlike Unity, where
                // Time.maximumDeltaTime limits how far the fixed loop catches up.
                while ((Time.s_FixedSteps + 1) * Time.FixedStep <= Time.exactTime + 1e-9)
                {
                    Time.s_FixedSteps++;
                    Time.s_InFixedStep = true;
                    try
                    {
                        Lifecycle.Run(Lifecycle.Phase.FixedUpdate);
                        try
                        {
                            StepPhysics2D((float)Time.FixedStep);
                        }
                        catch (Exception e)
                        {
                            Debug.LogExceptionInternal(e);
                        }
                        Coroutines.Run(Coroutines.Wait.FixedUpdate);
                    }
                    finally
                    {
                        Time.s_InFixedStep = false;
                    }
                }
                Lifecycle.Run(Lifecycle.Phase.Update);
                Coroutines.Run(Coroutines.Wait.NextFrame);
                Lifecycle.Run(Lifecycle.Phase.LateUpdate);
                Coroutines.Run(Coroutines.Wait.EndOfFrame);
                RunDestroys();
                Scenes.EndOfFrame();
                Coroutines.Compact();
                Lifecycle.Compact();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        internal static void RunDestroys()
        {
            double now = Time.exactTime + 1e-9;
            for (int i = 0; i < s_PendingDestroys.Count; i++)
            {
                if (s_PendingDestroys[i].Value <= now)
                {
                    Object obj = s_PendingDestroys[i].Key;
                    s_PendingDestroys.RemoveAt(i--);
                    if (obj != null)
                    {
                        Lifecycle.DestroyNow(obj);
                    }
                }
            }
        }

        /// <summary>OnApplicationQuit to the active scripts, then every object is destroyed.</summary>
        static void Quit()
        {
            if (s_Quit) return;
            s_Quit = true;
            Lifecycle.SendApplicationQuit();
            DestroyAll();
        }

        /// <summary>Runs each line as a command until `quit` or the end of the input.</summary>
        public static void Run(TextReader input)
        {
            string line;
            while (!s_Quit && (line = input.ReadLine()) != null)
            {
                if (!Execute(line)) break;
            }
            Quit();
        }

        /// <summary>Runs one typed command; false once the application has quit.</summary>
        public static bool Execute(string line)
        {
            Debug.s_MainThread = Thread.CurrentThread.ManagedThreadId;
            line = (line ?? "").Trim();
            if (s_Quit) return false;
            if (line.Length == 0 || line.StartsWith("#")) return true;
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "frames":
                    int n;
                    if (int.TryParse(rest, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) && n >= 0)
                    {
                        RunFrames(n);
                    }
                    else
                    {
                        Console.Out.WriteLine("error: frames needs a number of frames: " + line);
                    }
                    break;
                case "press":
                case "down":
                case "up":
                    if (rest.Length == 0)
                    {
                        Console.Out.WriteLine("error: " + verb + " needs a key, mouse button or action name");
                        break;
                    }
                    QueueInput(rest, verb == "down" ? 0 : verb == "up" ? 1 : 2);
                    break;
                case "mouse":
                    string[] parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    float x, y;
                    if (parts.Length == 2 && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                        && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                    {
                        Input.mousePosition = new Vector3(x, y, 0f);
                    }
                    else
                    {
                        Console.Out.WriteLine("error: mouse needs two numbers: " + line);
                    }
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    Quit();
                    break;
                default:
                    bool handled = false;
                    try
                    {
                        ExecuteUICommand(verb, rest, ref handled);
                    }
                    catch (Exception e)
                    {
                        handled = true;
                        Debug.LogExceptionInternal(e);
                    }
                    if (!handled)
                    {
                        Console.Out.WriteLine("error: unknown command: " + line);
                    }
                    break;
            }
            return !s_Quit;
        }

        static void QueueInput(string name, int kind)
        {
            // A name is always an action too, so an action named like a key (Menu) can be typed.
            KeyCode key;
            bool numeric = name.Length > 0 && (char.IsDigit(name[0]) || name[0] == '-');
            if (!numeric && Enum.TryParse(name, false, out key))
            {
                Input.s_Keys.Queue(key, kind);
            }
            Input.s_Actions.Queue(name, kind);
        }

        static void Show()
        {
            StringBuilder text = new StringBuilder();
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_ActiveSelf)
                {
                    Describe(go, 0, text);
                }
            }
            Console.Out.Write(text.ToString());
        }

        static void Describe(GameObject go, int depth, StringBuilder text)
        {
            StringBuilder line = new StringBuilder();
            line.Append(' ', depth * 2).Append(go.name);
            List<string> names = new List<string>();
            foreach (Component c in go.m_Components)
            {
                if (!(c is Transform) && !c.m_Destroyed)
                {
                    names.Add(c.GetType().Name);
                }
            }
            if (names.Count > 0)
            {
                line.Append(" [").Append(string.Join(", ", names)).Append(']');
            }
            DescribeUI(go, line);
            text.Append(line).Append('\n');
            foreach (Transform child in go.m_Transform.m_Children)
            {
                if (child.m_GameObject.m_ActiveSelf && !child.m_GameObject.m_Destroyed)
                {
                    Describe(child.m_GameObject, depth + 1, text);
                }
            }
        }

        /// <summary>
        /// Sends a message (OnTriggerStay2D, OnCollisionEnter2D, ...) to one component: its method taking the
        /// argument, or else its parameterless one, of any access. Sent to disabled scripts too, as the engine does.
        /// </summary>
        internal static void SendMessageTo(Component c, string method, object arg)
        {
            if (c == null || !c.m_GameObject.activeInHierarchy) return;
            MethodInfo m = arg == null ? null : Lifecycle.FindMethod(c.GetType(), method, new[] { arg.GetType() });
            m = m ?? Lifecycle.FindMethod(c.GetType(), method, Type.EmptyTypes);
            if (m == null) return;
            try
            {
                m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (Exception e)
            {
                Debug.LogExceptionInternal(e);
            }
        }
    }
}
