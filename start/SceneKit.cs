using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// Small helpers for the scene builders. A builder makes its root objects with Root (they stay inactive while
    /// the scene is put together) and ends with Open, which activates them all at once, as a scene load does.
    /// Prefabs are active templates under one inactive holder, so they get no messages until instantiated.
    /// </summary>
    public static class SceneKit
    {
        static readonly List<GameObject> roots = new List<GameObject>();
        static Transform prefabHolder;

        public static GameObject Root(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (var type in components)
                go.AddComponent(type);
            roots.Add(go);
            return go;
        }

        /// <summary>Leaves a root inactive when the scene opens, for objects the code activates later.</summary>
        public static void StartInactive(GameObject root)
        {
            roots.Remove(root);
        }

        public static void Open()
        {
            foreach (var root in roots)
                if (root != null)
                    root.SetActive(true);
            roots.Clear();
            prefabHolder = null;
        }

        public static GameObject Child(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            foreach (var type in components)
                go.AddComponent(type);
            return go;
        }

        public static T Child<T>(string name, Transform parent) where T : Component
        {
            return Child(name, parent, typeof(T)).GetComponent<T>();
        }

        public static GameObject Prefab(string name, params Type[] components)
        {
            if (prefabHolder == null)
                prefabHolder = Root("Prefabs").transform;
            roots.Remove(prefabHolder.gameObject);
            return Child(name, prefabHolder, components);
        }

        public static T Prefab<T>(string name) where T : Component
        {
            return Prefab(name, typeof(T)).GetComponent<T>();
        }

        public static T Asset<T>() where T : ScriptableObject
        {
            return ScriptableObject.CreateInstance<T>();
        }

        public static Text Text(string name, Transform parent, string text = "")
        {
            var label = Child<Text>(name, parent);
            label.text = text;
            return label;
        }

        public static Button Button(string name, Transform parent, UnityAction onClick)
        {
            var button = Child(name, parent, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
            button.onClick.AddListener(onClick);
            return button;
        }
    }
}
