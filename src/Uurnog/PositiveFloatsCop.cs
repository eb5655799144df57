/*
 * Generic configuration rules for an object with one fixed preview mesh and inspector-set use
 * text. Any non-negative value is accepted in floatA through floatD.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class PositiveFloatsCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Mesh mesh;

		public string useText;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override bool IsValidFloatA (float value)
		{
			// Zero and fractions pass; negative values and NaN fail, since every comparison with
			// NaN is false.
			return value >= 0;
		}

		public override bool IsValidFloatB (float value)
		{
			return value >= 0;
		}

		public override bool IsValidFloatC (float value)
		{
			return value >= 0;
		}

		public override bool IsValidFloatD (float value)
		{
			return value >= 0;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			return mesh;
		}

		public override string GetUseText (Configuration configuration)
		{
			return useText;
		}
	}
}
