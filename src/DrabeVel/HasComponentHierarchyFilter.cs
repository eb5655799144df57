/*
 * Accepts a GameObject when it has a component whose type name equals component.
 */
namespace DrabeVel
{
	using UnityEngine;

	public class HasComponentHierarchyFilter : RalvoBex.HierarchyInfoFilterBase
	{
		public string component;

		public override bool Filter(GameObject gameObject)
		{
			return gameObject.GetComponent(this.component) != null;
		} // Filter()
	} // class
} // namespace
