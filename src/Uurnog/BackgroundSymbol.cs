/*
 * Swaps in the mesh chosen by the spawn configuration's variation index and mirrors the object
 * along X by the configured direction.
 */
using Toolbox;
using UnityEngine;

namespace Uurnog
{
	public class BackgroundSymbol : SpawnableBase
	{
		//================================================================================
		// Public
		//--------------------------------------------------------------------------------

		public Mesh[] variationMeshes;

		//================================================================================
		// Methods
		//--------------------------------------------------------------------------------

		protected override void OnSpawn()
		{
			base.OnSpawn();

			MeshFilter meshFilter = GetComponent<MeshFilter>();  
			meshFilter.sharedMesh = variationMeshes[configuration.variation];
			// A negative direction mirrors the mesh horizontally; Y and Z keep unit scale.
			transform.localScale = new Vector3(configuration.direction, 1f, 1f);
		}
    }
}
