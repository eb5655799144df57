/*
 * Base for managers that Octopus finds by type; PlatformSettings decide which one is chosen for
 * the current platform.
 */
using UnityEngine;

namespace DravaVia
{
	public abstract class OctopusManagerBase : MonoBehaviour
	{
		public PlatformSettings platformSettings;

		public virtual void OnAwake()
		{
		}

		[System.Serializable]
		public class PlatformSettings
		{
			public Uurnog.PreferenceSelector.Platform platform;

			public Uurnog.PreferenceSelector.Platform fallbackPlatform = Uurnog.PreferenceSelector.Platform.None;
		}
	}
}
