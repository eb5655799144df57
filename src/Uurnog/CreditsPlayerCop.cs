/*
 * Configuration rules for an object with one fixed preview mesh. floatA and floatB accept any
 * non-negative value, floatC accepts only 0 or 1, and the use text is empty.
 */
using UnityEngine;
using UnityEngine.UI;
using DravaVia;

namespace Uurnog
{
	public class CreditsPlayerCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Mesh mesh;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override bool IsValidFloatA (float value)
		{
			return value >= 0;
		}

		public override bool IsValidFloatB (float value)
		{
			return value >= 0;
		}

		public override bool IsValidFloatC (float value)
		{
			return value == 0 || value == 1;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			return mesh;
		}

		public override string GetUseText (Configuration configuration)
		{
			// Returns an empty string rather than a localized key.
			return string.Empty;
		}
	}
}
