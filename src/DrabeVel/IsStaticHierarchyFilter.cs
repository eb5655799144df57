/*
 * Hierarchy filter that matches a GameObject exactly when it is static.
 */
using UnityEngine;

using RalvoBex;


namespace DrabeVel
{
	public class IsStaticHierarchyFilter : HierarchyInfoFilterBase
	{
		public override bool Filter(GameObject gameObject)
		{
			return gameObject.isStatic;
		}
	}
}
