/*
 * Doggy configuration rules. The variation picks a directional preview mesh, and floatA chooses
 * between the leash and unleash use texts. Infection immunity is a single inspector flag shared by
 * every configuration.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class DoggyCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Mesh[] variationMeshes;

		public bool immuneToInfection;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = true;
			return variationMeshes [configuration.variation];
		}

		public override bool IsValidVariation (int variation)
		{
			return 0 <= variation && variation < variationMeshes.Length;
		}

		public override string GetUseText (Configuration configuration)
		{
			// Only floatA 0 gives the leash text; any other value gives unleash.
			return configuration.floatA == 0 ? "{localized:On Use/Doggy Leash}" : "{localized:On Use/Doggy Unleash}";
		}

		public override bool IsImmuneToInfection (Configuration configuration)
		{
			return immuneToInfection;
		}
	}
}
