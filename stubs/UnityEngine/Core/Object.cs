// Stand-in for the Unity engine: the object model (Object, Component, Behaviour, MonoBehaviour, ScriptableObject).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null.
    /// </summary>
    public class Object
    {
        static int nextInstanceId;

        internal int m_InstanceID = System.Threading.Interlocked.Increment(ref nextInstanceId);
        internal bool m_Destroyed;
        internal bool m_Destroying;
        internal bool m_Awoken;
        internal bool m_EnableCalled;
        string m_Name = "";

        public string name
        {
            get
            {
                Component c = this as Component;
                if (c != null && (object)c.m_GameObject != null) return c.m_GameObject.name;
                return m_Name;
            }
            set
            {
                Component c = this as Component;
                if (c != null && (object)c.m_GameObject != null)
                {
                    c.m_GameObject.name = value;
                    return;
                }
                m_Name = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        internal Object CloneShallow()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceID = System.Threading.Interlocked.Increment(ref nextInstanceId);
            copy.m_Destroyed = false;
            copy.m_Destroying = false;
            copy.m_Awoken = false;
            copy.m_EnableCalled = false;
            return copy;
        }

        static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o) => !IsNull(o);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object
            => (T)Cloner.Instantiate(original, null, false, false, default(Vector3), default(Quaternion));

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Cloner.Instantiate(original, parent, true, worldPositionStays, default(Vector3), default(Quaternion));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Instantiate(original, null, false, false, position, rotation, true);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Instantiate(original, parent, true, true, position, rotation, true);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Host.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Lifecycle.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            Component c = target as Component;
            if (c != null)
            {
                go = c.gameObject;
            }
            if (go == null) return;
            // In this stub a child object or its component quietly marks the whole tree from its
            // root. Unity applies DontDestroyOnLoad only to root GameObjects, or to components on
            // them, and logs a warning otherwise.
            Transform root = go.transform;
            while (root.m_Parent != null)
            {
                root = root.m_Parent;
            }
            root.gameObject.SetSceneRecursive(Scenes.DontDestroyOnLoadHandle);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            Object[] found = FindObjectsOfType(typeof(T));
            return found.Length > 0 ? (T)found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] found = FindObjectsOfType(typeof(T));
            T[] result = new T[found.Length];
            Array.Copy(found, result, found.Length);
            return result;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> result = new List<Object>();
            if (typeof(Component).IsAssignableFrom(type) || typeof(GameObject).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
            {
                foreach (GameObject go in GameObject.s_All.ToArray())
                {
                    if (go.m_Destroyed || !go.activeInHierarchy) continue;
                    if (type.IsInstanceOfType(go))
                    {
                        result.Add(go);
                    }
                    foreach (Component c in go.m_Components)
                    {
                        if (!c.m_Destroyed && type.IsInstanceOfType(c))
                        {
                            result.Add(c);
                        }
                    }
                }
            }
            foreach (ScriptableObject so in ScriptableObject.s_All.ToArray())
            {
                if (!so.m_Destroyed && type.IsInstanceOfType(so))
                {
                    result.Add(so);
                }
            }
            return result.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Started;

        public Transform transform => m_GameObject != null ? m_GameObject.m_Transform : null;

        public GameObject gameObject => m_GameObject;

        internal virtual bool IsEnabledSelf => true;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);

        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject != null && !m_Destroyed)
                {
                    Lifecycle.Refresh(this);
                }
            }
        }

        internal override bool IsEnabledSelf => m_Enabled;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: the routine is null.");
                return null;
            }
            if (m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }
    }

    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_All = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject => (T)Create(typeof(T));

        internal static ScriptableObject Create(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.FillDefaults(so);
            Lifecycle.StartScriptableObject(so);
            return so;
        }
    }

    public class TextAsset : Object
    {
        readonly string m_Text;

        public TextAsset(string text)
        {
            m_Text = text ?? "";
        }

        public string text => m_Text;

        public override string ToString() => m_Text;
    }
}
