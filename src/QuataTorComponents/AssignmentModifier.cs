/*
 * Copies the incoming mesh's data into a mesh this component owns, then optionally assigns that
 * copy to the sibling MeshFilter and MeshCollider, so both share one instance. The owned mesh is
 * created on the first call, reused on later calls and destroyed with the component.
 */
using UnityEngine;

using QuataTor;


namespace QuataTorComponents
{
	public class AssignmentModifier : MeshModifierBase
	{
		private Mesh assignableMesh;

		public bool applyToMeshFilter = false;
		private MeshFilter meshFilter;

		public bool applyToMeshCollider = false;
		private MeshCollider meshCollider;

		public override void ModifyMesh(Mesh mesh)
		{
			if (assignableMesh == null)
			{
				assignableMesh = new Mesh();
			}

			Toolbox.MeshTools.CopyMeshData(mesh, assignableMesh, true);

			if (applyToMeshFilter)
			{
				if (meshFilter == null)
				{
					meshFilter = GetComponent<MeshFilter>();
				}

				meshFilter.sharedMesh = assignableMesh;
			}

			if (applyToMeshCollider)
			{
				if (meshCollider == null)
				{
					meshCollider = GetComponent<MeshCollider>();
				}

				meshCollider.sharedMesh = assignableMesh;
			}
		}

		private void OnDestroy()
		{
			if (assignableMesh != null)
			{
				Destroy(assignableMesh);
			}
		}
	}
}
