/*
 * Each ActiveUpdate call moves the object at a constant velocity of (floatA, floatB) units per
 * second, scaled by frame time.
 */
using UnityEngine;
using Toolbox;

namespace Uurnog
{
	public class CutsceneController : SpawnableBase
	{
		protected override void OnSpawn()
		{
			base.OnSpawn();
		}

		public void ActiveUpdate()
		{
			Vector2 position2 = (Vector2)transform.position + new Vector2(configuration.floatA, configuration.floatB) * Time.deltaTime;
			transform.SetPositionXY(position2);
		}
	}
}
