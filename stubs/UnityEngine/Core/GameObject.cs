// Stand-in for the Unity engine: GameObject (hierarchy node holding components).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();

        internal Transform m_Transform;
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal int m_Scene;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            m_Scene = Scenes.ActiveHandle;
            if (withTransform)
            {
                Transform t = new Transform();
                t.m_GameObject = this;
                m_Transform = t;
                m_Components.Add(t);
            }
            s_All.Add(this);
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        /// <summary>
        /// Any value is stored here, while Unity logs an error and keeps the old layer when the
        /// value is outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in the tag
        /// manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool isStatic { get; set; }

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                }
                return !m_Destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            m_ActiveSelf = value;
            Lifecycle.Refresh(this);
        }

        internal void SetSceneRecursive(int handle)
        {
            m_Scene = handle;
            foreach (Transform child in m_Transform.m_Children)
            {
                child.m_GameObject.SetSceneRecursive(handle);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // A destroyed GameObject logs an error and gives null here, while Unity throws a
            // MissingReferenceException when a destroyed GameObject is used.
            if (m_Destroyed)
            {
                Debug.LogError("AddComponent on a destroyed GameObject.");
                return null;
            }
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: " + componentType + " is not a component type that can be added.");
                return null;
            }
            foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent r = (RequireComponent)a;
                foreach (Type required in new[] { r.m_Type0, r.m_Type1 })
                {
                    if (required != null && required != componentType && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_Transform)) return m_Transform;
                if (!componentType.IsSubclassOf(m_Transform.GetType()))
                {
                    Debug.LogError("AddComponent: a GameObject can hold only one Transform.");
                    return null;
                }
                Transform replacement = (Transform)Activator.CreateInstance(componentType, true);
                Serializer.FillDefaults(replacement);
                ReplaceTransform(replacement);
                Lifecycle.Register(replacement);
                Lifecycle.Refresh(replacement);
                return replacement;
            }
            // This stub does not check DisallowMultipleComponent, so a second instance of such a
            // type is added, while Unity refuses it.
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            Serializer.FillDefaults(c);
            m_Components.Add(c);
            Lifecycle.Register(c);
            Lifecycle.Refresh(c);
            return c;
        }

        internal void ReplaceTransform(Transform replacement)
        {
            Transform old = m_Transform;
            replacement.m_GameObject = this;
            replacement.m_LocalPosition = old.m_LocalPosition;
            replacement.m_LocalRotation = old.m_LocalRotation;
            replacement.m_LocalScale = old.m_LocalScale;
            replacement.m_Parent = old.m_Parent;
            replacement.m_Children.AddRange(old.m_Children);
            foreach (Transform child in replacement.m_Children)
            {
                child.m_Parent = replacement;
            }
            if (old.m_Parent != null)
            {
                int index = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[index] = replacement;
            }
            old.m_Children.Clear();
            old.m_Parent = null;
            old.m_Destroyed = true;
            m_Components[m_Components.IndexOf(old)] = replacement;
            m_Transform = replacement;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T && !c.m_Destroyed) return (T)(object)c;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
            {
                for (Type t = c.GetType(); t != null; t = t.BaseType)
                {
                    if ((t.Name == type || t.FullName == type) && !c.m_Destroyed) return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            Collect(this, result, false, false);
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            Collect(this, result, true, includeInactive);
            return result.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.activeInHierarchy) continue;
                T found = t.m_GameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        static void Collect<T>(GameObject go, List<T> result, bool recurse, bool includeInactive)
        {
            if (recurse && !includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components)
            {
                if (c is T && !c.m_Destroyed)
                {
                    result.Add((T)(object)c);
                }
            }
            if (recurse)
            {
                foreach (Transform child in go.m_Transform.m_Children.ToArray())
                {
                    Collect(child.m_GameObject, result, true, includeInactive);
                }
            }
        }
    }
}
