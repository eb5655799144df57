/*
 * Magical door configuration rules. The variation indexes the door prefab's variations and floatA
 * must be 0 or 1. The preview always uses the variation's closed sprite, whatever floatA holds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class MagicalDoorCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;
		public MagicalDoor doorPrefab;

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
			// Only the exact values 0 and 1 pass; this flag does not change the preview.
			return value == 0 || value == 1;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			return doorPrefab.variations [configuration.variation].closedSprite;
		}
	}
}
