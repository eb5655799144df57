/*
 * Accepts a GameObject whose tag equals hasTag as an exact, case-sensitive string.
 */
namespace DrabeVel
{
	using UnityEngine;

	public class HasTagHierarchyFilter : RalvoBex.HierarchyInfoFilterBase
	{
		public string hasTag;

		public override bool Filter(GameObject gameObject)
		{
			return gameObject.tag == this.hasTag;
		} // Filter()
	} // class
} // namespace
