/*
 * Configuration rules for a device whose variation selects its preview mesh. Its floatA may be any
 * value in the inclusive range 0 to 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class FalloffDeviceCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;
		public Mesh[] variationMeshes;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override bool IsValidFloatA (float value)
		{
			// Fractional values such as 0.25 pass, unlike the 0/1 flags checked by other cops.
			return 0 <= value && value <= 1;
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
		
	}
}
