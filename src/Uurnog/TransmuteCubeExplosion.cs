/*
 * An explosion that, after its base effect, replaces a cube source with a fresh spawn of
 * destinationPrefabID carrying over position and motion. The source is absorbed for its
 * configuration, which is retargeted and spawned in the zone containing this explosion.
 */
using System;
using DravaVia;
using UnityEngine;

namespace Uurnog
{
	public class TransmuteCubeExplosion : Explosion
	{
		[Header("Transmute")]
		public string destinationPrefabID;
		public string destinationTypeString;

		protected override void ApplyEffect(Vector3 explosionPosition, DestructableBase source)
		{
			base.ApplyEffect(explosionPosition, source);
			Type destinationType = Type.GetType(destinationTypeString);
			// Only cubes are transmuted, and a cube already of the destination type is left alone;
			// an unresolved type name gives null, which never matches.
			if (!typeof(CubeBase).IsAssignableFrom(source.GetType()))
				return;
			if (source.GetType() == destinationType)
				return;
			
			// Position and velocities are read before Absorb, which despawns the source.
			Vector3 position = source.transform.position;
			Vector2 velocity = source.rigidbody2D.velocity;
			float angVelocity = source.rigidbody2D.angularVelocity;
			// Null when the source was already absorbed or flagged for removal, e.g. by an earlier
			// explosion.
			Configuration config = source.Absorb(false, false);
			if (config == null)
				return;
			
			config.prefabID = destinationPrefabID;
			config.floatB = 0f;
			config.floatC = 0f;

			SpawnableBase newCube = SpawnableBase.Spawn(
				config,
				GetComponentInParent<Zone>(),
				position,
				false,
				true,
				true,
				1f);
			// Spawn can return null, for example under a singleton limit.
			if (newCube == null)
				return;
			newCube.rigidbody2D.velocity = velocity;
			newCube.rigidbody2D.angularVelocity = angVelocity;
		}
	}
}
