/*
 * Floater configuration rules. floatA is a 0/1 flag that, together with the spikes flag, picks one
 * of four meshes: the off or on mesh from the floater prefab's regular or spiky set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class FloaterCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Floater floaterPrefab;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			if (configuration.spikes) {
				// floatA 0 shows the off mesh and 1 shows the on mesh, in both the spiky and the
				// regular set.
				return configuration.floatA == 0 ? floaterPrefab.spiky.offMesh : floaterPrefab.spiky.onMesh;
			}
			return configuration.floatA == 0 ? floaterPrefab.regular.offMesh : floaterPrefab.regular.onMesh;
		}

		public override bool IsValidFloatA (float value)
		{
			return value == 0 || value == 1;
		}

		public override string GetUseText (Configuration configuration)
		{
			return "{localized:On Use/Floater}";
		}
	}
}
