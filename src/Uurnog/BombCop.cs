/*
 * Validates and previews bomb configurations. floatA is a 0/1 flag that picks the active or
 * inactive sprite set, plain or spiked. floatB is a whole number from 0 to maxTime that indexes
 * into that set. The same floatB value also drives the danger checks and the use text, so the
 * validators must keep it a valid array index.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class BombCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Bomb bombPrefab;

		/// <summary>
		/// Inclusive upper bound for floatB, so each sprite array needs maxTime + 1 entries for
		/// GetPreviewMesh to index.
		/// </summary>
		public int maxTime = 9;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override bool IsValidFloatA (float value)
		{
			return value == 0 || value == 1;
		}
	
		public override bool IsValidFloatB (float value)
		{
			// Fractions are rejected first (2.5 % 1 is 0.5), so only whole numbers reach the range
			// check.
			if (value % 1 != 0) return false;
			return 0 <= value && value <= maxTime;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			Mesh[] activeSprites;
			if (configuration.spikes) {
				activeSprites = (configuration.floatA == 1) ? bombPrefab.spikedActiveSprites : bombPrefab.spikedInactiveSprites;
			} else {
				activeSprites = (configuration.floatA == 1) ? bombPrefab.activeSprites : bombPrefab.inactiveSprites;
			}
			return activeSprites [(int)configuration.floatB];
		}

		public override bool IsDangerousToCarry (Configuration configuration)
		{
			// An active bomb with floatB 0, 1 or 2 is dangerous; floatB 3, or an inactive bomb, is
			// not.
			return (configuration.floatA == 1 && configuration.floatB <= 2);
		}

		public override bool IsAboutToExplode (Configuration configuration)
		{
			return (configuration.floatA == 1 && configuration.floatB <= 2);
		}

		public override bool IsDangerousWhenUsed (Configuration configuration)
		{
			return true;
		}

		public override string GetUseText (Configuration configuration)
		{
			// floatB 0 gives the detonate text, and any other value gives the arm text.
			return (configuration.floatB == 0) ? "{localized:On Use/Bomb Detonate}" : "{localized:On Use/Bomb Arm}";
		}
	}
}
