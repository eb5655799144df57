// Stand-in for the Unity engine: message dispatch (Awake, OnEnable, Start, updates, OnDisable, OnDestroy) and destruction.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        /// <summary>The message methods one component type implements (any access, inherited ones included).</summary>
        internal sealed class Messages
        {
            internal MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
            internal bool updates;
            internal int order;
        }

        static readonly Dictionary<Type, Messages> s_Messages = new Dictionary<Type, Messages>();
        internal static readonly Dictionary<Type, int> s_Order = new Dictionary<Type, int>();
        // Components with Start/Update/FixedUpdate/LateUpdate, in creation order.
        static readonly List<Component> s_Updaters = new List<Component>();
        static Component[] s_Snapshot = new Component[0];
        static bool s_Dirty;

        internal static MethodInfo FindMethod(Type type, string name, Type[] parameters)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, flags, null, parameters, null);
                if (m != null && !m.IsAbstract && !m.ContainsGenericParameters) return m;
            }
            return null;
        }

        internal static Messages Get(Type type)
        {
            Messages m;
            if (!s_Messages.TryGetValue(type, out m))
            {
                m = new Messages();
                m.Awake = FindMethod(type, "Awake", Type.EmptyTypes);
                m.OnEnable = FindMethod(type, "OnEnable", Type.EmptyTypes);
                m.Start = FindMethod(type, "Start", Type.EmptyTypes);
                m.Update = FindMethod(type, "Update", Type.EmptyTypes);
                m.FixedUpdate = FindMethod(type, "FixedUpdate", Type.EmptyTypes);
                m.LateUpdate = FindMethod(type, "LateUpdate", Type.EmptyTypes);
                m.OnDisable = FindMethod(type, "OnDisable", Type.EmptyTypes);
                m.OnDestroy = FindMethod(type, "OnDestroy", Type.EmptyTypes);
                m.OnApplicationQuit = FindMethod(type, "OnApplicationQuit", Type.EmptyTypes);
                m.updates = m.Start != null || m.Update != null || m.FixedUpdate != null || m.LateUpdate != null;
                m.order = OrderOf(type);
                s_Messages[type] = m;
            }
            return m;
        }

        static int OrderOf(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                int order;
                if (s_Order.TryGetValue(t, out order)) return order;
            }
            return 0;
        }

        internal static void SetOrder(Type type, int order)
        {
            s_Order[type] = order;
            foreach (KeyValuePair<Type, Messages> pair in s_Messages)
            {
                pair.Value.order = OrderOf(pair.Key);
            }
            s_Dirty = true;
        }

        internal static void Invoke(object target, MethodInfo method)
        {
            if (method == null) return;
            try
            {
                method.Invoke(target, null);
            }
            catch (Exception e)
            {
                Debug.LogExceptionInternal(e);
            }
        }

        internal static void Register(Component c)
        {
            if (Get(c.GetType()).updates)
            {
                s_Updaters.Add(c);
                s_Dirty = true;
            }
        }

        static bool ActiveAndEnabled(Component c) => !c.m_Destroyed && c.IsEnabledSelf && c.m_GameObject.activeInHierarchy;

        /// <summary>Brings one component's Awake/OnEnable/OnDisable state in line with its object and enabled flag.</summary>
        internal static void Refresh(Component c)
        {
            if (c.m_Destroyed || c.m_Destroying) return;
            Messages m = Get(c.GetType());
            bool active = c.m_GameObject.activeInHierarchy;
            if (active && !c.m_Awoken)
            {
                c.m_Awoken = true;
                Invoke(c, m.Awake);
                if (c.m_Destroyed) return;
                active = c.m_GameObject.activeInHierarchy;
            }
            bool shouldBeEnabled = active && c.IsEnabledSelf;
            if (shouldBeEnabled && !c.m_EnableCalled)
            {
                c.m_EnableCalled = true;
                Invoke(c, m.OnEnable);
            }
            else if (!shouldBeEnabled && c.m_EnableCalled)
            {
                c.m_EnableCalled = false;
                Invoke(c, m.OnDisable);
            }
        }

        /// <summary>The same for every component of an object and its children (after activation changes).</summary>
        internal static void Refresh(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                Refresh(c);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                Refresh(child.m_GameObject);
            }
            if (!go.activeInHierarchy)
            {
                Coroutines.StopOrphans();
            }
        }

        internal static void StartScriptableObject(ScriptableObject so)
        {
            ScriptableObject.s_All.Add(so);
            Messages m = Get(so.GetType());
            so.m_Awoken = true;
            Invoke(so, m.Awake);
            if (!so.m_Destroyed)
            {
                so.m_EnableCalled = true;
                Invoke(so, m.OnEnable);
            }
        }

        static Component[] Snapshot()
        {
            if (s_Dirty)
            {
                s_Updaters.RemoveAll(c => c.m_Destroyed);
                List<Component> sorted = new List<Component>(s_Updaters);
                // List.Sort is not stable, so ties keep creation order through the index.
                Dictionary<Component, int> index = new Dictionary<Component, int>();
                for (int i = 0; i < s_Updaters.Count; i++)
                {
                    index[s_Updaters[i]] = i;
                }
                sorted.Sort((a, b) =>
                {
                    // Scripts with equal order run in creation order here, while Unity promises no
                    // fixed order among them.
                    int d = Get(a.GetType()).order.CompareTo(Get(b.GetType()).order);
                    return d != 0 ? d : index[a].CompareTo(index[b]);
                });
                s_Snapshot = sorted.ToArray();
                s_Dirty = false;
            }
            return s_Snapshot;
        }

        /// <summary>Calls Start on every active and enabled component that has not started yet.</summary>
        internal static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (Component c in Snapshot())
                {
                    if (!c.m_Started && c.m_Awoken && ActiveAndEnabled(c))
                    {
                        c.m_Started = true;
                        any = true;
                        Invoke(c, Get(c.GetType()).Start);
                    }
                }
                if (!any || !s_Dirty) return;
            }
        }

        internal enum Phase
        {
            FixedUpdate,
            Update,
            LateUpdate
        }

        internal static void Run(Phase phase)
        {
            foreach (Component c in Snapshot())
            {
                if (!c.m_Started || !ActiveAndEnabled(c)) continue;
                Messages m = Get(c.GetType());
                Invoke(c, phase == Phase.Update ? m.Update : phase == Phase.FixedUpdate ? m.FixedUpdate : m.LateUpdate);
            }
        }

        internal static void Compact()
        {
            if (s_Updaters.Exists(c => c.m_Destroyed))
            {
                s_Dirty = true;
                Snapshot();
            }
            GameObject.s_All.RemoveAll(go => go.m_Destroyed);
            ScriptableObject.s_All.RemoveAll(so => so.m_Destroyed);
        }

        internal static void Clear()
        {
            s_Updaters.Clear();
            s_Snapshot = new Component[0];
            s_Dirty = false;
            s_Order.Clear();
            foreach (Messages m in s_Messages.Values)
            {
                m.order = 0;
            }
        }

        internal static void SendApplicationQuit()
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (ActiveAndEnabled(c))
                    {
                        Invoke(c, Get(c.GetType()).OnApplicationQuit);
                    }
                }
            }
        }

        /// <summary>Destroys at once: OnDisable, OnDestroy, then the object (with its children) compares equal to null.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed || obj.m_Destroying) return;
            GameObject go = obj as GameObject;
            Component c = obj as Component;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            if (c is Transform)
            {
                Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
                return;
            }
            obj.m_Destroying = true;
            Messages m = Get(obj.GetType());
            if (obj.m_EnableCalled)
            {
                obj.m_EnableCalled = false;
                Invoke(obj, m.OnDisable);
            }
            if (obj.m_Awoken)
            {
                Invoke(obj, m.OnDestroy);
            }
            if (c != null && c.m_GameObject != null)
            {
                c.m_GameObject.m_Components.Remove(c);
            }
            obj.m_Destroyed = true;
            obj.m_Destroying = false;
            s_Dirty = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            List<GameObject> all = new List<GameObject>();
            CollectTree(go, all);
            foreach (GameObject g in all)
            {
                g.m_Destroying = true;
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_EnableCalled && !c.m_Destroyed)
                    {
                        c.m_EnableCalled = false;
                        Invoke(c, Get(c.GetType()).OnDisable);
                    }
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_Awoken && !c.m_Destroyed)
                    {
                        Invoke(c, Get(c.GetType()).OnDestroy);
                    }
                }
            }
            Transform parent = go.m_Transform.m_Parent;
            if (parent != null)
            {
                parent.m_Children.Remove(go.m_Transform);
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components)
                {
                    c.m_Destroyed = true;
                }
                g.m_Destroyed = true;
                g.m_Destroying = false;
            }
            s_Dirty = true;
            Coroutines.StopOrphans();
        }

        internal static void CollectTree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.m_Transform.m_Children)
            {
                CollectTree(child.m_GameObject, into);
            }
        }
    }
}
