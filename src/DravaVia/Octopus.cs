/*
 * Keeps a registry of manager components keyed by type and hands them out through GetManager and
 * HasManager. A lookup checks a static cache, then searches the scene for a live manager matching
 * the current platform, then one matching its fallback platform. If none is found, GetManager
 * builds the manager, plus an Octopus to hold it if none exists. On Awake an Octopus may destroy
 * itself as a duplicate, can survive scene loads, and calls OnAwake on the managers below it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox;
using UnityEngine;

namespace DravaVia
{
	public class Octopus : MonoBehaviour
	{
		public string identifier = "Octopus";

		public bool killIfCopyExists;
		public bool persist;

		private bool killed;

		private bool killTestComplete;

		private void Awake()
		{
			KillIfCopyExists();
			if (killed)
				return;

			if (persist)
				DontDestroyOnLoad(gameObject);

			OctopusManagerBase[] managers = GetComponentsInChildren<OctopusManagerBase>(true);
			for (int i = 0; i < managers.Length; i++)
			{
				managers[i].OnAwake();
			}
		}

		/// <summary>
		/// Runs at most once per instance, whether from Awake or from a manager lookup. The first
		/// Octopus to run it dies if any other Octopus shares its identifier. Clearing the
		/// identifier matters because Destroy is deferred: if copies A and B both say "Octopus" and
		/// B tests first, B dies, and A then sees B with a null identifier and survives.
		/// </summary>
		private void KillIfCopyExists()
		{
			if (!killTestComplete && !killed && killIfCopyExists)
			{
				Octopus[] octopi = FindObjectsOfType<Octopus>();
				for (int i = 0; i < octopi.Length; i++)
				{
					if (octopi[i] != this)
					{
						if (octopi[i].identifier == identifier)
						{
							identifier = null;
							killed = true;
							killTestComplete = true;
							Destroy(gameObject);
							return;
						}
					}
				}

				killTestComplete = true;
			}
		}

		private static Dictionary<Type, OctopusManagerBase> instances = new Dictionary<Type, OctopusManagerBase>();

		/// <summary>
		/// Registers the manager under its own type and each base type up to OctopusManagerBase,
		/// keeping any entry already there. A BookManager is stored under both BookManager and
		/// OctopusManagerBase, so a later lookup of the base type can return it.
		/// </summary>
		private static void AddManagerToInstances(OctopusManagerBase manager)
		{
			if (manager == null)
				return;

			instances = instances.Where(kv => kv.Value != null).ToDictionary(kv => kv.Key, kv => kv.Value);

			Type type = manager.GetType();
			while (true)
			{
				if (!instances.ContainsKey(type))
					instances.Add(type, manager);

				if (type == typeof(OctopusManagerBase))
					break;

				type = type.BaseType;
			}
		}

		private static OctopusManagerBase FindManager(Type type)
		{
			UnityEngine.Object[] searchResults = FindObjectsOfType(type);
			for (int i = 0; i < searchResults.Length; i++)
			{
				OctopusManagerBase manager = (OctopusManagerBase)searchResults[i];
				if (IsManagerKilled(manager))
					continue;

				Uurnog.PreferenceSelector.Platform platform = manager.platformSettings.platform;

				if (Uurnog.PreferenceSelector.ComparePlatformWithCurrent(platform))
				{
					return manager;
				}
			}

			for (int i = 0; i < searchResults.Length; i++)
			{
				OctopusManagerBase manager = (OctopusManagerBase)searchResults[i];
				if (IsManagerKilled(manager))
					continue;

				Uurnog.PreferenceSelector.Platform fallbackPlatform = manager.platformSettings.fallbackPlatform;

				if (Uurnog.PreferenceSelector.ComparePlatformWithCurrent(fallbackPlatform))
				{
					return manager;
				}
			}

			return null;
		}

		/// <summary>
		/// Outside play mode no Octopus is destroyed, so the check is skipped. In play mode it can
		/// run the owning Octopus's duplicate test before that Octopus's own Awake.
		/// </summary>
		private static bool IsManagerKilled(OctopusManagerBase manager)
		{
			if (!Application.isPlaying)
				return false;

			Octopus octopus = manager.transform.GetComponentInParentIncludingInactive<Octopus>(true);
			octopus.KillIfCopyExists();
			return octopus.killed;
		}

		public static bool HasManager<T>() where T : OctopusManagerBase
		{
			Type type = typeof(T);
			if (instances.ContainsKey(type) && instances[type] != null)
				return true;

			OctopusManagerBase manager = FindManager(type);
			if (manager == null)
			{
				return false;
			}

			AddManagerToInstances(manager);
			return true;
		}

		public static T GetManager<T>() where T : OctopusManagerBase
		{
			Type type = typeof(T);

			if (instances.ContainsKey(type) && instances[type] != null)
				return (T)instances[type];

			// Search for suitable managers.
			OctopusManagerBase manager = FindManager(type);
			if (manager != null)
			{
				AddManagerToInstances(manager);
				return (T)manager;
			}

			// Only reached when no suitable manager exists. The new manager goes on a child
			// GameObject named after its type.
			Octopus octopus = FindObjectOfType<Octopus>();
			if (octopus == null)
			{
				GameObject go = new GameObject();
				if (Application.isPlaying)
				{
					Debug.LogWarning("A script needs a " + type.Name + " but there is no DravaVia. This is added temporarily, but consider setting it up in the scene.");
					go.name = "Ghost Octopus";
				}
				else
				{
					Debug.Log("A script needs a " + type.Name + " but there was no DravaVia. This is now added to your scene.");
					go.name = "Octopus";
				}
				octopus = go.AddComponent<Octopus>();
			}
			else
			{
				if (Application.isPlaying)
				{
					Debug.LogWarning("A script needs a " + type.Name + " but it's not present on a DravaVia. This is added temporarily, but consider setting it up in the scene.");
				}
				else
				{
					Debug.Log("A script needs a " + type.Name + " but it's not present on a DravaVia. One is now added automatically.");
				}
			}
			GameObject goManager = new GameObject();
			goManager.transform.parent = octopus.transform;
			goManager.name = StringTools.SplitCamelCase(type.Name);
			manager = (OctopusManagerBase)goManager.AddComponent(type);
			AddManagerToInstances(manager);
			return (T)manager;
		}
	}
}
