/*
 * Gun configuration rules. The variation indexes the gun prefab's variation table for both the
 * active preview mesh and infection immunity, and previews face the configured direction. The
 * danger answers are fixed: dangerous when used, but harmless to touch or carry.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class GunCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Gun prefab;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = true;
			return prefab.variations [configuration.variation].active;
		}

		public override bool IsValidVariation (int variation)
		{
			return 0 <= variation && variation < prefab.variations.Length;
		}

		public override bool HurtsWhenTouched (Configuration configuration)
		{
			// Returns a constant for every configuration, unlike GeneralCop, which also consults
			// the base rule.
			return false;
		}

		public override bool IsDangerousWhenUsed (Configuration configuration)
		{
			return true;
		}

		public override bool IsDangerousToCarry (Configuration configuration)
		{
			return false;
		}

		public override string GetUseText (Configuration configuration)
		{
			return "{localized:On Use/Gun}";
		}

		public override bool IsImmuneToInfection (Configuration configuration)
		{
			// Immunity is read per variation, so different gun variations can differ here.
			return prefab.variations [configuration.variation].immuneToInfection;
		}
	}
}
