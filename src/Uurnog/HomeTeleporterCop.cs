/*
 * Previews the teleporter with a mesh chosen by the current length of the stack that
 * StackRelayManager keeps, not by the configuration.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
	public class HomeTeleporterCop : ConfigurationCopBase
	{
		public ParameterInfo parameterInfo;

		public Mesh[] meshes;

		/// <summary>
		/// Cached after the first lookup through Octopus.GetManager; the getter repeats the lookup
		/// while the cache is null.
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
			// A stack of length 2 shows meshes[2], so meshes needs an entry for each length the
			// stack reaches.
			return meshes [stackRelayManager.GetLength ()];
		}
	}
}
