/*
 * Ray emitter configuration rules. The variation indexes both the preview meshes and a matching
 * per-variation table that says whether carrying is dangerous. floatA is a non-negative whole
 * number and floatB is a 0/1 flag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class RayEmitterCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Mesh[] variationMeshes;
		/// <summary>
		/// Read by variation in IsDangerousToCarry, so it needs an entry for each variation that
		/// passes IsValidVariation.
		/// </summary>
		public bool[] proximityDangerStatuses;


		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			return variationMeshes [configuration.variation];
		}

		public override bool IsValidVariation (int variation)
		{
			return 0 <= variation && variation < variationMeshes.Length;
		}

		public override bool IsValidFloatA (float value)
		{
			// 3 passes, while 2.5 and -1 fail.
			return value >= 0 && value % 1 == 0;
		}

		public override bool IsValidFloatB (float value)
		{
			return value == 0 || value == 1;
		}

		public override bool IsDangerousToCarry (Configuration configuration)
		{
			return proximityDangerStatuses [configuration.variation];
		}
	}
}
