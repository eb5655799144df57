/*
 * Base for components that MeshSystem applies, while enabled, to its work mesh after generation.
 */
using UnityEngine;

namespace QuataTor
{
	[RequireComponent(typeof(MeshSystem))]
	public abstract class MeshModifierBase : MonoBehaviour
	{
		public bool autoRemesh;

		public abstract void ModifyMesh(Mesh mesh);

		public virtual void Start() { }
	}
}
