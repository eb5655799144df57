/*
 * Configuration rules for an object previewed with one fixed mesh. Its variation may be any
 * non-negative number, since no mesh is indexed by it here.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class CutsceneControllerCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Mesh mesh;

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			return mesh;
		}

		public override bool IsValidVariation (int variation)
		{
			return variation >= 0;
		}
	}
}
