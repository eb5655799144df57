/*
 * On spawn, sets the mesh and the particle start colour from the arrays at the configured
 * variation index, and mirrors X by the configured direction.
 */
using Toolbox;
using UnityEngine;

namespace Uurnog
{
	public class Torch : SpawnableBase
	{
		//================================================================================
		// Public
		//--------------------------------------------------------------------------------

		public Mesh[] variationMeshes;

		public Color[] variationColors;

		public ParticleSystem particles;

		//================================================================================
		// Methods
		//--------------------------------------------------------------------------------

		protected override void OnSpawn()
		{
			base.OnSpawn();

			MeshFilter meshFilter = GetComponent<MeshFilter>();  
			meshFilter.sharedMesh = variationMeshes[configuration.variation];
			transform.localScale = new Vector3(configuration.direction, 1f, 1f);

			// MainModule and MinMaxGradient are structs, so the edited startColor copy has to be
			// assigned back to take effect.
			ParticleSystem.MainModule mainModule = particles.main;
			ParticleSystem.MinMaxGradient startColor = mainModule.startColor;
			startColor.color = variationColors[configuration.variation];
			mainModule.startColor = startColor;
		}
    }
}
