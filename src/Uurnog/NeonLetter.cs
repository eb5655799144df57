/*
 * Shows the mesh picked by the configuration's variation index, which must be valid for
 * variationMeshes.
 */
using UnityEngine;

namespace Uurnog
{
    public class NeonLetter : SpawnableBase
    {
		public Mesh[] variationMeshes;
		
        protected override void OnSpawn()
        {
            base.OnSpawn();
			
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			meshFilter.sharedMesh = variationMeshes[configuration.variation];
        }
    }
}
