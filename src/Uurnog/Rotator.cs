/*
 * Picks the mesh by configured variation and spins the object about Z at configuration.floatA
 * degrees per second. For example, 90 gives a quarter turn each second, and a negative value spins
 * the other way.
 */
using Toolbox;
using UnityEngine;

namespace Uurnog
{
	public class Rotator : SpawnableBase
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
		}

		protected override void Update()
		{
			base.Update();

			transform.Rotate(new Vector3(0f, 0f, configuration.floatA * Time.deltaTime));
		}
    }
}
