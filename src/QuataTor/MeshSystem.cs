/*
 * Rebuilds a runtime mesh from the generator and modifier components on its GameObject. Remesh
 * first rebuilds each unvisited system in remeshBefore, then itself, then each in remeshAfter, and
 * every branch recurses the same way.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuataTor
{
	public class MeshSystem : MonoBehaviour
	{
		[System.NonSerialized] public Mesh mesh = null;

		[Header("Remesh Chain")]
		public MeshSystem[] remeshBefore = new MeshSystem[0];
		public MeshSystem[] remeshAfter = new MeshSystem[0];

		public void Remesh()
		{
			RemeshRecursive(null);
		}

		private void RemeshRecursive(List<MeshSystem> updatedSystems)
		{
			if(updatedSystems == null)
				updatedSystems = new List<MeshSystem>();

			// Marking this system visited before recursing stops cycles in the links and keeps any
			// system from being rebuilt twice in one Remesh.
			updatedSystems.Add(this);

			for(int i = 0;  i < remeshBefore.Length; ++i)
				if(!updatedSystems.Contains(remeshBefore[i]))
					remeshBefore[i].RemeshRecursive(updatedSystems);

			UpdateMesh();

			for(int i = 0;  i < remeshAfter.Length; ++i)
				if(!updatedSystems.Contains(remeshAfter[i]))
					remeshAfter[i].RemeshRecursive(updatedSystems);
		}

		private void UpdateMesh()
		{
			MeshGeneratorBase meshGenerator = GetComponent<MeshGeneratorBase>();

			if(meshGenerator == null)
				return;

			MeshModifierBase[] meshModifiers = GetComponents<MeshModifierBase>();

			if(mesh == null)
			{
				mesh = new Mesh();
				mesh.name = "Mesh System Work Mesh";
				mesh.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
			}
			else
			{
				// The existing mesh is cleared and refilled rather than replaced, so references to
				// it see the new data. Without a generator, the mesh is left as it was.
				mesh.Clear();
			}

			meshGenerator.GenerateMesh(mesh);

			for(int i = 0; i < meshModifiers.Length; ++i)
				if(meshModifiers[i].enabled)
					meshModifiers[i].ModifyMesh(mesh);
		}

		void OnDestroy()
		{
			if(mesh != null)
				Destroy(mesh);
		}
	}
}
