/*
 * Caches the main camera's rolloff component at spawn; Evaluate then scores this object's position
 * at a strength chosen by variation, scaled by floatA.
 */
namespace Uurnog
{
	public class FalloffDevice : SpawnableBase
	{
		private CameraVolumeRolloff cameraVolumeRolloff;

		protected override void OnSpawn()
		{
			base.OnSpawn();
			// A main camera carrying CameraVolumeRolloff must exist at spawn time, or Evaluate has
			// no component to call.
			cameraVolumeRolloff = UnityEngine.Camera.main.GetComponent<CameraVolumeRolloff>();
		}

		public float Evaluate()
		{
			return cameraVolumeRolloff.Evaluate(transform.position, (CameraVolumeRolloff.Strength) configuration.variation) * configuration.floatA;
		}
	}
}
