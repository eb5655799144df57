/*
 * Stack box rules driven by the shared StackRelayManager rather than by the configuration. The
 * preview mesh is chosen by the stack's length. Danger on use comes from the configuration on top
 * of the raw stack, judged by that configuration's own cop.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class StackBoxCop : ConfigurationCopBase
	{
		public StackBox stackBoxPrefab;
		public ParameterInfo parameterInfo;

		/// <summary>
		/// Filled lazily by the property below through Octopus.GetManager and reused afterwards.
		/// </summary>
		StackRelayManager _stackRelayManager;

		StackRelayManager stackRelayManager {
			get {
				if (_stackRelayManager == null) {
					_stackRelayManager = DravaVia.Octopus.GetManager<StackRelayManager> ();
				}
				return _stackRelayManager;
			}
		}

		public override ParameterInfo GetParameterInfo ()
		{
			return parameterInfo;
		}

		public override Mesh GetPreviewMesh (Configuration configuration, out bool useDirection)
		{
			useDirection = false;
			// A stack of length 3 shows meshes[3], so the prefab needs a mesh for each length the
			// stack reaches.
			return stackBoxPrefab.meshes [stackRelayManager.GetLength ()];
		}

		public override bool IsDangerousWhenUsed (Configuration configuration)
		{
			// An empty stack is never dangerous; otherwise only the top entry, read with Peek, is
			// checked.
			if (stackRelayManager.GetRawStack ().Count == 0) {
				return false;
			}
			Configuration childConfiguration = stackRelayManager.GetRawStack ().Peek ();
			var childInfo = spawnManager.GetSpawnableInfoByPrefabID (childConfiguration.prefabID);
			var childCop = childInfo.configurationCop;
			return (childCop.HurtsWhenTouched (childConfiguration) || childCop.IsDangerousToCarry (childConfiguration));
		}

		public override string GetUseText (Configuration configuration)
		{
			// Returns this literal text rather than a localized key like most cops here.
			return "DISCHARGE";
		}
	}
}
