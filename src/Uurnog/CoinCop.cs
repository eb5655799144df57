/*
 * Coin configuration rules backed by the coin prefab's variation table. The variation selects both
 * the preview sprite and the value inserted into the localized text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class CoinCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Coin coinPrefab;
		
		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			return coinPrefab.variations [configuration.variation].sprite;
		}

		public override bool IsValidVariation (int variation)
		{
			// Bounds the variation to the prefab table that both GetPreviewMesh and
			// GetLocalizationValue index.
			return 0 <= variation && variation < coinPrefab.variations.Length;
		}

		public override string GetUseText (Configuration configuration)
		{
			return "{localized:On Use/Money}";
		}

		public override string GetLocalizationValue (Configuration configuration)
		{
			// The variation's value is converted to a string, so a value of 5 yields "5".
			return coinPrefab.variations [configuration.variation].value.ToString ();
		}
	}
}
