/*
 * A hierarchy filter whose Filter returns false for every GameObject; it also exposes a static
 * array of transform property paths named ignoreList.
 */
using UnityEngine;

using RalvoBex;

using DravaVia;


namespace DrabeVel
{
	public class IsModifiedPrefab : HierarchyInfoFilterBase
	{
		public static string[] ignoreList =
		{
			"m_RootMapOrder",
			"m_RootOrder",
			"m_LocalPosition.x",
			"m_LocalPosition.y",
			"m_LocalPosition.z",
			"m_LocalRotation.x",
			"m_LocalRotation.y",
			"m_LocalRotation.z",
			"m_LocalRotation.w",
			"m_LocalScale.x",
			"m_LocalScale.y",
			"m_LocalScale.z"
		};

		public override bool Filter(GameObject gameObject)
		{
			return false;
		}
	}
}
