/*
 * Base component for hierarchy filters; Filter reports whether a GameObject matches.
 */
using UnityEngine;


namespace RalvoBex
{
	public abstract class HierarchyInfoFilterBase : MonoBehaviour
	{
		public abstract bool Filter(GameObject gameObject);
	}
}
