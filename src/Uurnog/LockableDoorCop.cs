/*
 * Lockable door configuration rules. The variation indexes the door prefab's variations, and
 * floatA, a 0/1 flag, picks between that variation's locked and closed sprites.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class LockableDoorCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;
		public LockableDoor doorPrefab;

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
			return value == 0 || value == 1;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			// floatA 1 shows lockedSprite, and 0 shows closedSprite.
			return (configuration.floatA == 1 ? doorPrefab.variations [configuration.variation].lockedSprite : doorPrefab.variations [configuration.variation].closedSprite);
		}
	}
}
