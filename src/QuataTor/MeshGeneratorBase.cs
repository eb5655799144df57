/*
 * Base for the component that MeshSystem calls to fill its new or cleared work mesh.
 */
using UnityEngine;

namespace QuataTor
{
	[RequireComponent(typeof(MeshSystem))]
	public abstract class MeshGeneratorBase : MonoBehaviour
	{
		public bool autoRemesh;
		public abstract void GenerateMesh(Mesh mesh);
	}
}
