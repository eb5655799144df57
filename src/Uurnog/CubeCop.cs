/*
 * Cube configuration rules that defer to the cube prefab. The prefab supplies the preview mesh,
 * the variation count and the amplitude trackers that bound floatB. floatA is a 0/1 flag that also
 * marks the cube in the builder.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class CubeCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public CubeBase prefab;

		public int variationCount = 2;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			return prefab.GetCubeVariation (configuration).normal;
		}

	    public override bool IsValidVariation (int variation)
		{
			return 0 <= variation && variation < prefab.GetVariationCount ();
		}

		public override bool IsValidFloatA (float value)
		{
			return value == 0 || value == 1;
		}

		public override bool IsValidFloatB (float value)
		{
			// floatB must be a whole-number index into prefab.amplitudeTrackers; with 3 trackers,
			// only 0, 1 and 2 pass.
			if (value % 1 != 0) return false;
			return 0 <= value && value < prefab.amplitudeTrackers.Length;
		}

		public override bool MarkInBuilder (Configuration configuration)
		{
			// Keeps any marking the base applies and adds cubes whose floatA is 1.
			return base.MarkInBuilder (configuration) || configuration.floatA == 1;
		}

		public override string GetUseText (Configuration configuration)
		{
			return "{localized:On Use/Cube}";
		}
	}
}
