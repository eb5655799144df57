/*
 * Answers editor and gameplay queries for battle cubes. The preview mesh and the infection
 * immunity both come from the prefab variation entry that configuration.variation selects, and
 * IsValidVariation keeps that index inside the prefab's variations array.
 */
using System;
using UnityEngine;

namespace Uurnog
{
	public class BattleCubeCop : ConfigurationCopBase
	{
		public ConfigurationCopBase.ParameterInfo parameterInfo;

		public BattleCube prefab;

		public override ConfigurationCopBase.ParameterInfo GetParameterInfo()
		{
			return this.parameterInfo;
		}

		public override Mesh GetPreviewMesh(Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			return this.prefab.variations[configuration.variation].normal;
		}

		public override bool IsValidVariation(int variation)
		{
			return 0 <= variation && variation < this.prefab.variations.Length;
		}

		public override bool IsValidFloatA(float value)
		{
			// floatA is read as a HackMode index. With N enum values, 0 through N-1 pass, and
			// fractional values inside that range pass too.
			return 0f <= value && value < (float)Enum.GetValues(typeof(BattleCube.HackMode)).Length;
		}

		public override string GetUseText(Configuration configuration)
		{
			return "{localized:On Use/Battle Cube}";
		}

		public override bool IsImmuneToInfection(Configuration configuration)
		{
			return this.prefab.variations[configuration.variation].isImmuneToInfection;
		}
	}
}
