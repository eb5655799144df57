/*
 * Character configuration rules that share the HumanVariations asset. The variation picks the
 * standing preview mesh, floatA must be 0 or 1, and floatB must be a whole number from 0 to 99.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class NonsenseCharacterCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;
		public HumanVariations humanVariations;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = true;
			return humanVariations.variations [configuration.variation].normalState.standing;
		}

		public override bool IsValidVariation (int variation)
		{
			return 0 <= variation && variation < humanVariations.variations.Length;
		}

		public override bool IsValidFloatA (float value)
		{
			return (value == 0 || value == 1);
		}

		public override bool IsValidFloatB (float value)
		{
			// 42 passes, while 4.5 fails the whole-number test and 100 fails the range.
			return value % 1 == 0 && value >= 0 && value <= 99;
		}
	}
}
