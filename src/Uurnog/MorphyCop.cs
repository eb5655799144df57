/*
 * Configuration rules for an object whose directional preview depends on the variation and the
 * spikes flag. Its use text and immunity come from the inspector. Carrying danger is inherited
 * from its first child, through that child's cop found by prefab ID, unless floatC is 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class MorphyCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Mesh[] variationMeshes;
		/// <summary>
		/// Indexed by the same variation as variationMeshes and used when the spikes flag is set.
		/// </summary>
		public Mesh[] spikyVariationMeshes;

		public string useText;

		public bool immuneToInfection;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = true;
			return configuration.spikes ? spikyVariationMeshes[configuration.variation] : variationMeshes [configuration.variation];
		}

		public override bool IsValidVariation (int variation)
		{
			return 0 <= variation && variation < variationMeshes.Length;
		}

		public override bool IsValidFloatC (float value)
		{
			return value == 0 || value == 1;
		}

		public override bool IsDangerousToCarry (Configuration configuration)
		{
			if (configuration.children.Count == 0) return false;
			// floatC, restricted to 0 or 1, turns off the child check: with floatC 1, carrying is
			// never dangerous even if the child would hurt.
			if (configuration.floatC == 1) return false;
			Configuration childConfiguration = configuration.children [0];
			var childInfo = spawnManager.GetSpawnableInfoByPrefabID (childConfiguration.prefabID);
			var childCop = childInfo.configurationCop;
			// The child is dangerous if it hurts when touched or is itself dangerous to carry, so
			// the check can recurse through nested containers.
			return (childCop.HurtsWhenTouched (childConfiguration) || childCop.IsDangerousToCarry (childConfiguration));
		}

		public override string GetUseText (Configuration configuration)
		{
			return useText;
		}

		public override bool IsImmuneToInfection (Configuration configuration)
		{
			return immuneToInfection;
		}
	}
}
