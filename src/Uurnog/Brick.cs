/*
 * A brick reparented under its wall by AttachToWall; on damage it spawns its explosion and asks
 * that wall to explode the brick at its stored index.
 */
using UnityEngine;

namespace Uurnog {
	public class Brick : DestructableBase {
		[Header("Brick")]
		public Explosion explosion;
		private BrickWall brickWall;
		private int brickIndex;

		public void AttachToWall(BrickWall brickWall, int brickIndex) {
			this.brickWall = brickWall;
			this.brickIndex = brickIndex;
			transform.parent = brickWall.transform;
		}

		protected override void OnDamageCallback(DamageType damageType) {
			Explosion.Create(explosion, zone, transform.position, damageEffectColor);
			brickWall.ExplodeBrick(brickIndex);
		}
	}
}
