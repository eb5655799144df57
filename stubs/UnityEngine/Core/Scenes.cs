// Stand-in for the Unity engine: scenes, loaded through the builders the host registers.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal int m_Handle;
        internal string m_Name;
        internal int m_BuildIndex;

        public string name => m_Name ?? "";

        public int buildIndex => m_BuildIndex;

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in GameObject.s_All)
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_Scene == m_Handle)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => Scenes.s_Active;

        public static void LoadScene(string sceneName) => Scenes.Request(Scenes.IndexOf(sceneName), sceneName, null);

        public static void LoadScene(int sceneBuildIndex) => Scenes.Request(sceneBuildIndex, "#" + sceneBuildIndex, null);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            // Unlike Unity, which adds the scene beside the ones already loaded in Additive mode,
            // this stub always replaces the active scene; any mode other than Single only adds the
            // warning.
            if (mode != LoadSceneMode.Single)
            {
                Debug.LogWarning("LoadSceneAsync: only LoadSceneMode.Single is supported; loading '" + sceneName + "' as Single.");
            }
            AsyncOperation operation = new AsyncOperation();
            Scenes.Request(Scenes.IndexOf(sceneName), sceneName, operation);
            return operation;
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.SceneManagement;

    /// <summary>
    /// Registered scene builders (build index = registration order) and the loading of one at a time:
    /// loading destroys every object that is not DontDestroyOnLoad and runs the builder.
    /// </summary>
    internal static class Scenes
    {
        internal const int DontDestroyOnLoadHandle = -1;
        static readonly List<KeyValuePair<string, Action>> s_Builders = new List<KeyValuePair<string, Action>>();
        internal static Scene s_Active = new Scene { m_Handle = 0, m_Name = "", m_BuildIndex = -1 };
        static int s_NextHandle = 1;
        static int s_PendingIndex = -1;
        static AsyncOperation s_PendingOperation;
        static int s_PendingFrame;
        static bool s_Loading;

        internal static int ActiveHandle => s_Active.m_Handle;

        internal static void Register(string name, Action build)
        {
            for (int i = 0; i < s_Builders.Count; i++)
            {
                if (s_Builders[i].Key == name)
                {
                    s_Builders[i] = new KeyValuePair<string, Action>(name, build);
                    return;
                }
            }
            s_Builders.Add(new KeyValuePair<string, Action>(name, build));
        }

        internal static int IndexOf(string name) => s_Builders.FindIndex(b => b.Key == name);

        internal static void Request(int index, string label, AsyncOperation operation)
        {
            if (index < 0 || index >= s_Builders.Count)
            {
                Debug.LogError("Scene '" + label + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            // Outside a frame, a synchronous request made while no builder is running loads at
            // once in this stub, whereas Unity's LoadScene never loads immediately and takes
            // effect in the next frame; inside a frame or for an async request the load waits for
            // EndOfFrame instead.
            if (!Host.s_InFrame && operation == null && !s_Loading)
            {
                Load(index);
                return;
            }
            s_PendingIndex = index;
            s_PendingOperation = operation;
            s_PendingFrame = Host.s_InFrame ? Time.frameCount : Time.frameCount + 1;
        }

        /// <summary>At the end of a frame: a requested load takes effect (an asynchronous one a frame later).</summary>
        internal static void EndOfFrame()
        {
            if (s_PendingIndex < 0) return;
            if (s_PendingOperation != null && Time.frameCount <= s_PendingFrame)
            {
                s_PendingOperation.m_Progress = 0.9f;
                return;
            }
            int index = s_PendingIndex;
            AsyncOperation operation = s_PendingOperation;
            s_PendingIndex = -1;
            s_PendingOperation = null;
            Load(index);
            if (operation != null)
            {
                operation.m_Progress = 1f;
                operation.m_IsDone = true;
            }
        }

        static void Load(int index)
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_Scene != DontDestroyOnLoadHandle)
                {
                    Lifecycle.DestroyNow(go);
                }
            }
            s_Active = new Scene { m_Handle = s_NextHandle++, m_Name = s_Builders[index].Key, m_BuildIndex = index };
            s_Loading = true;
            try
            {
                s_Builders[index].Value();
            }
            catch (Exception e)
            {
                Debug.LogExceptionInternal(e);
            }
            finally
            {
                s_Loading = false;
            }
            // Objects destroyed while the scene woke up (a duplicate that kills itself in Awake) never update.
            Host.RunDestroys();
        }

        internal static void Clear()
        {
            s_Builders.Clear();
            s_Active = new Scene { m_Handle = 0, m_Name = "", m_BuildIndex = -1 };
            s_NextHandle = 1;
            s_PendingIndex = -1;
            s_PendingOperation = null;
            s_Loading = false;
        }
    }
}
