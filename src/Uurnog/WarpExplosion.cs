/*
 * When this explosion starts, a player in the Normal state is moved to its position with velocity
 * clamped per axis, and the camera jumps to it; AbsorbPlayer2 runs before the move and
 * RecreatePlayer2 after.
 */
using UnityEngine;
using Toolbox;

namespace Uurnog
{
	public class WarpExplosion : Explosion
	{
		public Vector2 exitWarpMaxSpeed = new Vector2(7f, 10f);

		protected override void Start()
		{
			base.Start();

			Player player = DravaVia.Octopus.GetManager<SingletonManager>().GetSingleton<Player>(true);
			if (player != null && player.GetState() == Player.StateEnum.Normal)
			{
				player.AbsorbPlayer2();
				player.transform.SetPositionXY(transform.position);
				Vector2 valveVelocity = player.rigidbody2D.velocity;
				// Each axis is clamped on its own, e.g. (12, -4) becomes (7, -4) with the default
				// limits.
				valveVelocity.x = Mathf.Clamp(valveVelocity.x, -exitWarpMaxSpeed.x, exitWarpMaxSpeed.x);
				valveVelocity.y = Mathf.Clamp(valveVelocity.y, -exitWarpMaxSpeed.y, exitWarpMaxSpeed.y);
				player.rigidbody2D.velocity = valveVelocity;
				Camera.main.GetComponent<MainCameraController>().JumpToPlayer(true);
				player.RecreatePlayer2();
			}
		}
	}
}
