/*
 * Inspector-driven configuration rules for simple objects. The variation and the spikes flag
 * choose the preview mesh. Each danger, immunity and use-text answer comes straight from a
 * serialized field and ignores the configuration. HurtsWhenTouched is the one answer that combines
 * its flag with the base rule.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class GeneralCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Mesh[] variationMeshes;
		/// <summary>
		/// Indexed by the same variation as variationMeshes, and used when the configuration's
		/// spikes flag is set.
		/// </summary>
		public Mesh[] spikyVariationMeshes;

		/// <summary>
		/// Passed out through GetPreviewMesh for every configuration, so all variations share one
		/// facing setting.
		/// </summary>
		public bool useDirection;

		[Header("Behavior")]
		public bool alwaysHurtsWhenTouched;
		public bool isDangerousWhenUsed;
		public bool isDangerousToCarry;
		public bool isImmuneToInfection;
		public string useText;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = this.useDirection;
			return configuration.spikes ? spikyVariationMeshes[configuration.variation] : variationMeshes [configuration.variation];
		}

		public override bool IsValidVariation (int variation)
		{
			return 0 <= variation && variation < variationMeshes.Length;
		}

		public override bool HurtsWhenTouched (Configuration configuration)
		{
			// Either the flag or the base rule is enough to report hurting, so the flag can add
			// that behavior but never remove it.
			return alwaysHurtsWhenTouched || base.HurtsWhenTouched (configuration);
		}

		public override bool IsDangerousWhenUsed (Configuration configuration)
		{
			return isDangerousWhenUsed;
		}

		public override bool IsDangerousToCarry (Configuration configuration)
		{
			return isDangerousToCarry;
		}

		public override string GetUseText (Configuration configuration)
		{
			return useText;
		}
		
		public override bool IsImmuneToInfection (Configuration configuration)
		{
			return isImmuneToInfection;
		}
	}
}
