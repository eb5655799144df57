/*
 * Human configuration rules. The variation indexes the shared HumanVariations asset, and that
 * variation's normal-state standing mesh is previewed facing the configured direction.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class HumanCop : ConfigurationCopBase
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
			// Keeps the variation inside the HumanVariations table that GetPreviewMesh reads.
			return 0 <= variation && variation < humanVariations.variations.Length;
		}
	}
}
