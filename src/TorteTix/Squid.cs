/*
 * Keeps one lazily created manager per type. On first request, GetManager creates an unsaved
 * ScriptableObject, then returns the stored one afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorteTix
{
	public abstract class SquidManagerBase : ScriptableObject
	{
		public abstract void OnSquidGUI(float width);
		public abstract bool Update();
		public abstract bool HasRuntimeAccess();
	}

	public static class Squid
	{
		public static Dictionary<Type, SquidManagerBase> squids = new Dictionary<Type, SquidManagerBase>();

		public static T GetManager<T>() where T : SquidManagerBase
		{
			if(squids == null)
				return null;

			// Keys are the exact requested type, so a base type and a subtype each get their own
			// instance.
			if(!squids.ContainsKey(typeof(T)))
			{
				T instance = ScriptableObject.CreateInstance<T>();
				instance.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
				squids.Add(typeof(T), instance);
				return instance;
			}

			return (T)squids[typeof(T)];
		}
	}
}
