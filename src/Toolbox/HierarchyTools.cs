using System.Collections.Generic;
using UnityEngine;

namespace Toolbox
{
	/// <summary>
	/// Tools for working with and searching the Unity hierarchy.
	/// </summary>
	public static class HierarchyTools
	{
		/// <summary>
		/// Works the identically to Transform.GetComponentInParent except it also checks inactive objects.
		/// </summary>
		/// <returns>The component.</returns>
		/// <param name="transform">The transform.</param>
		/// <param name="includeSelf">If set to <c>true</c> include self (the same as the built-in Unity method).</param>
		public static T GetComponentInParentIncludingInactive<T>(this Transform transform, bool includeSelf = true) where T : Component
		{
			// GetComponent is used on each transform, so components on inactive objects are found
			// too. includeSelf skips only the starting transform, and the walk returns null after
			// the root.
			var firstIteration = true;

			// Recurse upward until we find what we're looking for
			while (true)
			{
				if (firstIteration == false || includeSelf == true)
				{
					var found = transform.GetComponent<T>();
					if (found != null)
						return found;	
				}

				if (transform.parent == null)
					return null;

				transform = transform.parent;
				firstIteration = false;
			}
		}

		/// <summary>
		/// Gets all components in all children, except certain branches are avoided based on parameters.
		/// </summary>
		/// <returns>The components in children stoppable.</returns>
		/// <param name="root">Root.</param>
		/// <param name="stopAt">Stop when this component is found.</param>
		/// <param name="dontStopAtRoot">If set to <c>true</c> don't stop at root (this feature is here because we often need self to block).</param>
		public static T[] GetComponentsInChildrenStoppable<T>(Transform root, System.Type stopAt, bool dontStopAtRoot)
		{
			var entries = new List<T>();
			GetComponentsRecursive<T>(root, stopAt, dontStopAtRoot, entries, true);
			return entries.ToArray();
		}

		private static void GetComponentsRecursive<T>(Transform transform, System.Type stopAt, bool dontStopAtRoot, List<T> entries, bool firstIteration)
		{
			// A transform carrying stopAt is skipped along with its whole subtree, including its
			// own T components. dontStopAtRoot exempts only the root.
			if (firstIteration == false || dontStopAtRoot == false)
			{
				// Stop the recursion if the item being recursed into contains the component we want to stop at
				var stopper = transform.GetComponent(stopAt);
				if (stopper != null)
					return;
			}
			
			entries.AddRange(transform.GetComponents<T>());

			// Depth-first, so results list parents before their children.
			foreach (Transform child in transform)
			{
				GetComponentsRecursive<T>(child, stopAt, dontStopAtRoot, entries, false);
			}
		}
	}
}
