/*
 * Rotator configuration rules. The variation picks the preview mesh, an inspector flag sets
 * whether it faces a direction, and floatA may be any value within plus or minus maxRotationSpeed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class RotatorCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Mesh[] variationMeshes;

		public bool useDirection;

		/// <summary>
		/// Defaults to 10800 (360 times 30), so floatA must lie in -10800 to 10800 inclusive.
		/// </summary>
		public float maxRotationSpeed = 360f * 30;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = this.useDirection;
			return variationMeshes [configuration.variation];
		}

		public override bool IsValidVariation (int variation)
		{
			return 0 <= variation && variation < variationMeshes.Length;
		}

		public override bool IsValidFloatA (float value)
		{
			return value >= -maxRotationSpeed && value <= maxRotationSpeed;
		}
	}
}
