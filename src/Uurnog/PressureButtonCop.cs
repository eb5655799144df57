/*
 * Pressure button configuration rules. The variation indexes parallel offSprites and onSprites
 * arrays, and floatA, restricted to 0 or 1, selects the off or the on sprite for the preview.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class PressureButtonCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Mesh[] offSprites;
		public Mesh[] onSprites;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override bool IsValidFloatA (float value)
		{
			return value == 0 || value == 1;
		}

		public override bool IsValidVariation (int value)
		{
			return 0 <= value && value < offSprites.Length;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			// floatA 0 previews the off sprite, and 1 previews the on sprite of the same
			// variation.
			return configuration.floatA == 0 ? offSprites [configuration.variation] : onSprites [configuration.variation];
		}
	}
}
