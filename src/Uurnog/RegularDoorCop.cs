/*
 * Regular door configuration rules. The variation indexes the door prefab's variations for the
 * closed preview sprite. floatA is a whole-number index into HumanVariations, floatB lies in 0 to
 * 1, floatC is a whole number from 0 to 99, and floatD is -1, 0 or 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class RegularDoorCop : ConfigurationCopBase
	{
		public HumanVariations humanVariations;

		public ParameterInfo parameterInfo;
		public RegularDoor doorPrefab;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override bool IsValidVariation (int variation)
		{
			return 0 <= variation && variation < doorPrefab.variations.Length;
		}

		public override bool IsValidFloatA (float value)
		{
			if (value % 1 != 0) return false;
			// With 4 human variations, floatA may be 0, 1, 2 or 3.
			return 0 <= value && value < humanVariations.variations.Length;
		}

		public override bool IsValidFloatB (float value)
		{
			return 0 <= value && value <= 1;
		}

		public override bool IsValidFloatC (float value)
		{
			return value % 1 == 0 && value >= 0 && value <= 99;
		}

		public override bool IsValidFloatD (float value)
		{
			// The whole-number test plus the range leaves only -1, 0 and 1; -0.5 already fails the
			// first check.
			return value % 1 == 0 && -1 <= value && value <= 1;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			return doorPrefab.variations [configuration.variation].closedSprite;
		}
	}
}
