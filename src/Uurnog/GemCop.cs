/*
 * Gem configuration rules backed by the gem prefab's variation table. The variation selects both
 * the preview sprite and the value inserted into the localized money text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class GemCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Gem gemPrefab;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			return gemPrefab.variations [configuration.variation].sprite;
		}

		public override bool IsValidVariation (int variation)
		{
			// Bounds the variation to the prefab table indexed by both GetPreviewMesh and
			// GetLocalizationValue.
			return 0 <= variation && variation < gemPrefab.variations.Length;
		}

		public override string GetUseText (Configuration configuration)
		{
			return "{localized:On Use/Money}";
		}

		public override string GetLocalizationValue (Configuration configuration)
		{
			// The variation's value is converted to a string, so a value of 10 yields "10".
			return gemPrefab.variations [configuration.variation].value.ToString ();
		}
	}
}
