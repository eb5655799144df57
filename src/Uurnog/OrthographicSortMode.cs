/*
 * Makes the camera sort transparent objects by distance along its view direction.
 */
using UnityEngine;

namespace Uurnog
{
	public class OrthographicSortMode : MonoBehaviour
	{
		private void Awake()
		{
			Camera camera = base.GetComponent<Camera>();
			camera.transparencySortMode = TransparencySortMode.Orthographic;
		}
	}
}
