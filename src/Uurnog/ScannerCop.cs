/*
 * Scanner configuration rules. The variation picks the preview mesh. The detail display shows one
 * of the scanner's children, chosen by floatA, and uses that child's own cop to build its preview
 * mesh at displayScale.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class ScannerCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Mesh[] variationMeshes;

		public string useText;

		public Vector3 displayScale = new Vector3 (0.6f, 0.6f, 0.6f);

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			return variationMeshes [configuration.variation];
		}

		public override Mesh GetDetailMesh (Configuration configuration, out Vector3 scale, out bool useDirection, out Configuration detailConfiguration)
		{
			scale = displayScale;
			useDirection = false;
			detailConfiguration = null;
			// Mathf.RoundToInt rounds to the nearest whole number and sends halves to the even
			// one, so 1.4 selects child 1 and 2.5 selects child 2.
			int constantIndex = Mathf.RoundToInt(configuration.floatA);
			// With two children, index 2 is past the end, so no detail mesh is returned and
			// detailConfiguration stays null.
			if (constantIndex >= configuration.children.Count) return null;
			detailConfiguration = configuration.children[constantIndex];
			var info = spawnManager.GetSpawnableInfoByPrefabID(detailConfiguration.prefabID);
			var cop = info.configurationCop;
			// useDirection comes from the child's cop, replacing the false set above.
			return cop.GetPreviewMesh(detailConfiguration, out useDirection);
		}

		public override bool IsValidVariation (int variation)
		{
			return 0 <= variation && variation < variationMeshes.Length;
		}

		public override string GetUseText (Configuration configuration)
		{
			return useText;
		}

	}
}
